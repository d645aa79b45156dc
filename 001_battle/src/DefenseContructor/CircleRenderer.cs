/*
 * Builds a flat ring mesh in the XZ plane from a radius, a band width and a segment count, and
 * puts it on the object's MeshRenderer and MeshFilter, adding them if they are missing.
 * InitWithValues stores the three values and then rebuilds through Init. Init can also run from
 * the component's context menu, and it runs in edit mode too.
 */
using UnityEngine;

namespace DefenseContructor
{
    [ExecuteInEditMode]
    public class CircleRenderer : MonoBehaviour 
    {
        public float radius;
        public int segments_count;
        public float width;
        public Material material;

        public void InitWithValues(float radius, int segments_count, float width)
        {
            this.radius = radius;
            this.segments_count = segments_count;
            this.width = width;
            Init();
        }

        [ContextMenu("Init")]
        public void Init()
        {
            // Fewer than three segments cannot close a ring, so the count is raised to at least
            // three and written back to the field.
            segments_count = Mathf.Max(3, segments_count);
            // One extra pair of vertices closes the ring. The last pair lies where the first does
            // but has u = 1, so the texture can wrap without a seam. With 3 segments there are 4
            // pairs, or 8 vertices.
            int vertices_count = segments_count + 1;
            float radius_inner = radius - width / 2;
            // The band is centred on the radius. For example, radius 5 and width 1 give an inner
            // edge at 4.5 and an outer edge at 5.5.
            float radius_outer = radius + width / 2;

            Vector3[] vetrices = new Vector3[vertices_count * 2];
            for (int i = 0; i < vetrices.Length; i += 2)
            {
                // i steps by 2, so pair k is at angle 2πk/segments_count. With 3 segments the
                // pairs sit at 0, 120, 240 and 360 degrees.
                float angle = 2 * Mathf.PI * i / (segments_count * 2);
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);

                vetrices[i] = new Vector3(cos * radius_inner, 0, sin * radius_inner);
                vetrices[i + 1] = new Vector3(cos * radius_outer, 0, sin * radius_outer);
            }

            Vector2[] uvs = new Vector2[vertices_count * 2];
            for (int i = 0; i < uvs.Length; i += 2)
            {
                // u grows from 0 to 1 around the ring. v is 0 on the inner edge and 1 on the outer
                // edge.
                float u = (float)i / (float)(segments_count * 2);
                uvs[i] = new Vector2(u, 0);
                uvs[i + 1] = new Vector2(u, 1);
            }

            int[] triangles = new int[segments_count * 2 * 3];
            // Each segment is a quad of two triangles. They use the inner and outer vertex of this
            // pair (v, v+1) and of the next pair (v+2, v+3), so the index count is segments × 6,
            // which is 18 for 3 segments.
            for (int i = 0, v = 0; i < triangles.Length; i += 6, v += 2)
            {
                triangles[i] = v + 0;
                triangles[i + 1] = v + 3;
                triangles[i + 2] = v + 1;

                triangles[i + 3] = v + 0;
                triangles[i + 4] = v + 2;
                triangles[i + 5] = v + 3;
            }

            MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
            if (null == mr)
            {
                mr = gameObject.AddComponent<MeshRenderer>();
            }
            mr.castShadows = false;
            mr.receiveShadows = false;
            mr.sharedMaterial = material;

            MeshFilter mf = gameObject.GetComponent<MeshFilter>();
            if (null == mf)
            {
                mf = gameObject.AddComponent<MeshFilter>();
            }

            // The existing shared mesh is cleared and refilled, so a new mesh is only created the
            // first time.
            Mesh mesh = mf.sharedMesh;
            if (mesh == null)
            {
                mesh = new Mesh();
            }

            mesh.Clear();
            mesh.vertices = vetrices;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mf.sharedMesh = mesh;
        }
    }
}

// Stand-in for the Unity engine's BoxCollider (UnityEngine): a box's centre and size in local space; Collider.Raycast against the box (no physics runs).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // Where the ray first enters the box (in the box's own space, where distances along the ray
        // stay those of the world), within maxDistance.
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float[] from = { o.x, o.y, o.z }, step = { d.x, d.y, d.z };
            float[] min = { center.x - size.x / 2, center.y - size.y / 2, center.z - size.z / 2 };
            float[] max = { center.x + size.x / 2, center.y + size.y / 2, center.z + size.z / 2 };
            float near = 0f, far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (step[i] == 0f)
                {
                    if (from[i] < min[i] || from[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - from[i]) / step[i], t2 = (max[i] - from[i]) / step[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (near > far) return false;
            hitInfo.point = ray.origin + ray.direction * near;
            hitInfo.collider = this;
            return true;
        }
    }
}

// Stand-in for the Unity engine's Renderer (UnityEngine): what a renderer holds (material, visibility, shadows); nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public bool castShadows = true;
        public bool receiveShadows = true;

        // World box of the drawn geometry: a point at the object's position, as there is no mesh to measure.
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }
}

// Stand-in for the Unity engine's Collider (UnityEngine): no physics runs, so a ray never hits a collider.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}

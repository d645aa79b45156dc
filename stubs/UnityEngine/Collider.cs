// Stand-in for the Unity engine's Collider (UnityEngine): no physics runs; only a box answers a ray (BoxCollider), others never are hit.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}

// Stand-in for the Unity engine's Physics (UnityEngine): no physics runs, so a raycast never hits.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}

// Stand-in for the Unity engine's Physics (UnityEngine): no physics runs; a raycast finds the nearest box (BoxCollider) the ray enters.
namespace UnityEngine
{
    public static class Physics
    {
        // As in Unity, a collider the ray starts inside is not hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float nearest = float.PositiveInfinity;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                RaycastHit hit;
                if (!box.Raycast(ray, out hit, nearest)) continue;
                float distance = Vector3.Distance(ray.origin, hit.point);
                if (distance > 0f && distance < nearest)
                {
                    nearest = distance;
                    hitInfo = hit;
                }
            }
            return hitInfo.collider != null;
        }
    }
}

// Stand-in for the Unity engine's BoxCollider (UnityEngine): a box's centre and size in local space (no physics runs).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }
}

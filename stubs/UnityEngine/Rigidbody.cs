// Stand-in for the Unity engine's Rigidbody (UnityEngine): a body's physics settings (no physics runs).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }
}

// Stand-in for the Unity engine's AnimationClip (UnityEngine): a clip asset with its length in seconds (no curves).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
    }
}

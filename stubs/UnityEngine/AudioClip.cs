// Stand-in for the Unity engine's AudioClip (UnityEngine): a sound asset; only its length (in seconds) is kept.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }
}

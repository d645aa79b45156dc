// Stand-in for the Unity engine's Animation (UnityEngine): the legacy animation player; a played clip counts as playing for its length in scaled time (nothing moves).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        AnimationClip m_Playing;
        float m_EndTime;

        public AnimationClip clip;
        public WrapMode wrapMode;

        public void AddClip(AnimationClip clip, string newName) { m_Clips[newName] = clip; }

        public bool Play()
        {
            if (clip == null) return false;
            m_Playing = clip;
            m_EndTime = Time.time + clip.length;
            return true;
        }

        // Looping clips play on; the others until their length has passed.
        public bool isPlaying
        {
            get
            {
                if (m_Playing == null || !enabled) return false;
                return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || Time.time < m_EndTime;
            }
        }
    }
}

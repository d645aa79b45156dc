// Stand-in for the Unity engine's AudioSource (UnityEngine): a sound player's settings and play position; no sound is made, and a clip plays for its length in unscaled time.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public bool loop;
        float m_StartTime = -1f;

        public bool isPlaying
        {
            get { return m_StartTime >= 0f && clip != null && (loop || Time.realtimeSinceStartup - m_StartTime < clip.length); }
        }

        // Play position in seconds.
        public float time
        {
            get
            {
                if (m_StartTime < 0f || clip == null) return 0f;
                float t = Time.realtimeSinceStartup - m_StartTime;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { if (m_StartTime >= 0f) m_StartTime = Time.realtimeSinceStartup - value; }
        }

        public void Play() { m_StartTime = Time.realtimeSinceStartup; }
    }
}

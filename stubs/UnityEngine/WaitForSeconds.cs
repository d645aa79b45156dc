// Stand-in for the Unity engine's WaitForSeconds (UnityEngine): a coroutine yielding it waits the given seconds of scaled time (Time.time).
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
}

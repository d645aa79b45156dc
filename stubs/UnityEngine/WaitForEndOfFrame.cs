// Stand-in for the Unity engine's WaitForEndOfFrame (UnityEngine): a coroutine yielding it goes on at the end of the frame, after every LateUpdate.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}

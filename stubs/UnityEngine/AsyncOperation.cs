// Stand-in for the Unity engine's AsyncOperation (UnityEngine): the progress of an asynchronous scene load; a coroutine may yield it to wait until it is done.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        // 0.9 once the scene is ready; 1 once it is activated.
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        // While false, the loaded scene waits at progress 0.9 and is not activated.
        public bool allowSceneActivation { get; set; }

        internal AsyncOperation() { allowSceneActivation = true; }
    }
}

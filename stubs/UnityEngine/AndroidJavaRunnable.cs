// Stand-in for the Unity engine's AndroidJavaRunnable (UnityEngine): a delegate handed to Java to run on Android's threads (never run here).
namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();
}

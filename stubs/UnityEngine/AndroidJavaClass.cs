// Stand-in for the Unity engine's AndroidJavaClass (UnityEngine): a Java class on Android; there is no Java here, so static calls do nothing and return an empty value.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public void CallStatic(string methodName, params object[] args) { }

        public T CallStatic<T>(string methodName, params object[] args) { return Empty<T>(); }

        public T GetStatic<T>(string fieldName) { return Empty<T>(); }
    }
}

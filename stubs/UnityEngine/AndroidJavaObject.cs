// Stand-in for the Unity engine's AndroidJavaObject (UnityEngine): a Java object on Android; there is no Java here, so calls do nothing and return an empty value (a blank AndroidJavaObject where one is asked for).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) { return Empty<T>(); }

        public void Dispose() { }

        internal static T Empty<T>()
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default(T);
        }
    }
}

// Stand-in for the Unity engine's Debug (UnityEngine): log lines to the console (standard error, so standard output stays the host's).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }

        // Exceptions thrown by scripts are logged like this and the frame goes on, as in Unity; EngineLoop keeps them.
        public static void LogException(Exception exception)
        {
            lock (EngineLoop.exceptions) EngineLoop.exceptions.Add(exception);
            Write("Exception: ", exception);
        }

        static void Write(string prefix, object message)
        {
            Console.Error.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }
}

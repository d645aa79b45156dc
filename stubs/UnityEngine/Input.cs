// Stand-in for the Unity engine's Input (UnityEngine): no keyboard here; a key counts as pressed in the frame after the host sets it with EngineLoop.PressKey, and text typed with EngineLoop.TypeText is inputString during that frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        internal static string s_InputString = "";

        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }

        // The characters typed this frame ('\b' a backspace, '\n' or '\r' return), "" when none.
        public static string inputString { get { return s_InputString; } }
    }
}

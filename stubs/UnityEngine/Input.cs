// Stand-in for the Unity engine's Input (UnityEngine): no keyboard here; a key counts as pressed in the frame after the host sets it with EngineLoop.PressKey.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
    }
}

// Stand-in for the Unity engine's LayerMask (UnityEngine): a bit mask of layers, and the layer names (Unity's built-in ones; the project's own get the free indices from 8 up, fixed for the run).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_BuiltIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        static readonly List<string> s_User = new List<string>();

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            int i = Array.IndexOf(s_BuiltIn, layerName);
            if (i >= 0) return i;
            i = s_User.IndexOf(layerName);
            if (i < 0) { s_User.Add(layerName); i = s_User.Count - 1; }
            return i + 8 < 32 ? i + 8 : -1;
        }
    }
}

// Stand-in for the Unity engine's Animator (UnityEngine): keeps the parameters and layer weights scripts set and read; no animation runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        public float speed = 1f;
        // Only the base layer, as no controller is loaded.
        public int layerCount = 1;

        // A stable hash of the name (CRC-32, as Unity's).
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char ch in name)
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetBool(int id, bool value) { m_Parameters[id] = value; }
        public bool GetBool(int id) { object v; return m_Parameters.TryGetValue(id, out v) && v is bool && (bool)v; }
        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        // A trigger stays set, as no state machine consumes it here.
        public void SetTrigger(int id) { m_Parameters[id] = true; }

        // The base layer weighs 1 and the others 0 until set.
        public float GetLayerWeight(int layerIndex) { float w; return m_LayerWeights.TryGetValue(layerIndex, out w) ? w : layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }
    }
}

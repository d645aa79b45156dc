// Stand-in for the Unity engine's Material (UnityEngine): a material asset keeping the shader parameters scripts set; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

        internal Material() { }

        public void SetVector(string propertyName, Vector4 vector) { m_Vectors[propertyName] = vector; }
    }
}

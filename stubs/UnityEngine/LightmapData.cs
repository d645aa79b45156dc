// Stand-in for the Unity engine's LightmapData (UnityEngine): a pair of lightmap textures.
namespace UnityEngine
{
    public sealed class LightmapData
    {
        public Texture2D lightmapFar;
        public Texture2D lightmapNear;
    }
}

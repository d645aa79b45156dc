// Stand-in for the Unity engine's LightmapSettings (UnityEngine): the scene's lightmaps (none until a script sets them).
namespace UnityEngine
{
    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
    }
}

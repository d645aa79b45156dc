// Stand-in for the Unity engine's Screen (UnityEngine): a fixed 1920 x 1080 landscape screen whose density is unknown.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        // 0: unknown, as Unity reports when the device tells none.
        public static float dpi { get { return 0f; } }
    }
}

// Stand-in for the Unity engine's Random (UnityEngine): a pseudo-random generator.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();

        // A float in [min, max].
        public static float Range(float min, float max) { return min + (max - min) * (float)s_Random.NextDouble(); }

        // An int in [min, max), or min when max <= min.
        public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
    }
}

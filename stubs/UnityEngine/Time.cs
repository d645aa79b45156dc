// Stand-in for the Unity engine's Time (UnityEngine): the clock of the frames that EngineLoop runs; every value advances only with the frames, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;

        // Scaled seconds since the start, and of the last frame.
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        // Unscaled seconds of the last frame, and since the start.
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        // Starts a frame that lasts delta real seconds.
        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            realtimeSinceStartup += delta;
            deltaTime = delta * s_TimeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            s_TimeScale = 1f;
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }
}

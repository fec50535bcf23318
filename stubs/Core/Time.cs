// Stand-in for the engine's Time: the frame loop sets it; scaled and unscaled clocks.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// This stub starts it at 1/60, whereas Unity's default fixed timestep is 0.02 seconds.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float timeSinceLevelLoad { get { return time; } }
    }
}

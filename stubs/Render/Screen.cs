// Stand-in for the engine's Screen: the window's size, safe area and full-screen state, set by the host.
namespace UnityEngine
{
    public static class Screen
    {
        private static Rect? s_SafeArea;

        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static bool fullScreen { get; set; }

        /// <summary>
        /// The whole screen unless the host sets a smaller area.
        /// </summary>
        public static Rect safeArea
        {
            get { return s_SafeArea ?? new Rect(0, 0, width, height); }
            set { s_SafeArea = value; }
        }
    }
}

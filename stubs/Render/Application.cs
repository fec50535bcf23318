// Stand-in for the engine's Application: always playing; the save folder is set by the host; Quit
// only records that it was asked for.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_PersistentDataPath = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "hex-puzzle");

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>
        /// The folder saves go in; the host sets it. The folder is made when read, as the engine's exists.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Set by Quit, for the host to end its run.
        /// </summary>
        public static bool quitRequested { get; set; }

        public static void Quit()
        {
            quitRequested = true;
        }
    }
}

// Stand-in for the engine's PlayerPrefs: integer preferences kept in playerprefs.json in
// Application.persistentDataPath, written on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string fileName = "playerprefs.json";

        private static Dictionary<string, int> values;
        private static string loadedPath;

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, fileName); }
        }

        /// <summary>
        /// Read from the file on first use, and again when the host points persistentDataPath elsewhere.
        /// </summary>
        private static Dictionary<string, int> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedPath != path)
                {
                    values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(path))
                        : new Dictionary<string, int>();
                    loadedPath = path;
                }
                return values;
            }
        }
    }
}

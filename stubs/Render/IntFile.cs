// Stand-in support: whole numbers by key, kept as a JSON file in Application.persistentDataPath
// (the engine's preferences and the local cloud store both keep theirs so).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    internal sealed class IntFile
    {
        private readonly string fileName;
        private Dictionary<string, int> values;
        private string loadedPath;

        internal IntFile(string fileName)
        {
            this.fileName = fileName;
        }

        private string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, fileName); }
        }

        /// <summary>
        /// Read from the file on first use, and again when the host points persistentDataPath elsewhere.
        /// </summary>
        internal Dictionary<string, int> Values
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

        internal void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        /// <summary>
        /// Forgets what was read, so the file is read again on next use.
        /// </summary>
        internal void Forget()
        {
            values = null;
        }
    }
}

// Stand-in for the editor's AssetDatabase: keeps assets as JSON files in the folder the host gives
// it, each named after its asset, as an asset is named after its file.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        internal static readonly HashSet<Object> dirty = new HashSet<Object>();

        /// <summary>The folder of the assets; the host sets it.</summary>
        public static string folder { get; set; }

        public static string GetAssetPath(Object asset)
        {
            return Path.Combine(folder, asset.name + ".json");
        }

        /// <summary>The path, or, when a file is there, the path with " 1", " 2"... after the name.</summary>
        public static string GenerateUniqueAssetPath(string path)
        {
            string unique = path;
            for (int i = 1; File.Exists(unique); i++)
                unique = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + " " + i + Path.GetExtension(path));
            return unique;
        }

        /// <summary>Names the asset after the file and writes it there.</summary>
        public static void CreateAsset(Object asset, string path)
        {
            asset.name = Path.GetFileNameWithoutExtension(path);
            Write(asset, path);
        }

        public static bool DeleteAsset(string path)
        {
            bool found = File.Exists(path);
            File.Delete(path);
            return found;
        }

        /// <summary>Writes the assets marked dirty (EditorUtility.SetDirty).</summary>
        public static void SaveAssets()
        {
            foreach (Object asset in dirty)
                Write(asset, GetAssetPath(asset));
            dirty.Clear();
        }

        static void Write(Object asset, string path)
        {
            JObject json = JObject.Parse(JsonUtility.ToJson(asset));
            AddNames(asset, json);
            File.WriteAllText(path, json.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Object references, which JSON leaves out, are written by name (the host finds them by it).
        /// </summary>
        static void AddNames(object value, JToken json)
        {
            if (value is IList list && json is JArray array)
            {
                for (int i = 0; i < array.Count; i++)
                    AddNames(list[i], array[i]);
                return;
            }
            if (!(json is JObject fields))
                return;
            for (System.Type type = value.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object fieldValue = field.GetValue(value);
                    if (fieldValue is Object reference && reference != null && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        fields[field.Name] = reference.name;
                    else if (fieldValue != null && fields[field.Name] != null)
                        AddNames(fieldValue, fields[field.Name]);
                }
            }
        }
    }
}

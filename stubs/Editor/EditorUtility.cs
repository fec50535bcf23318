// Stand-in for the editor's EditorUtility: copies an asset's serialised fields and marks assets
// for AssetDatabase.SaveAssets.
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    public static class EditorUtility
    {
        /// <summary>
        /// Gives dest the serialised fields of source (of the game's own classes), deep-copied as
        /// Instantiate copies them.
        /// </summary>
        public static void CopySerialized(Object source, Object dest)
        {
            Object copy = Object.Instantiate(source);
            for (System.Type type = dest.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic && !field.IsNotSerialized || field.IsDefined(typeof(SerializeField)))
                        field.SetValue(dest, field.GetValue(copy));
                }
            }
        }

        public static void SetDirty(Object target)
        {
            AssetDatabase.dirty.Add(target);
        }
    }
}

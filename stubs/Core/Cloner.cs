// Stand-in for the engine's Instantiate: clones as the engine serialises (see DESIGN.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (original is ScriptableObject so) return CloneAsset(so);
            // An original that is not a ScriptableObject, Component or GameObject makes this cast
            // throw in this stub, whereas Unity's Instantiate copies any Object.
            var rootObject = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(rootObject, map, true);
            clone.name = rootObject.name + "(Clone)";

            var pairs = map.Where(p => p.Key is Component && !(p.Key is Transform)).ToArray();
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);

            var t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            if (parent != null && worldPositionStays && !position.HasValue)
            {
                t.position = rootObject.transform.position;
                t.rotation = rootObject.transform.rotation;
            }

            clone.SetActive(rootObject.activeSelf);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, bool isRoot)
        {
            var st = source.transform;
            var go = new GameObject(source.name, st is RectTransform);
            go.layer = source.layer;
            go.tag = source.tag;
            if (isRoot) go.SetActive(false);
            map[source] = go;
            map[st] = go.transform;
            CopyAll(st, go.transform, map);

            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                map[c] = go.AttachComponent(c.GetType());
            }
            foreach (var child in st.children)
            {
                var childClone = CloneTree(child.gameObject, map, false);
                childClone.transform.SetParent(go.transform, false);
                if (!child.gameObject.activeSelf) childClone.SetActive(false);
            }
            return go;
        }

        static ScriptableObject CloneAsset(ScriptableObject original)
        {
            var clone = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
            var map = new Dictionary<Object, Object> { { original, clone } };
            CopyFields(original, clone, map);
            clone.name = original.name + "(Clone)";
            EngineLoop.Call(clone, "Awake");
            EngineLoop.Call(clone, "OnEnable");
            return clone;
        }

        static FieldInfo[] AllFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(Fields));
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsBookkeeping(FieldInfo f)
        {
            return f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component)
                || f.DeclaringType == typeof(Behaviour) && f.Name != "enabledValue"
                || f.DeclaringType == typeof(MonoBehaviour)
                || f.DeclaringType == typeof(Transform) && f.Name == "children" || f.Name == "parentValue";
        }

        /// Engine types keep all their state; the game's own types keep what the engine serialises.
        static bool Serialised(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly && f.DeclaringType.Assembly != engine) return false;
            if (f.DeclaringType.Assembly == engine) return !IsBookkeeping(f);
            if ((f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return SerialisableType(f.FieldType);
        }

        static bool SerialisableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && SerialisableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerialisableElement(t.GetGenericArguments()[0]);
            return SerialisableElement(t);
        }

        static bool SerialisableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsGenericType || t.IsAbstract || t.IsInterface) return false;
            if (t.Assembly == engine && t.IsValueType) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in AllFields(source.GetType()))
            {
                if (!Serialised(f)) continue;
                f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
        }

        static void CopyAll(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in AllFields(source.GetType()))
            {
                if (f.IsStatic || IsBookkeeping(f)) continue;
                f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    // Null copies as null for every field type. For a field of a serialisable
                    // plain class, Unity's Instantiate instead gives the clone a new instance of
                    // that class.
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate _:
                    return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (value is IList list && type.IsGenericType)
            {
                var newList = (IList)Activator.CreateInstance(type);
                foreach (var item in list) newList.Add(CopyValue(item, map));
                return newList;
            }
            if (value is IDictionary dict && type.IsGenericType)
            {
                var newDict = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) newDict[e.Key] = CopyValue(e.Value, map);
                return newDict;
            }
            if (type.IsValueType)
            {
                object boxed = value;
                if (type.Assembly == engine && AllFields(type).All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum)) return boxed;
                var target = Activator.CreateInstance(type);
                if (type.Assembly == engine) CopyAll(value, target, map);
                else CopyFields(value, target, map);
                return target;
            }
            if (type.Assembly != engine && !SerialisableElement(type)) return value;
            var instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            if (type.Assembly == engine) CopyAll(value, instance, map);
            else CopyFields(value, instance, map);
            return instance;
        }
    }
}

// Stand-in for the engine's GameObject: components, activation and the messages it sends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;

        public Transform transform { get; internal set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            transform = (Transform)AttachComponent(components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            all.Add(this);
            transform = (Transform)AttachComponent(rect ? typeof(RectTransform) : typeof(Transform));
        }

        internal Component AttachComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue) return false;
                var p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool nowActive = activeInHierarchy;
            if (!wasActive && nowActive) EngineLoop.Activate(this);
            else if (wasActive && !nowActive) EngineLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = AttachComponent(type);
            if (activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }

        public T GetComponent<T>() { return transform.GetComponent<T>(); }

        public Component GetComponent(Type type) { return transform.GetComponent(type); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }

        public T[] GetComponents<T>() { return transform.GetComponents<T>(); }

        public bool CompareTag(string value) { return tag == value; }

        public void SendMessage(string methodName, object value = null) { EngineLoop.InvokeMessage(this, methodName, value); }

        public static GameObject Find(string name)
        {
            // Matches only the whole name, so a path such as "Parent/Child" finds nothing here
            // unless an object bears that literal name. Unity's Find resolves such a path through
            // the hierarchy.
            return all.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that no active object carries gives null here, even one that was never
            // defined, where Unity throws for an undefined tag.
            return all.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);
        }
    }
}

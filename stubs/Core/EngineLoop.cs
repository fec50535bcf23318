// Stand-in for the engine's player loop: the host calls Frame once a frame; messages are found by
// name, private ones too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static float fixedAccumulator;
        static RenderTexture renderSource;

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(Any | BindingFlags.DeclaredOnly).Where(m => m.Name == name)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            }
            methods[(type, name)] = found;
            return found;
        }

        /// Calls a message by name on one object; returns false when it has no such method. An
        /// exception it throws is logged and the frame goes on, as in the engine.
        internal static bool Call(object target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] callArgs = ps.Length == 0 ? null : ps.Select((p, i) => i < args.Length ? args[i] : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            object result;
            try
            {
                result = m.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return true;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            return true;
        }

        /// Calls a method by name, private ones too, on every enabled behaviour of the GameObject.
        public static void InvokeMessage(GameObject go, string method, object arg)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (b.destroyed || !b.enabled) continue;
                if (arg == null) Call(b, method);
                else Call(b, method, arg);
            }
        }

        static IEnumerable<GameObject> ActiveTree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToArray())
            {
                if (!child.gameObject.activeSelf) continue;
                foreach (var g in ActiveTree(child.gameObject)) yield return g;
            }
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.awoken || b.destroyed) return;
            b.awoken = true;
            Call(b, "Awake");
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var g in ActiveTree(go).ToArray())
            {
                foreach (var c in g.components.ToArray())
                {
                    if (!g.activeInHierarchy) break;
                    if (!(c is Behaviour b) || b.destroyed) continue;
                    if (!b.awoken) Wake(b);
                    else if (b.enabled) Call(b, "OnEnable");
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var g in ActiveTree(go).ToArray())
            {
                foreach (var c in g.components.ToArray())
                {
                    if (!(c is Behaviour b) || !b.awoken || b.destroyed) continue;
                    if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                    if (b.enabled) Call(b, "OnDisable");
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            pendingDestroys.Add((obj, time));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c, active);
                var parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                go.destroyed = true;
                GameObject.all.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else
            {
                Call(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && b.awoken)
            {
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                if (active && b.enabled) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        static MonoBehaviour[] LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                {
                    if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed && mb.awoken) list.Add(mb);
                }
            }
            return list.ToArray();
        }

        static void Send(MonoBehaviour[] behaviours, string message)
        {
            foreach (var b in behaviours)
            {
                if (b.isActiveAndEnabled && FindMethod(b.GetType(), message) != null) Call(b, message);
            }
        }

        static void RunStarts()
        {
            foreach (var b in LiveBehaviours())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                Call(b, "Start");
            }
        }

        /// Runs one frame of dt seconds (scaled by Time.timeScale for the game clock).
        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // Unity clamps Time.deltaTime to Time.maximumDeltaTime. Here a long dt passes through
            // whole, so one call can run many FixedUpdate steps.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            RunStarts();

            fixedAccumulator += Time.deltaTime;
            if (Time.timeScale > 0)
            {
                float frameDelta = Time.deltaTime;
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    Send(LiveBehaviours(), "FixedUpdate");
                }
                Time.deltaTime = frameDelta;
            }

            RunStarts();
            var live = LiveBehaviours();
            Send(live, "Update");

            foreach (var b in LiveBehaviours())
            {
                foreach (var co in b.coroutines.ToArray())
                {
                    if (co.lastStepFrame != Time.frameCount) co.Step();
                }
            }

            EPPZ.Cloud.Cloud.DeliverChanges();
            Animator.StepAll(Time.deltaTime);
            Send(LiveBehaviours(), "LateUpdate");
            ParticleSystem.StepAll(Time.deltaTime);
            Render();

            // Due destroys run here after LateUpdate and rendering. Unity finishes a Destroy after
            // the Update loop and before rendering, so OnPreRender, OnRenderImage and OnPostRender
            // here can still see objects that Unity would already have removed.
            foreach (var pending in pendingDestroys.ToArray())
            {
                if (pending.time > Time.time) continue;
                pendingDestroys.Remove(pending);
                DestroyNow(pending.obj);
            }
            Input.EndFrame();
        }

        static void Render()
        {
            foreach (var cam in Object.FindObjectsOfType<Camera>())
            {
                var behaviours = cam.gameObject.components.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled && b.awoken).ToArray();
                Send(behaviours, "OnPreRender");
                foreach (var b in behaviours)
                {
                    if (!b.isActiveAndEnabled || FindMethod(b.GetType(), "OnRenderImage") == null) continue;
                    if (renderSource == null) renderSource = new RenderTexture(Screen.width, Screen.height, 24);
                    Call(b, "OnRenderImage", renderSource, null);
                }
                Send(behaviours, "OnPostRender");
            }
        }

        /// Destroys every object at once and sets the clocks back, so a host can build a new scene.
        public static void Clear()
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.transform.parent == null) DestroyNow(go);
            }
            pendingDestroys.Clear();
            EPPZ.Cloud.Cloud.Reset();
            fixedAccumulator = 0;
            Time.frameCount = 0;
            Time.time = Time.unscaledTime = Time.fixedTime = 0;
            Time.timeScale = 1;
        }
    }
}

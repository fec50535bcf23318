// Stand-in for the engine's Animator: plays the states of a host-built controller, fires their
// animation events by name and takes transitions on its parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal string m_LayerName;
        internal float m_Length;
        internal float m_NormalizedTime;
        internal bool m_Loop;

        public float length { get { return m_Length; } }
        /// <summary>Whole part is the loop count; a non-looping state passes 1 and goes on.</summary>
        public float normalizedTime { get { return m_NormalizedTime; } }
        public bool loop { get { return m_Loop; } }

        public bool IsName(string name)
        {
            return name == m_Name || name == m_LayerName + "." + m_Name;
        }
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> s_Animators = new List<Animator>();

        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] bool m_KeepStateOnDisable;

        class LayerState
        {
            public AnimatorState state;
            public float time;
        }

        RuntimeAnimatorController m_BuiltFor;
        LayerState[] m_Layers;
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

        public float speed = 1f;

        public Animator()
        {
            s_Animators.Add(this);
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public bool keepAnimatorControllerStateOnDisable
        {
            get { return m_KeepStateOnDisable; }
            set { m_KeepStateOnDisable = value; }
        }

        /// <summary>Each layer in its default state at time 0, parameters at their defaults.</summary>
        void Rebuild()
        {
            m_BuiltFor = m_Controller;
            m_Floats.Clear();
            m_Bools.Clear();
            if (m_Controller == null)
            {
                m_Layers = new LayerState[0];
                return;
            }
            m_Layers = new LayerState[m_Controller.layers.Count];
            for (int i = 0; i < m_Layers.Length; i++)
                m_Layers[i] = new LayerState { state = m_Controller.layers[i].defaultState };
            foreach (AnimatorControllerParameter parameter in m_Controller.parameters)
            {
                switch (parameter.type)
                {
                    case AnimatorControllerParameterType.Float:
                        m_Floats[parameter.name] = parameter.defaultFloat;
                        break;
                    default:
                        m_Bools[parameter.name] = parameter.defaultBool;
                        break;
                }
            }
        }

        /// <summary>
        /// Like the engine, an animator on an inactive GameObject is not playing: parameters and
        /// Play calls made then are dropped.
        /// </summary>
        bool Ready()
        {
            if (m_BuiltFor != m_Controller || m_Layers == null)
                Rebuild();
            return gameObject.activeInHierarchy && m_Controller != null;
        }

        /// <summary>Deactivating the GameObject resets states and parameters unless kept.</summary>
        void OnDisable()
        {
            if (enabled && !m_KeepStateOnDisable)
                Rebuild();
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (!Ready())
                return;
            for (int i = 0; i < m_Layers.Length; i++)
            {
                if (layer >= 0 && i != layer)
                    continue;
                AnimatorState state = m_Controller.layers[i].FindState(stateName);
                if (state == null)
                    continue;
                LayerState current = m_Layers[i];
                if (float.IsNegativeInfinity(normalizedTime))
                {
                    if (current.state != state)
                    {
                        current.state = state;
                        current.time = 0f;
                    }
                }
                else
                {
                    current.state = state;
                    current.time = normalizedTime * state.length;
                }
                return;
            }
            Debug.LogWarning("Animator.Play: state could not be found: " + stateName);
        }

        /// <summary>
        /// A name that is not one of the controller's parameters is added here with no warning, and
        /// SetTrigger and SetFloat do the same; Unity instead logs that the parameter does not
        /// exist and stores nothing.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            if (Ready())
                m_Bools[name] = value;
        }

        /// <summary>
        /// A name that was never set reads as false with no warning; Unity also logs that the
        /// parameter does not exist.
        /// </summary>
        public bool GetBool(string name)
        {
            Ready();
            bool value;
            return m_Bools.TryGetValue(name, out value) && value;
        }

        public void SetTrigger(string name)
        {
            if (Ready())
                m_Bools[name] = true;
        }

        public void SetFloat(string name, float value)
        {
            if (Ready())
                m_Floats[name] = value;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Ready();
            LayerState current = m_Layers[layerIndex];
            var info = new AnimatorStateInfo();
            info.m_LayerName = m_Controller.layers[layerIndex].name;
            if (current.state != null)
            {
                info.m_Name = current.state.name;
                info.m_Length = current.state.length;
                info.m_Loop = current.state.loop;
                info.m_NormalizedTime = current.time / current.state.length;
            }
            return info;
        }

        /// <summary>
        /// Steps the animator by deltaTime times speed, enabled or not: advances each layer's
        /// state, fires the events it passes, then takes the first transition whose conditions
        /// hold. Update(0) only applies what Play set.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (!Ready())
                return;
            float dt = deltaTime * speed;
            for (int i = 0; i < m_Layers.Length; i++)
            {
                LayerState current = m_Layers[i];
                if (current.state == null)
                    continue;
                AnimatorState state = current.state;
                float previous = current.time;
                current.time += dt * state.speed;
                if (current.time > previous)
                    FireEvents(state, previous, current.time);
                if (current.state == state)
                    TakeTransition(m_Controller.layers[i], current);
            }
        }

        /// <summary>Events in (from, to], and those at 0 when the state starts from 0.</summary>
        void FireEvents(AnimatorState state, float from, float to)
        {
            foreach (AnimationEvent animationEvent in state.events.ToArray())
            {
                int passes = 0;
                if (state.loop && state.length > 0f)
                {
                    float first = Mathf.Floor((from - animationEvent.time) / state.length) + 1f;
                    float last = Mathf.Floor((to - animationEvent.time) / state.length);
                    passes = (int)Mathf.Max(0f, last - first + 1f);
                }
                else if (animationEvent.time > from && animationEvent.time <= to)
                {
                    passes = 1;
                }
                if (from == 0f && animationEvent.time == 0f)
                    passes = Mathf.Max(passes, 1);
                for (int n = 0; n < passes && gameObject != null; n++)
                    EngineLoop.InvokeMessage(gameObject, animationEvent.functionName, animationEvent.argument);
            }
        }

        void TakeTransition(AnimatorControllerLayer layer, LayerState current)
        {
            AnimatorStateTransition taken = null;
            foreach (AnimatorStateTransition transition in layer.anyStateTransitions)
            {
                if ((transition.canTransitionToSelf || transition.destinationState != current.state) && Holds(transition, current))
                {
                    taken = transition;
                    break;
                }
            }
            if (taken == null)
            {
                foreach (AnimatorStateTransition transition in current.state.transitions)
                {
                    if (Holds(transition, current))
                    {
                        taken = transition;
                        break;
                    }
                }
            }
            if (taken == null)
                return;
            foreach (AnimatorCondition condition in taken.conditions)
            {
                AnimatorControllerParameter parameter = m_Controller.parameters.Find(p => p.name == condition.parameter);
                if (parameter != null && parameter.type == AnimatorControllerParameterType.Trigger)
                    m_Bools[condition.parameter] = false;
            }
            // The state switches at once and restarts at time 0, so any transition duration or
            // offset is ignored in this stub; Unity blends into the destination over the
            // transition's duration and can start it at an offset.
            current.state = taken.destinationState;
            current.time = 0f;
        }

        bool Holds(AnimatorStateTransition transition, LayerState current)
        {
            // Once the state's normalized time reaches exitTime, this test passes on every later
            // step, so the transition is taken as soon as its conditions hold; in Unity the
            // exit-time condition is true only on the frame that crosses exitTime, and for values
            // under 1 it is checked again on each loop.
            if (transition.hasExitTime && current.time / current.state.length < transition.exitTime)
                return false;
            if (!transition.hasExitTime && transition.conditions.Count == 0)
                return false;
            foreach (AnimatorCondition condition in transition.conditions)
            {
                bool flag;
                float floatValue;
                m_Floats.TryGetValue(condition.parameter, out floatValue);
                m_Bools.TryGetValue(condition.parameter, out flag);
                switch (condition.mode)
                {
                    case AnimatorConditionMode.If:
                        if (!flag) return false;
                        break;
                    case AnimatorConditionMode.IfNot:
                        if (flag) return false;
                        break;
                    case AnimatorConditionMode.Greater:
                        if (!(floatValue > condition.threshold)) return false;
                        break;
                    case AnimatorConditionMode.Less:
                        if (!(floatValue < condition.threshold)) return false;
                        break;
                }
            }
            return true;
        }

        /// <summary>Called by the frame loop: steps every enabled animator on an active GameObject.</summary>
        internal static void StepAll(float dt)
        {
            s_Animators.RemoveAll(a => a == null);
            foreach (Animator animator in s_Animators.ToArray())
            {
                if (animator != null && animator.isActiveAndEnabled)
                    animator.Update(dt);
            }
        }
    }
}

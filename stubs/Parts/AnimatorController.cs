// Stand-in for the engine's animator controller asset, built by the host: layers of states (each
// with a length, looping, events and transitions), parameters, and transitions on conditions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Bool = 4,
        Trigger = 9
    }

    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public bool defaultBool;
    }

    /// <summary>
    /// Calls functionName on the behaviours of the animator's GameObject when the state's time
    /// passes time (seconds). The argument passed is stringParameter when set, else intParameter
    /// when not 0, else floatParameter when not 0, else none.
    /// </summary>
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;

        internal object argument
        {
            get
            {
                if (!string.IsNullOrEmpty(stringParameter))
                    return stringParameter;
                if (intParameter != 0)
                    return intParameter;
                if (floatParameter != 0f)
                    return floatParameter;
                return null;
            }
        }
    }

    public class AnimatorCondition
    {
        public AnimatorConditionMode mode;
        public string parameter;
        public float threshold;
    }

    /// <summary>
    /// Taken when every condition holds and, with hasExitTime, once the source state's normalized
    /// time reaches exitTime. Transitions are instant.
    /// </summary>
    public class AnimatorStateTransition
    {
        public AnimatorState destinationState;
        public bool hasExitTime;
        public float exitTime = 1f;
        /// <summary>For a transition from any state: whether it may restart the state it leads to.</summary>
        public bool canTransitionToSelf = true;
        public readonly List<AnimatorCondition> conditions = new List<AnimatorCondition>();

        public void AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
        {
            conditions.Add(new AnimatorCondition { mode = mode, threshold = threshold, parameter = parameter });
        }
    }

    public class AnimatorState
    {
        public string name;
        /// <summary>Length of the state's clip in seconds.</summary>
        public float length = 1f;
        public bool loop;
        public float speed = 1f;
        public readonly List<AnimationEvent> events = new List<AnimationEvent>();
        public readonly List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();

        public AnimationEvent AddEvent(float time, string functionName)
        {
            var animationEvent = new AnimationEvent { time = time, functionName = functionName };
            events.Add(animationEvent);
            return animationEvent;
        }

        public AnimatorStateTransition AddTransition(AnimatorState destinationState)
        {
            var transition = new AnimatorStateTransition { destinationState = destinationState };
            transitions.Add(transition);
            return transition;
        }
    }

    public class AnimatorControllerLayer
    {
        public string name;
        /// <summary>The state the layer starts in; the first state added unless set.</summary>
        public AnimatorState defaultState;
        public readonly List<AnimatorState> states = new List<AnimatorState>();
        /// <summary>Transitions from any state, checked before the current state's own.</summary>
        public readonly List<AnimatorStateTransition> anyStateTransitions = new List<AnimatorStateTransition>();

        public AnimatorState FindState(string stateName)
        {
            return states.Find(s => s.name == stateName || name + "." + s.name == stateName);
        }
    }

    /// <summary>
    /// Build with AddParameter, AddLayer, AddState and the states' AddTransition / AddEvent; a
    /// layer index past the last layer adds layers.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public readonly List<AnimatorControllerLayer> layers = new List<AnimatorControllerLayer>();
        public readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();

        public AnimatorControllerParameter AddParameter(string name, AnimatorControllerParameterType type)
        {
            var parameter = new AnimatorControllerParameter { name = name, type = type };
            parameters.Add(parameter);
            return parameter;
        }

        public AnimatorControllerLayer AddLayer(string name)
        {
            var layer = new AnimatorControllerLayer { name = name };
            layers.Add(layer);
            return layer;
        }

        public AnimatorState AddState(string name, float length, bool loop = false, int layer = 0)
        {
            while (layers.Count <= layer)
                AddLayer(layers.Count == 0 ? "Base Layer" : "Layer " + layers.Count);
            var state = new AnimatorState { name = name, length = length, loop = loop };
            AnimatorControllerLayer target = layers[layer];
            target.states.Add(state);
            if (target.defaultState == null)
                target.defaultState = state;
            return state;
        }

        public AnimatorStateTransition AddAnyStateTransition(AnimatorState destinationState, int layer = 0)
        {
            var transition = new AnimatorStateTransition { destinationState = destinationState };
            layers[layer].anyStateTransitions.Add(transition);
            return transition;
        }
    }
}

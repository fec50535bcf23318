// Stand-in for the engine's UnityEvent: runtime listeners, plus persistent ones (a target object
// and a method name) that Instantiate carries over to the clone's own objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_Calls.Add(call);
        }

        /// <summary>Removes the runtime listeners; persistent ones stay, as in the engine.</summary>
        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        /// <summary>
        /// For the host, in place of the editor: a listener saved with the event, so a clone made by
        /// Instantiate calls the method on the clone of its target when the target is inside the
        /// cloned hierarchy.
        /// </summary>
        public void AddPersistentListener(UnityAction call)
        {
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });
        }

        public void Invoke()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null)
                    continue;
                MethodInfo method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                try
                {
                    method.Invoke(call.target, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            foreach (UnityAction call in m_Calls.ToArray())
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

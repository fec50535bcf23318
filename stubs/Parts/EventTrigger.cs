// Stand-in for the engine's EventTrigger: calls its entries' callbacks for the pointer events the
// event system sends to its GameObject (the callbacks take no event data here).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3,
        Drag = 5
    }

    /// <summary>
    /// As in the engine it handles drags too, so a drag that starts on it stays with it instead of
    /// passing to a scroll list behind it.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerDown;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers { get { return m_Delegates; } set { m_Delegates = value; } }

        void Execute(EventTriggerType id)
        {
            foreach (Entry entry in m_Delegates)
            {
                if (entry.eventID == id)
                    entry.callback.Invoke();
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerDown);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerUp);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            Execute(EventTriggerType.Drag);
        }
    }
}

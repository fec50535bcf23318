// Stand-in for the engine's event system and its standalone input module: raycasts the pointer
// against UI graphics and sends pointer down, up, click and drag events to their handlers.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Runs the pointer handling of a standalone input module inside EventSystem.Update, for the
    /// mouse's left button only. It raycasts UI graphics, finds handlers up the parent chain, and
    /// keeps one PointerEventData between frames so that press, drag and release are tracked across
    /// updates. Unlike Unity, there is no separate input module component, and right and middle
    /// buttons, touches, scrolling, and enter or exit events are not sent.
    /// </summary>
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system is ignored here, while Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        [SerializeField] int m_DragThreshold = 10;

        PointerEventData m_Pointer;

        public static EventSystem current { get; set; }

        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            if (current == this)
                current = null;
        }

        /// <summary>Whether the mouse is over a UI graphic that is a raycast target.</summary>
        public bool IsPointerOverGameObject()
        {
            // Only UI graphics under a canvas count, and the raycast is made on this call; Unity
            // asks the input module, so objects hit by any raycaster, physics raycasters included,
            // also count.
            return RaycastTop(Input.mousePosition) != null;
        }

        /// <summary>
        /// The topmost raycast-target graphic under a screen point: of active, enabled graphics
        /// under a canvas, the one drawn last (latest in hierarchy order).
        /// </summary>
        static GameObject RaycastTop(Vector2 screenPosition)
        {
            Graphic top = null;
            List<int> topOrder = null;
            Graphic.all.RemoveAll(g => g == null);
            foreach (Graphic graphic in Graphic.all)
            {
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.rectTransform == null)
                    continue;
                Canvas canvas = graphic.canvas;
                if (canvas == null || !Contains(graphic.rectTransform, canvas, screenPosition))
                    continue;
                // Graphics under different roots are ordered here by the roots' instance IDs, and
                // canvas sorting order and camera distance play no part, whereas Unity sorts
                // raycast hits by those.
                List<int> order = HierarchyOrder(graphic.transform);
                if (top == null || Compare(order, topOrder) > 0)
                {
                    top = graphic;
                    topOrder = order;
                }
            }
            return top != null ? top.gameObject : null;
        }

        static bool Contains(RectTransform rect, Canvas canvas, Vector2 screenPosition)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            for (int i = 0; i < 4; i++)
            {
                if (camera != null)
                    corners[i] = camera.WorldToScreenPoint(corners[i]);
            }
            float xMin = Mathf.Min(corners[0].x, corners[2].x), xMax = Mathf.Max(corners[0].x, corners[2].x);
            float yMin = Mathf.Min(corners[0].y, corners[2].y), yMax = Mathf.Max(corners[0].y, corners[2].y);
            return screenPosition.x >= xMin && screenPosition.x <= xMax && screenPosition.y >= yMin && screenPosition.y <= yMax;
        }

        static List<int> HierarchyOrder(Transform transform)
        {
            var order = new List<int>();
            for (Transform t = transform; t != null; t = t.parent)
                order.Insert(0, t.parent != null ? t.GetSiblingIndex() : t.root.gameObject.GetInstanceID());
            return order;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
            {
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            }
            return a.Count.CompareTo(b.Count);
        }

        /// <summary>The first component on the GameObject or its parents that handles T.</summary>
        public static GameObject GetEventHandler<T>(GameObject target) where T : IEventSystemHandler
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (T handler in t.GetComponents<T>())
                {
                    if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                        return t.gameObject;
                }
            }
            return null;
        }

        static void Execute<T>(GameObject target, Action<T> send) where T : IEventSystemHandler
        {
            if (target == null)
                return;
            foreach (T handler in target.GetComponents<T>())
            {
                if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                    send(handler);
            }
        }

        /// <summary>
        /// The input module's step for the mouse's left button: press sends pointer down and picks
        /// the click and drag handlers; moving past pixelDragThreshold begins a drag (cancelling the
        /// click unless the same object handles both); release sends pointer up, a click when
        /// released over the pressed handler, and end drag.
        /// </summary>
        void Update()
        {
            if (current != this)
                return;
            Vector2 position = Input.mousePosition;
            if (m_Pointer == null)
                m_Pointer = new PointerEventData(this) { position = position };
            PointerEventData pointer = m_Pointer;
            pointer.delta = position - pointer.position;
            pointer.position = position;
            pointer.button = PointerEventData.InputButton.Left;
            GameObject hit = RaycastTop(position);
            pointer.pointerEnter = hit;

            if (Input.GetMouseButtonDown(0))
            {
                pointer.pressPosition = position;
                pointer.eligibleForClick = true;
                pointer.dragging = false;
                GameObject down = GetEventHandler<IPointerDownHandler>(hit);
                Execute<IPointerDownHandler>(down, h => h.OnPointerDown(pointer));
                pointer.pointerPress = down ?? GetEventHandler<IPointerClickHandler>(hit);
                pointer.pointerDrag = GetEventHandler<IDragHandler>(hit);
            }

            if (Input.GetMouseButton(0) && pointer.pointerDrag != null)
            {
                if (!pointer.dragging && (position - pointer.pressPosition).magnitude >= m_DragThreshold)
                {
                    Execute<IBeginDragHandler>(pointer.pointerDrag, h => h.OnBeginDrag(pointer));
                    pointer.dragging = true;
                    if (pointer.pointerPress != pointer.pointerDrag)
                    {
                        Execute<IPointerUpHandler>(pointer.pointerPress, h => h.OnPointerUp(pointer));
                        pointer.eligibleForClick = false;
                        pointer.pointerPress = null;
                    }
                }
                if (pointer.dragging && pointer.delta != Vector2.zero)
                    Execute<IDragHandler>(pointer.pointerDrag, h => h.OnDrag(pointer));
            }

            if (Input.GetMouseButtonUp(0))
            {
                Execute<IPointerUpHandler>(pointer.pointerPress, h => h.OnPointerUp(pointer));
                GameObject click = GetEventHandler<IPointerClickHandler>(hit);
                if (pointer.pointerPress != null && pointer.pointerPress == click && pointer.eligibleForClick)
                    Execute<IPointerClickHandler>(click, h => h.OnPointerClick(pointer));
                if (pointer.pointerDrag != null && pointer.dragging)
                    Execute<IEndDragHandler>(pointer.pointerDrag, h => h.OnEndDrag(pointer));
                pointer.eligibleForClick = false;
                pointer.pointerPress = null;
                pointer.pointerDrag = null;
                pointer.dragging = false;
            }
        }
    }
}

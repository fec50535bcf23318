/*
 * Reports whether a scroll view is in use. Drag state comes from the EventSystem's begin-drag and
 * end-drag callbacks, and wheel scrolling comes from this frame's mouse scroll delta.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollRectDragInfo : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
    public bool isMouseWheelScrolling {
        get {
            return Input.mouseScrollDelta.y != 0;
        }
    }
    public bool isScrolling {
        get {
            return scrolling || Input.mouseScrollDelta.y != 0;
        }
    }

    bool scrolling;
    float wheelScrollT;

    public void OnBeginDrag(PointerEventData eventData) {
        scrolling = true;
    }
    public void OnEndDrag(PointerEventData eventData) {
        scrolling = false;
    }
    /// <summary>
    /// Empty body; present so the class implements IDragHandler.
    /// </summary>
    public void OnDrag(PointerEventData eventData) {
    }
}

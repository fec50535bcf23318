// Stand-in for the engine's ScrollRect and vertical layout: the scroll position moves the content
// inside the viewport; a layout group stacks its children top to bottom by sibling index.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

        RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        /// <summary>
        /// 0 with the content's bottom at the viewport's bottom, 1 with its top at the top. Set
        /// values are clamped to 0..1, where the engine's clamped or elastic movement ends up.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get
            {
                float contentMin, viewMin, hidden;
                Measure(out contentMin, out viewMin, out hidden);
                if (hidden <= 0f)
                    return viewMin > contentMin ? 1f : 0f;
                return (viewMin - contentMin) / hidden;
            }
            set
            {
                float contentMin, viewMin, hidden;
                Measure(out contentMin, out viewMin, out hidden);
                if (hidden <= 0f)
                    return;
                float target = viewMin - Mathf.Clamp01(value) * hidden;
                m_Content.anchoredPosition += new Vector2(0f, target - contentMin);
            }
        }

        /// <summary>Bottoms of the content and the viewport in the viewport's space, and the content height it cannot show.</summary>
        void Measure(out float contentMin, out float viewMin, out float hidden)
        {
            RectTransform view = viewRect;
            Vector3 bottom = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(0f, m_Content.rect.yMin, 0f)));
            contentMin = bottom.y;
            viewMin = view.rect.yMin;
            hidden = m_Content.rect.height - view.rect.height;
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        void OnEnable()
        {
            SetLayout();
        }

        void LateUpdate()
        {
            SetLayout();
        }

        protected abstract void SetLayout();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Anchors each active child to the top left and places it below the one before, keeping
        /// its size.
        /// </summary>
        protected override void SetLayout()
        {
            float y = 0f;
            foreach (Transform child in transform)
            {
                RectTransform rect = child as RectTransform;
                if (rect == null || !child.gameObject.activeSelf)
                    continue;
                Vector2 size = rect.rect.size;
                rect.anchorMin = new Vector2(0f, 1f);
                rect.anchorMax = new Vector2(0f, 1f);
                rect.sizeDelta = size;
                rect.anchoredPosition = new Vector2(rect.pivot.x * size.x, -y - (1f - rect.pivot.y) * size.y);
                y += size.y + spacing;
            }
        }
    }
}

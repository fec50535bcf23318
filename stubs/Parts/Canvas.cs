// Stand-in for the engine's Canvas and CanvasScaler: a screen-space canvas's RectTransform spans
// the screen in pixels divided by the scale factor, which the scaler works out from the screen.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] Camera m_WorldCamera;
        [SerializeField] float m_ScaleFactor = 1f;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_WorldCamera; } set { m_WorldCamera = value; } }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = value;
                UpdateRect();
            }
        }

        void OnEnable()
        {
            UpdateRect();
        }

        /// <summary>
        /// A screen-space canvas is sized to the screen over the scale factor and scaled back up,
        /// its centre on the screen's centre, so its world units are screen pixels.
        /// </summary>
        void UpdateRect()
        {
            RectTransform rect = transform as RectTransform;
            if (m_RenderMode == RenderMode.WorldSpace || rect == null)
                return;
            rect.sizeDelta = new Vector2(Screen.width / m_ScaleFactor, Screen.height / m_ScaleFactor);
            rect.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            rect.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        void OnEnable()
        {
            Handle();
        }

        void Update()
        {
            Handle();
        }

        /// <summary>
        /// With ScaleWithScreenSize the factor blends the width and height ratios to the
        /// reference resolution in log space by matchWidthOrHeight (0 width, 1 height).
        /// </summary>
        void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null)
                return;
            float factor = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float logWidth = (float)Math.Log2(Screen.width / m_ReferenceResolution.x);
                float logHeight = (float)Math.Log2(Screen.height / m_ReferenceResolution.y);
                factor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
            }
            canvas.scaleFactor = factor;
        }
    }
}

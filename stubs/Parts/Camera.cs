// Stand-in for the engine's Camera: projection, viewport and screen conversions and rays from the
// camera's transform; rendering does nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every constructed camera in a static list, from which destroyed ones are pruned and
    /// inactive ones skipped when main is read. Screen points map to viewport fractions of
    /// pixelRect, and then to world points through the inverse of the camera's position and
    /// rotation with z flipped, so the view looks down -z. Projection and view matrices are worked
    /// out from the fields and transform on each read and have no setters, unlike Unity, where
    /// scripts may assign them.
    /// </summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] RenderTexture m_TargetTexture;
        float m_Aspect;
        bool m_AspectSet;

        public Camera()
        {
            s_Cameras.Add(this);
        }

        /// <summary>The first enabled camera on an active GameObject tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in allCameras)
                {
                    if (camera.CompareTag("MainCamera"))
                        return camera;
                }
                return null;
            }
        }

        /// <summary>Enabled cameras on active GameObjects, in the order they were made.</summary>
        static Camera[] allCameras
        {
            get
            {
                s_Cameras.RemoveAll(c => c == null);
                return s_Cameras.FindAll(c => c.isActiveAndEnabled).ToArray();
            }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        /// <summary>Width over height of the pixel rectangle unless set.</summary>
        public float aspect
        {
            get { return m_AspectSet ? m_Aspect : (float)pixelWidth / pixelHeight; }
            set { m_Aspect = value; m_AspectSet = true; }
        }

        /// <summary>The target texture's size when one is set, otherwise the screen's.</summary>
        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Orthographic)
                {
                    float halfWidth = m_OrthographicSize * aspect;
                    return Matrix4x4.Ortho(-halfWidth, halfWidth, -m_OrthographicSize, m_OrthographicSize, m_NearClipPlane, m_FarClipPlane);
                }
                return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
            }
        }

        /// <summary>World to view space, where the camera looks down -z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        /// <summary>x, y in 0..1 across the view; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float depth = position.z;
            float halfHeight = m_Orthographic ? m_OrthographicSize : depth * Mathf.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
            float halfWidth = halfHeight * aspect;
            Vector3 view = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, -depth);
            return cameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 direction = m_Orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        /// <summary>
        /// Empty body, so shader and replacementTag are ignored; in Unity this renders the camera
        /// once, with objects drawn by the replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
        }
    }
}

// Stand-in for the engine's physics queries: ray and sphere casts against box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        [SerializeField] bool m_Enabled = true;

        public Collider()
        {
            all.Add(this);
        }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// Distance along the ray to where a sphere of the radius first touches this collider, or
        /// -1; inside is true when the sphere overlaps it at the ray's start.
        /// </summary>
        internal virtual bool Cast(Ray ray, float radius, out float distance, out Vector3 normal, out bool inside)
        {
            distance = -1f;
            normal = Vector3.zero;
            inside = false;
            // A collider of any type other than BoxCollider reports no hit in this stub, while the
            // engine's sphere, capsule and mesh colliders are hit by queries.
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        /// <summary>
        /// Slab test in the box's local space. A sphere cast widens each half extent by the radius
        /// measured in that axis's local units.
        /// </summary>
        internal override bool Cast(Ray ray, float radius, out float distance, out Vector3 normal, out bool inside)
        {
            distance = -1f;
            normal = Vector3.zero;
            inside = false;
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Matrix4x4 toLocal = toWorld.inverse;
            Vector3 origin = toLocal.MultiplyPoint3x4(ray.origin);
            Vector3 direction = toLocal.MultiplyVector(ray.direction);
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            int enterAxis = 0;
            float enterSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float axisScale = ((Vector3)toWorld.GetColumn(axis)).magnitude;
                // Widening each half extent turns the target into a larger box with square edges
                // and corners. A sphere cast passing near a corner can therefore hit here where
                // the engine, whose target is rounded by the radius, misses.
                float half = Mathf.Abs(m_Size[axis]) * 0.5f + radius / axisScale;
                float min = m_Center[axis] - half;
                float max = m_Center[axis] + half;
                if (Mathf.Abs(direction[axis]) < 1e-8f)
                {
                    if (origin[axis] < min || origin[axis] > max)
                        return false;
                    continue;
                }
                float t1 = (min - origin[axis]) / direction[axis];
                float t2 = (max - origin[axis]) / direction[axis];
                float sign = -1f;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    sign = 1f;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterAxis = axis;
                    enterSign = sign;
                }
                tExit = Mathf.Min(tExit, t2);
                if (tEnter > tExit)
                    return false;
            }
            if (tExit < 0f)
                return false;
            if (tEnter < 0f)
            {
                inside = true;
                distance = 0f;
                return true;
            }
            Vector3 localNormal = Vector3.zero;
            localNormal[enterAxis] = enterSign;
            normal = toLocal.transpose.MultiplyVector(localNormal).normalized;
            distance = tEnter;
            return true;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;

        public Collider collider { get { return m_Collider; } }
        /// <summary>
        /// This is always the collider's own transform here; the engine gives the attached
        /// Rigidbody's transform when there is one.
        /// </summary>
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(ray, 0f, maxDistance, layerMask);
            hitInfo = default(RaycastHit);
            if (hits.Count == 0)
                return false;
            hitInfo = hits[0];
            foreach (RaycastHit hit in hits)
            {
                if (hit.distance < hitInfo.distance)
                    hitInfo = hit;
            }
            return true;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Cast(ray, 0f, maxDistance, layerMask), results);
        }

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Cast(ray, radius, maxDistance, layerMask), results);
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = Mathf.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = hits[i];
            return count;
        }

        /// <summary>
        /// One hit per enabled collider on an active GameObject in the layer mask. A ray that
        /// starts inside a collider misses it; a sphere that starts overlapping one hits it at
        /// distance 0 with point zero and the normal against the ray, as the engine reports.
        /// </summary>
        static List<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Collider.all.RemoveAll(c => c == null);
            foreach (Collider collider in Collider.all.ToArray())
            {
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                float distance;
                Vector3 normal;
                bool inside;
                if (!collider.Cast(ray, radius, out distance, out normal, out inside) || distance > maxDistance)
                    continue;
                if (inside && radius == 0f)
                    continue;
                var hit = new RaycastHit();
                hit.m_Collider = collider;
                hit.m_Distance = distance;
                if (inside)
                {
                    hit.m_Normal = -ray.direction;
                }
                else
                {
                    hit.m_Normal = normal;
                    hit.m_Point = ray.GetPoint(distance) - normal * radius;
                }
                hits.Add(hit);
            }
            return hits;
        }
    }
}

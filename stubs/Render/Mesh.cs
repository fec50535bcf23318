// Stand-in for the engine's Mesh: keeps its vertex data (one submesh); array getters return copies,
// as the engine's do.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Color[] m_Colors = new Color[0];
        private Vector4[][] m_UVs = new Vector4[8][];
        private int[] m_Triangles = new int[0];
        private Bounds m_Bounds;

        /// <summary>
        /// The mesh filter this mesh is the own mesh of (copied by, or set through, its .mesh), if any.
        /// </summary>
        internal Object owner;

        public Mesh()
        {
            name = "";
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = (Vector3[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = (Color[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return GetUV2(0); }
            set { SetUV2(0, value); }
        }

        public Vector2[] uv2
        {
            get { return GetUV2(1); }
            set { SetUV2(1, value); }
        }

        public Vector2[] uv3
        {
            get { return GetUV2(2); }
            set { SetUV2(2, value); }
        }

        /// <summary>
        /// Setting the triangles recalculates the bounds, as in the engine.
        /// </summary>
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                m_Triangles = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }

        public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }

        public void SetColors(List<Color> inColors) { m_Colors = inColors.ToArray(); }

        public void SetUVs(int channel, List<Vector4> uvs) { m_UVs[channel] = uvs.ToArray(); }

        public void GetUVs(int channel, List<Vector4> uvs)
        {
            uvs.Clear();
            if (m_UVs[channel] != null)
            {
                uvs.AddRange(m_UVs[channel]);
            }
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
        {
            m_Triangles = triangles.ToArray();
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        /// <summary>
        /// A hint to the graphics driver; there is none here.
        /// </summary>
        public void MarkDynamic()
        {
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// The copy a mesh filter makes for itself on its first read of .mesh.
        /// </summary>
        internal Mesh Copy()
        {
            Mesh copy = new Mesh();
            copy.name = name + " Instance";
            copy.m_Vertices = (Vector3[])m_Vertices.Clone();
            copy.m_Normals = (Vector3[])m_Normals.Clone();
            copy.m_Colors = (Color[])m_Colors.Clone();
            for (int i = 0; i < m_UVs.Length; i++)
            {
                copy.m_UVs[i] = m_UVs[i] == null ? null : (Vector4[])m_UVs[i].Clone();
            }
            copy.m_Triangles = (int[])m_Triangles.Clone();
            copy.m_Bounds = m_Bounds;
            return copy;
        }

        private Vector2[] GetUV2(int channel)
        {
            Vector4[] source = m_UVs[channel];
            if (source == null)
            {
                return new Vector2[0];
            }
            Vector2[] result = new Vector2[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                result[i] = new Vector2(source[i].x, source[i].y);
            }
            return result;
        }

        private void SetUV2(int channel, Vector2[] value)
        {
            Vector4[] result = new Vector4[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                result[i] = new Vector4(value[i].x, value[i].y, 0, 0);
            }
            m_UVs[channel] = result;
        }
    }
}

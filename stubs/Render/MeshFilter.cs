// Stand-in for the engine's MeshFilter: holds a mesh; reading .mesh gives the filter its own copy,
// as the engine does.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        private Mesh m_Instance;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !ReferenceEquals(m_Mesh, m_Instance))
                {
                    m_Instance = m_Mesh.Copy();
                    m_Mesh = m_Instance;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_Instance = value;
            }
        }
    }
}

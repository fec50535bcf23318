// Stand-in for the engine's MeshFilter: holds a mesh; reading .mesh gives the filter its own copy,
// as the engine does.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !ReferenceEquals(m_Mesh.owner, this))
                {
                    Mesh copy = m_Mesh.Copy();
                    copy.owner = this;
                    m_Mesh = copy;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                if (value != null)
                {
                    value.owner = this;
                }
            }
        }
    }
}

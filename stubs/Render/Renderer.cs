// Stand-in for the engine's Renderer, MeshRenderer and SpriteRenderer: they keep their material
// (and sprite) and draw nothing. Reading .material gives the renderer its own copy, as the engine does.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get { return transform.localToWorldMatrix; }
        }

        public Material material
        {
            get
            {
                if (m_Material != null && !ReferenceEquals(m_Material.owner, this))
                {
                    Material copy = new Material(m_Material);
                    copy.name = m_Material.name + " (Instance)";
                    copy.owner = this;
                    m_Material = copy;
                }
                return m_Material;
            }
            set { m_Material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }
}

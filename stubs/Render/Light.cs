// Stand-in for the engine's Light: keeps its shadow settings; lights nothing.
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public class Light : Behaviour
    {
        [SerializeField] private LightShadows m_Shadows = LightShadows.None;
        [SerializeField] private int m_ShadowCustomResolution = -1;

        public LightShadows shadows
        {
            get { return m_Shadows; }
            set { m_Shadows = value; }
        }

        public int shadowCustomResolution
        {
            get { return m_ShadowCustomResolution; }
            set { m_ShadowCustomResolution = value; }
        }
    }
}

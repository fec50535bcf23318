// Stand-in for the engine's Graphics and GL: there is no graphics device, so nothing is drawn.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }
    }

    public static class GL
    {
        /// <summary>
        /// The projection as the graphics device wants it; here the device uses the engine's own
        /// (OpenGL) convention, so it is returned unchanged.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
        {
            return proj;
        }
    }
}

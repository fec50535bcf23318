// Stand-in for the engine's Shader: named shaders and a store of global shader values.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each kind of global value in its own static dictionary keyed by name, where a getter
    /// gives a fixed default for a name never set; colors are stored as vectors, so a color and a
    /// vector set under one name replace each other.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();
        private static readonly Dictionary<string, Texture> globalTextures = new Dictionary<string, Texture>();
        private static readonly Dictionary<string, Matrix4x4> globalMatrices = new Dictionary<string, Matrix4x4>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The shader of that name; there is no shader library here, so every name has one.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!shaders.TryGetValue(name, out shader))
            {
                shader = new Shader(name);
                shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalFloat(string name, float value) { globalFloats[name] = value; }

        public static float GetGlobalFloat(string name)
        {
            float value;
            return globalFloats.TryGetValue(name, out value) ? value : 0f;
        }

        public static void SetGlobalVector(string name, Vector4 value) { globalVectors[name] = value; }

        public static Vector4 GetGlobalVector(string name)
        {
            Vector4 value;
            return globalVectors.TryGetValue(name, out value) ? value : new Vector4(0, 0, 0, 0);
        }

        public static void SetGlobalColor(string name, Color value) { globalVectors[name] = new Vector4(value.r, value.g, value.b, value.a); }

        public static Color GetGlobalColor(string name)
        {
            Vector4 v = GetGlobalVector(name);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public static void SetGlobalTexture(string name, Texture value) { globalTextures[name] = value; }

        public static Texture GetGlobalTexture(string name)
        {
            Texture value;
            return globalTextures.TryGetValue(name, out value) ? value : null;
        }

        public static void SetGlobalMatrix(string name, Matrix4x4 value) { globalMatrices[name] = value; }

        public static Matrix4x4 GetGlobalMatrix(string name)
        {
            Matrix4x4 value;
            return globalMatrices.TryGetValue(name, out value) ? value : Matrix4x4.identity;
        }
    }
}

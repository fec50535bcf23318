// Stand-in for the engine's Material: a plain store of a shader's property values and keywords.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector4[]> vectorArrays = new Dictionary<string, Vector4[]>();
        private readonly Dictionary<string, Matrix4x4[]> matrixArrays = new Dictionary<string, Matrix4x4[]>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader;

        /// <summary>
        /// The renderer this material was copied for by its .material, if any.
        /// </summary>
        internal Object owner;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
            vectorArrays = new Dictionary<string, Vector4[]>(source.vectorArrays);
            matrixArrays = new Dictionary<string, Matrix4x4[]>(source.matrixArrays);
            keywords = new HashSet<string>(source.keywords);
        }

        public void SetFloat(string name, float value) { floats[name] = value; }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetVector(string name, Vector4 value) { vectors[name] = value; }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            return vectors.TryGetValue(name, out value) ? value : new Vector4(0, 0, 0, 0);
        }

        public void SetColor(string name, Color value) { vectors[name] = new Vector4(value.r, value.g, value.b, value.a); }

        public Color GetColor(string name)
        {
            Vector4 v = GetVector(name);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public void SetTexture(string name, Texture value) { textures[name] = value; }

        public Texture GetTexture(string name)
        {
            Texture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }

        public void SetVectorArray(string name, Vector4[] values) { vectorArrays[name] = (Vector4[])values.Clone(); }

        public Vector4[] GetVectorArray(string name)
        {
            Vector4[] values;
            return vectorArrays.TryGetValue(name, out values) ? (Vector4[])values.Clone() : null;
        }

        public void SetMatrixArray(string name, Matrix4x4[] values) { matrixArrays[name] = (Matrix4x4[])values.Clone(); }

        public Matrix4x4[] GetMatrixArray(string name)
        {
            Matrix4x4[] values;
            return matrixArrays.TryGetValue(name, out values) ? (Matrix4x4[])values.Clone() : null;
        }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }

        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }
}

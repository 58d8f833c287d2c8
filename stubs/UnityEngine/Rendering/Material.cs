// A plain stand-in for Unity's Material: a shader and the properties and keywords set on it, kept by
// property id. Colours and vectors share one store, as they do in Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        private readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();
        private readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<int, float>(source.floats);
            vectors = new Dictionary<int, Vector4>(source.vectors);
            foreach (var pair in source.vectorArrays)
            {
                vectorArrays[pair.Key] = (Vector4[])pair.Value.Clone();
            }
            matrices = new Dictionary<int, Matrix4x4>(source.matrices);
            textures = new Dictionary<int, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => floats[nameID] = value;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        /// <summary>
        /// A property that was never set reads as zero here whatever the shader, and the same holds
        /// for vectors, colours, matrices (zero) and textures (null); a Unity material starts out
        /// with the default values its shader declares.
        /// </summary>
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float value) ? value : 0f;

        public void SetColor(string name, Color value) => SetVector(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => SetVector(nameID, value);

        public Color GetColor(string name) => GetVector(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => GetVector(nameID);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);

        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;

        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public Vector4 GetVector(int nameID) => vectors.TryGetValue(nameID, out Vector4 value) ? value : Vector4.zero;

        // The material keeps a copy, so later changes to the caller's array do not reach it.
        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);

        public void SetVectorArray(int nameID, Vector4[] values) => vectorArrays[nameID] = (Vector4[])values.Clone();

        public Vector4[] GetVectorArray(string name) => GetVectorArray(Shader.PropertyToID(name));

        public Vector4[] GetVectorArray(int nameID) => vectorArrays.TryGetValue(nameID, out Vector4[] values) ? (Vector4[])values.Clone() : null;

        public void SetMatrix(string name, Matrix4x4 value) => SetMatrix(Shader.PropertyToID(name), value);

        public void SetMatrix(int nameID, Matrix4x4 value) => matrices[nameID] = value;

        public Matrix4x4 GetMatrix(string name) => GetMatrix(Shader.PropertyToID(name));

        public Matrix4x4 GetMatrix(int nameID) => matrices.TryGetValue(nameID, out Matrix4x4 value) ? value : Matrix4x4.zero;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;

        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out Texture value) ? value : null;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }
}

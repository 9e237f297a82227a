// Stand-in for UnityEngine.Material: keeps its shader, properties and keywords; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<int, object> props = new Dictionary<int, object>();
        private HashSet<string> keywords = new HashSet<string>();
        private int queue = -1;
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        // A material asset read from Resources (NAME.asset.json) starts with no shader, its fields then set.
        private Material() : this((Shader)null) { }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; queue = source.queue; enableInstancing = source.enableInstancing;
            props = new Dictionary<int, object>(source.props); keywords = new HashSet<string>(source.keywords);
        }
        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        private T Get<T>(int id, T def) { return props.TryGetValue(id, out object v) && v is T t ? t : def; }
        /// <summary>
        /// Once a shader is set, any name counts as present, while Unity checks the shader's own
        /// properties; with no shader, only names set here count.
        /// </summary>
        public bool HasProperty(string name) { return props.ContainsKey(Shader.PropertyToID(name)) || shader != null; }
        public bool HasProperty(int id) { return props.ContainsKey(id) || shader != null; }
        public void SetColor(string name, Color value) { props[Shader.PropertyToID(name)] = value; }
        public void SetColor(int id, Color value) { props[id] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int id) { return Get(id, Color.white); }
        public void SetFloat(string name, float value) { props[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int id, float value) { props[id] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int id) { return Get(id, 0f); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int id, int value) { SetFloat(id, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int id) { return (int)GetFloat(id); }
        public void SetTexture(string name, Texture value) { props[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int id, Texture value) { props[id] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name), null); }
        public Texture GetTexture(int id) { return Get<Texture>(id, null); }
        public void SetTextureScale(string name, Vector2 value) { props[Shader.PropertyToID(name + "_ST.scale")] = value; }
        public Vector2 GetTextureScale(string name) { return Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one); }
        public void SetTextureOffset(string name, Vector2 value) { props[Shader.PropertyToID(name + "_ST.offset")] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero); }
        public void SetFloatArray(string name, float[] values) { props[Shader.PropertyToID(name)] = values; }
        public void SetBuffer(string name, object buffer) { props[Shader.PropertyToID(name)] = buffer; }
        /// <summary>
        /// Draws nothing and always returns true, whatever the pass index.
        /// </summary>
        public bool SetPass(int pass) { return true; }
        public void CopyPropertiesFromMaterial(Material mat) { props = new Dictionary<int, object>(mat.props); keywords = new HashSet<string>(mat.keywords); }
        /// <summary>
        /// Only the main color is blended; Unity's Lerp also blends the other color and float
        /// properties.
        /// </summary>
        public void Lerp(Material start, Material end, float t) { color = Color.Lerp(start.color, end.color, t); }
    }
}

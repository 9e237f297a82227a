// Stand-in for UnityEngine.MaterialPropertyBlock: per-renderer property overrides, kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        private Dictionary<int, object> props = new Dictionary<int, object>();
        public bool isEmpty { get { return props.Count == 0; } }
        public void Clear() { props.Clear(); }
        /// <summary>
        /// Unity has no such public method. This replaces this block's entries with a separate copy
        /// of b's dictionary, so later Set calls on either block leave the other alone.
        /// </summary>
        internal void CopyFrom(MaterialPropertyBlock b) { props = new Dictionary<int, object>(b.props); }
        public void SetColor(string name, Color value) { props[Shader.PropertyToID(name)] = value; }
        public void SetColor(int id, Color value) { props[id] = value; }
        public void SetFloat(string name, float value) { props[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int id, float value) { props[id] = value; }
        public void SetTexture(string name, Texture value) { props[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int id, Texture value) { props[id] = value; }
        public Color GetColor(string name) { return props.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color c ? c : Color.clear; }
        public float GetFloat(string name) { return props.TryGetValue(Shader.PropertyToID(name), out object v) && v is float f ? f : 0f; }
    }
}

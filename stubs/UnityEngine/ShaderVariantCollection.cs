// Stand-in for UnityEngine.ShaderVariantCollection: a set of shader variants; warming up compiles nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ShaderVariantCollection : Object
    {
        public struct ShaderVariant
        {
            public Shader shader;
            public Rendering.PassType passType;
            public string[] keywords;
        }
        private readonly List<ShaderVariant> variants = new List<ShaderVariant>();
        public bool isWarmedUp { get; private set; }
        public bool Add(ShaderVariant variant) { if (Contains(variant)) return false; variants.Add(variant); isWarmedUp = false; return true; }
        public bool Remove(ShaderVariant variant) { return variants.RemoveAll(v => Same(v, variant)) > 0; }
        public bool Contains(ShaderVariant variant) { return variants.Exists(v => Same(v, variant)); }
        private static bool Same(ShaderVariant a, ShaderVariant b) { return a.shader == b.shader && a.passType == b.passType && string.Join(" ", a.keywords ?? new string[0]) == string.Join(" ", b.keywords ?? new string[0]); }
        public void Clear() { variants.Clear(); isWarmedUp = false; }
        public void WarmUp() { isWarmedUp = true; }
    }
}

namespace UnityEngine.Rendering
{
    public enum PassType { Normal = 0, Vertex = 1, VertexLM = 2, ForwardBase = 4, ForwardAdd = 5, ShadowCaster = 8, Deferred = 10, Meta = 11, MotionVectors = 12, ScriptableRenderPipeline = 13, ScriptableRenderPipelineDefaultUnlit = 14 }
}

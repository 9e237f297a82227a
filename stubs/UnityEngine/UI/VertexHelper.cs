// Stand-in for UnityEngine.UI.VertexHelper and UIVertex: the vertex list a graphic would fill.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper : System.IDisposable
    {
        private readonly List<UIVertex> verts = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void Dispose() { Clear(); }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv2;
    }
}

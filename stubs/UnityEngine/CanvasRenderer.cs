// Stand-in for UnityEngine.CanvasRenderer: the per-graphic draw state, kept.
namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        private Color color = Color.white;
        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        public int materialCount { get; set; }
        public bool hasMoved { get { return false; } }
        public int absoluteDepth { get; set; }
        public void SetColor(Color c) { color = c; }
        public Color GetColor() { return color; }
        public void SetAlpha(float alpha) { color.a = alpha; }
        public float GetAlpha() { return color.a; }
        public float GetInheritedAlpha() { float a = color.a; for (var t = transform.parent; t != null; t = t.parent) { var g = t.GetComponent<CanvasGroup>(); if (g != null) a *= g.alpha; } return a; }
        public void SetMaterial(Material material, Texture texture) { this.material = material; this.texture = texture; }
        public void SetMaterial(Material material, int index) { this.material = material; }
        public Material GetMaterial() { return material; }
        public void SetTexture(Texture texture) { this.texture = texture; }
        public void SetMesh(Mesh mesh) { this.mesh = mesh; }
        public void Clear() { mesh = null; }
        public void EnableRectClipping(Rect rect) { clipRect = rect; }
        public void DisableRectClipping() { clipRect = null; }
        private Material material;
        private Texture texture;
        private Mesh mesh;
        private Rect? clipRect;
    }
}

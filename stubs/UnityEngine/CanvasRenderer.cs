// Stand-in for UnityEngine.CanvasRenderer: the per-graphic draw state, kept.
namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        private Color color = Color.white;
        public void SetColor(Color c) { color = c; }
        public Color GetColor() { return color; }
        public void SetAlpha(float alpha) { color.a = alpha; }
        public float GetAlpha() { return color.a; }
        public void SetMaterial(Material material, Texture texture) { this.material = material; this.texture = texture; }
        public void SetMaterial(Material material, int index) { this.material = material; }
        public Material GetMaterial() { return material; }
        public void SetTexture(Texture texture) { this.texture = texture; }
        /// <summary>
        /// Does nothing here; Unity's Clear removes the renderer's mesh and vertices.
        /// </summary>
        public void Clear() { }
        private Material material;
        private Texture texture;
    }
}

// Stand-in for UnityEngine.UI.BaseMeshEffect, Shadow and Outline: effect settings kept; no mesh is made.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
        public abstract void ModifyMesh(VertexHelper vh);
        public virtual void ModifyMesh(Mesh mesh) { }
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }
    public class PositionAsUV1 : BaseMeshEffect { public override void ModifyMesh(VertexHelper vh) { } }
}

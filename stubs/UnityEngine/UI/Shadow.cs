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
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }
}

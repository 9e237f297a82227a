// Stand-in for UnityEngine.Transform (Unity engine hierarchy node): parent/children, local and world position/rotation/scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;
        /// <summary>
        /// Set only by this transform's own setters, so moving a parent does not flag its children,
        /// unlike Unity.
        /// </summary>
        public bool hasChanged { get; set; }

        public Vector3 localPosition { get => lp; set { lp = value; hasChanged = true; } }
        public Quaternion localRotation { get => lr; set { lr = value.normalized; hasChanged = true; } }
        public Vector3 localScale { get => ls; set { ls = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 position { get => parentT is null ? lp : parentT.TransformPoint(lp); set => localPosition = parentT is null ? value : parentT.InverseTransformPoint(value); }
        public Quaternion rotation { get => parentT is null ? lr : parentT.rotation * lr; set => localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Matrix4x4 localToWorldMatrix => parentT is null ? Matrix4x4.TRS(lp, lr, ls) : parentT.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) { var v = lr * Vector3.Scale(p, ls) + lp; return parentT is null ? v : parentT.TransformPoint(v); }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) { var v = parentT is null ? p : parentT.InverseTransformPoint(p); return Div(Quaternion.Inverse(lr) * (v - lp), ls); }
        public Vector3 TransformVector(Vector3 v) { v = lr * Vector3.Scale(v, ls); return parentT is null ? v : parentT.TransformVector(v); }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        static Vector3 Div(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 t, Space space) => position += space == Space.World ? t : TransformDirection(t);
        public void Translate(Vector3 t, Transform relativeTo) => position += relativeTo is null ? t : relativeTo.TransformDirection(t);
        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(float x, float y, float z, Space space) => Rotate(new Vector3(x, y, z), space);
        public void Rotate(Vector3 euler, Space space) { var q = Quaternion.Euler(euler); if (space == Space.Self) localRotation = lr * q; else rotation = q * rotation; }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space space) { var q = Quaternion.AngleAxis(angle, axis); if (space == Space.Self) localRotation = lr * q; else rotation = q * rotation; }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT is not null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException rather than Unity's
        /// UnityException.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            // Cycles are skipped silently, where Unity logs an error.
            if (p == this || (p is not null && p.IsChildOf(this))) return;
            Vector3 wp = position, s = lossyScale; Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) { rotation = wr; position = wp; localScale = p is null ? s : Div(s, p.lossyScale); }
            if (go is not null) EngineLoop.Refresh(go);
        }
        public bool IsChildOf(Transform p) { for (var t = this; t is not null; t = t.parentT) if (t == p) return true; return false; }
        /// <summary>
        /// Root transforms always report 0 here, where Unity gives their order among the scene's
        /// roots.
        /// </summary>
        public int GetSiblingIndex() => parentT?.children.IndexOf(this) ?? 0;
        /// <summary>
        /// Does nothing for roots, which Unity reorders within the scene.
        /// </summary>
        public void SetSiblingIndex(int index) { if (parentT is null) return; var l = parentT.children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = part == ".." ? t.parentT : null;
                if (part != "..") foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }
    }
}

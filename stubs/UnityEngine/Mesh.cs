// Stand-in for UnityEngine.Mesh: keeps its vertex data; bounds computed from the vertices.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private List<int[]> subs = new List<int[]> { new int[0] };
        /// <summary>
        /// The getter and setter hand over the array itself, while Unity copies both ways, so edits
        /// to a returned array reach the mesh only in this stub.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public int blendShapeCount { get; set; }
        public UnityEngine.Rendering.IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public bool isReadable { get { return true; } }
        public int vertexCount { get { return vertices.Length; } }
        public int subMeshCount { get { return subs.Count; } set { while (subs.Count < value) subs.Add(new int[0]); if (subs.Count > value) subs.RemoveRange(value, subs.Count - value); } }
        /// <summary>
        /// Unity recalculates bounds when triangles are assigned; this setter leaves bounds as they
        /// were.
        /// </summary>
        public int[] triangles { get { return subs.SelectMany(t => t).ToArray(); } set { subs = new List<int[]> { (int[])value.Clone() }; } }
        public int[] GetTriangles(int submesh) { return (int[])subs[submesh].Clone(); }
        public void SetTriangles(int[] tris, int submesh) { subMeshCount = System.Math.Max(subMeshCount, submesh + 1); subs[submesh] = (int[])tris.Clone(); }
        public void SetTriangles(List<int> tris, int submesh) { SetTriangles(tris.ToArray(), submesh); }
        /// <summary>
        /// Tangents, uv2, bone weights, bind poses and bounds are kept here, while Unity's Clear
        /// drops all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; subs = new List<int[]> { new int[0] }; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void CopyFrom(Mesh m)
        {
            name = m.name; vertices = (Vector3[])m.vertices.Clone(); normals = (Vector3[])m.normals.Clone(); tangents = (Vector4[])m.tangents.Clone();
            uv = (Vector2[])m.uv.Clone(); uv2 = (Vector2[])m.uv2.Clone(); colors = (Color[])m.colors.Clone(); boneWeights = (BoneWeight[])m.boneWeights.Clone();
            bindposes = (Matrix4x4[])m.bindposes.Clone(); blendShapeCount = m.blendShapeCount; bounds = m.bounds; subs = m.subs.Select(t => (int[])t.Clone()).ToList();
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
    }
}

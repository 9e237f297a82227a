// Stand-in for UnityEngine.CombineInstance: one mesh, sub-mesh and transform to combine.
namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }
}

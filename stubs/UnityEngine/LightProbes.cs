// Stand-in for UnityEngine.LightProbes: no baked probes; tetrahedralization has nothing to do.
namespace UnityEngine
{
    public sealed class LightProbes : Object
    {
        public static event System.Action tetrahedralizationCompleted;
        public int count { get { return 0; } }
        public Vector3[] positions { get { return new Vector3[0]; } }
        public static void TetrahedralizeAsync() { EngineLoop.afterFrame += () => tetrahedralizationCompleted?.Invoke(); }
    }
}

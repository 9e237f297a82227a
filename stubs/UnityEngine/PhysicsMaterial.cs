// Stand-in for UnityEngine.PhysicsMaterial (PhysicMaterial): keeps its values.
namespace UnityEngine
{
    public class PhysicsMaterial : Object
    {
        public float bounciness { get; set; }
        public float dynamicFriction { get; set; }
        public float staticFriction { get; set; }
    }
}

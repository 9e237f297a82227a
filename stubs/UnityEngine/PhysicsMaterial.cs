// Stand-in for UnityEngine.PhysicsMaterial (PhysicMaterial): keeps its values.
namespace UnityEngine
{
    public class PhysicsMaterial : Object
    {
    }
}

// Stand-in for UnityEngine.Avatar: a rig description; humanoid rigs map bones by the transforms' names.
namespace UnityEngine
{
    public class Avatar : Object
    {
        public bool isHuman { get; set; } = true;
    }
}

// Stands in for Unity Standard Assets' CrossPlatformInputManager in its hardware input mode: the axes
// come from UnityEngine.Input.
namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static float GetAxisRaw(string name)
        {
            return UnityEngine.Input.GetAxisRaw(name);
        }
    }
}

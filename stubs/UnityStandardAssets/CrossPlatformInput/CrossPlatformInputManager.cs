// Stands in for Unity Standard Assets' CrossPlatformInputManager: axes fed by on-screen controls
// (virtual axes) where one is registered under the name, else UnityEngine.Input's.
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();

        public static void RegisterVirtualAxis(VirtualAxis axis)
        {
            // A second axis under a taken name replaces the first here, unlike Standard Assets,
            // which logs an error and keeps the first.
            axes[axis.name] = axis;
        }

        public static float GetAxisRaw(string name)
        {
            return axes.TryGetValue(name, out var axis) ? axis.GetValueRaw : UnityEngine.Input.GetAxisRaw(name);
        }

        public class VirtualAxis
        {
            public string name { get; private set; }
            public float GetValueRaw { get; private set; }

            public VirtualAxis(string name)
            {
                this.name = name;
            }

            public void Update(float value)
            {
                GetValueRaw = value;
            }

            public void Remove()
            {
                if (axes.TryGetValue(name, out var axis) && axis == this) axes.Remove(name);
            }
        }
    }
}

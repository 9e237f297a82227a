// Stand-in for UnityEngine.LayerMask: a layer bit mask; layer names are the project settings' (settable).
namespace UnityEngine
{
    public struct LayerMask
    {
        public static readonly string[] layerNames = new string[32];
        static LayerMask()
        {
            string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
            for (int i = 0; i < builtin.Length; i++) layerNames[i] = builtin[i];
        }
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int free = -1;
            for (int i = 0; i < 32; i++)
            {
                if (layerNames[i] == layerName) return i;
                if (free < 0 && i >= 8 && string.IsNullOrEmpty(layerNames[i])) free = i;
            }
            // Names the project settings would define get the next user layer.
            if (free >= 0) layerNames[free] = layerName;
            // Unity returns -1 for a name the project does not define; here an unknown name takes
            // the first empty layer from 8 up.
            return free;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}

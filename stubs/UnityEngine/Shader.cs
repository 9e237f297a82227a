// Stand-in for UnityEngine.Shader: a named shader; property names map to stable ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> names = new List<string>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        public int renderQueue { get; set; } = 2000;
        public bool isSupported { get { return true; } }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) { id = names.Count; ids[name] = id; names.Add(name); }
            return id;
        }
        internal static string IDToProperty(int id) { return id >= 0 && id < names.Count ? names[id] : null; }
        public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int id, float value) { globals[id] = value; }
        public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalInt(string name, int value) { globals[PropertyToID(name)] = (float)value; }
        public static float GetGlobalFloat(string name) { return globals.TryGetValue(PropertyToID(name), out object v) && v is float f ? f : 0f; }
        public static void EnableKeyword(string keyword) { globals[PropertyToID("#" + keyword)] = true; }
        public static void DisableKeyword(string keyword) { globals.Remove(PropertyToID("#" + keyword)); }
        public static bool IsKeywordEnabled(string keyword) { return globals.ContainsKey(PropertyToID("#" + keyword)); }
    }
}

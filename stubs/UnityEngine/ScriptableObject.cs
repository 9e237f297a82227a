// Stand-in for UnityEngine.ScriptableObject (Unity engine data asset): CreateInstance calls Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className) => CreateInstance(EngineLoop.FindType(className));
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type is null || type.IsAbstract) return null;
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            o.Awaken();
            return o;
        }
        internal void Awaken() { EngineLoop.SendPlain(this, "Awake"); EngineLoop.SendPlain(this, "OnEnable"); }
    }
}

// Stand-in for AOT.MonoPInvokeCallbackAttribute (Unity/IL2CPP marker for native callbacks).
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}

// Stand-in for UnityEngine.DefaultExecutionOrderAttribute (Unity engine inspector/editor attribute: script update order).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrderAttribute : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrderAttribute(int order) { this.order = order; }
    }
}

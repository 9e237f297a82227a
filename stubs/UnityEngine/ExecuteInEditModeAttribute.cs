// Stand-in for UnityEngine.ExecuteInEditModeAttribute (Unity engine inspector/editor attribute: running in the editor).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditModeAttribute : Attribute
    { }
}

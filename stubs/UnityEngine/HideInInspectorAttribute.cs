// Stand-in for UnityEngine.HideInInspectorAttribute (Unity engine inspector/editor attribute: a field hidden from the inspector).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class HideInInspectorAttribute : Attribute
    { }
}

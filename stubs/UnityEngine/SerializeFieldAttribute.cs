// Stand-in for UnityEngine.SerializeFieldAttribute (Unity engine inspector/editor attribute: a field the inspector serializes).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SerializeFieldAttribute : Attribute
    { }
}

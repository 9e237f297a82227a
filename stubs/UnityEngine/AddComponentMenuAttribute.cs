// Stand-in for UnityEngine.AddComponentMenuAttribute (Unity engine inspector/editor attribute: an editor menu entry).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenuAttribute : Attribute
    {
        public readonly string componentMenu;
        public AddComponentMenuAttribute(string menuName) { componentMenu = menuName; }
    }
}

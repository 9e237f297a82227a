// Stand-in for UnityEngine.HeaderAttribute (Unity engine inspector/editor attribute: an inspector heading).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }
}

// Stand-in for UnityEngine.ColorUsageAttribute (Unity engine inspector/editor attribute: an inspector colour picker mode).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ColorUsageAttribute : PropertyAttribute
    {
        public readonly bool showAlpha, hdr;
        public ColorUsageAttribute(bool showAlpha) { this.showAlpha = showAlpha; }
        public ColorUsageAttribute(bool showAlpha, bool hdr) { this.showAlpha = showAlpha; this.hdr = hdr; }
    }
}

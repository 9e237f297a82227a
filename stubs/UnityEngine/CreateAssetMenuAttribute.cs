// Stand-in for UnityEngine.CreateAssetMenuAttribute (Unity engine inspector/editor attribute: an editor asset menu entry).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}

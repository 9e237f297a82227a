// Stand-in for UnityEngine.Timeline's track attributes (TrackClipType, TrackBindingType, TrackColor).
namespace UnityEngine.Timeline
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : System.Attribute
    {
        public readonly System.Type inspectedType;
        public TrackClipTypeAttribute(System.Type clipClass) { inspectedType = clipClass; }
        /// <summary>
        /// allowAutoCreate is discarded, where Unity keeps it in a field.
        /// </summary>
        public TrackClipTypeAttribute(System.Type clipClass, bool allowAutoCreate) { inspectedType = clipClass; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : System.Attribute
    {
        public readonly System.Type type;
        public TrackBindingTypeAttribute(System.Type type) { this.type = type; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TrackColorAttribute : System.Attribute
    {
        public Color color { get; }
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
    }
}

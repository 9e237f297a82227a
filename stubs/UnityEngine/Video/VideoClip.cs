// Stand-in for UnityEngine.Video.VideoClip: a clip's description (no frames).
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        /// <summary>
        /// These can be set here, unlike Unity, where a clip's fields are read-only.
        /// </summary>
        public string originalPath { get; set; } = "";
        public double length { get; set; }
        public double frameRate { get; set; } = 30d;
        public ulong frameCount { get { return (ulong)(length * frameRate); } }
        public uint width { get; set; }
        public uint height { get; set; }
    }
}

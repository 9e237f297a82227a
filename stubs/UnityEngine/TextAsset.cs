// Stand-in for UnityEngine.TextAsset (Unity engine text/binary asset).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public long dataSize => data.Length;
        public override string ToString() => text;
    }
}

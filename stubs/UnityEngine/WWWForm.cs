// Stand-in for UnityEngine.WWWForm: form fields written url-encoded, or as multipart/form-data once a file is added.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, byte[] data, string file, string type)> fields = new List<(string, byte[], string, string)>();
        private readonly string boundary = System.Guid.NewGuid().ToString("N");
        private bool multipart;

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { fields.Add((fieldName, e.GetBytes(value ?? ""), null, "text/plain; charset=\"utf-8\"")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
                };
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (!multipart)
                {
                    for (int i = 0; i < fields.Count; i++)
                    {
                        // The stored bytes are read back as UTF-8 before escaping, so a field
                        // added in another encoding is not sent as its own bytes, unlike Unity,
                        // which escapes the stored bytes directly.
                        string pair = (i > 0 ? "&" : "") + Networking.UnityWebRequest.EscapeURL(fields[i].name) + "=" + Networking.UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(fields[i].data));
                        var b = Encoding.UTF8.GetBytes(pair);
                        ms.Write(b, 0, b.Length);
                    }
                    return ms.ToArray();
                }
                foreach (var f in fields)
                {
                    var head = new StringBuilder("--" + boundary + "\r\nContent-Type: " + f.type + "\r\nContent-disposition: form-data; name=\"" + f.name + "\"");
                    if (f.file != null) head.Append("; filename=\"" + f.file + "\"");
                    head.Append("\r\n\r\n");
                    var h = Encoding.UTF8.GetBytes(head.ToString());
                    ms.Write(h, 0, h.Length);
                    ms.Write(f.data, 0, f.data.Length);
                    ms.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
                }
                var end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                ms.Write(end, 0, end.Length);
                return ms.ToArray();
            }
        }
    }
}

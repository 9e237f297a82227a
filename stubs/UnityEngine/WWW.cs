// Stand-in for UnityEngine.WWW: the old download object, over UnityWebRequest; a yield waits until it is done.
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, System.IDisposable
    {
        private readonly UnityWebRequest request;
        private Texture2D tex;

        public WWW(string url) { request = UnityWebRequest.Get(url); request.SendWebRequest(); }
        public WWW(string url, WWWForm form) { request = UnityWebRequest.Post(url, form); request.SendWebRequest(); }
        public WWW(string url, byte[] postData)
        {
            request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" });
            request.SendWebRequest();
        }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData));
            if (headers != null) foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
            request.SendWebRequest();
        }

        public override bool keepWaiting { get { return !request.isDone; } }
        public bool isDone { get { return request.isDone; } }
        public float progress { get { return request.downloadProgress; } }
        public int bytesDownloaded { get { return (int)request.downloadedBytes; } }
        public string url { get { return request.url; } }
        public string error { get { return request.isDone ? request.error : null; } }
        public byte[] bytes { get { return request.isDone ? request.downloadHandler.data ?? new byte[0] : new byte[0]; } }
        public string text { get { return request.isDone ? request.downloadHandler.text ?? "" : ""; } }
        public Dictionary<string, string> responseHeaders { get { return request.GetResponseHeaders() ?? new Dictionary<string, string>(); } }
        public Texture2D texture
        {
            get
            {
                // The texture is made once and cached, so a read before the download ends leaves a
                // blank 2×2 texture for good, unlike Unity, which makes a new texture on each
                // read.
                if (tex == null) { tex = new Texture2D(2, 2); if (request.isDone) tex.LoadImage(bytes); }
                return tex;
            }
        }
        public AssetBundle assetBundle { get { return AssetBundle.LoadFromMemory(bytes); } }
        public static string EscapeURL(string s) { return UnityWebRequest.EscapeURL(s); }
        public static string UnEscapeURL(string s) { return UnityWebRequest.UnEscapeURL(s); }
        public void Dispose() { request.Dispose(); }
    }
}

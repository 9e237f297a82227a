// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient, by the proxy that
// HttpClient.DefaultProxy (HTTP_PROXY / http_proxy) names at each request (an https URL it covers goes to it as plain
// HTTP does, not tunnelled), file:// URLs read from disk. SendWebRequest's operation completes on the frame loop after the reply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Redirects are followed up to HttpClientHandler's default of 50 hops. Unity's
        /// redirectLimit, 32 by default, has no counterpart here.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, Proxy = new CurrentProxy() }) { Timeout = Timeout.InfiniteTimeSpan };

        // HttpClient.DefaultProxy as it stands when a request goes out (a handler would keep the first one it saw).
        private class CurrentProxy : System.Net.IWebProxy
        {
            public System.Net.ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) => HttpClient.DefaultProxy.GetProxy(destination);
            public bool IsBypassed(Uri host) => HttpClient.DefaultProxy.IsBypassed(host);
        }
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> responseHeaders;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        /// <summary>
        /// Url, method and the handlers can be changed at any time here. Unity throws
        /// InvalidOperationException if they are changed after the request has been sent.
        /// </summary>
        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.ToString(); } }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// This handler is never consulted. Certificates go through HttpClient's default
        /// validation, while Unity asks the handler's ValidateCertificate on https requests.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get { return done; } }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        public float downloadProgress { get { return done ? 1f : (expected > 0 ? (float)downloaded / expected : 0f); } }
        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref downloaded); } }
        private long downloaded, expected;

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
        public string GetRequestHeader(string name) { return requestHeaders.TryGetValue(name, out string v) ? v : null; }
        public string GetResponseHeader(string name) { return responseHeaders != null && responseHeaders.TryGetValue(name, out string v) ? v : null; }
        public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) return operation;
            operation = new UnityWebRequestAsyncOperation(this);
            // The engine finishes an operation on the first frame that allows it; held until the reply is in.
            operation.allowSceneActivation = false;
            // Because of this, Head, Delete and other requests made without a handler get a buffer
            // and keep the reply body. In Unity their downloadHandler stays null and the body is
            // discarded.
            if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
            _ = Task.Run(Run);
            return operation;
        }
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public void Abort()
        {
            if (done) return;
            abortRequested = true;
            cancel.Cancel();
        }
        private volatile bool abortRequested;

        private async Task Run()
        {
            byte[] body = null;
            try
            {
                if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    string path = new Uri(url).LocalPath;
                    if (System.IO.File.Exists(path)) { body = await System.IO.File.ReadAllBytesAsync(path, cancel.Token).ConfigureAwait(false); responseCode = 200; }
                    else Fail(Result.ConnectionError, "Cannot connect to destination host");
                }
                else
                {
                    var req = new HttpRequestMessage(new HttpMethod(method), ThroughProxy(new Uri(url)));
                    if (uploadHandler != null && uploadHandler.data != null)
                    {
                        req.Content = new ByteArrayContent(uploadHandler.data);
                        string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                        if (!string.IsNullOrEmpty(type)) req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                    }
                    foreach (var h in requestHeaders)
                        if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && !req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false))
                    {
                        responseCode = (long)resp.StatusCode;
                        responseHeaders = resp.Headers.Concat(resp.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                        expected = resp.Content.Headers.ContentLength ?? 0;
                        using (var s = await resp.Content.ReadAsStreamAsync(cancel.Token).ConfigureAwait(false))
                        using (var ms = new System.IO.MemoryStream())
                        {
                            var buf = new byte[81920];
                            int n;
                            while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token).ConfigureAwait(false)) > 0) { ms.Write(buf, 0, n); Interlocked.Add(ref downloaded, n); }
                            body = ms.ToArray();
                        }
                        if (responseCode >= 400) Fail(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase);
                    }
                }
            }
            catch (OperationCanceledException) { Fail(Result.ConnectionError, abortRequested ? "Request aborted" : "Request timeout"); }
            catch (HttpRequestException e) { Fail(Result.ConnectionError, e.InnerException is System.Net.Sockets.SocketException ? "Cannot connect to destination host" : e.Message); }
            catch (Exception e) { Fail(Result.ConnectionError, e.Message); }
            if (body != null) Interlocked.Exchange(ref downloaded, body.Length);
            if (downloadHandler != null && body != null)
            {
                try { downloadHandler.Receive(body); }
                catch (Exception e) { if (result == Result.InProgress) Fail(Result.DataProcessingError, e.Message); }
                if (result == Result.InProgress && downloadHandler.failure != null) Fail(Result.DataProcessingError, downloadHandler.failure);
            }
            if (result == Result.InProgress) result = Result.Success;
            done = true;
            operation.allowSceneActivation = true;
        }
        // An https URL that the proxy setting covers is asked of the proxy as an http one is (its absolute URL in the
        // request line), so it reaches the proxy as plain HTTP does rather than through a CONNECT tunnel.
        private static Uri ThroughProxy(Uri u)
        {
            var proxy = HttpClient.DefaultProxy;
            if (u.Scheme != Uri.UriSchemeHttps || proxy.IsBypassed(u) || proxy.GetProxy(u) is not Uri p || p == u) return u;
            return new UriBuilder(u) { Scheme = Uri.UriSchemeHttp, Port = u.IsDefaultPort ? -1 : u.Port }.Uri;
        }
        private void Fail(Result r, string message) { if (result == Result.InProgress) { result = r; error = message; } }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
            if (!done) cancel.Cancel();
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.ToString()); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData)); }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                r.uploadHandler = new UploadHandlerRaw(formData.data);
                foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
                r.uploadHandler.contentType = formData.headers["Content-Type"];
            }
            return r;
        }
        // A string body goes url-encoded as a form, as the engine sends it.
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
                r.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData))) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var f = new WWWForm();
            foreach (var kv in formFields) f.AddField(kv.Key, kv.Value);
            return Post(uri, f);
        }

        public static string EscapeURL(string s) { return EscapeURL(s, System.Text.Encoding.UTF8); }
        public static string EscapeURL(string s, System.Text.Encoding e) { return s == null ? null : System.Web.HttpUtility.UrlEncode(s, e); }
        public static string UnEscapeURL(string s) { return UnEscapeURL(s, System.Text.Encoding.UTF8); }
        public static string UnEscapeURL(string s, System.Text.Encoding e) { return s == null ? null : System.Web.HttpUtility.UrlDecode(s, e); }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(null) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }
}

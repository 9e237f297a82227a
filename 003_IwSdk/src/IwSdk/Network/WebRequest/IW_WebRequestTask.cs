using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace IwSdk.Network.WebRequest
{
    /// <summary>
    /// One POST request to the web API on its own GameObject: Idle until started, Exec while the
    /// request runs, End once ResultDelegate has had the finished request.
    /// </summary>
    public class IW_WebRequestTask : MonoBehaviour
    {
        public delegate void WebRequestDelegate(string url, UnityWebRequest request);

        public enum Step { Idle, Exec, End }

        public string URL = "";
        // 秒
        public int TimeOut = 5;
        public WebRequestDelegate ResultDelegate;

        protected Step step_ = Step.Idle;
        private WWWForm form_ = new WWWForm();

        public bool IsIdle { get { return step_ == Step.Idle; } }
        public bool IsExec { get { return step_ == Step.Exec; } }
        public bool IsEnd { get { return step_ == Step.End; } }

        public void SetPostParam(WWWForm form) { form_ = form ?? new WWWForm(); }
        public void SetPostParam(string key, string value) { form_.AddField(key, value ?? ""); }
        public void SetPostParam(string key, int value) { form_.AddField(key, value); }
        public void SetPostParam(string key, byte[] value) { form_.AddBinaryData(key, value); }

        public void StartRequest()
        {
            step_ = Step.Exec;
            StartCoroutine(RequestCoroutine());
        }

        // delg が null なら設定済みの ResultDelegate を使う
        public void StartRequestWithDefaultCoroutine(WebRequestDelegate delg)
        {
            if (delg != null) { ResultDelegate = delg; }
            StartRequest();
        }

        private IEnumerator RequestCoroutine()
        {
            using (UnityWebRequest request = UnityWebRequest.Post(URL, form_))
            {
                request.timeout = TimeOut;
                yield return request.SendWebRequest();
                if (ResultDelegate != null) { ResultDelegate(URL, request); }
            }
            step_ = Step.End;
        }

        /// <summary>
        /// The API answers is_encrypt/is_compress requests with a 16-byte IV, then the gzip of the
        /// JSON encrypted in AES-CBC. Gives the JSON text, or null when the body is not in that form.
        /// </summary>
        public static string PreParseResponse(byte[] res)
        {
            if (res == null || res.Length <= 16) { return null; }
            try
            {
                using (var aes = System.Security.Cryptography.Aes.Create())
                {
                    aes.Key = System.Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
                    byte[] iv = new byte[16];
                    System.Buffer.BlockCopy(res, 0, iv, 0, 16);
                    byte[] zipped = aes.DecryptCbc(new System.ReadOnlySpan<byte>(res, 16, res.Length - 16), iv);
                    using (var gz = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(zipped), System.IO.Compression.CompressionMode.Decompress))
                    using (var text = new System.IO.StreamReader(gz, System.Text.Encoding.UTF8))
                    {
                        return text.ReadToEnd();
                    }
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}

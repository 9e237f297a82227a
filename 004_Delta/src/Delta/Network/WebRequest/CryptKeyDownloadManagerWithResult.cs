/*
 * Fetches an AES key the same way as CryptKeyDownloadManager, but returns it inside a
 * BinaryDownloadManager.DownloadResult that carries the response code and the HTTP and network
 * error flags. The completed handler first rejects network errors, HTTP errors and a null body,
 * logging them and completing with null. Otherwise it parses the preprocessed JSON and
 * Base64-decodes the first key pair's aesKey when __dat.result is "OK".
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;
using Delta.Network.Container;

namespace Delta.Network.WebRequest
{
    /// <summary>
    ///  暗号鍵データをダウンロードするクラス
    /// </summary>
    public class CryptKeyDownloadManagerWithResult : MonoBehaviour
    {
        /// <summary>
        /// リクエスト処理を開始する
        /// </summary>
        public async static Task<BinaryDownloadManager.DownloadResult> StartRequest(WWWForm data, int timeOut = 120)
        {
            return await Post<BinaryDownloadManager.DownloadResult>(data, timeOut);
        }

        /// <summary>
        ///  POSTを使用して非同期に処理のリクエストを実行する
        /// </summary>
        static Task<BinaryDownloadManager.DownloadResult> Post<Bytes>(WWWForm data, int timeOut)
        {
            var req = UnityWebRequest.Post(WebRequestManager.URL + CryptKeyContainer.URL, data);
            req.timeout = timeOut;

            return ProcessRequest<Bytes>(req);
        } 

        /// <summary>
        /// リクエストした処理を実行する
        /// </summary>
        private static async Task<BinaryDownloadManager.DownloadResult> ProcessRequest<Bytes>(UnityWebRequest req)
        {
            var key = await ExecuteRequestToGetTask(req);
            // The key is kept only when neither error flag is set; errorBytes_ is always null
            // here, so callers tell a rejected reply from a transport error by the flags and the
            // code.
            return new BinaryDownloadManager.DownloadResult(req.isHttpError || req.isNetworkError? null : key, req.responseCode , null,req.isHttpError,req.isNetworkError);
        }

        static Task<byte[]> ExecuteRequestToGetTask(UnityWebRequest req)
        {
            var operation = req.SendWebRequest();

            var tcs = new TaskCompletionSource<byte[]>();
            operation.completed += (AsyncOperation e) =>
            {
                // Checked before parsing so transport failures are logged with their cause instead
                // of reaching JsonUtility.
                if (req.isNetworkError|| req.isHttpError || req.downloadHandler.data == null)
                {
                    Debug.LogErrorFormat("CryptKeyDownload Error: isNetwork:{0} isHttpError:{1} data is null:{2}", req.isNetworkError, req.isHttpError, req.downloadHandler.data == null);
                    tcs.SetResult(null);
                    return;
                }

                //dat部分を取り出し復号プレフィックス認証を行う
                //__dat部分をStruct化する
                IwSdk.Network.WebRequest.JSON_CryptResponse response = JsonUtility.FromJson<IwSdk.Network.WebRequest.JSON_CryptResponse>(WebRequest.PreParseResponse(req.downloadHandler.data));
                // Any other result value, or a null response, completes with a null key while both
                // error flags stay false.
                if (response != null && response.__dat.result == "OK")
                {
                    tcs.SetResult(System.Convert.FromBase64String(response.__dat.keyPairs[0].aesKey));
                }
                else
                {
                    tcs.SetResult(null);
                }
            };

            return tcs.Task;
        }
    }
}

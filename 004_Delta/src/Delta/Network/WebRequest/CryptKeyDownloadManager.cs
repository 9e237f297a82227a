/*
 * Fetches an AES key by POSTing a form to the crypt key endpoint, with a default timeout of 120
 * seconds. The completed handler runs the body through WebRequest.PreParseResponse and parses it
 * with JsonUtility. When __dat.result is "OK", it Base64-decodes the first key pair's aesKey into
 * the returned bytes. The task always completes with a value: null for a non-OK result or for any
 * exception during parsing or decoding, such as an empty keyPairs array or a missing __dat.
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
    public class CryptKeyDownloadManager : MonoBehaviour
    {
        /// <summary>
        /// リクエスト処理を開始する
        /// </summary>
        public async static Task<byte[]> StartRequest(WWWForm data, int timeOut = 120)
        {
            return await Post<byte[]>(data, timeOut);
        }

        /// <summary>
        ///  POSTを使用して非同期に処理のリクエストを実行する
        /// </summary>
        static Task<byte[]> Post<Bytes>(WWWForm data, int timeOut)
        {
            var req = UnityWebRequest.Post(WebRequestManager.URL + CryptKeyContainer.URL, data);
            req.timeout = timeOut;

            return ProcessRequest<Bytes>(req);
        } 

        /// <summary>
        /// リクエストした処理を実行する
        /// </summary>
        private static async Task<byte[]> ProcessRequest<Bytes>(UnityWebRequest req)
        {
            return await ExecuteRequestToGetTask(req);
        }

        static Task<byte[]> ExecuteRequestToGetTask(UnityWebRequest req)
        {
            var operation = req.SendWebRequest();

            var tcs = new TaskCompletionSource<byte[]>();
            operation.completed += (AsyncOperation e) =>
            {
                try
                {
                //dat部分を取り出し復号プレフィックス認証を行う
                //__dat部分をStruct化する
                IwSdk.Network.WebRequest.JSON_CryptResponse response = JsonUtility.FromJson<IwSdk.Network.WebRequest.JSON_CryptResponse>(WebRequest.PreParseResponse(req.downloadHandler.data));
                if (response != null && response.__dat.result == "OK")
                {
                    // 復号化後のバイト列
                    tcs.SetResult(System.Convert.FromBase64String(response.__dat.keyPairs[0].aesKey));
                }
                else
                {
                    tcs.SetResult(null);
                }
                }
                catch (System.Exception)
                {
                    // TrySetResult is used instead of SetResult so the handler cannot throw a
                    // second time if the task was already completed.
                    tcs.TrySetResult(null);
                }
            };

            return tcs.Task;
        }
    }
}

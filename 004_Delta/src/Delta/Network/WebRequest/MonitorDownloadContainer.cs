/*
 * Downloads monitor content by POSTing an empty form to a URL, and saves byte arrays into a folder
 * under the app's persistent data path. Request starts a fire-and-forget chain: downloadAwait
 * awaits downloadRequestAsync, which runs StartRequest, Post and ProcessRequest down to
 * ExecuteRequestToGetTask. There a TaskCompletionSource turns the UnityWebRequest completion event
 * into a Task. The bytes, or null on any non-200 response, come back only through the callback.
 * StartFileSave is separate: it makes sure the folder exists and hands the bytes to the bridge's
 * loader to save.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.Networking;
using UniRx.Async;


using IwSdk.Common;
using Delta.Core.Utility;
using Delta.VtClient;

namespace Delta.Network.WebRequest
{
    public class MonitorDownloadContainer : MonoBehaviour
    {
        private const string MOVIE_FOLDER = "MikuWorld";
        public const string URL = "room/monitor/download"; //URL

        public static string GetMovieFolderPath() 
        {
            // Joins the persistent data path, the folder constant and a trailing slash, so a file
            // name can be appended directly.
            return Application.persistentDataPath + "/" + MOVIE_FOLDER + "/";
        }

        // ワールド画像ダウンロード
        public static void Request(string url, string saveName,string folderName, Action<byte[]> callBack = null)
        {
            // Returns at once because downloadAwait is async void. The caller cannot await the
            // download or catch its exceptions, and learns the result only through callBack.
            downloadAwait(url, saveName, folderName, callBack);
        }

        //テクスチャ用
        public static void StartFileSave(string fineName,byte[] saveBytes)
        {
            string path = GetMovieFolderPath();
            
            //フォルダがない時は作成する
            if (!Directory.Exists(path))
            {
                // The folder is created before the save is queued so the loader has a directory to
                // write into.
                Directory.CreateDirectory(path);
            }
            
            // DoneDelegate has an empty body, so the outcome of the save is not passed on.
            SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave(fineName, GetMovieFolderPath(), saveBytes, DoneDelegate, null);
        }
        
        //セーブの完了時の動き
        static public void DoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
        }

        private static async void downloadAwait(string url, string fileName, string folderName, Action<byte[]> callBack)
        {
            await downloadRequestAsync(url, fileName, folderName, callBack);
        }

        private static async Task downloadRequestAsync(string url, string fileName, string folderName, Action<byte[]> callBack)
        {
            byte[] bytes = await StartRequest(GetRequestData(), url);
            // Both branches invoke callBack, passing null when the request did not return 200. A
            // null callBack is skipped.
            if (bytes != null)
            {
                callBack?.Invoke(bytes);
            }
            else
            {
                callBack?.Invoke(null);
            }
        }

        // bytes を 返す
        public static byte[] GetResponse(byte[] bytes)
        {
            return bytes;
        }

        public static Delta.Network.Container.BaseRequestData GetRequestData()
        {
            Delta.Network.Container.BaseRequestData data = new Delta.Network.Container.BaseRequestData();

            return data;
        }

        /// <summary>
        /// Requests the return value occurs from the correspondence ./REST API of the server side.
        /// 対応./REST APIのサーバ側からのリクエスト復帰値を発生させる
        /// </summary>
        public static async Task<byte[]> StartRequest(WWWForm data, string path)
        {
            var request = await Post<byte[]>(data,path);
            return request;
        }

        /// <summary>
        /// POST method
        /// POST メソッド
        /// </summary>
        ///
        private static Task<byte[]> Post<Bytes>(WWWForm data, string path) 
        {
            Debug.LogError(" pasu " + path);
            return ProcessRequest<Bytes>(UnityWebRequest.Post(path, data));

        }
        
        /// <summary>
        /// Execute the request of UnityWebRequest and return the value.
        /// UnityWebRequest のリクエストを実行し、値を返します。
        /// </summary>
        /// <typeparam name="T">動画ファイル出力時はbyte[]</typeparam>
        /// <returns>return value</returns>
        private static async Task<byte[]> ProcessRequest<Bytes>(UnityWebRequest req) 
        {
            return await ExecuteRequestToGetTask(req);
        }

        /// <summary>
        /// Complete the request of UnityWebRequest.
        /// UnityWebRequest のリクエストを実行し、値を返します。
        /// </summary>
        /// <typeparam name="T">the return value</typeparam>
        /// <returns>return value</returns>
        private static Task<byte[]> ExecuteRequestToGetTask(UnityWebRequest req)
        {
             UnityWebRequestAsyncOperation asyncReq = req.SendWebRequest();
             TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>();
             // completed fires once when the request finishes. Only status 200 yields the
             // downloaded data; any other code, such as 404 or 500, yields null. As a result, the
             // awaiting chain sees a null result rather than an exception for a bad status.
             asyncReq.completed += (AsyncOperation e) => {
                 tcs.SetResult((asyncReq.webRequest.responseCode == 
                     200L) ? req.downloadHandler.data : null); }; //OK 200以外なら強制nullを返す
             return tcs.Task;  
        }
    }
}

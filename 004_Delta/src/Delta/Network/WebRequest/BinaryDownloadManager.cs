/*
 * Downloads binary data over HTTP and wraps the outcome in a DownloadResult. On success it holds
 * the body; on failure it holds the response code, the error flags and any JSON error body. The
 * plain Post and Get paths send the request, await a TaskCompletionSource completed from the
 * operation's completed event, and then classify req.result. The progress path awaits through the
 * ConfigureAwait extension, which registers a notifier with the AsyncBundleLoader and forwards
 * progress to the loading screen. fileNo and totalFiles are static, so each progress download
 * overwrites the counters shown for any other download in flight.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;

namespace Delta.Network.WebRequest
{
    public class BinaryDownloadManager : MonoBehaviour
    {
        /// <summary>
        /// Timeout in seconds, assigned to UnityWebRequest.timeout; 1800 allows each request up to
        /// 30 minutes.
        /// </summary>
        public const int DOWNLOAD_TIMEOUT = 1800;		//!< ダウンロード
        static int fileNo = 0;
        static int totalFiles = 1;
        /// <summary>
        /// Outcome of one request: result_ holds the body only on success, and errorBytes_ holds
        /// the body only on an HTTP or connection error whose Content-Type is exactly
        /// application/json.
        /// </summary>
        public class DownloadResult
        {
            public byte[] result_;
            public long code_;
            public byte[] errorBytes_;
            public bool isHttpError_;
            public bool isNetworkError_;
            public DownloadResult(byte[] ret, long code, byte[] errorJson, bool httperror, bool networkerror)
            {
                result_ = ret;
                code_ = code;
                errorBytes_ = errorJson;
                isHttpError_ = httperror;
                isNetworkError_ = networkerror;
            }
            ~DownloadResult()
            {
                result_ = errorBytes_ = null;
            }
        }

        public static async Task<DownloadResult> StartPostRequest(WWWForm data, int timeOut = DOWNLOAD_TIMEOUT)
        {

            return await Post<DownloadResult>(data, timeOut);
        }

        public static async Task<DownloadResult> StartGetRequest(int category_id, int binary_platform, string binary_code,int versionId, int timeOut = DOWNLOAD_TIMEOUT)
        {
            return await Get<DownloadResult>(category_id, binary_platform, binary_code, versionId, timeOut);
        }

        static Task<DownloadResult> Post<Bytes>(WWWForm data, int timeOut)
        {
            var req = UnityWebRequest.Post(WebRequestManager.URL + "binary/download", data);
            req.timeout = timeOut;
            return ProcessRequest<Bytes>(req);
        }

        static Task<DownloadResult> Get<Bytes>(int category_id, int binary_platform, string binary_code,int versionId, int timeOut)
        {
            Core.Utility.ActionLogger.MessageFormat("Download : {0}/{1}/{2}/{3}", binary_platform, category_id, versionId, binary_code);
            // For platform 2, category 5, code "abc" and version 7, the path is
            // binary/download/2/5/abc?v=7 on the host from GetResourceURL, whereas Post uses
            // WebRequestManager.URL.
            var req = UnityWebRequest.Get(WebRequestManager.GetResourceURL() + "binary/download/" + binary_platform + "/" + category_id + "/" + binary_code + "?v=" + versionId);
            req.timeout = timeOut;

            return ProcessRequest<Bytes>(req);
        }

        private static async Task<DownloadResult> ProcessRequest<Bytes>(UnityWebRequest req)
        {
            // ExecuteRequestToGetTask always completes with the downloaded bytes and never faults,
            // so errors are found only by inspecting req.result afterwards.
            byte[] result = await ExecuteRequestToGetTask(req);

            byte[] errorJson = null;

            // Only ProtocolError and ConnectionError count as failures; any other result, such as
            // DataProcessingError, leaves the body in result with both flags false.
            bool isHttpError = req.result == UnityWebRequest.Result.ProtocolError;
            bool isNetworkError = req.result == UnityWebRequest.Result.ConnectionError;
            if (isHttpError || isNetworkError)
            {
                result = null;
                // Exact string comparison, so a header that carries parameters such as a charset
                // does not match and errorJson stays null.
                if (req.GetResponseHeader("Content-Type") == "application/json")
                {
                    errorJson = req.downloadHandler.data;
                }

            }

            return new DownloadResult(result, req.responseCode, errorJson, isHttpError, isNetworkError);

        }

        static Task<byte[]> ExecuteRequestToGetTask(UnityWebRequest req)
        {
            var operation = req.SendWebRequest();

            var tcs = new TaskCompletionSource<byte[]>();
            operation.completed += (AsyncOperation e) =>
            {
                tcs.SetResult(req.downloadHandler.data);
            };

            return tcs.Task;
        }

        //バイナリのダウンロード
        public static async Task<DownloadResult> StartGetRequestWithProgress(int category_id, int binary_platform, string binary_code, int versionId,AsyncBundleLoader loader, int timeOut = DOWNLOAD_TIMEOUT,int no = 0,int total =1)
        {
            // Stored statically so the progress callback can pass the file counters to the loading
            // screen; the defaults of 0 and 1 describe a single download.
            fileNo = no;
            totalFiles = total;
            return await GetWithProgress<Byte[]>(category_id, binary_platform, binary_code, versionId, timeOut, loader);
        }

        static Task<DownloadResult> GetWithProgress<Bytes>(int category_id, int binary_platform, string binary_code,int versionId, int timeOut, AsyncBundleLoader loader)
        {
            Core.Utility.ActionLogger.MessageFormat("Download : {0}/{1}/{2}/{3}", binary_platform, category_id, versionId, binary_code);
            var req = UnityWebRequest.Get(WebRequestManager.GetResourceURL() + "binary/download/" + binary_platform + "/" + category_id + "/" + binary_code + "?v=" + versionId);
            req.timeout = timeOut;

            return ProcessRequestWithProgress<DownloadResult>(req,loader);
        }

        private static async Task<DownloadResult> ProcessRequestWithProgress<Bytes>(UnityWebRequest req,AsyncBundleLoader loader)
        {
            bool finished = false;

            // Progress<float> captures the current SynchronizationContext when it is built, so its
            // callback is posted to that context rather than run inside the notifier; the await
            // resumes from the operation's completed event.
            await req.SendWebRequest().ConfigureAwait(new Progress<float>(prg =>
            {
                try
                {
                    // Progress is forwarded only while LoadManager.getInstance is non-null, so
                    // downloads without a loading screen still proceed.
                    if(Ui.Common.Loading.LoadManager.getInstance != null && req != null)
                    {
                        Ui.Common.Loading.LoadManager.Instance.SetProgress(prg, (int)req.downloadedBytes, fileNo, totalFiles);
                    }
                    // A report of 1 or more marks the last progress callback as delivered and
                    // releases the wait loop below.
                    if (prg >= 1)
                    {
                        finished = true;
                        Debug.Log("ProcessRequestWithProgress finished");
                    }
                } catch(Exception e)
                {
                    // The exception is logged here so that a failing UI update does not escape
                    // from the progress callback.
                    Debug.LogException(e);
                }
                
            }),loader);


            byte[] result = null;
            byte[] errorJson = null;
         

            bool isHttpError = req.result == UnityWebRequest.Result.ProtocolError;
            bool isNetworkError = req.result == UnityWebRequest.Result.ConnectionError;

            if (isHttpError || isNetworkError)
            {
                if (req.GetResponseHeader("Content-Type") == "application/json")
                {
                    errorJson = req.downloadHandler.data;
                }
            }
            else
            {
                // Unlike ProcessRequest, this path reads the body only on success.
                result = req.downloadHandler.data;
            }



            var downld = new DownloadResult(result, req.responseCode, errorJson, isHttpError, isNetworkError);
            // Progress reports are posted asynchronously, so the final one can arrive after the
            // await resumes; polling once a second keeps req alive until that callback has read
            // downloadedBytes.
            while (!finished)
            {
                await Task.Delay(1000);
            }
            // downld was built before Dispose, so it keeps the arrays already read from the
            // download handler.
            req.Dispose();

            return downld;
        }
    }
}

/*
 * Posts a form to the server's "binary/download" endpoint and returns the response bytes after
 * BinaryDownloadContainer.GetResponse processes them. StartRequest captures the caller's
 * SynchronizationContext and posts the request work back onto it, so the UnityWebRequest is
 * created and sent on that context. TaskCompletionSources turn the completion callbacks into
 * awaitable tasks.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;
using System.Threading;


namespace Delta.Network.WebRequest
{
    public class AvatarBinaryDownloadManager : MonoBehaviour
    {
        public async static Task<byte[]> StartRequest(WWWForm data ,byte[] bytedata)
        {
            var context = SynchronizationContext.Current;
            var tcs = new TaskCompletionSource<byte[]>();

            await Task.Run(() =>
            {
                context.Post(async (_) =>
                {
                    var ret = BinaryDownloadContainer.GetResponse(await Post<byte[]>(data));

                    tcs.SetResult(ret);
                    return;
                },null);
            });
            // Completes only once the posted callback has set the result.
            return await tcs.Task;
        }

        static Task<byte[]> Post<Bytes>(WWWForm data)
        {
            return ProcessRequest<Bytes>(UnityWebRequest.Post(WebRequestManager.URL + "binary/download", data));
        }

        private static async Task<byte[]> ProcessRequest<Bytes>(UnityWebRequest req)
        {
            return await ExecuteRequestToGetTask(req);
        }

        static Task<byte[]> ExecuteRequestToGetTask(UnityWebRequest req)
        {
            var operation = req.SendWebRequest();

            var tcs = new TaskCompletionSource<byte[]>();
            // The completed event fires after the request finishes, so the result and data are
            // final when read here.
            operation.completed += (AsyncOperation e) =>
            {
                // A failed request yields null instead of throwing, so GetResponse receives null
                // in that case.
                tcs.SetResult(req.result == UnityWebRequest.Result.Success ? req.downloadHandler.data : null);
            };

            return tcs.Task;
        }
    }
}

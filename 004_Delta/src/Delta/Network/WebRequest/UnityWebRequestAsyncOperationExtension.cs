/*
 * Makes a UnityWebRequestAsyncOperation awaitable while also registering a progress notifier with
 * an AsyncBundleLoader. ConfigureAwait wraps the operation and the progress sink in a
 * WebRequestProgressNotifier, hands it to the loader, and returns an awaiter that resumes the
 * awaiting method from the operation's completed event.
 */
using System;
using UnityEngine.Networking;
using System.Runtime.CompilerServices;

namespace Delta.Network.WebRequest
{
    public static class UnityWebRequestAsyncOperationExtension
    {
        public static UnityWebRequestAsyncOperationAwaiter ConfigureAwait(this UnityWebRequestAsyncOperation asyncOperation, IProgress<float> progress ,AsyncBundleLoader loader)
        {
            var notifier = new WebRequestProgressNotifier(asyncOperation ,progress);
            loader.AddNotifier(notifier);
            return new UnityWebRequestAsyncOperationAwaiter(asyncOperation);
        }
    }

    public class UnityWebRequestAsyncOperationAwaiter : INotifyCompletion
    {
        private UnityWebRequestAsyncOperation asyncOperation_;

        /// <summary>
        /// Returns itself, so the value returned by ConfigureAwait can be awaited directly.
        /// </summary>
        public UnityWebRequestAsyncOperationAwaiter GetAwaiter()
        {
            return this;
        }

        public bool IsCompleted
        {
            get
            {
                // When the operation is already done, await continues synchronously without
                // subscribing to completed.
                return asyncOperation_.isDone;
            }
        }
                        
        public UnityWebRequestAsyncOperationAwaiter(UnityWebRequestAsyncOperation asyncOperation)
        {
            asyncOperation_ = asyncOperation;
        }

        /// <summary>
        /// Returns nothing, so the awaiting code reads the outcome from the request itself.
        /// </summary>
        public void GetResult()
        {
        }

        /// <summary>
        /// 終了したとき
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            asyncOperation_.completed += _ => continuation();
        }
    }
}

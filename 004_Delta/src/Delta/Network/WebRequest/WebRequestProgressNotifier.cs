/*
 * Pushes a request's current progress, from 0 to 1, to an IProgress sink each time NotifyProgress
 * is called, and returns whether the request has finished so the caller can stop polling it.
 */
using System;
using UnityEngine.Networking;
namespace Delta.Network.WebRequest
{
    public class WebRequestProgressNotifier
    {
        private UnityWebRequestAsyncOperation asyncOp_;

        private IProgress<float> progress_;

        public WebRequestProgressNotifier(UnityWebRequestAsyncOperation asyncOp, IProgress<float> progress)
        {
            asyncOp_ = asyncOp;
            progress_ = progress;
        }

        public bool NotifyProgress()
        {
                progress_.Report(asyncOp_.progress);

            return asyncOp_.isDone;
        }
    }
}

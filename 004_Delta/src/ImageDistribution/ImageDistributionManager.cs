/*
 * Owns the image send and receive pipelines and runs their codec work on a background thread. One
 * CastController carries outgoing frames. Two lists of ViewingController, for chat and for share,
 * carry incoming ones, alongside ShareWebCameraInfo records keyed by sender id. Initialize starts
 * a paused worker thread. After SetThreadPause(false), the worker encodes through the cast
 * controller and then decodes every viewing controller under the static locker. Update on the main
 * thread takes the same lock to create and fill textures and update each controller, and the
 * removal methods lock as well. Destroy stops and joins the worker before resetting every
 * pipeline.
 */
using Delta.Core.Utility;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ImageDistribution
{
    public class ImageDistributionManager : SingletonMonoBehaviour<ImageDistributionManager>
    {
        public const int StackImageInfoMax = 10;
        public const int ViewingControllerMax = 20;

        /// <summary>
        /// Static, so one lock guards the lists across the worker thread, Update and the removal
        /// methods. C# locks are reentrant, so the locked methods can call each other.
        /// </summary>
        public static object locker = new object();

        private bool initialized_ = false;

        [SerializeField]
        public WebCameraController webCameraController;

        [SerializeField]
        public MonitorScreenController monitorScreenController;

        private CastController castController_ = new CastController(); // カメラキャプチャ — 画像合成 — 画像圧縮 — 送信
        public CastController castController
        {
            get { return castController_; }
        }

        private List<ViewingController> forChatViewingControllers_ = new List<ViewingController>(); // 受信 — 画像伸張 — 画像生成
        public List<ViewingController> forChatViewingControllers
        {
            get { return forChatViewingControllers_; }
        }

        /// <summary>
        /// Returns the first controller whose sender id matches, or null. It takes no lock itself,
        /// so callers that need a stable list must hold locker around it.
        /// </summary>
        public ViewingController GetForChatViewingController(uint senderAppUserIntId)
        {
            ViewingController ret = null;

            if (forChatViewingControllers_ != null)
            {
                // 送信元アプリユーザーIDが一致しているものを検索
                ret = forChatViewingControllers_.Find(s => s.senderAppUserIntId == senderAppUserIntId);
            }

            return ret;
        }

        /// <summary>
        /// Destroy and Remove both happen inside the lock, so a decode pass, which also runs under
        /// the lock, cannot meet a controller that is torn down but still listed. A null argument
        /// does nothing.
        /// </summary>
        public void RemoveForChatViewingController(ViewingController viewingController)
        {
            lock (locker)
            {
                if (viewingController != null)
                {
                    viewingController.Destroy();
                    forChatViewingControllers_.Remove(viewingController);
                }
            }
        }

        public void RemoveForChatViewingController(uint senderAppUserIntId)
        {
            if (forChatViewingControllers_ != null)
            {
                // The lookup happens outside the lock. The overload above then takes the lock for
                // the destroy and the removal.
                ViewingController viewingController = GetForChatViewingController(senderAppUserIntId);

                RemoveForChatViewingController(viewingController);
            }
        }

        public void RemoveForChatViewingController(string uuid)
        {
            if (!string.IsNullOrEmpty(uuid))
            {
                // The sender id is the string's hash cast to uint, which is unchecked by default,
                // so a hash of -1 becomes 4294967295. It matches only controllers whose id was
                // derived the same way.
                RemoveForChatViewingController((uint)uuid.GetHashCode());
            }
        }

        /// <summary>
        /// With no ignore list every controller is destroyed and dropped from the list;
        /// with a list, those in it are kept and all others are destroyed.
        /// </summary>
        public void RemoveForChatViewingControllers(List<uint> ignoreAppUserIntIds = null)
        {
            lock (locker)
            {
                if (forChatViewingControllers_ != null)
                {
                    // Kept controllers are gathered here. The list is then cleared and they are
                    // re-added in their original order, so null entries are dropped in both
                    // branches.
                    List<ViewingController> tlist = new List<ViewingController>();

                    if (ignoreAppUserIntIds != null)
                    {
                        foreach (ViewingController viewingController in forChatViewingControllers_)
                        {
                            if (viewingController != null)
                            {
                                if (ignoreAppUserIntIds.Contains(viewingController.senderAppUserIntId))
                                {
                                    tlist.Add(viewingController);
                                }
                                else
                                {
                                    viewingController.Destroy();
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (ViewingController viewingController in forChatViewingControllers_)
                        {
                            if (viewingController != null)
                            {
                                viewingController.Destroy();
                            }
                        }
                    }

                    forChatViewingControllers_.Clear();

                    foreach (ViewingController tvc in tlist)
                    {
                        forChatViewingControllers_.Add(tvc);
                    }
                }
            }
        }

        private List<ViewingController> forShareViewingControllers_ = new List<ViewingController>(); // 受信 — 画像伸張 — 画像生成
        public List<ViewingController> forShareViewingControllers
        {
            get { return forShareViewingControllers_; }
        }

        public ViewingController GetForShareViewingController(uint senderAppUserIntId)
        {
            ViewingController ret = null;

            if (forShareViewingControllers_ != null)
            {
                // 送信元アプリユーザーIDが一致しているものを検索
                ret = forShareViewingControllers_.Find(s => s.senderAppUserIntId == senderAppUserIntId);
            }

            return ret;
        }

        /// <summary>
        /// Locked like the chat variant, since the worker thread iterates this list under
        /// the lock.
        /// </summary>
        public void RemoveForShareViewingController(uint senderAppUserIntId)
        {
            lock (locker)
            {
                if (forShareViewingControllers_ != null)
                {
                    // Here the lookup also runs inside the lock.
                    ViewingController viewingController = GetForShareViewingController(senderAppUserIntId);
                    if (viewingController != null)
                    {
                        viewingController.Destroy();
                        forShareViewingControllers_.Remove(viewingController);
                    }
                }
            }
        }

        /// <summary>
        /// Also runs under the lock.
        /// </summary>
        public void RemoveForShareViewingControllers()
        {
            lock (locker)
            {
                if (forShareViewingControllers_ != null)
                {
                    foreach (ViewingController viewingController in forShareViewingControllers_)
                    {
                        viewingController.Destroy();
                    }
                    forShareViewingControllers_.Clear();
                }
            }
        }

        private List<ShareWebCameraInfo> shareWebCameraInfos_ = new List<ShareWebCameraInfo>();
        public List<ShareWebCameraInfo> shareWebCameraInfos
        {
            get { return shareWebCameraInfos_; }
        }

        public ShareWebCameraInfo GetShareWebCameraInfo(uint senderAppUserIntId)
        {
            ShareWebCameraInfo ret = null;

            if (shareWebCameraInfos_ != null)
            {
                // 送信元アプリユーザーIDが一致しているものを検索
                ret = shareWebCameraInfos_.Find(s => s.senderAppUserIntId == senderAppUserIntId);
            }

            return ret;
        }

        /// <summary>
        /// Replaces any record with the same sender id and appends the new one at the end, so
        /// adding through here leaves at most one record per sender. A null argument is ignored,
        /// and the record list is not locked.
        /// </summary>
        public void AddShareWebCameraInfo(ShareWebCameraInfo shareWebCameraInfo)
        {
            if (shareWebCameraInfo != null)
            {
                // 送信元アプリユーザーIDが一致しているものを検索
                ShareWebCameraInfo oldSwcInfo = shareWebCameraInfos_.Find(s => s.senderAppUserIntId == shareWebCameraInfo.senderAppUserIntId);
                if (oldSwcInfo != null)
                {
                    shareWebCameraInfos_.Remove(oldSwcInfo);
                }

                shareWebCameraInfos_.Add(shareWebCameraInfo);
            }
        }

        public void AddShareWebCameraInfo(uint senderAppUserIntId, GameObject viewingObject, Vector2Int viewingTextureSize)
        {
            ShareWebCameraInfo shareWebCameraInfo = new ShareWebCameraInfo(senderAppUserIntId, viewingObject, viewingTextureSize);

            AddShareWebCameraInfo(shareWebCameraInfo);
        }

        public void RemoveShareWebCameraInfo(uint senderAppUserIntId)
        {
            if (shareWebCameraInfos_ != null)
            {
                ShareWebCameraInfo swcInfo = GetShareWebCameraInfo(senderAppUserIntId);
                if (swcInfo != null)
                {
                    shareWebCameraInfos_.Remove(swcInfo);
                }
            }
        }

        /// <summary>
        /// Resets the decoder counters before Start creates the worker thread.
        /// </summary>
        protected override void Awake()
        {
            FFmpegUtils.Initialize();
        }

        // Use this for initialization
        void Start()
        {
            Initialize();
        }

        private bool threadDone_ = false;
        /// <summary>
        /// The worker starts paused, so it only sleeps, without encoding or decoding, until
        /// SetThreadPause(false) is called.
        /// </summary>
        private bool threadPause_ = true;
        private Thread thread_ = null;

        public bool initialized
        {
            get { return initialized_; }
        }
        
        /// <summary>
        /// Calling this again while initialized does nothing. After Destroy, a fresh thread is
        /// created, and it also starts paused.
        /// </summary>
        public void Initialize()
        {
            if (!initialized_)
            {
                lock (locker)
                {
                    threadDone_ = false;
                    threadPause_ = true;

                    thread_ = new Thread(new ThreadStart(ThreadFunc));
                    thread_.Start();
                }

                initialized_ = true;
            }
        }

        /// <summary>
        /// Pauses first, then sets threadDone_ so the worker loop exits on its next check; it
        /// waits for the thread to finish before the controllers are reset.
        /// </summary>
        public void Destroy()
        {
            if (initialized_)
            {
                SetThreadPause(true);

                lock (locker)
                {
                    threadDone_ = true;
                }

                if (thread_ != null)
                {
                    // Join blocks the caller until the worker next checks threadDone_. That can
                    // take two 33 ms sleeps plus any encode or decode in progress. The resets
                    // below then run with no worker loop active.
                    thread_.Join();
                    thread_ = null;
                }

                // Each sender reset calls castController_.Destroy, so it runs three times here.
                ResetForChatSender();
                ResetForChatReceiver();

                ResetForShareSender();
                ResetForShareReceiver();

                ResetForMonitorScreenSender();
                ResetForMonitorScreenReceiver();

                initialized_ = false;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Texture creation and upload happen here rather than on the worker because Unity's
            // texture API is used from the main thread. The lock keeps Decode from running at the
            // same time as this pass.
            lock (locker)
            {
                // 受信画像表示処理
                if (forChatViewingControllers_ != null)
                {
                    foreach (ViewingController viewingController in forChatViewingControllers_)
                    {
                        // A controller whose texture is not yet set first gets one created at its
                        // textureSize, then filled. Update runs for every controller every frame
                        // either way.
                        if (!viewingController.IsCompletedSetTexture())
                        {
                            if (!viewingController.IsCreatedTexture())
                            {
                                viewingController.CreateTexture(viewingController.textureSize.x, viewingController.textureSize.y);
                            }
                            viewingController.SetTexture();
                        }

                        viewingController.Update();
                    }
                }

                if (forShareViewingControllers_ != null)
                {
                    foreach (ViewingController viewingController in forShareViewingControllers_)
                    {
                        if (!viewingController.IsCompletedSetTexture())
                        {
                            if (!viewingController.IsCreatedTexture())
                            {
                                viewingController.CreateTexture(viewingController.textureSize.x, viewingController.textureSize.y);
                            }
                            viewingController.SetTexture();
                        }

                        viewingController.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Only configures the cast controller. A bitrate of 0 is passed on unchanged.
        /// </summary>
        public void Setup(CastController.UseMode useMode, bool syncVoice, Vector2Int viewingTextureSize, int bitrate = 0)
        {
            if (castController_ != null)
            {
                castController_.Initialize(useMode, syncVoice, viewingTextureSize, bitrate);
            }
        }

        /// <summary>
        /// ResetForShareSender does the same steps. Both tear down the webcam controller only when
        /// it is initialized, then the shared cast controller.
        /// </summary>
        public void ResetForChatSender()
        {
            if (webCameraController.initialized)
            {
                webCameraController.Destroy();
            }

            if (castController_ != null)
            {
                castController_.Destroy();
            }
        }

        public void ResetForChatReceiver(List<uint> ignoreAppUserIntIds = null)
        {
            RemoveForChatViewingControllers(ignoreAppUserIntIds);
        }

        public void ResetForShareSender()
        {
            if (webCameraController.initialized)
            {
                webCameraController.Destroy();
            }

            if (castController_ != null)
            {
                castController_.Destroy();
            }
        }

        /// <summary>
        /// A sender id of 0 means every share viewer and every ShareWebCameraInfo. Any other id
        /// removes only that sender's controller and record, so a sender whose id is 0 cannot be
        /// removed on its own.
        /// </summary>
        public void ResetForShareReceiver(uint senderAppUserIntId = 0)
        {
            if (senderAppUserIntId != 0)
            {
                RemoveForShareViewingController(senderAppUserIntId);
                // The controller goes first, under its own lock, then the record, without the
                // lock.
                RemoveShareWebCameraInfo(senderAppUserIntId);
            }
            else
            {
                RemoveForShareViewingControllers();

                if (shareWebCameraInfos != null)
                {
                    shareWebCameraInfos.Clear();
                }
            }
        }

        public void ResetForMonitorScreenSender()
        {
            if (monitorScreenController.initialized)
            {
                monitorScreenController.Destroy();
            }

            if (castController_ != null)
            {
                castController_.Destroy();
            }
        }

        /// <summary>
        /// Works on the same share lists as ResetForShareReceiver, with the same meaning for 0.
        /// </summary>
        public void ResetForMonitorScreenReceiver(uint senderAppUserIntId = 0)
        {
            if (senderAppUserIntId != 0)
            {
                RemoveForShareViewingController(senderAppUserIntId);
                RemoveShareWebCameraInfo(senderAppUserIntId);
            }
            else
            {
                RemoveForShareViewingControllers();

                if (shareWebCameraInfos != null)
                {
                    shareWebCameraInfos.Clear();
                }
            }
        }

        /// <summary>
        /// Sets only the sign of the local y of the first ShareCameraPlayerMenu that
        /// GetComponentInChildren finds. With flip, y 0.3 becomes -0.3; without it, -0.3 becomes
        /// 0.3. Repeating a call changes nothing.
        /// </summary>
        public void FlipShareCameraPlayerMenu(GameObject viewObject, bool flip)
        {
            if (viewObject != null)
            {
                ShareCameraPlayerMenu scpm = viewObject.GetComponentInChildren<ShareCameraPlayerMenu>();
                if (scpm != null)
                {
                    Vector3 lPos = scpm.transform.localPosition;
                    lPos.y = flip ? Mathf.Abs(lPos.y) * -1.0f : Mathf.Abs(lPos.y);
                    scpm.transform.localPosition = lPos;
                }
            }
        }

        /// <summary>
        /// Per-sender viewing setup. The copy constructor copies the fields, so the new record
        /// refers to the same GameObject as the source.
        /// </summary>
        public class ShareWebCameraInfo
        {
            public uint senderAppUserIntId;
            public GameObject viewingObject;
            public Vector2Int viewingTextureSize = Vector2Int.zero;
            public bool flip;

            public ShareWebCameraInfo(uint senderAppUserIntId, GameObject viewingObject, Vector2Int viewingTextureSize, bool flip = false)
            {
                this.senderAppUserIntId = senderAppUserIntId;
                this.viewingObject = viewingObject;
                this.viewingTextureSize = viewingTextureSize;
                this.flip = flip;
            }

            public ShareWebCameraInfo(ShareWebCameraInfo src)
            {
                this.senderAppUserIntId = src.senderAppUserIntId;
                this.viewingObject = src.viewingObject;
                this.viewingTextureSize = src.viewingTextureSize;
                this.flip = src.flip;
            }
        }

        #region Thread.

        /// <summary>
        /// Because this takes the lock, any decode pass already inside the lock has finished when
        /// it returns, and the next pass sees the new value.
        /// </summary>
        public void SetThreadPause(bool pause)
        {
            lock (locker)
            {
                threadPause_ = pause;
            }
        }

        /// <summary>
        /// threadDone_ is checked once per cycle. Each cycle encodes, sleeps 1000 / 30 = 33 ms by
        /// integer division, decodes every viewer under the lock, then sleeps 33 ms again, so one
        /// cycle takes at least 66 ms.
        /// </summary>
        private void ThreadFunc()
        {
            while (!threadDone_)
            {
                // Encoding runs outside the lock, so it does not hold up Update or the removal
                // methods.
                if (!threadPause_ && (castController_ != null))
                {
                    castController_.Encode(); // 送信画像生成
                }
                Thread.Sleep(1000 / 30);

                lock (locker)
                {
                    if (!threadPause_)
                    {
                        // 受信
                        if (forChatViewingControllers_ != null)
                        {
                            foreach (ViewingController viewingController in forChatViewingControllers_)
                            {
                                // Decode runs for each controller in list order. A list change
                                // during this foreach would invalidate the enumerator, which is
                                // why every list change takes locker.
                                viewingController.Decode();
                            }
                        }

                        if (forShareViewingControllers_ != null)
                        {
                            foreach (ViewingController viewingController in forShareViewingControllers_)
                            {
                                viewingController.Decode();
                            }
                        }
                    }
                }
                Thread.Sleep(1000 / 30);
            }
        }

        #endregion
    }
}

/*
 * Drives the loading screen as a per-load singleton. LoadOn fades the screen out and shows a
 * spinner or a progress gauge. Progress then arrives through SetProgress or ProgressNext, while
 * Update creeps the gauge between steps. LoadEnd hides the UI, fades back in and destroys the
 * manager. loadState orders these calls (Ready → FadeOut → Load ↔ LoadEnd → FadeIn → Ready), and
 * several entry points refuse to act, or destroy the object, when called in the wrong state. Awake
 * builds either a 3D fade with a camera-anchored NowLoading or the 2D fade prefab, and SetProgress
 * also estimates the remaining download time from byte counts sampled between calls.
 */
using System;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient;
using UnityEngine;
using UnityEngine.Events;
using DeviceType = Delta.Device.DeviceTypeManager.Device;

namespace Delta.Ui.Common.Loading {
    public class LoadManager : SingletonMonoBehaviour<LoadManager> {
        [SerializeField]
        private ScreenBase screenFade; // フェードするスクリーン

        private GameObject nowLoadingResource;

        private NowLoading nowLoading;

        private TipsController tips;
        /// <summary>
        /// Reads the active fade object's flag, which is true only while its fade coroutine is
        /// running.
        /// </summary>
        public bool IsFading { get { return screenFade.GetIsFading(); } }

        private GameObject loadingCameraResource;
        /// <summary>
        /// True on devices ordered before Smartphone or when the 3D UI is forced; it selects the
        /// fade and camera setup in Awake and the camera-following placement in LateUpdate.
        /// </summary>
        private bool is3D;

        public enum LoadState {
            Ready,
            FadeOut,
            Load,
            LoadEnd,
            FadeIn,
        };
        /// <summary>
        /// A circle-icon load stays in FadeOut until LoadEnd, while a gauge load moves to Load as
        /// soon as the fade-out finishes.
        /// </summary>
        public LoadState loadState = LoadState.Ready;

        private readonly string NOWLOADING_PATH = "Prefab/Utility/Loading/NowLoading3d";
        /// <summary>
        /// Distance in world units in front of the loading camera at which LateUpdate places the 3D
        /// NowLoading.
        /// </summary>
        private readonly float UI_DIST = 0.8f;

        /// <summary>
        /// Invoked after LoadEnd's fade-in completes, just before the manager destroys itself.
        /// </summary>
        public UnityEvent fadeinFinishedEvent = new UnityEvent();
        /// <summary>
        /// Set on application quit so that Awake skips building fade and loading objects once the
        /// app is shutting down.
        /// </summary>
        private bool isQuitting;

        /// <summary>
        /// Static, so the avatar indicator set here outlives any one LoadManager instance, which is
        /// destroyed after each load.
        /// </summary>
        public static AvatarNowloading AvatarLoading {
            set {
                avatarNowLoading = value;
            }
        }
        private static AvatarNowloading avatarNowLoading;

        /// <param name="downloadedSize">負の数の時に、ダウンロード済みサイズの表示を行わない</param>
        public void SetProgress(float progress, int downloadedSize = -1, int fileNo = 0, int totalFiles = 1) {
            // A progress report after the load has returned to Ready means nothing is showing, so
            // the manager is destroyed instead of updated.
            if (loadState == LoadState.Ready)
            {
                Destroy(gameObject);
                return;
            }

            this.progress = progress;
            this.downloadedSize = downloadedSize;

            if (nowLoading)
            {
                TimeSpan remainingTime0 = TimeSpan.Zero;
                // The remaining-time estimate runs only between LoadOn or ResetParameter and the
                // point where it is marked Finished; otherwise Zero is passed on.
                if (remainingTimePhase == RemainingTimePhase.Running)
                {
                    remainingTime0 = remainingTime;
                    // The sampling window is 2 s while under 20% and 10 s after that, so the first
                    // estimate appears early and later ones average over a longer window.
                    double intervalMsec = progress < 0.2f ? 2000d : 10000d;
                    TimeSpan elapsedTime = DateTime.Now - downloadStartTime;
                    if (elapsedTime.TotalMilliseconds > intervalMsec)
                    {
                        // Bytes per second over the window, with elapsed time truncated to whole
                        // seconds; for example, 5,000,000 bytes in 10.4 s gives 500,000.
                        int bps = ((int)(downloadedSize - downloadStartSize) / (int)(elapsedTime.TotalMilliseconds / 1000.0)); // [Bytes/Sec]
                        if (0 < bps)
                        {
                            // Seconds left = bytes still to fetch / rate; with 20,000,000 total
                            // and 5,000,000 done at 500,000 B/s, this gives 30 s. A zero rate
                            // yields Zero instead.
                            remainingTime = new TimeSpan(0, 0, (downloadTotalSize - downloadedSize) / bps);
                        }
                        else
                        {
                            remainingTime = TimeSpan.Zero;
                        }
                        // The next sampling window starts from this point and byte count.
                        downloadStartTime = DateTime.Now;
                        downloadStartSize = downloadedSize;

                        remainingTime0 = remainingTime;
                        // Counts the estimates made so far; zero means none yet, and the UI then
                        // shows sizes without a time.
                        remainingTimeCounter++;
                    }
                    else if (0 < remainingTimeCounter)
                    {
                        // Between samples, the last estimate counts down by the time since the
                        // window started, clamped at zero. Once it reaches zero past 80% progress,
                        // the phase becomes Finished and later calls pass Zero.
                        remainingTime0 -= elapsedTime;
                        if (remainingTime0 < TimeSpan.Zero)
                        {
                            remainingTime0 = TimeSpan.Zero;
                            if (0.8f < progress)
                            {
                                remainingTimePhase = RemainingTimePhase.Finished;
                            }
                        }
                    }
                }
                bool computingRemainingTime = remainingTimeCounter == 0;
                nowLoading.SetProgress(progress, computingRemainingTime, remainingTime0, downloadedSize, downloadTotalSize, fileNo, totalFiles);
            }
        }

        // GaugeOnの表示と同時に進捗状況の確認を行いたい時
        private int moveCountMax = 1;   // 進捗イベントの数
        /// <summary>
        /// Share of the gauge per progress step, set to 1/apiNum by SetProgressNum; for example, 4
        /// steps give 0.25.
        /// </summary>
        private float progressOne = 0.2f;// 1イベントあたりの進行速度
        /// <summary>
        /// Starts at 1 so that Update does nothing until a gauge load resets it to 0.
        /// </summary>
        private float progress = 1;

        /// <summary>
        /// -1 means no size is known, and NowLoading then hides the size line.
        /// </summary>
        int downloadedSize = -1; // ダウンロード済みサイズ
        DateTime downloadStartTime = DateTime.Now;  // ダウンロード開始時刻
        private int downloadTotalSize;   // [Bytes]
        int downloadStartSize;  // ダウンロード開始時点のバイト数
        TimeSpan remainingTime = TimeSpan.Zero; // 残り時間
        int remainingTimeCounter; // remainingTime を更新する回数
        /// <summary>
        /// Finished by default, so no estimate runs until LoadOn or ResetParameter switches it to
        /// Running.
        /// </summary>
        RemainingTimePhase remainingTimePhase = RemainingTimePhase.Finished;
        enum RemainingTimePhase
        {
            Running,
            Finished,
        }

        /// <summary>
        /// Prepares a gauge load with apiNum steps: progress restarts at 0 and moveCount at 1, so
        /// the first ceiling for Update's creep is one step. LoadOn calls it only with a positive
        /// count.
        /// </summary>
        private void SetProgressNum(int apiNum, int fileNo = 0, int totalFiles = 1) {
            moveCountMax = apiNum;
            moveCount = 1;
            progress = 0f;

            progressOne = 1f / apiNum;
            SetProgress(progress, -1, fileNo, totalFiles);
        }

        public void ProgressNext() {
            // Jumps to the end of the current step (with progressOne 0.25, the first call sets
            // 0.25 and the second 0.5), then moves the ceiling on by one step.
            progress = progressOne * moveCount; // パーセンテージを進める
            moveCount++;
            SetProgress(progress);
        }

        private float timeOut = 0.1f; // 進行間隔
        private float movespeed = 0.002f; // 進行スピード 設定する進捗イベント数/250 これだとAPIが少ないときは速く APIが多いときは遅くなるから簡単に100%に到達しにくいから/250して計算する
        private int moveCount = 0; // 何回パーセンテージを進めるか
        float elapsedTime = 0; // 経過時間
        /// <summary>
        /// Every timeOut seconds, adds movespeed so the gauge keeps moving between steps. It stops
        /// once progress passes the current step's end (moveCount × progressOne) by a tenth of a
        /// step. With 4 steps, the first creep runs from 0 to about 0.275, roughly 14 s at 0.002
        /// per 0.1 s, until ProgressNext sets the exact value.
        /// </summary>
        public void Update() {
            // 自動で進める制御
            // 下の処理の後に 現在のパーセンテージがいくつなのか
            if (1 <= progress || IW_Bridge.Instance.WorldDownloadShowProgress) {
                return;
            }

            elapsedTime += Time.deltaTime;
            if (elapsedTime >= timeOut) {
                elapsedTime = 0;
                if ((moveCount * progressOne) <= progress - (progressOne * 0.1f)) {
                    return;
                }

                progress += movespeed; // パーセンテージを進める
                SetProgress(progress);
            }
        }

        public void LateUpdate() {
            // In 3D mode the loading UI is repositioned every frame, UI_DIST in front of the
            // loading camera and with the camera's rotation, so it stays in view as the camera
            // moves.
            if (is3D) {
                // LoadingCameraからUI_DIST離れた場所にNowLoadingを置く
                Vector3 movePos = loadingCameraResource.transform.position + loadingCameraResource.transform.forward * UI_DIST;
                nowLoadingResource.transform.position = movePos;
                nowLoadingResource.transform.rotation = loadingCameraResource.transform.rotation;

                Vector3 eulerAngles = nowLoadingResource.transform.eulerAngles;
                nowLoadingResource.transform.eulerAngles = eulerAngles;
            }
        }

        protected override void Awake() {
            if (isQuitting) {
                return;
            }

            base.Awake();

            is3D = DeviceTypeManager.Instance.device < DeviceType.Smartphone || DeviceTypeManager.Instance.ui3D ? true : false;
            if (is3D) {
                ScreenFade3d fade3d = ScreenFade3d.Create();
                GameObject cameraResource = (GameObject)Resources.Load("Prefab/Utility/Loading/LoadingCamera");
                // The loading camera is parented to the device camera so it moves with it, and it
                // is kept across scene loads.
                loadingCameraResource = Instantiate(cameraResource, DeviceTypeManager.Instance.Camera_.transform);
                DontDestroyOnLoad(loadingCameraResource);

                fade3d?.Initialize();
                screenFade = fade3d;
                nowLoadingResource = Instantiate((GameObject)Resources.Load(NOWLOADING_PATH));
                nowLoading = nowLoadingResource.GetComponent<NowLoading>();
            }
            else {
                ScreenFade screenFade2d = ScreenFade.Create();
                // In 2D, the NowLoading object comes from the fade prefab itself rather than from
                // a separate instance.
                nowLoadingResource = screenFade2d.nowLoading;
                screenFade = screenFade2d;
                nowLoading = nowLoadingResource.GetComponent<NowLoading>();
            }

            // Hidden until LoadOn's fade-out completes; its root and this manager survive scene
            // loads.
            nowLoadingResource.SetActive(false);
            tips = screenFade?.GetComponent<TipsController>();
            DontDestroyOnLoad(nowLoadingResource.transform.root.gameObject);
            DontDestroyOnLoad(Instance);

            loadState = LoadState.Ready;
        }

        /// <summary>
        /// Tears down the camera and loading UI that Awake created; LoadEnd and the Ready checks
        /// rely on this destruction for cleanup.
        /// </summary>
        private void OnDestroy() {
            if (loadingCameraResource != null) {
                Destroy(loadingCameraResource);
                loadingCameraResource = null;
            }
            if (nowLoadingResource != null && nowLoadingResource.transform.root.gameObject != null) {
                Destroy(nowLoadingResource.transform.root.gameObject);
                nowLoadingResource = null;
            }
        }

        public void ChangeLoadingIcon(NowLoading.IconType changeIcon) {
            nowLoading.ChangeImage(changeIcon);
        }

        private void OnApplicationQuit()
        {
            isQuitting = true;
        }

        /// <summary>画面をフェードアウトさせます。</summary>
        public void ScreenFadeOut(Action callback = null)
        {
            // Plain fades are refused while a load sequence is under way, so they do not start a
            // second fade over the load's own.
            if (loadState != LoadState.Ready)
            {
                Debug.LogWarning("class LoadManager ロード表示中のためフェードアウトインできませんでした");
                return;
            }

            if (screenFade) {
                screenFade.StartFadeOut(callback: callback);
            }
        }

        /// <summary>画面をフェードインさせます。</summary>
        public void ScreenFadeIn(Action callback = null)
        {
            if (loadState != LoadState.Ready)
            {
                Debug.LogWarning("class LoadManager ロード表示中のためフェードインできませんでした");
                return;
            }

            if (screenFade)
            {
                screenFade.StartFadeIn(callback: callback);
            }
        }

        /// <summary>
        /// Starts a load display: a positive progressNum picks the gauge with that many steps, and
        /// zero picks the circle. The remaining-time estimate is reset on every call. From Ready,
        /// it fades out, then opens the click blocker, adds "LoadVR" to MoveController's
        /// EnableControlStacker on 3D devices, shows NowLoading and tips, and calls readyCallback
        /// with progressNum. From LoadEnd, a gauge request returns to Load. Any other state logs an
        /// error and returns before the gauge is set up.
        /// </summary>
        public void LoadOn(int progressNum = 0, UnityAction<int> readyCallback = null, int downloadTotalSize = 0, int fileNo = 0, int totalFiles = 1) {
            NowLoading.IconType iconType = NowLoading.IconType.Circle;
            if (0 < progressNum) {
                iconType = NowLoading.IconType.Gage;
            }

            downloadStartTime = DateTime.Now;
            downloadStartSize = 0;
            this.downloadTotalSize = downloadTotalSize;
            remainingTime = TimeSpan.Zero;
            remainingTimeCounter = 0;
            remainingTimePhase = RemainingTimePhase.Running;

            switch (loadState) {
                case LoadState.Ready:
                    loadState = LoadState.FadeOut;

                    nowLoading.ChangeImage(iconType);
                    screenFade.StartFadeOut(callback: () => {
                        if (SingletonMonoBehaviour<ClickBlocker>.HasInstance) {
                            ClickBlocker.Instance.Open(ClickBlocker.LayerId.Back);
                        }
                        if (DeviceTypeManager.Instance.device < DeviceType.Smartphone || DeviceTypeManager.Instance.ui3D) {
                            MoveController.Instance.EnableControlStacker.Add("LoadVR");
                        }

                        if (nowLoadingResource) {
                            nowLoadingResource.SetActive(true);
                        }

                        if (tips) {
                            tips.SetView(true);
                        }

                        if (iconType == NowLoading.IconType.Gage) {
                            // プログレスで表示するパターンはそのままロード進行に移行する
                            loadState = LoadState.Load;
                        }

                        readyCallback?.Invoke(progressNum);
                    }
                    );
                    break;
                case LoadState.LoadEnd: // プログレスで表示しているときにnowloadingの表示要求があった場合
                    if (iconType == NowLoading.IconType.Gage) {
                        loadState = LoadState.Load;
                    }
                    break;
                default:
                    Debug.LogError("class LoadManager 想定していないタイミングでロード表示処理が呼ばれました");
                    return;
            }

            // プログレスに変更する(一回だけする) ← タイミングの問題でSetProgress(Gauge)する前に_progressOneが1.0になることがある
            if (iconType == NowLoading.IconType.Gage) {
                // Runs after the switch so the gauge restarts at 0 both when this call began the
                // fade and when it resumed from LoadEnd.
                SetProgressNum(progressNum, fileNo, totalFiles);
            }
        }

        /// <summary>
        /// Restarts the remaining-time estimate with a new total, without touching loadState.
        /// </summary>
        public void ResetParameter(int downloadTotalSize = 0) {
            downloadStartTime = DateTime.Now;
            downloadStartSize = 0;
            this.downloadTotalSize = downloadTotalSize;
            remainingTime = TimeSpan.Zero;
            remainingTimeCounter = 0;
            remainingTimePhase = RemainingTimePhase.Running;
        }

        public void SetLoadStateEnd() {
            // Only Load moves to LoadEnd; a later gauge LoadOn can return to Load, so several
            // gauge phases can share one fade.
            if (loadState != LoadState.Load) {
                return;
            }

            loadState = LoadState.LoadEnd;
        }

        /// <summary>
        /// Ends the load. In Ready nothing is showing and the manager is destroyed, and a second
        /// call during FadeIn is ignored. Otherwise it removes "LoadVR", hides NowLoading and tips,
        /// and fades in; afterwards the state is Ready, fadeinFinishedEvent fires and the manager
        /// destroys itself.
        /// </summary>
        public void LoadEnd() {
            ActionLogger.Message("LoadEnd() : Start");
            if (loadState == LoadState.Ready) {
                Destroy(gameObject);
                return;
            }
            if (loadState == LoadState.FadeIn) {
                return;
            }
            ActionLogger.Message("LoadEnd() : 1");
            if (DeviceTypeManager.Instance.device < DeviceType.Smartphone || DeviceTypeManager.Instance.ui3D) {
                MoveController.Instance.EnableControlStacker.Remove("LoadVR");
            }

            nowLoadingResource.SetActive(false);
            if (tips) {
                tips.SetView(false);
            }
            loadState = LoadState.FadeIn;

            void action1()
            {
                ActionLogger.Message("LoadEnd() : action : 1");
                // フェードイン
                screenFade.StartFadeIn(
                    callback: () => {
                        loadState = LoadState.Ready;
                        fadeinFinishedEvent.Invoke();
                        Destroy(gameObject);
                        ActionLogger.Message("LoadEnd() : action : 2");
                    }
                );
            }

            // When fadeinStartingEvent is set, it decides first: it receives a callback where true
            // continues with the fade-in, and false destroys the manager without fading in and
            // without firing fadeinFinishedEvent.
            if (fadeinStartingEvent == null) {
                action1();
            }
            else {
                // フェードイン開始前コールバック
                fadeinStartingEvent(isSuccess =>
                {
                    if (isSuccess) {
                        action1();
                    }
                    else {
                        Destroy(gameObject);
                    }
                });
            }

            ActionLogger.Message("LoadEnd() : End");
        }

        // フェードイン開始前コールバック
        public Action<Action<bool>> fadeinStartingEvent;

        /// <summary>
        /// These static helpers forward to the registered AvatarNowloading and do nothing when none
        /// is registered.
        /// </summary>
        public static void SetSelectAvatarLoad(bool isOn) {
            if (avatarNowLoading != null) {
                avatarNowLoading.SetAvatarLoading(isOn);
            }
        }

        public static void SetAvatarLoadIconPos(Vector3 pos) {
            if (avatarNowLoading != null) {
                avatarNowLoading.transform.position = pos;
            }
        }
    }
}

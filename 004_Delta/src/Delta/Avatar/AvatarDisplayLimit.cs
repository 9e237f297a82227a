/*
 * Limits how many other players' avatars are shown, to keep the frame rate near a target.
 * BeginDisplayLimit stores the local avatar and starts Update. Update feeds frame times into
 * FrameRateInfo and, every updateFrameInterval frames, runs ChackAvatar. In FPS mode ChackAvatar
 * scales the allowed count by the averaged FPS, moves the level through DisplayLimitLevelCheck and
 * then calls DisplayLimit. DisplayLimit reads the other players from OtherAvatarManager, measures
 * each one's distance to the local avatar and sorts them by count, distance or both. It then
 * applies SetDisplay, which either toggles an avatar's activity or swaps in pooled objects through
 * ReplaceAvatar and ResetAvatar; level limits come from AvatarDisplayLimitData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;

namespace Delta.Avatar
{
    /// <summary>
    /// アバター表示最適化クラス
    /// </summary>
    /// <remarks>
    /// 定期的にFPS値を取得し、最適化を行う。
    /// 表示数が足りない場合は最も遠いアバターの表示を非表示とし、
    /// アバター表示が上限の場合はFPS値を確認し表示数を調整する。
    /// 逆に表示数に余力が有る場合でもFPS値を確認し表示数を調整する。
    /// </remarks>
    public class AvatarDisplayLimit : SingletonMonoBehaviour<AvatarDisplayLimit>
    {
        //参照先が設定されているか
        static readonly int REF_OTHER_AVATER_LIST = 1;

        /// <summary>
        /// Starting limit level. Awake looks up its limitNumber in AvatarDisplayLimitData, and
        /// DisplayLimitLevelCheck later moves it between 1 and the number of level entries.
        /// </summary>
        [Header("制限レベル")]
        [SerializeField]
        //アバター表示制限レベル
        private int level = 3;
        /// <summary>
        /// Overwritten in Awake by AvatarDisplayLimitData.Instance.targetFPS, so the inspector
        /// value does not survive startup.
        /// </summary>
        [Header("ターゲットFPS")]
        [SerializeField]
        //理想FPS値
        private int targetFPS = 60;
        /// <summary>
        /// Replaced in Awake by the current level's limit when that level exists. After that,
        /// Update sets it every frame to the rounded-up smoothed value fTargetAvatarNum.
        /// </summary>
        [Header("ターゲットアバター数")]
        [SerializeField]
        //FPS値が満たされている時のアバター数
        private int targetAvatarNum = 30;
        /// <summary>
        /// Prefab handed to the pool in Awake. SetDisplay logs an error and returns false for
        /// Billboard, Silhouette and Replace when it is null.
        /// </summary>
        [Header("取り換えオブジェクト")]
        [SerializeField]
        //アバター表示制限(シルエット)時に他プレイヤーの現在位置に非表示で表示しておくオブジェクト(プレハブ)
        //アニメーションをさせたい場合はコンポーネントを張り付ける
        private GameObject replaceObject;
        /// <summary>
        /// Cutoff compared by LessDistance in Distance and Both modes. ChackAvatar passes the same
        /// value back through SetLimitParam.
        /// </summary>
        [Header("他プレイヤーを表示する距離")]
        [SerializeField]
        //他プレイヤーが表示される距離(個数指定の場合はより近いアバターが表示される)
        private float otherPlayerDistance = 30.0f;
        /// <summary>
        /// Count cap read by GetPlayerNum. In FPS mode ChackAvatar overwrites it on every check
        /// with the FPS-scaled limit, and Awake uses it as limitPlayers when there is no level 1
        /// entry.
        /// </summary>
        [Header("最大表示可能なプレイヤー人数")]
        [SerializeField]
        //最大プレイヤー数(個数指定の場合の上限)
        private int maxPlayers = 30;
        /// <summary>
        /// Upper bound for the FPS-scaled count, taken from the level 1 entry in Awake.
        /// </summary>
        private int limitPlayers = 0;
        //自分のアバター
        private GameObject playerAvatar;
        /// <summary>
        /// Reassigned from the device type in BeginDisplayLimit.
        /// </summary>
        [SerializeField]
        private AvatarLimitPlatform avatarLimitPlatform = AvatarLimitPlatform.VR;
        [SerializeField]
        private LimitIndicator limitIndicator = LimitIndicator.FPS;
        /// <summary>
        /// Chooses how DisplayLimit sorts avatars: nearest by count, by distance cutoff, or by
        /// count among those inside the cutoff.
        /// </summary>
        [SerializeField]
        private DisplayLimitMode displayLimitMode = DisplayLimitMode.DisplayNum;
        /// <summary>
        /// Read in Awake to decide whether the replacement pool exists. Switching to a replacing
        /// mode later therefore finds no pool.
        /// </summary>
        [SerializeField]
        private DisplayMode displayMode = DisplayMode.Active;
        // 非表示処理実行間隔(フレーム)
        [SerializeField]
        private int updateFrameInterval = 10;
        // 処理速度テストカウント
        [SerializeField]
        private int processingSpeedTestCnt = 10;

        /// <summary>
        /// UUID list built once by GetAvatarUUIDList and dropped in LateUpdate, so it is rebuilt at
        /// most once per frame.
        /// </summary>
        private string[] uuidListCache = null;
        /// <summary>
        /// Gate for Update. BeginDisplayLimit sets it; Awake and EndDisplayLimit clear it.
        /// </summary>
        private bool run_ = false;
        /// <summary>
        /// Replaced avatars keyed by the original's GetInstanceID, so an avatar is swapped at most
        /// once until ResetAvatar removes its entry.
        /// </summary>
        private Dictionary<int, ReplaceAvatarInfo> replacement_ = new Dictionary<int, ReplaceAvatarInfo>();
        /// <summary>
        /// Avatars to keep shown, refilled by each DisplayLimit call and holding at most maxPlayers
        /// entries in count modes.
        /// </summary>
        List<ActiveAvatars> displayAvatarList = new List<ActiveAvatars>();
        /// <summary>
        /// Avatars that were active and must now be hidden, refilled by each DisplayLimit call.
        /// </summary>
        List<ActiveAvatars> hiddenAvatarList = new List<ActiveAvatars>();
        FrameRateInfo frameRate_ = new FrameRateInfo();
        ObjectPool repObjPool = null;
        /// <summary>
        /// Counters for the level check, kept across checks until processingSpeedTestCnt checks
        /// have run.
        /// </summary>
        PSTest ps_;

        /// <summary>
        /// Smoothed count that Update eases toward fTargetTargetAvatarNum.
        /// </summary>
        float fTargetAvatarNum;
        /// <summary>
        /// Goal for the smoothed count. It changes only when the level check lands on a level
        /// present in the data.
        /// </summary>
        float fTargetTargetAvatarNum;

        /// <summary>
        /// UUIDs that GetAvatarUUIDList removes from its result, so DisplayLimit leaves those
        /// avatars untouched.
        /// </summary>
        List<string> ignoreCharacterUuid = new List<string>();

        /// <summary>
        /// アバター表示制限機能提供プラットフォーム
        /// </summary>
        public enum AvatarLimitPlatform
        {
            Pc,         // Windows
            VR,         // Pc上のVR
            Smartphone  // Android/IOS
        }

        /// <summary>
        /// 表示制限指標
        /// </summary>
        public enum LimitIndicator
        {
            /// <summary>制限なし(100%表示)</summary>
            None,
            /// <summary>基本</summary>
            Basic,
            /// <summary>FPS使用</summary>
            FPS,
            /// <summary>メモリ使用量使用(未使用)</summary>
            Memory
        }

        /// <summary>
        /// 表示制限方法
        /// </summary>
        public enum DisplayLimitMode
        {
            /// <summary>距離</summary>
            Distance,
            /// <summary>表示数</summary>
            DisplayNum,
            /// <summary>距離と表示数</summary>
            Both
        }

        /// <summary>
        /// 制限方法
        /// </summary>
        public enum DisplayMode
        {
            /// <summary>負荷軽減方法:アクティブ OFF</summary>
            Active,
            /// <summary>負荷軽減方法:フェード(未実装)</summary>
            Fade,
            /// <summary>負荷軽減方法:ビルボード ON時に置き換えオブジェクトを生成して行うためActive OFFとの併用を想定</summary>
            Billboard,
            /// <summary>負荷軽減方法:シルエット ON時に置き換えオブジェクトを生成して行うためActive OFFとの併用を想定</summary>
            Silhouette,
            /// <summary>負荷軽減方法:置き換え ON時に置き換えオブジェクトを生成して行うためActive OFFとの併用を想定</summary>
            Replace
        }


        /// <summary>
        /// アクティブアバター情報
        /// </summary>
        public class ActiveAvatars
        {
            public GameObject avaObject;
            public string character_uuid = "";
            /// <summary>
            /// Distance from the local avatar, filled by DisplayLimit; it is 0 when either object
            /// is missing.
            /// </summary>
            public float distance;
            /// <summary>
            /// Whether the avatar was active when it was read. DistantAvatarCheck queues an avatar
            /// for hiding only when this is true.
            /// </summary>
            public bool is_display;

            public ActiveAvatars() { }
            /// <summary>
            /// Copies each field; the GameObject reference is shared, not cloned.
            /// </summary>
            public ActiveAvatars(ActiveAvatars aa)
            {
                avaObject = aa.avaObject;
                character_uuid = aa.character_uuid;
                distance = aa.distance;
                is_display = aa.is_display;
            }

            public void SetObject(string uuid, GameObject avaObj)
            {
                character_uuid = uuid;
                avaObject = avaObj;
                // Unity's object truth test gives false for a missing or destroyed avatar.
                // activeSelf ignores the state of the avatar's parents.
                is_display = avaObj ? avaObj.activeSelf : false;
            }
        }

        /// <summary>
        /// 置き換えアバター情報
        /// </summary>
        private class ReplaceAvatarInfo
        {
            //非表示オブジェクト
            public GameObject avaObject = null;

            //置き換えオブジェクト(表示に使用)
            public GameObject repObject = null;
        }

        /// <summary>
        /// FPS情報
        /// </summary>
        public class FrameRateInfo
        {
            //現在のFPS
            public float fps = 0;
            //FPS平均計算用
            public float total = 0;
            //前フレームまでの時間
            public float delta = 0;
            //最小FPS
            public float min = 0;
            //最大FPS
            public float max = 0;
            //チェック時間
            public float ctimer = 0;
            //フレーム数計測用
            public int updCnt = 0;

            //FPSログ
            private List<float> fpsLog = new List<float>(100);
            /// <summary>
            /// Average of every entry in fpsLog, recomputed by AddLog. ChackAvatar bases its limit
            /// on this rather than on the per-interval fps.
            /// </summary>
            public float fpsRub = 0;

            public FrameRateInfo() { }

            /// <summary>
            /// フレーム情報を初期化
            /// </summary>
            /// <param name="_delta"></param>
            public void InitFrame(float _delta)
            {
                // Restarts the interval average with this frame counted once, so updCnt starts at
                // 1 and total starts at this frame's fps.
                fps = 1.0f / _delta;
                total = fps;
                delta = _delta;
                ctimer = 0.0f;
                updCnt = 1;
            }

            /// <summary>
            /// FPSログ記録
            /// </summary>
            /// <param name="f">記録FPS</param>
            public void AddLog(float f)
            {
                // Drops the oldest entry before adding once the initial capacity of 100 is
                // reached. The list therefore never grows, and fpsRub averages the latest 100
                // samples.
                if (fpsLog.Count >= fpsLog.Capacity)
                {
                    fpsLog.RemoveAt(0);
                }
                fpsLog.Add(f);
                //FPS平均を計算しておく
                if (fpsLog.Count > 0)
                {
                    float tmp = 0.0f;
                    foreach (float fps in fpsLog)
                    {
                        tmp += fps;
                    }
                    // Example: a log of 50, 60 and 55 gives fpsRub 55.
                    fpsRub = tmp / fpsLog.Count;
                }
            }
        }

        // 処理速度テスト
        private struct PSTest
        {
            /// <summary>
            /// Checks whose FPS was at least 3 frames above the target.
            /// </summary>
            public int High_ { get; set; }
            /// <summary>
            /// Checks whose FPS was at least 3 frames below the target.
            /// </summary>
            public int Low_ { get; set; }
            /// <summary>
            /// Checks counted since the last Clear.
            /// </summary>
            public int TestCnt_ { get; set; }

            //クリア処理
            public void Clear()
            {
                High_ = 0;
                Low_ = 0;
                TestCnt_ = 0;
            }
        };

        /// <summary>
        /// Sets up the pool, seeds the frame rate record from the current frame, and loads the
        /// target FPS and limits from AvatarDisplayLimitData. The cycle stays stopped until
        /// BeginDisplayLimit.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //ゲームオブジェクト生成用の初期化
            if (repObjPool == null)
            {
                // The pool is created only for Billboard, Silhouette and Replace. In other modes
                // repObjPool stays null, so ReplaceAvatar gets no object and nothing is swapped.
                if (displayMode == DisplayMode.Billboard || displayMode == DisplayMode.Silhouette || displayMode == DisplayMode.Replace)
                {
                    GameObject obj = new GameObject("ReplaceObjectPool");
                    if (obj)
                    {
                        // Parented without keeping world position, so the pool lives and dies with
                        // this object.
                        obj.transform.SetParent(transform, false);
                        repObjPool = obj.AddComponent<ObjectPool>();
                        repObjPool.targetObject = replaceObject;
                        repObjPool.CreatePool();
                    }
                }
            }

            //FPS指標使用の初期化
            //FPS情報初期化
            frameRate_.InitFrame(Time.deltaTime);
            frameRate_.min = frameRate_.fps;
            frameRate_.max = frameRate_.fps;
            frameRate_.AddLog(1.0f / Time.deltaTime);

            targetFPS = AvatarDisplayLimitData.Instance.targetFPS;
            // When the start level is missing, targetAvatarNum keeps its inspector value. The
            // warning is logged only in FPS mode, the only branch of ChackAvatar that reads that
            // value.
            AvatarDisplayLevel ads = GetLimitData(level);
            if (ads != null)
            {
                targetAvatarNum = ads.limitNumber;
            }
            else if (limitIndicator == LimitIndicator.FPS)
            {
                Debug.LogWarning("target level(" + level.ToString() + ") is not found! please check AvatarDisplayLimitData parametors");
            }
            // Value and goal start equal, so no easing happens until the level changes.
            fTargetAvatarNum = targetAvatarNum;
            fTargetTargetAvatarNum = targetAvatarNum;

            // The level 1 limit becomes the ceiling for the FPS-scaled count in ChackAvatar.
            ads = GetLimitData(1);
            if (ads != null)
            {
                limitPlayers = ads.limitNumber;
            }
            else
            {
                limitPlayers = maxPlayers;
            }

            run_ = false;
        }

        /// <summary>
        /// While running, this accumulates per-frame FPS and samples it into the log every 5th
        /// frame. It also evaluates avatars every interval frames and eases targetAvatarNum every
        /// frame.
        /// </summary>
        private void Update()
        {
            if (run_)
            {
                //フレーム数計測
                float fps = 1.0f / Time.deltaTime;
                frameRate_.delta = Time.deltaTime;
                frameRate_.total += fps;
                frameRate_.updCnt++;
                frameRate_.ctimer += Time.deltaTime;
                //5フレームごとに計測
                int nframe = Time.frameCount;
                // Frames are chosen by Time.frameCount, so sampling follows the global frame
                // count, not frames counted since BeginDisplayLimit.
                if ((nframe % 5) == 0)
                {
                    frameRate_.AddLog(fps);
                }

                //updateFrameIntervalフレームごとに処理
                int interval = (updateFrameInterval > 0) ? updateFrameInterval : 1;
                // An interval of zero or less falls back to 1, meaning every frame.
                if ((nframe % interval) == 0)
                {
                    // Runs before InitFrame so that ChackAvatar still sees the totals of the
                    // interval that just ended.
                    ChackAvatar();
                    //値の初期化
                    frameRate_.InitFrame(Time.deltaTime);
                }

                // Lerp by deltaTime closes that fraction of the gap each frame. Example: easing 30
                // toward 20 with deltaTime 0.016 gives 29.84, which rounds up to 30, so the count
                // falls gradually.
                fTargetAvatarNum = Mathf.Lerp(fTargetAvatarNum, fTargetTargetAvatarNum, Time.deltaTime);
                targetAvatarNum = (int)Mathf.Ceil(fTargetAvatarNum);
            }
        }

        /// <summary>
        /// Drops the UUID cache after each frame, so players who joined or left are seen on the
        /// next frame.
        /// </summary>
        private void LateUpdate()
        {
            uuidListCache = null;
        }

        /// <summary>
        /// Picks the work by limitIndicator. Basic applies the current limits directly, FPS first
        /// recomputes them from the averaged frame rate, Memory only logs, and None changes
        /// nothing.
        /// </summary>
        private void ChackAvatar()
        {
            switch (limitIndicator)
            {
                case LimitIndicator.Basic:
                    DisplayLimit();
                    break;
                case LimitIndicator.FPS:
                    if (frameRate_.updCnt > 0)
                    {
                        // Mean FPS over the interval since the last InitFrame. The count limit
                        // below uses fpsRub instead.
                        frameRate_.fps = (float)(frameRate_.total / frameRate_.updCnt);
                    }
                    float maxDistance = otherPlayerDistance;
                    float rateFps = frameRate_.fpsRub / targetFPS;
                    //上限はレベル1の表示制限数とする
                    int numLimit = (int)(targetAvatarNum * rateFps);
                    // Example: targetAvatarNum 30, fpsRub 45 and targetFPS 60 give a rate of 0.75
                    // and 22 avatars. At 90 FPS the result would be 45, clamped down to
                    // limitPlayers.
                    numLimit = Mathf.Clamp(numLimit, 1, limitPlayers);

                    //処理速度テストを行い、レベルに合わせる
                    DisplayLimitLevelCheck(frameRate_.fpsRub);

                    // All three platforms pass the same values to SetLimitParam. Any other value
                    // skips it and keeps the previous limits.
                    switch (avatarLimitPlatform)
                    {
                        case AvatarLimitPlatform.Pc:
                            SetLimitParam(numLimit, maxDistance);
                            break;
                        case AvatarLimitPlatform.VR:
                            SetLimitParam(numLimit, maxDistance);
                            break;
                        case AvatarLimitPlatform.Smartphone:
                            SetLimitParam(numLimit, maxDistance);
                            break;
                        default:
                            break;
                    }

                    // Runs after SetLimitParam, so this pass already uses the new maxPlayers.
                    DisplayLimit();
                    break;
                case LimitIndicator.Memory:
                    Debug.Log("class: AvatarDisplayLimit.cs ChackAvatar()Load reduction by memory is not implemented");
                    break;
                case LimitIndicator.None:
                    //制限なし(100%表示)
                    break;
            }
        }

        //レベルチェック
        private void DisplayLimitLevelCheck(float fps)
        {
            //targetFPSの ±3FPSを処理速度テストの基準にする
            int lv_min = 1;
            // Assumes levels are numbered 1 up to the count of entries. A level missing from the
            // data leaves the goal count unchanged.
            int lv_max = AvatarDisplayLimitData.Instance.targetLevelParam.Count;

            //処理速度が上がっているかどうか
            if (level > lv_min)
            {
                // Fast checks are counted only while the level can still go down.
                float f = fps / targetFPS;
                // Example: targetFPS 60 gives 1.05, so 63 FPS or more counts as fast. The matching
                // low bound, 0.95, counts 57 or less as slow.
                float h_fps = 1.0f + (1.0f / targetFPS) * 3;
                if (f >= h_fps)
                {
                    ps_.High_++;
                }
            }
            //処理速度が落ちているかどうか
            if (level < lv_max)
            {
                // Slow checks are counted only while the level can still go up.
                float f = fps / targetFPS;
                float l_fps = 1.0f - (1.0f / targetFPS) * 3;
                if (f <= l_fps)
                {
                    ps_.Low_++;
                }
            }

            //処理速度テストカウント加算
            ps_.TestCnt_++;
            // After processingSpeedTestCnt checks, half or more fast results lower the level and
            // half or more slow results raise it. With the default of 10, five of either is
            // enough, and both can apply and cancel out.
            if (ps_.TestCnt_ >= processingSpeedTestCnt)
            {
                //高速テスト
                if (ps_.High_ >= processingSpeedTestCnt / 2)
                {
                    level--;
                }
                //低速テスト
                if (ps_.Low_ >= processingSpeedTestCnt / 2)
                {
                    level++;
                }
                // Keeps level within 1 to lv_max whichever way it moved.
                level = Mathf.Clamp(level, lv_min, lv_max);
                AvatarDisplayLevel ads = GetLimitData(level);
                if (ads != null)
                {
                    // Only the goal changes here; Update eases targetAvatarNum toward it over
                    // later frames.
                    fTargetTargetAvatarNum = ads.limitNumber;
                }
                //処理速度テスト結果クリア
                ps_.Clear();
            }
        }

        /// <summary>
        /// Writes the count cap read by GetPlayerNum and the cutoff read by DisplayLimit.
        /// </summary>
        private void SetLimitParam(int numLimit, float distLimit)
        {
            maxPlayers = numLimit;
            otherPlayerDistance = distLimit;
        }

        /// <summary>
        /// Both lists are cleared first, so each decision depends only on this pass's positions.
        /// The kept list is applied before the hidden list.
        /// </summary>
        private void DisplayLimit()
        {
            displayAvatarList.Clear();
            hiddenAvatarList.Clear();

            // ターゲットのアバターリストを取得
            string[] targets = GetAvatarUUIDList();
            // GetAvatarUUIDList always returns an array, which is empty when no players are
            // listed.
            if (targets != null)
            {
                // ターゲットの数ループ
                for (int i = 0; i < targets.Length; i++)
                {
                    // uuidよりアバターオブジェクトを取得
                    GameObject obj = GetAvatarByUUID(targets[i]);
                    // UUIDs with no entry or no avatar object are skipped without any change.
                    if (obj != null)
                    {
                        ActiveAvatars tmp = new ActiveAvatars();
                        tmp.SetObject(targets[i], obj);
                        tmp.distance = MeasureAvatarDistance(playerAvatar, obj);

                        switch (displayLimitMode)
                        {
                            // Both mode: avatars inside the cutoff compete for the count slots.
                            case DisplayLimitMode.Both:
                                if (LessDistance(tmp.distance, otherPlayerDistance))
                                {
                                    DistantAvatarCheck(tmp);
                                }
                                else
                                {
                                    // Avatars at or beyond the cutoff are hidden at once and never
                                    // enter the lists.
                                    SetDisplay(displayMode, obj, true);
                                }
                                break;
                            case DisplayLimitMode.DisplayNum:
                                // DisplayNum ignores the cutoff and keeps only the maxPlayers
                                // nearest.
                                DistantAvatarCheck(tmp);
                                break;
                            case DisplayLimitMode.Distance:
                                // Distance mode shows avatars inside the cutoff and hides the rest
                                // immediately, so the lists stay empty.
                                if (LessDistance(tmp.distance, otherPlayerDistance))
                                {
                                    SetDisplay(displayMode, obj, false);
                                }
                                else
                                {
                                    SetDisplay(displayMode, obj, true);
                                }
                                break;
                        }
                    }
                }

                // 表示・非表示を反映
                if (displayAvatarList.Count > 0)
                {
                    foreach (var avatar in displayAvatarList)
                    {
                        // false means show, because SetDisplay treats apply as applying the limit.
                        SetDisplay(displayMode, avatar.avaObject, false);
                    }
                }

                if (hiddenAvatarList.Count > 0)
                {
                    foreach (var avatar in hiddenAvatarList)
                    {
                        // true hides the avatar or replaces it, depending on displayMode.
                        SetDisplay(displayMode, avatar.avaObject, true);
                    }
                }
            }
        }

        /// <summary>
        /// 制限式シーケンス開始
        /// </summary>
        /// <param name="myAvatar">自身のアバターオブジェクト</param>
        /// <returns>シーケンス開始可否</returns>
        public bool BeginDisplayLimit(GameObject myAvatar)
        {
            // Without the local avatar no distances can be measured, so the cycle is not started.
            if (myAvatar == null)
            {
                //既にオブジェクトが消滅している場合、自動終了する
                Debug.Log("AvatarDisplayLimit.BeginDisplayLimit> Not found avatar object.");
                return false;
            }

            bool do_logwrite = false;

            // Maps the device to a platform. Any device not listed leaves run_ unchanged and
            // returns false.
            switch (SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.device)
            {
                case Delta.Device.DeviceTypeManager.Device.Vive:
                    avatarLimitPlatform = AvatarLimitPlatform.VR;
                    break;
                case Delta.Device.DeviceTypeManager.Device.Pc:
                    avatarLimitPlatform = AvatarLimitPlatform.Pc;
                    break;
                case Delta.Device.DeviceTypeManager.Device.OculusQuest:
                case Delta.Device.DeviceTypeManager.Device.Smartphone:
                case Delta.Device.DeviceTypeManager.Device.OculusGo:
                case Delta.Device.DeviceTypeManager.Device.Daydream:
                    avatarLimitPlatform = AvatarLimitPlatform.Smartphone;
                    break;
                default:
                    do_logwrite = true;
                    break;
            }

            if (do_logwrite)
            {
                Debug.LogError("AvatarDisplayLimit.BeginDisplayLimit> Fatal error unknown platform.");
                return false;
            }

            // Stored only after the platform is known; Update starts working on the next frame.
            playerAvatar = myAvatar;
            run_ = true;
            return true;
        }

        /// <summary>
        /// 制限式シーケンス終了
        /// </summary>
        public void EndDisplayLimit()
        {
            // Stops Update only. Avatars stay hidden or replaced as they were last set.
            run_ = false;
        }

        /// <summary>
        /// ターゲットのアバターリストにアバターオブジェクトを追加するか
        /// </summary>
        /// <param name="avatar"></param>
        private void DistantAvatarCheck(ActiveAvatars avatar)
        {
            if (avatar != null)
            {
                // Keeps displayAvatarList as the maxPlayers nearest seen so far. Example: with a
                // cap of 2 holding distances 5 and 10, a new avatar at 7 evicts 10 (queued for
                // hiding if active) and is kept. A new one at 12 is itself queued for hiding if
                // active. Equal distances keep the earlier entry, and a cap of 0 or less sends
                // every avatar down the hiding path.
                if (GetPlayerNum(displayAvatarList))
                {
                    //リストに空きが有る場合は追加
                    displayAvatarList.Add(avatar);
                }
                else
                {
                    //一番遠いアバターの情報を取得
                    ActiveAvatars lastAva = GetDistantAvatarInfo(displayAvatarList);
                    //今回不可視対象がリストの一番遠いアバター情報よりも近い場合
                    if (lastAva != null && lastAva.distance > avatar.distance)
                    {
                        //一番遠いアバターが表示中なら
                        if (lastAva.is_display)
                        {
                            //非表示リストに追加
                            hiddenAvatarList.Add(lastAva);
                        }

                        //リストから削除
                        displayAvatarList.Remove(lastAva);
                        //リストに追加
                        displayAvatarList.Add(avatar);
                    }
                    else
                    {
                        //隠す対象に追加
                        if (avatar.is_display)
                        {
                            // Inactive avatars that lose out are not queued, since they are
                            // already hidden.
                            hiddenAvatarList.Add(avatar);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ターゲットのアバターリストに入っているアバター数を取得
        /// </summary>
        /// <returns></returns>
        private int GetAvatarCount()
        {
            // The null-conditional chain gives 0 when the manager, its list or the dictionary is
            // missing. The constant is 1, so the first test always passes.
            Dictionary<string, OtherPlayer> UserDic = SingletonMonoBehaviour<OtherAvatarManager>.Instance?.OtherList?.UserDic;
            if ((0 < REF_OTHER_AVATER_LIST) && UserDic != null)
            {
                return UserDic.Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// アバターオブジェクトからの距離を計測
        /// </summary>
        /// <param name="mypos">自分</param>
        /// <param name="otherpos">他プレイヤー</param>
        /// <returns></returns>
        private float MeasureAvatarDistance(GameObject mypos, GameObject otherpos)
        {
            float dist = 0;

            // Returns 0 when either object is missing. With no local avatar, every other avatar
            // therefore counts as nearest.
            if (mypos != null && otherpos != null)
            {
                dist = Vector3.Distance(mypos.transform.position, otherpos.transform.position);
            }

            return dist;
        }

        /// <summary>
        /// 基準距離より短いか
        /// </summary>
        /// <param name="dist1"></param>
        /// <param name="dist2"></param>
        /// <returns>true:短い, false:長い</returns>
        private bool LessDistance(float dist1, float dist2)
        {
            //小数点第1位までで比較
            int _dist1 = (int)(dist1 * 10);
            int _dist2 = (int)(dist2 * 10);
            // Example: 12.34 against 12.39 truncates to 123 and 123 and returns false, so a
            // distance equal to the tenth counts as not shorter.
            return _dist1 < _dist2;
        }

        /// <summary>
        /// 配列に入れられたこれまでの人数が上限未満か
        /// </summary>
        /// <param name="objlist"></param>
        /// <returns></returns>
        private bool GetPlayerNum(List<ActiveAvatars> objlist)
        {
            bool ret = false;
            // Strict less-than, so the list can hold exactly maxPlayers entries.
            if (objlist.Count < maxPlayers)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// UUIDからアバターオブジェクトを取得
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private GameObject GetAvatarByUUID(string uuid)
        {
            if (0 < REF_OTHER_AVATER_LIST)
            {
                Dictionary<string, OtherPlayer> UserDic = SingletonMonoBehaviour<OtherAvatarManager>.Instance?.OtherList?.UserDic;
                if (UserDic != null && UserDic.ContainsKey(uuid))
                {
                    // The stored avatar object may itself be null; DisplayLimit then skips it.
                    return UserDic[uuid].munObjavatarObj;
                }
            }
            return null;
        }

        /// <summary>
        /// UUIDリストを取得
        /// </summary>
        /// <returns></returns>
        private string[] GetAvatarUUIDList()
        {
            if (uuidListCache == null)
            {
                if (0 < REF_OTHER_AVATER_LIST)
                {
                    int num = GetAvatarCount();
                    // The array is sized from the count read just before, then filled from the
                    // dictionary's keys.
                    uuidListCache = new string[num];
                    if (0 < num)
                    {
                        Dictionary<string, OtherPlayer> UserDic = SingletonMonoBehaviour<OtherAvatarManager>.Instance?.OtherList?.UserDic;
                        UserDic?.Keys.CopyTo(uuidListCache, 0);
                    }
                }
                else
                {
                    uuidListCache = new string[0];
                }

                //除外キャラクターが設定されている時はリストから削除する
                if (uuidListCache.Length > 0 && ignoreCharacterUuid.Count > 0)
                {
                    // Each ignored UUID removes at most its first occurrence, which is enough
                    // because dictionary keys are unique.
                    var list = new List<string>(uuidListCache);
                    foreach (var ignore in ignoreCharacterUuid)
                    {
                        int row = list.IndexOf(ignore);
                        if (row >= 0)
                        {
                            list.RemoveAt(row);
                        }
                    }
                    uuidListCache = list.ToArray(); ;
                }
            }

            return uuidListCache;
        }

        /// <summary>
        /// アクティブなアバター情報リストの中から一番遠いアバターの情報を取得
        /// </summary>
        /// <param name="activeAvatars"> アクティブなアバター情報リスト</param>
        /// <returns></returns>
        private ActiveAvatars GetDistantAvatarInfo(List<ActiveAvatars> activeAvatars)
        {
            ActiveAvatars tmpResult = null;
            // Linear scan; only a strictly greater distance replaces the current pick, so ties
            // keep the earlier entry. Returns null for a null or empty list.
            if (activeAvatars != null && activeAvatars.Count > 0)
            {
                tmpResult = activeAvatars[0];
                for (int i = 1; i < activeAvatars.Count; i++)
                {
                    if (activeAvatars[i].distance > tmpResult.distance)
                    {
                        tmpResult = activeAvatars[i];
                    }
                }
            }
            return tmpResult;
        }

        /// <summary>
        /// 表示設定
        /// </summary>
        /// <param name="dm"></param>
        /// <param name="avatar"></param>
        /// <param name="apply"></param>
        private bool SetDisplay(DisplayMode dm, GameObject avatar, bool apply)
        {
            // Returns true when the mode handled the request, and false for a null avatar, a
            // missing replaceObject, Fade and unknown modes.
            if (avatar == null)
            {
                return false;
            }
            bool ret = false;
            switch (dm)
            {
                case DisplayMode.Active:
                    // apply true deactivates and false activates; activity is set only when it
                    // differs.
                    bool active = !apply;
                    if (avatar.activeSelf != active)
                    {
                        avatar.SetActive(active);
                    }
                    ret = true;
                    break;
                case DisplayMode.Fade:
                    //未実装(エフェクトでVisible関数を使用することが出来ないため)
                    Debug.LogWarning("WARNING AvatarDisplayLimit.SetDisplay: Not implement");
                    break;
                case DisplayMode.Billboard:
                    if (replaceObject == null)
                    {
                        Debug.LogError("ERROR AvatarDisplayLimit.SetDisplay: Not found replace object.");
                        return false;
                    }
                    if (apply)
                    {
                        // ReplaceAvatar returns null when the avatar is already replaced or
                        // inactive. The component is therefore added only on a fresh swap, and
                        // only once per pooled object.
                        GameObject avatarModel = ReplaceAvatar(avatar, replaceObject);
                        if ((avatarModel != null) && (avatarModel.GetComponent<DisplayAvatarLookat>() == null))
                        {
                            DisplayAvatarLookat component = avatarModel.AddComponent<DisplayAvatarLookat>();
                            if (component)
                            {
                                // Uses the device manager's target camera.
                                component.SetCamera(Device.DeviceTypeManager.Instance.TargetCamera);
                            }
                        }
                    }
                    else
                    {
                        // Showing restores the original avatar and returns the pooled object.
                        ResetAvatar(avatar);
                    }
                    ret = true;
                    break;
                case DisplayMode.Silhouette:
                case DisplayMode.Replace:
                    if (replaceObject == null)
                    {
                        Debug.LogError("ERROR AvatarDisplayLimit.SetDisplay: Not found replace object.");
                        return false;
                    }
                    if (apply)
                    {
                        ReplaceAvatar(avatar, replaceObject);
                    }
                    else
                    {
                        ResetAvatar(avatar);
                    }
                    ret = true;
                    break;
                default:
                    Debug.LogWarning("WARNING AvatarDisplayLimit.SetDisplay: Not implement");
                    break;
            }
            return ret;
        }

        /// <summary>
        /// アバター置き換え
        /// </summary>
        /// <param name="_from">置き換え対象</param>
        /// <param name="_to">置き換えるオブジェクト</param>
        private GameObject ReplaceAvatar(GameObject _from, GameObject _to)
        {
            GameObject repObj = null;
            if (_from != null && _to != null)
            {
                // Swaps only an avatar that is active in the hierarchy and not yet recorded.
                // Because the original is then deactivated, later calls skip it.
                if (_from.activeInHierarchy)
                {
                    int id = _from.GetInstanceID();
                    if (!replacement_.ContainsKey(id))
                    {
                        // With no pool, or a null object from it, the avatar is left untouched.
                        repObj = repObjPool?.GetObject();
                        if (repObj != null)
                        {
                            // Takes the original's parent and world pose, so the replacement
                            // appears exactly where the avatar was.
                            repObj.transform.SetParent(_from.transform.parent);
                            repObj.transform.position = _from.transform.position;
                            repObj.transform.rotation = _from.transform.rotation;
                            //位置設定後にアクティブにしないとオブジェクトの状態がおかしくなることがあるため(アニメーション)。
                            repObj.SetActive(true);
                            _from.SetActive(false);

                            ReplaceAvatarInfo inf = new ReplaceAvatarInfo();
                            inf.avaObject = _from;
                            inf.repObject = repObj;

                            // The recorded entry lets ResetAvatar find and return this object
                            // later.
                            replacement_.Add(id, inf);
                        }
                    }
                }
            }
            return repObj;
        }

        /// <summary>
        /// 置き換えられていたアバターの状態を元に戻す
        /// </summary>
        /// <param name="avaObject"></param>
        private bool ResetAvatar(GameObject avaObject)
        {
            if (avaObject != null)
            {
                int id = avaObject.GetInstanceID();
                // Only avatars recorded by ReplaceAvatar are touched; otherwise it returns false.
                if (replacement_.ContainsKey(id))
                {
                    var repInfo = replacement_[id];
                    if (repInfo.repObject != null && repObjPool != null)
                    {
                        repObjPool.ReleasePool(repInfo.repObject);
                    }
                    // Reactivated even when no replacement object remains to release.
                    avaObject.SetActive(true);
                    replacement_.Remove(id);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// レベルデータを取得
        /// </summary>
        /// <param name="lv"></param>
        /// <returns></returns>
        private AvatarDisplayLevel GetLimitData(int lv)
        {
            // The first entry with a matching level wins and null entries are skipped. Returns
            // null when nothing matches.
            foreach (var param in AvatarDisplayLimitData.Instance.targetLevelParam)
            {
                if (param != null)
                {
                    if (param.level == lv)
                    {
                        return param;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// アバター表示処理対象外指定
        /// </summary>
        /// <param name="characterUuid">CharacterUuid</param>
        public void AddIgnoreCharacterUuid(string characterUuid)
        {
            // Duplicates are ignored. A new entry is shown immediately, because DisplayLimit stops
            // visiting it once the cached list is rebuilt.
            if (ignoreCharacterUuid.IndexOf(characterUuid) < 0)
            {
                ignoreCharacterUuid.Add(characterUuid);
                SetDisplay(displayMode, GetAvatarByUUID(characterUuid), false);
            }
            return;
        }

        /// <summary>
        /// アバター表示処理対象外指定解除
        /// </summary>
        /// <param name="characterUuid">CharacterUuid</param>
        public bool RemoveIgnoreCharacterUuid(string characterUuid)
        {
            bool result = false;
            // Returns false when the UUID was not listed. The avatar keeps its current state until
            // a DisplayLimit pass after the cache refresh handles it again.
            if (ignoreCharacterUuid.IndexOf(characterUuid) >= 0)
            {
                result = ignoreCharacterUuid.Remove(characterUuid);
            }
            return result;
        }

        /// <summary>
        /// 除外アバター解除
        /// </summary>
        public void ClearIgnoreAvatar()
        {
            // Excluded avatars rejoin the limit at the next list rebuild; their display is not
            // changed here.
            ignoreCharacterUuid.Clear();
            return;
        }
    }
}

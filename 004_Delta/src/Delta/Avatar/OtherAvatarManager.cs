/*
 * Keeps other players' avatars in step with the local camera and avatar: a background thread ranks
 * every entry of OtherList.UserDic and sorts each into add, change or delete lists, and Update on
 * the main thread applies those lists to the scene. The two sides hand off through
 * finishedProcessing_: the thread fills lists only while it is false and sets it true when done,
 * and Update drains them only while it is true, then clears it. Update also copies camera and
 * self-avatar positions for the thread's next pass. The public methods look up, register, reparent
 * or bulk-toggle UI for entries in that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.Network.Container;
using Delta.VtClient;
using Delta.Ui.GameMenu;

namespace Delta.Avatar
{
    /// <summary>
    /// 他プレイヤーのアバターの管理
    /// ObjSyncクラスは、自分自身もしくは他のユーザー１人のCompornentとして存在し、通信の制御を行うクラス
    /// </summary>
    public class OtherAvatarManager : SingletonMonoBehaviour<OtherAvatarManager>
    {
        /// <summary>
        /// Signature of the callback raised by AddLoadOtherPlayer when a new uuid is registered.
        /// </summary>
        public delegate void LoadAvatarNotice(OtherPlayer avatar);

        /// <summary>
        /// Static, so one handler is shared by every instance; it is invoked while sync_ is held.
        /// </summary>
        public static LoadAvatarNotice loadAvatarNotice_ = null;

        /// <summary>
        /// When 0 or more it replaces validAvatarNum as the display limit in ThreadWork; the
        /// default -1 leaves validAvatarNum in charge.
        /// </summary>
        public int ForceAvatarValidNum { get; set; } = -1;
        /// <summary>
        /// Guards UserDic changes in AddLoadOtherPlayer and RemoveLoadOtherPlayer and the
        /// background thread's copy of the dictionary.
        /// </summary>
        readonly UnityEngine.Object sync_ = new();

        /// <summary>アバター表示の かたすみ角度</summary>
        public float CullingAngle = 60;

        /// <summary>
        /// Filled by ThreadWork while finishedProcessing_ is false and drained, then cleared, by
        /// Update while it is true; Update also appends blocked players to delList_ during its add
        /// pass, and the delete pass of the same call consumes them.
        /// </summary>
        volatile List<OtherPlayer> addList_ = new();
        volatile List<OtherPlayer> delList_ = new();
        volatile List<OtherPlayer> changeList_ = new();

        /// <summary>
        /// Main-thread list of players whose OtherPlayerUpdate runs this frame; it is cleared at
        /// the start of every Update and refilled only on frames that drain a finished pass.
        /// </summary>
        List<OtherPlayer> updateList_ = new();

        System.Threading.Thread thread_;
        /// <summary>
        /// Camera position and forward plus self-avatar position, copied in Update so ThreadWork
        /// can read them; they hold the values from the last drained pass.
        /// </summary>
        Vector3 tempPos = Vector3.zero;
        Vector3 tempForward = Vector3.zero;
        Vector3 selfAvatarPos = Vector3.zero;

        volatile bool isFinished_ = false;
        volatile bool finishedProcessing_ = false;

        /// <summary>
        /// Cleared by OnDestroy so the loop in ThreadWork ends before the join.
        /// </summary>
        bool threadLoop;

        /// <summary>バリッドアバター数(負荷状態に応じて変化)</summary>
        public int validAvatarMin = 10;

        /// <summary>バリッドアバター数(負荷状態）</summary>
        public int validAvatarMax = 10;

        /// <summary>">バリッドアバター数(オプションで決定）</summary>
        [SerializeField]
        public int validAvatarNum = 100;

        /// <summary>VRSync処理 キープ時の指定FPS</summary>
        [SerializeField]
        public float instantiateKeepWaitingFPS = 120;

        /// <summary>VRSync処理 キープ時の生成待ち最大時間</summary>
        [SerializeField]
        public float instantiateKeepWaitingTimeMaxSecond = 1;

        /// <summary>名前プレートを表示するアバター数</summary>
        public int maxNamePlateVew = 30;

        /// <summary>
        /// Copied in Update; ThreadWork subtracts it from the self position's Y before classifying
        /// each player with GetNearcastPosition.
        /// </summary>
        private float selfAvatarHeight = 0.0f;

        /// <summary>
        /// Pause at the top of each ThreadWork loop iteration and again after every non-staff
        /// player examined.
        /// </summary>
        private const int DefaultThreadSleepMS = 10;

        /// <summary>
        /// アバターの削除を遅延する時間
        /// </summary>
        private const int DestroyDelayTimeSec = 30;
        /// <summary>
        /// 削除を遅延するアバター情報クラス
        /// </summary>
        private class DelayDestroyAvatar
        {
            public DateTime dateTime;
            public OtherPlayer otherPlayer;
            public GameObject obj;
            public DelayDestroyAvatar(OtherPlayer otherPlayer, GameObject obj)
            {
                this.dateTime = DateTime.Now;
                this.otherPlayer = otherPlayer;
                this.obj = obj;
            }
        }
        /// <summary>
        /// 削除遅延リスト
        /// </summary>
        private List<DelayDestroyAvatar> delayDestroyAvatars_ = new List<DelayDestroyAvatar>();

        /// <summary>
        /// Owns UserDic, keyed by uuid strings; its transform is also the parent RestoreByEndityId
        /// returns avatars to.
        /// </summary>
        public OtherPlayerList OtherList;

        public AnimatorOverrideController maleAnimController_;   //!< 性別判定用のアバター性別専用コントローラ
        public AnimatorOverrideController femaleAnimController_; //!< 性別判定用のアバター性別専用コントローラ

        /// <summary> 参加者の一覧表示に使用 </summary>
        private RoomInfoManager roomInfoManager_;

        public bool DebugOptionChange = false;

        private void Start()
        {
        }

        /// <summary>
        /// Starts ThreadWork before the rest of the setup runs; the thread reads OtherList.UserDic,
        /// and any exception there is logged by the thread and the pass is still marked finished.
        /// </summary>
        public void Initialize()
        {
            threadLoop = true;
            thread_ = new Thread(ThreadWork);
            thread_.Start();

            if (AppConfig.projectId == AppConfig.ProjectId.Main)
            {
                maleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/MaleOverrideControllerInClient");
                femaleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/FemaleOverrideControllerInClient");
            }

            validAvatarMax = 100;
            // Replaces the serialized 100 with the configured display count, which ThreadWork uses
            // as its limit unless ForceAvatarValidNum is 0 or more.
            validAvatarNum = AppConfig.Instance.avatarDisplayNum;

            SingletonMonoBehaviour<Delta.Avatar.Benchmark.BenchmarkAvatarLimit>.Instance.Destroy();
            this.ClearDelayDestroyAvatar();

            if (AppConfig.IsCloudGaming && Network.WebRequest.WebRequestManager.URLtype == Network.WebRequest.WebRequestManager.ConnectURLtype.ODev04)
            {
                Instantiate(Resources.Load<GameObject>("DebugObject/DebugInformationCG"));
            }
        }

        private void Update()
        {
            //Thread側の処理に影響しないように別のリストに退避する
            updateList_.Clear();
            // True only after ThreadWork finished a pass; on other frames the block is skipped and
            // updateList_ stays empty.
            if (finishedProcessing_)
            {
                // Refreshed on each drained pass, so ThreadWork sees null when no RoomInfoManager
                // instance exists and then treats nobody as staff.
                roomInfoManager_ = SingletonMonoBehaviour<RoomInfoManager>.HasInstance ? SingletonMonoBehaviour<RoomInfoManager>.Instance : null;
                // If the camera is missing or destroyed, tempPos and tempForward keep their
                // previous values.
                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_)
                {
                    tempPos = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.position;
                    tempForward = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.forward;
                }

                if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar)
                {
                    selfAvatarPos = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.position;
                    selfAvatarHeight = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.avatarHeight;
                }

                // 追加
                for (int i = 0; i < addList_.Count; i++)
                {
                    int CreateAvatarInWaitCount = 0;
                    if (CreateAvatarInWaitCount > 1)
                    {
                        break;
                    }
                    var item = addList_[i];
                    if (item != null)
                    {
                        // Players on the user block list, the report block list, or whose avatar
                        // code and version appear in the loader's black list go to delList_; with
                        // the null-conditional chain, a missing loader or black list counts as not
                        // listed.
                        if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(item.SyncObj.CharacterID))
                        {
                            delList_.Add(item);
                        }
                        else if (SingletonMonoBehaviour<ReportManager>.Instance.IsExistBlockList(item.SyncObj.CharacterID))
                        {
                            delList_.Add(item);
                        }
                        else if (SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader()?.BlackList?.GetBlackList(item.SyncObj.AvatarCode, item.SyncObj.AvatarVersion) != null)
                        {
                            delList_.Add(item);
                        }
                        else if (item.SyncObj.disabledOtherPlayerUpdateStacker.IsZero())
                        {
                            item.isUpdate = true;

                            // MUNが持つアバターオブジェクトが生成されていない & 生成待ち、要求中、アバター取得中、データ受信中でない&キャラクター生成の準備はできている
                            if (item.munObjavatarObj == null && !item.IsCreatingAvatar && !item.SyncObj.loadingAvatar && !item.SyncObj.QueueingAvatar && item.SyncObj.isReadyToCreateCharacter && item.SyncObj.receivedInitData)
                            {
                                item.SetDummyAvatarActive(true);
                                item.DestroyDistantSymbol();
                                // 既にキャッシュに同じAvatarがあった場合はそっちをインスタンス化する
                                if (!string.IsNullOrEmpty(item.SyncObj.AvatarCode) && item.AvatarObj == null)
                                {
                                    // Reuses a cached prefab for this avatar code when one is
                                    // returned, counting the use in AvatarObjStack; without one,
                                    // CharacterCreate on the sync object is called instead.
                                    item.AvatarObj = IW_Bridge.Instance.GetAndIncrementCachedPrefab(item.SyncObj.AvatarCode, item.SyncObj.EntityID);
                                    if (item.AvatarObj != null)
                                    {
                                        item.AvatarObjCode = item.SyncObj.AvatarCode;
                                        ++item.AvatarObjStack;
                                    }
                                }
                                CreateAvatarInWaitCount++;
                                if (item.AvatarObj != null)
                                {
                                    RemoveDelayDestroyAvatar(item);
                                    item.CreateAvatar(item.transform, true);
                                }
                                else
                                {
                                    item.SyncObj.CharacterCreate();
                                }
                            }
                            else if (CameraModeManager.CurrentCameraMode == CameraMode.Normal)
                            {
                                bool isVisibilityNamePlate = false;
                                if (item.SyncObj.EntityType != MunObjSync.ENTITY_TYPE.MyPlayerCharacter && (bool)AppConfig.Instance.showOtherNamePlate)
                                {
                                    if (item.munObjavatarObj != null || item.DummyAvatarActive())
                                    {
                                        if ((bool)AppConfig.Instance.showLimitNamePlate)
                                        {
                                            // i is the index in addList_, which ThreadWork filled
                                            // in display-priority order, so the limit shows plates
                                            // for the first maxNamePlateVew entries; blocked or
                                            // skipped entries still use up indices.
                                            if (i < maxNamePlateVew)
                                            {
                                                isVisibilityNamePlate = true;
                                            }
                                        }
                                        else
                                        {
                                            isVisibilityNamePlate = true;
                                        }
                                    }
                                }
                                // The plate animates only when the player is inside the view cone
                                // and the plate was not already active.
                                bool isPlayAnimation = item.inDisplayRange && !item.SyncObj.IsNamePlateActive();
                                item.SyncObj.SetNamePlateActive(isVisibilityNamePlate, isPlayAnimation);
                                item.SyncObj.SetVoiceChatIconActive(isVisibilityNamePlate, true);
                            }
                            updateList_.Add(item);
                        }
                    }
                }
                // Emptied here so ThreadWork can refill it on its next pass after
                // finishedProcessing_ is reset below.
                addList_.Clear();

                // 削除
                for (int i = 0; i < delList_.Count; i++)
                {
                    var item = delList_[i];
                    if (item != null)
                    {
                        MunObjSync otherPlayerSync = item.GetComponent<MunObjSync>();
                        // Parallel staff are left untouched here, even when ThreadWork queued them
                        // for deletion.
                        if (!otherPlayerSync.IsParallelStaff())
                        {
                            if (item.IsCreatingAvatar)
                            {//アバター作成中に削除が入ったら該当の作成予約を削除リクエストにする
                                item.requestCancelCreateAvatar = true;
                            }
                            if (otherPlayerSync.IsNamePlateActive())
                            {
                                otherPlayerSync.SetNamePlateActive(false, true);
                            }
                            if (otherPlayerSync.IsVoiceChatIconActive())
                            {
                                otherPlayerSync.SetVoiceChatIconActive(false, true);
                            }
                            if (item.munObjavatarObj != null) //MUNアバターオブジェクトが作成されていたら
                            {
                                otherPlayerSync.DestroyOtherEffect();
                                otherPlayerSync.ResetRequest();
                                // Removing the player keeps this frame's update loop from calling
                                // OtherPlayerUpdate on an avatar being destroyed; the change pass
                                // below passes true to DestroyMUNAvatarObject, this one false.
                                updateList_.Remove(item);
                                item.DestroyMUNAvatarObject(false);
                            }
                            if (item.DummyAvatarActive())
                            {
                                item.SetDummyAvatarActive(false); //非表示ダミーを表示
                            }
                            if (SingletonMonoBehaviour<DistantSymbolManager>.Instance.HasSymbol(otherPlayerSync.EntityID))
                            {
                                item.DestroyDistantSymbol();
                            }

                            MainMenu mainMenu = MainMenu.Instance;
                            // MainMenu.Instance is dereferenced without a check, so a main menu
                            // instance must exist whenever a deletion is processed.
                            if (mainMenu.PileUp != null && mainMenu.SimpleOtherPlayerController != null)
                            {
                                //OtherPlayerProfileと操作中OtherPlayerプレハブが同じ場合はOtherPlayerProfileを閉じる
                                if (mainMenu.SimpleOtherPlayerController.userBaseInfoDisplayController.uuid == otherPlayerSync.CharacterID)
                                {
                                    SingletonMonoBehaviour<Delta.Ui.World.Profile.OtherUserProfile>.Instance.CloseProfile();
                                }
                            }

                            SingletonMonoBehaviour<IW_Bridge>.Instance.RemoveRequestCreateAvatar(otherPlayerSync.EntityID);
                        }
                    }
                }
                delList_.Clear();

                // 遠景に移動
                for (int i = 0; i < changeList_.Count; i++)
                {
                    var item = changeList_[i];
                    if (item != null)
                    {
                        MunObjSync otherPlayerSync = item.GetComponent<MunObjSync>();

                        if (item.IsCreatingAvatar)
                        {//アバター作成中に遠景への移動が入ったら該当の作成予約を削除リクエストにする
                            item.requestCancelCreateAvatar = true;
                        }
                        // The pending creation request is removed whether or not a creation is
                        // running.
                        SingletonMonoBehaviour<IW_Bridge>.Instance.RemoveRequestCreateAvatar(otherPlayerSync.EntityID);
                        //MUNアバターオブジェクトが作成されていたら削除する
                        if (item.munObjavatarObj != null)
                        {
                            otherPlayerSync.SetNamePlateActive(false, true);
                            otherPlayerSync.SetVoiceChatIconActive(false, true);
                            updateList_.Remove(item);
                            item.DestroyMUNAvatarObject(true);
                        }
                        //遠景シンボルがまだ作成されていなかったら上げる
                        else if (!SingletonMonoBehaviour<DistantSymbolManager>.Instance.HasSymbol(item.SyncObj.EntityID))
                        {
                            item.CreateDistantSymbol(otherPlayerSync.transform.position);
                        }
                        item.SetDummyAvatarActive(false); //非表示ダミーを表示
                    }
                }
                changeList_.Clear();

                // Hands control back to ThreadWork; this must come after all three lists are
                // cleared, because the thread starts appending as soon as it sees false.
                finishedProcessing_ = false;
            }

            // Runs every frame, but updateList_ only has entries on frames that drained a pass.
            for (int i = 0; i < updateList_.Count; i++)
            {
                var item = updateList_[i];
                if (item.isUpdate)
                {
                    item.OtherPlayerUpdate();
                }
            }
        }

        private void OnDestroy()
        {
            threadLoop = false;
            // Join blocks the main thread until ThreadWork notices threadLoop is false, which can
            // take the rest of a pass including its per-player sleeps.
            thread_?.Join();
        }

        void ThreadWork()
        {
            while (threadLoop)
            {
                // Sleeping before the handshake check makes an idle thread poll every
                // DefaultThreadSleepMS milliseconds.
                Thread.Sleep(DefaultThreadSleepMS);

                if (!finishedProcessing_)
                {
                    try
                    {
                        var avatarValidNum = ForceAvatarValidNum >= 0 ? (int)ForceAvatarValidNum : validAvatarNum;
                        int dstObjCounter = 0;
                        int staffCounter = 0;

                        List<OtherPlayer> registerdStaffList = new List<OtherPlayer>();
                        List<OtherPlayer> unregisterdStaffList = new List<OtherPlayer>();

                        KeyValuePair<string, OtherPlayer>[] avatars;
                        // Copying under the lock keeps AddLoadOtherPlayer and
                        // RemoveLoadOtherPlayer changes from altering the dictionary during the
                        // iteration below.
                        lock (sync_)
                        {
                            avatars = OtherList.UserDic.ToArray();
                        }
                        foreach (var user in avatars)
                        {
                            var otherPlayer = user.Value;
                            if (otherPlayer && otherPlayer.SyncObj)
                            {
                                //********************************************
                                // 生成/遠景入替/削除/ツール有効/ノンツール:有効リスト を作成する。
                                //********************************************
                                otherPlayer.inDisplayRange = IsUpdateCheck(tempPos, tempForward, otherPlayer.Position);

                                // Horizontal distance only: Y is zeroed, so a player 10 m directly
                                // above gets distance 0.
                                var vec3 = selfAvatarPos - otherPlayer.Position;
                                vec3.y = 0;
                                otherPlayer.distance = vec3.magnitude;

                                // Both Y values are lowered by the respective avatarHeight before
                                // GetNearcastPosition classifies the pair.
                                var selfPos = this.selfAvatarPos;
                                selfPos.y -= this.selfAvatarHeight;

                                var otherPlayerPos = otherPlayer.Position;
                                otherPlayerPos.y -= otherPlayer.SyncObj.avatarHeight;

                                otherPlayer.nearcastPosition = IWClient.GetNearcastPosition(selfPos, otherPlayerPos);

                                // roomInfoManager_ is null when no RoomInfoManager exists; then no
                                // player is treated as staff.
                                if (otherPlayer.inDisplayRange && roomInfoManager_ != null && roomInfoManager_.IsParallelStaff(otherPlayer.SyncObj.CharacterID))
                                {
                                    // In-view parallel staff always stay in registerdStaffList and
                                    // are counted in staffCounter; an outside result only clears
                                    // receivedInitData and marks the entity lost.
                                    ++staffCounter;

                                    registerdStaffList.Add(otherPlayer);

                                    // OutsideNear counts as lost only in first-person view;
                                    // OutsideFar always does.
                                    if (otherPlayer.nearcastPosition == IWClient.NearcastPosition.OutsideNear)
                                    {
                                        if (AppConfig.Instance.camViewType == (int)CameraViewType.Fps)
                                        {
                                            otherPlayer.SyncObj.receivedInitData = false;
                                            IWEntityQuery.EntityLost(otherPlayer.SyncObj.EntityID);
                                        }
                                    }
                                    else if (otherPlayer.nearcastPosition == IWClient.NearcastPosition.OutsideFar)
                                    {
                                        otherPlayer.SyncObj.receivedInitData = false;
                                        IWEntityQuery.EntityLost(otherPlayer.SyncObj.EntityID);
                                    }
                                }
                                else
                                {
                                    // Non-staff players classified outside are marked lost and go
                                    // straight to delList_, skipping the rest of this iteration
                                    // including its sleep.
                                    if (otherPlayer.nearcastPosition == IWClient.NearcastPosition.OutsideNear)
                                    {
                                        if (AppConfig.Instance.camViewType == (int)CameraViewType.Fps)
                                        {
                                            otherPlayer.SyncObj.receivedInitData = false;
                                            IWEntityQuery.EntityLost(otherPlayer.SyncObj.EntityID);
                                            delList_.Add(otherPlayer);
                                            continue;
                                        }
                                    }
                                    else if (otherPlayer.nearcastPosition == IWClient.NearcastPosition.OutsideFar)
                                    {
                                        otherPlayer.SyncObj.receivedInitData = false;
                                        IWEntityQuery.EntityLost(otherPlayer.SyncObj.EntityID);
                                        delList_.Add(otherPlayer);
                                        continue;
                                    }
                                    // 通信タイミング外れのタイミング
                                    if (!IWEntityQuery.IsEntityLost(otherPlayer.SyncObj.EntityID))
                                    {
                                        if (otherPlayer.inDisplayRange)
                                        {
                                            registerdStaffList.Add(otherPlayer);
                                        }
                                        else if (otherPlayer.munObjavatarObj != null)
                                        {

                                            unregisterdStaffList.Add(otherPlayer);
                                        }
                                    }
                                    else//エンティティロストエリアにいる人
                                    {
                                        delList_.Add(otherPlayer);
                                    }
                                    // With this sleep, a pass over n non-staff players takes at
                                    // least n·10 ms.
                                    Thread.Sleep(DefaultThreadSleepMS);
                                }
                            }
                        }

                        // Order decides who gets display slots: parallel staff first, then, when
                        // the display priority option is Staff, higher GradeId first, then nearest
                        // first; two non-staff players at 3 m and 8 m sort as 3 m then 8 m.
                        registerdStaffList.Sort((OtherPlayer a, OtherPlayer b) =>
                        {
                            bool isRegisteredA = roomInfoManager_ != null && roomInfoManager_.IsParallelStaff(a.SyncObj.CharacterID);
                            bool isRegisteredB = roomInfoManager_ != null && roomInfoManager_.IsParallelStaff(b.SyncObj.CharacterID);

                            //スタッフを優先的に描画する
                            if (isRegisteredA && !isRegisteredB) return -1;
                            if (!isRegisteredA && isRegisteredB) return 1;

                            //役職タイプを優先的に描画する
                            if (AppConfig.Instance.avatarDisplayPriority == AppConfig.AvatarDisplayPriority.Staff && roomInfoManager_ != null)
                            {
                                StaffInfo.GradeId gradeIdA = roomInfoManager_.GetStaffGradeId(a.SyncObj.CharacterID);
                                StaffInfo.GradeId gradeIdB = roomInfoManager_.GetStaffGradeId(b.SyncObj.CharacterID);
                                // Enum values compare by their underlying numbers, so the higher
                                // number is placed earlier.
                                if (gradeIdA > gradeIdB) return -1;
                                if (gradeIdA < gradeIdB) return 1;
                            }
                            if (b.distance < a.distance) return 1;
                            if (b.distance > a.distance) return -1;
                            return 0;
                        });

                        // Out-of-view players are ordered only by distance, nearest first.
                        unregisterdStaffList.Sort((OtherPlayer a, OtherPlayer b) =>
                        {
                            if (b.distance < a.distance) return 1;
                            if (b.distance > a.distance) return -1;
                            return 0;
                        });

                        //有効リスト
                        for (int i = 0; i < registerdStaffList.Count; i++)
                        {
                            var item = registerdStaffList[i];
                            if (dstObjCounter < Mathf.Max(avatarValidNum, staffCounter))
                            {//バリッドとスタッフの実質高い人数値を有効アバターとしていこう！
                                addList_.Add(item);
                            }
                            else
                            {
                                changeList_.Add(item);
                            }
                            dstObjCounter++;

                        }

                        //非有効リスト スタッフの人数が超えている場合はバリッド値の増減に巻き込んで調整していく
                        for (int i = 0; i < unregisterdStaffList.Count; i++)
                        {
                            var item = unregisterdStaffList[i];
                            if (dstObjCounter < Mathf.Max(avatarValidNum, staffCounter))
                            {//バリッドとスタッフの実質高い人数値を有効アバターとしていこう！
                                addList_.Add(item);
                            }
                            else
                            {
                                delList_.Add(item);
                            }
                            dstObjCounter++;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing pass is logged but finishedProcessing_ is still set, so Update
                        // drains whatever the lists held when the exception occurred.
                        Debug.LogException(e);
                    }

                    // Only from here on may Update read and clear the lists.
                    finishedProcessing_ = true;
                }
            }
        }

        /// <summary>アバターの表示更新　かたすみ処理</summary>
        /// <remarks> 視界判定をするかチェックする </remarks>
        /// <returns>true=>アバター表示  false=>遠景表示 </returns>
        private bool IsUpdateCheck(Vector3 cameraPos, Vector3 cameraForward, Vector3 pos)
        {
            // Works on the horizontal plane: both vectors lose Y and are normalized, so camera
            // pitch is ignored. With the default CullingAngle of 60 the cutoff is 70°: a player
            // 45° off forward gives dot ≈ 0.71 and acos 45°, so it stays visible; one at 80° does
            // not.
            Vector3 vc = new Vector3(cameraForward.x, 0.0f, cameraForward.z);
            vc.Normalize();

            Vector3 va = pos - cameraPos;
            va.y = 0;
            // When pos is directly above or below the camera, this vector normalizes to zero, the
            // dot product is 0 and acos gives 90°, which fails the default 70° cutoff.
            va.Normalize();

            float dotProduct = Vector3.Dot(vc, va);

            // The behind test only applies while CullingAngle + 10 is below 90; above that the
            // acos test alone decides, e.g. CullingAngle 100 allows up to 110°.
            if (dotProduct < 0.0f && (CullingAngle + 10) < 90) //背後判定
            {
                return false;
            }

            float angle = Mathf.Acos(dotProduct);
            //360度に対する内積のずれ
            if (Mathf.Abs(Mathf.Rad2Deg * angle) >= CullingAngle + 10)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ユーザーIDから格納されている同アバターのGameObjectを返す
        /// </summary>
        public OtherPlayer GetAvatarObject(uint appUserIntId)
        {
            // Returns null instead of throwing when OtherList is not assigned.
            if (OtherList == null) return null;
            return OtherList.GetOtherPlayerToUserId(appUserIntId);
        }
        public OtherPlayer GetAvatarObject(string userId)
        {
            if (OtherList == null) return null;
            return OtherList.GetOtherPlayerToUserId(userId);
        }
        public OtherPlayer GetAvatarObjectByEntityId(ulong entity)
        {
            if (OtherList == null) return null;
            return OtherList.GetOtherPlayerByEntidyId(entity);
        }

        /// <summary>手動生成リストに他プレイヤーを追加</summary>
        public void AddLoadOtherPlayer(string uuid, OtherPlayer other)
        {
            // Duplicate uuids are ignored, keeping the first entry and raising no notice; the
            // callback runs while sync_ is held, so ThreadWork's copy waits until it returns.
            lock (sync_)
            {
                if (!OtherList.UserDic.ContainsKey(uuid))
                {
                    OtherList.UserDic.Add(uuid, other);
                    // 生成通知
                    if (loadAvatarNotice_ != null) loadAvatarNotice_(other);
                }
            }
        }

        /// <summary>手動生成リストから他プレイヤーを削除</summary>
        public void RemoveLoadOtherPlayer(string uuid)
        {
            // A missing uuid is a no-op; a player removed after ThreadWork copied the dictionary
            // can still appear in that pass's lists.
            lock (sync_)
            {
                if (OtherList.UserDic.ContainsKey(uuid))
                {
                    OtherList.UserDic.Remove(uuid);
                }
            }
        }

        public void SetNamePlateActiveAll(bool _active)
        {
            // Null entries are skipped; with DebugOptionChange on, hiding logs each player name,
            // or the uuid of a null entry, to both Debug and ActionLogger.
            foreach (var item in OtherList.UserDic)
            {
                var other = item.Value;
                if (other != null)
                {
                    if (SingletonMonoBehaviour<OtherAvatarManager>.Instance.DebugOptionChange && _active == false)
                    {
                        Debug.Log("NamePlateToHide：Start of PlayerName：" + other.SyncObj?.CharacterName);
                        ActionLogger.MessageFormat("NamePlateToHide：Start of PlayerName：{0}", other.SyncObj?.CharacterName ?? "");
                    }
                    other.SetVoiceChatIconActive(_active);
                    other.SetNamePlateActiveAll(_active);
                }
                else
                {
                    if (SingletonMonoBehaviour<OtherAvatarManager>.Instance.DebugOptionChange && _active == false)
                    {
                        Debug.Log("NamePlateToHide_Error：OtherPlayer is null of PlayerUUID：" + item.Key);
                        ActionLogger.MessageFormat("NamePlateToHide_Error：OtherPlayer is null of PlayerUUID：{0}", item.Key);
                    }
                }
            }
        }

        public void SetChatHiddenAll()
        {
            foreach (var item in OtherList.UserDic)
            {
                var other = item.Value;
                if (other != null)
                {
                    other.SetChatHidden();
                }
            }
        }

        public MunObjSync GetAvatarObjectSeverID(ulong _id)
        {
            // Linear scan against SyncObj.UserID returning the first match or null; each entry
            // must have a non-null value and SyncObj.
            foreach (var item in OtherList.UserDic)
            {
                if (_id == item.Value.SyncObj.UserID)
                {
                    return item.Value.SyncObj;
                }
            }

            return null;
        }

        // ProfileButtonなどの表示のみの更新
        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            // A null or empty uuid refreshes every player; otherwise only the one whose
            // CharacterID matches.
            foreach (var item in OtherList.UserDic)
            {
                var param = item.Value;
                if (param != null)
                {
                    if (string.IsNullOrEmpty(uuid) ||  // 全プレイヤー 若しくは
                        (uuid == param.SyncObj.CharacterID)) // 指定したUUIDのプレイヤー
                    {
                        param.SyncObj.UpdateUserBaseInfoDisplay();
                    }
                }
            }
        }

        /// <summary>
        /// ユーザーのEntityIDからユーザーの親を変更する
        /// </summary>
        public void ParentChangeByEntityId(GameObject obj, ulong entity)
        {
            // Unknown entity ids are ignored; otherwise a new intermediate object is placed under
            // obj at zero offset and the avatar moved beneath it, so the avatar takes the scale
            // MoveManager.ScaleControll returns.
            OtherPlayer avatar = GetAvatarObjectByEntityId(entity);
            if (avatar == null)
            {
                return;
            }

            // オートフィット・ゲートの大きさを補正する親を作成(set agent scale用)
            GameObject parent = new GameObject("Normerel_ScaleAbsorber");
            parent.transform.parent = obj.transform;
            parent.transform.localPosition = Vector3.zero;
            parent.transform.localRotation = Quaternion.identity;
            parent.transform.localScale = SingletonMonoBehaviour<MoveManager>.Instance.ScaleControll(parent.transform, Vector3.one);
            avatar.gameObject.transform.parent = parent.transform;
        }

        /// <summary>
        /// ユーザーEntityIDからユーザーの親をSuperMainObジェクトに戻す
        /// </summary>
        public void RestoreByEndityId(ulong entity)
        {
            OtherPlayer avatar = GetAvatarObjectByEntityId(entity);
            if (avatar == null)
            {
                return;
            }
            // SuperMainObject
            Transform parentObj = avatar.gameObject.transform.parent;
            // Reparents to OtherList only when needed, then destroys the old parent only if its
            // name marks it as the intermediate made by ParentChangeByEntityId.
            if (parentObj != OtherList.transform)
            {
                avatar.gameObject.transform.parent = OtherList.transform;
            }
            // 補正用GameObjectの削除
            if (parentObj != null && parentObj.gameObject.name == "Normerel_ScaleAbsorber")
            {
                Destroy(parentObj.gameObject);
            }
        }

        /// <summary>
        /// OtherPlayerのアバターオブジェクトを遅延削除リストから外す
        /// </summary>
        /// <param name="otherPlayer">生成しているアバターのあるパーソンオブジェクト</param>
        public void RemoveDelayDestroyAvatar(OtherPlayer otherPlayer)
        {
            //現在不要な挙動のため処理内容を削除
        }

        /// <summary>
        /// 遅延削除リストをクリアする
        /// </summary>
        public void ClearDelayDestroyAvatar()
        {
            //現在不要な挙動のため処理内容を削除
        }
    }
}

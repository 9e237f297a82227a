using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TPSCamera = Delta.Cinemachine.TPSCamera;


namespace Delta.Device
{
    /// <summary>
    /// Avatar管理.
    /// </summary>
    public class MoveManager : Delta.Core.Utility.SingletonMonoBehaviour<MoveManager>    // 移動の管理（ネットワーク・移動の状態管理）
    {
        /// <summary>
        /// Layer name given to the avatarPos object in MoveSimulateObjInstance; that layer is then
        /// exempted from collisions with every entry of layerNameToIgnoreAvatar.
        /// </summary>
        [SerializeField]
        string avatarLayer = "UI";  // アバターレイヤー
        /// <summary>
        /// Destroys the installed local model (oldObj, also exposed as Avatar) and clears the
        /// reference; a second call does nothing because of the null check.
        /// </summary>
        public void DestroyAvatar()
        {
            if (oldObj != null)
            {
                Destroy(oldObj);
                oldObj = null;
            }
        }
        // ------ 移動ベクトル取得

        // 移動ベクトルを取得
        /// <summary>
        /// 移動ベクトルを取得
        /// </summary>
        /// <returns></returns>
        public int GetMoveDir()
        {
            // Returns the MoveDir integer currently held by the avatar's Animator, not a vector; 0
            // is returned while no avatar or Animator is available.
            int moveIntDir = 0;

            // アバターアニメーションを取得
            if (avatarAnimator == null && Avatar != null)
            {
                // The Animator is looked up once and cached, so later calls reuse the first one
                // found.
                avatarAnimator = Avatar?.GetComponent<Animator>();
            }

            // 移動ベクトルを取得
            if (avatarAnimator != null)
            {
                moveIntDir = avatarAnimator?.GetInteger("MoveDir") ?? 0;
            }
            return moveIntDir;
        }

        // 移動速度
        public static readonly float RUN_SPEED = 10.0f; // 走行速度
        public static readonly float DEFAULT_HEIGHT = 1.5f; // 標準身長
        /// <summary>
        /// Minimum move-vector length treated as real movement by IsMoving, GetMoveDir and
        /// GetMoveDirRight. It is computed once, when the type is initialized, from MOVE_SPEED at
        /// that moment: 6 * 0.1 * 0.005 = 0.003, or 0.0015 when the project is WORLD.
        /// </summary>
        public static readonly float MOVE_ANIMATION_RESTRICTION = MOVE_SPEED * 0.1f * 0.005f;   // アニメーションによる制限大きさ
        /// <summary>
        /// 移動速度
        /// </summary>
        public float mouseSpeed = 0.1f;
        /// <summary>
        /// Base walking speed, re-evaluated on every read: 6, or 3 when AppConfig reports the WORLD
        /// project. MoveSpeedRate multiplies this constant, not the current moveSpeed.
        /// </summary>
        public static float MOVE_SPEED
        {
            get
            {
                float moveSpeed = 6.0f;

                Delta.Core.Utility.AppConfig.ProjectId projectId = Delta.Core.Utility.AppConfig.projectId;

                if (projectId == Delta.Core.Utility.AppConfig.ProjectId.WORLD)
                {
                    moveSpeed = 3.0f;
                }

                return moveSpeed;
            }
        }

        /// <summary>
        /// Current walking speed used by SetMoveNavi; it starts from MOVE_SPEED when the component
        /// is created and is rewritten whenever MoveSpeedRate is set.
        /// </summary>
        public float moveSpeed_ = MOVE_SPEED;
        public float runSpeed = RUN_SPEED;

        /// <summary>
        /// Multiplier last applied through MoveSpeedRate; Update and SetLocalModel send it to
        /// NetworkPlayerManager.
        /// </summary>
        private float moveSpeedRate = 1f;
        
        // 移動速度を取得
        public float moveSpeed
        {
            get { return moveSpeed_; }
            set { moveSpeed_ = value; }
        }

        // 歩行速度レート
        public float MoveSpeedRate
        {
            get { return moveSpeedRate; }
            // Setting the rate rebuilds both speeds from the constants, e.g. rate 0.5 in the WORLD
            // project gives walk 1.5 and run 5, overwriting any value written directly to
            // moveSpeed or runSpeed. The change is only flagged here; Update forwards it to the
            // network on its next frame.
            set
            {
                moveSpeedRate = value;
                moveSpeed = MOVE_SPEED * moveSpeedRate;
                runSpeed = RUN_SPEED * moveSpeedRate;
                onChangeMoveSpeed = true;
            }
        }



        // ジャンプ中か
        public bool IsJumping
        {
            // Reports the jump state held by avatarJumpProcess; Jump starts it and JumpUpdate
            // advances it.
            get
            {
                return avatarJumpProcess.IsJumping;
            }
        }

        // 走っているか
        private bool isRun_ = false;
        /// <summary>
        /// Selects runSpeed in SetMoveNavi and the Run move type sent to the network, and
        /// suppresses voice emotes in VoiceUpdate.
        /// </summary>
        public bool IsRun
        {
            get { return isRun_; }
            set { isRun_ = value; }
        }

        /// <summary>
        /// Driven by VoiceUpdate while speech plays a voice emote; ResetAnimation clears it.
        /// </summary>
        public bool IsSpeak { set; get; }
        public bool IsEmote { set; get; }
        /// <summary>
        /// Remembers that the avatar was emoting or had an open microphone while seated, so
        /// EmoteUpdate can fire the StandChair trigger once the seat is left.
        /// </summary>
        private bool IsChairEmote { set; get; }

        public bool IsPose { set; get; }


        /// <summary>
        /// Turns off IK sync in Update on devices ordered below PRI_HTC (or with ui3D), and in
        /// SetMoveNavi keeps the speed-based step instead of covering the full remaining distance.
        /// </summary>
        public bool IsTeleport { set; get; }
        /// <summary>
        /// True while SetParentObject has avatarPos attached to a moving object;
        /// SetParentObjectVRMoveController reads it to choose between attaching and detaching the
        /// camera rig.
        /// </summary>
        public bool IsSetParent { set; get; }
        public bool IsJumpable { set; get; } = true;

        // 立っているか
        private bool isStanding = true;
        /// <summary>
        /// False from the moment the avatar sits until LateUpdate sees the idle-breath animation
        /// state off the seat; while false, Update skips the forward/back direction test and Jump
        /// is refused.
        /// </summary>
        public bool IsStanding
        {
            get { return isStanding; }
        }

        
        public bool OnChair
        {
            get
            {
                return onChair;
            }
            // NetworkPlayerManager is told only when the value actually changes; sitting clears
            // isStanding, while standing up leaves LateUpdate to restore it.
            set
            {
                if(this.onChair != value)
                {
                    Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetOnChairFlag(value);
                }
                this.onChair = value;
                if (onChair)
                {
                    isStanding = false;
                }
            }
        }

        /// <summary>
        /// True whenever the controller is not grounded and no jump is in progress, which includes
        /// the case where no CharacterController exists yet.
        /// </summary>
        public bool IsFalling
        {
            get
            {
                return !GetAvatarIsGround() && !IsJumping;
            }
        }

        /// <summary>
        /// False when avatarControl is missing, so callers treat a missing controller as airborne.
        /// </summary>
        public bool GetAvatarIsGround()
        {
            return avatarControl && avatarControl.isGrounded;
        }

        public float GetAvatarStepOffset()
        {
            if (avatarControl)
            {
                return avatarControl.stepOffset;
            }
            return 0;
        }

        public float GetAvatarRad()
        {
            if (avatarControl)
            {
                return avatarControl.radius;
            }
            return 0;
        }

        /// <summary>
        /// Without a controller the slope limit falls back to 45 degrees; the skin width below
        /// falls back to 0.01.
        /// </summary>
        public float GetAvatarSlopLimit()
        {
            if (avatarControl)
            {
                return avatarControl.slopeLimit;
            }
            return 45f;
        }

        public float GetAvatarSkinWidth()
        {
            if (avatarControl)
            {
                return avatarControl.skinWidth;
            }
            return 0.01f;
        }

        /// <summary>
        /// Falls back to world forward when no controller exists.
        /// </summary>
        public Vector3 GetAvatarForward()
        {
            if (avatarControl)
            {
                return avatarControl.transform.forward;
            }
            return Vector3.forward;
        }

        /// <summary>
        /// Runs once per frame. The order below matters: speed sync, then navigation or gravity,
        /// respawn check, jump, emote and voice handling, network sends, move-direction calculation
        /// and finally the animator parameters, so each later stage sees the state produced by the
        /// earlier ones in the same frame.
        /// </summary>
        private void Update()
        {
            // The readiness checks below are skipped entirely in the world-check scene; elsewhere
            // nothing moves until fade-in and world-scene initialization are finished, no join
            // request is pending, the room is entered and an avatar object exists.
            if (!Core.Utility.SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.IsWorldCheckScene())
            {
                if (!Core.Utility.SingletonMonoBehaviour<VtClient.IW_Bridge>.Instance.isFadeinFinishedEvent)
                {
                    return;
                }
                if (!Core.Utility.SingletonMonoBehaviour<VtClient.IW_Bridge>.Instance.isEndFinishInitializeWorldScene)
                {
                    return;
                }

                if (Ui.World.RoomManager.NowRequestJoin())
                {
                    return;
                }

                if (!RoomInfoManager.Instance.IsEnteredRoom)
                {
                    return;
                }

                // アバター情報が、存在していなければ処理しない
                if (Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo == null)
                {
                    return;
                }

                // アバターオブジェクトが、無い場合は、処理しない
                if (null == Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.Avatar)
                {
                    return;
                }

                // The refresh runs every frame, but only when an avatar parameter is present and
                // VRMSync is off.
                if (Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.IsAvatarParam())
                {
                    if (!VRMSync)
                    {
                        // VR モーションのオーバーライド設定の更新
                        Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.SetIKParam();
                    }
                }
            }


            // A MoveSpeedRate change is forwarded to the network once; clearing the flag keeps
            // later frames from resending it.
            if (onChangeMoveSpeed)
            {
                Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetMoveSpeedRate(moveSpeedRate);
                onChangeMoveSpeed = false;
            }

            // moveVetor is cleared at the start of each frame and only SetMoveNavi refills it, so
            // the direction computed further down reflects this frame's navigation step alone.
            moveVetor = Vector3.zero;
            // With a pending target, SetMoveNavi moves the controller and deals with gravity
            // itself. Otherwise only gravity is applied, and a seated or not-yet-standing avatar
            // first has its IK parameters cleared.
            if (move)
            {
                SetMoveNavi();
            }
            else
            {
                if (!isStanding)
                {
                    Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.IKParamNull();
                }
                UpdateGravity();
            }

            // Runs after this frame's move, so its grounded test sees the controller state after
            // movement.
            UpdateResSpwan();

            if ((int)DeviceTypeManager.Instance.device < (int)DeviceTypeManager.Device.PRI_HTC || DeviceTypeManager.Instance.ui3D)
            {
                if (this.IsTeleport || this.IsEmote)
                {
                    Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.IKSync = false;
                }
            }

            // 見積し用に、情報を保存しておく.
            if (Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.IsAvatarParam())
            {
                this.IKSync = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.IKSync;
            }

            // Runs before emote and voice handling so both read the IsJumping value produced in
            // this frame.
            JumpUpdate();

            EmoteUpdate();
            VoiceUpdate();

            // Network sending needs both the avatar body and a NetworkPlayerManager, and position
            // and IK go out only while HeadObj is assigned.
            if (avatarPos && Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance != null)
            {
                // Position updates are broadcast while the avatar rides an attached object
                // (non-zero attach id); isNextBroadcast adds a one-shot broadcast after a warp.
                bool isBroadcast = parentAttachId_ != 0;

                if (HeadObj != null)
                {
                    // Teleport takes precedence over Run, and Run over Walk; the teleport type and
                    // the forced broadcast are consumed by this single send.
                    var moveType = Network.RealTime.MunObjSync.MoveType.Walk;
                    if (isNextMoveTypeTeleport == true)
                    {
                        moveType = Network.RealTime.MunObjSync.MoveType.Teleport;
                    }
                    else if (IsRun)
                    {
                        moveType = Network.RealTime.MunObjSync.MoveType.Run;
                    }
                    Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetStandardPos(avatarPos.transform, NetworkHeight, moveType, isBroadcast, isNextBroadcast);
                    isNextBroadcast = false;
                    isNextMoveTypeTeleport = false;


                    var cameraTrans = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.CameraTransform;

                    // セルフィーのときは、自撮り
                    if (cameraTrans && CameraModeManager.CurrentCameraMode == CameraMode.Photo)
                    {
                        CameraModeBase nowCameraMode = CameraModeManager.GetCurrentCameraModeInstance();
                        if (nowCameraMode != null)
                        {
                            if (nowCameraMode.isSelfieCam)
                            {
                                // Negating the x and z quaternion parts keeps the rotation angle
                                // but turns its axis 180 degrees about the y axis. The mirrored
                                // value is written to the camera transform itself.
                                cameraTrans.rotation = new Quaternion(-cameraTrans.rotation.x, cameraTrans.rotation.y, -cameraTrans.rotation.z, cameraTrans.rotation.w);
                            }
                        }
                    }

                    // アバターパラメータが、有効な場合は、IKも送信
                    if (Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.IsAvatarParam() && !VRMSync)
                    {
                        // ここで IK を回転
                        var quaternion = cameraTrans.rotation;
                        // The camera rotation is temporarily replaced, either by the AR camera's
                        // rotation when the real-camera AR mode has an initialized marker or by a
                        // look rotation along the current camera mode's forward. It is sent with
                        // the hand and foot transforms and then restored from the saved copy, so
                        // only the network sees the replacement.
                        var ar = ARServiceManager.Instance;
                        // AR対応
                        if (ar.cameraMode == ARServiceManager.CameraMode.Real && ar.arMarkerInfo.initialized)
                        {
                            cameraTrans.rotation = ar.serialize.arSessionOrigin.camera.gameObject.transform.rotation;
                        }
                        else
                        {
                            var cameraMode = CameraModeManager.GetCurrentCameraModeInstance();
                            if (cameraMode != null)
                            {
                                var lookForward = cameraMode.GetCameraForward();
                                cameraTrans.rotation = Quaternion.LookRotation(lookForward);
                            }
                        }

                        Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetStandardIK(cameraTrans, LHandObj, RHandObj, Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.IKSync, forceSendCamera_, LFootObj, RFootObj);
                        // forceSendCamera_ is a one-shot request set when movement stops; it is
                        // cleared after this send.
                        forceSendCamera_ = false;
                        cameraTrans.rotation = quaternion;
                    }
                }

                // While attached, the position is also sent in local mode together with the attach
                // id.
                if (parentAttachId_ != 0)
                {
                    Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SendLocalMode(Core.Utility.SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform, IsRun, true, parentAttachId_);
                }
            }

            // avatarControl sits on avatarPos, so this is the body transform; it is used without a
            // null check, so MoveSimulateObjInstance must already have run.
            var moveTrans = avatarControl.transform;
            // The forward/back test needs a standing avatar; with the TYPE_B left-right input
            // setting, a sideways move can still yield 1 when this test gives 0, even while not
            // standing.
            int moveDir = isStanding ? GetMoveDir(ref moveVetor, moveTrans) : 0;
            if (moveDir == 0 && Core.Utility.AppConfig.Instance.lrInputOperation == Core.Utility.AppConfig.LRInputOperation.TYPE_B)
            {
                moveDir = GetMoveDirRight(ref moveVetor, moveTrans);
            }

            // Forced motion always plays as forward movement.
            if (moveAnimForced)
            {
                moveDir = 1;
            }

            // 機能に迷子目印表示機能が含まれている場合に、回転を禁止します。
            this.enabledRote = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanRotate ?? true;

            // 常に移動状態
            if (MoveController.Instance.TypeBCameraRoll)
            {
                moveDir = 1;
            }
            // The camera-roll request is consumed here, so it holds the direction at 1 for only
            // one frame per request.
            MoveController.Instance.TypeBCameraRoll = false;

            // lastMoveDir holds the previous frame's direction; a change to 0 (the avatar just
            // stopped) requests a forced camera and IK send on the next network update.
            if (lastMoveDir != moveDir)
            {
                lastMoveDir = moveDir;
                if (lastMoveDir == 0)
                {
                    forceSendCamera_ = true;
                }
            }

            // The flag is raised again on every frame that is falling or has a non-zero direction.
            if (IsFalling || moveDir != 0)
            {
                var avter = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.IKController;
                if (avter != null)
                {
                    avter.onceDisableFootIK = true;
                }
            }


            // アニメーション
            var userInfoManager = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance;
            // Written last, after jump, fall, direction and run state are final for this frame.
            userInfoManager.SetAnimationParameter(jumpParam, IsJumping);
            userInfoManager.SetAnimationParameter(fallParam, IsFalling);
            userInfoManager.SetAnimationParameter(moveDirParam, moveDir);
            userInfoManager.SetAnimationParameter(runParam, IsRun);
            userInfoManager.SetAnimationParameter(isOnChairParam, onChair);
        }

        /// <summary>
        /// Does nothing until the room is entered. It then tracks the moving parent's horizontal
        /// displacement, keeps the camera-rig holder on the parent, reports the position to the
        /// move callback, counts down warp frames, places a seated avatar and re-evaluates
        /// standing.
        /// </summary>
        private void LateUpdate()
        {
            if (!RoomInfoManager.Instance.IsEnteredRoom)
            {
                return;
            }

            if (avatarPosParentObj_ != null)
            {
                // The parent's displacement over the last frame with the vertical part dropped;
                // the next SetMoveNavi adds it, scaled by deltaTime, to its step.
                avatarPosParentOffset_ = avatarPosParentObj_.transform.position - prevAvatarPosParentPos_;
                avatarPosParentOffset_.y = 0;
                prevAvatarPosParentPos_ = avatarPosParentObj_.transform.position;
            }
            // Camera-rig parenting is handled only for devices ordered below PRI_HTC or with ui3D,
            // the same condition under which SetParentObjectVRMoveController proceeds.
            if ((int)DeviceTypeManager.Instance.device < (int)DeviceTypeManager.Device.PRI_HTC || DeviceTypeManager.Instance.ui3D)
            {
                ParentObjectUpdate();
            }

            // The move callback receives the final position every frame, not only when navigation
            // finishes.
            if (moveComplete != null && avatarPos)
            {
                moveComplete(avatarPos.transform.position);
            }

            // Counts the five frames set by SetWarpMove down to zero, one per LateUpdate.
            if (nowWarping > 0)
            {
                nowWarping--;
            }
            // A seated avatar is repositioned every frame relative to the last warp pose.
            if (onChair)
            {
                OnChairUpdate();
            }
            // Only a non-standing avatar continues: it becomes standing once the animator is in
            // the idle-breath state and the avatar is not seated.
            if (isStanding)
            {
                return;
            }

            // シングルトンの破壊時呼び出されたとき用に
            if (!Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.HasInstance)
            {
                return;
            }
            var manager = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.AnimationManager;
            if (manager == null)
            {
                return;
            }
            isStanding = manager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType._idle_breath) && !onChair;
        }


        /// <summary>
        /// Starts navigation toward pos on the ground plane. The height is dropped because
        /// SetMoveNavi ignores vertical distance anyway. The callback replaces any earlier one,
        /// even when null; when non-null, SetMoveNavi calls it after the first step and clears
        /// move, so a target given with a callback is approached for a single step.
        /// </summary>
        public void SetTarget(Vector3 pos, Quaternion rot, moveUpdateCallBack callBack = null)
        {
            // 機能に迷子目印表示機能が含まれている場合に、移動を禁止します。.
            if (!(Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanMove ?? true))
            {
                return;
            }
            move = true;
            pos.y = 0;
            movePos.transform.position = pos;

            moveComplete = callBack;
        }

        // ------ 直接移動
        /// <summary>
        /// ターゲットへ
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        public void SetTargetAndMove(Vector3 pos, Quaternion rot, bool vrMoveCheck = true)
        {
            // Moves immediately instead of waiting for Update: it sets the target pose, takes one
            // navigation step and applies gravity. move is not set, so later frames do not keep
            // approaching the target. Passing vrMoveCheck false keeps the speed-based step on
            // every device.
            movePos.transform.position = pos;
            movePos.transform.localRotation = rot;

            SetMoveNavi(vrMoveCheck);

            UpdateGravity();
        }

        /// <summary>
        /// 移動を止めてアバター座標を返す
        /// </summary>
        /// <returns>アバター座標.</returns>
        public Transform JumpAvter()
        {
            // Clears move so Update stops navigating; returns null when no body exists.
            move = false;
            if (!avatarPos) return null;

            return avatarPos.transform;
        }

        /// <summary>
        /// 移動のナビゲーション.
        /// </summary>
        /// <param name="vrMoveCheck">VRなのかのフラグ.</param>
        private void SetMoveNavi(bool vrMoveCheck = true)
        {
            // Takes one navigation step toward movePos on the horizontal plane. Walking covers a
            // share of the remaining distance each frame, while running moves at a fixed speed.
            // The step then passes through the gravity process (or UpdateGravity under forced
            // motion), gains the moving-parent offset and goes to CharacterController.Move.
            Vector3 sp;

            Vector3 add = movePos.transform.position - avatarPos.transform.position;
            add.y = 0;

            // sec is the time walking would need at moveSpeed. Multiplying the unit direction by
            // sec and then by moveSpeed restores the distance, so a walking step equals remaining
            // distance × deltaTime. Example: 4 m left, moveSpeed 6, deltaTime 0.02 gives sec 0.667
            // and a 0.08 m step.
            float sec = add.magnitude / moveSpeed;
            add.Normalize();

            float speed_ = moveSpeed;

            // Running ignores the distance: runSpeed 10 at deltaTime 0.02 gives a 0.2 m step
            // wherever the target is.
            if (IsRun)
            {
                speed_ = runSpeed;
            }
            else
            {
                add *= sec;
            }
            sp = add * speed_ * Time.deltaTime;

            // On devices ordered below PRI_HTC, the whole remaining horizontal distance is covered
            // in one step unless the caller passes vrMoveCheck false or a teleport is active.
            if ((int)DeviceTypeManager.Instance.device < (int)DeviceTypeManager.Device.PRI_HTC && vrMoveCheck)
            {
                if (!this.IsTeleport)
                {
                    // 目的地までの差分をそのまま移動量にする
                    sp = movePos.transform.position - avatarPos.transform.position;
                    sp.y = 0;
                }
            }

            // moveVetor keeps the step before gravity and the parent offset are added, so the
            // animation direction reflects the intended motion only.
            moveVetor = sp;

            // Under forced motion the body is not walked; only gravity is applied.
            if (moveAnimForced)
            {
                UpdateGravity();
            }
            else
            {
                avatarGravityProcess.Processing(ref sp, IsFalling);


                if (avatarControl)
                {
                    // 親子付けの移動分を加算する.
                    if (avatarPosParentObj_ != null)
                    {
                        // The moving parent's last displacement from LateUpdate is added, scaled
                        // by deltaTime.
                        sp += avatarPosParentOffset_ * Time.deltaTime;
                    }
                    avatarControl.Move(sp);
                }
            }

            // Any registered move callback receives the position after this step and ends
            // navigation.
            if (moveComplete != null)
            {
                moveComplete(avatarPos.transform.position);
                move = false;
            }
        }





        /// <summary>
        /// Records whether the last jump move collided only on its sides (exactly
        /// CollisionFlags.Sides); JumpUpdate passes it back into the jump process and clears it
        /// when no jump is running.
        /// </summary>
        private bool IsControllerHit { set; get; }



        /// <summary>
        /// Distance from the avatar root to its camera node as measured in SetLocalModel, or
        /// DEFAULT_HEIGHT 1.5 when no camera node is found.
        /// </summary>
        public float Height
        {
            get { return height_; }
        }

        /// <summary>
        /// Height reported in network position updates; it starts equal to Height and callers may
        /// overwrite it.
        /// </summary>
        public float NetworkHeight
        {
            get { return networkHeight_; }
            set { networkHeight_ = value; }
        }

        /// <summary>
        /// Sets the local and network heights together, so a later SetLocalModel discards any
        /// NetworkHeight set earlier.
        /// </summary>
        private void SetHeight(float height)
        {
            height_ = networkHeight_ = height;
        }


        /// <summary>
        /// Local scale of the AvatarPos prefab instance when it was created; it is restored when
        /// the avatar leaves a moving parent.
        /// </summary>
        private Vector3 avatarDefaultScale_ = Vector3.zero;

        /// <summary>
        /// Local scale of this component's own object, captured in Initialize; SetParentObject
        /// applies it to MoveController on detach.
        /// </summary>
        private Vector3 mainPcDefaultScale_ = Vector3.zero;
        /// <summary>
        /// Local scale of the network self avatar before it was moved under avatarPos; it is
        /// restored on detach.
        /// </summary>
        private Vector3 munObjDefaultScale_ = Vector3.zero;

        /// <summary>
        /// Installs obj as the local avatar model under avatarPos and derives everything that
        /// depends on its size: height from the camera node, jump height, network speed rate and
        /// the bounds used while jumping. obj must not be null, because it is reparented without a
        /// check. The previously installed model is destroyed first.
        /// </summary>
        public void SetLocalModel(GameObject obj)
        {
            Core.Utility.ActionLogger.Message("MoveManager:SetLocalModel() : Start");
            // 初期化
            SetHeight(DEFAULT_HEIGHT);

            // CustomComponentがあればそれを使ってカメラ位置決め.
            if (obj && obj.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom>())
            {
                var customComponent = obj.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom>();
                if (customComponent)
                {
                    var camNode = customComponent.CameraTransform;
                    if (camNode)
                    {
                        var worldCampos = camNode.parent.TransformPoint(camNode.position);
                        customComponent.CameraTransform.position = new Vector3(0, customComponent.CameraTransform.position.y, 0); // ワールド上で必ずユーザの頭上にしか描画しないためX,Zをキャンセル

                        // Height is the straight-line distance from the camera node's resulting
                        // position to the component's own position.
                        SetHeight(Vector3.Distance(customComponent.CameraTransform.position, customComponent.transform.position));
                    }

                }
            }
            Core.Utility.ActionLogger.Message("MoveManager:SetLocalModel() : 1");
            // 新規を参照に追加
            if (oldObj)
            {
                // The previous model is destroyed before the new one takes its place, so this
                // method keeps a single installed model.
                GameObject.Destroy(oldObj);
            }
            oldObj = obj;
            // The model is parented without keeping its world pose and reset to identity, so it
            // sits exactly at avatarPos with unit local scale.
            oldObj.transform.SetParent(avatarPos.transform, false);
            oldObj.transform.localPosition = Vector3.zero;
            oldObj.transform.localScale = Vector3.one;
            oldObj.transform.localRotation = Quaternion.identity;

            if (Core.Utility.SingletonMonoBehaviour<Avatar.AvatarDisplayLimit>.Instance)
            {
                // Display limiting starts only when an AvatarDisplayLimit instance exists.
                Core.Utility.SingletonMonoBehaviour<Avatar.AvatarDisplayLimit>.Instance.BeginDisplayLimit(oldObj);
            }


            // アバターカスタムの参照
            var customAvatar = oldObj.GetComponentInChildren<IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom>();
            // An IW_AvatarCustom is added when none exists anywhere under the model, so the setup
            // below has a component to work on.
            if (customAvatar == null)
            {
                customAvatar = oldObj.gameObject.AddComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom>();
            }
            if (customAvatar != null)
            {
                customAvatar.ComponentCustomDataSet();
                var camNode = customAvatar.CameraTransform;
                if (camNode)
                {
                    var worldCampos = camNode.parent.TransformPoint(camNode.position);
                    // When a camera node exists, height is measured again after
                    // ComponentCustomDataSet and replaces the earlier value.
                    SetHeight(Vector3.Distance(customAvatar.CameraTransform.position, customAvatar.transform.position));
                }
            }


            Core.Utility.ActionLogger.Message("MoveManager:SetLocalModel() : 2");
            // アバターパラメータの参照
            var parameter = oldObj.GetComponentInChildren<IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter>();
            // An IW_AvatarParameter is added in the same way when missing.
            if (parameter == null)
            {
                parameter = oldObj.AddComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter>();
            }

            // Jump height is adapted to the measured height relative to the 1.5 default.
            avatarJumpProcess.OptimizeJumpHeight(DEFAULT_HEIGHT, Height);  //ジャンプ高さの最適化

            // The current speed rate is sent again so the network state matches it for the new
            // model.
            Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetMoveSpeedRate(moveSpeedRate);

            // 高さ系調整
            if (onUpdateAvatarHeight != null)
            {
                // The listener registered through SetOnUpdateAvatarHeight runs after Height is
                // final.
                onUpdateAvatarHeight();
            }

            // アバターの大きさを見積り
            Bound = LocalObjBounds(Avatar);
            // boundSize is the largest side of the model's bounds, e.g. a size of (0.5, 1.7, 0.3)
            // gives 1.7; AvatarControlSet uses it as the controller height during jumps.
            boundSize = Bound.size.y;
            if (boundSize < Bound.size.x)
            {
                boundSize = Bound.size.x;
            }
            if (boundSize < Bound.size.z)
            {
                boundSize = Bound.size.z;
            }
            Core.Utility.ActionLogger.Message("MoveManager:SetLocalModel() : End");
        }

        /// <summary>
        /// アバターの回転を設定する
        /// </summary>
        /// <param name="rot">Vector3</param>
        /// <param name="movoPosUpdate">MovePos回転も更新するか</param>
        public void SetAvatarRotation(Quaternion rot, bool movoPosUpdate = false)
        {
            // Sets avatarPos's world rotation when a body exists; the rotate restriction checked
            // by the Euler variant is not consulted here.
            if (!avatarPos)
                return;

            avatarPos.transform.rotation = rot;
        }

        /// <summary>
        /// アバターの回転を設定する
        /// </summary>
        /// <param name="rot">Vector3</param>
        /// <param name="movoPosUpdate">MovePos回転も更新するか</param>
        public void SetAvatarRotationToLocalEulerAngles(Vector3 rot, bool movoPosUpdate = false)
        {
            // Sets local Euler angles on avatarPos and, when requested and available, on movePos
            // too.
            if (!avatarPos)
                return;

            // The rotate restriction is consulted only when UserInfoManager exists; without it, or
            // without area info, rotation is allowed.
            if (Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.HasInstance)
            {
                // 機能に迷子目印表示機能が含まれている場合に、回転を禁止します。
                var enable = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo?.AreaAvatarInfo?.isCanRotate;
                if (!(enable ?? true))
                {
                    return;
                }
            }

            avatarPos.transform.localEulerAngles = rot;

            if (movoPosUpdate && movePos)
            {
                movePos.transform.localEulerAngles = rot;
            }
        }

        /// <summary>
        /// アバターの回転を取得する
        /// </summary>
        /// <returns>アバターの回転</returns>
        public Quaternion GetAvatarQuaernion()
        {
            // Identity when no body exists.
            if (avatarPos)
            {
                return avatarPos.transform.rotation;
            }
            else
            {
                return Quaternion.identity;
            }
        }

        /// <summary>
        /// ワープ移動
        /// </summary>
        public void SetWarpMove(Transform trans)
        {
            // Warps to a transform using only its yaw, so the pitch and roll of the spawn point
            // are ignored; the move callback fires.
            SetWarpMove(trans.position, new Vector3(0, trans.rotation.eulerAngles.y, 0), true);
        }

        /// <summary>
        /// ワープ移動
        /// </summary>
        /// <param name="pos">移動処理時の位置</param>
        public void SetWarpMove(Vector3 pos)
        {
            // Warps while keeping the current rotation, without calling the move callback.
            SetWarpMove(pos, avatarPos.transform.rotation.eulerAngles, false);
        }

        /// <summary>
        /// ワープ移動
        /// </summary>
        /// <param name="pos">移動処理時の位置</param>
        /// <param name="rot">移動処理時の回転</param>
        public void SetWarpMove(Vector3 pos, Vector3 rot, bool moveCompleteEnabled = true)
        {
            // Target and body get the same pose, so navigation has no distance left after the
            // warp.
            movePos.transform.position = pos;
            movePos.transform.rotation = Quaternion.Euler(rot);

            avatarPos.transform.position = pos;
            avatarPos.transform.rotation = Quaternion.Euler(rot);

            // The warp pose is remembered for OnChairUpdate, which places a seated avatar relative
            // to it.
            lastWarpPos = pos;
            lastWarpRot = Quaternion.Euler(rot);

            // Unlike the per-frame position reports, this callback also receives the rotation.
            if (moveCompleteEnabled)
            {
                if (moveComplete != null)
                {
                    moveComplete(avatarPos.transform.position, avatarPos.transform.rotation);
                }
            }

            // カメラを回転
            WarpCameraSetting();

            // NowWarping stays non-zero for the next five LateUpdate frames.
            nowWarping = 5;

            // Clears the input axes so held movement input does not carry over past the warp.
            Input.ResetInputAxes();

            // The next network send is forced out as a broadcast with the Teleport move type.
            isNextBroadcast = true;
            isNextMoveTypeTeleport = true;
        }

        /// <summary>
        /// 現在のアバターの中心位置から下に向かってRayを飛ばし、物体に接触した場合はその地点にプレイヤーを着地させる
        /// </summary>
        /// <param name="height">現在のアバターの上どこからRayを飛ばすか(要デフォルト値0.3f)</param>
        /// <param name="setWarpMoveEnabled">SetWarpMoveを実行するか</param>
        public void GroundAvatar(float height = 0.3f, bool setWarpMoveEnabled = true)
        {
            // Casts straight down from height above the body, ignoring colliders on the
            // Delta_Player layer and triggers, and puts the avatar on the first hit. With no body
            // or no hit, nothing changes.
            if (AvatarPosTransform != null)
            {
                var lookPos = AvatarPosTransform.position;
                int layerMask = ~(1 << LayerMask.NameToLayer("Delta_Player"));

                RaycastHit hit;
                if (Physics.Raycast(lookPos + Vector3.up * height, Vector3.down, out hit, float.MaxValue, layerMask, QueryTriggerInteraction.Ignore))
                {
                    // Only the height changes; x and z stay where the avatar is.
                    lookPos.y = hit.point.y;
                    if (setWarpMoveEnabled)
                    {
                        SetWarpMove(lookPos);
                    }
                    else
                    {
                        // This path moves the target and body and records the warp pose, but it
                        // skips the camera reset, input reset, callback and network flags that
                        // SetWarpMove performs.
                        movePos.transform.position = lookPos;

                        avatarPos.transform.position = lookPos;

                        lastWarpPos = lookPos;
                        lastWarpRot = avatarPos.transform.rotation;
                        // カメラ回転は更新しない
                    }
                }
            }
        }

        /// <summary>
        /// Turns gravity updates on or off; GetWorldSpawnPoint turns them back on after choosing a
        /// point.
        /// </summary>
        public void SetGravityUpdate(bool flag)
        {
            isGravityEnable = flag;
        }

        /// <summary>
        /// Applies one frame of gravity when enabled. PSVR and PRI_HTC move the controller every
        /// frame. Other devices move it only while navigating or airborne, and otherwise return
        /// without the height snap or the callback.
        /// </summary>
        public void UpdateGravity()
        {
            if (!isGravityEnable)
            {
                return;
            }

            var gravity = Vector3.zero;
            avatarGravityProcess.Processing(ref gravity, IsFalling);

            switch (DeviceTypeManager.Instance.device)
            {
                case DeviceTypeManager.Device.PSVR:
                case DeviceTypeManager.Device.PRI_HTC:
                    // アバターが空中にいるかどうかの判定を回避するために毎フレームMoveを実行する.
                    if (avatarControl)
                    {
                        avatarControl.Move(gravity);
                    }
                    break;
                default:
                    if (avatarControl)
                    {
                        if (move || !avatarControl.isGrounded)
                        {
                            avatarControl.Move(gravity);
                            break;
                        }
                    }
                    return;
            }

            if (avatarControl.isGrounded)
            {
                // CharacterControllerコンポーネント使用での接地判定がブレていたため、avatarPosのY座標を0.000001の位で切り捨てる。
                // 動いてもほぼわからない程度の補正となります。
                var y = System.Math.Floor(avatarPos.transform.position.y * 1000000) / 1000000;
                // Example: a y of 1.23456789 becomes 1.234567; flooring moves negative values
                // down, so -0.0000005 becomes -0.000001.
                avatarPos.transform.position = new Vector3(avatarPos.transform.position.x, (float)y, avatarPos.transform.position.z);
            }

            // The move callback receives the position after gravity has been applied.
            if (moveComplete != null && avatarPos)
            {
                moveComplete(avatarPos.transform.position);
            }
        }

        /// <summary>
        /// Creates the objects that movement depends on, reusing any that already exist: an empty
        /// MovePos target, the AvatarPos prefab loaded from Resources, its CharacterController and
        /// a kinematic Rigidbody. MoveController then creates its own objects.
        /// </summary>
        public void MoveSimulateObjInstance()
        {
            if (!movePos)
            {
                movePos = new GameObject();
                movePos.name = "MovePos";
            }

            if (!avatarPos)
            {
                // The prefab's scale at creation is kept so that detaching from a moving parent
                // can restore it.
                avatarPos = Instantiate(Resources.Load("Prefab/Device/Avatar/AvatarPos")) as GameObject;
                avatarDefaultScale_ = AvatarPosObject.transform.localScale;
            }

            if (!avatarPos)
            {
                Debug.LogError("移動のオブジェクト生成に失敗しています");
                return;
            }

            // CharacterController. 子オブジェクトのAvatarに付けた事で、リモートからは、上にいくのをやめた
            avatarControl = avatarPos.GetComponent<CharacterController>();
            if (avatarControl == null)
            {
                avatarControl = avatarPos.AddComponent<CharacterController>();
                avatarControl.height = 1f;
                // A controller added here is 1 tall with radius 0.1; a center of 0.5 minus
                // skinWidth puts the capsule bottom one skin width below the object's pivot.
                avatarControl.center = new Vector3(0, avatarControl.height / 2 - avatarControl.skinWidth, 0);
                avatarControl.radius = 0.1f;
            }
            avatarPos.gameObject.layer = LayerMask.NameToLayer(avatarLayer);

            // Each named layer stops colliding with the avatar's layer globally, through
            // Physics.IgnoreLayerCollision.
            if (layerNameToIgnoreAvatar!= null)
            {
                for (int i = 0; i < layerNameToIgnoreAvatar.Length; i++)
                {
                    Physics.IgnoreLayerCollision(avatarPos.layer, LayerMask.NameToLayer(layerNameToIgnoreAvatar[i]));
                }
            }

            // Rigidbody. IK操作中におきるRigidbodyのバグを回避するためにKinematicで使用.
            var rigidbody = avatarPos.GetComponent<Rigidbody>();
            if (!rigidbody)
            {
                rigidbody = avatarPos.AddComponent<Rigidbody>();
            }
            rigidbody.isKinematic = true;
            // Rigidbody gravity stays off because falling is produced through
            // CharacterController.Move in the gravity and jump code.
            rigidbody.useGravity = false;

            Core.Utility.SingletonMonoBehaviour<MoveController>.Instance.MoveSimulateObjInstance();
        }


        /// <summary>
        /// Compares the most recent navigation step, kept since Update last cleared moveVetor,
        /// against MOVE_ANIMATION_RESTRICTION; it is false on frames without navigation.
        /// </summary>
        public bool IsMoving()
        {
            if (moveVetor.magnitude < MOVE_ANIMATION_RESTRICTION)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Classifies a move vector against the body's forward: a dot product above 0.2 returns 1,
        /// below -0.8 returns -1, otherwise 0. Example: 45° off forward (dot 0.71) gives 1,
        /// sideways (dot 0) gives 0, 150° off (dot -0.87) gives -1. A null transform or a vector
        /// shorter than MOVE_ANIMATION_RESTRICTION returns 0; the ref vector is only read.
        /// </summary>
        public static int GetMoveDir(ref Vector3 moveVec, Transform avatarTrans)
        {
            if (avatarTrans == null)
            {
                return 0;
            }

            if (moveVec.magnitude < MOVE_ANIMATION_RESTRICTION)
            {
                return 0;
            }

            float dot = Vector3.Dot(avatarTrans.forward, moveVec.normalized);
            if (dot > 0.20f)
            {
                return 0x01;
            }
            else if (dot < -0.8f)
            {
                return -1;
            }
            return 0;
        }


        /// <summary>
        /// Same test against the body's right axis, but both a rightward move (dot above 0.2) and a
        /// strongly leftward one (dot below -0.8) return 1; anything in between, such as a mostly
        /// forward move, returns 0.
        /// </summary>
        public static int GetMoveDirRight(ref Vector3 moveVec, Transform avatarTrans)
        {
            if (avatarTrans == null)
            {
                return 0;
            }

            if (moveVec.magnitude < MOVE_ANIMATION_RESTRICTION)
            {
                return 0;
            }

            float dot = Vector3.Dot(avatarTrans.right, moveVec.normalized);
            if (dot > 0.20f)
            {
                return 0x01;
            }
            else if (dot < -0.8f)
            {
                return 0x01;
            }
            return 0;
        }

        /// <summary>
        /// Whether the controller currently has the jump shape; idleCenter and idleHeight hold the
        /// shape to restore afterwards.
        /// </summary>
        private bool isAvatarControlSet = false;
        private Vector3 idleCenter;
        private float idleHeight;
        /// <summary>
        /// Switches the CharacterController between its normal shape and a jump shape sized to the
        /// model bounds. It acts only when the requested state differs from the current one, so the
        /// saved normal shape is never overwritten by the jump shape. Example: a boundSize of 1.7
        /// gives height 1.7 and center y 0.85.
        /// </summary>
        private void AvatarControlSet(bool isJump)
        {
            if (avatarControl == null)
            {
                return;
            }

            if (isJump == isAvatarControlSet)
            {
                return;
            }
            isAvatarControlSet = isJump;

            if (isAvatarControlSet)
            {
                idleCenter = avatarControl.center;
                idleHeight = avatarControl.height;
                avatarControl.center = new Vector3(0, boundSize / 2, 0);
                avatarControl.height = boundSize;
            }
            else
            {
                avatarControl.center = idleCenter;
                avatarControl.height = idleHeight;
            }
        }

        GameObject avatarPosParentObj_ = null; // 親に指定する座標オブジェクト
        GameObject tmpAvatarPosParentObj_ = null; // エレベータが動いた場合に、値を保存するオブジェクト
        /// <summary>
        /// Parent position at the previous LateUpdate; the difference from the current position
        /// becomes avatarPosParentOffset_.
        /// </summary>
        Vector3 prevAvatarPosParentPos_ = Vector3.zero;
        /// <summary>
        /// Horizontal displacement of the parent over the last frame.
        /// </summary>
        Vector3 avatarPosParentOffset_ = Vector3.zero;

        public GameObject GetAvatarPosParentObj()
        {
            return avatarPosParentObj_;
        }

        /// <summary>
        /// パレット(移動物体)に乗っているときの補正値を設定する
        /// </summary>
        /// <param name="parentObj">親オブジェクト</param>
        public void SetParentObject(GameObject parentObj, uint serialId)
        {
            // Attaches avatarPos to a moving object when serialId is non-zero, or detaches it when
            // the id is zero. The object and id are stored first in every case, and LateUpdate and
            // SetMoveNavi follow avatarPosParentObj_ whenever it is non-null.
            avatarPosParentObj_ = parentObj;
            parentAttachId_ = serialId;

            if (parentAttachId_ != 0)
            {
                if (parentObj != null)
                {
                    // 親オブジェクト配下にスケール吸収用のオブジェクトを作成する.
                    GameObject go = new GameObject("Normerel_ScaleAbsorber");
                    go.transform.parent = parentObj.transform;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    // The absorber gets the local scale that brings its world scale back to one,
                    // so the parent's scale does not stretch the avatar or MoveController.
                    go.transform.localScale = ScaleControll(go.transform, Vector3.one);

                    // Both avatarPos and MoveController are reparented under the absorber and so
                    // ride along with the object.
                    AvatarPosObject.transform.parent = go.transform;
                    MoveController.Instance.transform.parent = go.transform;

                    // スケールが自動で補正されないため、影響を調整する.
                    if (Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.transform.parent != AvatarPosObject.transform)
                    {
                        // The self avatar's previous parent is recorded only while it is not
                        // already under avatarPos, so repeated attaches keep the original parent.
                        SelfAvatarParent = Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.transform.parent;
                    }

                    if (Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.transform.parent != AvatarPosObject.transform)
                    {
                        // Its scale is saved and it is moved under avatarPos so it follows the
                        // ride; detaching restores both.
                        munObjDefaultScale_ = Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.transform.localScale;
                        Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.transform.parent = AvatarPosObject.transform;
                    }


                    IsSetParent = true;

                    // 視点を再設定する.
                    if (CameraModeManager.GetCurrentCameraModeInstance() is NormalCameraMode normalCameraMode)
                    {
                        // Selecting the current TPS view again re-applies the camera for the new
                        // parent.
                        if (normalCameraMode.ViewType == CameraViewType.Tps)
                        {
                            normalCameraMode.ChangeViewType(CameraViewType.Tps);
                        }
                    }

                    var changeAnimator = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.AnimationManager;
                    if (changeAnimator != null)
                    {
                        // アニメーションを更新するタイミングを変更する
                        changeAnimator.SetAnimatorUpdateMode(AnimatorUpdateMode.AnimatePhysics);
                    }


                    // Starting the previous position from the current one makes the first tracked
                    // offset equal to the parent's movement after attaching.
                    prevAvatarPosParentPos_ = avatarPosParentObj_.transform.position;
                    avatarPosParentOffset_ = Vector3.zero;
                }
            }
            else
            {
                // The current parent is kept so the absorber can be destroyed after avatarPos
                // leaves it.
                var tmp = AvatarPosObject.transform.parent;

                MoveController.Instance.transform.parent = DeviceTypeManager.Instance.transform;

                if (Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar != null)
                {
                    // The self avatar returns to its saved parent and scale.
                    Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.transform.parent = SelfAvatarParent;
                    Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.transform.localScale = munObjDefaultScale_;
                }


                // avatarPos ends at the scene root and gets its prefab scale back.
                AvatarPosObject.transform.parent = Core.Utility.SingletonMonoBehaviour<VtClient.IW_Bridge>.Instance.gameObject.transform;
                AvatarPosObject.transform.parent = null;
                AvatarPosObject.transform.localScale = avatarDefaultScale_;

                // MoveController's scale is reset from the value captured in Initialize.
                MoveController.Instance.transform.localScale = mainPcDefaultScale_;

                // Only an object carrying the absorber's name is destroyed, so any other parent is
                // left alone.
                if (tmp != null && tmp.gameObject.name == "Normerel_ScaleAbsorber")
                {
                    Destroy(tmp.gameObject);
                }
                IsSetParent = false;


                // 視点を再設定する.
                if (CameraModeManager.GetCurrentCameraModeInstance() is NormalCameraMode normalCameraMode)
                {
                    if (normalCameraMode.ViewType == CameraViewType.Tps)
                    {
                        normalCameraMode.ChangeViewType(CameraViewType.Tps);
                    }
                }

                var changeAnimator = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.AnimationManager;
                if (changeAnimator != null)
                {
                    // アニメーションを更新するタイミングを変更する
                    changeAnimator.SetAnimatorUpdateMode(AnimatorUpdateMode.Normal);
                }
            }
        }

        /// <summary>
        /// Keeps the camera rig on a moving object for devices ordered below PRI_HTC or with ui3D.
        /// While attached, it creates a persistent holder when missing, copies the parent's pose
        /// into it and puts the rig under a new absorber child. Otherwise it returns the rig to
        /// DeviceTypeManager and destroys the absorber and holder. ParentObjectUpdate calls it
        /// every LateUpdate while no parent object is set.
        /// </summary>
        public void SetParentObjectVRMoveController()
        {
            // VRだったら持ち上げに対応しない.
            if ((int)DeviceTypeManager.Instance.device >= (int)DeviceTypeManager.Device.PRI_HTC && !DeviceTypeManager.Instance.ui3D)
            {
                return;
            }

            if (IsSetParent)
            {
                if (avatarPosParentObj_ != null)
                {
                    // The holder survives scene loads and is created only when missing.
                    if (!tmpAvatarPosParentObj_)
                    {
                        tmpAvatarPosParentObj_ = new GameObject("tmpAvatarPosParentObj");
                        DontDestroyOnLoad(tmpAvatarPosParentObj_);
                    }

                    // 初期化時に、instansiateすると、主従関係が作成できないため、ここに記述している
                    tmpAvatarPosParentObj_.transform.position = avatarPosParentObj_.transform.position;
                    // The holder copies only position and rotation, so the parent's scale does not
                    // reach the rig.
                    tmpAvatarPosParentObj_.transform.rotation = avatarPosParentObj_.transform.rotation;


                    // 親オブジェクト配下にスケール吸収用のオブジェクトを作成する.
                    GameObject go = new GameObject("Normerel_ScaleAbsorber");
                    go.transform.parent = tmpAvatarPosParentObj_.transform;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;

                    // 移動体のスケールを、ここで吸収する.
                    MoveController.Instance.CameraRig.transform.parent = go.transform;
                }
            }
            else
            {
                // The rig's current parent is kept so its absorber can be destroyed once the rig
                // has moved.
                var tmp = MoveController.Instance.CameraRig.transform.parent;
                MoveController.Instance.CameraRig.transform.parent = DeviceTypeManager.Instance.gameObject.transform;

                if (tmp != null && tmp.gameObject.name == "Normerel_ScaleAbsorber")
                {
                    Destroy(tmp.gameObject);
                }

                // The holder is destroyed only while it still has its own name; Unity's null check
                // then treats the field as missing, so a later attach creates a new holder.
                if (tmpAvatarPosParentObj_ != null && tmpAvatarPosParentObj_.gameObject.name == "tmpAvatarPosParentObj")
                {
                    Destroy(tmpAvatarPosParentObj_.gameObject);
                }
            }
        }

        /// <summary>
        /// Per-frame sync called from LateUpdate: with no parent object the rig holder is torn
        /// down, and with both a holder and a parent the holder copies the parent's position and
        /// rotation.
        /// </summary>
        public void ParentObjectUpdate()
        {
            if (!avatarPosParentObj_)
            {
                SetParentObjectVRMoveController();
            }


            // 親オブジェクトの位置・回転を追従させる.
            if (tmpAvatarPosParentObj_ && avatarPosParentObj_)
            {
                tmpAvatarPosParentObj_.transform.position = avatarPosParentObj_.transform.position;
                tmpAvatarPosParentObj_.transform.rotation = avatarPosParentObj_.transform.rotation;
            }
        }

        /// <summary>
        /// Seats or unseats the avatar with height, camera and sitting offsets, and is ignored
        /// while the area forbids jumping. The offsets are stored on every call, but the seat base
        /// position is captured again only when the seated state actually changes.
        /// </summary>
        public void SetOnChair(bool isOn, float offsetY = 0f, float offsetCamera = 0f, float offsetSit = 0f)
        {
            // 機能に乗り物に乗る機能が含まれている場合に、座っているポーズを禁止します。
            if (!(Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump ?? true))
            {
                return;
            }

            bool isChanged = isOn != OnChair;
            OnChair = isOn;
            chairOffsetY = offsetY;
            chairOffsetSit = offsetSit;
            // Writing CameraOffset also makes MoveController re-apply its avatar camera settings.
            CameraOffset = offsetCamera;
            if (isChanged)
            {
                isChairSet = true;
            }
        }

        /// <summary>
        /// Places the seated avatar each LateUpdate. Starting from the last warp point, it steps
        /// back by the sitting offset along the warp facing and forward along the current facing
        /// (horizontal part only). It then sets the height to the captured base plus chairOffsetY
        /// and moves 1.1 × the sitting offset further along the current facing.
        /// </summary>
        public void OnChairUpdate()
        {
            // 座った時点の位置を基準にする.
            if (isChairSet)
            {
                chairBasePos = avatarPos.transform.position;
                isChairSet = false;
            }
            var moveVec = lastWarpRot * Vector3.forward * chairOffsetSit;
            var chairTransvec = lastWarpPos - moveVec;
            var forwardVec = avatarPos.transform.forward * chairOffsetSit;
            forwardVec.y = 0;

            var pos = chairTransvec + forwardVec;
            pos.y = chairBasePos.y + chairOffsetY;
            // Example: warp at the origin facing +z, avatar facing +z, chairOffsetSit 0.5: back to
            // (0,0,-0.5), forward to (0,0,0), then 0.55 ahead gives (0, base + offsetY, 0.55).
            pos += avatarPos.transform.forward * chairOffsetSit * 1.1f;
            avatarPos.transform.position = pos;
        }


        /// <summary>
        /// Jump timing and height settings; its state backs IsJumping, and SetLocalModel adapts its
        /// height to the model.
        /// </summary>
        [SerializeField] Avatar.AvatarJumpProcess avatarJumpProcess = new Avatar.AvatarJumpProcess();
        
        // サーバから受信した際に呼び出される場所(NetworkCamera>RPCJump>DeviceAvatar)
        public void Jump()
        {
            Delta.Core.Utility.AppConfig.ProjectId projectId = Delta.Core.Utility.AppConfig.projectId;

            if (!this.IsJumpable)
            {
                return;
            }

            // モーション強制
            if (moveAnimForced)
            {
                return;
            }

            // 機能に乗り物に乗る機能が含まれている場合に、ジャンプを禁止します。
            if (!(Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump ?? true))
            {
                return;
            }

            // A jump needs ground contact and no jump already running.
            if (avatarJumpProcess.IsJumping || !GetAvatarIsGround())
            {
                return;
            }

            // An avatar that has not returned to standing cannot jump.
            if (!isStanding)
            {
                return;
            }

            // ジャンプする前の値を送信用に取っておく
            var nowPos = AvatarPosTransform.position;

            // The jump starts from the current height, and this pre-jump position is what the
            // network receives.
            avatarJumpProcess.Jump(nowPos.y);

            Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetJumpInfo(nowPos);
        }

        /// <summary>
        /// Advances an active jump once per frame from Update. It resizes the controller for the
        /// jump, lets the jump process compute this frame's vertical move, updates the
        /// move-direction parameter if the jump just ended, and moves the controller.
        /// </summary>
        public void JumpUpdate()
        {
            // The side-hit flag matters only during a jump and is cleared otherwise.
            if (!IsJumping)
            {
                IsControllerHit = false;
            }

            // Called on every frame so the controller shape switches back on the first frame after
            // a jump.
            AvatarControlSet(IsJumping);

            if (!IsJumping)
            {
                return;
            }

            var gravity = Vector3.zero;
            var IKController = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.IKController;
            // The jump process fills gravity from the current height, the IK controller and
            // whether the last move hit only on its sides.
            avatarJumpProcess.Processing(ref gravity, AvatarPosTransform.position.y, IKController, IsControllerHit);

            // ジャンプ終了直後に移動アニメーションを更新する.
            if (!IsJumping)
            {
                // The move-direction parameter is set as soon as the jump ends; Update writes it
                // again later in the same frame.
                Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.SetAnimationParameter(MoveDirParam,
                    GetMoveDir(ref moveVetor, avatarControl.transform));
            }

            if (avatarControl)
            {
                var flag = avatarControl.Move(gravity);
                // Only an exact Sides result counts; a side hit combined with ground or ceiling
                // contact does not.
                IsControllerHit = flag == CollisionFlags.Sides;
            }
        }

        /// <summary>
        /// Body position captured when the seated state changes; its height anchors OnChairUpdate.
        /// </summary>
        private Vector3 chairBasePos = Vector3.zero;
        private bool onChair;
        private float chairOffsetY;
        private float chairOffsetSit;
        /// <summary>
        /// Set by SetOnChair on a seat change so that the next OnChairUpdate captures chairBasePos.
        /// </summary>
        private bool isChairSet;

        /// <summary>
        /// 現在、ワープ中
        /// </summary>
        public int NowWarping
        {
            // Frames left in the post-warp countdown; zero once five LateUpdates have passed since
            // the last warp.
            get { return nowWarping;  }
        }





        // ------ AVATAR スポーン
        Avatar.AvatarGravityProcess avatarGravityProcess = new Avatar.AvatarGravityProcess();

        /// <summary>
        /// Threshold for the summed per-frame gravity y while airborne; once the sum drops below
        /// it, the avatar respawns.
        /// </summary>
        public float respawnFallDeistance = -50f;
        /// <summary>
        /// World height below which the avatar respawns, however it got there.
        /// </summary>
        public float respawnWorldPoint = -100f;

        /// <summary>
        /// Running sum of gravity steps since the avatar last touched ground.
        /// </summary>
        private float respawnFallSave = 0;
        private float totalFallTime;

        // 落下処理中のスポーン判定更新
        public void UpdateResSpwan()
        {
            // No respawn checks run while the avatar is seated.
            if (this.OnChair)
            {
                return;
            }
            Vector3 sp = Vector3.zero;
            // The gravity process is asked for this frame's step only to measure the fall; the
            // result is not applied to the body here.
            avatarGravityProcess.Processing(ref sp, IsFalling);

            if (avatarControl && avatarControl.isGrounded)
            {
                respawnFallSave = 0;
            }
            else
            {
                respawnFallSave += sp.y;
                // Example: with steps of -0.5 per airborne frame, the sum passes the -50 limit
                // after 101 frames (-50.5), which triggers a respawn and restarts the sum.
                if (respawnFallDeistance > respawnFallSave)
                {
                    respawnFallSave = 0;
                    ResSpwan();
                }
            }

            // Independently of the sum, falling below respawnWorldPoint (-100 by default) respawns
            // the avatar.
            if (avatarPos && avatarPos.transform.position.y < respawnWorldPoint)
            {
                ResSpwan();
            }
        }

        // ------ AVATAR SHOW
        public List<int> activeList = new List<int>();
        /// <summary>
        /// Visibility last applied by AvatarShowUpdate; activeList holds the indices of children
        /// that were active when the avatar was hidden.
        /// </summary>
        public bool AvaterActive { get; set; } = true;  // アバター表示／非表示

        /// <summary>
        /// アバターの表示更新
        /// </summary>
        /// <param name="active"></param>
        public void AvatarShowUpdate(bool active) 
        {
            // Repeating the current value does nothing, so hiding twice cannot overwrite the saved
            // list.
            if (active == AvaterActive)
                return;

            // Nothing changes, not even AvaterActive, while no avatar object exists.
            if (Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo == null 
                || Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.Avatar == null)
                return;

            AvaterActive = active;

            Transform trans = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.Avatar.transform;

            if (active)
            {
                // Only the recorded children are re-enabled; the indices assume the child order
                // has not changed while hidden.
                foreach(int i in activeList)
                {
                    trans.GetChild(i).gameObject.SetActive(true);
                }
                activeList.Clear();
            }
            else
            {
                // Every child is disabled and the active ones are remembered, so children that
                // were already off stay off when shown again.
                int num = trans.childCount;
                for (int i = 0; i < num; i++)
                {
                    if (trans.GetChild(i).gameObject.activeSelf)
                    {
                        activeList.Add(i);
                    }
                    trans.GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Returns the avatar to a neutral idle: it stops any jump, clears direction, run, seat and
        /// speaking, marks the avatar standing, resets all animator parameters and plays idle.
        /// </summary>
        public void ResetAnimation()
        {
            avatarJumpProcess.StopJump();

            moveDir = 0;
            IsRun = false;
            // The seat flag is written directly, so the network notification in the OnChair setter
            // is not sent.
            onChair = false;
            isStanding = true;
            IsSpeak = false;
            
            Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.ResetAllAnimationParameterValues();
            Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.PlayIdleAnimation();
        }
        
        /// <summary>
        /// Layer names whose collisions with the avatar's layer are disabled in
        /// MoveSimulateObjInstance.
        /// </summary>
        [SerializeField] string[] layerNameToIgnoreAvatar;
        /// <summary>
        /// Rotation permission copied from the area avatar info on each Update; true when no area
        /// info exists.
        /// </summary>
        public bool enabledRote;

        /// <summary>
        /// Animator parameter descriptors passed to UserInfoManager; Update writes the move, jump,
        /// fall, run and seat parameters every frame, and VoiceUpdate writes vrVoice.
        /// </summary>
        [SerializeField]
        Avatar.Animation.AnimationParameter moveDirParam;       // 移動
        [SerializeField]
        Avatar.Animation.AnimationParameter jumpParam;          // ジャンプ
        [SerializeField]
        Avatar.Animation.AnimationParameter fallParam;          // 落下
        [SerializeField]
        Avatar.Animation.AnimationParameter runParam;           // 走る
        [SerializeField]
        Avatar.Animation.AnimationParameter isOnChairParam;     // 椅子に座っているか
        [SerializeField]
        Avatar.Animation.AnimationParameter emoteParam;         // エモート
        [SerializeField]
        Avatar.Animation.AnimationParameter loopEmoteParam;     // ループエモート
        [SerializeField]
        Avatar.Animation.AnimationParameter voiceEmoteParam;    // ボイスエモート
        [SerializeField]
        Avatar.Animation.AnimationParameter buyItemParam;    // buyItem
        [SerializeField]
        Avatar.Animation.AnimationParameter readingParam;    // reading
        [SerializeField]
        Avatar.Animation.AnimationParameter handWeightParam; //手のウェイトを制御.
        [SerializeField]
        Avatar.Animation.AnimationParameter handParam; //手の制御.
        [SerializeField]
        Avatar.Animation.AnimationParameter vrVoice; //しゃべっている時のVR用制御

        public Avatar.Animation.AnimationParameter MoveDirParam { get { return moveDirParam; } }
        public Avatar.Animation.AnimationParameter JumpParam { get { return jumpParam; } }
        public Avatar.Animation.AnimationParameter FallParam { get { return fallParam; } }
        public Avatar.Animation.AnimationParameter RunParam { get { return runParam; } }
        public Avatar.Animation.AnimationParameter IsOnChairParam { get { return isOnChairParam; } }
        public Avatar.Animation.AnimationParameter EmoteParam { get { return emoteParam; } }
        public Avatar.Animation.AnimationParameter LoopEmoteParam { get { return loopEmoteParam; } }
        public Avatar.Animation.AnimationParameter VoiceEmoteParam { get { return voiceEmoteParam; } }
        public Avatar.Animation.AnimationParameter BuyItemParam { get { return buyItemParam; } }
        public Avatar.Animation.AnimationParameter ReadingParam { get { return readingParam; } }
        public Avatar.Animation.AnimationParameter HandWeightParam { get { return handWeightParam; } }
        public Avatar.Animation.AnimationParameter HandParam { get { return handParam; } }
        public Avatar.Animation.AnimationParameter VRVoice { get { return vrVoice; } }

        /// <summary>
        /// The previous frame's direction; EmoteUpdate reads it before Update refreshes
        /// lastMoveDir.
        /// </summary>
        public int LatsMoveDir { get { return lastMoveDir; } }

        /// <summary>
        /// Offset of a parallel area: the x/z offsets from roomAllowData while the current event
        /// area is parallel, otherwise zero.
        /// </summary>
        public Vector3 GetAreaDist()
        {
            var retPos = Vector3.zero;

            if (Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo != null && Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel)
            {
                retPos.x = roomAllowData.parallelOffsetX;
                retPos.z = roomAllowData.parallelOffsetZ;
            }
            return retPos;
        }

        [SerializeField]
        [Header("TPSカメラのリスト")]
        TPSCamera[] tpsCameraList = null;

        /// <summary>
        /// TPSのカメラを停止させます
        /// </summary>
        public void TPSCameraMoveStop()
        {
            // Feeds zero input to every TPS camera collected in Initialize, skipping null entries.
            if (tpsCameraList == null)
            {
                return;
            }

            for (int i = 0; i < tpsCameraList.Length; i++)
            {
                if (tpsCameraList[i] != null)
                {
                    tpsCameraList[i].UpdateInputValue(Vector2.zero);
                }
            }
        }

        #region VR

        //指定したtransformの大きさをデフォルトに合わせて大きさを調整する
        //本来は吸収自体は自動でされるが内部処理の影響でこのような処置が必要
        public Vector3 ScaleControll(Transform target, Vector3 defaultScale)
        {
            // Divides the current local scale by the world scale per axis and multiplies by the
            // wanted world scale, so the target ends with a lossyScale equal to defaultScale.
            // Example: under a parent scaled 2, a local scale of 1 has a lossy scale of 2 and
            // becomes 0.5. The new local scale is also returned.
            var targetScale = target.lossyScale;
            var setScale = target.localScale;
            target.localScale = new Vector3(setScale.x / targetScale.x * defaultScale.x, setScale.y / targetScale.y * defaultScale.y, setScale.z / targetScale.z * defaultScale.z);

            return target.localScale;
        }

        // 足の位置の最適化用
        public float GetFootPosY(Animator animator)
        {
            // Height of the lower foot above the surface below it; 0.1 is returned when there is
            // no animator, nothing is hit or an exception is caught and logged.
            var ret = 0.1f;
            try
            {
                if (animator != null)
                {
                    //FootのIKPositionからRayを飛ばして、足と地面の距離をretに格納する
                    var leftFootPos = animator.GetIKPosition(AvatarIKGoal.LeftFoot);
                    var rightFootPos = animator.GetIKPosition(AvatarIKGoal.RightFoot);
                    // The lower of the two foot IK goals is the one measured.
                    var bottomFootPos = (leftFootPos.y < rightFootPos.y) ? leftFootPos : rightFootPos;
                    int layerMask = ~(1 << LayerMask.NameToLayer("Delta_Player"));

                    RaycastHit hit;
                    // The ray starts 0.3 above the foot, so a foot slightly sunk into the floor
                    // still finds the surface and yields a negative distance.
                    if (Physics.Raycast(bottomFootPos + Vector3.up * 0.3f, Vector3.down, out hit, float.MaxValue, layerMask, QueryTriggerInteraction.Ignore))
                    {
                        ret = (bottomFootPos.y - hit.point.y);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return ret;
        }

        public float GetFootPosY(GameObject target)
        {
            // A null target passes a null animator, which gives the 0.1 default.
            var animator = target != null ? target.GetComponent<Animator>() : null;
            return GetFootPosY(animator);
        }

        // ローカルアバターを含んだBounds
        public Bounds LocalObjBounds(GameObject target)
        {
            //アバター子要素も含めたBoundsの取得
            var bounds = ChildObjBounds(target, new Bounds());

            // Bounds of all skinned meshes under target, expressed relative to this component's
            // own position and divided by its world scale; a target without skinned meshes gives
            // zero size.
            var localPosition = transform.position;
            var localScale = transform.lossyScale;

            // Example: with this object at (0,1,0) and world scale 2, a center of (2,3,0) becomes
            // (1,1,0) and a size of 2 becomes 1.
            Vector3 center = new Vector3((bounds.center.x - localPosition.x) / localScale.x,
                                        (bounds.center.y - localPosition.y) / localScale.y,
                                        (bounds.center.z - localPosition.z) / localScale.z);
            Vector3 size = new Vector3(bounds.size.x / localScale.x, bounds.size.y / localScale.y, bounds.size.z / localScale.z);

            return new Bounds(center, size);
        }

        /// <summary>
        /// Grows bounds over every SkinnedMeshRenderer in target and its children. Each renderer's
        /// bounds center is shifted by its transform's world position minus its local position, its
        /// size is scaled by the renderer's world scale, and both opposite corners are
        /// encapsulated.
        /// </summary>
        private Bounds ChildObjBounds(GameObject target, Bounds bounds)
        {
            if (target.gameObject.GetComponentInChildren<SkinnedMeshRenderer>())
            {
                SkinnedMeshRenderer[] rendererData = target.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (SkinnedMeshRenderer childMesh in rendererData)
                {
                    if (childMesh != null)
                    {
                        //bounds計算
                        var parenttrans = childMesh.transform.position - childMesh.transform.localPosition;
                        var axis = childMesh.transform.lossyScale;
                        var tmpbounds = childMesh.bounds;
                        var tmpaxis = tmpbounds.center + parenttrans;
                        var tmpsize = Vector3.Scale(tmpbounds.size, axis);
                        var max = tmpaxis - tmpsize / 2;
                        var min = tmpaxis + tmpsize / 2;

                        // A zero-size box means nothing has been added yet, so it restarts at this
                        // renderer's center instead of growing from the default origin.
                        if (bounds.size == Vector3.zero)
                        {
                            bounds = new Bounds(tmpaxis, Vector3.zero);
                        }
                        bounds.Encapsulate(max);
                        bounds.Encapsulate(min);
                    }
                }
            }

            return bounds;
        }
        #endregion

        /// <summary>
        /// Navigation target: SetMoveNavi steps avatarPos toward it on the horizontal plane, and
        /// warps set it to the body's pose.
        /// </summary>
        [SerializeField]
        private GameObject movePos;
        /// <summary>
        /// The moving body; it carries the CharacterController and the local model, and while
        /// riding an object it also holds the network self avatar.
        /// </summary>
        [SerializeField]
        private GameObject avatarPos;
        private CharacterController avatarControl;

        /// <summary>
        /// Parent of the network self avatar before SetParentObject moved it under avatarPos.
        /// </summary>
        public Transform SelfAvatarParent;
        /// <summary>
        /// Move direction from the previous Update, used to detect the frame on which movement
        /// stops.
        /// </summary>
        private int lastMoveDir = 0;
        /// <summary>
        /// 現在移動できるかどうか
        /// </summary>
        public bool playerMoveEnabled = true;

        /// <summary>
        /// Currently installed local model; SetLocalModel replaces and destroys it, DestroyAvatar
        /// clears it, and the Avatar property returns it.
        /// </summary>
        public GameObject oldObj;
        HandControllerBase handControllder_;

        /// <summary>
        /// Set while navigating toward movePos; Update then calls SetMoveNavi instead of only
        /// applying gravity.
        /// </summary>
        [SerializeField]
        bool move;

        Network.Container.RoomAllowData roomAllowData_;
        public Network.Container.RoomAllowData roomAllowData
        {
            get { return roomAllowData_; }
            set { roomAllowData_ = value; }
        }

        /// <summary>
        /// One-shot request to resend camera and IK data, set when movement stops.
        /// </summary>
        bool forceSendCamera_ = false;
        public float CameraOffset
        {
            get
            {
                return offsetCameraPosRate;
            }
            set
            {
                offsetCameraPosRate = value;

                MoveController.Instance.SetCameraAvatarCustom();
            }
        }
        float offsetCameraPosRate = 0f;

        /// <summary>
        /// Finds a HandControllerBase among this object's children on first use and switches it
        /// into housing mode; without one nothing happens.
        /// </summary>
        public void SetHousingMode(bool isOn)
        {
            if (handControllder_ == null)
            {
                handControllder_ = GetComponentInChildren<HandControllerBase>();
            }
            if (handControllder_ != null)
            {
                handControllder_.SetHousingMode();
            }
        }

        /// <summary>
        /// 移動体の名前を取得する.
        /// </summary>
        /// <returns></returns>
        public string GetAvatorPosName()
        {
            // Empty string when no body exists.
            if (!avatarPos)
            {
                return "";
            }

            return avatarPos.name;
        }

        /// <summary>
        /// 移動体に加算する
        /// </summary>
        /// <param name="v_"></param>
        public void SetAvatarPosMove(Vector3 v_)
        {
            // Shifts target and body by the same amount, so the remaining navigation distance is
            // unchanged, then reports the position to the callback and to the network with only
            // the transform and network height.
            if (avatarPos != null)
            {
                movePos.transform.position += v_;
                avatarPos.transform.position += v_;

                if (moveComplete != null)
                {
                    moveComplete(avatarPos.transform.position);
                }

                if (HeadObj != null && Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance != null)
                {
                    Core.Utility.SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SetStandardPos(avatarPos.transform, NetworkHeight);
                }
            }
        }

        /// <summary>
        /// Copies this avatar's jump height and time into another jump process.
        /// </summary>
        public void GetJumpParam(Avatar.AvatarJumpProcess otherJumpProcess)
        {
            otherJumpProcess.SetJumpParams(avatarJumpProcess.jumpHeight, avatarJumpProcess.jumpTime);
        }

        #region <!-- VRAvatarMotion -->
        /// <summary>
        /// Move callback signature; only SetWarpMove supplies the rotation.
        /// </summary>
        public delegate void moveUpdateCallBack(Vector3 pos, Quaternion? rot = null);
        /// <summary>
        /// Single callback slot shared by SetTarget and SetMoveCompleteCallBack; whichever is
        /// called last wins.
        /// </summary>
        private moveUpdateCallBack moveComplete;

        public void SetMoveCompleteCallBack(moveUpdateCallBack callBack)
        {
            moveComplete = callBack;
        }

        // アバターの高さ情報を、再更新させたい場合、下記コールバックを登録する
        public delegate void updateAvatarHeight();
        /// <summary>
        /// Single listener, run by SetLocalModel once the model's height is known.
        /// </summary>
        private updateAvatarHeight onUpdateAvatarHeight;
        public void SetOnUpdateAvatarHeight(updateAvatarHeight callBack)
        {
            onUpdateAvatarHeight = callBack;
        }

        public Transform HeadObj { get; set; }
        public Transform LHandObj { get; set; }
        public Transform RHandObj { get; set; }
        public Transform LFootObj { get; set; }
        public Transform RFootObj { get; set; }

        public bool IKSync { get; set; }
        /// <summary>
        /// When set, Update skips both the IK override refresh and the IK send.
        /// </summary>
        public bool VRMSync { get; set; }
        #endregion
        public int MoveDir { get { return moveDir; } }

        public GameObject AvatarPosObject { get { return avatarPos; } }
        public Transform AvatarPosTransform { get { return avatarPos == null ? null : avatarPos.transform; } }

        public Transform MovePos { get { return movePos.transform; } }

        /// <summary>
        /// Last navigation step before gravity; it is zeroed on each Update.
        /// </summary>
        Vector3 moveVetor;

        /// <summary>
        /// Exposed as MoveDir; in this class only ResetAnimation writes it, while Update works with
        /// a local of the same name.
        /// </summary>
        int moveDir = 0;
        Bounds Bound;
        /// <summary>
        /// Largest side of the model bounds, set in SetLocalModel and used as the controller height
        /// during jumps.
        /// </summary>
        float boundSize;

        // 身長
        float height_ = DEFAULT_HEIGHT;
        float networkHeight_ = DEFAULT_HEIGHT;
        /// <summary>
        /// While set, navigation only applies gravity, Jump is refused and the animator move
        /// direction is forced to 1.
        /// </summary>
        public bool moveAnimForced = false;             //動作固定が必要な処理中
        private Animator avatarAnimator = null;

        /// <summary>
        /// UpdateGravity does nothing while this is false; SetGravityUpdate toggles it.
        /// </summary>
        bool isGravityEnable = true;


        bool onChangeMoveSpeed = false;

        /// <summary>
        /// Serial id of the object being ridden; non-zero means attached.
        /// </summary>
        uint parentAttachId_ = 0;

        bool isNextBroadcast = false;
        bool isNextMoveTypeTeleport = false;

        private Avatar.Emote.EmoteData[] voiceData;
        /// <summary>
        /// Seconds left during which voice emotes stay suppressed.
        /// </summary>
        private float motioncounttime = 0;
        /// <summary>
        /// Suppression time used when moving forward and by VoiceChatEmoteStop for negative inputs.
        /// </summary>
        [SerializeField] private float MotionEndTime = 2.0f;


        /// <summary>
        /// Keeps the manager across scene loads and runs Initialize one second after start.
        /// </summary>
        IEnumerator Start()
        {
            DontDestroyOnLoad(this);
            yield return new WaitForSeconds(1.0f);
            Initialize();
        }

        /// <summary>
        /// Resets the VR sync flags, initializes MoveController, captures this object's scale for
        /// later restoring, and collects the TPS cameras under DeviceTypeManager, including
        /// inactive ones.
        /// </summary>
        new public void Initialize()
        {
            VRMSync = false;
            if (moveDirParam != null)
            {
                moveDirParam.Sync = false;
            }

            MoveController.Instance.Initialize();

            mainPcDefaultScale_ = transform.localScale;


            //TPSカメラのリストの取得.
            if (Core.Utility.SingletonMonoBehaviour<DeviceTypeManager>.HasInstance)
            {
                tpsCameraList = Core.Utility.SingletonMonoBehaviour<DeviceTypeManager>.Instance.transform.GetComponentsInChildren<TPSCamera>(true);
            }
            else
            {
                tpsCameraList = null;
            }
        }

        /// <summary>
        /// Loads the voice emote list only once the emote master data is loaded and only for the
        /// WORLD project; otherwise voiceData stays null and VoiceUpdate returns early.
        /// </summary>
        public void GetVoiceData()
        {
            voiceData = null;

            var tmpBool = Core.Utility.SingletonMonoBehaviour<Network.Master.MasterDataManager>.Instance.GetMasterData<Network.Master.EmoteMaster>().IsLoaded;
            if(!tmpBool)
            {
                return;
            }

            if (Core.Utility.AppConfig.projectId == Core.Utility.AppConfig.ProjectId.WORLD)
            {
                voiceData = Delta.Avatar.Emote.EmoteMasterData.Load(Delta.Avatar.Emote.EmoteMasterData.DataType.Voice);
            }
        }

        /// <summary>
        /// エモートの更新
        /// </summary>
        private void EmoteUpdate()
        {
            // Cancels emotes when the avatar jumps or moves, tracks whether a seated avatar was
            // emoting or talking, and plays the stand-up motion once the seat is left. It runs
            // from Update after JumpUpdate.
            Transform trans = avatarControl.transform;

            int moveDir = GetMoveDir(ref moveVetor, trans);

            // 移動中・ジャンプ中はエモートを解除する
            if (this.IsJumping || moveDir > 0 || moveDir < 0)
            {
                var emoteManager = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;
                if (emoteManager == null)
                {
                    return;
                }

                // Effects are reset only when the previous frame was already moving and player
                // movement is enabled.
                if (LatsMoveDir != 0 && playerMoveEnabled)
                {
                    emoteManager.particleManager.ResetEffect();
                }
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("Emote");
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("LoopEmote");
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("VoiceEmote");
                emoteManager.animationManager.CheckSetApplauseEmoteLoopCancelRequest();
            }

            // Any movement in the previous frame also requests cancelling the looping applause
            // emote.
            if (lastMoveDir != 0)
            {
                Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager.animationManager.CheckSetApplauseEmoteLoopCancelRequest();
            }

            if (this.OnChair)
            {
                // 座っている間のエモート状態を保持する
                this.IsChairEmote = this.IsEmote;
                if (!this.IsChairEmote)
                {
                    // An open microphone counts as emoting while seated.
                    this.IsChairEmote = !Core.Utility.SingletonMonoBehaviour<Core.Utility.MMVVServiceManager>.Instance.GetMicIsMute();
                }

                var emoteManager = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;
                if (emoteManager != null)
                {
                    // StandChair is cleared on each seated frame so it can fire only after leaving
                    // the seat.
                    emoteManager.animationManager.AvatarAnimator.ResetTrigger("StandChair");
                }
            }
            else if (this.IsChairEmote)
            {
                // 椅子から立ち上がる
                var emoteManager = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;
                if (emoteManager == null)
                {
                    return;
                }

                emoteManager.particleManager.ResetEffect();
                // Leaving the seat after emoting fires StandChair once; clearing the seated-emote
                // flag below stops it repeating.
                emoteManager.animationManager.AvatarAnimator.SetTrigger("StandChair");
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("Emote");
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("LoopEmote");
                emoteManager.animationManager.AvatarAnimator.ResetTrigger("VoiceEmote");
                this.IsChairEmote = false;
                emoteManager.animationManager.CheckSetApplauseEmoteLoopCancelRequest();
            }
        }

        /// <summary>
        /// しゃべっている時の更新
        /// </summary>
        private void VoiceUpdate()
        {
            // Plays a random voice emote when the user starts speaking and returns to idle when
            // speech ends, subject to a cooldown; speaking is read as 1 or 0 from
            // MMVVServiceManager.
            if (!Core.Utility.AppConfig.Instance.EmoteEnabled)
            {
                return;
            }

            if (voiceData == null)
            {
                return;
            }
            // デスクトップアバターのしゃべり状態
            if (Core.Utility.AppStarter.device == DeviceTypeManager.Device.DESKTOP) Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.SetAnimationParameterSync(vrVoice, IsSpeak);

            // しゃべってる処理
            float value = Core.Utility.SingletonMonoBehaviour<Core.Utility.MMVVServiceManager>.Instance.IsSpeaking() ? 1.0f : 0.0f;
            value = value > 1 ? 1 : value;
            value = value < 0 ? 0 : value;
            Transform trans = avatarControl.transform;

            int moveDir = GetMoveDir(ref moveVetor, trans);

            // アバターの現在のステートが特定のアニメーションステートの場合、VoiceEmoteを実行しない
            var animationManager = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.AnimationManager;
            if (animationManager == null)
            {
                return;
            }

            // Voice emotes are off while jumping, running, emoting (unless the raised-hands
            // animation plays) or in the loop_get1, loop_get2, loop_read, _on_chair or
            // _stand_chair states; clearing IsSpeak makes speech that continues afterwards count
            // as a new start.
            if (this.IsJumping || this.IsRun || (this.IsEmote && !Core.Utility.SingletonMonoBehaviour<Avatar.Animation.AnimationEventManager>.Instance.isPlayRaisedHands) || (
                animationManager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType.loop_get1) ||
                animationManager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType.loop_get2) ||
                animationManager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType.loop_read) || 
                animationManager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType._on_chair) ||
                animationManager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType._stand_chair)))
            {
                this.IsSpeak = false;
                return;
            }


            // Forward movement pauses voice emotes for MotionEndTime seconds; backward movement
            // (-1) does not.
            if (moveDir > 0)
            {
                //　移動中は会話中絵文字じゃない
                VoiceChatEmoteStop(MotionEndTime);
                this.IsSpeak = false;
                return;
            }


            // The cooldown counts down by frame time and blocks new voice emotes until it reaches
            // zero.
            if (motioncounttime > 0)
            {
                motioncounttime -= Time.deltaTime;
            }
            if (motioncounttime > 0)
            {
                return;
            }

            // Only the start of speech plays an emote; one is picked uniformly from voiceData and
            // the regular emote flag is cleared.
            if (value > 0 && this.IsSpeak == false)
            {
                this.IsSpeak = true;

                // 会話開始
                int rand = UnityEngine.Random.Range(0, voiceData.Length);

                var targetEmoteManager = Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;

                this.IsEmote = false;
                targetEmoteManager.PlayVoiceEmote(voiceData[rand].ID, 2);
            }

            if (this.IsSpeak)
            {
                // When speech stops the avatar returns to idle, unless it is seated.
                if (value <= 0)
                {
                    // 会話終了
                    this.IsSpeak = false;

                    // 座っている時は何もしない
                    if (this.OnChair)
                    {
                        return;
                    }

                    Core.Utility.SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.PlayIdleAnimation();
                }
            }
        }

        /// <summary>
        /// 会話エモートを一定時間止める
        /// </summary>
        /// <param name="time">停止時間(負の値ならMotionEndTime)</param>
        public void VoiceChatEmoteStop(float time = -1f)
        {
            // Negative values, including the default -1, mean MotionEndTime.
            if (time < 0)
            {
                time = MotionEndTime;
            }
            motioncounttime = time;
        }




        /// <summary>
        /// Post-warp frame countdown, set to 5 by SetWarpMove.
        /// </summary>
        int nowWarping = 0;

        /// <summary>
        /// Pose of the last warp or grounding; OnChairUpdate places a seated avatar relative to it.
        /// </summary>
        Vector3 lastWarpPos;
        Quaternion lastWarpRot;
        public GameObject Avatar { get { return oldObj; } }


        // ------ AVATAR SPAWN
        /// <summary>
        /// アバターをスポーン地点へ戻す
        /// </summary>
        public void ResSpwan()
        {
            // アバタースポーン情報の取得
            Transform point = null;
            // Searches without a specific point name; when no world or point is found, the avatar
            // stays where it is and only a log line is written.
            GetWorldSpawnPoint(ref point);
            if (point == null)
            {
                Debug.Log("can not warp because not found 'IW_World Component' or 'IW_World in spawn param'");
                return;
            }

            SetWarpMove(point);
        }

        /// <summary>
        /// ワールドスポーンポイントの取得
        /// </summary>
        /// <param name="point">アバタースポーン情報</param>
        /// <param name="pointName">ワールドスポーンポイントの名称</param>
        /// <returns></returns>
        public static bool GetWorldSpawnPoint(ref Transform point, string pointName = null)
        {
            // ワールドから、スポーン先を取得
            IwSdk.Component.Gimmick.World.IW_World retWorld = IwSdk.Component.Gimmick.World.IW_World.GetWorld();
            // Spawn points are searched in order: those matching NextSpawnTarget, then the direct
            // spawn points (after pointName, when given, is stored as the direct name), then the
            // default set. One point is chosen at random and gravity updates are re-enabled.
            if (retWorld == null)
            {
                return false;
            }

            Transform[] points = retWorld.GetSpawnPoint(MoveManager.Instance.NextSpawnTarget);
            if (points.Length == 0)
            {
                if (pointName != null && pointName != "")
                {
                    retWorld.DirectSawnPoint = pointName;
                }
                points = retWorld.GetDirectSawnPoint();
                if (points.Length == 0)
                {
                    points = retWorld.GetSpawnPoint();
                }
            }
            int num = points.Length;
            if (num == 0)
            {
                return false;
            }

            // ランダムに選ぶ
            int indexRnd = UnityEngine.Random.Range(0, num);
            // Integer Random.Range excludes its upper bound, so each of the num points can be
            // chosen.
            point = points[indexRnd];

            //1F処理を飛ばしておいたのでリセット
            MoveManager.Instance.SetGravityUpdate(true);

            return true;
        }

        public static bool GetWorldSpawnPoint(ref Transform point, int spawn_index)
        {
            // ワールドから、スポーン先を取得
            IwSdk.Component.Gimmick.World.IW_World retWorld = IwSdk.Component.Gimmick.World.IW_World.GetWorld();
            if (retWorld == null)
            {
                return false;
            }

            // Same search order as above but without setting a direct name; an index outside the
            // found points returns false and leaves point unchanged.
            Transform[] points = retWorld.GetSpawnPoint(MoveManager.Instance.NextSpawnTarget);
            if (points.Length == 0)
            {
                points = retWorld.GetDirectSawnPoint();
                if (points.Length == 0)
                {
                    points = retWorld.GetSpawnPoint();
                }
            }

            if (0 > spawn_index || points.Length <= spawn_index)
            {
                return false;
            }

            point = points[spawn_index];

            //1F処理を飛ばしておいたのでリセット
            MoveManager.Instance.SetGravityUpdate(true);

            return true;
        }

        /// <summary>
        /// Lets MoveController reset the device camera after a warp, then stops every coroutine
        /// running on this component.
        /// </summary>
        void WarpCameraSetting()
        {
            // カメラを回転.
            MoveController.Instance.DeviceCameraSetting();

            StopAllCoroutines();
        }

        /// <summary>
        /// Spawn group name passed to IW_World.GetSpawnPoint before any other spawn lookup.
        /// </summary>
        public string NextSpawnTarget { get; set; }
    }
}

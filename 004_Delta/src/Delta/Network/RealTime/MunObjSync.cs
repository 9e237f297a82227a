/*
 * Drives one networked avatar as a Unity component. It holds the avatar's identity, visibility and
 * chair or ride-on state, and each frame it places the root transform using received data together
 * with local ground, gravity and jump handling. Update handles the timed entity refresh,
 * default-avatar creation, nearcast re-entry and pending chair-sit requests. LateUpdate runs the
 * movement chain in a fixed order: follow a ridden gimmick, ground and gravity, the navigator,
 * jump, animator parameters, chair, then emote and profile, and finally it stores prevPosition_
 * for the next frame's jump check. Awake must run first because it builds the animator parameter
 * hashes, copies movement tuning from the MoveManager singleton and registers the priority factors
 * that the send-threshold methods later change. The parallel-area helpers add the area offset to
 * positions on send and subtract it on receive.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using IwSdk.Component.RideOn;
using Delta.Avatar;
using Delta.Avatar.Animation;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Device;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Avatar;
using IwSdk.Component.Gimmick.Gadget;
using Delta.VtClient.Gimmick;
using Delta.VtClient.Gimmick.Chair;

namespace Delta.Network.RealTime
{
    public partial class MunObjSync : MonoBehaviour
    {
        #region アバターステータス
        public GameObject avatarObj;                                // アバター

        protected AvatarParameter avatarParam_;                     // アバターデータ

        protected OtherPlayer otherPlayer;                          // 他プレイヤー情報

        [SerializeField] protected Ui.World.Billboard billboard;          // 発言欄など

        [SerializeField] protected Ui.World.NamePlate namePlate;          // 名前プレートスクリプト
        [SerializeField] protected Ui.World.TextChatText textChatText;          // テキストチャット用

        private bool isMicMuted_ = true;                      // マイクをミュートしているか
        private bool isCamMuted_ = true;                      // カメラをミュートしているか

        public Action<string, int, MunObjSync> OnShowChatMessageScreen;
        #endregion

        [SerializeField] private bool privateSpeakFlag;

        #region 必要情報
        private int last_anim_hash;             // 前回のsendアニメーションのハッシュ値
        private int last_emote_id;              // 感情アニメーションID

        private int other_psylliumColor;        // サイリウムの色
        private bool last_ik_sync;
        private bool lastRaisedHandEmote;       // 挙手中かどうか
        #endregion

        private bool isMoveObjectOn;            // 動くオブジェクトに乗っているか
        // 動くオブジェクトの情報(他のプレイヤー視点)
        private Vector3 syncObjectDir = Vector3.zero;
        /// <summary>
        /// Entity ID of the gimmick being ridden. LateUpdate looks the gimmick up by this ID every
        /// frame and resets it to 0 when the lookup fails.
        /// </summary>
        private ulong syncObjectEntityId = 0;
        /// <summary>
        /// Added to the root's y when following a ridden gimmick. The avatar model is not raised by
        /// it and uses avatarObjHeightOffset instead.
        /// </summary>
        private float syncObjectHeight = 0;
        private Quaternion syncObjectRotate = Quaternion.identity;
        /// <summary>
        /// World-space camera pose copied onto avatarParam.CameraTransform on every frame spent
        /// riding a gimmick.
        /// </summary>
        private Vector3 syncCameraPos = Vector3.zero;
        private Quaternion syncCameraRotate = Quaternion.identity;

        private int avatarVersion = 0; // アバターバージョン

        private String avatarCode = "";

        private string faceIconVersion_;        //フェイスイラストVersion
        private bool defaultAvatarCreateRequest_; // デフォルトアバター生成リクエスト

        private IWPriorityFactor.Transform avatarT;
        private IWPriorityFactor.TransformParent parentFactor;

        /// <summary>
        /// Vertical distance from the root transform down to the avatar's feet. Gravity, the
        /// capsule cast and the jump code all subtract it from transform.position.y.
        /// </summary>
        private float avatarHeight_ = 1.5f;
        private float avatarStepOffset = 0.4f;
        /// <summary>
        /// Added to avatarHeight in the ground clamp inside UpdateGravity, so the feet rest this
        /// far above groundHeight.
        /// </summary>
        private float avatarSkinWidth = 0.08f;

        private Vector3 cameraPos = Vector3.zero;
        private Vector3 cameraEuler = Vector3.zero;
        private Vector3 leftHandPos = Vector3.zero;
        private Vector3 leftHandEuler = Vector3.zero;
        private Vector3 rightHandPos = Vector3.zero;
        private Vector3 rightHandEuler = Vector3.zero;
        private Vector3 leftFootPos = Vector3.zero;
        private Vector3 leftFootEuler = Vector3.zero;
        private Vector3 rightFootPos = Vector3.zero;
        private Vector3 rightFootEuler = Vector3.zero;

        private bool isInitializedAvatar_ = false;
        private bool isNamePlateActive;
        private bool isVoiceChatIconActive;
        public ulong EntityID { get; set; }
        public ENTITY_TYPE EntityType { get; set; }
        public ulong UserID { get; set; }
        public string CharacterID { get; set; }
        public string CharacterName { get; set; }

        /// <summary>
        /// Null when no avatar object is assigned. Callers must check before using the result.
        /// </summary>
        public Transform AvatarObjTransform => avatarObj != null ? avatarObj.transform : null;


        public AvatarParameter avatarParam
        {
            get { return avatarParam_; }
            protected set { avatarParam_ = value; }
        }

        /// <summary>
        /// Read-only view of the serialized privateSpeakFlag. Nothing in the code shown here writes
        /// that flag.
        /// </summary>
        public bool getPrivateSpeakFlag => privateSpeakFlag;
        public int AvatarVersion => avatarVersion;
        public string AvatarCode => avatarCode;

        public string faceIconVersion => faceIconVersion_;
        /// <summary>
        /// Reads the position held in the transform that is sent through the priority factors. It
        /// can differ from transform.position.
        /// </summary>
        public Vector3 PositionByAvatarT => avatarT.Pos;

        public float avatarHeight
        {
            get { return avatarHeight_; }
            private set { avatarHeight_ = value; }
        }

        /// <summary>
        /// Vertical offset between the root transform and the avatar model. LateUpdate uses it to
        /// place the model, and gravity, jump and the capsule cast use it to find the feet.
        /// </summary>
        public Vector3 avatarObjHeightOffset
        {
            get { return avatarObjHeightOffset_; }
            private set { avatarObjHeightOffset_ = value; }
        }
        public bool isInitializedAvatar
        {
            get { return isInitializedAvatar_; }
            set { isInitializedAvatar_ = value; }
        }

        public Vector3 RecvLastAvatarPoint => avatarNavigator_.recvLastAvatarPoint;

        private bool isAttachedObject = false;
        private GameObject attachedObject_;
        public GameObject attachedObject { get => attachedObject_; private set => attachedObject_ = value; }

        public Vector3 recvAvatarLocalPos { get => recvAvatarLocalPos_; private set => recvAvatarLocalPos_ = value; }
        public Quaternion recvAvatarLocalRot { get => recvAvatarLocalRot_; private set => recvAvatarLocalRot_ = value; }

        public bool IsAttachedObject => isAttachedObject;

        private bool loadingAvatar_ = false;
        public bool loadingAvatar
        {
            get { return loadingAvatar_; }
            set { loadingAvatar_ = value; }
        }

        private float updateEntityNotificationTimer_;

        /// <summary>
        /// Public flag with no logic attached in the code shown here.
        /// </summary>
        public bool QueueingAvatar { get; set; }

        /// <summary>
        /// Awake fills this with every NearcastType whose value is below MAX_.
        /// </summary>
        private List<NearcastType> ignoreSelfNearcastTypes_;

        public KeyStacker disabledOtherPlayerUpdateStacker => disabledOtherPlayerUpdateStacker_;

        /// <summary>
        /// Static delegates, so a single handler is shared by every instance of this component.
        /// </summary>
        public static NearcastDelegate OnNearcast;
        public static UserUnicastDelegate OnUserUnicast;

        private Quaternion recvCameraRot_;
        public Quaternion recvCameraRot { get => recvCameraRot_; set => recvCameraRot_ = value; }

        /// <summary>
        /// Period of the entity refresh in Update. The timer must go strictly past this value
        /// before the refresh fires.
        /// </summary>
        private const float UpdateEntityNotificationTimeSec = 1.0f;

        public bool isGrounded { get => isGrounded_; private set => isGrounded_ = value; }
        public Vector3 avatarModelPos { get => avatarModelPos_; set => avatarModelPos_ = value; }

        /// <summary>
        /// True when the avatar is neither grounded nor jumping. Gravity uses it to decide whether
        /// a ground clamp counts as landing.
        /// </summary>
        public bool IsFalling => !avatarJumpProcess.IsJumping && !isGrounded;
        public bool IsJumping => avatarJumpProcess.IsJumping;
        public bool IsGrounded => isGrounded;
        private float moveSpeed = 0;                          // 自分の移動速度*
        private float runSpeed = 0;                           // 自分の走る時の速度*
        private float groundHeight = 0;                       // 常時取ってくる着地点
        private Vector3 groundPos;
        private Vector3 avatarModelPos_;
        private bool requestSitChair_ = false;
        private bool requestOnChair_ = false;
        public bool requestSitChair => requestSitChair_;
        public bool requestOnChair => requestOnChair_;
        /// <summary>
        /// Clears only the sit request. requestOnChair_ keeps its value.
        /// </summary>
        public void ResetRequest() { requestSitChair_ = false; }
        private bool isOnChair_ = false;
        public bool isOnChair { get => isOnChair_; set => isOnChair_ = value; }

        private int isOnChairParamIndex = 0;
        private bool isPlayerInvisible = false;
        /// <summary>
        /// Setting this moves every SkinnedMeshRenderer and MeshRenderer under avatarObj onto
        /// either the "Delta_PlayerInvisible" layer or "Default". Making the avatar visible
        /// therefore overwrites any other layer those renderer objects had.
        /// </summary>
        private bool IsPlayerInvisible
        {
            get => isPlayerInvisible;
            set
            {
                // If avatarObj is null only the flag is stored. The layers of an avatar assigned
                // later are not touched by this setter.
                if(avatarObj)
                {
                    if(value)
                    {
                        foreach(SkinnedMeshRenderer renderer in avatarObj.GetComponentsInChildren<SkinnedMeshRenderer>())
                        {
                            renderer.gameObject.layer = LayerMask.NameToLayer("Delta_PlayerInvisible");
                        }
                        foreach (MeshRenderer renderer in avatarObj.GetComponentsInChildren<MeshRenderer>())
                        {
                            renderer.gameObject.layer = LayerMask.NameToLayer("Delta_PlayerInvisible");
                        }
                    }
                    else
                    {
                        foreach(SkinnedMeshRenderer renderer in avatarObj.GetComponentsInChildren<SkinnedMeshRenderer>())
                        {
                            renderer.gameObject.layer = LayerMask.NameToLayer("Default");
                        }
                        foreach (MeshRenderer renderer in avatarObj.GetComponentsInChildren<MeshRenderer>())
                        {
                            renderer.gameObject.layer = LayerMask.NameToLayer("Default");
                        }
                    }

                }
                isPlayerInvisible = value;
            }
        }        // 椅子に座るアニメーション再生のために必要なもの
        /// <summary>
        /// Chair the avatar is near, used for the sit animation. It is set from outside through the
        /// public property below.
        /// </summary>
        private IW_Chair nearbyChair_;
        private bool requestUpdateNearbyChair_ = false;
        public IW_Chair nearbyChair { get => nearbyChair_;  set => nearbyChair_ = value; }
        public bool requestUpdateNearbyChair { get => requestUpdateNearbyChair_;  set => requestUpdateNearbyChair_ = value; }

        private IW_AvatarCustom avatarCustom;
        private LocalChairManager chairMgr;

        [SerializeField] private GameObject OtherSmallProfile;
        private GameObject TargetOtherSmallProfile;

        public bool sendCameraPosEnabled { get => sendCameraPosEnabled_; set=> sendCameraPosEnabled_ = value; }
        public bool sendCameraRotEnabled { get => sendCameraRotEnabled_;  set=> sendCameraRotEnabled_ = value; }

        private bool isColliderSet = false;

        //------- 新方式移動の各パラメータハッシュ値 -------//
        private int entityQueryCounter_;
        /// <summary>
        /// Update resets this counter once per refresh period and sends an AVATAR_TRANSFORM
        /// nearcast if the counter was above zero.
        /// </summary>
        public int entityQueryCounter { get => entityQueryCounter_;  set => entityQueryCounter_ = value; }

        private int moveDirParamIndex;
        private int runParamIndex;
        private int fallParamIndex;
        private int jumpParamIndex;

        /// <summary>
        /// When this is set, Update calls IWEntityQuery.InsideNearcast once, and only while
        /// otherPlayer reports the Inside nearcast position.
        /// </summary>
        private bool updateInsideNearcastFlag_ = false;

        private bool receivedInitData_ = false;
        public bool receivedInitData { get => receivedInitData_;  set => receivedInitData_ = value; }

        private bool onceForceaUpdateGround_ = false;
        public bool onceForceaUpdateGround { get => onceForceaUpdateGround_;  set => onceForceaUpdateGround_ = value; }

        private bool isARSync = false;
        private DefaultAvatarCreateInfo defaultAvatarCreateInfo_;
        /// <summary>
        /// Fixed field sizes used when packing broadcast and unicast payloads. The reading code has
        /// to agree on the same sizes.
        /// </summary>
        private bool UUIDReceivedDefaultAvatarLastUpdateTime_ = false;

        #region ブロードキャスト・ユニキャスト送信時サイズ
        private const int AVATAR_BINCODE_LEN = 50;             // DefaultAvatar生成用バイナリデータ
        private const int VROID_LICENSE_ID_LEN = 50;           // VroidアバターバイナリのライセンスID
        private const int FACE_ICON_VERSION_LEN = 16;          // フェイスアイコンバージョン
        private const int AVATAR_HEIGHT_LEN = 4;               // アバター身長
        private const int MOTION_PARAMS_LEN = 16;
        private const int EMOTE_MOTION_LEN = 9;
        private const int IK_LEN = 1;
        private const int MIC_LEN = 1;                         // マイクON・OFF
        private const int CAM_LEN = 1;                         // カメラON・OFF
        private const int CAM_FLIP_LEN = 2;                    // カメラフリップ
        private const int CAM_RESOLUTION_LEN = 8;              // カメラ解像度
        private const int DEFAULTAVATAR_LASTUPDATETIME_LEN = 72; 

        private const int AR_MODE_LEN = 1;

        // ブロードキャスト
        private const int EMOTE_LEN = 64;               // 感情表現
        private const int INFO_LEN = 258;
        private const int VOICECHATSTATE_LEN = 222;
        private const int COMMUNICATION_HEART_LEN = 4;
        private const int VELOCITY_LEN = 21;            // velocity
        private const int CHAT_TEXT_LEN = 207;          // ポップアップチャット
        private const int JUMP_LEN = 12;                // ジャンプイベント
        private const int VRM_HEAD_LEN = 56;
        private const int VRM_FACERIG_BLINK_LEN = 1;    // まばたき
        private const int VRM_FACERIG_LEN = 44;
        private const int VRM_FACERIG_MOUTH_LEN = 20;
        private const int TIP_EFFECT_LEN = 256;         // プレイヤーに関するエフェクト
        private const int CAST_LEVEL_UP_LEN = 72;       // キャストレベルアップ
        private const int CHAIR_LEN = 1;                // 椅子
        private const int MOVE_SPEED_RATE_LEN = 4;      // 移動速度レート
        private const int MOVE_LR_INPUT_LEN = 4;        // 左右移動入力
        private const int CHARATCER_UUID_LEN = 64;      // キャラクターUUID
        private const int VC_CHANNELID_LEN = 200;       // ボイスチャンネルID 

        private const int LONG_LEN = 8;
        private const int INT_LEN = 4;
        private const int FLOAT_LEN = 4;
        private const int BOOL_LEN = 2;

        #endregion

        /// <summary>
        /// Changes the send threshold of one nearcast type in the priority factors. The type is
        /// identified by its ushort value, matching how Awake registered it.
        /// </summary>
        public void SetSendTimeThreshold(NearcastType type, double sendTimeThreshold)
        {
            priorityFactor.SetSendTimeThreshold((ushort)type, sendTimeThreshold);
        }
        public double GetSendTimeThreshold(NearcastType type)
        {
            return priorityFactor.GetSendTimeThreshold((ushort)type);
        }

        /// <summary>
        /// Applies one threshold to the same twelve transform, camera, hand, foot and parent types
        /// that Awake registers. Any other type keeps its own threshold.
        /// </summary>
        public void SetSendTimeThreshold(double sendTimeThreshold)
        {
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.AVATAR_TRANSFORM, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.CAMERA_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.CAMERA_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.LEFT_HAND_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.LEFT_HAND_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.RIGHT_HAND_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.RIGHT_HAND_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.LEFT_FOOT_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.LEFT_FOOT_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.RIGHT_FOOT_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.RIGHT_FOOT_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.PARENT_INFO, sendTimeThreshold);
        }

        /// <summary>
        /// Clears the ride-on sync state, hooks UpdateBillboard to Camera.onPreCull and caches
        /// animator parameter hashes so later frames can set parameters by index.
        /// </summary>
        protected virtual void Awake()
        {
            isMoveObjectOn = false;
            syncCameraPos = syncObjectDir = Vector3.zero;
            syncObjectEntityId = 0;
            syncObjectHeight = 0;
            syncCameraRotate = syncObjectRotate = Quaternion.identity;

            EntityType = ENTITY_TYPE.Unknown;

            Camera.onPreCull += UpdateBillboard;

            // 椅子用の変数を作成
            isOnChairParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.IsOnChair);

            // 新方式移動の各パラメータハッシュ値の作成
            runParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Run);
            // These hashed indices are passed to AnimationParameterManager.SetAnimationParameter
            // in UpdateJump and UpdateAnimatorParameter.
            moveDirParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.MoveDir);
            fallParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Fall);
            jumpParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Jump);

            ignoreSelfNearcastTypes_ = new List<NearcastType>();
            foreach (NearcastType val in Enum.GetValues(typeof(NearcastType)))
            {
                // Enum.GetValues returns values sorted by their numeric value, so every type
                // numbered below MAX_ is added, and MAX_ itself and anything after it are left
                // out.
                if (val == NearcastType.MAX_) break;
                ignoreSelfNearcastTypes_.Add(val);
            }

            // Needs the MoveManager singleton to exist already. The jump parameters, step offset,
            // radius, slope limit and skin width are copied from it once here.
            MoveManager moveMgr = SingletonMonoBehaviour<Device.MoveManager>.Instance;
            moveMgr.GetJumpParam(avatarJumpProcess);
            avatarStepOffset = moveMgr.GetAvatarStepOffset();
            avatarRad = moveMgr.GetAvatarRad();
            avatarSlopeLimit = moveMgr.GetAvatarSlopLimit();
            avatarSkinWidth = moveMgr.GetAvatarSkinWidth();

            // Registers the twelve synced types with the priority factors. SetSendTimeThreshold
            // can only tune types that have been registered here.
            priorityFactor.AddFactor<IWPriorityFactor.Transform>((ushort)NearcastType.AVATAR_TRANSFORM, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.CAMERA_POS, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.CAMERA_ROT, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.LEFT_HAND_POS, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.LEFT_HAND_ROT, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.RIGHT_HAND_POS, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.RIGHT_HAND_ROT, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.LEFT_FOOT_POS, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.LEFT_FOOT_ROT, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.RIGHT_FOOT_POS, 0.1f);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.RIGHT_FOOT_ROT, 0.1f);
            priorityFactor.AddFactor<IWPriorityFactor.TransformParent>((ushort)NearcastType.PARENT_INFO, 0.1f);

            // The navigator gets a reference to this component before any Update or LateUpdate
            // runs.
            avatarNavigator_.Initialize(this);

            // The name plate starts hidden.
            SetNamePlateActive(false, true);
        }

        protected virtual void Update()
        {
            // The timer is reset to zero rather than reduced by the period, so any leftover time
            // is dropped. At 60 fps, with frames of about 0.0167 s, the refresh fires on the 61st
            // frame, when the total first goes above 1.0.
            updateEntityNotificationTimer_ += Time.deltaTime;
            if (updateEntityNotificationTimer_ > UpdateEntityNotificationTimeSec)
            {
                updateEntityNotificationTimer_ = 0.0f;

                // A refresh is sent only if the counter was raised during the last period, and it
                // is sent at most once per period.
                if (entityQueryCounter_ > 0)
                {
                    entityQueryCounter_ = 0;
                    EntityNearcastwithPF(NearcastType.AVATAR_TRANSFORM, true);
                }
            }
            if (AppConfig.DefaultAvatarEnabled)
            {
                UpdateDefaultAvatarCreateInfo();
            }

            // The flag is cleared before the query, so InsideNearcast runs once for each time the
            // flag is set.
            if (otherPlayer && otherPlayer.nearcastPosition == IWClient.NearcastPosition.Inside && updateInsideNearcastFlag_)
            {
                updateInsideNearcastFlag_ = false;
                IWEntityQuery.InsideNearcast(EntityID);
            }
            // Position is pushed to the other-player data here and again in LateUpdate, after that
            // frame's movement.
            SetOtherPlayerPos(transform.position);
            // 椅子に座るアニメーションが再生されているかを判定
            if (isOnChair)
            {
                // While seated, walk states are forced back with MoveDir set to 0 and the Jump and
                // Fall bools are cleared, so the seated avatar does not stay in a locomotion pose.
                if (avatarParam && avatarParam.AnimationManager)
                {
                    AnimationManager animMgr = avatarParam.AnimationManager;
                    {
                        if (animMgr.IsCurrentState(AnimationManager.AnimationType._move_walk_front)
                        || animMgr.IsCurrentState(AnimationManager.AnimationType._move_walk_back))
                        {
                            animMgr.AvatarAnimator.SetInteger(AnimationManager.AnimationParameterType.MoveDir.ToString(), 0);
                        }
                    }
                    {
                        if (animMgr.IsCurrentState(AnimationManager.AnimationType._jump) || animMgr.IsCurrentState(AnimationManager.AnimationType._fall))
                        {
                            animMgr.AvatarAnimator.SetBool(AnimationManager.AnimationParameterType.Jump.ToString(), false);
                            animMgr.AvatarAnimator.SetBool(AnimationManager.AnimationParameterType.Fall.ToString(), false);

                        }
                    }
                }

            }

            // A sit request waits until the avatar is grounded and in idle_breath or
            // on_chair_Loop, then it is applied once through SetChairSync.
            if (requestSitChair)
            {
                if (avatarParam && avatarParam.AnimationManager)
                {
                    AnimationManager animMgr = avatarParam.AnimationManager;
                    if (isGrounded && animMgr && (animMgr.IsCurrentState(AnimationManager.AnimationType._idle_breath) || animMgr.IsCurrentState(AnimationManager.AnimationType._on_chair_Loop)))
                    {
                        requestSitChair_ = false;
                        SetChairSync(requestOnChair_);
                    }

                }
                else
                {
                    // Without an animation manager the request is dropped. It is not kept for a
                    // later frame.
                    requestSitChair_ = false;
                }
            }
        }

        /// <summary>
        /// Resolves the ride-on target by serial ID, then either parents the avatar to the target
        /// or restores it through OtherAvatarManager.
        /// </summary>
        private void ChangeMoveObjectOn(bool isOn, uint serialId)
        {
            var target = IW_BridgeGimmick.instance.RideOnTargetList.FirstOrDefault(o => serialId == o.SerialId);
            // An unknown serial ID changes nothing, and attachedObject keeps its previous value.
            if (target == null) return;
            
            if (isOn)
            {
                attachedObject = target.gameObject;
                
                SingletonMonoBehaviour<Delta.Avatar.OtherAvatarManager>.Instance.
                ParentChangeByEntityId(target.gameObject,EntityID);
            }
            else
            {
                attachedObject = null;
                
                SingletonMonoBehaviour<Delta.Avatar.OtherAvatarManager>.Instance.
                RestoreByEndityId(EntityID);
            }
        }

        /// <summary>
        /// Runs after Update so the received motion and local physics settle in a fixed order each
        /// frame. Several later steps read values produced by the earlier ones.
        /// </summary>
        public void LateUpdate()
        {
            if(isMoveObjectOn)
            {
                // The ridden gimmick is looked up again every frame by entity ID instead of
                // keeping a reference, so a destroyed gimmick simply ends the ride.
                IW_GimmickSynchronize sync = IW_GimmickSynchronize.GetSynchronizeByEntityID(syncObjectEntityId);
                if(sync != null)
                {
                    if(sync.gameObject != null)
                    {
                        // The root goes to the gimmick position plus syncObjectDir, raised by
                        // syncObjectHeight. For example, a gimmick at (10,0,0) with dir (1,0,0)
                        // and height 1.5 puts the root at (11,1.5,0), and with a model offset of
                        // (0,0.2,0) the avatar model goes to (11,0.2,0).
                        Vector3 off = sync.transform.position + syncObjectDir;
                        Vector3 pos = off;
                        pos.y += syncObjectHeight;
                        transform.position = pos;
                        transform.rotation = syncObjectRotate;
                        if(avatarObj != null)
                        {
                            avatarObj.transform.position = off + avatarObjHeightOffset;
                            avatarObj.transform.rotation = syncObjectRotate;
                        }
                    }
                    if (avatarParam && avatarParam.CameraTransform)
                    {
                        avatarParam.CameraTransform.position = syncCameraPos;
                        avatarParam.CameraTransform.rotation = syncCameraRotate;
                    }
                }
                else
                {
                    // The gimmick is gone, so riding stops and normal movement takes over from
                    // this frame on.
                    syncObjectEntityId = 0;
                    isMoveObjectOn = false;
                }
            }
            // Ground height is updated before gravity uses it.
            UpdateGroundHeight();
            UpdateGravity();

            // The navigator applies the received movement after gravity and before the jump step.
            avatarNavigator_.Update();

            UpdateJump();
            UpdateAnimatorParameter();
            UpdateOnChair();

            SetOtherPlayerPos(transform.position);
            SetARFaceRigging();
            // UpdateGroundHeight runs a second time, after this frame's movement steps.
            UpdateGroundHeight();

            UpdateEmote();

            UpdateOtherSmallProfile();

            // Stored last, so UpdateJump on the next frame sees the whole displacement of one
            // frame.
            prevPosition_ = transform.position;
        }

        /// <summary>
        /// Casts a sphere of avatarRad from near the feet along the given direction and returns the
        /// nearest hit.
        /// </summary>
        private bool AvatarCupsuleCast(Vector3 direction, out RaycastHit hit,Vector3 offset, float distance = -1)
        {
            // The feet position is the root lowered by avatarHeight and shifted by the model
            // offset. With root y 10, height 1.5 and offset y 0.2 it comes to 8.7.
            Vector3 pos = transform.position - Vector3.up * avatarHeight + avatarObjHeightOffset;
            Vector3 aimingPos = avatarNavigator_.GetAimingPos();
            // The navigator's aiming point is lowered by height plus offset. An aiming y of 11
            // becomes 9.3, which is above 8.7, so the cast starts from 9.3.
            aimingPos.y -= (Vector3.up * avatarHeight + avatarObjHeightOffset).y;

            if (aimingPos.y > pos.y)
            {
                pos.y = aimingPos.y;
            }
            // Raising the start by the sphere radius keeps the bottom of the sphere at the feet
            // height.
            var offsetPos = Vector3.up * avatarRad;
            Vector3 start = pos + offsetPos + offset;

            // The UI, Delta_Player and Delta_NotGround layers are excluded, and trigger colliders
            // are ignored.
            int mask = ~(LayerMask.GetMask("UI", "Delta_Player", "Delta_NotGround"));
            hit = new RaycastHit();
            
            // The cast length is always IWClient.FarDistance.
            var castResult = Physics.SphereCastAll(start, avatarRad, direction, IWClient.FarDistance, mask, QueryTriggerInteraction.Ignore);

            // No hit at all returns false, and hit is left at its default value.
            if (castResult.Length == 0)
            {                
                return false;
            }

            var nearestIndex = -1;
            float nnearest = 999999;
            for (int i = 0; i < castResult.Length; i++)
            {
                var hitInfo = castResult[i];

                // Hits at distance 0, which are colliders already overlapping the sphere at its
                // start, are skipped when looking for the nearest hit.
                if ((0 < hitInfo.distance) && hitInfo.distance < nnearest)
                {
                    nearestIndex = i;
                    nnearest = hitInfo.distance;
                }
            }
            if (nearestIndex >= 0)
            {
                hit = castResult[nearestIndex];
            }

            // Returns true whenever the cast found anything. If every hit had distance 0, hit is
            // still the default RaycastHit.
            return true;
        }

        /// <summary>
        /// Returns parallelRoomNum only when the current event area is parallel and room-allow data
        /// exists. In every other case it returns 0.
        /// </summary>
        public int GetParallelId()
        {
            int parallelRoomNum = 0;
            if (SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo != null
                && SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel
                && SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData != null)
            {
                parallelRoomNum = SingletonMonoBehaviour<MoveManager>.Instance?.roomAllowData?.parallelRoomNum ?? 0;
            }
            return parallelRoomNum;
        }
        /// <summary>
        /// False when there is no RoomInfoManager instance, so the Instance lookup is never reached
        /// in that case.
        /// </summary>
        public bool IsParallelStaff()
        {
            return SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsParallelStaff(this.CharacterID);
        }
        /// <summary>
        /// In a parallel area, for non-staff players, adds the area offset to outgoing positions
        /// and subtracts it from incoming ones, so a send followed by a receive gives back the same
        /// value. Staff, and any area that is not parallel, pass through unchanged.
        /// </summary>
        public Vector3 AdjustAreaDist(Vector3 pos, bool isSend)
        {
            if (SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo != null
                && SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel
                && IsParallelStaff() == false)
            {
                if (isSend)
                {
                    pos += SingletonMonoBehaviour<MoveManager>.Instance.GetAreaDist();
                }
                else
                {
                    pos -= SingletonMonoBehaviour<MoveManager>.Instance.GetAreaDist();
                }
            }

            return pos;
        }

        #region ジャンプ

        /// <summary>
        /// Consumes queued jump start points, then steps the active jump and moves the
        /// CharacterController.
        /// </summary>
        private void UpdateJump()
        {
            if (avatarObj == null)
                return;
            // A queued start is handled only while the avatar is grounded, not already jumping and
            // not seated. Otherwise it stays in the queue.
            if (jumpStartPositions_.Count > 0 && isGrounded && !avatarJumpProcess.IsJumping && !isOnChair)
            {
                Vector3 startPos = jumpStartPositions_[0];
                bool shouldJump = false;
                // Only horizontal components are compared, so height differences do not change the
                // decision.
                Vector3 diff = transform.position - prevPosition_;
                Vector3 dirFromJumpStartPos = startPos - transform.position;

                diff.y = 0;
                dirFromJumpStartPos.y = 0;

                // The jump fires if the avatar moved away from the start point this frame. For
                // example, with the start at x=5, prev x 5.5 and now x 6, the direction is -1 and
                // the movement is +0.5, so the dot product is below 0.
                if (diff.magnitude > 0)
                {
                    if (Vector3.Dot(diff.normalized, dirFromJumpStartPos.normalized) < 0)
                    {
                        shouldJump = true;
                    }
                }
                else
                {
                    // An avatar that did not move this frame jumps at once, because it will not
                    // get any closer to the start point.
                    shouldJump = true;
                }

                // Within 0.3 horizontally the avatar always jumps. For example, at x 4.8 with the
                // start at 5 the distance is 0.2.
                if (dirFromJumpStartPos.magnitude < 0.3f)
                {
                    shouldJump = true;
                }

                if (shouldJump)
                {
                    // The jump uses the recorded start height, not the current height.
                    avatarJumpProcess.Jump(startPos.y);
                    AnimationParameterManager animParamMgr = avatarParam?.AnimationManager?.AnimationParamMgr;
                    if (animParamMgr != null)
                    {
                        animParamMgr.SetAnimationParameter(jumpParamIndex, true, null);
                    }
                    isGrounded = false;
                    // The queue entry is removed only when a jump actually starts.
                    jumpStartPositions_.RemoveAt(0);
                }
                // This returns even when no jump started, so the active-jump processing below is
                // skipped on that frame.
                return;
            }

            // The ceiling-hit flag is only carried while a jump continues. It is cleared whenever
            // no jump is active.
            if (!avatarJumpProcess.IsJumping)
            {
                isControllerHit = false;
            }

            // Changes the controller shape when the jumping state changes.
            AvatarControlSet(avatarJumpProcess.IsJumping);

            if (!avatarJumpProcess.IsJumping)
                return;
            IKController ikController = avatarParam?.IKController;
            Vector3 ajustAmount = Vector3.zero;
            // The jump step is given the feet y, the IK controller and last frame's ceiling-hit
            // flag, and it writes the movement to apply into ajustAmount.
            avatarJumpProcess.Processing(ref ajustAmount, base.transform.position.y - avatarHeight + avatarObjHeightOffset.y, ikController, isControllerHit);
            if (avatarControl)
            {
                // The flag is set only when the collision flags are exactly Above. A hit above
                // combined with a side hit does not count.
                CollisionFlags flag = avatarControl.Move(ajustAmount);
                isControllerHit = flag == CollisionFlags.Above;
            }
        }

        /// <summary>
        /// Acts only when the jumping state changes. It stores the idle collider shape on takeoff
        /// and restores it on landing.
        /// </summary>
        private void AvatarControlSet(bool isJump)
        {
            // With no controller nothing happens, and isAvatarControlSet keeps its old value.
            if (avatarControl == null) return;
            if (isJump == isAvatarControlSet) return;
            
            isAvatarControlSet = isJump;

            if (isAvatarControlSet)
            {
                //アバターのコライダー設定
                idleCenter = avatarControl.center;
                idleHeight = avatarControl.height;
                // The jump capsule is based on the box collider. A box height of 1.6 gives center
                // (0,-0.8,0) and height 1.92.
                avatarControl.center = new Vector3(0, -(boxcollider.size.y / 2.0f), 0);
                avatarControl.height = boxcollider.size.y * 1.2f;
            }
            else
            {
                avatarControl.center = idleCenter;
                avatarControl.height = idleHeight;
            }
        }
        #endregion

        #region 重力処理

        /// <summary>
        /// Public getter for chairDis_. Only this component can set it.
        /// </summary>
        public float chairDis { get => chairDis_;
            private set => chairDis_ = value;
        } //椅子とアバターの差異

        private CharacterController avatarControl;
        /// <summary>
        /// Carried from one frame to the next and passed to the jump process.
        /// </summary>
        private bool isControllerHit;
        private bool isAvatarControlSet;
        private Vector3 idleCenter;
        private float idleHeight;

        private float chairDis_ = 0;

        private bool isChairEmote = false;
        private Bounds boundbox;
        private BoxCollider boxcollider;
        private const float ParentInfoSyncAddValueTime = 2.0f;
        private float parentInfoSyncAddValueTimer_ = 0;
        private const float TransformSyncAddValueTime = 2.0f;
        private float transformSyncAddValueTimer_ = 0;
        private bool isReadyToCreateCharacter_ = false;
        private byte[] m_MotionParamData = null;
        private const float worldLowestPoint = float.NegativeInfinity;

        /// <summary>
        /// Applies the gravity step to the root, then stops it from dropping below groundHeight
        /// plus the feet clearance.
        /// </summary>
        private void UpdateGravity()
        {
            // Does nothing when gravity is disabled or there is no avatar object.
            if (!isGracityEnable || avatarObj == null)
                return;
            {
                Vector3 pos = transform.position;
                avatarGravityProcess.Processing(ref pos, (IsFalling));
                // The clearance is height plus skin width plus the model offset. With 1.5, 0.08
                // and 0 that is 1.58, so with groundHeight 2 a y of 3.5 (bottom 1.92) is pushed up
                // to 3.58.
                if (pos.y - (avatarHeight + avatarSkinWidth + avatarObjHeightOffset.y) < groundHeight)
                {
                    // Being clamped counts as landing only while falling. During a jump the
                    // position is clamped but isGrounded stays unchanged.
                    pos.y = groundHeight + (avatarHeight + avatarSkinWidth + avatarObjHeightOffset.y);
                    if (IsFalling)
                        isGrounded = true;
                }
                else
                {
                    // Any position above the clamp line counts as airborne, which is the state
                    // that makes IsFalling true once no jump is active.
                    isGrounded = false;
                }
                transform.position = pos;
                return;
            }
        }
        #endregion

        /// <summary>
        /// Updates visibility while the avatar is hidden, then sets the Fall and Jump animator
        /// parameters.
        /// </summary>
        private void UpdateAnimatorParameter()
        {
            // Visibility is checked only while the avatar is hidden.
            if(IsPlayerInvisible)
            {
                AnimationManager animMgr = avatarParam?.AnimationManager;
                if (animMgr == null)
                    return;
                // Reaching the chair loop during a chair request makes the avatar visible again.
                if (requestOnChair_ && animMgr.IsCurrentState(AnimationManager.AnimationType._on_chair_Loop))
                {
                    IsPlayerInvisible = false;
                }
                // A raised-hands state overrides the chair check above. The avatar stays hidden
                // until the Emote state on layer 0 reaches 70% of its normalized time.
                if(animMgr.raisedHandsEnable)
                {
                    IsPlayerInvisible = true;
                    var animInfo = animMgr.AvatarAnimator.GetCurrentAnimatorStateInfo(0);
                    if(animInfo.IsName("Emote") && animInfo.normalizedTime >= 0.7f)
                    {
                        IsPlayerInvisible = false;
                    }
                }

            }
            // Without a parameter manager the Fall and Jump parameters are not updated this frame.
            AnimationParameterManager animParamMgr = avatarParam?.AnimationManager?.AnimationParamMgr;
            if (animParamMgr == null)
                return;

            // Fall and Jump are set from local state, with the navigator's received values passed
            // along with them.
            animParamMgr.SetAnimationParameter(fallParamIndex, IsFalling, avatarNavigator_.animationParameterFall);
            animParamMgr.SetAnimationParameter(jumpParamIndex, avatarJumpProcess.IsJumping, avatarNavigator_.animationParameterJump);
           
        }

        /// <summary>
        /// Builds a debug text of the aiming point, ground, interpolated direction, model position,
        /// transform position and grounded flag.
        /// </summary>
        private string DevelopString()
        {
            return
                avatarNavigator_.GetAimingPos() + "通信取得位置\n" +
                groundPos + "地面\n" +
                avatarNavigator_.recvAvatarPosDirection + "補間向き\n" +
                avatarModelPos + "アバターモデル位置\n" +
                transform.position + "Transform位置"
                + isGrounded + " isground";
        }
    }
}

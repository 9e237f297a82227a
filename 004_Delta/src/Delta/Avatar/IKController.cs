/*
 * Applies humanoid IK to an avatar from Unity's OnAnimatorIK callback. When AvatarParameter.IKSync
 * is off, only the stored body offset and the head look-at are applied. When it is on, hand and
 * foot goals from AvatarParameter are pinned, the look-at is set, and feet are placed on ground
 * found by downward raycasts, which can lower the body. The look-at point comes from UpdateLookAt,
 * run on Cinemachine's camera-updated event for the local player on PC or smartphone and on each
 * IK pass otherwise; Initialize must run first.
 */
using System;
using Cinemachine;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using Delta.VtClient;
using UnityEngine;

namespace Delta.Avatar
{
    /// <summary>
    /// IKによる体の頭の向きの調整
    /// </summary>
    public class IKController : MonoBehaviour
    {
        [SerializeField,Range(0f, 1f)] private float lookTotalWeight = 0.9f;
        [SerializeField,Range(0f, 1f)] private float bodyWeight = 0.15f;
        [SerializeField,Range(0f, 1f)] private float headWeight = 0.75f;
        [SerializeField,Range(0f, 1f)] private float eyeWeight = 1f;

        public AvatarParameter avatarParam { get; set; }

        [Header("FootIK")]
        [SerializeField] private bool isFootIK = true;
        /// <summary>
        /// Height added above each foot ray's hit point when placing a foot; replaced from
        /// MoveManager while the idle foot update below runs.
        /// </summary>
        private float footPosY_ = 0.1f;
        /// <summary>
        /// Last downward body shift from foot placement, also re-added on passes where IKSync is
        /// off.
        /// </summary>
        private Vector3 nonIKBodyPos = Vector3.zero;

        public const string PLAYER_LAYER = "Delta_Player";
        /// <summary>
        /// All layers except Delta_Player, so foot rays pass through avatars.
        /// </summary>
        private int playerLayerMask_;

        private static readonly float FOOT_DISTANCE_MAX = 0.55f;
        private static readonly string RIGHT_FOOT_WEIGHT = "RightFootWeight";
        private static readonly string LEFT_FOOT_WEIGHT = "LeftFootWeight";
        /// <summary>
        /// Compared with squared movement, so a foot must move more than about 0.1 units before its
        /// ray is cast again.
        /// </summary>
        private const float InvalidFootDistance = 0.010000001f;
        /// <summary>
        /// Skips foot placement for one IK pass; cleared at the end of HumanoidIKAnimation.
        /// </summary>
        public bool onceDisableFootIK = false;
        public static bool updateFootPosEnabled = false;
        public bool updateFootPos = false;
        /// <summary>
        /// When set, every other player's look-at points along its avatar's forward.
        /// </summary>
        public static bool forceOtherPlayerToLookAtForward = false;

        public Vector3 LookatPos { get => lookAtPos; }
        private Vector3 lookAtPos;
        /// <summary>
        /// True once subscribed to the camera event: it suppresses the per-pass UpdateLookAt and
        /// tells OnDestroy to unsubscribe.
        /// </summary>
        private bool isUpdateLookAtFromCinemachineEvent;

        private bool isOtherPlayer;
        private MunObjSync syncObj;

        /// <summary>
        /// float.MaxValue starting points make the first difference overflow to an infinite squared
        /// length, so both feet are raycast on the first pass.
        /// </summary>
        private Vector3 rightPosPrev_ = new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);
        private Vector3 leftPosPrev_ = new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);
        /// <summary>
        /// Set to MaxValue after any recast, and to the clamped foot height gap when both rays hit.
        /// If that gap is 0, the placement block is skipped until a foot moves far enough to
        /// recast.
        /// </summary>
        private float distancePrev_ = float.MaxValue;
        private const float lookAtVecLen = 3.0f;

        /// <summary>
        /// Counts idle passes that meet every condition; on the fifth, updateFootPos is cleared.
        /// </summary>
        private int updateFootPosEnabledCounter_ = 0;
        /// <summary>
        /// Whether the latest ray for each foot hit; the cached hit is reused while no recast
        /// happens.
        /// </summary>
        private bool validLeftFootRay_ = false;
        private bool validRightFootRay_ = false;
        private RaycastHit leftFootRay_;
        private RaycastHit rightFootRay_;

        /// <summary>
        /// Must run before the IK callbacks do any work, since it fills avatarParam and the layer
        /// mask.
        /// </summary>
        public void Initialize()
        {
            playerLayerMask_ = ~(1 << LayerMask.NameToLayer( PLAYER_LAYER ) );

            this.avatarParam = this.gameObject.GetComponent<AvatarParameter>();

            this.lookAtPos = this.transform.forward;

            this.isOtherPlayer = this.GetComponentInParent<OtherPlayer>() != null;

            // The local player on PC or smartphone follows the camera event, and other devices
            // compute the look-at in the IK pass. Other players instead keep their parent
            // MunObjSync for jump, fall and height data.
            if(!isOtherPlayer)
            {
                var device = SingletonMonoBehaviour<DeviceTypeManager>.Instance.device;
                if(device == DeviceTypeManager.Device.Pc || device == DeviceTypeManager.Device.Smartphone)
                {
                    CinemachineCore.CameraUpdatedEvent.AddListener(UpdateLookAt);
                    this.isUpdateLookAtFromCinemachineEvent = true;
                }
            }else
            {
                this.syncObj = GetComponentInParent<MunObjSync>();
            }
        }

        /// <summary>
        /// Points one unit in front of the head bone; the next UpdateLookAt overwrites it.
        /// </summary>
        public void SetLookAtPosHead()
        {
            var animator = this.gameObject.GetComponentInChildren<Animator>();
            if(animator != null)
            {
                var headBone = animator.GetBoneTransform(HumanBodyBones.Head);
                if(headBone != null)
                {
                    this.lookAtPos = headBone.position + this.transform.forward;
                }
            }
        }

        /// <summary>
        /// The Cinemachine event is static, so the listener is removed to stop calls into a
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if(this.isUpdateLookAtFromCinemachineEvent)
            {
                CinemachineCore.CameraUpdatedEvent.RemoveListener(UpdateLookAt);
            }
        }

        private void OnAnimatorIK()
        {
            if( ! this.avatarParam )
                return;

            if ( !this.avatarParam.AnimationManager )
                return;
            
            // Without IKSync, no limb goals or foot placement are set; only the stored body offset
            // and the look-at are applied.
            if(!this.avatarParam.IKSync)
            {
                // IKが無効な時にボディーアニメーションが暗黙的に加算する移動量分を補正する
                this.avatarParam.AnimationManager.AvatarAnimator.bodyPosition += this.nonIKBodyPos;

                // IKが無効でも正確な場所を向くように定義上の親子関係にない者も補正
                var animator = this.avatarParam.AnimationManager.AvatarAnimator;
                if(animator != null)
                {
                    if(!isUpdateLookAtFromCinemachineEvent)
                    {
                        UpdateLookAt();
                    }
                    animator.SetLookAtWeight(lookTotalWeight, bodyWeight, headWeight, eyeWeight);
                    animator.SetLookAtPosition(this.LookatPos);
                }
                return;
            }
            HumanoidIKAnimation();
        }

        /// <summary>
        /// Clamps to 0..1 because the weights come from animator float parameters, e.g. 1.2 becomes
        /// 1.
        /// </summary>
        private void SetIkWeight(AvatarIKGoal goal, float posWeight, float rotWeight)
        {
            this.avatarParam.AnimationManager.AvatarAnimator.SetIKPositionWeight(goal, Mathf.Clamp(posWeight, 0, 1));
            this.avatarParam.AnimationManager.AvatarAnimator.SetIKRotationWeight(goal, Mathf.Clamp(rotWeight, 0, 1));
        }
        
        /// <summary>
        /// With isAddIKPosition, pos is an offset added to the current goal position; every call
        /// here passes false.
        /// </summary>
        private void SetIk(AvatarIKGoal goal, Vector3 pos, Quaternion rot, bool isAddIKPosition = false)
        {
            if (isAddIKPosition)
            {
                pos += this.avatarParam.AnimationManager.AvatarAnimator.GetIKPosition(goal);
            }
            
            this.avatarParam.AnimationManager.AvatarAnimator.SetIKPosition(goal, pos);
            this.avatarParam.AnimationManager.AvatarAnimator.SetIKRotation(goal, rot);
        }

        /// <summary>
        /// IKによる手足と視線の制御
        /// </summary>
        private void HumanoidIKAnimation()
        {

            // Each limb with an active target is pinned at full weight. Inactive limbs keep the
            // animation, and the feet may still be placed by the ground rays below.
            Animator avatarAnim = this.avatarParam.AnimationManager.AvatarAnimator;

            if (this.avatarParam.RHand.active)
            {
                avatarAnim.SetIKPositionWeight(AvatarIKGoal.RightHand, 1.0f);
                avatarAnim.SetIKRotationWeight(AvatarIKGoal.RightHand, 1.0f);
                avatarAnim.SetIKPosition(AvatarIKGoal.RightHand, this.avatarParam.RHand.position);
                avatarAnim.SetIKRotation(AvatarIKGoal.RightHand, this.avatarParam.RHand.rotation);
            }

            if (this.avatarParam.LHand.active)
            {
                avatarAnim.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1.0f);
                avatarAnim.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1.0f);
                avatarAnim.SetIKPosition(AvatarIKGoal.LeftHand, this.avatarParam.LHand.position);
                avatarAnim.SetIKRotation(AvatarIKGoal.LeftHand, this.avatarParam.LHand.rotation);
            }

            if (this.avatarParam.RFoot.active)
            {
                avatarAnim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1.0f);
                avatarAnim.SetIKRotationWeight(AvatarIKGoal.RightFoot, 1.0f);
                avatarAnim.SetIKPosition(AvatarIKGoal.RightFoot, this.avatarParam.RFoot.position);
                avatarAnim.SetIKRotation(AvatarIKGoal.RightFoot, this.avatarParam.RFoot.rotation);
            }

            if (this.avatarParam.LFoot.active)
            {
                avatarAnim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1.0f);
                avatarAnim.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 1.0f);
                avatarAnim.SetIKPosition(AvatarIKGoal.LeftFoot, this.avatarParam.LFoot.position);
                avatarAnim.SetIKRotation(AvatarIKGoal.LeftFoot, this.avatarParam.LFoot.rotation);
            }

            // Attached avatars skip look-at and foot placement, and this early return also leaves
            // onceDisableFootIK set.
            if(this.syncObj != null && this.syncObj.IsAttachedObject)
            {
                return;
            }

            if(!isUpdateLookAtFromCinemachineEvent)
            {
                UpdateLookAt();
            }
            // 見る
            avatarAnim.SetLookAtWeight(lookTotalWeight, bodyWeight, headWeight, eyeWeight);
            avatarAnim.SetLookAtPosition(this.LookatPos);

            // _idle_breathにいるとき、一定時間でfalseにする
            if (updateFootPosEnabled && updateFootPos && this.avatarParam.AnimationManager != null && this.avatarParam.AnimationManager.IsCurrentState(AnimationManager.AnimationType._idle_breath)) {
                // Refreshes the foot lift only while idle and while both the global and per-avatar
                // switches are on.
                this.footPosY_ = SingletonMonoBehaviour<MoveManager>.Instance.GetFootPosY(avatarAnim);

                AnimatorStateInfo stateInfo = avatarAnim.GetCurrentAnimatorStateInfo(0);
                float progress = stateInfo.normalizedTime;

                bool isJumping = false;
                bool isFalling = false;

                if (this.syncObj != null)
                {
                    isJumping = this.syncObj.IsJumping;
                    isFalling = this.syncObj.IsFalling;
                }
                else
                {
                    isJumping = SingletonMonoBehaviour<MoveManager>.Instance.IsJumping;
                    isFalling = SingletonMonoBehaviour<MoveManager>.Instance.IsFalling;
                }

                // Counts only when grounded, past half of the idle clip, with a low foot lift and
                // the fade-in finished.
                if (!isJumping && !isFalling && progress > 0.5f && this.footPosY_ < 0.2f && SingletonMonoBehaviour<IW_Bridge>.Instance.isFadeinFinishedEvent)
                {
                    if (++this.updateFootPosEnabledCounter_ > 4)
                    {
                        this.updateFootPos = false;
                    }
                }
            }

            if (this.isFootIK && !this.onceDisableFootIK)
            {
                Vector3 rightPos = avatarAnim.GetBoneTransform(HumanBodyBones.RightFoot).position;
                Vector3 leftPos = avatarAnim.GetBoneTransform(HumanBodyBones.LeftFoot).position;

                Vector3 diffR = rightPos - rightPosPrev_;
                Vector3 diffL = leftPos - leftPosPrev_;

                // Rays are recast only after a foot moves; otherwise the cached hit is reused. A
                // valid flag records whether that foot's latest ray hit.
                if (diffR.sqrMagnitude > InvalidFootDistance)
                {
                    validRightFootRay_ = false;
                    // Cast down from 0.3 above the foot with no length limit, ignoring triggers
                    // and the player layer.
                    if (Physics.Raycast(rightPos + Vector3.up * 0.3f, Vector3.down, out rightFootRay_, float.MaxValue, playerLayerMask_, QueryTriggerInteraction.Ignore))
                    {
                        validRightFootRay_ = true;
                    }
                    rightPosPrev_ = rightPos;
                    this.distancePrev_ = float.MaxValue;
                }

                if (diffL.sqrMagnitude > InvalidFootDistance)
                {
                    validLeftFootRay_ = false;
                    if (Physics.Raycast(leftPos + Vector3.up * 0.3f, Vector3.down, out leftFootRay_, float.MaxValue, playerLayerMask_, QueryTriggerInteraction.Ignore))
                    {
                        validLeftFootRay_ = true;
                    }
                    leftPosPrev_ = leftPos;
                    this.distancePrev_ = float.MaxValue;
                }

                if(distancePrev_ > 0f)
                {
                    if (validRightFootRay_)
                    {
                        float weight = avatarAnim.GetFloat(RIGHT_FOOT_WEIGHT);

                        // Tilts the avatar rotation so its up axis matches the ground normal under
                        // the foot.
                        Quaternion rot = Quaternion.FromToRotation(this.transform.up, rightFootRay_.normal) * this.transform.rotation;
                        // The animator's RightFootWeight parameter lets animation curves fade foot
                        // IK in and out.
                        SetIkWeight(AvatarIKGoal.RightFoot, weight, weight);

                        SetIk(AvatarIKGoal.RightFoot, rightFootRay_.point + Vector3.up * footPosY_, rot, false);
                    }

                    if (validLeftFootRay_)
                    {
                        float weight = avatarAnim.GetFloat(LEFT_FOOT_WEIGHT);

                        Quaternion rot = Quaternion.FromToRotation(this.transform.up, leftFootRay_.normal) * this.transform.rotation;
                        SetIkWeight(AvatarIKGoal.LeftFoot, weight, weight);

                        SetIk(AvatarIKGoal.LeftFoot, leftFootRay_.point + Vector3.up * footPosY_, rot, false);
                    }

                    // With both feet on ground, the body is lowered by the height gap between the
                    // two goals so the lower foot can reach. Example: goals at y 0.3 and 0.1 lower
                    // the body by 0.2, and a 0.8 gap is capped at 0.55.
                    if (validRightFootRay_ && validLeftFootRay_)
                    {
                        // 0~0.55m
                        rightPos = avatarAnim.GetIKPosition(AvatarIKGoal.RightFoot);
                        leftPos = avatarAnim.GetIKPosition(AvatarIKGoal.LeftFoot);

                        float distance = Mathf.Abs(rightPos.y - leftPos.y);
                        distance = Mathf.Min(distance, FOOT_DISTANCE_MAX);

                        this.nonIKBodyPos = distance * Vector3.down;
                        avatarAnim.bodyPosition += this.nonIKBodyPos;

                        distancePrev_ = distance;
                    }
                }
            }

            // Cleared on each pass that reaches here, so a set flag skips only one placement.
            onceDisableFootIK = false;
        }

        /// <summary>
        /// The signature matches the camera-updated event, and the brain argument is not read.
        /// Returns early without a camera transform or animation manager, leaving the previous
        /// point.
        /// </summary>
        private void UpdateLookAt(CinemachineBrain cam = null)
        {
            if(this.avatarParam.CameraTransform == null)
            {
                return;
            }
            if(this.avatarParam.AnimationManager == null)
            {
                return;
            }
            // The local player's sync object is fetched here rather than in Initialize, and
            // fetched again while still null.
            if(syncObj == null && !isOtherPlayer){
                syncObj = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            }
            // Reading animations, and the global override for other players, aim along the
            // avatar's forward instead of the camera.
            bool forceLookAtForward = false;
            if (this.avatarParam.AnimationManager.IsReading) {
                forceLookAtForward = true;
            }
            if (isOtherPlayer && forceOtherPlayerToLookAtForward) {
                forceLookAtForward = true;
            }

            // Head height defaults to 1.5 unless the sync object reports a positive avatarHeight.
            float userHeight = 1.5f;
            if(this.syncObj != null && this.syncObj.avatarHeight > 0) {
                userHeight = this.syncObj.avatarHeight;
            }
            
            if (forceLookAtForward) {
                this.lookAtPos = UpdateLookAtForward(this.avatarParam, this.transform.position, userHeight);
            } else {
                this.lookAtPos = UpdateLookAt(this.avatarParam, this.transform.position, userHeight, isOtherPlayer, out Vector3 headPos, out Vector3 lookAtVec);
            }

        }


        /// <summary>
        /// Shared with LookAtNonHumanoid. The head is the base raised by tall. The direction is the
        /// camera transform forward for other players; otherwise it is the current camera mode's
        /// forward, with the camera transform as fallback. Example: base (0,0,0), tall 1.5 and
        /// direction (0,0,2) give lookAtVec (0,0,3) and return (0,1.5,3).
        /// </summary>
        public static Vector3 UpdateLookAt(AvatarParameter avatarParam, Vector3 basePosition, float tall, bool otherPlayer, out Vector3 headPos, out Vector3 lookAtVec)
        {
            Vector3 vec = Vector3.up * tall;
            headPos = basePosition + vec;

            Vector3 lookatVector = Vector3.forward;
            if (otherPlayer)
            {
                lookatVector = avatarParam.CameraTransform.forward;
            }
            else
            {
                var current = CameraModeManager.GetCurrentCameraModeInstance();
                lookatVector = current != null ? current.GetCameraForward() : avatarParam.CameraTransform.forward;
            }
            lookAtVec = lookatVector.normalized * lookAtVecLen;
            return headPos + lookAtVec;
        }

        /// <summary>
        /// Same construction as UpdateLookAt but along the avatar's forward, ignoring the camera
        /// direction.
        /// </summary>
        public static Vector3 UpdateLookAtForward(AvatarParameter avatarParam, Vector3 basePosition, float tall)
        {
            Vector3 vec = Vector3.up * tall;
            Vector3 headPos = basePosition + vec;
            Vector3 lookatVector = avatarParam.transform.forward;
            Vector3 lookAtVec = lookatVector.normalized * lookAtVecLen;
            return headPos + lookAtVec;
        }
    }
}

/*
 * Keeps one avatar's runtime data: IK targets for the hands and feet, a camera transform, and
 * references to its animation, emote and IK components. Initialize resets that state, then adds
 * any missing components depending on whether the child Animator is humanoid, and wires them up
 * through SetData or SetDataNotHumanoid. SetIKParam copies the local player's tracked hand and
 * foot objects from MoveManager into the four DynamicTransform values, or deactivates all of them
 * when there is no MoveController. Because DynamicTransform is a struct returned by value, every
 * setter copies it, edits the copy and writes it back.
 */
using Delta.Avatar.Animation;
using Delta.Avatar.Emote;
using Delta.Core.Utility;
using Delta.Device;
using IwSdk.Component.Gimmick.Avatar;
using UnityEngine;

namespace Delta.Avatar
{
    public class AvatarParameter : MonoBehaviour
    {
        /// <summary>
        /// Value type: reading LHand yields a copy, so changing a field on the property result
        /// alone would not update the stored value.
        /// </summary>
        public struct DynamicTransform
        {
            public bool active { get; set; }
            public Vector3 position { get; set; }
            public Quaternion rotation { get; set; }
        }
        public DynamicTransform LHand { get; set; }
        public DynamicTransform RHand { get; set; }
        public DynamicTransform LFoot { get; set; }
        public DynamicTransform RFoot { get; set; }
        public Transform CameraTransform { get; set; }
        public AnimationManager AnimationManager { get; set; }
        public EmoteManager EmoteManager { get; set; }
        public IKController IKController { get; set; }
        /// <summary>
        /// True after humanoid setup or after SetIKParam finds a MoveController; Reset and
        /// IKParamNull clear it.
        /// </summary>
        public bool IKSync { get; set; }
        public bool IsHumanoid { get; set; }

        /// <summary>
        /// With no child Animator it returns right after Reset, leaving AnimationManager and
        /// CameraTransform null. Only humanoid avatars also get an IKController.
        /// </summary>
        public void Initialize()
        {
            Reset();

            // Animatorの種類で切り替え
            Animator animator = GetComponentInChildren<Animator>();
            if (!animator) return;

            if (animator.isHuman)
            {
                if (!GetComponent<IKController>())
                {
                    gameObject.AddComponent<IKController>();
                }
                if (!GetComponent<AnimationParameterManager>())
                {
                    gameObject.AddComponent<AnimationParameterManager>();
                }
                if (!GetComponent<AnimationManager>())
                {
                    gameObject.AddComponent<AnimationManager>();
                }
                if (!GetComponent<EmoteManager>())
                {
                    gameObject.AddComponent<EmoteManager>();
                }
                // SetData must follow these AddComponent calls, since it fetches each component
                // with GetComponent and dereferences it without null checks.
                SetData();
            }
            else
            {
                if (!GetComponent<AnimationParameterManager>())
                {
                    gameObject.AddComponent<AnimationParameterManager>();
                }
                if (!GetComponent<AnimationManager>())
                {
                    gameObject.AddComponent<AnimationManager>();
                }
                if (!GetComponent<EmoteManager>())
                {
                    gameObject.AddComponent<EmoteManager>();
                }
                SetDataNotHumanoid();
            }
        }

        public void SetData()
        {
            AnimationManager = GetComponent<AnimationManager>();
            AnimationManager.AvatarAnimator = GetComponentInChildren<Animator>();

            EmoteManager = GetComponent<EmoteManager>();
            EmoteManager.animationManager = AnimationManager;
            EmoteManager.Init();

            bool isLocal = GetComponentInParent<OtherPlayer>() == null;
            EmoteManager.CorrectEmoteClip(GetComponentInChildren<IW_AvatarParameter>());

            IKController IKController = GetComponent<IKController>();
            this.IKController = IKController;
            IKController.Initialize();
            IKSync = true;
            IsHumanoid = true;
        }

        public void SetDataNotHumanoid()
        {
            AnimationManager = GetComponent<AnimationManager>();
            AnimationManager.AvatarAnimator = GetComponentInChildren<Animator>();

            EmoteManager = GetComponent<EmoteManager>();
            EmoteManager.animationManager = AnimationManager;
            EmoteManager.Init();

            bool isLocal = GetComponentInParent<OtherPlayer>() == null;
            EmoteManager.CorrectEmoteClip(GetComponentInChildren<IW_AvatarParameter>());

            // When an IW_AvatarLookAt exists and no LookAtNonHumanoid does, one is added and its
            // function assigned; if a LookAtNonHumanoid already exists, the hookup is left as it
            // is.
            if (TryGetComponent(out IW_AvatarLookAt avatarLookAt))
            {
                if (!TryGetComponent(out LookAtNonHumanoid lookAtNonHumanoid))
                {
                    LookAtNonHumanoid avatarLookAtNonHumanoid = gameObject.AddComponent<LookAtNonHumanoid>();
                    avatarLookAt.executeFunction_ = avatarLookAtNonHumanoid.ExecuteLookAtFunction;
                }
            }
            IsHumanoid = false;
        }

        public void SetCamera(Transform camTrans)
        {
            CameraTransform = camTrans;
        }

        /// <summary>
        /// Creates a new child object named CameraData under this avatar on every call and uses its
        /// transform as the camera.
        /// </summary>
        public void SetCameraMunObj()
        {
            CameraTransform = new GameObject().transform;
            CameraTransform.parent = transform;
            CameraTransform.name = "CameraData";
        }

        /// <summary>
        /// Only the hands are deactivated here; foot states, EmoteManager and IKController keep
        /// their values.
        /// </summary>
        public void Reset()
        {
            CameraTransform = null;
            AnimationManager = null;
            IKSync = false;

            NonActiveLeftHand();
            NonActiveRightHand();
        }
        /// <summary>
        /// MoveController's presence decides the mode: if it exists, the MoveManager limbs and
        /// device camera are copied, otherwise all four limbs are deactivated.
        /// </summary>
        public void SetIKParam()
        {
            var controller = SingletonMonoBehaviour<MoveController>.getInstance;
            if (controller)
            {
                IKSync = true;
                var move = SingletonMonoBehaviour<MoveManager>.Instance;
                SetHand(move.LHandObj, move.RHandObj, move.LFootObj, move.RFootObj);
                SetCamera((SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_).transform);
            }
            else
            {
                IKParamNull();
            }
        }

        /// <summary>
        /// PickedLeftHand runs first so it can reposition LHandObj before its pose is copied. A
        /// null limb transform leaves that limb's previous pose and active state unchanged.
        /// </summary>
        public void SetHand(Transform leftHand, Transform rightHand, Transform leftFoot, Transform rightFoot)
        {
            PickedLeftHand();
            if (leftHand)
            {
                SetLeftHand(leftHand.position, leftHand.rotation);
            }
            if (rightHand)
            {
                SetRightHand(rightHand.position, rightHand.rotation);
            }
            if (leftFoot)
            {
                SetLeftFoot(leftFoot.position, leftFoot.rotation);
            }
            if (rightFoot)
            {
                SetRightFoot(rightFoot.position, rightFoot.rotation);
            }
        }

        public void SetLeftHand(Vector3 position, Quaternion quaternion)
        {
            DynamicTransform temp = LHand;
            temp.position = position;
            temp.rotation = quaternion;
            temp.active = true;
            LHand = temp;
        }
        public void SetRightHand(Vector3 position, Quaternion quaternion)
        {
            DynamicTransform temp = RHand;
            temp.position = position;
            temp.rotation = quaternion;
            temp.active = true;
            RHand = temp;
        }
        public void SetLeftFoot(Vector3 position, Quaternion quaternion)
        {
            DynamicTransform temp = LFoot;
            temp.position = position;
            temp.rotation = quaternion;
            temp.active = true;
            LFoot = temp;
        }
        public void SetRightFoot(Vector3 position, Quaternion quaternion)
        {
            DynamicTransform temp = RFoot;
            temp.position = position;
            temp.rotation = quaternion;
            temp.active = true;
            RFoot = temp;
        }
        public void NonActiveLeftHand()
        {
            DynamicTransform temp = LHand;
            temp.active = false;
            LHand = temp;
        }
        public void NonActiveRightHand()
        {
            DynamicTransform temp = RHand;
            temp.active = false;
            RHand = temp;
        }
        public void NonActiveRightFoot()
        {
            DynamicTransform temp = RFoot;
            temp.active = false;
            RFoot = temp;
        }
        public void NonActiveLeftFoot()
        {
            DynamicTransform temp = LFoot;
            temp.active = false;
            LFoot = temp;
        }

        public void IKParamNull()
        {
            NonActiveLeftHand();
            NonActiveRightHand();
            NonActiveRightFoot();
            NonActiveLeftFoot();
            IKSync = false;
        }

        public void PickedLeftHand()
        {
            // Only applies on the listed VR devices while the user has picked something up; the
            // "or" patterns bind inside "is", so the && combines with the whole device test.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device is DeviceTypeManager.Device.VIVE or DeviceTypeManager.Device.OCULUSQUEST or DeviceTypeManager.Device.OCULUSQUEST2 or DeviceTypeManager.Device.IW_VIVE_KURBS && SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.IsPicked)
            {
                if (!IsHumanoid)
                {
                    return;
                }

                var move = SingletonMonoBehaviour<MoveManager>.Instance;
                if (move.LHandObj == null)
                {
                    return;
                }
                // Places the left hand one unit in front of the head, pitched with the camera and
                // yawed with the avatar.
                Vector3 point = move.HeadObj.position + move.HeadObj.forward;
                move.LHandObj.position = point;

                Vector3 between = new Vector3(SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.eulerAngles.x, SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar.transform.eulerAngles.y, 0f);
                move.LHandObj.rotation = Quaternion.Euler(between);
            }
        }

        /// <summary>
        /// The picked flag is cleared on every device, but only the listed VR devices also drop
        /// MoveManager's hand objects and deactivate both hands.
        /// </summary>
        public void NonVRHandRelease()
        {
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.IsPicked = false;
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device is DeviceTypeManager.Device.VIVE or DeviceTypeManager.Device.OCULUSQUEST or DeviceTypeManager.Device.OCULUSQUEST2 or DeviceTypeManager.Device.IW_VIVE_KURBS)
            {
                SingletonMonoBehaviour<MoveManager>.Instance.LHandObj = null;
                SingletonMonoBehaviour<MoveManager>.Instance.RHandObj = null;
                NonActiveLeftHand();
                NonActiveRightHand();
            }
        }

        /// <summary>
        /// Does nothing for non-humanoids or without an IKController; otherwise the head look
        /// target is set first, then the camera is turned to face it.
        /// </summary>
        public void IKLookForward()
        {
            if (IsHumanoid && IKController != null)
            {
                IKController.SetLookAtPosHead();
                CameraTransform?.LookAt(IKController.LookatPos);
            }
        }
    }
}

/*
 * Drives a non-VR avatar from flat-screen input. Subclasses supply InputUpdate and ZoomUpdate,
 * which fill axisInput, dragInput and ZoomInput. The FPS and TPS update methods turn those into
 * the move vector and view rotations, and MoveUpdate hands them to MoveManager.SetTarget.
 * Initialize builds four helper transforms (look-at points under the camera anchors, follow points
 * under this controller) and hands them, with the camera, to the shared CameraModeManager.
 * ChangeControllType switches between first and third person; it toggles rendering of the player
 * layer and re-places the helpers, as avatar height and custom-avatar changes also do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Cinemachine;
using Delta.Core.Utility;
using Delta.Avatar;

namespace Delta.Device
{
    public abstract class MoveControllerNonVR : MoveController
    {
        /// <summary>
        /// Fps views from fpsCameraPos with the player layer culled; Tps keeps the player layer
        /// visible and turns the avatar through tpsAvatarViewRot.
        /// </summary>
        public enum ControllType
        {
            Fps,
            Tps,
        }

        /// <summary>
        /// Slerp fraction used each call to turn tpsAvatarViewRot toward its target; 0.3 closes 30%
        /// of the remaining angle per frame, so smaller values turn more slowly.
        /// </summary>
        [SerializeField]
        protected float avatarRotAdjust = 0.3f;

        /// <summary>
        /// ChangeControllType removes this layer from the camera culling mask in first person, so
        /// the player's own avatar is not rendered, and restores it in third person.
        /// </summary>
        private const string PLAYER_LAYER = "Delta_Player";

        protected Camera cam;
        [SerializeField] protected Transform tpsCameraPos;
        [SerializeField] protected Transform fpsCameraPos;

        /// <summary>
        /// Created once in Initialize: look-at points live under the camera anchors and follow
        /// points under this controller, and the two Update...Transform methods re-place them after
        /// mode or height changes.
        /// </summary>
        protected Transform FPSLookAtTransform = null;
        protected Transform TPSLookAtTransform = null;
        protected Transform FPSFollowTransform = null;
        protected Transform TPSFollowTransform = null;

        public CameraModeManager cameraModeMgr { get; protected set; }

        protected CinemachineBrain cinemachineBrain;

        [SerializeField]
        protected ControllType controllType;

        /// <summary>
        /// World-space displacement for this frame, already scaled by moveMgr.moveSpeed; written by
        /// the FPS/TPS updates and read by MoveUpdate, where zero means no target is set unless in
        /// selfie mode.
        /// </summary>
        protected Vector3 move;

        /// <summary>
        /// Desired avatar facing in third person; MoveUpdate reduces it to yaw before applying it
        /// to the avatar.
        /// </summary>
        protected Quaternion tpsAvatarViewRot = Quaternion.identity;

        /// <summary>
        /// Delay in seconds before the selfie branch of TpsTypeUpdate turns the avatar, armed by
        /// ChangeControllType; avatarRotWaitTime counts it down only while no camera change is
        /// running.
        /// </summary>
        private const float avatarRotWait = 0.5f;

        private float avatarRotWaitTime = 0;

        private const float RotationSpeed = 50f;

        /// <summary>
        /// Last seen axisInput; MoveUpdate compares against it so playerMoveEnabled is re-enabled
        /// only on the frame the input changes to zero, not on every idle frame.
        /// </summary>
        private Vector2 keepAxisInput = Vector2.zero;

        public ControllType GetControllType()
        {
            return controllType;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (head) {
                cinemachineBrain = head.GetComponent<CinemachineBrain>();
                PostProcessLayer postProcessLayer = head.GetComponent<PostProcessLayer>();
                // When a post-process layer exists but is disabled, every listener on the
                // Cinemachine camera-cut event is dropped; without a brain on the head the
                // null-conditional skips this.
                if (postProcessLayer && !postProcessLayer.enabled) {
                    cinemachineBrain?.m_CameraCutEvent.RemoveAllListeners();
                }
                cam = head.GetComponent<Camera>();
                head.transform.localRotation = Quaternion.identity;
            }
            // Anchors start unrotated so the look-at children created below take offsets along the
            // anchors' own axes.
            fpsCameraPos.localRotation = Quaternion.identity;
            tpsCameraPos.localRotation = Quaternion.identity;

            // Each helper is created only if missing, so a repeated Initialize reuses the existing
            // ones.
            if (FPSLookAtTransform == null) {
                FPSLookAtTransform = new GameObject().transform;
                FPSLookAtTransform.name = "FPSLookAt";
                FPSLookAtTransform.SetParent(fpsCameraPos.transform);
            }
            if (TPSLookAtTransform == null) {
                TPSLookAtTransform = new GameObject().transform;
                TPSLookAtTransform.name = "TPSLookAt";
                TPSLookAtTransform.SetParent(tpsCameraPos.transform);
            }

            if (FPSFollowTransform == null) {
                FPSFollowTransform = new GameObject().transform;
                FPSFollowTransform.name = "FPSFollow";
                FPSFollowTransform.SetParent(transform);
            }
            if (TPSFollowTransform == null) {
                TPSFollowTransform = new GameObject().transform;
                TPSFollowTransform.name = "TPSFollow";
                TPSFollowTransform.SetParent(transform);
            }

            if (cameraModeMgr == null) {
                cameraModeMgr = CameraModeManager.Instance;
            }

            if (moveMgr) {
                moveMgr.HeadObj = fpsCameraPos;
            }
            fpsCameraPos.localPosition = Vector3.up * DEFAULT_HEAD_HEIGHT;
            // ChangeControllType fetches the MoveManager singleton when moveMgr is still unset,
            // which the next line relies on; it also places the helpers before they are handed to
            // the camera mode manager.
            ChangeControllType(controllType);
            // Registers OnUpdateAvatarHeight so a change of avatar height re-places the helper
            // transforms.
            moveMgr.SetOnUpdateAvatarHeight(OnUpdateAvatarHeight);
            cameraModeMgr.AvatarCamera = cam;
            cameraModeMgr.FPSLookAtTrans = FPSLookAtTransform;
            cameraModeMgr.TPSLookAtTrans = TPSLookAtTransform;
            cameraModeMgr.FPSFollowTrans = FPSFollowTransform;
            cameraModeMgr.TPSFollowTrans = TPSFollowTransform;
            cameraModeMgr.Initialize();

            return;
        }

        protected Vector2 axisInput = Vector2.zero;
        protected Vector2 dragInput = Vector2.zero;
        [SerializeField] protected float zoomSensitivity = 2.0f;
        public float ZoomInput { get; set; } = 0.5f;

        protected float yaw = 0.0f;
        protected float pitch = 0.0f;

        [SerializeField] protected float tpsLeap = 0.1f;
        [SerializeField] protected float tpsSpeed = 1.0f;

        protected float cameraZoomValue = 0.0f;

        public float CameraZoomValue
        {
            get
            {
                return cameraZoomValue;
            }
        }

        public Vector2 AxisInput
        {
            get
            {
                return axisInput;
            }
        }

        public Vector2 DragInput
        {
            get
            {
                return dragInput;
            }
        }

        [SerializeField] protected float fpsLeap = 0.1f;
        [SerializeField] protected float fpsSpeed = 0.1f;

        private const float inCamYAxis = 7.0f;

        protected override void OnUpdate()
        {
            // Input is read before zoom and the camera-mode update, so both see this frame's axis
            // and drag values; onGUI is passed through to the camera mode manager.
            base.OnUpdate();
            InputUpdate();
            ZoomUpdate();
            cameraModeMgr.UpdateCurrentCameraMode(onGUI);
        }

        protected abstract void ZoomUpdate();

        protected abstract void InputUpdate();

        public void ResetCameraZoom()
        {
            // Clears both the accumulated zoom and the pending input; ZoomInput starts at 0.5 but
            // this sets it to 0.
            cameraZoomValue = 0.0f;
            ZoomInput = 0.0f;
        }

        /// <summary>カメラ操作の挙動/// </summary>
        protected virtual void FpsTypeUpdate()
        {
            if (!moveMgr) return;

            // Movement axes come from the current camera mode, falling back to world forward/right
            // when no mode is active; a selected gimmick camera overrides both.
            var cameraModeInstance = CameraModeManager.GetCurrentCameraModeInstance();
            var campForward = cameraModeInstance ? cameraModeInstance.GetCameraForward() : Vector3.forward;
            var campRight = cameraModeInstance ? cameraModeInstance.GetCameraRight() : Vector3.right;

            var gimmickCam = Core.Utility.SingletonMonoBehaviour<VtClient.IW_Bridge>.Instance?.GetSelectedGimmickCamera();
            if (gimmickCam != null)
            {
                campForward = gimmickCam.transform.forward;
                campRight = gimmickCam.transform.right;
            }

            //左右入力がおきた時
            Vector2 smartAxis = SmartPhoneAxis(axisInput);
            // In roll mode the horizontal axis turns the view (see FpsCameraUpdate) instead of
            // strafing. Example: axis (0.5, 1) with moveSpeed 2 gives 2*forward here, and
            // 2*forward + 1*right in the other branch.
            if (moveTypeLRisRoll)
            {
                move = campForward * smartAxis.y * moveMgr.moveSpeed;
            }
            else
            {
                move = ((campForward * smartAxis.y + campRight * smartAxis.x)) * moveMgr.moveSpeed;
            }
            // Input present but zero movement while grounded, for example with a zero moveSpeed,
            // resets the move-direction animation parameter to 0.
            if (!moveMgr.IsJumping && smartAxis != Vector2.zero && SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam() && move == Vector3.zero)
            {
                SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);
            }

            FpsCameraUpdate();
        }

        private Vector2 SmartPhoneAxis(Vector2 tmpAxisInput)
        {
            var result = tmpAxisInput;
            return result;
        }

        protected virtual bool CanFpsCameraUpdate()
        {
            // Camera rotation is suppressed while onGUI is set; subclasses can override to add
            // conditions.
            return !onGUI;
        }

        protected virtual void FpsCameraUpdate()
        {
            if (!CanFpsCameraUpdate())
            {
                return;
            }

            float x = dragInput.x;
            float y = dragInput.y;

            // Yaw is applied to this controller's transform, keeping only its Y angle; dragInput.x
            // is scaled by mouseSpeed and by the ReverseCam.x sign set in
            // AppConfigPropertySetting.
            Vector3 angle = Vector3.up * transform.eulerAngles.y;
            angle.y = angle.y + x * moveMgr.mouseSpeed * ReverseCam.x;

            if (moveTypeLRisRoll)
            {
                Vector2 smartAxis = SmartPhoneAxis(axisInput);
                // Turns at 50 degrees per second at full input: x = 1 at a deltaTime of 0.02 adds
                // 1 degree.
                angle.y = angle.y + smartAxis.x * Time.deltaTime * 50f;
            }
            transform.eulerAngles = angle;

            // Euler X is reported in 0..360, so pitches between 80 and 180 (looking far down)
            // clamp to 80 and those between 180 and 280 (far up) clamp to 280, i.e. -80; e.g. 95
            // becomes 80 and 250 becomes 280.
            Vector3 fpsPos = fpsCameraPos.eulerAngles;
            float angleMinY = 80;
            float angleMaxY = 280;
            if (angleMinY < fpsPos.x && fpsPos.x < 180) fpsPos.x = angleMinY;
            if (angleMaxY > fpsPos.x && fpsPos.x > 180) fpsPos.x = angleMaxY;
            fpsCameraPos.eulerAngles = fpsPos;

            angle = fpsCameraPos.eulerAngles;
            angle.z = 0;
            // Vertical drag is negated, so a positive y lowers X and pitches the view up; roll is
            // zeroed each time.
            angle.x = angle.x + (-y) * moveMgr.mouseSpeed * ReverseCam.y;
            fpsCameraPos.eulerAngles = angle;
        }

        protected virtual void TpsTypeUpdate()
        {
            // Unlike FpsTypeUpdate, movement here follows head or the selected gimmick camera; the
            // camera-mode forward is used only in the selfie branch below.
            var cameraModeInstance = cameraModeMgr.CurrentCameraModeInstance;
            var cameraForward = cameraModeInstance ? cameraModeInstance.GetCameraForward() : Vector3.forward;
            var cameraRight = cameraModeInstance ? cameraModeInstance.GetCameraRight() : Vector3.right;
            Vector2 smartAxis = SmartPhoneAxis(axisInput);

            Transform headForwardAndRight = head;
            // Records that a gimmick camera is selected, which changes both the roll-mode movement
            // and the avatar facing.
            bool flag = false;
            var gimmickCam = Core.Utility.SingletonMonoBehaviour<VtClient.IW_Bridge>.Instance?.GetSelectedGimmickCamera();
            if (gimmickCam != null)
            {
                headForwardAndRight = gimmickCam.transform;
                flag = true;
            }

            if (moveTypeLRisRoll)
            {
                if (flag)
                {
                    // With a gimmick camera in roll mode the avatar walks along its own facing
                    // rather than the gimmick camera's.
                    move = smartAxis.y * moveMgr.AvatarPosTransform.forward * moveMgr.moveSpeed;
                }
                else
                {
                    move = smartAxis.y * headForwardAndRight.forward * moveMgr.moveSpeed;
                }
            }
            else
            {
                move = ((smartAxis.x * headForwardAndRight.right + smartAxis.y * headForwardAndRight.forward)) * moveMgr.moveSpeed;
            }
            if (!moveMgr.IsJumping && smartAxis != Vector2.zero && SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam() && move == Vector3.zero)
            {
                if (moveTypeLRisRoll)
                {
                    // In roll mode the animation reset is skipped while there is horizontal input,
                    // because that input turns the avatar rather than moving it.
                    if (smartAxis.x == 0)
                    {
                        SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);
                    }
                }
                else
                {
                    SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);
                }
            }

            if (!cameraModeMgr.CurrentCameraModeInstance.isSelfieCam)
            {
                // Outside selfie mode, roll mode faces the avatar's rotation plus this frame's yaw
                // when a gimmick camera is selected, otherwise the target camera's forward
                // flattened onto the ground plane so the avatar stays upright.
                if (moveTypeLRisRoll)
                {
                    if (flag)
                    {
                        float rotY = axisInput.x * Time.deltaTime * 50f;
                        tpsAvatarViewRot = moveMgr.AvatarPosTransform.rotation * Quaternion.AngleAxis(rotY, Vector3.up);
                    }
                    else
                    {
                        Quaternion quaternion = Quaternion.identity;
                        var nForward = new Vector3(DeviceTypeManager.Instance.TargetCamera.transform.forward.x,
                                                        0,
                                                        DeviceTypeManager.Instance.TargetCamera.transform.forward.z);
                        nForward.Normalize();
                        quaternion.SetLookRotation(nForward, Vector3.up);
                        tpsAvatarViewRot = quaternion;
                    }
                }
                else
                {
                    if (smartAxis != Vector2.zero)
                    {
                        // Only updated while there is input, so an idle avatar keeps its last
                        // facing; e.g. move (2,0,0) turns it 30% of the way toward +X per frame
                        // with the default avatarRotAdjust.
                        tpsAvatarViewRot = Quaternion.Slerp(tpsAvatarViewRot, Quaternion.LookRotation(new Vector3(move.x, 0, move.z)), avatarRotAdjust);
                    }
                }
            }
            else if (!cameraModeMgr.isCameraChanging)
            {
                // Selfie mode: after the countdown passes zero, the avatar turns toward the vector
                // from the camera's follow point to the camera, i.e. toward the camera, plus a
                // sideways term from the axis input.
                avatarRotWaitTime -= Time.deltaTime;
                if (avatarRotWaitTime < 0)
                {
                    if (cameraModeMgr.CurrentCameraModeInstance)
                    {
                        cameraForward = cam.transform.position - cameraModeMgr.CurrentCameraModeInstance.CurrentFollowTransform.position;
                    }
                    var avatarTagetVec = smartAxis.x * headForwardAndRight.right * -smartAxis.y + cameraForward;
                    tpsAvatarViewRot = Quaternion.Slerp(tpsAvatarViewRot, Quaternion.LookRotation(avatarTagetVec), avatarRotAdjust);
                }
            }
        }

        protected virtual void MoveUpdate()
        {
            bool isNowSelfie = cameraModeMgr.IsNowSelfieCam;
            // Casting to int compares the enum values. First person takes its facing from the
            // camera anchor, third person from tpsAvatarViewRot, and both are reduced to yaw
            // before use.
            var avatarRot = (int)controllType == (int)ControllType.Fps ? fpsCameraPos.rotation : tpsAvatarViewRot;

            if (keepAxisInput != axisInput)
            {
                keepAxisInput = axisInput;
                if (axisInput == Vector2.zero)
                {
                    moveMgr.playerMoveEnabled = true;
                }
            }
            if (moveMgr.playerMoveEnabled)
            {
                //左右入力がおきたら回転
                if (moveTypeLRisRoll)
                {
                    // With rotation disabled, the whole roll-mode update, movement included, stops
                    // for this frame.
                    if (!moveMgr.enabledRote)
                        return;
                    // In roll mode the avatar's facing is refreshed every standing frame, even
                    // without movement.
                    if (moveMgr.IsStanding && moveMgr.AvatarPosTransform != null)
                    {
                        avatarRot = Quaternion.Euler(0.0f, avatarRot.eulerAngles.y, 0.0f);
                        moveMgr.AvatarPosTransform.rotation = avatarRot;
                    }
                    float rotY = axisInput.x * Time.deltaTime * 50f;
                    if ((int)controllType != (int)ControllType.Fps)
                    {
                        // In third person the same per-frame yaw is forwarded to the camera
                        // manager alongside the avatar turn.
                        Delta.Core.Utility.SingletonMonoBehaviour<CameraModeManager>.Instance.TPSCameraYaw(rotY);
                    }
                    if (rotY != 0)
                    {
                        // Set once any rotation occurs; nothing here clears it.
                        TypeBCameraRoll = true;
                    }
                    // A target of position + move is set while moving, or on every standing frame
                    // in selfie mode even with zero move, but never during a camera change.
                    if ((move != Vector3.zero || isNowSelfie) && moveMgr.IsStanding && !cameraModeMgr.isCameraChanging)
                    {
                        moveMgr.SetTarget(transform.position + move, Quaternion.identity, MoveCallBack);
                        if ((int)controllType != (int)ControllType.Fps)
                        {
                            // Keeps the FPS anchor's yaw matched to the avatar's while in third
                            // person.
                            fpsCameraPos.rotation = Quaternion.Euler(0, moveMgr.AvatarPosTransform.eulerAngles.y, 0);
                        }
                    }
                }
                else
                {
                    // Unlike roll mode, the avatar turns only while moving or in selfie mode; a
                    // running camera change still lets it turn but blocks the move target.
                    if ((move != Vector3.zero || isNowSelfie) && moveMgr.IsStanding)
                    {
                        if (!moveMgr.enabledRote)
                            return;
                        avatarRot = Quaternion.Euler(0.0f, avatarRot.eulerAngles.y, 0.0f);
                        moveMgr.AvatarPosTransform.rotation = avatarRot;
                        if (!cameraModeMgr.isCameraChanging)
                        {
                            moveMgr.SetTarget(transform.position + move, Quaternion.identity, MoveCallBack);
                            if ((int)controllType != (int)ControllType.Fps)
                            {
                                fpsCameraPos.rotation = Quaternion.Euler(0, moveMgr.AvatarPosTransform.eulerAngles.y, 0);
                            }
                        }
                    }
                }
            }
        }

        public override void SetCameraAvatarCustom()
        {
            //カスタムアバター
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarCustom())
            {
                if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarCustom.CameraTransform != null)
                {
                    // Scales the controller uniformly by the custom avatar's camera height over
                    // DEFAULT_HEAD_HEIGHT, treating a height at or below zero as the default
                    // (scale 1); a camera point at twice the default height gives scale 2 on all
                    // axes.
                    Vector3 Cvec = GetVecRootTo(SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarCustom.CameraTransform);
                    if (Cvec.y <= 0.0f)
                    {
                        Cvec.y = DEFAULT_HEAD_HEIGHT;
                    }
                    float Scale = Cvec.y / DEFAULT_HEAD_HEIGHT;
                    Cvec.x = Scale;
                    Cvec.y = Scale;
                    Cvec.z = Scale;
                    this.transform.localScale = Cvec;
                }
            }
            else
            {
                // Avatars without a custom setup reset the scale to 1.
                this.transform.localScale = Vector3.one;
            }
            //カメラ切り替え
            if (cameraModeMgr == null)
            {
                cameraModeMgr = CameraModeManager.Instance;
            }
            // The current camera is disabled for one frame by a coroutine while the helpers are
            // re-placed.
            StartCoroutine(cameraModeMgr.OneFrameDisableCurrentCamera());
            UpdateCameraLookAtTransform();
            UpdateCameraFollowTransform();
        }

        public void ChangeCameraMode(CameraMode mode)
        {
            cameraModeMgr.ChangeCameraMode(mode);
        }

        public void ChangeControllType(ControllType mode)
        {
            // The cast uses Unity's object null test, so a destroyed MoveManager is fetched again
            // from the singleton; without one the switch is abandoned and controllType keeps its
            // old value.
            if (!(bool)(UnityEngine.Object)moveMgr)
            {
                if (!SingletonMonoBehaviour<MoveManager>.HasInstance)
                {
                    Debug.Log("Could not get an instance of MoveManager");
                    return;
                }
                moveMgr = SingletonMonoBehaviour<MoveManager>.Instance;
            }
            // The camera's world rotation (or the anchor's own when there is no camera) is what
            // the FPS anchor takes on below, so the view direction carries over into first person.
            Vector3 camRotation = this.cam ? this.cam.transform.eulerAngles : fpsCameraPos.transform.eulerAngles;

            switch (mode)
            {
                case ControllType.Fps:
                    fpsCameraPos.transform.eulerAngles = camRotation;
                    if (cam)
                    {
                        // Clears the player layer's bit; e.g. layer 9 clears the value 512.
                        cam.cullingMask &= ~(1 << LayerMask.NameToLayer(PLAYER_LAYER));
                    }
                    break;
                case ControllType.Tps:
                    // Extra alignment runs only when the current camera mode carries a
                    // PhotoCameraMode component and a camera exists.
                    var photocamera = CameraModeManager.GetCurrentCameraModeInstance()?.GetComponent<PhotoCameraMode>();
                    if (photocamera != null && cam != null)
                    {
                        if (controllType == ControllType.Tps)//mode == ControllType.Fpsを考えてこのif文にしてあります
                        {
                            // Temporarily gives the camera a rotation with negated x and z
                            // quaternion components, reads its local yaw, and adds that yaw minus
                            // photoInCam's horizontal input to photoInCam so the two match, then
                            // restores the real rotation.
                            var temp = cam.transform.rotation;
                            this.cam.transform.rotation = new Quaternion(-cam.transform.rotation.x, cam.transform.rotation.y, -cam.transform.rotation.z, cam.transform.rotation.w);
                            var controllerRot = cam.transform.localEulerAngles.y;
                            var moveModeCamRot = photocamera.photoInCam.GetInputValueX();
                            var dif = controllerRot - moveModeCamRot;
                            photocamera.photoInCam.AddInputValueX(dif);
                            this.cam.transform.rotation = temp;
                        }
                        // The target facing becomes the reverse of the camera's forward, i.e.
                        // toward the camera, and the selfie turn waits avatarRotWait seconds.
                        tpsAvatarViewRot = Quaternion.LookRotation(cam.transform.forward * -1);
                        avatarRotWaitTime = avatarRotWait;
                    }
                    if (cam)
                    {
                        cam.cullingMask |= (1 << LayerMask.NameToLayer(PLAYER_LAYER));
                    }
                    break;
                default:
                    break;
            }
            // controllType is assigned only after the switch, so the inner check above still sees
            // the previous type.
            controllType = mode;
            UpdateCameraLookAtTransform();
            UpdateCameraFollowTransform();
        }

        public override void DeviceCameraSetting()
        {
            // Repeating ChangeControllType(Tps) while already in third person reruns the
            // photo-camera alignment; afterwards the camera is disabled for a frame, the helpers
            // are re-placed and the current mode's input values are reset.
            if (controllType == ControllType.Tps)
            {
                ChangeControllType(ControllType.Tps);
            }
            StartCoroutine(cameraModeMgr.OneFrameDisableCurrentCamera());
            fpsCameraPos.localRotation = Quaternion.identity;
            UpdateCameraLookAtTransform();
            UpdateCameraFollowTransform();
            CameraModeManager.GetCurrentCameraModeInstance().ResetInputValue();
        }

        protected void UpdateCameraLookAtTransform()
        {
            // Returns early until Initialize has created the helpers.
            if (FPSLookAtTransform == null || TPSLookAtTransform == null) return;

            var fpsTran = fpsCameraPos;
            fpsCameraPos.localPosition = Vector3.up * 1.7f;
            // Puts the FPS look-at point (1 - CameraOffset) ahead of the anchor, e.g. 0.7 forward
            // for an offset of 0.3; the anchor itself is moved to 1.7 up on every call.
            FPSLookAtTransform.localPosition = Vector3.forward - Vector3.forward * moveMgr.CameraOffset;
            FPSLookAtTransform.localRotation = Quaternion.identity;

            var tpsTran = tpsCameraPos;
            CameraMode? currentMode = cameraModeMgr?.CurrentCameraModeInstance?.Mode;
            // Photo mode uses DEFAULT_HEAD_HEIGHT for the TPS look-at height, other modes 1.7;
            // both pull it back by CameraOffset, e.g. 0.3 gives (0, 1.7, -0.3).
            if (currentMode == CameraMode.Photo)
            {
                TPSLookAtTransform.localPosition = Vector3.up * (DEFAULT_HEAD_HEIGHT) - Vector3.forward * moveMgr.CameraOffset;
            }
            else
            {
                TPSLookAtTransform.localPosition = Vector3.up * 1.7f - Vector3.forward * moveMgr.CameraOffset;
            }
            TPSLookAtTransform.localRotation = Quaternion.identity;
        }

        protected void UpdateCameraFollowTransform()
        {
            if (FPSFollowTransform == null || TPSFollowTransform == null) return;

            // Local positions are reset first and then shifted in world space against this
            // controller's forward, so repeated calls do not accumulate the offset; the local 1.7
            // scales with the controller, e.g. scale 2 puts FPS follow 3.4 up.
            FPSFollowTransform.localPosition = Vector3.up * 1.7f;
            TPSFollowTransform.localPosition = Vector3.zero;
            FPSFollowTransform.position -= transform.forward * moveMgr.CameraOffset;
            TPSFollowTransform.position -= transform.forward * moveMgr.CameraOffset;
        }

        private IEnumerator DelayDisableCameraObject(GameObject cameraObj)
        {
            yield return null;
            cameraObj.SetActive(false);
        }

        private void OnUpdateAvatarHeight()
        {
            // Registered in Initialize as MoveManager's avatar-height callback.
            StartCoroutine(cameraModeMgr.OneFrameDisableCurrentCamera());
            UpdateCameraLookAtTransform();
            UpdateCameraFollowTransform();
        }

        public void SetActiveCameraControllWithCinemachine(bool enable)
        {
            // Does nothing when the head has no CinemachineBrain.
            if (cinemachineBrain)
            {
                cinemachineBrain.enabled = enable;
            }
        }

        public override void AppConfigPropertySetting()
        {
            // Unknown camViewType values fall back to Fps; the reverse flags become the ±1
            // multipliers FpsCameraUpdate applies to drag input.
            CameraViewType camViewType = CameraViewType.Fps;
            if (Enum.IsDefined(typeof(CameraViewType), AppConfig.Instance.camViewType))
            {
                camViewType = (CameraViewType)AppConfig.Instance.camViewType;
            }
            cameraModeMgr?.ChangeCameraViewType(camViewType);

            ReverseCam.x = AppConfig.Instance.camXReverse ? -1f : 1f;
            ReverseCam.y = AppConfig.Instance.camYReverse ? -1f : 1f;
        }
    }
}

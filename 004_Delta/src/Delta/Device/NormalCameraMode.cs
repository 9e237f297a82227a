/*
 * Runs the normal camera mode, which switches between one first-person camera and two third-person
 * cameras. The third-person camera in use is tpsCam2 when MoveManager reports IsSetParent and
 * tpsCam1 otherwise. ResetCameraMode binds every camera to the look-at and follow transforms held
 * by CameraModeManager and shapes both third-person rigs. Each frame, CameraModeUpdate reads zoom
 * and drag input from a non-VR move controller, turns zoom into field-of-view steps or view
 * switches, and decides whether the local avatar is shown. ChangeViewType records the new view and
 * current camera at once but activates the camera one frame later, in the DelaySetCamera
 * coroutine.
 */
using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using UnityEngine;

namespace Delta.Device
{
    /// <summary>
    /// 通常カメラMode
    /// </summary>
    public class NormalCameraMode : CameraModeBase
    {
        [SerializeField]
        protected FPSCamera fpsCam;                      //1人称カメラ
        /// <summary>
        /// Used while MoveManager.Instance.IsSetParent is false; tpsCam2 is used while it is true,
        /// and ChangeViewType copies state from one to the other when the parent state changed
        /// between switches.
        /// </summary>
        [SerializeField]
        protected TPSCamera tpsCam1;                      //3人称カメラ
        [SerializeField]
        protected TPSCamera tpsCam2;                      //3人称カメラ
        /// <summary>
        /// The local avatar is hidden when the avatar camera is at most this far, measured on the
        /// x/z plane, from the TPS look-at point; the check only runs while the blend time is above
        /// zero.
        /// </summary>
        private const float AVATAR_HIDDEN_DISTANCE = 1f;    //自身の全身モデル非表示距離
        private const float CAMERA_DISTANCE_MIN = 1.5f;     //カメラ距離の最小値
        private const float CAMERA_DISTANCE_MAX = 8f;       //カメラ距離の最大値
        private const float CAMERA_DISTANCE_DEF = 5.5f;     //カメラ距離初期値
        /// <summary>
        /// These heights and radii are applied to both third-person rigs in ResetCameraMode: a
        /// narrow top ring (height 8.8, radius 2), a wide middle ring (2.3, 6) and a narrow bottom
        /// ring (-4.3, 2).
        /// </summary>
        private const float TOP_HEIGHT = 8.8f;              //設定高さ：Top
        private const float MIDDLE_HEIGHT = 2.3f;           //設定高さ：Middle
        private const float BOTTOM_HEIGHT = -4.3f;          //設定高さ：Bottom
        private const float TOP_RADIUS = 2f;                //設定半径：Top
        private const float MIDDLE_RADIUS = 6f;             //設定半径：Middle
        private const float BOTTOM_RADIUS = 2f;             //設定半径：Bottom
        /// <summary>
        /// Zooming out is clamped at CAMERA_FOV_MAX, while a zoom-in step that would go below
        /// CAMERA_FOV_MIN switches to first-person instead of narrowing further.
        /// </summary>
        private const float CAMERA_FOV_MIN = 10f;           //カメラFOV最小値
        private const float CAMERA_FOV_MAX = 50f;           //カメラFOV最大値
        /// <summary>
        /// カメラモードを取得
        /// </summary>
        public override CameraMode Mode
        {
            get
            {
                return CameraMode.Normal;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="obj"></param>
        public override void Initialize(object obj = null)
        {
            ResetCameraMode();
            ResetInputValue();
        }

        /// <summary>
        /// モード切り替え時呼ばれる処理
        /// </summary>
        public override void OnChangeCameraMode()
        {
            // The camera chosen here is only used for the repositioning below; in first-person
            // view the early return leaves everything unchanged.
            TPSCamera tps;
            if (!MoveManager.Instance.IsSetParent)
            {
                tps = tpsCam1;
            }
            else
            {
                tps = tpsCam2;
            }
            if (viewType != CameraViewType.Tps) { return; }
            // Both third-person cameras drop their follow target, not just the active one.
            tpsCam1.SetFollowTarget(null);
            tpsCam1.SetPrevPos();
            tpsCam2.SetFollowTarget(null);
            tpsCam2.SetPrevPos();

            // The avatar camera takes the active TPS camera's local position and is turned toward
            // the TPS look-at point.
            Camera camera = CameraModeManager.Instance.AvatarCamera;
            camera.transform.localPosition = tps.transform.localPosition;
            camera.transform.LookAt(CameraModeManager.Instance.TPSLookAtTrans);
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="onGui"></param>
        public override void CameraModeUpdate(bool onGui)
        {
            // Zoom and drag input only come from a MoveControllerNonVR; with any other controller
            // this update does nothing.
            var controller = MoveController.Instance as MoveControllerNonVR;
            if (controller == null)
            {
                return;
            }

            TPSCamera tps;
            if (!MoveManager.Instance.IsSetParent)
            {
                tps = tpsCam1;
            }
            else
            {
                tps = tpsCam2;
            }

            // In first-person, a negative ZoomInput switches to third-person and continues to the
            // drag handling below; any other input returns early, so drag and avatar visibility
            // are not processed in first-person. Any other view type also returns early.
            switch (viewType)
            {
                case CameraViewType.Fps:
                    if (NetworkPlayerManager.Instance.SelfAvatar != null)
                    {
                        NetworkPlayerManager.Instance.SelfAvatar.SetNamePlateActive(false);
                    }

                    if (controller.ZoomInput < 0f)
                    {
                        ChangeViewType(CameraViewType.Tps);
                    }
                    else
                    {
                        return;
                    }
                    break;
                case CameraViewType.Tps:
                    // The own name plate is shown in third-person only when AppConfig allows it.
                    if (AppConfig.Instance.showPlayerNamePlate && NetworkPlayerManager.Instance.SelfAvatar != null)
                    {
                        NetworkPlayerManager.Instance.SelfAvatar.SetNamePlateActive(true);
                    }

                    // Each frame with zoom input changes the FOV by a fixed step of 2. Negative
                    // input widens it, so 49 becomes 50 rather than 51. Positive input narrows it;
                    // from 11 the step would give 9, which is below CAMERA_FOV_MIN, so the view
                    // switches to first-person and the FOV stays at 11.
                    if (controller.ZoomInput != 0f)
                    {
                        float addVal = 2f;
                        if (controller.ZoomInput < 0f)
                        {
                            float val = tps.GetFieldOfView() + addVal;
                            if (val > CAMERA_FOV_MAX) { val = CAMERA_FOV_MAX; }
                            tps.SetFieldOfView(val);
                        }
                        else
                        {
                            float val = tps.GetFieldOfView() - addVal;
                            if (val < CAMERA_FOV_MIN)
                            {
                                // The control type is set before the view change; ChangeViewType
                                // then calls SetControllType, which sets the same Fps value again.
                                controller.ChangeControllType(MoveControllerNonVR.ControllType.Fps);
                                ChangeViewType(CameraViewType.Fps);
                            }
                            else
                            {
                                tps.SetFieldOfView(val);
                            }
                        }
                    }
                    break;
                default:
                    return;
            }

            // Axis inversion is read again from ReverseCam on each left-click made while onGui is
            // false, so a changed setting takes effect on the next click.
            if (Input.GetMouseButtonDown(0) && !onGui)
            {
                var moveCont = MoveController.Instance;
                tps.InvertXAxisInput(moveCont.ReverseCam.x < 0f);
                tps.InvertYAxisInput(moveCont.ReverseCam.y > 0f);
            }

            // Drag is scaled by mouse speed divided by the current camera's zoom level, so higher
            // zoom rotates more slowly; for example, mouseSpeed 2 and ZoomLevel 4 scale drag by
            // 0.5.
            var speed = MoveManager.Instance.mouseSpeed / CurrentCamera.ZoomLevel;
            Vector2 drag = controller.DragInput * speed;
            tps.UpdateInputValue(drag);

            var cameraModeManager = CameraModeManager.Instance;
            // Only x and z are compared, so a height difference between the camera and the look-at
            // point does not count toward the hide distance.
            Vector2 avatarPos = new Vector2(cameraModeManager.AvatarCamera.transform.position.x, cameraModeManager.AvatarCamera.transform.position.z);
            Vector2 lookAtPos = new Vector2(cameraModeManager.TPSLookAtTrans.position.x, cameraModeManager.TPSLookAtTrans.position.z);
            bool showLocalPlayer = true;
            // When the blend time is 0, as DelaySetCamera sets it while blending is disabled, the
            // distance check is skipped and the avatar stays shown.
            if (cameraModeManager.CamBrain.m_DefaultBlend.m_Time > 0)
            {
                showLocalPlayer = (avatarPos - lookAtPos).magnitude > AVATAR_HIDDEN_DISTANCE;
            }
            MoveManager.Instance.AvatarShowUpdate(showLocalPlayer);
            if (NetworkPlayerManager.Instance.SelfAvatar != null)
            {
                NetworkPlayerManager.Instance.SelfAvatar.SetNamePlateActiveByCameraDistance(showLocalPlayer);
            }
        }


        /// <summary>
        /// 入力値リセット
        /// </summary>
        public override void ResetInputValue()
        {
            // Either TPS camera may be unassigned, so each is checked separately.
            if (tpsCam1 != null) { tpsCam1.ResetInputValue(); }
            if (tpsCam2 != null) { tpsCam2.ResetInputValue(); }
        }

        /// <summary>
        /// モードリセット
        /// </summary>
        public override void ResetCameraMode()
        {
            // Jumping and left-hand gimmick selection are enabled in this mode; PhotoCameraMode
            // turns jumping off.
            MoveManager.Instance.IsJumpable = true;
            DeviceTypeManager.Instance.GetHand(HandControllerBase.HandType.L).isEnableSelectGimmik = true;

            // The FPS camera is turned toward the look-at transform right away, then bound to it.
            if (fpsCam != null)
            {
                var lookAtTrans = CameraModeManager.Instance.FPSLookAtTrans;
                fpsCam.LookAt(lookAtTrans);
                fpsCam.SetLookAt(lookAtTrans);
                fpsCam.SetFollowTarget(CameraModeManager.Instance.FPSFollowTrans);
            }

            // Both TPS cameras get the same targets, empty axis names and rig shape; their
            // rotation input is fed through UpdateInputValue in CameraModeUpdate.
            if (tpsCam1 != null)
            {
                tpsCam1.SetLookAt(CameraModeManager.Instance.TPSLookAtTrans);
                tpsCam1.SetFollowTarget(CameraModeManager.Instance.TPSFollowTrans);
                tpsCam1.SetInputAxisName("", "");
                tpsCam1.SetRigHeight(TPSCamera.RigType.Top, TOP_HEIGHT);
                tpsCam1.SetRigHeight(TPSCamera.RigType.Middle, MIDDLE_HEIGHT);
                tpsCam1.SetRigHeight(TPSCamera.RigType.Bottom, BOTTOM_HEIGHT);
                tpsCam1.SetRigRadius(TPSCamera.RigType.Top, TOP_RADIUS);
                tpsCam1.SetRigRadius(TPSCamera.RigType.Middle, MIDDLE_RADIUS);
                tpsCam1.SetRigRadius(TPSCamera.RigType.Bottom, BOTTOM_RADIUS);
            }
            if (tpsCam2 != null)
            {
                tpsCam2.SetLookAt(CameraModeManager.Instance.TPSLookAtTrans);
                tpsCam2.SetFollowTarget(CameraModeManager.Instance.TPSFollowTrans);
                tpsCam2.SetInputAxisName("", "");
                tpsCam2.SetRigHeight(TPSCamera.RigType.Top, TOP_HEIGHT);
                tpsCam2.SetRigHeight(TPSCamera.RigType.Middle, MIDDLE_HEIGHT);
                tpsCam2.SetRigHeight(TPSCamera.RigType.Bottom, BOTTOM_HEIGHT);
                tpsCam2.SetRigRadius(TPSCamera.RigType.Top, TOP_RADIUS);
                tpsCam2.SetRigRadius(TPSCamera.RigType.Middle, MIDDLE_RADIUS);
                tpsCam2.SetRigRadius(TPSCamera.RigType.Bottom, BOTTOM_RADIUS);
            }

            // The view type is applied only after all cameras have their targets.
            SetCurrentViewType();
            base.ResetCameraMode();
        }

        /// <summary>
        /// 強制的にカメラの向きを合わせる
        /// </summary>
        public override void ForceCameraLookAt()
        {
            // Clears the FPS look-at binding and rotates once toward FPSLookAtTrans; nothing here
            // binds it again, though ResetCameraMode does.
            var lookAtTrans = CameraModeManager.Instance.FPSLookAtTrans;
            fpsCam.SetLookAt(null);
            fpsCam.LookAt(lookAtTrans);
        }

        /// <summary>
        /// 操作方法を決める処理
        /// </summary>
        public override void SetControllType()
        {
            var controller = MoveController.Instance as MoveControllerNonVR;
            // Views other than Fps and Tps leave the control type unchanged, and a null controller
            // is skipped.
            switch (viewType)
            {
                case CameraViewType.Fps:
                    controller?.ChangeControllType(MoveControllerNonVR.ControllType.Fps);
                    break;
                case CameraViewType.Tps:
                    controller?.ChangeControllType(MoveControllerNonVR.ControllType.Tps);
                    break;
            }
        }

        /// <summary>
        /// カメラ視点を切り替える
        /// </summary>
        /// <param name="viewType"></param>
        /// <param name="callback"></param>
        public override void ChangeViewType(CameraViewType viewType, UnityEngine.Events.UnityAction callback = null, bool blendEnabled = true)
        {
            // View types this mode does not support are ignored, but the callback still runs at
            // once.
            if (viewType != CameraViewType.Fps && viewType != CameraViewType.Tps)
            {
                callback?.Invoke();
                return;
            }

            CameraModeManager.Instance.IsNowSelfieCam = false;

            this.viewType = viewType;
            SetControllType();
            switch (viewType)
            {
                case CameraViewType.Fps:
                    CurrentLookAtTransform = CameraModeManager.Instance.FPSLookAtTrans;
                    CurrentFollowTransform = CameraModeManager.Instance.FPSFollowTrans;
                    CurrentCamera = fpsCam;
                    break;
                case CameraViewType.Tps:
                    // The previous camera is kept so that, if the parent state changed since the
                    // last switch, the newly chosen TPS camera copies from the other one.
                    CameraBase tempCamera = CurrentCamera;
                    if (!MoveManager.Instance.IsSetParent)
                    {
                        CurrentCamera = tpsCam1;
                    }
                    else
                    {
                        CurrentCamera = tpsCam2;
                    }
                    if (tempCamera == tpsCam2 && CurrentCamera == tpsCam1)
                    {
                        tpsCam1.CopyFrom(tpsCam2);
                    }
                    else if (tempCamera == tpsCam1 && CurrentCamera == tpsCam2)
                    {
                        tpsCam2.CopyFrom(tpsCam1);
                    }
                    CurrentLookAtTransform = CameraModeManager.Instance.TPSLookAtTrans;
                    CurrentFollowTransform = CameraModeManager.Instance.TPSFollowTrans;
                    break;
            }
            // Activation is deferred: CurrentCamera already points at the new camera, but the old
            // one stays active until the next frame.
            StartCoroutine(DelaySetCamera(callback, blendEnabled));
        }

        /// <summary>
        /// Waits one frame, deactivates every camera other than CurrentCamera and activates it.
        /// With blending disabled, the brain's default blend time is set to 0 before the switch and
        /// restored from CameraModeManager.DefaultBlend one frame after it, so the change is a cut.
        /// </summary>
        private System.Collections.IEnumerator DelaySetCamera(UnityEngine.Events.UnityAction callback, bool blendEnabled)
        {
            if (!blendEnabled)
            {
                //ブレンド処理を無効化
                CameraModeManager.Instance.CamBrain.m_DefaultBlend.m_Time = 0f;
            }
            yield return null;
            //カメラを有効化・無効化する
            if (fpsCam.gameObject.activeSelf && CurrentCamera.gameObject != fpsCam.gameObject)
            {
                fpsCam.gameObject.SetActive(false);
            }
            if (tpsCam1.gameObject.activeSelf && CurrentCamera.gameObject != tpsCam1.gameObject)
            {
                tpsCam1.gameObject.SetActive(false);
            }
            if (tpsCam2.gameObject.activeSelf && CurrentCamera.gameObject != tpsCam2.gameObject)
            {
                tpsCam2.gameObject.SetActive(false);
            }
            CurrentCamera.gameObject.SetActive(true);
            CurrentCamera.UpdateCameraState();

            if (!blendEnabled)
            {
                yield return null;
                //ブレンド時間を元に戻す
                CameraModeManager.Instance.CamBrain.m_DefaultBlend.m_Time = CameraModeManager.Instance.DefaultBlend.m_Time;
            }

            callback?.Invoke();
        }

        /// <summary>
        /// カメラ全てを非アクティブ化
        /// </summary>
        protected override void DisableAllCamera()
        {
            // Targets are cleared on all three cameras before they are deactivated.
            fpsCam.SetFollowTarget(null);
            fpsCam.SetLookAt(null);
            tpsCam1.SetFollowTarget(null);
            tpsCam1.SetLookAt(null);
            tpsCam2.SetFollowTarget(null);
            tpsCam2.SetLookAt(null);
            fpsCam.gameObject.SetActive(false);
            tpsCam1.gameObject.SetActive(false);
            tpsCam2.gameObject.SetActive(false);
        }

        /// <summary>
        /// カメラをヨー方向へ「add」度回転 (TPSセルフィーモードでの片手操作用)
        /// </summary>
        /// <param name="add"></param>
        public void TPSYawCamera(float add)
        {
            // Rotates the TPS camera that matches the current parent state, whichever view is
            // active.
            TPSCamera tps;
            if (!MoveManager.Instance.IsSetParent)
            {
                tps = tpsCam1;
            }
            else
            {
                tps = tpsCam2;
            }
            tps?.AddInputValueX(add);
        }
    }
}

/*
 * Runs the photo camera mode with two cameras: photoInCam, a third-person selfie camera for the
 * InCamera view, and photoOutCam, a first-person camera for the OutCamera view. Initialize only
 * sets the selfie flag and the OutCamera view, and ResetCameraMode binds both cameras to
 * CameraModeManager's transforms and turns jumping off. ChangeViewType switches cameras within the
 * same call. CameraModeUpdate applies zoom every frame, but applies drag rotation only in the
 * InCamera view with a non-VR controller.
 */
using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using UnityEngine;

namespace Delta.Device
{
    /// <summary>
    /// フォトカメラMode
    /// </summary>
    public class PhotoCameraMode : CameraModeBase
    {
        public TPSCamera photoInCam;        // 自撮りカメラ
        public FPSCamera photoOutCam;       // FPS カメラ

        /// <summary>
        /// カメラモードを取得
        /// </summary>
        public override CameraMode Mode
        {
            get { return CameraMode.Photo; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="obj"></param>
        public override void Initialize(object obj = null)
        {
            isSelfieCam = true;
            viewType = CameraViewType.OutCamera;
        }

        /// <summary>
        /// モード切り替え時呼ばれる処理
        /// </summary>
        public override void OnChangeCameraMode()
        {
            // Only the selfie view moves the avatar camera; the selfie camera's yaw input is reset
            // afterwards.
            if (viewType != CameraViewType.InCamera) { return; }
            photoInCam.SetFollowTarget(null);
            photoInCam.SetPrevPos();

            Camera camera = CameraModeManager.Instance.AvatarCamera;
            camera.transform.localPosition = photoInCam.transform.localPosition;
            camera.transform.LookAt(CameraModeManager.Instance.TPSLookAtTrans);
            photoInCam.ResetInputValueX();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="onGui"></param>
        public override void CameraModeUpdate(bool onGui)
        {
            // Zoom runs before the early returns below, so it applies in both views.
            ZoomUpdate();

            // CameraUIManager may be absent; when present, its name plate state and button are
            // refreshed every frame for the current view.
            if (CameraUIManager.Instance != null)
            {
                CameraUIManager.Instance.UpdateCameraNamePlateEnable(viewType);
                CameraUIManager.Instance.CameraNamePlateButtonSet(viewType);
            }

            if (viewType != CameraViewType.InCamera) { return; }
            var controller = MoveController.Instance as MoveControllerNonVR;
            if (controller == null)
            {
                return;
            }

            // Axis inversion is read again from ReverseCam on each left-click made while onGui is
            // false.
            if (Input.GetMouseButtonDown(0) && !onGui)
            {
                var moveCont = MoveController.Instance;
                photoInCam.InvertXAxisInput(moveCont.ReverseCam.x < 0f);
                photoInCam.InvertYAxisInput(moveCont.ReverseCam.y > 0f);
            }

            // Drag is divided by the current zoom level, so a more zoomed camera rotates more
            // slowly.
            var speed = MoveManager.Instance.mouseSpeed / CurrentCamera.ZoomLevel;
            Vector2 drag = controller.DragInput * speed;
            photoInCam.UpdateInputValue(drag);
        }

        /// <summary>
        /// ズーム更新処理
        /// </summary>
        private void ZoomUpdate()
        {
            // Button requests win: zoomIn over zoomOut, and both over the controller's
            // CameraZoomValue. Both flags are cleared every frame, so each request applies once. A
            // null controller only disables the analog zoom path.
            var controller = MoveController.Instance as MoveControllerNonVR;
            CameraBase tempCam = CurrentCamera;
            if (zoomIn)
            {
                tempCam.ZoomIn();
            }
            else if (zoomOut)
            {
                tempCam.ZoomOut();
            }
            else if (controller != null && controller.CameraZoomValue != 0f)
            {
                tempCam.Zoom(controller.CameraZoomValue);
            }
            zoomIn = false;
            zoomOut = false;
        }

        /// <summary>
        /// モードリセット
        /// </summary>
        public override void ResetCameraMode()
        {
            // Jumping is disabled while in photo mode.
            MoveManager.Instance.IsJumpable = false;

            // Either camera may be unassigned, so each is bound only if present.
            if (photoInCam != null)
            {
                photoInCam.SetLookAt(CameraModeManager.Instance.TPSLookAtTrans);
                photoInCam.SetFollowTarget(CameraModeManager.Instance.TPSFollowTrans);
                photoInCam.SetInputAxisName("","");
            }

            if (photoOutCam != null)
            {
                var lookAtTrans = CameraModeManager.Instance.FPSLookAtTrans;
                photoOutCam.SetLookAt(lookAtTrans);
                photoOutCam.SetFollowTarget(CameraModeManager.Instance.FPSFollowTrans);
            }

            SetCurrentViewType();

            base.ResetCameraMode();
        }

        /// <summary>
        /// 強制的にカメラの向きを合わせる
        /// </summary>
        public override void ForceCameraLookAt()
        {
            // Unlike NormalCameraMode, this works on whichever camera is current, clearing its
            // look-at binding and aiming its transform once at the current look-at position.
            CurrentCamera.SetLookAt(null);
            CurrentCamera.transform.LookAt(CurrentLookAtTransform.position);
        }

        /// <summary>
        /// 操作方法を決める処理
        /// </summary>
        public override void SetControllType()
        {
            var controller = MoveController.Instance as MoveControllerNonVR;
            switch (viewType)
            {
                case CameraViewType.InCamera:
                    controller?.ChangeControllType(MoveControllerNonVR.ControllType.Tps);
                    break;
                case CameraViewType.OutCamera:
                    controller?.ChangeControllType(MoveControllerNonVR.ControllType.Fps);
                    break;
            }
        }

        /// <summary>
        /// カメラの前方向を取得 (自撮り時は反転)
        /// </summary>
        /// <returns>カメラの前方向</returns>
        public override Vector3 GetCameraForward()
        {
            // In selfie mode the forward vector is negated; for example, a base forward of (0, 0,
            // 1) becomes (0, 0, -1).
            return base.GetCameraForward() * (isSelfieCam ? -1 : 1);
        }

        /// <summary>
        /// カメラ視点を切り替える
        /// </summary>
        /// <param name="viewType"></param>
        /// <param name="callback"></param>
        public override void ChangeViewType(CameraViewType viewType, UnityEngine.Events.UnityAction callback,bool blendEnabled)
        {
            // View types other than InCamera and OutCamera return without any change.
            if (viewType != CameraViewType.InCamera && viewType != CameraViewType.OutCamera)
            {
                return;
            }

            // The local selfie flag and CameraModeManager.IsNowSelfieCam are set together from the
            // requested view.
            isSelfieCam = viewType == CameraViewType.InCamera;
            CameraModeManager.Instance.IsNowSelfieCam = isSelfieCam;

            this.viewType = viewType;
            SetControllType();
            switch (viewType)
            {
                case CameraViewType.InCamera:
                    CurrentLookAtTransform = CameraModeManager.Instance.TPSLookAtTrans;
                    CurrentFollowTransform = CameraModeManager.Instance.TPSFollowTrans;
                    CurrentCamera = photoInCam;
                    photoInCam.SetInputAxisName("", "");
                    break;
                case CameraViewType.OutCamera:
                    CurrentLookAtTransform = CameraModeManager.Instance.FPSLookAtTrans;
                    CurrentFollowTransform = CameraModeManager.Instance.FPSFollowTrans;
                    CurrentCamera = photoOutCam;
                    break;
            }

            //カメラを有効化・無効化する
            if (photoInCam.gameObject.activeSelf && CurrentCamera.gameObject != photoInCam.gameObject)
            {
                photoInCam.gameObject.SetActive(false);
            }
            if (photoOutCam.gameObject.activeSelf && CurrentCamera.gameObject != photoOutCam.gameObject)
            {
                photoOutCam.gameObject.SetActive(false);
            }
            CurrentCamera.SetLookAt(CurrentLookAtTransform);
            CurrentCamera.SetFollowTarget(CurrentFollowTransform);
            CurrentCamera.gameObject.SetActive(true);
            CurrentCamera.UpdateCameraState();
        }

        /// <summary>
        /// カメラ全てを非アクティブ化
        /// </summary>
        protected override void DisableAllCamera()
        {
            // Targets are cleared on both cameras before they are deactivated.
            photoInCam.SetLookAt(null);
            photoInCam.SetFollowTarget(null);
            photoOutCam.SetLookAt(null);
            photoOutCam.SetFollowTarget(null);
            photoInCam.gameObject.SetActive(false);
            photoOutCam.gameObject.SetActive(false);
        }

        /// <summary>
        /// カメラをヨー方向へ「add」度回転 (TPSセルフィーモードでの片手操作用)
        /// </summary>
        /// <param name="add"></param>
        public void TPSYawCamera(float add)
        {
            // Yaw input always goes to the selfie camera, whichever view is active; if photoInCam
            // is unassigned, nothing happens.
            photoInCam?.AddInputValueX(add);
        }

    }
}

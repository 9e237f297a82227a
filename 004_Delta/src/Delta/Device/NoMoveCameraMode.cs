/*
 * Camera mode for CameraMode.NoMove. It starts in the Free view type and clears the zoom flags on
 * every update. Its camera controls are empty, so it manages no cameras. A view change only
 * records Fps or Tps. Movement direction comes from the avatar rather than a camera.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Device
{
    /// <summary>
    /// 移動不可時のカメラモード
    /// </summary>
    public class NoMoveCameraMode : CameraModeBase
    {
        public override CameraMode Mode
        {
            get { return CameraMode.NoMove; }
        }

        private void Awake()
        {
            // Free is only the starting value; ChangeViewType cannot set it back to Free.
            viewType = CameraViewType.Free;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize(object obj = null)
        {
            return;
        }

        /// <summary>
        /// カメラモード変更時に通知を受ける
        /// </summary>
        public override void OnChangeCameraMode()
        {
        }

        /// <summary>
        /// カメラモードのアップデート
        /// </summary>
        /// <param name="onGui"></param>
        public override void CameraModeUpdate(bool onGui)
        {
            ZoomUpdate();
        }

        /// <summary>
        /// ズームの更新
        /// </summary>
        private void ZoomUpdate()
        {
            // Zoom requests are dropped every update, so this mode never zooms.
            zoomIn = false;
            zoomOut = false;
        }

        /// <summary>
        /// 視点切り替え
        /// </summary>
        /// <param name="viewType"></param>
        public override void ChangeViewType(CameraViewType viewType, UnityAction callback, bool blendEnabled)
        {
            // Only Fps and Tps are stored; any other type is ignored. No camera is switched, and
            // the callback and blend arguments are unused.
            if (viewType != CameraViewType.Fps && viewType != CameraViewType.Tps) return;
            this.viewType = viewType;
        }

        /// <summary>
        /// カメラモードコントロール開始時
        /// </summary>
        public override void SetControllType()
        {
        }

        /// <summary>
        /// プレイヤーを常にカメラでトラッキングする
        /// </summary>
        public override void ForceCameraLookAt()
        {
        }

        /// <summary>
        /// 全カメラの無効化
        /// </summary>
        protected override void DisableAllCamera()
        {
        }

        public override Vector3 GetCameraForward()
        {
            // Falls back to world forward when no MoveManager exists. Otherwise the avatar's
            // facing is used, so movement follows the avatar whatever the camera shows.
            if(!MoveManager.HasInstance)
            {
                return Vector3.forward;
            }

            return MoveManager.Instance.GetAvatarForward();
        }
    }
}

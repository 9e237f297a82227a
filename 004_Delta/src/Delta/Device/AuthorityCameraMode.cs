/*
 * Camera mode for CameraMode.Authority that does almost nothing. It starts in the Free view type,
 * and each update only clears the zoom flags so zoom requests never build up. Every other override
 * is empty, so while this mode is active it neither switches views, changes targets nor enables or
 * disables cameras.
 */
using Cinemachine;
using Delta.Avatar;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Device
{
    /// <summary>
    /// 主体変更時仕様カメラモード
    /// </summary>
    public class AuthorityCameraMode : CameraModeBase
    {
        public override CameraMode Mode
        {
            get { return CameraMode.Authority; }
        }

        private void Awake()
        {
            // Set in Awake rather than Initialize, so ViewType reports Free even before the
            // manager initializes the mode.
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
            // Any zoom request set since the last update is discarded without effect.
            zoomIn = false;
            zoomOut = false;
        }

        /// <summary>
        /// 視点切り替え
        /// </summary>
        /// <param name="viewType"></param>
        public override void ChangeViewType(CameraViewType viewType, UnityAction callback, bool blendEnabled)
        {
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
    }
}

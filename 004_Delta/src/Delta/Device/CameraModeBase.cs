/*
 * Abstract base for each camera mode component that CameraModeManager switches between. It holds
 * the shared state: the stored view type, zoom request flags, and the follow and look-at targets
 * and camera currently under control. The manager calls SetControllType and OnChangeCameraMode
 * when switching, CameraModeUpdate each update, and ResetCameraMode and ResetInputValue when
 * setting up a mode. Because OnDisable calls DisableAllCamera, deactivating a mode's GameObject
 * also shuts down that mode's cameras.
 */
using Cinemachine;
using Delta.Avatar;
using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Ui;
using Delta.Ui.GameMenu;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Device
{
    /// <summary>
    /// カメラモードベース
    /// </summary>
    public abstract class CameraModeBase : MonoBehaviour
    {
        // 視点
        protected CameraViewType viewType;
        // カメラモード
        public abstract CameraMode Mode { get; }
        // ズームインフラグ
        public bool zoomIn { get; set; }
        // ズームアウトフラグ
        public bool zoomOut { get; set; }

        public bool isSelfieCam { get; set; }

        // コントロール時(拡大・方向回転操作)の追従オブジェクト
        public Transform CurrentFollowTransform { get; set; }
        // コントロール時(拡大・方向回転操作)の注視オブジェクト
        public Transform CurrentLookAtTransform { get; set; }
        // 現在のカメラ
        public CameraBase CurrentCamera { get; set; }

        public CameraViewType ViewType
        {
            get { return viewType; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public abstract void Initialize(object obj = null);

        /// <summary>
        /// カメラモード変更時に通知を受ける
        /// </summary>
        public abstract void OnChangeCameraMode();

        /// <summary>
        /// カメラモードのアップデート
        /// </summary>
        /// <param name="onGui"></param>
        public abstract void CameraModeUpdate(bool onGui);

        /// <summary>
        /// 操作入力値をリセットしたい際にオーバーライドして呼び出す
        /// </summary>
        public virtual void ResetInputValue()
        {

        }

        /// <summary>
        /// カメラの再セットアップ(アバターモデル変更時)
        /// </summary>
        public virtual void ResetCameraMode()
        {
            // Zoom(0) sets the current camera's zoom rate back to zero. The cast to
            // MoveControllerNonVR yields null when the active controller is a different type, and
            // then that reset is skipped.
            CurrentCamera?.Zoom(0f);

            var pc = MoveController.Instance as MoveControllerNonVR;
            pc?.ResetCameraZoom();
        }

        /// <summary>
        /// プレイヤーを常にカメラでトラッキングする
        /// </summary>
        public abstract void ForceCameraLookAt();

        /// <summary>
        /// カメラモードで行う操作の設定
        /// </summary>
        public abstract void SetControllType();

        /// <summary>
        /// 操作中のカメラの注視オブジェクトをリセットする
        /// </summary>
        public virtual void UnsetCurrentCameraLookAt()
        {
            CurrentCamera?.SetLookAt(null);
        }

        /// <summary>
        /// 視点切り替え
        /// </summary>
        /// <param name="viewType"></param>
        public abstract void ChangeViewType(CameraViewType viewType, UnityAction callback = null, bool blendEnabled = true);

        /// <summary>
        /// 前回設定された視点のタイプに切り替え
        /// </summary>
        public virtual void SetCurrentViewType()
        {
            // Reapplies the stored view type with the default arguments: no callback and blending
            // on.
            ChangeViewType(viewType);
        }

        /// <summary>
        /// バーチャルカメラの見る先をセットする
        /// </summary>
        public void CameraLookAt()
        {
            // Does nothing until a look-at target has been assigned.
            if (CurrentLookAtTransform == null) return;
            CurrentCamera.LookAt(CurrentLookAtTransform);
        }

        /// <summary>
        /// カメラ前方ベクトルを返す
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetCameraForward()
        {
            var dm = DeviceTypeManager.Instance;
            // For device type values of 4 and above, when ui3D is off, forward is the direction
            // from the controlled camera to its look-at target. For example, a target at (0,1,5)
            // and a camera at (0,1,0) give (0,0,1). Otherwise forward comes from
            // DeviceTypeManager's camera.
            if ((int)dm.device >= 4
				&& !dm.ui3D)
            {
                if (CurrentLookAtTransform == null || CurrentCamera == null) return Vector3.forward;
                return (CurrentLookAtTransform.position - CurrentCamera.transform.position).normalized;
            }
            if (dm.Camera_ == null) return Vector3.forward;
            return dm.Camera_.transform.forward;
        }

        /// <summary>
        /// カメラ右ベクトルを返す
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetCameraRight()
        {
            // Unity's boolean check also treats a destroyed camera as missing, and then world
            // right is returned.
            if (!CurrentCamera) return Vector3.right;
            return CurrentCamera.transform.right;
        }

        /// <summary>
        /// オブジェクトを非アクティブにする
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected IEnumerator DelayDisableObject(GameObject obj)
        {
            // Waits one frame before deactivating, so the object stays active for the rest of the
            // current frame.
            yield return null;
            obj.SetActive(false);
        }

        /// <summary>
        /// 全カメラの無効化
        /// </summary>
        protected abstract void DisableAllCamera();

        protected void OnDisable()
        {
            // Concrete modes implement DisableAllCamera; deactivating a mode object therefore
            // turns its cameras off as well.
            DisableAllCamera();
        }
    }
}

/*
 * Singleton that owns one camera mode component per CameraMode value and switches between them.
 * ChangeCameraMode disables the CinemachineBrain, activates the new mode and tells the outgoing
 * instance about the change. Coming from mode value 7, it deactivates the other slots and finishes
 * at once. Otherwise the SetupCamera coroutine re-enables the brain, waits one frame and then
 * deactivates the previous mode. isCameraChanging stays true from the start of a switch or view
 * change until that work ends; for a view change this is after any brain blend has finished. The
 * manager also tracks selfie camera state, exits Photo mode and forwards yaw input to the Normal
 * or Photo mode.
 */
using Cinemachine;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Delta.Device
{
    /// <summary>
    /// カメラモード管理
    /// </summary>
    public class CameraModeManager : SingletonMonoBehaviour<CameraModeManager>
    {
        /// <summary>
        /// カメラの種類
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(CameraMode))]
        private CameraModeBase[] cameraModes = new CameraModeBase[6];

        /// <summary>
        /// 現在のカメラモード
        /// </summary>
        public static CameraMode CurrentCameraMode { get; private set; } = CameraMode.None;

        /// <summary>
        /// 現在のカメラモードのインスタンス
        /// </summary>
        public CameraModeBase CurrentCameraModeInstance { get; private set; } = null;

        /// <summary>
        /// Returns null when HasInstance is false, instead of reaching through Instance.
        /// </summary>
        public static CameraModeBase GetCurrentCameraModeInstance()
        {
            if (!HasInstance) return null;
            return Instance.CurrentCameraModeInstance;
        }

        /// <summary>
        /// FPS視点の追従先のtransform
        /// </summary>
        public Transform FPSFollowTrans { get; set; } = null;

        /// <summary>
        /// TPS視点の追従先のtransform
        /// </summary>
        public Transform TPSFollowTrans { get; set; } = null;

        /// <summary>
        /// FPS視点の注視先のtransform
        /// </summary>
        public Transform FPSLookAtTrans { get; set; } = null;

        /// <summary>
        /// TPS視点の注視先のtransform
        /// </summary>
        public Transform TPSLookAtTrans { get; set; } = null;

        /// <summary>
        /// Pixiv投稿受付窓口のカメラトランス
        /// </summary>
        public Transform PixivTrans { get; set; }

        /// <summary>
        /// シネマシンカメラブレイン
        /// </summary>
        public CinemachineBrain CamBrain { get; set; } = null;

        /// <summary>
        /// ブレンディングの状態保持
        /// </summary>
        public CinemachineBlendDefinition DefaultBlend { get; private set; } = new CinemachineBlendDefinition();

        /// <summary>
        /// 前回が自撮りカメラだったか
        /// </summary>
        public bool IsPrevSelfieCam { get; private set; }

        private bool isNowSelfieCam = false;

        /// <summary>
        /// 今回が自撮りカメラだったか
        /// </summary>
        public bool IsNowSelfieCam
        {
            get { return isNowSelfieCam; }
            // Each assignment moves the old value into IsPrevSelfieCam first. Setting true twice
            // in a row therefore leaves both flags true.
            set
            {
                IsPrevSelfieCam = isNowSelfieCam;
                isNowSelfieCam = value;
            }
        }

        /// <summary>
        /// カメラ変更中
        /// </summary>
        public bool isCameraChanging { get; private set; } = false;

        private Camera avatarCamera;

        /// <summary>
        /// モーションキャプチャ移動用カメラ
        /// </summary>
        public Camera AvatarCamera
        {
            get { return avatarCamera; }
            set
            {
                avatarCamera = value;
                // The assigned camera must carry a CinemachineBrain, because its default blend is
                // read right away.
                CamBrain = avatarCamera.GetComponent<CinemachineBrain>();
                DefaultBlend = CamBrain.m_DefaultBlend;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // The mode is static and outlives any instance, so it is reset here, which lets the
            // first ChangeCameraMode pass the same-mode check.
            CurrentCameraMode = CameraMode.None;
        }

        /// <summary>
        /// 全カメラの初期化
        /// </summary>
        public void Initialize()
        {
            // 1人称視点のカメラ特殊
            if (5 < cameraModes.Length)
            {
                // Slot 5 is reparented under DeviceTypeManager and moved to the world origin, but
                // only when the array has more than five entries and both objects exist.
                var fpsCam = cameraModes[5];
                if (DeviceTypeManager.HasInstance && fpsCam != null)
                {
                    fpsCam.transform.SetParent(DeviceTypeManager.Instance.transform);
                    fpsCam.transform.position = new Vector3(0, 0, 0);
                }
            }

            foreach (var camera in cameraModes)
            {
                // Every non-empty slot is initialized before any mode is switched to.
                camera?.Initialize();
            }

            ChangeCameraMode(CameraMode.Normal);

			//デバイスの種類に応じて視点の設定
			var dm = DeviceTypeManager.Instance;
			// The same device test as GetCameraForward: device values of 4 and above without ui3D
			// start in the Fps view.
			if ((int)dm.device >= 4
				&& !dm.ui3D)
			{
				ChangeCameraViewType(CameraViewType.Fps);
			}

		}

        /// <summary>
        /// カメラモード変更
        /// </summary>
        /// <param name="mode"></param>
        public void ChangeCameraMode(CameraMode mode)
        {
            // Asking for the current mode does nothing. ChangeToNormalCameraMode(true) clears the
            // mode to None first, so this check cannot block it.
            if (CurrentCameraMode == mode) return;
            if (CamBrain) CamBrain.enabled = false;
            isCameraChanging = true;
            // Saved before CurrentCameraMode is overwritten, because the cleanup below has to know
            // which mode was left.
            int prev = (int)CurrentCameraMode;

            CurrentCameraMode = mode;
            var cam = cameraModes[(int)mode];
            if (cam)
            {
                cam.gameObject.SetActive(true);
                cam.SetControllType();
                // CurrentCameraModeInstance has not been replaced yet, so this notifies the
                // outgoing mode, not the new one.
                CurrentCameraModeInstance?.OnChangeCameraMode();
            }
            else
            {
                // An empty slot activates nothing and clears the selfie flag;
                // CurrentCameraModeInstance then becomes null below.
                IsNowSelfieCam = false;
            }

            // The bridge gimmick's world action is switched off in Photo mode and on in every
            // other mode.
            if(IW_Bridge.HasInstance && IW_Bridge.Instance.BridgeGimmick!= null)
            {
                if(CurrentCameraMode== CameraMode.Photo)
                {
                    IW_Bridge.Instance.BridgeGimmick.IsSetWorldAction = false;
                }
                else
                {
                    IW_Bridge.Instance.BridgeGimmick.IsSetWorldAction = true;
                }
            }

            // When leaving mode value 7, slots 0 to 5 other than the new mode are deactivated
            // right away. The brain is re-enabled, zoom and input are reset, and the changing flag
            // is cleared in the same call.
            if (prev == 7)
            {
                for (int i = 0, len = 6; i < len; i++)
                {
                    if(i != (int)mode && i < cameraModes.Length && cameraModes[i] != null)
                    {
                        cameraModes[i].gameObject.SetActive(false);
                    }
                }
                if (CamBrain) CamBrain.enabled = true;
                CurrentCameraModeInstance = cameraModes[(int)mode];
                CurrentCameraModeInstance?.ResetCameraMode();
                CurrentCameraModeInstance?.ResetInputValue();
                isCameraChanging = false;
                return;
            }

            CurrentCameraModeInstance = cameraModes[(int)mode];
            // The new instance is assigned before the coroutine starts, so SetupCamera resets the
            // new mode and not the old one.
            StartCoroutine(SetupCamera(prev));
        }

        /// <summary>
        /// カメラモードを通常カメラに変更する
        /// <para>一部カメラモード内遷移を防止するためにforceをtrueにして呼び出す</para>
        /// </summary>
        /// <param name="force"></param>
        public void ChangeToNormalCameraMode(bool force=false)
        {
            if (force)
            {
                CurrentCameraMode = CameraMode.None;
            }

            ChangeCameraMode(CameraMode.Normal);
        }

        /// <summary>
        /// カメラの視点切り替え
        /// </summary>
        /// <param name="viewType"></param>
        public void ChangeCameraViewType(CameraViewType viewType)
        {
            isCameraChanging = true;
            CurrentCameraModeInstance?.ChangeViewType(viewType);
            // The flag is cleared by the coroutine, not here, so it stays set while any blend is
            // running.
            StartCoroutine(DelayDisableCameraChangingFlag());
        }

        private IEnumerator DelayDisableCameraChangingFlag()
        {
            // Waits one frame before checking IsBlending, so that the view change can start a
            // blend, then waits until the blend ends.
            yield return null;

            if (CamBrain)
            {
                while (CamBrain.IsBlending)
                {
                    yield return null;
                }
            }

            isCameraChanging = false;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void UpdateCurrentCameraMode(bool onGui)
        {
            CurrentCameraModeInstance?.CameraModeUpdate(onGui);
        }

        /// <summary>
        /// カメラのセットアップ
        /// </summary>
        private IEnumerator SetupCamera(int prevCameraMode)
        {
            // The new mode's camera gets a frame with the brain enabled before the previous mode
            // is deactivated, so the brain can move to it first.
            if (CamBrain) CamBrain.enabled = true;
            yield return null;
            var dm = DeviceTypeManager.Instance;
            if ((int)dm.device >= 4
                && !dm.ui3D)
			{
                // Zoom reset on switch happens only for the same device condition used in
                // Initialize.
                CurrentCameraModeInstance?.ResetCameraMode();
            }
            cameraModes[prevCameraMode]?.gameObject.SetActive(false);
            isCameraChanging = false;

        }

        /// <summary>
        /// バーチャルカメラ1フレーム非アクティブにして位置補正を利かせる
        /// </summary>
        /// <returns></returns>
        public IEnumerator OneFrameDisableCurrentCamera()
        {
            // Yields nothing when there is no current mode or camera. Otherwise the camera is off
            // for exactly one frame.
            GameObject camObj = CurrentCameraModeInstance?.CurrentCamera?.gameObject;
            if (camObj == null) yield break;

            camObj.SetActive(false);
            yield return null;
            camObj.SetActive(true);
        }

        /// <summary>
        /// カメラの終了
        /// </summary>
        public void ExitCameraMode(System.Action onExit=null)
        {
            // With no callback given, the camera UI manager's exit handler is used.
            if (onExit == null) onExit = SingletonMonoBehaviour<CameraUIManager>.Instance.OnExitCameraMode;

            if (CurrentCameraMode == CameraMode.Photo)
            {
                //プレイヤー名表示枠を設定に戻す
                SingletonMonoBehaviour<OtherAvatarManager>.Instance.SetNamePlateActiveAll(AppConfig.Instance.showOtherNamePlate);
                SingletonMonoBehaviour<Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(AppConfig.Instance.showPlayerNamePlate, true);

                //カメラをもとに戻す
				ChangeToNormalCameraMode();
            }

            // アプリのメニューに戻る
            onExit?.Invoke();
        }

        public void TPSCameraYaw(float add)
        {
            // Only the Normal and Photo modes take yaw input; in any other mode the call is
            // ignored.
            switch (CurrentCameraMode)
            {
                case CameraMode.Normal:
                    (cameraModes[(int)CurrentCameraMode] as NormalCameraMode).TPSYawCamera(add);
                    break;
                case CameraMode.Photo:
                    (cameraModes[(int)CurrentCameraMode] as PhotoCameraMode).TPSYawCamera(add);
                    break;
            }
        }
    }
}

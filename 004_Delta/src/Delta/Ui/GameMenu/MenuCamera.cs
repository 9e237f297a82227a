/*
 * Camera menu that wires five collider buttons in Initialize, and on Open shows the authority
 * title and button only for managers. Every button ends in CloseWindow, which plays the cancel
 * sound for the close button and the OK sound otherwise, then closes the menu. The photo button
 * may first switch the move controller into photo mode, depending on the device, and then shows
 * the camera UI.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.MainUI;
using Delta.Sound;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// カメラメニュー
	/// </summary>
	public class MenuCamera : MenuBase
	{
		/// <summary>閉じるボタン</summary>
		[SerializeField]
		private UiColliderCallbacker close;

		/// <summary>フォトモードボタン</summary>
		[SerializeField]
		private UiColliderCallbacker photo;

		/// <summary>ハコスコボタン</summary>
		[SerializeField]
		private UiColliderCallbacker hakosuko;

        [SerializeField]
		private UiColliderCallbacker presence;

        [SerializeField]
		private UiColliderCallbacker authority;

        [SerializeField]
        private GameObject authorityTitleObject;

        [SerializeField]
        private GameObject authorityButtonObject;

		// カメラ操作機能を持ったコントローラー
		private MoveControllerNonVR moveController;

		/// <summary>
		/// メニュー用初期化関数。インスタンス化直後に呼ばれる。
		/// </summary>
		public override void Initialize(string option = null)
		{
			// as yields null when the singleton is not a MoveControllerNonVR, which is why the
			// mode change below uses ?.
			moveController = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;

			close.Callback = OnClose;
			photo.Callback = OnPhoto;
			hakosuko.Callback = OnHakosuko;
			presence.Callback = OnPresence;
			authority.Callback = OnAuthority;
		}


		/// <summary>
		/// メニュー遷移で表示された時に呼ばれる
		/// </summary>
		public override void Open()
		{
			// Relies on enum order: MANAGER and every authority value above it count as active.
			var active = SingletonMonoBehaviour<UserInfoManager>.Instance.userRoomAuthority >= IwSdk.Common.Constant.IW_AuthorityType.MANAGER;
            authorityTitleObject?.SetActive(active);
            authorityButtonObject?.SetActive(active);
            base.Open();            
		}

		/// <summary>
		/// ウィンドウを閉じる
		/// </summary>
		/// <param name="onClickClose">falseの時は閉じるボタン以外を押したとき</param>
		private void CloseWindow(bool onClickClose)
		{
			// SE
			var sename = onClickClose ? "se_common_cancel" : "se_common_ok";
			IWAudioManager.Instance.PlaySound(sename);
			Close();
		}

		/// <summary>
		/// 閉じるボタンを押したとき
		/// </summary>
		private void OnClose()
		{
			CloseWindow(true);
		}

		/// <summary>
		/// フォトモードを起動可能であればフォトモードをONにし、撮影UIをONする
		/// </summary>
		private void OnPhoto()
		{
			// Compares Device values by declaration order, so iOS and every value after it pass,
			// unless 3D UI is on.
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.iOS && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
			{
				SingletonMonoBehaviour<DeviceTypeManager>.Instance.GetHand(HandControllerBase.HandType.L).isEnableSelectGimmik = false;
				// ジョイスティック撮影画面用のコントローラーのみ使う
				if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
				{
					((MoveControllerSmartphone)moveController).HideOtherJoyStickUI();
				}
				moveController?.ChangeCameraMode(CameraMode.Photo);
			}
			// The camera UI is shown and the window closed even when the photo-mode branch was
			// skipped.
			SingletonMonoBehaviour<CameraUIManager>.Instance.ShowCurrentCameraUI();
			CloseWindow(false);
		}

		/// <summary>
		/// ハコスコボタンを押したとき
		/// </summary>
		void OnHakosuko()
		{
			CloseWindow(false);
		}

        void OnPresence()
        {
            CloseWindow(false);
        }

        void OnAuthority() {
            CloseWindow(false);
        }
	}
}

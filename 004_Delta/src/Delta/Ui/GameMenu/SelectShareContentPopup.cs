/*
 * Chooser between starting a live camera share and a screen share. Initialize stores the target
 * object and bitrate, sets the button labels, and adds the "SelectShareContentPopup" key to
 * MoveController's EnableControlStacker. Each button handler closes this popup, opens the matching
 * setup popup with the stored object and bitrate, and removes the key. EnterAction binds the three
 * collider buttons, and OnDestroy removes the key once more.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class SelectShareContentPopup : PopupBase
	{
		[SerializeField]
		protected UiColliderCallbacker eventButton1;

		[SerializeField]
		protected UiColliderCallbacker eventButton2;

		[SerializeField]
		protected UiColliderCallbacker eventButtonCancel;

		[SerializeField]
		private Text title;

		[SerializeField]
		protected Text body;

		[SerializeField]
		GameObject viewingObject_;

		/// <summary>
		/// Defaults to 0 and is passed through unchanged to the setup popup that opens next.
		/// </summary>
		int bitrate_;

		/// <summary>
		/// 表示時に呼ばれる
		/// </summary>
		public void Initialize(GameObject viewingObject, int bitrate = 0)
		{
			viewingObject_ = viewingObject;
			bitrate_ = bitrate;
			// デバッグ用文言
			eventButton1.SetText = "ライブカメラの開始 (β)"; // Label
			eventButton2.SetText = "画面共有の開始 (β)"; // Label

			//移動コントローラーのスタッカに追加する
			SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControlStacker.Add("SelectShareContentPopup");
		}

		public void Event1()
		{
			// The next popup is opened from the close callback, after this one has closed. The key
			// removal below runs at once, without waiting for that.
			Close(() =>
			{
				((SetupShareCameraPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/SetupShareCameraPopup")).Initialize(viewingObject_, SetupShareCameraPopup.Mode.Share, bitrate_);
			});
			//ポップアップが閉じたら移動禁止を外す
			SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControlStacker.Remove("SelectShareContentPopup");
		}

		public void Event2()
		{
			Close(() =>
			{
				((SetupShareScreenPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/SetupShareScreenPopup")).Initialize(viewingObject_, bitrate_);
			});
			//ポップアップが閉じたら移動禁止を外す
			SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControlStacker.Remove("SelectShareContentPopup");
		}

		public void EventCancel()
		{
			Close();
			//ポップアップが閉じたら移動禁止を外す
			SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControlStacker.Remove("SelectShareContentPopup");
		}

		protected override IEnumerator EnterAction()
		{
			// 返し
			eventButton1.ClearCallback();
			eventButton1.Callback = Event1;

			eventButton2.ClearCallback();
			eventButton2.Callback = Event2;

			eventButtonCancel.ClearCallback();
			eventButtonCancel.Callback = EventCancel;

			yield return base.EnterAction();
		}
		/// <summary>
		/// This covers a popup destroyed without any button being pressed. The string must match
		/// the key added in Initialize.
		/// </summary>
		public void OnDestroy()
		{
			//ポップアップが閉じたら移動禁止を外す
			SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControlStacker.Remove("SelectShareContentPopup");
		}
	}
}

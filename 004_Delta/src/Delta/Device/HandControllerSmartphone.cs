/*
 * Drives a touch or mouse hand on a phone as the left hand, registering with DeviceTypeManager in
 * Start and calling HandAction every frame from Update. Outside XR, Update turns the Escape key
 * into a quit confirmation popup unless a webview is shown. HandAction acts only when ui3D is off:
 * it brackets gimmick selection with PreGimmickHit and PostGimmickHit, arms a click on press, and
 * lets a release within 4 pixels reach the 3D UI. In XR, Escape starts the ToDefaultMode
 * coroutine, which restores normal camera control and UI raycasting, then unloads the XR device.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.UI;
using UniRx.Async;
using UnityEngine.XR;
using Delta.Ui.GameMenu;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.VtClient;
using Delta.Webview;

namespace Delta.Device
{
	/// <summary>
	/// スマートフォンハンドコントローラ
	/// </summary>
	public class HandControllerSmartphone : HandControllerBase
	{
		#region define variable
		/// <summary>
		/// Device name handed to XRSettings.LoadDeviceByName to leave XR.
		/// </summary>
		private const string NONE = "None";
		#endregion


		#region callback function

		protected override HandType GetHandType()
		{
			return HandType.L;
		}

		void Start()
		{
			SingletonMonoBehaviour<DeviceTypeManager>.Instance.SetHandControoller(GetHandType(), this);
		}
		// Update is called once per frame
		private void Update()
		{
			// Escape opens the quit popup only outside XR; in XR the same key is handled inside
			// HandAction.
			if (!XRSettings.enabled)
			{
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					if (!PopupManager.Instance.IsExistsPage())
					{
						OpenAppExitPopup();
					}
					else if (!PopupManager.Instance.PopupAnimation)
					{
						OpenAppExitPopup();
					}
				}
			}

			HandAction();
		}
		#endregion


		#region public function

		/// <summary>
		/// アクション処理
		/// </summary>
		public override void HandAction()
		{
			// When ui3D is on, this method does nothing.
			if (!SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
			{
				var camera = SingletonMonoBehaviour<DeviceTypeManager>.Instance.CurrentCamera;

				// BridgeGimmickが作成済みの場合、ゲットする
				if (IW_Bridge.Instance.BridgeGimmick != null)
				{
					// 各フレーム処理の前にnullで初期化
					// →重量物ものｇを拾って投げる場合と自由に動ける状態で保持してる場合を切り替えることを考慮
					IW_Bridge.Instance.BridgeGimmick.PreGimmickHit(GetHandType());
					// ギミックでカメラを使用する場合は、カメラを切替
					camera = IW_Bridge.Instance.BridgeGimmick.SwitchCamera(camera, false);
				}

				// ギミック処理
				if (camera != null && IW_Bridge.Instance.BridgeGimmick != null)
				{
					if (Input.GetMouseButtonDown(0))
					{
						clickActionStartPosition_ = Input.mousePosition;
						clickActionEnabled_ = true;
					}

					if (clickActionEnabled_)
					{
						var diff = clickActionStartPosition_ - Input.mousePosition;
						// Movement of 4 pixels or more, or active movement input, cancels the
						// pending click.
						if (diff.magnitude >= 4f || SingletonMonoBehaviour<MoveController>.Instance.OnMoveInput)
						{
							clickActionEnabled_ = false;
						}
					}

					// Right press releases only when selection is enabled and this hand holds
					// something; otherwise selection runs only while the left button is held or on
					// the frame it is released.
					if (isEnableSelectGimmik && Input.GetMouseButtonDown(1))
					{// 右クリックで unGraﾑを実行する
						if (IW_Bridge.Instance.BridgeGimmick.isPickedUp(GetHandType()))
							GrabRelease();
					}
                    else if (Input.GetMouseButtonUp(0) || Input.GetMouseButton(0))
					{
						// GUIヒット判定
						bool is_gui_hit = MoveControllerSmartphone.isGUIHit(Input.mousePosition);
						// The GUI test above still runs while selection is gated off, so UiSelect
						// and clicks stay available.
						if (isEnableSelectGimmik && SingletonMonoBehaviour<UiButtonManager>.Instance.disableTimer <= 0.0f)
						{
							// クリック
							Ray ray = camera.ScreenPointToRay(Input.mousePosition);
							Vector3 centerPos = Vector3.zero;
							// Execution needs both a selection and a left release in this frame.
							if (IW_Bridge.Instance.BridgeGimmick.UpdateGimmickSelect(ray,
								is_gui_hit, out centerPos, GetHandType(), 10f) && Input.GetMouseButtonUp(0))
							{
								IW_Bridge.Instance.BridgeGimmick.UpdateGimmickExecute(GetHandType());
							}
						}
						if (is_gui_hit == false)
						{
							UiSelect();
							// UI 触りなしで 3D mode クリック判定
							if (Input.GetMouseButtonUp(0) && clickActionEnabled_)
							{
								// クリックが反応する
								clickActionEnabled_ = false;
								var diff = clickActionStartPosition_ - Input.mousePosition;
								if (diff.magnitude < 4f)
								{
									UI3DColChecker.ActionUp(ref nowHitUi, ref nowHitVRKey);
								}
							}
						}
					}

					// Outside XR the return also skips PostGimmickHit for this frame; in XR the
					// coroutine is started by its method name.
					if (Input.GetKeyDown(KeyCode.Escape))
					{
						if (!XRSettings.enabled)
						{
							return;
						}
						StartCoroutine("ToDefaultMode");
					}
				}

                // BridgeGimmickが作成済みの場合
                if (IW_Bridge.Instance.BridgeGimmick != null)
                {
                    // Called once per frame whenever the gimmick exists, with the pointer and
                    // button states.
                    IW_Bridge.Instance.BridgeGimmick.PostGimmickHit(GetHandType(), true, Input.mousePosition,
                    Input.GetMouseButtonDown(0),
                    Input.GetMouseButton(0));
                }
			}
		}
		#endregion


		#region protected & private function

		/// <summary>
		/// UI3Dに対して、レイが当たったかを検知
		/// </summary>
		protected override void UiSelect()
		{
			// ここでは使われないmain cameraじゃない場合があるので除外
			if (null == SingletonMonoBehaviour<DeviceTypeManager>.Instance.CurrentCamera)
			{
				return;
			}

			Ray ray = SingletonMonoBehaviour<DeviceTypeManager>.Instance.CurrentCamera.ScreenPointToRay(Input.mousePosition);

			bool pushGui = false;
			RaycastHit[] rayCastHits = Physics.RaycastAll(ray, 30f);
			foreach (var hit in rayCastHits)
			{
				// The loop ends at the first hit whose UI carries the tag, recording the ray
				// origin in PrevAccelerator.
				UI3DColChecker.GetRayHit(hit, ref nowHitUi, ref nowHitVRKey);
				if (nowHitUi == null)
				{
					continue;
				}

				if (nowHitUi.tag == "OtherSmallProfile")
				{
					PrevAccelerator = ray.origin;
					pushGui = true;
				}

				if (pushGui)
				{
					break;
				}
			}

			if (!pushGui)
			{
				// Without a tagged hit, the references go to NullRay.
				UI3DColChecker.NullRay(ref nowHitUi, ref nowHitVRKey);
			}
		}

		/// <summary>
		/// Restores non-XR play: camera control, movement, screen objects, the GraphicRaycasters on
		/// MainMenu and the child named CameraUI, and post-processing, before unloading the XR
		/// device.
		/// </summary>
		private System.Collections.IEnumerator ToDefaultMode()
		{
			var moveCtrl = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerSmartphone;
			moveCtrl.SetActiveCameraControllWithCinemachine(true);
			SingletonMonoBehaviour<MoveController>.Instance.EnableControl = true;
			moveCtrl.SetActiveObject(true);
			MainMenu.Instance.GetComponent<GraphicRaycaster>().enabled = true;
			moveCtrl.gameObject.transform.Find("CameraUI").GetComponent<GraphicRaycaster>().enabled = true;

			// 通常画面に移行したらレースゲームのポストプロセスを戻す
			VtClient.Gimmick.IW_BridgeGimmick.PostProcessEnable(true);

			// xr disable
			XRSettings.LoadDeviceByName(NONE);
			// Unity applies LoadDeviceByName at the end of the frame, so XR is switched off only
			// on the next frame.
			yield return null;
			XRSettings.enabled = false;
		}

		/// <summary>
		/// ハウジングモード時、選択状態に戻す際の処理
		/// </summary>
		public void HousingAction()
		{
		}

		public override void SetHousingMode()
		{
			// Base behaviour runs first, then any grab this hand holds is released.
			base.SetHousingMode();

			// リリース
			if (IW_Bridge.Instance.BridgeGimmick.isPickedUp(GetHandType()))
				GrabRelease();
		}

		void OpenAppExitPopup()
		{
			// No quit popup while a webview is shown.
			if (WebviewControl.Instance.isDispWebview)
			{
				return;
			}
			var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", true) as Common2ButtonPopup;
			if (popup != null)
			{
				popup.Initialize(
					Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_handcontrollersmartphone_1_1"),
					new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => {
						// Background running is switched off before quitting.
						Application.runInBackground = false;
						Application.Quit(); }, true, "se_common_ok"),
					new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"));
			}
		}

		#endregion

	}
}

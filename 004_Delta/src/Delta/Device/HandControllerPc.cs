/*
 * Drives a desktop mouse-and-keyboard hand as the left hand: Start registers it with
 * DeviceTypeManager, and Update handles the GameEscape button before calling HandAction each
 * frame. HandAction has two modes chosen by the ui3D flag. With ui3D off, a ray from the mouse is
 * fed to the bridge gimmick between PreGimmickHit and PostGimmickHit, and a release counts as a
 * click only within 4 pixels of the press. With ui3D on, a Non/Down/Up/Scroll state machine uses
 * UiSelect, IsScroll, Scroll and StateNon to tell taps from drags and to give scrolling inertia.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Ui.Common;
using Delta.VtClient;

namespace Delta.Device
{
	/// <summary>
	/// PCハンドコントローラ
	/// </summary>
	public class HandControllerPc : HandControllerBase
	{
		#region define variable

		private float gimmickInteractRange = 2f;

		#endregion

		#region callback function

		/// <summary>
		/// The PC mouse reports itself as the left hand; this value keys the DeviceTypeManager
		/// registration and every gimmick call below.
		/// </summary>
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
			// Escape handling is skipped entirely while AppConfig.IsCloudGaming is set.
			if (Input.GetButtonDown("GameEscape") && !AppConfig.IsCloudGaming)
			{
				// Queued exit handlers take priority: each runs once, the list is cleared, and the
				// return skips HandAction for this frame, so the quit popup is not offered on the
				// same press.
				if (OtherExitProcess.Count > 0)
				{
					foreach (var action in OtherExitProcess)
					{
						action();
					}
					OtherExitProcess.Clear();
					return;
				}
				else
				{
					// The quit popup opens when no page is shown, or when a page is shown but no
					// popup animation is running; escape is ignored only during such an animation.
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
			// ui3D false selects the gimmick path; ui3D true selects the 3D UI state machine in
			// the else branch.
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


				// Gimmick selection needs isEnableSelectGimmik and a UiButtonManager disableTimer
				// that has run down to zero or below.
				if (isEnableSelectGimmik && SingletonMonoBehaviour<UiButtonManager>.Instance.disableTimer <= 0.0f)
				{
					// GUIヒット判定
					bool is_gui_hit = MoveControllerSmartphone.isGUIHit(Input.mousePosition);

					// ギミック処理
					if (camera != null && IW_Bridge.Instance.BridgeGimmick != null)
					{
						if (Input.GetMouseButtonDown(0))
						{
							clickActionStartPosition_ = Input.mousePosition;
							clickActionEnabled_ = true;
						}

						// The pending click is cancelled once the pointer strays 4 pixels or more
						// from the press, or movement input is active; pressing at (100,100) and
						// moving to (103,103) gives about 4.24, which cancels it.
						if (clickActionEnabled_)
						{
							var diff = clickActionStartPosition_ - Input.mousePosition;
							if (diff.magnitude >= 4f || SingletonMonoBehaviour<MoveController>.Instance.OnMoveInput)
							{
								clickActionEnabled_ = false;
							}
						}
						// 右クリックで UnGragを実行する
						if (Input.GetMouseButtonDown(1))
						{
							// A right press releases any grab and skips selection for that frame.
							GrabRelease();
						}
						else
						{
							// クリック
							Ray ray = camera.ScreenPointToRay(Input.mousePosition);
							Vector3 centerPos = Vector3.zero;
							// The gimmick executes only when UpdateGimmickSelect reports a
							// selection and the left button was released this same frame.
							if (IW_Bridge.Instance.BridgeGimmick.UpdateGimmickSelect(ray,
								is_gui_hit, out centerPos, GetHandType(), 10f) && Input.GetMouseButtonUp(0))
							{
								IW_Bridge.Instance.BridgeGimmick.UpdateGimmickExecute(GetHandType());
							}

							// 3D UI raycasting and clicks are handled only when the pointer is not
							// over screen GUI.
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
					}
				}

				// BridgeGimmickが作成済みの場合
				if (IW_Bridge.Instance.BridgeGimmick != null)
				{
					// Runs every frame the gimmick exists, even when selection is gated off,
					// pairing with PreGimmickHit and passing the pointer plus pressed-this-frame
					// and held states.
					IW_Bridge.Instance.BridgeGimmick.PostGimmickHit(GetHandType(), true, Input.mousePosition,
					Input.GetMouseButtonDown(0),
					Input.GetMouseButton(0));
				}
			}
			else
			{
				ScrollInertia();

				// Non waits for a press on UI, Down watches for a drag, Up fires the action on the
				// following frame, and Scroll follows the pointer until release.
				switch (state)
				{
					case State.Non:
						// リアルにスクロール判定のためにここでも呼ぶ
						UiSelect();
						if (Input.GetMouseButtonDown(0))
						{
							// Only a press that lands on a UI hit starts Down; SetPrevDown stores
							// the press point for the drag test.
							if (UI3DColChecker.CheckHitUI(nowHitUi, nowHitVRKey))
							{
								SetPrevDown();
								state = State.Down;
							}
						}
						break;
					case State.Down:
						if (Input.GetMouseButton(0))
						{
							UiSelect();
							if (IsScroll())
							{
								state = State.Scroll;
							}
						}
						else
						{
							state = State.Up;
						}
						break;

					case State.Up:
						UI3DColChecker.ActionUp(ref nowHitUi, ref nowHitVRKey);
						state = State.Non;
						break;
					case State.Scroll:
						// Ending a scroll goes through StateNon, which returns to Non without
						// ActionUp, so a drag never triggers a tap.
						if (Input.GetMouseButtonUp(0))
						{
							StateNon();
						}
						else
						{
							Scroll();
						}
						break;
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
			// Searches 30 units; the loop stops at the first hit whose UI carries the tag, storing
			// the ray origin in PrevAccelerator as the base for Scroll.
			RaycastHit[] rayCastHits = Physics.RaycastAll(ray, 30f);
			foreach (var hit in rayCastHits)
			{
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
				// Without a tagged hit, the references go to NullRay even if GetRayHit filled them
				// from an untagged hit.
				UI3DColChecker.NullRay(ref nowHitUi, ref nowHitVRKey);
			}
		}

		/// <summary>
		/// ダウン時の値を初期化
		/// </summary>
		protected override void SetPrevDown()
		{
			PrevDownPos = Input.mousePosition;
			// A new press starts with zero inertia velocity.
			inertiaVel = Vector3.zero;
		}

		/// <summary>
		/// スクロールかを判定
		/// </summary>
		/// <returns></returns>
		protected override bool IsScroll()
		{
			// Movement of 4 pixels or more counts as a scroll, matching the click drag threshold,
			// and only while a UI element is hit.
			if ((Input.mousePosition - PrevDownPos).magnitude >= 4f && nowHitUi)
			{
				// The hit UI's parent decides the scroll target; true is still returned without a
				// scroll view, leaving the state in Scroll with nothing to move.
				var scrollView = nowHitUi.transform.parent.GetComponent<UiColliderScrollView>();
				if (scrollView)
				{
					scrollObj = scrollView.transform;
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// スクロール
		/// </summary>
		protected override void Scroll()
		{
			// Only the vertical change in ray origin since the last frame is kept.
			Ray ray = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.ScreenPointToRay(Input.mousePosition);
			Vector3 diff = ray.origin - PrevAccelerator;
			diff.z = 0;
			diff.x = 0;
			if (scrollObj)
			{
				// Scaled by 2500: an origin shift of 0.0004 in y moves the content by 1 local
				// unit.
				scrollObj.localPosition += diff * 2500.0f;
			}
			PrevAccelerator = ray.origin;
		}

		protected override void StateNon()
		{
			Ray ray = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.ScreenPointToRay(Input.mousePosition);
			// Converts the last frame's origin shift to a velocity: 0.0001 in y over a 0.02 s
			// frame gives 0.0001 × 10000 / 0.02 = 50, with x and z then dropped.
			inertiaVel = (ray.origin - PrevAccelerator) * 10000.0f / Time.deltaTime;
			inertiaVel.x = 0;
			inertiaVel.z = 0;
			ResetScroll();
			state = State.Non;
		}

		void OpenAppExitPopup()
		{
			// The cast may give null, so the popup is initialised only when it succeeds.
			var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", true) as Common2ButtonPopup;
			if (popup != null)
			{
				// OK quits the application; Cancel has no callback and only closes, each with its
				// sound key.
				popup.Initialize(
					Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_handcontrollerpc_1_1"),
					new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => { Application.Quit(); }, true, "se_common_ok"),
					new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"));
			}
		}

		#endregion

	}
}

/*
 * Drives the photo camera's on-screen controls as a scene singleton: it wires the button
 * callbacks, shows or hides groups of UI objects for the Photo and Authority camera modes, and
 * keeps the shutter-timer and name-plate settings that other code reads. Awake runs Init, which
 * localizes the texts, turns the canvas into a world-space canvas on non-VR or 3D-UI devices,
 * wires the callbacks and then hides everything. The UI therefore stays hidden until ShowCameraUI
 * or ShowCurrentCameraUI is called. Focus mode is built from HideCameraUI and ShowCurrentCameraUI,
 * and leaving camera mode ends in OnExitCameraMode, which brings back the main menu and the
 * smartphone joysticks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Avatar;
using Delta.Network.RealTime;
using Delta.Ui;

/// <summary>
/// カメラUI管理用
/// </summary>
namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Derives from SingletonMonoBehaviour, so other code reaches it through the static Instance,
	/// as VRUIMoveFront does.
	/// </summary>
	public class CameraUIManager : SingletonMonoBehaviour<CameraUIManager>
	{
		[Tooltip("EmoteWindow表示時の左方向へのオフセット値")]
		[SerializeField] private float uiOffset = 550.0f;
		[SerializeField] private GameObject buttonList = null; //カメラUIのメニュー群
		[SerializeField] private UiColliderCallbacker close = null; //閉じるボタンのオブジェクト
		[SerializeField] private UiColliderCallbacker timer = null; //シャッタータイマーボタンのオブジェクト
		[SerializeField] private GameObject timerIcon = null; //シャッタータイマーボタンのオブジェクト
		[SerializeField] private UiColliderCallbacker namePlate = null; //名前プレートボタンのオブジェクト
		[SerializeField] private UiColliderCallbacker in_out = null; //カメラ内から撮影、外から撮影ボタン
		[SerializeField] private UiColliderCallbacker uiSwitch = null; //撮影モードとUIボタン
		[SerializeField] private UiColliderCallbacker freeCam = null; //自分視点、フリー視点ボタン
		[SerializeField] private UiColliderCallbacker fixedCam1 = null; //固定視点１
		[SerializeField] private UiColliderCallbacker fixedCam2 = null; //固定視点２
		[SerializeField] private UiColliderCallbacker fixedCam3 = null; //固定視点３
		[SerializeField] private RectTransform uiOffsetTrans = null; //Emote表示時にUIの横座標を左にずらすもの
		[SerializeField] private GameObject[] headerUIObjects = null; //UpHeaderのUIの親オブジェクト達
		[SerializeField] private GameObject shutterUIObject; //シャッターのUIオブジェクト
		[SerializeField] private GameObject uiDispayToggleUI; //ボタンのひとまとめのUIオブジェクト
		[SerializeField] private GameObject closeButtonUI; //閉じるボタンのUIオブジェクト
		[SerializeField] private GameObject authorityUI; //権限表示のUIオブジェクト
		[SerializeField] private GameObject shutterTimerSecObject; //シャッタータイマー秒数のオブジェクト
		[SerializeField] private Text shutterTimerSecText; //シャッタータイマー秒数のテキスト
		[SerializeField] private PhotoPreview photoPreview; //プレビュー
		[SerializeField] private CameraShutter cameraShutter; //カメラのシャッター
		[SerializeField] private Button timerButton; //シャッタータイマーボタン
		[SerializeField] private Button shutterButton; //シャッターボタン
		[SerializeField] private Button namePlateButton; //ネームプレートボタン
		[Tooltip("ローカライズテキストを設定する順番が列挙型のメンバ順と同一でないといけないので注意")]
		[SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_CAMERAUI))]
		private Text[] localizeTexts = null;
		/// <summary>
		/// The timer button steps through these seconds in order. Index 0 is the state after
		/// SetDefaultShutterTimerSec, and a value of 0 or less hides the countdown text through
		/// ChangeShutterTimerSecText.
		/// </summary>
		[SerializeField] private int[] shutterTimerSecList = { 0, 3, 5, 10 }; //シャッタータイマーの設定秒数リスト

		public PhotoPreview PhotoPreview { get { return photoPreview; } }
		public CameraShutter CameraShutter { get { return cameraShutter; } }
		public Camera PhotoCamera { get { return photoCamera; } }

		/// <summary>
		/// UpdateCameraNamePlateEnable reads this flag when it applies plates, and OnNamePlate
		/// flips it on each press.
		/// </summary>
		public bool IsCamNamePlate { get { return isCamNamePlate; } set { isCamNamePlate = value; } }

		/// <summary>フォーカスモード中か</summary>
		public bool IsFocusMode { get { return isFocusMode; } }
		public bool IsHide { get { return isHide; } }
		public bool IsMoveMode { get { return isMoveMode; } }

		[SerializeField] private GameObject photoCameraViewObject; //カメラ起動時に表示する外枠
		[SerializeField] private Camera photoCamera; //カメラ起動時に表示するカメラ
		private int currentSutterTimerIndex = 0; //シャッタータイマーの設定秒数リストのインデックス
		private int defaultSutterTimerSecond = 0; //デフォルトのシャッタータイマー秒数
		private bool isCamNamePlate; //カメラ内でネームプレートを表示するか
		/// <summary>
		/// Starts true because Init ends with HideCameraUI. ShowCameraUI clears it and HideCameraUI
		/// sets it again.
		/// </summary>
		private bool isHide = true; //非表示中か
		private bool isFocusMode; //フォーカスモード中か(UIを非表示にする)
		private bool isMoveMode; //カメラの移動中か
		/// <summary>
		/// Resolved once in Init by casting the MoveController singleton. It is null when that
		/// controller is not the non-VR kind, and then the non-world-space branch of OnInOut
		/// returns at once.
		/// </summary>
		private MoveControllerNonVR nonVRMoveController; //非VR用の移動コントローラー

		/// <summary>
		/// カメラ追従用UIのワールドスペーストランスフォーム用パラメータ
		/// </summary>
		public struct MenuWorldSpaceParam
		{
			/// <summary>
			/// SetWorldSpaceMenu applies the menu_* fields to the canvas RectTransform itself and
			/// the remaining fields to its first child.
			/// </summary>
			public Vector3 menu_position;
			public Vector2 menu_sizeDelta;
			public Vector3 menu_scale;
			public Vector3 position;
			public Vector3 rotation;
			public Vector3 scale;
		}

		///<summary>各ステータス初期化</summary>
		protected override void Awake()
		{
			base.Awake();
			Init();
		}

		/// <summary>
		/// ローカライズされたテキストを受け取り、初期化
		/// </summary>
		private void Init()
		{
			// Localized strings are matched to localizeTexts by position against the enum member
			// names.
			Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_CAMERAUI)));

			// When the Inspector references are empty, these fall back to components on this
			// object and on shutterUIObject, so shutterUIObject must be assigned.
			if (cameraShutter == null)
				cameraShutter = GetComponent<CameraShutter>();
			if (shutterButton == null)
				shutterButton = shutterUIObject.GetComponent<Button>();
			currentSutterTimerIndex = 0;
			SetDefaultShutterTimerSec();

			nonVRMoveController = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;

			// Devices ordered before VR in the enum, and any device with the 3D UI flag, get a
			// world-space canvas bound to the device camera.
			if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D)
			{
				// A 1920x1080 canvas scaled by 0.0005 spans 0.96 by 0.54 world units. The child
				// keeps a zero position, zero rotation and unit scale.
				var param = new MenuWorldSpaceParam() {
					menu_position = Vector3.zero,
					menu_sizeDelta = new Vector2(1920, 1080),
					menu_scale = new Vector3(0.0005f, 0.0005f, 0.0005f),
					position = new Vector3(0, 0, 0),
					rotation = new Vector3(0, 0, 0),
					scale = new Vector3(1, 1, 1)
				};
				SetWorldSpaceMenu(gameObject, DeviceTypeManager.Instance.Camera_, param);
			}

			InitUIs();

			this.HideCameraUI();

			// Name plates start on while the button is set to false. After this, OnNamePlate keeps
			// the button state the opposite of IsCamNamePlate.
			IsCamNamePlate = true;
			SetUINamePlate(false);
		}

		/// <summary>
		/// 各ボタンの初期化
		/// </summary>
		private void InitUIs()
		{
			//----------------
			//左の列:通常時と先頭時
			//----------------
			close.Callback = () =>
			{
				// OnExitCameraMode is passed as the completion callback. Nothing happens when no
				// CameraModeManager instance exists.
				CameraModeManager.getInstance?.ExitCameraMode(OnExitCameraMode);
			};
			timer.Callback = () =>
			{
				ToggleShutterTimerSecond();
			};
			namePlate.Callback = () =>
			{
				OnNamePlate();
			};

			//----------------
			//右の列:先頭時のみ
			//----------------
			in_out.Callback = () =>
			{
				OnInOut();
			};
			uiSwitch.Callback = () =>
			{
				OnUISwitch();
			};

			freeCam.Callback = () =>
			{
				OnFreeCam();
			};
			fixedCam1.Callback = () =>
			{
				// The fixed-view buttons pass the zero-based indexes 0 to 2.
				OnFixedCam(0);
			};
			fixedCam2.Callback = () =>
			{
				OnFixedCam(1);
			};
			fixedCam3.Callback = () =>
			{
				OnFixedCam(2);
			};
		}

		/// <summary>
		/// カメラのUI表示位置を調整
		/// </summary>
		void Update()
		{
			// Runs every frame and resets the horizontal local position of the offset container to
			// 0, so any sideways shift lasts at most one frame.
			var pos = uiOffsetTrans.localPosition;
			pos.x = 0.0f;
			uiOffsetTrans.localPosition = pos;
		}

		/// <summary>
		/// 撮影ボタンの有効化
		/// </summary>
		public void EnableShutterButton()
		{
			shutterButton.interactable = true;
		}

		/// <summary>
		/// 撮影ボタンの無効化
		/// </summary>
		public void DisableShutterButton()
		{
			shutterButton.interactable = false;
		}

		/// <summary>
		/// シャッタータイマーボタンの有効化
		/// </summary>
		public void EnableShutterTimerButton()
		{
			timerButton.interactable = true;
		}

		/// <summary>
		/// シャッタータイマーボタンの無効化
		/// </summary>
		public void DisableShutterTimerButton()
		{
			timerButton.interactable = false;
		}

		/// <summary>
		/// シャッタータイマー使用時設定用テキスト等を表示
		/// </summary>
		/// <param name="enable"></param>
		private void SetEnableShutterTimerUI(bool enable)
		{
			// Shows or hides the countdown container and its text together.
			shutterTimerSecObject.SetActive(enable);
			shutterTimerSecText.gameObject.SetActive(enable);
		}

		/// <summary>
		/// シャッタータイマーをデフォルト値にリセットする
		/// </summary>
		public void SetDefaultShutterTimerSec()
		{
			SetEnableShutterTimerUI(false);
			currentSutterTimerIndex = 0;
		}

		/// <summary>
		/// テキストタイマーを変更する
		/// </summary>
		public void ToggleShutterTimerSecond()
		{
			//設定一覧の配列数分インデックスを加算する
			//加算してインデックスの最大値数を超えそう(＝Countと同じになる)なら０にする
			currentSutterTimerIndex = ++currentSutterTimerIndex % shutterTimerSecList.Length;

			//シャッタータイマー秒数のテキストをインデックスの値から変更する
			SetCurrentShutterTimerSecText();

			// With the list {0,3,5,10}, presses move the index 0→1→2→3→0. The text shows 3, then
			// 5, then 10, and is then hidden. The timer icon shows only at index 0, and the button
			// is switched on for every other index.
			timerIcon.SetActive(currentSutterTimerIndex == 0);
			timer.SwitchButtonEnabled(currentSutterTimerIndex != 0);
		}

		/// <summary>
		/// 現在設定されているシャッタータイマーの秒数を取得する
		/// </summary>
		/// <returns></returns>
		public int GetCurrentShutterTimerSec()
		{
			// The index stays in range because ToggleShutterTimerSecond wraps it modulo the list
			// length.
			return shutterTimerSecList[currentSutterTimerIndex];
		}

		/// <summary>
		/// シャッタータイマーの秒数に応じて
		/// ０以上なら設定中用のUIを表示&表示テキスト変更
		/// ０以下は非表示にする
		/// </summary>
		/// <param name="sec"></param>
		public void ChangeShutterTimerSecText(int sec)
		{
			// For example, 5 shows the UI with the text "5". A value of 0 or below hides the UI
			// and leaves the old text in place.
			bool flag = sec > 0;
			SetEnableShutterTimerUI(flag);

			if (flag)
				shutterTimerSecText.text = sec.ToString();
		}

		/// <summary>
		/// 現在の設定をProjectorStation上にある
		/// シャッタータイマーの秒数のテキストオブジェクトに適用させる
		/// </summary>
		public void SetCurrentShutterTimerSecText()
		{
			//テキスト変更前は０秒
			var currentSec = shutterTimerSecList[currentSutterTimerIndex];
			ChangeShutterTimerSecText(currentSec);
		}

		/// <summary>
		/// カメラUIの表示
		/// </summary>
		public void ShowCameraUI(CameraMode mode)
		{
			// UI表示
			buttonList?.SetActive(true);
			// The shooting controls are shown in every mode. Only the header and the authority UI
			// differ by mode below.
			shutterUIObject.SetActive(true);
			uiDispayToggleUI.SetActive(true);

			//TPSならカメラビューが表示されるように
			if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D)
			{
				// Uses the same device test as Init: the photo camera and its frame are switched
				// on only for the world-space setups.
				photoCameraViewObject.SetActive(true);
				photoCamera.gameObject.SetActive(true);
			}

			// Modes other than Photo and Authority leave the header and authority UI as they were.
			switch (mode)
			{
				case CameraMode.Photo:
					//-カメラ上部UI表示
					ShowHeaderUIs();
					//-権限表示UI非表示
					authorityUI.SetActive(false);
					break;

				case CameraMode.Authority:
					//-カメラ上部UI非表示
					HideHeaderUIs();
					// HideHeaderUIs also turns off close, so the separate close button object must
					// be re-enabled after it to keep an exit in Authority mode.
					closeButtonUI.SetActive(true);
					//-権限表示UI表示
					authorityUI.SetActive(true);
					break;
			}

			isHide = false;
		}

		/// <summary>
		/// カメラUIの表示
		/// </summary>
		public void ShowCurrentCameraUI()
		{
			ShowCameraUI(CameraModeManager.CurrentCameraMode);
		}

		/// <summary>
		/// カメラUIの非表示
		/// </summary>
		public void HideCameraUI()
		{
			// Hides the header and close button first, then the shooting controls and the
			// authority UI. An open emote window is closed as well.
			HideHeaderUIs();

			buttonList?.SetActive(false);
			shutterUIObject.SetActive(false);

			uiDispayToggleUI.SetActive(false);
			authorityUI.SetActive(false);

			//エモートのウインドウの非表示
			if (MainMenu.Instance != null && MainMenu.Instance.Emote.isActiveAndEnabled)
				MainMenu.Instance.Emote.Close();
			// カメラがTPSなら非表示
			photoCameraViewObject.SetActive(false);
			// The camera and frame are turned off on every device, while ShowCameraUI turns them
			// on only for world-space setups.
			photoCamera.gameObject.SetActive(false);

			isHide = true;
		}

		/// <summary>
		/// 上部のヘッダーUIの非表示
		/// </summary>
		private void HideHeaderUIs()
		{
			foreach (var headerUIObject in headerUIObjects)
			{
				// Null entries are skipped, so an empty slot in the Inspector array does not stop
				// the loop.
				if (headerUIObject == null)
					continue;

				headerUIObject.SetActive(false);
			}

			close.gameObject.SetActive(false);
		}

		/// <summary>
		/// 上部のヘッダーUIの表示
		/// </summary>
		private void ShowHeaderUIs()
		{
			foreach (var headerUIObject in headerUIObjects)
			{
				if (headerUIObject == null)
					continue;

				headerUIObject.SetActive(true);
			}

			close.gameObject.SetActive(true);

			// The in/out button is unusable while the AR service camera mode is Real. It is
			// re-enabled in every other mode each time the header is shown.
			if (ARServiceManager.Instance.cameraMode == ARServiceManager.CameraMode.Real)
				in_out.ColliderButton.interactable = false;
			else
				in_out.ColliderButton.interactable = true;
		}


		/// <summary>
		/// フォーカスモードの有効化
		/// </summary>
		public void EnableFocusMode()
		{
			// Starts from a fully hidden UI. In Photo mode it then re-enables only the buttons,
			// the UI toggle and the shutter, and leaves the header and close button off. In any
			// other mode the camera UI stays hidden, yet isFocusMode is still set.
			HideCameraUI();
			// Requires MainMenu.Instance to exist. DisableFocusMode turns the HUD back on.
			MainMenu.Instance.HudArea.SetActive(false);
			if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
			{
				// UI表示
				buttonList?.SetActive(true);
				uiDispayToggleUI.SetActive(true);
				shutterUIObject.SetActive(true);

				//TPSならカメラビューが表示されるように
				if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D)
				{
					photoCameraViewObject.SetActive(true);
					photoCamera.gameObject.SetActive(true);
				}
			}

			isFocusMode = true;
		}

		/// <summary>
		/// フォーカスモードの無効化
		/// </summary>
		public void DisableFocusMode()
		{
			// Rebuilds the UI for the mode CameraModeManager reports at this moment.
			ShowCurrentCameraUI();
			MainMenu.Instance.HudArea.SetActive(true);
			isFocusMode = false;
		}

		/// <summary>
		/// 撮影モードが撮影以外に切り替わった時UI表示のためのもの
		/// </summary>
		public void OnExitCameraMode()
		{
			// The camera UI and the preview are closed before the shutter's own exit step, and
			// before the general UI and the menu bars are brought back.
			HideCameraUI();
			photoPreview.HidePreview(false);
			cameraShutter.OnExitCameraMode();
			SingletonMonoBehaviour<UIViewAndHideManager>.Instance.gameObject.SetActive(true);
			if (MainMenu.Instance != null)
			{
				MainMenu.Instance.ShowBottomUIs();
				MainMenu.Instance.ShowTopUIs();
			}
			//スマホ向け2DUIの再表示
			MoveControllerNonVR moveController = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;
			// Joysticks are shown again only when the device is a smartphone and the controller is
			// the smartphone kind. Otherwise the cast yields null and nothing is called.
			if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone)
			{
				(moveController as MoveControllerSmartphone)?.ShowOtherJoyStickUI();
			}
		}

		/// <summary>
		/// UI表示切替の色設定
		/// </summary>
		/// <param name="flag"></param>
		public void SetUISwitch(bool flag)
		{
			uiSwitch.SwitchButtonEnabled(flag);
		}

		/// <summary>
		/// ネームプレート表示切替の色設定
		/// </summary>
		/// <param name="flag"></param>
		public void SetUINamePlate(bool flag)
		{
			namePlate.SwitchButtonEnabled(flag);
		}

		/// <summary>
		/// カメラUIのネームプレート表示を切り替える
		/// </summary>
		void OnNamePlate()
		{
			// Trace from Init: the flag is true, so the button is set to true and the plates flag
			// becomes false. The next press sets the button to false and the flag back to true.
			var flag = IsCamNamePlate;
			SetUINamePlate(flag);
			IsCamNamePlate = !flag;
		}

		/// <summary>
		/// カメラの注視対象によって表示されるプレイヤーのプレートを操作するためのもの
		/// </summary>
		public void UpdateCameraNamePlateEnable(CameraViewType viewType)
		{
			// InCamera applies IsCamNamePlate to the own plate (if player plates are allowed and
			// an own avatar exists) and to the other avatars' plates. OutCamera always hides the
			// own plate and applies the flag only to the other avatars.
			switch (viewType)
			{
				case CameraViewType.InCamera:
					{
						if(AppConfig.Instance.showPlayerNamePlate && NetworkPlayerManager.Instance.SelfAvatar != null)
							NetworkPlayerManager.Instance.SelfAvatar.SetNamePlateActive(IsCamNamePlate, true);
						if(AppConfig.Instance.showOtherNamePlate)
							OtherAvatarManager.Instance.SetNamePlateActiveAll(IsCamNamePlate);
					}
					break;

				case CameraViewType.OutCamera:
					if (NetworkPlayerManager.Instance.SelfAvatar != null)
						NetworkPlayerManager.Instance.SelfAvatar.SetNamePlateActive(false, true);
					if (AppConfig.Instance.showOtherNamePlate)
						OtherAvatarManager.Instance.SetNamePlateActiveAll(IsCamNamePlate);
					break;
			}
		}

		/// <summary>
		/// カメラビューモードによってネームプレートボタンを操作する
		/// </summary>
		/// <param name="viewType"></param>
		public void CameraNamePlateButtonSet(CameraViewType viewType)
		{
			// The button is disabled when no plate kind is allowed. It is also disabled when only
			// own plates are allowed in OutCamera, because UpdateCameraNamePlateEnable forces the
			// own plate off there and nothing would react.
			if (AppConfig.Instance.showPlayerNamePlate == false &&
				AppConfig.Instance.showOtherNamePlate == false)
			{
				DisableNamePlateButton();
				return;
			}

			if (AppConfig.Instance.showPlayerNamePlate &&
				AppConfig.Instance.showOtherNamePlate == false &&
				viewType == CameraViewType.OutCamera)
			{
				DisableNamePlateButton();
				return;
			}

			EnableNamePlateButton();
		}

		/// <summary>
		/// ネームプレートボタンの有効化
		/// </summary>
		public void EnableNamePlateButton()
		{
			namePlateButton.interactable = true;
		}

		/// <summary>
		/// ネームプレートボタンの無効化
		/// </summary>
		public void DisableNamePlateButton()
		{
			namePlateButton.interactable = false;
		}

		/// <summary>
		/// カメラの出入り処理
		/// </summary>
		private void OnInOut()
		{
			if(DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D)
			{
				//カメラのLocalOffsetの値を変更させる
				Vector3 angle;
				// Adds 180 degrees around local Y to both the camera and the frame, so one press
				// turns them to face the other way and a second press turns them back.
				angle = photoCamera.gameObject.transform.localEulerAngles;
				angle.y += 180;
				photoCamera.gameObject.transform.localEulerAngles = angle;
				angle = photoCameraViewObject.transform.localEulerAngles;
				angle.y += 180;
				photoCameraViewObject.transform.localEulerAngles = angle;
			}
			else
			{
				if (nonVRMoveController == null)
					return;

				//非VRのみでTriggerで操作したかどうか
				//最初はFPS以外はTPSにしているので分岐はTPS
				var controllType = nonVRMoveController.GetControllType();
				// The Fps control type maps to the inside view and every other type to the outside
				// view. The button is switched on only in the Fps case.
				if (controllType == MoveControllerNonVR.ControllType.Fps)
				{
					SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeCameraViewType(CameraViewType.InCamera);
				}
				else
				{
					SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeCameraViewType(CameraViewType.OutCamera);
				}
				in_out.SwitchButtonEnabled(controllType == MoveControllerNonVR.ControllType.Fps);
			}
		}

		/// <summary>
		/// UI表示切り替えの処理
		/// </summary>
		private void OnUISwitch()
		{
			// Focus mode toggles only in Photo mode. Outside Photo, a press while not focused
			// still hides the preview. The button state is then set from IsFocusMode after the
			// change.
			if (IsFocusMode)
			{
				//撮影モードならUIを再度表示してフォーカススキップする
				if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
				{
					DisableFocusMode();
				}
			}
			else
			{ 
				//撮影モードならフォーカスモードにしPreviewのUIも非表示にする
				if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
				{
					EnableFocusMode();
				}
				PhotoPreview.HidePreview(false);
			}
			SetUISwitch(IsFocusMode);
		}

		/// <summary>
		/// 自分視点(フリー視点?)の処理
		/// </summary>
		private void OnFreeCam()
		{
		}

		/// <summary>
		/// 固定視点の処理
		/// </summary>
		/// <param name="index"></param>
		private void OnFixedCam(int index)
		{

		}

		/// <summary>
		/// ワールドスペースモード用
		/// </summary>
		public static void SetWorldSpaceMenu(GameObject menuObj, Camera cam, MenuWorldSpaceParam param = new MenuWorldSpaceParam())
		{
			//MenuPanelのトランスフォーム
			if (menuObj)
			{
				// Both RectTransform and Canvas must be on menuObj. If either is missing, nothing
				// changes and nothing is logged. The log below runs only when menuObj itself is
				// missing.
				var menuTrans = menuObj.GetComponent<RectTransform>();
				var menuCanvas = menuObj.GetComponent<Canvas>();

				if (menuTrans && menuCanvas)
				{
					menuCanvas.renderMode = RenderMode.WorldSpace;
					menuCanvas.worldCamera = cam;
					//表示座標
					menuTrans.localPosition = param.menu_position;
					menuTrans.localScale = param.menu_scale;
					menuTrans.sizeDelta = param.menu_sizeDelta;

					//GetChildでの表示用
					var parentTrans = menuTrans.GetChild(0) as RectTransform;
					if (parentTrans)
					{
						parentTrans.localPosition = param.position;
						parentTrans.sizeDelta = param.menu_sizeDelta;
						parentTrans.rotation = Quaternion.Euler(param.rotation);
						parentTrans.localScale = param.scale;
						parentTrans.anchorMax = new Vector2(0.5f, 0.5f);
						parentTrans.anchorMin = new Vector2(0.5f, 0.5f);
						parentTrans.pivot = new Vector2(0.5f, 0.5f);
					}
				}
			}
			else
			{
				UnityEngine.Debug.Log("World space mode failure. Not found menu object or camera. ");
			}
		}

		/// <summary>
		/// VR用のUI位置調整
		/// </summary>
		public void VRUIMoveFront()
		{
			// Uses the same device test as Init. HeadFrontMove is added to this singleton's object
			// only once and reused on later calls, then given the head object, 0.5 and the head's
			// current height.
			if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D)
			{
				if (!SingletonMonoBehaviour<CameraUIManager>.Instance.gameObject.GetComponent<HeadFrontMove>())
					SingletonMonoBehaviour<CameraUIManager>.Instance.gameObject.AddComponent<HeadFrontMove>();

				var front = SingletonMonoBehaviour<CameraUIManager>.Instance.gameObject.GetComponent<HeadFrontMove>();
				if (front)
					front.SetMoveFront(MoveManager.Instance.HeadObj,0.5f, MoveManager.Instance.HeadObj.transform.position.y);
			}
		}
	}
}

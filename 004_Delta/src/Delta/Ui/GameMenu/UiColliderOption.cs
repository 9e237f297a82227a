/*
 * Drives one button of the in-game options menu: the State set in the Inspector picks what a click
 * does, and BtAction forwards that choice to the MenuOption found among the parents, often reading
 * the current setting from AppConfig or MMVVEngineManager to invert it. Toggle-type buttons treat
 * every other active Button beneath the same parent as their group, so EnableButtonImage paints
 * this one with the enabled sprite and the rest with the disabled one. On each enable,
 * InitToggleButtonImage re-highlights the button whose State matches the stored configuration.
 * Tab, back and sound-test clicks also open or close the echo voice connection through
 * MMVVServiceManager, pairing PushMuteState with PopMuteState.
 */
using cyvevik;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Utility;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Overrides BtAction from the base button; Initialize and CheckCollider also come from the
	/// base, and Start calls them in that order around a one-frame wait.
	/// </summary>
	public class UiColliderOption : Common.UiColliderButton
	{
		/// <summary>
		/// One look for the button. sprInfo is indexed by SPRITE_TYPE, so entry 0 is the chosen
		/// look and entry 1 the unchosen look; id is not read here, and textColor stays gray unless
		/// set in the Inspector.
		/// </summary>
		[System.Serializable]
		public class SPRITE_INFO
		{
			public Sprite image;
			public string id = string.Empty;
			public Color textColor = Color.gray;
		}

		/// <summary>
		/// Set per button in the Inspector. It alone decides which branch of BtAction and
		/// InitToggleButtonImage runs.
		/// </summary>
		[SerializeField] State buttonState;
		/// <summary>
		/// TOGGLE makes Awake gather the group and lets EnableButtonImage and InitToggleButtonImage
		/// repaint. SIMPLE skips both, so a simple button's sprite only changes through
		/// DisableButtonImage or the sound-test branch.
		/// </summary>
		[SerializeField] BTN_TYPE btnType;

		/// <summary>
		/// Needs at least two entries in SPRITE_TYPE order. With fewer, both paint methods log a
		/// warning and return without changing anything.
		/// </summary>
		[SerializeField] SPRITE_INFO[] sprInfo;

		/// <summary>
		/// Resolved in Start from the parents. It stays null if no MenuOption is above this object;
		/// every option?. call in BtAction is then skipped, while the image still repaints.
		/// </summary>
		private MenuOption option;
		/// <summary>
		/// The Button on this same object. EnableButtonImage paints it as the chosen one, and Awake
		/// uses it to keep this button out of refButton.
		/// </summary>
		private Button btnCompo;
		/// <summary>
		/// The other buttons of the toggle group. It is filled once in Awake and never refreshed,
		/// so buttons added under the parent later are not repainted.
		/// </summary>
		private List<Button> refButton = new List<Button>();

		/// <summary>
		/// Stored as a byte, so each group has a fixed starting value: general options from 0,
		/// notification switches from 100, tabs from 200 (Tab_System is 201), Back at 254 and MAX_
		/// at 255. Since 255 is the largest byte, no member can follow MAX_. Unity saves the
		/// numeric value in scenes, so a new member belongs at the end of its group. Inserting one
		/// earlier shifts the numbers after it, up to the next fixed value, and changes what
		/// existing buttons do.
		/// </summary>
		public enum State : byte
		{
			None = 0,
			NotUsing1,
			NotUsing2,
			NotUsing3,

			ShowTipEffect,
			HideTipEffect,
			ShowNamePlate,
			HideNamePlate,
			ShowChatCallout,
			HideChatCallout,
			ShowOnlineStatus,
			HideOnlineStatus,
			FriendRequestOn,
			FriendRequestOff,
			UserThumbnailEditOn,
			UserThumbnailEditOff,
			CameraXReverseOn,
			CameraXReverseOff,
			CameraYReverseOn,
			CameraYReverseOff,
			/// <summary>
			/// This pair maps to camViewType 0 and 1 in both BtAction and InitToggleButtonImage.
			/// </summary>
			ChangeFPS,
			ChangeTPS,
			AvatarDisplayPriority1,
			AvatarDisplayPriority2,
			VoiceChatPriority1,
			VoiceChatPriority2,
			/// <summary>
			/// The Switch states invert the stored flag on each click instead of setting a fixed
			/// value. InitToggleButtonImage has no case for them.
			/// </summary>
			SwitchNamePlate,
			SwitchChatCallout,
			MouseMoveShow,
			MouseMoveHide,
			SwitchPlayerNamePlate,
			FrameRate15,
			FrameRate30,
			FrameRate60,
			LRisRoll,
			LRisMove,
			VRLocomotionTypeHoloport,
			VRLocomotionTypeTeleport,
			VRParallelMovementTypeWarp,
			VRParallelMovementTypeContinuous,
			VRTurnTypeWarp,
			VRTurnTypeContinuous,
			IntercomSound_On,
			IntercomSound_OFF,
			/// <summary>
			/// These four also invert the current value on each click. The first three read it from
			/// MMVVEngineManager and LowLatency reads it from AppConfig; none of them is repainted
			/// on enable.
			/// </summary>
			EchoCanceller,
			NoiseSuppression,
			GainControl,
			LowLatency,
			/// <summary>
			/// Only turns automatic frame rate on. While it is on, InitToggleButtonImage shows the
			/// fixed-rate buttons as unchosen, because it checks autoFrameRateEnabled for them.
			/// </summary>
			FrameRateAuto,
			SwitchNamePlateLimit,

			/// <summary>
			/// Each On/Off pair is shown from one field of AppConfig.Instance.notification.
			/// </summary>
			NS_Infomation_On = 100,
			NS_Infomation_Off,
			NS_EventOpening_On,
			NS_EventOpening_Off,
			NS_DirectMessage_On,
			NS_DirectMessage_Off,
			NS_FriendRequest_On,
			NS_FriendRequest_Off,
			NS_CircleInvitation_On,
			NS_CircleInvitation_Off,
			NS_CircleMembershipAppl_On,
			NS_CircleMembershipAppl_Off,
			/// <summary>
			/// Marks the start of the tab range and is never handled itself.
			/// </summary>
			Tab_Begin = 200,
			Tab_System,		// タブ：システム画面
			Tab_Camera,		// タブ：カメラ画面
			Tab_Sound,		// タブ：音声画面
			Tab_Push,       // タブ：PUSH通知
			Tab_SoundTest,	// タブ：音声テスト
			Tab_Product,	// タブ：商品一覧

			Tab_Tutorial1,	// タブ：基本操作画面
			Tab_Tutorial2,	// タブ：基本操作画面 マウス・キーボード・VIVEコントローラ VIVEコントローラの保持は別画像に
			/// <summary>
			/// Start hides a Back button as soon as it starts, as it does for Tab_Push.
			/// </summary>
			Back = 254,		// 戻る
			MAX_
		}

		[System.Serializable]
		public enum BTN_TYPE
		{
			SIMPLE,
			TOGGLE,
		}

		/// <summary>
		/// Gives the indices into sprInfo. MAX_ equals the minimum length that the paint methods
		/// check for.
		/// </summary>
		[System.Serializable]
		public enum SPRITE_TYPE
		{
			BTN_ENABLE,
			BTN_DISABLE,
			MAX_,
		}

		/// <summary>
		/// Collects the toggle group before OnEnable runs, because OnEnable already paints with it.
		/// GetComponentsInChildren on the parent returns every active Button below the parent,
		/// including nested ones, and this object's own Button is left out. With no parent, the ?.
		/// leaves btnGroup null and the list stays empty.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			btnCompo = GetComponent<Button>();
			if (btnType == BTN_TYPE.TOGGLE)
			{
				Button[] btnGroup = transform.parent?.GetComponentsInChildren<Button>();
				if (btnGroup != null)
				{
					foreach (Button v in btnGroup)
					{
						if (v != btnCompo)
						{
							refButton.Add(v);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs as a coroutine. It sets up the base, finds the MenuOption and hides Tab_Push and
		/// Back buttons, then waits one frame before calling CheckCollider.
		/// </summary>
		IEnumerator Start()
		{
			Initialize();
			option = GetComponentInParent<MenuOption>();

			// Deactivating the object also stops this coroutine at the yield below. For Tab_Push
			// and Back, CheckCollider is therefore not reached, and Start does not run again when
			// the object is re-enabled.
			if (buttonState == State.Tab_Push)
			{
				gameObject.SetActive(false);
			}

			if (buttonState == State.Back)
			{
				gameObject.SetActive(false);
			}

			yield return null;
			CheckCollider();
		}

		/// <summary>
		/// Repaints on every enable, so reopening the menu shows the stored settings. On first
		/// activation it runs after Awake but before Start.
		/// </summary>
		void OnEnable()
		{
			InitToggleButtonImage();
		}

		/// <summary>
		/// Each branch applies one setting through option and then calls EnableButtonImage. For a
		/// toggle button that marks this button as chosen within its group; for a simple one it
		/// does nothing. Switch-style states read the current value and pass its inverse: for
		/// example, showChatCallout true leads to OnClickChatCalloutDisplay(false).
		/// </summary>
		protected override void BtAction()
		{
			switch (buttonState)
			{

			case State.ShowTipEffect:
				option?.OnClickTipEffect(true);
				EnableButtonImage();
				break;

            case State.HideTipEffect:
				option?.OnClickTipEffect(false);
				EnableButtonImage();
				break;
			
			case State.SwitchPlayerNamePlate:
				option?.OnClickPlayerNamePlateDisplay(!AppConfig.Instance.showPlayerNamePlate);
				EnableButtonImage();
				break;

			case State.SwitchNamePlate:
				option?.OnClickNamePlateDisplay(!AppConfig.Instance.showOtherNamePlate);
				EnableButtonImage();
				break;

			case State.SwitchNamePlateLimit:
				option?.OnClickNamePlateDisplayLimit(!AppConfig.Instance.showLimitNamePlate);
				EnableButtonImage();
				break;

			case State.ShowNamePlate:
				option?.OnClickNamePlateDisplay(true);
				EnableButtonImage();
				break;

			case State.HideNamePlate:
				option?.OnClickNamePlateDisplay(false);
				EnableButtonImage();
				break;

			case State.SwitchChatCallout:
				option?.OnClickChatCalloutDisplay(!AppConfig.Instance.showChatCallout);
				EnableButtonImage();
				break;

			case State.ShowChatCallout:
				option?.OnClickChatCalloutDisplay(true);
				EnableButtonImage();
				break;

			case State.HideChatCallout:
				option?.OnClickChatCalloutDisplay(false);
				EnableButtonImage();
				break;

            case State.EchoCanceller:
				option?.OnClickEchoCanceller(!MMVVEngineManager.Instance.echoCancellerEnabled);
				EnableButtonImage();
				break;

            case State.NoiseSuppression:
				option?.OnClickNoiseSuppression(!MMVVEngineManager.Instance.enableNoiseSuppression);
				EnableButtonImage();
				break;

            case State.GainControl:
				option?.OnClickGainControl(!MMVVEngineManager.Instance.enableSimpleGainControl);
				EnableButtonImage();
				break;

            case State.LowLatency:
				option?.OnClickLowLatency(!AppConfig.Instance.lowLatencySetting);
				EnableButtonImage();
				break;

            case State.ShowOnlineStatus:
				option?.OnClickOnlineStatusDisp(true);
				EnableButtonImage();
				break;

			case State.HideOnlineStatus:
				option?.OnClickOnlineStatusDisp(false);
				EnableButtonImage();
				break;

			case State.FriendRequestOn:
				option?.OnClickFriendRequest(true);
				EnableButtonImage();
				break;

			case State.FriendRequestOff:
				option?.OnClickFriendRequest(false);
				EnableButtonImage();
				break;

			case State.UserThumbnailEditOn:
				option?.OnClickAutoThumbnail(true);
				EnableButtonImage();
				break;
			
			case State.UserThumbnailEditOff:
				option?.OnClickAutoThumbnail(false);
				EnableButtonImage();
				break;

			case State.CameraXReverseOn:
				option?.OnClickReverseCameraX(true);
				EnableButtonImage();
				break;
			
			case State.CameraXReverseOff:
				option?.OnClickReverseCameraX(false);
				EnableButtonImage();
				break;

			case State.CameraYReverseOn:
				option?.OnClickReverseCameraY(true);
				EnableButtonImage();
				break;
			
			case State.CameraYReverseOff:
				option?.OnClickReverseCameraY(false);
				EnableButtonImage();
				break;

			case State.ChangeFPS:
				option?.OnClickCahangeFPSTPS(0);
				EnableButtonImage();
				break;
			
			case State.ChangeTPS:
				option?.OnClickCahangeFPSTPS(1);
				EnableButtonImage();
				break;

			case State.AvatarDisplayPriority1:
				option?.OnClickAvatarDisplayPriority(AppConfig.AvatarDisplayPriority.Distance);
				EnableButtonImage();
				break;
			
			case State.AvatarDisplayPriority2:
				option?.OnClickAvatarDisplayPriority(AppConfig.AvatarDisplayPriority.Staff);
				EnableButtonImage();
				break;

			case State.VoiceChatPriority1:
				option?.OnClickVoiceChatPriority(AppConfig.VoiceChatPriority.Distance);
				EnableButtonImage();
				break;

			case State.VoiceChatPriority2:
				option?.OnClickVoiceChatPriority(AppConfig.VoiceChatPriority.Staff);
				EnableButtonImage();
				break;

			case State.MouseMoveShow:
				option?.OnClickMouseMoveShowHide(AppConfig.MouseMoveShowHide.Show);
				EnableButtonImage();
				break;

			case State.MouseMoveHide:
				option?.OnClickMouseMoveShowHide(AppConfig.MouseMoveShowHide.Hide);
				EnableButtonImage();
				break;

			case State.LRisRoll:
				option?.OnClickLRInputOperation(AppConfig.LRInputOperation.Roll);
				EnableButtonImage();
				break;

			case State.LRisMove:
				option?.OnClickLRInputOperation(AppConfig.LRInputOperation.Move);
				EnableButtonImage();
				break;

			case State.VRLocomotionTypeHoloport:
				option?.OnClickVRLocomotionType(AppConfig.VRLocomotionType.Holoport);
				EnableButtonImage();
				break;

			case State.VRLocomotionTypeTeleport:
				option?.OnClickVRLocomotionType(AppConfig.VRLocomotionType.Teleloport);
				EnableButtonImage();
				break;

			case State.VRParallelMovementTypeWarp:
				option?.OnClickVRParallelMovementType(AppConfig.VRParallelMovementType.Warp);
				EnableButtonImage();
				break;

			case State.VRParallelMovementTypeContinuous:
				option?.OnClickVRParallelMovementType(AppConfig.VRParallelMovementType.Continuous);
				EnableButtonImage();
				break;

			case State.VRTurnTypeWarp:
				option?.OnClickVRTurnType(AppConfig.VRTurnType.Warp);
				EnableButtonImage();
				break;

			case State.VRTurnTypeContinuous:
				option?.OnClickVRTurnType(AppConfig.VRTurnType.Continuous);
				EnableButtonImage();
				break;

			case State.FrameRate15:
				option?.OnClickFrameRate(AppConfig.FrameRate.FPS15);
				EnableButtonImage();
				break;

			case State.FrameRate30:
				option?.OnClickFrameRate(AppConfig.FrameRate.FPS30);
				EnableButtonImage();
				break;

			case State.FrameRate60:
				option?.OnClickFrameRate(AppConfig.FrameRate.FPS60);
				EnableButtonImage();
				break;

			case State.FrameRateAuto:
				option?.OnClickAutoFrameRateEnabled(true);
				EnableButtonImage();
				break;

			case State.IntercomSound_On:
				option?.OnClickIntercomSound(true);
				EnableButtonImage();
				break;

			case State.IntercomSound_OFF:
				option?.OnClickIntercomSound(false);
				EnableButtonImage();
				break;

			case State.NS_Infomation_On:
				option?.OnClickNoticeInfomation(true);
				EnableButtonImage();
				break;

			case State.NS_Infomation_Off:
				option?.OnClickNoticeInfomation(false);
				EnableButtonImage();
				break;

			case State.NS_EventOpening_On:
				option?.OnClickNoticeEventOpening(true);
				EnableButtonImage();
				break;

			case State.NS_EventOpening_Off:
				option?.OnClickNoticeEventOpening(false);
				EnableButtonImage();
				break;

			case State.NS_DirectMessage_On:
				option?.OnClickNoticeRecvDirectMessage(true);
				EnableButtonImage();
				break;

			case State.NS_DirectMessage_Off:
				option?.OnClickNoticeRecvDirectMessage(false);
				EnableButtonImage();
				break;

			case State.NS_FriendRequest_On:
				option?.OnClickNoticeRecvFriendRequest(true);
				EnableButtonImage();
				break;

			case State.NS_FriendRequest_Off:
				option?.OnClickNoticeRecvFriendRequest(false);
				EnableButtonImage();
				break;

			case State.NS_CircleInvitation_On:
				option?.OnClickNoticeCircleInvitation(true);
				EnableButtonImage();
				break;

			case State.NS_CircleInvitation_Off:
				option?.OnClickNoticeCircleInvitation(false);
				EnableButtonImage();
				break;

			case State.NS_CircleMembershipAppl_On:
				option?.OnClickNoticeCircleMembershipAppl(true);
				EnableButtonImage();
				break;

			case State.NS_CircleMembershipAppl_Off:
				option?.OnClickNoticeCircleMembershipAppl(false);
				EnableButtonImage();
				break;

			// Switching to this tab ends any running sound test. The echo connection is closed,
			// received buffers are cleared and the mute state saved by the test is restored.
			// Logout happens only outside a room, mirroring the test's login, which also happens
			// only outside a room. Tab_Camera, Tab_Product, both tutorial tabs and Back repeat
			// these steps; Tab_Sound and Tab_Push do not.
			case State.Tab_System:
				option?.OnClickTab_System();
				EnableButtonImage();

				SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();             // これまでのミュート状態に戻す

				if (!RoomInfoManager.Instance.IsEnteredRoom)
				{
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
				}
				break;

			case State.Tab_Camera:
				option?.OnClickTab_Camera();
				EnableButtonImage();

				SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();             // これまでのミュート状態に戻す

				if (!RoomInfoManager.Instance.IsEnteredRoom)
				{
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
				}
				break;

			// Opens the sound tab without touching the echo connection, so a running test keeps
			// running.
			case State.Tab_Sound:
				option?.OnClickTab_Sound();
				EnableButtonImage();
				break;

			case State.Tab_Product:
				option?.OnClickTab_Product();
				EnableButtonImage();

				SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();             // これまでのミュート状態に戻す

				if (!RoomInfoManager.Instance.IsEnteredRoom)
				{
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
				}
				break;

			case State.Tab_Tutorial1:
				option?.OnClickTab_SubTutorial(MenuOption.TutorialSubTab.Tutorial);
				EnableButtonImage();

				SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();             // これまでのミュート状態に戻す

				if (!RoomInfoManager.Instance.IsEnteredRoom)
				{
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
				}
				break;

			case State.Tab_Tutorial2:
				option?.OnClickTab_SubTutorial(MenuOption.TutorialSubTab.Tutorial2);
				EnableButtonImage();

				SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();             // これまでのミュート状態に戻す

				if (!RoomInfoManager.Instance.IsEnteredRoom)
				{
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
				}
				break;

			case State.Tab_Push:
				option?.OnClickTab_PushNotification();
				EnableButtonImage();
				break;

			// Works as an on/off switch whose state is the button's own sprite: the enabled sprite
			// means a test is running. OnClickTab_Sound is called first on every click, so the
			// sound tab is shown whichever way the test goes.
			case State.Tab_SoundTest:
				option?.OnClickTab_Sound();
				Image img = btnCompo?.GetComponent<Image>();
				if (img != null)
				{
					// Test running: undo the start branch, then show the button as off.
					if (img.sprite == sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].image)
					{
						SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
						SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
						SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();             // これまでのミュート状態に戻す

						if (!RoomInfoManager.Instance.IsEnteredRoom)
						{
							SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
						}

						DisableButtonImage();
						break;
					}
					else
					{
						// Test not running: log in only when not in a room, matching the stop
						// path, which logs out only in that case.
						if (!RoomInfoManager.Instance.IsEnteredRoom)
						{
							SingletonMonoBehaviour<MMVVServiceManager>.Instance.Login(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "XXXXXXXX");
						}

						// Connects to the echo channel built by MakeChannelName, then saves the
						// mute state before unmuting so a later PopMuteState can restore it.
						// Saving has to come before SetMicIsMute(false), or the restored state
						// would be the unmuted one.
						SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(MMVVServiceManager.ConnectionType.Echo, MMVVServiceManager.Instance.MakeChannelName("echo"));
						SingletonMonoBehaviour<MMVVServiceManager>.Instance.PushMuteState();            // 現在のミュート状態を退避
						SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetMicIsMute(false);        // ローカルのマイクを強制的に聞こえる状態にする
						// The sprite is set directly as well as through EnableButtonImage.
						// EnableButtonImage does nothing for a SIMPLE button, and the next click
						// reads this sprite to decide whether to stop.
						img.sprite = sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].image;
						EnableButtonImage();
						break;
					}
				}
				// Reached only when the button has no Image; the click then only switches to the
				// sound tab.
				break;

			// Returns from the menu and ends any sound test as the tab branches do; it does not
			// repaint the group.
			case State.Back:
				option?.BackMenu();

				SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();             // これまでのミュート状態に戻す

				if (!RoomInfoManager.Instance.IsEnteredRoom)
				{
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
				}
				break;


			// None and the states no branch handles (NotUsing1 to NotUsing3, Tab_Begin, MAX_) end
			// here. The warning includes the object's name so the button with the wrong State can
			// be found.
			case State.None:
			default:
				Debug.LogWarning("Not Set Button State : " + name);
				break;
			
			}
		}
		
		/// <summary>
		/// For toggle buttons only. It highlights this button when the stored setting equals the
		/// value the button stands for, and otherwise leaves it alone; the matching button of the
		/// same group paints it unchosen through EnableButtonImage. Example: with camViewType 1,
		/// ChangeTPS highlights itself and marks ChangeFPS unchosen, while ChangeFPS changes
		/// nothing. States without a case here, such as the Switch states and the voice-processing
		/// ones, keep whatever look they had.
		/// </summary>
		private void InitToggleButtonImage()
		{
			if(btnType != BTN_TYPE.TOGGLE)
			{
				return;
			}

			switch (buttonState)
			{
            case State.ShowTipEffect:
				if (AppConfig.Instance.tipEffect) EnableButtonImage();
				break;
			
            case State.HideTipEffect:
				if (AppConfig.Instance.tipEffect != true) EnableButtonImage();
				break;
			
			case State.ShowOnlineStatus:
				if (AppConfig.Instance.showOnlineStatus) EnableButtonImage();
				break;

			case State.HideOnlineStatus:
				if (AppConfig.Instance.showOnlineStatus != true) EnableButtonImage();
				break;

			case State.FriendRequestOn:
				if (AppConfig.Instance.friendRequest) EnableButtonImage();
				break;

			case State.FriendRequestOff:
				if (AppConfig.Instance.friendRequest != true) EnableButtonImage();
				break;

			case State.UserThumbnailEditOn:
				if (AppConfig.Instance.IsThumbnailAuto) EnableButtonImage();
				break;
			
			case State.UserThumbnailEditOff:
				if (AppConfig.Instance.IsThumbnailAuto != true) EnableButtonImage();
				break;

			case State.CameraXReverseOn:
				if (AppConfig.Instance.camXReverse) EnableButtonImage();
				break;
			
			case State.CameraXReverseOff:
				if (AppConfig.Instance.camXReverse != true) EnableButtonImage();
				break;

			case State.CameraYReverseOn:
				if (AppConfig.Instance.camYReverse) EnableButtonImage();
				break;
			
			case State.CameraYReverseOff:
				if (AppConfig.Instance.camYReverse != true) EnableButtonImage();
				break;

			case State.ChangeFPS:
				if (AppConfig.Instance.camViewType == 0) EnableButtonImage();
				break;
			
			case State.ChangeTPS:
				if (AppConfig.Instance.camViewType == 1) EnableButtonImage();
				break;

			case State.AvatarDisplayPriority1:
				if (AppConfig.Instance.avatarDisplayPriority == AppConfig.AvatarDisplayPriority.Distance) EnableButtonImage();
				break;

			case State.AvatarDisplayPriority2:
				if (AppConfig.Instance.avatarDisplayPriority == AppConfig.AvatarDisplayPriority.Staff) EnableButtonImage();
				break;

			case State.VoiceChatPriority1:
				if (AppConfig.Instance.voiceChatPriority == AppConfig.VoiceChatPriority.Distance) EnableButtonImage();
				break;

			case State.VoiceChatPriority2:
				if (AppConfig.Instance.voiceChatPriority == AppConfig.VoiceChatPriority.Staff) EnableButtonImage();
				break;

			case State.MouseMoveShow:
				if (AppConfig.Instance.mouseMoveShowHide == AppConfig.MouseMoveShowHide.Show) EnableButtonImage();
				break;

			case State.MouseMoveHide:
				if (AppConfig.Instance.mouseMoveShowHide == AppConfig.MouseMoveShowHide.Hide) EnableButtonImage();
				break;

			case State.LRisRoll:
				if (AppConfig.Instance.lrInputOperation == AppConfig.LRInputOperation.Roll) EnableButtonImage();
				break;

			case State.LRisMove:
				if (AppConfig.Instance.lrInputOperation == AppConfig.LRInputOperation.Move) EnableButtonImage();
				break;

			case State.VRLocomotionTypeHoloport:
				if (AppConfig.Instance.vrLocomotionType == AppConfig.VRLocomotionType.Holoport) EnableButtonImage();
				break;

			case State.VRLocomotionTypeTeleport:
				if (AppConfig.Instance.vrLocomotionType == AppConfig.VRLocomotionType.Teleloport) EnableButtonImage();
				break;

			case State.VRParallelMovementTypeWarp:
				if (AppConfig.Instance.vrParallelMovementType == AppConfig.VRParallelMovementType.Warp) EnableButtonImage();
				break;

			case State.VRParallelMovementTypeContinuous:
				if (AppConfig.Instance.vrParallelMovementType == AppConfig.VRParallelMovementType.Continuous) EnableButtonImage();
				break;

			case State.VRTurnTypeWarp:
				if (AppConfig.Instance.vrTurnType == AppConfig.VRTurnType.Warp) EnableButtonImage();
				break;

			case State.VRTurnTypeContinuous:
				if (AppConfig.Instance.vrTurnType == AppConfig.VRTurnType.Continuous) EnableButtonImage();
				break;

			// A fixed-rate button is shown as chosen only while automatic frame rate is off, so at
			// most one of the four rate buttons matches at a time.
			case State.FrameRate15:
				if (AppConfig.Instance.frameRate == AppConfig.FrameRate.FPS15 && !AppConfig.Instance.autoFrameRateEnabled) EnableButtonImage();
				break;

			case State.FrameRate30:
				if (AppConfig.Instance.frameRate == AppConfig.FrameRate.FPS30 && !AppConfig.Instance.autoFrameRateEnabled) EnableButtonImage();
				break;

			case State.FrameRate60:
				if (AppConfig.Instance.frameRate == AppConfig.FrameRate.FPS60 && !AppConfig.Instance.autoFrameRateEnabled) EnableButtonImage();
				break;

			case State.FrameRateAuto:
				if (AppConfig.Instance.autoFrameRateEnabled) EnableButtonImage();
				break;

			case State.IntercomSound_On:
				if (AppConfig.Instance.intercomSound) EnableButtonImage();
				break;

			case State.IntercomSound_OFF:
				if (AppConfig.Instance.intercomSound != true) EnableButtonImage();
				break;


			case State.NS_Infomation_On:
				if (AppConfig.Instance.notification.infomation) EnableButtonImage();
				break;

			case State.NS_Infomation_Off:
				if (AppConfig.Instance.notification.infomation != true) EnableButtonImage();
				break;

			case State.NS_EventOpening_On:
				if (AppConfig.Instance.notification.eventOpening) EnableButtonImage();
				break;

			case State.NS_EventOpening_Off:
				if (AppConfig.Instance.notification.eventOpening != true) EnableButtonImage();
				break;

			case State.NS_DirectMessage_On:
				if (AppConfig.Instance.notification.recvDirectMessage) EnableButtonImage();
				break;

			case State.NS_DirectMessage_Off:
				if (AppConfig.Instance.notification.recvDirectMessage != true) EnableButtonImage();
				break;

			case State.NS_FriendRequest_On:
				if (AppConfig.Instance.notification.recvFriendRequest) EnableButtonImage();
				break;

			case State.NS_FriendRequest_Off:
				if (AppConfig.Instance.notification.recvFriendRequest != true) EnableButtonImage();
				break;

			case State.NS_CircleInvitation_On:
				if (AppConfig.Instance.notification.circleInvitation) EnableButtonImage();
				break;

			case State.NS_CircleInvitation_Off:
				if (AppConfig.Instance.notification.circleInvitation != true) EnableButtonImage();
				break;

			case State.NS_CircleMembershipAppl_On:
				if (AppConfig.Instance.notification.circleMembershipAppl) EnableButtonImage();
				break;

			case State.NS_CircleMembershipAppl_Off:
				if (AppConfig.Instance.notification.circleMembershipAppl != true) EnableButtonImage();
				break;


			// Tab_System is always shown as the current tab when the menu is enabled, and the
			// sound-test button always starts out showing off. Other tabs keep their previous
			// look.
			case State.Tab_System:
				EnableButtonImage();
				break;

			case State.Tab_SoundTest:
				DisableButtonImage();
				break;

			}
		}

		/// <summary>
		/// Public so other code can mark this button as chosen. Every group member gets the
		/// disabled sprite and text color and is sent back to its Normal animation. This button
		/// then gets the enabled look, Highlighted as its normal trigger, and the EventSystem
		/// selection through Select.
		/// </summary>
		public void EnableButtonImage()
		{
			if(btnType != BTN_TYPE.TOGGLE)
			{
				return;
			}
			if(sprInfo == null || sprInfo.Length < 2)
			{
				Debug.LogWarning("UiColliderOption.EnableButtonImage> Not found sprite info.");
				return;
			}

			foreach (Button btn in refButton)
			{
				Image img = btn?.GetComponent<Image>();
				if (img)
				{
					img.sprite = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].image;
				}
				// The text color and animator reset depend on finding a child named Text under the
				// button; the Image above is set separately.
				Text txt1 = btn?.transform.Find("Text").gameObject?.GetComponent<Text>();
				if (txt1 != null)
				{
					txt1.color = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].textColor;
					// Restores Normal as the trigger for the normal state, undoing the Highlighted
					// trigger this button may have had when it was the chosen one. It also plays
					// Normal at once instead of waiting for the next transition.
					btn.animationTriggers.normalTrigger = "Normal";
					btn.animator.ResetTrigger("Highlighted");
					btn.animator.Play("Normal"); 
					// Turning interactable off and on again makes the Selectable reapply its state
					// transition, dropping any leftover highlighted or selected look.
					btn.interactable = false;
					btn.interactable = true;
				}
			}

			Image img2 = btnCompo?.GetComponent<Image>();
			if (img2)
			{
				img2.sprite = sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].image;
			}
			Text txt2 = btnCompo?.transform.Find("Text").gameObject?.GetComponent<Text>();
			if (txt2 != null)
			{
				txt2.color = sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].textColor;
				// Makes the animator's normal state show Highlighted, so the chosen look persists
				// when the button is neither hovered nor pressed.
				btnCompo.animationTriggers.normalTrigger = "Highlighted";
				btnCompo.animator.ResetTrigger("Normal");
				btnCompo.animator.Play("Highlighted");
				btnCompo.Select();
			}
			
		}
		/// <summary>
		/// Paints only this button as unchosen. Unlike EnableButtonImage, it has no TOGGLE check
		/// and leaves the group untouched, which lets the sound-test button be switched off even
		/// when it is SIMPLE. It resets the normal trigger to Normal but does not play the
		/// animation directly.
		/// </summary>
		private void DisableButtonImage()
		{
			if (sprInfo == null || sprInfo.Length < 2)
			{
				Debug.LogWarning("UiColliderOption.EnableButtonImage> Not found sprite info.");
				return;
			}

			Image img = btnCompo?.GetComponent<Image>();
			if (img)
			{
				img.sprite = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].image;
			}
			Text txt = btnCompo?.transform.Find("Text").gameObject?.GetComponent<Text>();
			if (txt != null)
			{
				txt.color = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].textColor;
				btnCompo.animationTriggers.normalTrigger = "Normal";
				btnCompo.interactable = false;
				btnCompo.interactable = true;
			}
		}
	}
}

/*
 * Drives the bottom footer of the in-world HUD. `Once` binds each footer button in `uis` to its
 * handler by its `FooterType` index, sets which buttons start visible from device type and config,
 * and finds three anchor transforms among its children. The button handlers then toggle `MainMenu`
 * panels (emote, purchase history, left pile-up), the heart state, the camera and XR modes and
 * gimmick edit mode. The emote and purchase-history panels are kept exclusive: opening one closes
 * the other and updates both toggles. `BottomReset` closes whatever is open, and
 * `AddWorldUIParent`/`DestroyWorldField` attach extra objects to the anchors and later destroy
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using UniRx;

using Delta.Audio;
using Delta.Avatar;
using Delta.Avatar.HumanoidMotion.Emote;
using Delta.Avatar.Motion;
using Delta.Core.Language;
using Delta.Core.LogUtil;
using Delta.Core.Utility;
using Delta.Device;
using Delta.EditMode;
using Delta.Network;
using Delta.Network.Client.Common;
using Delta.Network.RealTime;
using Delta.Network.Server.NetworkCommon.Models;
using Delta.Network.Server.NetworkCommonIW.ServiceCore;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.EventDataManager;
using Delta.Ui.GameMenu.OaObject;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.GameMenu.VoiceChat;

using Delta.Core.Gimmick;
using Delta.VtClient.Gimmick;
using Delta.Avatar.Animation;


namespace Delta.Ui.GameMenu
{
	public class HUDBottom : MenuSingleton<HUDBottom>
	{
		/// <summary>
		/// フッタータイプ
		/// !!CAUTION!!
		/// ボタンの設定変更時はすぐ下のEnum削除とJsonのEnumNamedのリスト削除も行う事
		/// </summary>
		public enum FooterType
		{
			/// <summary>
			/// Each member's integer value is used directly as an index into uis, so inserting or
			/// reordering members changes which serialized button every index reaches; Once reaches
			/// up to AR, so uis needs at least that many slots.
			/// </summary>
			Log,
			Mic,
			Emote,
			Hacosco,
			Camera,
			TextChat,
			PurchaseHistory,
			Heart,
			ChatLog,
			UserList,
			NameCard,
			PrivateChat,
            Jump,
			EmoteBow,
			EmoteRisingHands,
			EmoteClaps,
			GimmickEdit,
			VRSeatedPlay,
			ViewPoint,
			HelpOpen,
			LoudSpeaker,
			AR
		}

		/// <summary>ShortCut情報</summary>
		[System.Serializable]
		public class ShortCutInfo
		{
			/// <summary>
			/// Close lowers parentFrame by frameHeight and shows the close image; Open puts the
			/// frame back at local y 0 and shows the open image.
			/// </summary>
			public enum State
			{
				Close,
				Open
			}

			public UiColliderCallbacker callbacker;
			public State state;
			public Image open;
			public Image close;
			public Text text;
			public GameObject tag;
			public Transform parentFrame;
			public Image iconFrameImage;

			/// <summary>
			/// Height that SetShortCutState moves the frame down by when closing; for example 80
			/// gives a local y of -80.
			/// </summary>
			public float frameHeight;
		}

		/// <summary>
		/// Target of every text chat call below; OpenTextChatInput and CloseTextChatInput skip the
		/// call when it is null, the other forwarders do not.
		/// </summary>
		[SerializeField]
		NodeTextChat nodeTextChat;

		//!ボタン情報
		[SerializeField, EnumNamedArray(typeof(FooterType))]
		UiColliderCallbacker[] uis;

		/// <summary>
		/// Swapped by OnClickDrawerOpen and OnClickDrawerClose, which act only while emoteButton is
		/// assigned.
		/// </summary>
		[SerializeField] GameObject emoteDrawerOpen;
		[SerializeField] GameObject emoteDrawerClose;
		/// <summary>
		/// Shown and hidden by ShowCameraButton and HideCameraButton; this object is separate from
		/// the Camera slot in uis.
		/// </summary>
		[SerializeField] GameObject cameraButtom;
		[SerializeField] GameObject chatting;
		[SerializeField] Button emoteButton;
		/// <summary>
		/// Read every frame by Update to follow whether the player is seated.
		/// </summary>
		[SerializeField] Button jumpButton;

		/// <summary>
		/// Hidden once in Once; OnSendLeave is the handler that sends the leave request.
		/// </summary>
		[SerializeField] UiColliderCallbacker sendLeave;
		
		//!初期化
		bool isInitialize;

		/// <summary>
		/// Device name passed to XRSettings.LoadDeviceByName when entering Hacosco mode.
		/// </summary>
		const string CARDBOARD = "Cardboard";

		/// <summary>
		/// The option argument is ignored; Once runs only until it has finished once, after which
		/// later calls do nothing.
		/// </summary>
		public override void Initialize(string option = null)
		{
			if(!isInitialize)
			{
				Once();
			}
		}

		//!初回のみコール
		protected override void Once()
		{
			// Log, Hacosco, Camera, TextChat, PurchaseHistory, Heart, ChatLog, UserList, NameCard,
			// PrivateChat and AR are bound without a null check, so those slots must be filled;
			// Emote, Jump, the three emote shortcuts and GimmickEdit may be left empty.
			uis[(int)FooterType.Log].Callback = OnSelectLog;
			if(uis[(int)FooterType.Emote] != null)
			{
				uis[(int)FooterType.Emote].Callback = OnSelectEmote;
			}
			uis[(int)FooterType.Hacosco].Callback = OnSelectCameraHacoscoMode;
			uis[(int)FooterType.Camera].Callback = OnSelectCameraPhotoMode;
			uis[(int)FooterType.TextChat].Callback = OnSelectTextChatInput;
			uis[(int)FooterType.PurchaseHistory].Callback = OnSelectPurchaseHistory;
			uis[(int)FooterType.Heart].Callback = OnSelectHeart;
			uis[(int)FooterType.ChatLog].Callback = OnSelectChatLog;
			uis[(int)FooterType.UserList].Callback = OnSelectUserList;
			uis[(int)FooterType.NameCard].Callback = OnSelectNameCard;
			uis[(int)FooterType.PrivateChat].Callback = OnSelectPrivateChat;
			uis[(int)FooterType.AR].Callback = OnSelectAR;
			
			if(uis[(int)FooterType.Jump] != null)
			{
				uis[(int)FooterType.Jump].Callback = OnSelectJump;
			}
			if(uis[(int)FooterType.EmoteBow] != null)
			{
				uis[(int)FooterType.EmoteBow].Callback = OnSelectEmoteBow;
			}
			if(uis[(int)FooterType.EmoteRisingHands] != null)
			{
				uis[(int)FooterType.EmoteRisingHands].Callback = EmoteRisingHands;
			}
			if(uis[(int)FooterType.EmoteClaps] != null)
			{
				uis[(int)FooterType.EmoteClaps].Callback = EmoteClaps;
			}
			if(uis[(int)FooterType.GimmickEdit] != null)
			{
				uis[(int)FooterType.GimmickEdit].Callback = OnGimmickEdit;
			}
			if(chatting != null)
			{
				chatting.SetActive(false);
			}

			if(sendLeave != null)
			{
				sendLeave.gameObject.SetActive(false);
			}

			//ShortCut
			if(shortCutInfo != null)
			{
				// The shortcut panel starts with its tag and icon frame hidden and the frame in
				// the Open position.
				shortCutInfo.tag.SetActive(false);
				shortCutInfo.iconFrameImage.enabled = false;
				SetShortCutState(ShortCutInfo.State.Open);
			}

			//!初期UI制御
			uis[(int)FooterType.Hacosco].gameObject.SetActive(false);
			uis[(int)FooterType.PurchaseHistory].gameObject.SetActive(false);
			// Heart is made active here but is hidden again further down when its slot is set, so
			// its start state is hidden.
			uis[(int)FooterType.Heart].gameObject.SetActive(true);
			uis[(int)FooterType.ViewPoint].gameObject.SetActive(false);
			//FavoritePopup.cs 内で出し分け。お気に入り実装対応するまで非表示処理
			uis[(int)FooterType.NameCard].gameObject.SetActive(false);
			uis[(int)FooterType.PrivateChat].gameObject.SetActive(false);
			// When AppConfig.LinkClicked is set, the loudspeaker button stays hidden.
			if (AppConfig.LinkClicked)
			{
				uis[(int)FooterType.LoudSpeaker].gameObject.SetActive(false);
			}
			uis[(int)FooterType.AR].gameObject.SetActive(true);
			if(uis[(int)FooterType.ChatLog] != null)
			{
				uis[(int)FooterType.ChatLog].gameObject.SetActive(false);
			}
			if(uis[(int)FooterType.TextChat] != null)
			{
				uis[(int)FooterType.TextChat].gameObject.SetActive(false);
			}
			if(uis[(int)FooterType.Heart] != null)
			{
				uis[(int)FooterType.Heart].gameObject.SetActive(false);
			}

			// Compares the Device enum by its underlying order, so every device ordered before
			// Cardboard, or any device using 3D UI, shows the seated-play button.
			if(DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Cardboard || DeviceTypeManager.Instance.ui3D)
			{
				uis[(int)FooterType.VRSeatedPlay].gameObject.SetActive(true);
			}
			else
			{
				uis[(int)FooterType.VRSeatedPlay].gameObject.SetActive(false);
			}
			// Under cloud gaming the separate camera button object is hidden.
			if(AppConfig.IsCloudGaming)
			{
				HideCameraButton();
			}

			// Hack ここから
			for (int i = 0; i < this.gameObject.transform.childCount; i++)
			{
				// Only direct children named "Frame" are checked. A child holding "Jump" becomes
				// the right anchor, one holding "Frame/Loudspeaker" gives its inner Frame as the
				// center anchor, and one holding "Log" becomes the left anchor. The tests run in
				// that order, and a later match overwrites both an earlier one and the serialized
				// value.
				Transform child = this.gameObject.transform.GetChild(i);

				if(child.name != "Frame"){ continue; }
		
				if (child.Find("Jump"))
				{
					worldUI_Right = child;
				}
				else if(child.Find("Frame") && child.Find("Frame/Loudspeaker"))
				{
					worldUI_Center = child.Find("Frame");
				}
				else if (child.Find("Log"))
				{
					worldUI_Left = child;
				}
			}
			// Hack ここまで

			isInitialize = true;
		}

		/// <summary>
		/// Keeps the jump button interactable only while the player is not on a chair, and writes
		/// the value only when it differs.
		/// </summary>
		void Update()
		{
			if (MoveManager.Instance != null &&
				jumpButton.interactable != !MoveManager.Instance.OnChair)
			{
				jumpButton.interactable = !MoveManager.Instance.OnChair;
			}
		}

		/// <summary>
		/// MenuPurchasehistoryの有効無効切り替え処理
		/// </summary>
		public void OnSelectPurchaseHistory()
		{
			//FooterのPurcasehistoryBtnを切り替え
			if(!MainMenu.Instance.purchaseHistory.isActiveAndEnabled)
			{
				//!トグルボタンはフッター側で切り替えるので、必ずこちらで呼ぶ
				SwitchButtonEnabled(FooterType.PurchaseHistory, true);
				// The toggle is switched on before the panel opens; if the emote panel is open it
				// is then closed, so at most one of the two stays visible.
				IWAudioManager.Instance.PlaySound("se_common_ok");
				MainMenu.Instance.purchaseHistory.Open();

				// ここから、エモート表示と購入履歴表示のいたちごっこ対策
                if(MainMenu.Instance.Emote.isActiveAndEnabled)
				{
					SwitchButtonEnabled(FooterType.Emote, false);
					IWAudioManager.Instance.PlaySound("se_common_cancel");
					MainMenu.Instance.Emote.Close();
				}
				// ここまで、エモート表示と購入履歴表示のいたちごっこ対策
			}
			else
			{
				// Closing turns the toggle off and plays the cancel sound before the panel closes.
				SwitchButtonEnabled(FooterType.PurchaseHistory, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.purchaseHistory.Close();
			}
		}

		void OnSelectCommunity()
		{
			// Opens the left pile-up in side-tab mode with the normal user list.
			MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.SideTabMenu, PileUpArea.UserListMode.Normal);
		}

		void OnSelectLog()
		{
			// Toggles the left area: if nothing is shown there it opens the chat log, otherwise it
			// closes whatever left UI is active. Unlike OnSelectChatLog it plays no sound and has
			// no null check.
			if(!MainMenu.Instance.PileUp.IsLeftUiActive)
			{
				MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.ChatLog, PileUpArea.UserListMode.Normal);
				return;
			}
			MainMenu.Instance.PileUp.ClosePileUpLeft(false);
		}

		void OnSelectChatLog()
		{
			// Does nothing when MainMenu has no PileUp.
			if(MainMenu.Instance.PileUp == null) { return; }

			if(!MainMenu.Instance.PileUp.IsLeftUiActive)
			{
				IWAudioManager.Instance.PlaySound("se_common_ok");
				MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.ChatLog, PileUpArea.UserListMode.Normal);
				return;
			}
			IWAudioManager.Instance.PlaySound("se_common_cancel");
			MainMenu.Instance.PileUp.ClosePileUpLeft(false);
		}

		void OnSelectUserList()
		{
			if(MainMenu.Instance.PileUp == null) { return; }
			
			// Opens the area-member popup without passing a mode, unlike the name card and private
			// chat handlers.
			PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/AreaMember", false, false);
		}

		/// <summary>チャット用のテキスト送信ウィンドウ表示</summary>
		public void OnSelectTextChatInput()
		{
			nodeTextChat.OnClickNode();
		}

		public void ChangeTextChatType()
		{
			// Passes null as the new input type to the text chat node.
			nodeTextChat.ChangeInputType(null);
		}

		public void OpenTextChatInput(ClientReceiver.ChannelType _typ, ulong? _id = null)
		{
			// The optional id is passed through unchanged.
			nodeTextChat?.OpenTextChatInput(_typ, _id);
		}

		public void CloseTextChatInput()
		{
			nodeTextChat?.CloseTextChatInput();
		}

		public void OnSelectEmote()
		{
			// When emotes are disabled in config, a confirm popup with localized text is shown and
			// the toggle and panel stay untouched.
			if(!AppConfig.Instance.EmoteEnabled)
			{
				var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);

				popup.Initialize(
					ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_hudbottom_1_1"),
					null,
					null,
					true);

				return;
			}

			// Toggles the emote panel with the same exclusion rule as OnSelectPurchaseHistory,
			// closing purchase history when it is open.
			if(!MainMenu.Instance.Emote.isActiveAndEnabled)
			{
				//!トグルボタンはフッター側で切り替えるので、必ずこちらで呼ぶ
				SwitchButtonEnabled(FooterType.Emote, true);
				IWAudioManager.Instance.PlaySound("se_common_ok");
				MainMenu.Instance.Emote.Open();

				// ここから、エモート表示と購入履歴表示のいたちごっこ対策
                if(MainMenu.Instance.purchaseHistory.isActiveAndEnabled)
				{
					SwitchButtonEnabled(FooterType.PurchaseHistory, false);
					IWAudioManager.Instance.PlaySound("se_common_cancel");
					MainMenu.Instance.purchaseHistory.Close();
				}
				// ここまで、エモート表示と購入履歴表示のいたちごっこ対策
			}
			else
			{
				SwitchButtonEnabled(FooterType.Emote, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Emote.Close();
			}
		}

		void OnSelectCamera()
		{
			// Toggles the camera panel by its current visibility and plays the matching ok or
			// cancel sound.
			if(!MainMenu.Instance.Camera.isActiveAndEnabled)
			{
				IWAudioManager.Instance.PlaySound("se_common_ok");
				MainMenu.Instance.Camera.Open();
			}
			else
			{
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Camera.Close();
			}
		}

		void OnSelectHost()
		{

		}

		/// <summary>
		/// フォトモード遷移
		/// </summary>
		void OnSelectCameraPhotoMode()
		{
			// すでにフォトモードであることもあるのでExit
			CameraModeManager.getInstance?.ExitCameraMode();

			// エモート表示が有効であるときはフォトモード遷移と同時に、表示を消す
			if (MainMenu.Instance.Emote && MainMenu.Instance.Emote.isActiveAndEnabled)
			{
				// The emote panel is closed with its toggle and cancel sound before the photo UI
				// appears.
				SwitchButtonEnabled(FooterType.Emote, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Emote.Close();
			}

			// Hides the whole object managed by UIViewAndHideManager for the duration of photo
			// mode.
			UIViewAndHideManager.Instance.gameObject.SetActive(false);

			// 動画・カメラ共有が付いたギミックを掴んでいる時はプレイヤーを閉じる
			GameObject preGimmickObj = IW_BridgeGimmick.instance.PreGimmickObj;
			// When a gimmick is held, a video player menu in it is closed; only if none is found
			// is a camera-share player menu looked for and closed.
			if (preGimmickObj)
			{
				if (preGimmickObj.GetComponentInChildren<WebVideoPlayerMenu>())
				{
					preGimmickObj.GetComponentInChildren<WebVideoPlayerMenu>().Close();
				}
				else if (preGimmickObj.GetComponentInChildren<ShareCameraPlayerMenu>())
				{
					preGimmickObj.GetComponentInChildren<ShareCameraPlayerMenu>().Close();
				}
			}

			//VR=>カメラ処理
			if (DeviceTypeManager.Instance.device >= DeviceTypeManager.Device.Cardboard
				&& !DeviceTypeManager.Instance.ui3D)
			{
				//自分にアタッチしてるMoveControllerを取得
				MoveControllerNonVR moveController = MoveController.Instance as MoveControllerNonVR;

				// Branch for devices from Cardboard onward without 3D UI: left-hand gimmick
				// selection is switched off, the camera mode changes to Photo, and the top and
				// bottom menus are hidden once the camera UI is shown.
				HandControllerBase l_hand = DeviceTypeManager.Instance.GetHand((HandControllerBase.HandType.L));
				l_hand.isEnableSelectGimmik = false;

				// On smartphones the move controller is cast to MoveControllerSmartphone to hide
				// the other joystick UI.
				if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone)
				{
					((MoveControllerSmartphone)moveController).HideOtherJoyStickUI();
				}
				//カメラモード遷移
				moveController?.ChangeCameraMode(CameraMode.Photo);
				// CameraモードのUI表示
				CameraUIManager.Instance.ShowCurrentCameraUI();
				MainMenu.Instance.HideBottomUIs();
				MainMenu.Instance.HideTopUIs();
			}
			else
			{
				//Smartphone=>カメラ処理
				// CameraモードのUI表示
				CameraUIManager.Instance.ShowCurrentCameraUI();

                // In the other branch, VRUIMoveFront is called only when the camera UI has no
                // HeadFrontMove component.
                if (!CameraUIManager.Instance.gameObject.GetComponent<HeadFrontMove>())
                {
					// VR UIを前に出さないと表示されない
					CameraUIManager.Instance.VRUIMoveFront();
				}
			}
		}

		private void  OnSelectCameraHacoscoMode()
		{
			// Hacosco mode runs only on smartphones; other devices return at once.
			if ( DeviceTypeManager.Instance.device != DeviceTypeManager.Device.Smartphone )
			{
				return;
			}

			StartCoroutine(ToHacoscoMode());
		}

		/// <summary>
		/// Hacosco_Enter後のImage
		/// </summary>
		IEnumerator ToHacoscoMode()
		{
			// Input, camera control, the controller object, both graphic raycasters and
			// post-processing are all switched off before the XR device is loaded.
			MoveControllerSmartphone moveController = MoveController.Instance as MoveControllerSmartphone;

			//MoveControllerActive
			moveController.SetActiveCameraControllWithCinemachine(false);
			moveController.EnableControl = false;
			moveController.SetActiveObject(false);

			MainMenu.Instance.GetComponent<GraphicRaycaster>().enabled = false;
			// Expects a child named "CameraUI" under the move controller that carries a
			// GraphicRaycaster.
			moveController.gameObject.transform.Find("CameraUI").GetComponent<GraphicRaycaster>().enabled = false;
			IW_BridgeGimmick.PostProcessEnable(false);

			UnityEngine.XR.XRSettings.LoadDeviceByName(CARDBOARD);
			// LoadDeviceByName takes effect at the end of the frame, so XR is enabled only after
			// yielding one frame.
			yield return null;
			UnityEngine.XR.XRSettings.enabled = true;
		}

		/// <summary>
		/// Checks once per frame until the screenshot file exists at the share path, then passes it
		/// to ShareHandler.Share.
		/// </summary>
		IEnumerator WaitScreenshot(string imageName)
		{
			var imagePath = ShareHandler.GetScreenshotsPath(imageName);

			while(!System.IO.File.Exists(imagePath))
			{
				yield return null;
			}

			ShareHandler.Share("シェアテスト画像付 #testFro", "https://share.dev.example/", ShareHandler.GetScreenshotsPath(imageName));
		}

		public void ShowCameraButton()
		{
			cameraButtom?.SetActive(true);
		}

		public void HideCameraButton()
		{
			cameraButtom?.SetActive(false);
		}


		/// <summary>
		/// テキストチャットの連射設定
		/// </summary>
		/// <param name="time">ボタン前方禁止時間</param>
		/// <param name="count">超過禁止回数</param>
		public void SetTextChatContinuousRate(float time = 3f, int count = 5)
		{
			 // time and count are forwarded to the text chat input; the defaults are 3 seconds and
			 // 5 sends.
			 nodeTextChat.TextChatInput.SetTextChatContinuousRate(time, count);
		}

		public void SetButtonEnabled(FooterType type, bool enabled)
		{
			// Each of these four helpers ignores an empty slot; a type whose value is past the end
			// of uis throws IndexOutOfRangeException.
			if(uis[(int)type] != null)
			{
				(uis[(int)type]).SetButtonEnabled(enabled);
			}
		}

		public void SetButtonActive(FooterType type, bool isActive)
		{
			if(uis[(int)type] != null)
			{
				uis[(int)type].gameObject.SetActive(isActive);
			}
		}

		public void SwitchButtonEnabled(FooterType type, bool enabled)
		{
			if (uis[(int)type] != null)
			{
				uis[(int)type].SwitchButtonEnabled(enabled);
			}
		}

		public void SwitchButtonActive(FooterType type, bool enabled)
		{
			if(uis[(int)type] != null)
			{
				// Shows or hides the slot only when its object carries a Button component;
				// otherwise nothing changes.
				Button tempButton = uis[(int)type].gameObject.GetComponent<Button>();
				if(tempButton != null)
				{
					tempButton.gameObject.SetActive(enabled);
				}
			}
		}

		public void BottomReset()
		{
			// Closes the pile-up and text chat input and turns off the TextChat and Log toggles
			// before handling the emote, catalog and gimmick edit state.
			if (MainMenu.Instance.PileUp)
			{
				MainMenu.Instance.PileUp.Close();
			}

			CloseTextChatInput();
			SwitchButtonEnabled(FooterType.TextChat, false);
			SwitchButtonEnabled(FooterType.Log, false);

			// ここから、エモート表示と購入履歴表示のいたちごっこ対策
			if (MainMenu.Instance.Emote && MainMenu.Instance.Emote.isActiveAndEnabled)
			{
				SwitchButtonEnabled(FooterType.Emote, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Emote.Close();
			}
			// ここまで、エモート表示と購入履歴表示のいたちごっこ対策


			// ここから、カタログ処理

			// BottomResetによる、すぐに次のワールドに遷移してしまう問題への対策
			if (MainMenu.Instance.purchaseHistory)
			{
				// NoneItemSet() で、selectItem = null, selectItemKeep = null となるので、一度keepする
				MainMenu.Instance.purchaseHistory.selectItemKeep = MainMenu.Instance.purchaseHistory.selectItem;
				// The adult flag is saved alongside the selected item, so both survive NoneItemSet
				// below.
				MainMenu.Instance.purchaseHistory.isAdultSelectItemKeep = MainMenu.Instance.purchaseHistory.isAdultSelectItem;

				// ここから、カタログ表示ボタンと購入履歴表示のいたちごっこ対策
				if (MainMenu.Instance.purchaseHistory.isActiveAndEnabled)
				{
					// An open purchase history is closed with its toggle and sound before
					// NoneItemSet hides it.
					SwitchButtonEnabled(FooterType.PurchaseHistory, false);
					IWAudioManager.Instance.PlaySound("se_common_cancel");
					MainMenu.Instance.purchaseHistory.Close();
				}
				// ここまで、カタログ表示ボタンと購入履歴表示のいたちごっこ対策

				// BottomResetによる、すぐに次のワールドに遷移してしまう問題への対策
				MainMenu.Instance.purchaseHistory.NoneItemSet(); // CloseではなくNoneItemSetで非表示処理する
			}

			// ここまで、カタログ処理
		  
			// ここから、ギミック編集ボタン処理
			if (uis[(int)FooterType.GimmickEdit].gameObject.activeSelf)
			{
				// Runs only while the GimmickEdit button is visible. It clears edit mode and its
				// mark, then resets the button's normal trigger and rebinds its Animator so the
				// button looks normal again. Unlike OnGimmickEdit, it does not call
				// EditModeManager.SetEditMenu.
				ShareContentManager.Instance.isGimmickEditMode = false;
				VoiceChatInfoManager.Instance.gimmickEditMark_.SetDispGimmickEditMark(false);
				uis[(int)FooterType.GimmickEdit].GetComponent<Button>().animationTriggers.normalTrigger = "Normal";
				uis[(int)FooterType.GimmickEdit].GetComponent<Animator>().Rebind();
			}
			// ここまで、ギミック編集ボタン処理
		}

		void OnSelectHeart()
		{
			// Flips the communicator between enabled with the Talk heart and disabled with None,
			// sends the new heart each time, and mirrors the state on the Heart toggle.
			var comm = UserInfoManager.Instance.communicator;
			if (!comm.enabled)
			{
				comm.enabled = true;
				comm.heartId = Communicator.HeartId.Talk;
				comm.SendCommunicationHeart();
				SwitchButtonEnabled(FooterType.Heart, true);
			}
			else
			{
				comm.enabled = false;
				comm.heartId = Communicator.HeartId.None;
				comm.SendCommunicationHeart();
				SwitchButtonEnabled(FooterType.Heart, false);
			}
		}

		void OnSelectNameCard()
		{
			// The area-member popup is reused here in name-card request mode.
			var popup = (PopupAreaMember)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/AreaMember", false, false);
			popup.Initialize(ProfilePopup.Mode.RequestNameCard);
		}

		void OnSelectPrivateChat()
		{
			var popup = (PopupAreaMember)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/AreaMember", false, false);
			// The same popup is opened in private voice chat request mode.
			popup.Initialize(ProfilePopup.Mode.RequestPrivateVoiceChat);
		}

		void OnSelectAR()
		{
			// Any camera mode other than Real switches to Real; from Real it switches to Virtual.
			var camMode = ARServiceManager.Instance.cameraMode;
			if (camMode != ARServiceManager.CameraMode.Real)
			{
				ARServiceManager.Instance.SetCameraMode(ARServiceManager.CameraMode.Real);
			}
			else if (camMode != ARServiceManager.CameraMode.Virtual)
			{
				ARServiceManager.Instance.SetCameraMode(ARServiceManager.CameraMode.Virtual);
			}
		}

		public void OnSelectJump()
		{
			MoveManager.Instance.Jump();
		}

		public void OnSelectEmoteBow()
		{
			// Looks up the emote keyed "emote_09" in the emote panel and plays its ID on the local
			// avatar; a missing entry does nothing.
			var emote = MainMenu.Instance.Emote.GetEmoteData("emote_09");
			if (emote != null)
			{
				UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(emote.ID);
			}
		}

		public void EmoteRisingHands()
		{
			var emote = MainMenu.Instance.Emote.GetEmoteData("emote_07");
			if (emote != null)
			{
				// The raised-hand check receives the emote's name before the emote plays.
				AnimationEventManager.Instance.RaisedHandCheck(emote.Name);

				UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(emote.ID);
			}
		}

		public void EmoteClaps()
		{
			// Same pattern with the key "emote_06".
			var emote = MainMenu.Instance.Emote.GetEmoteData("emote_06");
			if (emote != null)
			{
				UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(emote.ID);
			}
		}

		public void OnClickDrawerOpen()
		{
			// Hides the open drawer object and shows the close one.
			if(emoteButton != null)
			{
				emoteDrawerOpen?.SetActive(false);
				emoteDrawerClose?.SetActive(true);
			}
		}

		public void OnClickDrawerClose()
		{
			if(emoteButton != null)
			{
				emoteDrawerOpen?.SetActive(true);
				emoteDrawerClose?.SetActive(false);
			}
		}

		public void OnGimmickEdit()
		{
			// Hides the UIViewAndHideManager object and closes the emote panel, then flips edit
			// mode. The flag, the edit mark and the edit menu are always set together to the same
			// value.
			UIViewAndHideManager.Instance.gameObject.SetActive(false);

			if(MainMenu.Instance.Emote && MainMenu.Instance.Emote.isActiveAndEnabled)
			{
				SwitchButtonEnabled(FooterType.Emote, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Emote.Close();
			}

			//ギミック編集モード中
			if(ShareContentManager.Instance.isGimmickEditMode)
			{
				ShareContentManager.Instance.isGimmickEditMode = false;
				VoiceChatInfoManager.Instance.gimmickEditMark_.SetDispGimmickEditMark(false);
				EditModeManager.Instance.SetEditMenu(false);
			}
			else
			{
				ShareContentManager.Instance.isGimmickEditMode = true;
				VoiceChatInfoManager.Instance.gimmickEditMark_.SetDispGimmickEditMark(true);
				EditModeManager.Instance.SetEditMenu(true);
			}
		}

		void OnSendLeave()
		{
			PrivateVoiceChatManager.Instance.SendLeave();
		}

		void OnClickShortCutTag()
		{
			// Flips the shortcut panel between Close and Open.
			if(shortCutInfo.state == ShortCutInfo.State.Close)
			{
				SetShortCutState(ShortCutInfo.State.Open);
				return;
			}
			
			if(shortCutInfo.state == ShortCutInfo.State.Open)
			{
				SetShortCutState(ShortCutInfo.State.Close);
				return;
			}
		}

		private void SetShortCutState(ShortCutInfo.State state)
		{
			// The state is stored before the frame moves; only local y changes, and x and z are
			// kept.
			shortCutInfo.state = state;

			Vector3 temp = shortCutInfo.parentFrame.localPosition;

			if(state == ShortCutInfo.State.Close)
			{
				shortCutInfo.parentFrame.localPosition = new Vector3(temp.x, -shortCutInfo.frameHeight, temp.z);
				shortCutInfo.open.gameObject.SetActive(false);
				shortCutInfo.close.gameObject.SetActive(true);
				return;
			}

			if(state == ShortCutInfo.State.Open)
			{
				shortCutInfo.parentFrame.localPosition = new Vector3(temp.x, 0f, temp.z);
				shortCutInfo.open.gameObject.SetActive(true);
				shortCutInfo.close.gameObject.SetActive(false);
				return;
			}
		}

		public ShortCutInfo.State GetShortCutState()
		{
			// Returns the state last stored by SetShortCutState.
			return shortCutInfo.state;
		}

		[SerializeField]
		ShortCutInfo shortCutInfo;


        /// <summary>
        /// GimmickEditボタンの表示切り替え
        /// </summary>
        public void SetDispGimmickEdit(bool disp)
		{
			// BottomReset resets gimmick edit state only while this button is shown.
			uis[(int)FooterType.GimmickEdit].gameObject.SetActive(disp);
		}

		public void OnSelectViewPoint()
		{
			// A stored camViewType of 0 means Fps and any other value Tps. For example, 0 switches
			// to Tps and turns the ViewPoint toggle off, while 1 switches to Fps and turns it on.
			if (!CameraModeManager.HasInstance) return;
			//現在のViewPoint
			var camViewtype = AppConfig.Instance.camViewType == 0 ? CameraViewType.Fps : CameraViewType.Tps;
			//切り替え先
			CameraViewType nextViewType = camViewtype == CameraViewType.Fps ? CameraViewType.Tps : CameraViewType.Fps;
			//カメラビューポイント切り替え
			ChangeViewPoint(nextViewType);

			SwitchButtonEnabled(FooterType.ViewPoint, camViewtype != CameraViewType.Fps);

			// When leaving first person with name plates enabled, the local avatar's name plate is
			// shown again.
			if(camViewtype == CameraViewType.Fps && AppConfig.Instance.showPlayerNamePlate)
			{
				NetworkPlayerManager.Instance.SelfAvatar.SetNamePlateActive(true, true);
			}
		}

		/// <summary>
		/// Applies the view type to the camera and saves its integer value in AppConfig, which
		/// OnSelectViewPoint reads on the next switch.
		/// </summary>
		private void ChangeViewPoint(CameraViewType camViewType)
		{
			//カメラタイプ切り替え
			CameraModeManager.Instance.ChangeCameraViewType(camViewType);
			//設定保存
			AppConfig.Instance.SetCameraViewType((int)camViewType);
		}


        #region　奥行私のワールドパッチ
        /// <summary>追加UI</summary>
        private List<GameObject> addedWorldObject = new List<GameObject>();
		/// <summary>
		/// Anchors for AddWorldUIParent, looked up by field name; Once may overwrite them with the
		/// child frames it finds.
		/// </summary>
		[SerializeField]
		Transform worldUI_Left;
		[SerializeField]
		Transform worldUI_Center;
		[SerializeField]
		Transform worldUI_Right;

		/// <summary>
		/// 追加するオブジェクトを入力
		/// 引数:追加オブジェクト、変数名
		/// </summary>
		/// <param name="add"></param>
		/// <param name="parameterName"></param>
		public void AddWorldUIParent(GameObject add, string parameterName)
		{
			// リフレクションでUIを取得
			System.Type myType = GetType();
			// Collects every instance field, public or not, declared on this object's runtime
			// type, so the anchors can be picked by name.
			System.Reflection.FieldInfo[] fieldInfo = myType.GetFields(
				System.Reflection.BindingFlags.Instance |	// インスタンスからの検索
				System.Reflection.BindingFlags.NonPublic |
				System.Reflection.BindingFlags.Public);
			foreach( System.Reflection.FieldInfo item in fieldInfo)
			{
				// The name must match a field exactly, case included, such as "worldUI_Left". An
				// unknown name, a null field or a field that is not a Transform leaves the object
				// unparented and untracked.
				if (string.Equals(item.Name, parameterName))
				{
					// インスタンスから指定した変数名の値を取得
					System.Object parantItem = item.GetValue(this);
					if (parantItem == null || !(parantItem is Transform))
					{
						break;
					}
					Transform parent = (Transform)parantItem;
					add.transform.SetParent(parent);
					// SetParent keeps the world transform by default, which can change local
					// scale, so the scale is reset to one afterwards.
					add.transform.localScale = Vector3.one;
					// Tracked so DestroyWorldField can remove it later.
					addedWorldObject.Add(add);
					return;
				}
			}
		}

		/// <summary>
		/// 追加したオブジェクトを削除
		/// </summary>
		public void DestroyWorldField()
		{
			// Each tracked object still alive is destroyed at the end of the frame. The list is
			// then cleared, so a second call does nothing.
			foreach(GameObject item in addedWorldObject)
			{
				if(item != null)
				{
					Destroy(item);
				}
			}
			addedWorldObject.Clear();
		}
        #endregion
    }
}

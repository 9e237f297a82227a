/*
 * Drives the edit menu's footer buttons and the list of no-speaking area elements. Initialize
 * localizes the labels, copies the localized strings into the matching TextMeshPro labels, wires
 * the four footer callbacks by FooterType index, rebuilds one element per area from
 * EditModeManager, and leaves the canvas hidden. Showing the canvas hides the main menu's top and
 * bottom UIs and resets the buttons. Hiding restores those UIs and clears the collider markers. A
 * button is highlighted by swapping its normalTrigger between "Normal" and "Highlighted". The send
 * button asks for confirmation in a popup, posts the area list, and reports the result in a second
 * popup.
 */
using Cysharp.Threading.Tasks;
using Delta.Avatar.Control;
using Delta.Core;
using Delta.Core.Language;
using static Delta.Core.Language.LocalizeTextLabel;
using Delta.Core.Utility;
using Delta.EditMode;
using Delta.Network.Container;
using Delta.Storage;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.GameMenu.VoiceChat;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Delta.Network.WebRequest;

namespace Delta.Ui.Common
{
	/// <summary>
	/// リンク先編集メニューキャンバスクラス
	/// </summary>
	public class EditMenuCanvas : MonoBehaviour
    {
		/// <summary>
		/// The values are used as indices into uis, so the inspector slots must follow this order.
		/// </summary>
		public enum FooterType
		{
			GimmickEdit = 0,
			NotSpeakerAreaEditOn = 1,
			NotSpeakerAreaEditOff = 2,
			SendApplicationButton = 3,
		}

		/// <summary>
		/// Footer buttons, one per FooterType slot. Each has its click callback assigned in
		/// Initialize.
		/// </summary>
		[SerializeField, Delta.Core.Utility.EnumNamedArray(typeof(FooterType))] private UiColliderCallbacker[] uis;

		[Header("発言禁止制御UI格納用")]
		[SerializeField] private GameObject notSpeakerAreaEditUI = default;

		/// <summary>
		/// Filled at runtime. Initialize destroys any existing entries before rebuilding.
		/// </summary>
		[Header("生成した発言禁止制御UI要素のリスト ※設定不要")]
		[SerializeField] private List<NotSpeakerAreaElement> notSpeakerAreaElementList = new List<NotSpeakerAreaElement>();

		[Header("発言禁止制御UI要素の生成位置格納用")]
		[SerializeField] private Transform notSpeakerAreaEditContent = default;
		/// <summary>
		/// Slots are named after TEXT_UI_EDITMENUCANVAS, and those names are passed to SetUITexts.
		/// </summary>
		[SerializeField, Delta.Core.Utility.EnumNamedArray(typeof(TEXT_UI_EDITMENUCANVAS))]
		private Text[] localizeTexts;
		[SerializeField]
		private TextMeshProUGUI[] localizeTextMeshs;
		
		public void Initialize()
		{
			// Text設定
			Singleton<LocalizeTextManager>.Instance.SetUITexts(
				transform,
				localizeTexts,
				System.Enum.GetNames(typeof(TEXT_UI_EDITMENUCANVAS)));

			// Each TMP label takes the text of the Text whose parent carries that same TMP
			// component. The loop stops at the first null entry, so any later labels keep their
			// text. A null Text value becomes an empty string.
			for (int i = 0; i < localizeTextMeshs.Length; i++)
			{
				if (localizeTextMeshs[i] == null) break;

				for (int j = 0; j < localizeTexts.Length; j++)
				{
					TextMeshProUGUI name = localizeTexts[j]?.transform?.parent?.GetComponent<TextMeshProUGUI>() ?? null;

					if (name != null &&
						name == localizeTextMeshs[i])
					{
						localizeTextMeshs[i].text = localizeTexts[j]?.text ?? "";
						break;
					}
				}
			}

			// ギミック編集をクリックしたとき
			uis[(int)FooterType.GimmickEdit].Callback = OnGimmickEdit;
			// 発言禁止制御をクリックしたとき
			uis[(int)FooterType.NotSpeakerAreaEditOn].Callback = OnNotSpeakerAreaEditOn;
			// 発言禁止制御をクリックしたとき
			uis[(int)FooterType.NotSpeakerAreaEditOff].Callback = OnNotSpeakerAreaEditOff;
			// 発言禁止制御情報を送信申請をクリックしたとき
			uis[(int)FooterType.SendApplicationButton].Callback = OnSendApplicationButton;

			// Without a content parent, the old list is neither destroyed nor rebuilt.
			if (notSpeakerAreaEditContent != null)
			{
				// 全削除
				for (int i = 0; i < notSpeakerAreaElementList.Count; i++) { Destroy(notSpeakerAreaElementList[i].gameObject); }
				notSpeakerAreaElementList.Clear();

				// Elements are created in EditModeManager's area order. A failed prefab load or a
				// missing component skips that area, so the list can end up shorter than the area
				// list.
				for (int i = 0; i < SingletonMonoBehaviour<EditModeManager>.Instance.getNotSpeakerAreas.Count; i++)
				{
					var ins = Instantiate(Resources.Load("Prefab/Menu/EditMenu/NotSpeakerAreaElement"), notSpeakerAreaEditContent) as GameObject;
					if (ins == null) continue;

					var element = ins.GetComponent<NotSpeakerAreaElement>();
					if (element == null) continue;

					element.SetElement(SingletonMonoBehaviour<EditModeManager>.Instance.getNotSpeakerAreas[i]);
					notSpeakerAreaElementList.Add(element);
				}
			}

			// Hiding here also restores the main menu bars and clears the collider markers.
			SetEditMenuCanvas(false);
		}

		/// <summary>
		/// ボタンUIの表示変更を行う
		/// </summary>
		/// <param name="type"></param>
		/// <param name="disp"></param>
		public void SwitchDispUIButton(FooterType type, bool disp) { uis[(int)type].gameObject.SetActive(disp); }

		/// <summary>
		/// 編集メニューを閉じる
		/// </summary>
		public void HideEditMenuCanvas()
		{
			// The canvas is hidden first. Gimmick edit mode is then cleared only if a
			// ShareContentManager exists and the mode is on.
			SetEditMenuCanvas(false);

			// ギミック編集中なら解除する
			if(SingletonMonoBehaviour<ShareContentManager>.HasInstance && SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
			{
				SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode = false;
				SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.gimmickEditMark_.SetDispGimmickEditMark(false);
			}
		}

		/// <summary>
		/// 編集メニュー有効化の制御を行う
		/// </summary>
		/// <param name="activeflag"></param>
		public void SetEditMenuCanvas(bool activeflag)
		{
			// The main menu bars are hidden before the canvas is activated, and ResetMenu runs
			// last so every open starts from the default button look.
			if(activeflag)
			{
				MainMenu.Instance.HideBottomUIs();
				MainMenu.Instance.HideTopUIs();

				// 編集メニューを開く時はメインメニューを隠す
				gameObject.SetActive(true);

				ResetMenu();
			}
			else
			{
				MainMenu.Instance.ShowBottomUIs();
				MainMenu.Instance.ShowTopUIs();

				// 編集メニューを閉じる時はメインメニューを開く
				gameObject.SetActive(false);

				// 編集終了時は対象オブジェクトのマーカー表示も消す
				SingletonMonoBehaviour<EditModeManager>.Instance.ResetColliderVisualizers();
			}
		}

		/// <summary>
		/// 発言禁止制御UI要素の見た目を切り替える
		/// </summary>
		/// <param name="choiceelement">ハイライト状態にする発言禁止制御UI要素</param>
		public void ResetNotSpeakerAreaListUIButton(NotSpeakerAreaElement choiceelement = null)
		{
			// With no choice given, every highlighted element goes back to Normal. Entries without
			// a Button, triggers or animator are skipped.
			if (notSpeakerAreaElementList == null) return;

			for (int i = 0; i < notSpeakerAreaElementList.Count; i++)
			{
				var button = notSpeakerAreaElementList[i]?.getareaButton?.GetComponent<Button>() ?? null;
				if (notSpeakerAreaElementList[i] == null ||
					button == null ||
					button.animationTriggers == null ||
					button.animator == null) continue;

				// 発言禁止制御UI要素の見た目を切り替える
				if(notSpeakerAreaElementList[i] == choiceelement)
				{
					// Changing normalTrigger keeps the look after the pointer leaves. ResetTrigger
					// drops the pending opposite trigger and Play switches the state at once.
					// Buttons already in the wanted state are not touched, so calling this again
					// does not replay animations.
					if(button.animationTriggers.normalTrigger == "Normal")
					{
						button.animationTriggers.normalTrigger = "Highlighted";
						button.animator.ResetTrigger("Normal");
						button.animator.Play("Highlighted");
					}
				}
				else
				{
					if (button.animationTriggers.normalTrigger == "Highlighted")
					{
						button.animationTriggers.normalTrigger = "Normal";
						button.animator.ResetTrigger("Highlighted");
						button.animator.Play("Normal");
					}
				}
			}
		}

		/// <summary>
		/// 編集メニューのボタンの見た目などを初期設定に戻す
		/// </summary>
		private void ResetMenu()
		{
			// 起動時はボタンの見た目をリセットする
			
			// ギミック編集ボタンをハイライト状態にする
			uis[(int)FooterType.GimmickEdit].GetComponent<Button>().animationTriggers.normalTrigger = "Highlighted";
			// 発言禁止制御開始ボタンを表示Onの状態にする
			uis[(int)FooterType.NotSpeakerAreaEditOn].GetComponent<Button>().animationTriggers.normalTrigger = "Normal";
			// Area editing starts off: the On button is visible and the Off button is hidden.
			uis[(int)FooterType.NotSpeakerAreaEditOn].gameObject.SetActive(true);
			// 発言禁止制御終了ボタンを非表示の状態にする
			uis[(int)FooterType.NotSpeakerAreaEditOff].GetComponent<Button>().animationTriggers.normalTrigger = "Highlighted";
			uis[(int)FooterType.NotSpeakerAreaEditOff].gameObject.SetActive(false);

			// 発言禁止制御UIが表示状態なら非表示にする
			if (notSpeakerAreaEditUI != null && notSpeakerAreaEditUI.activeInHierarchy) notSpeakerAreaEditUI.SetActive(false);

			// 発言禁止制御リスト内のボタンの見た目をリセットする
			ResetNotSpeakerAreaListUIButton();
		}

		/// <summary>
		/// ギミック編集を押したときの処理を設定する
		/// </summary>
		private void OnGimmickEdit()
		{
			//いずれかのUIがクリックされたとき、操作パネルを開いた状態にしたい
			SingletonMonoBehaviour<UIViewAndHideManager>.Instance.gameObject.SetActive(true);

			// ギミック編集中の場合は切り替え処理を行う
			if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
			{
				// Only acts while gimmick edit mode is on: it turns the mode off, hides the mark
				// and closes the canvas. Otherwise the click only activates the
				// UIViewAndHideManager object.
				SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode = false;
				SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.gimmickEditMark_.SetDispGimmickEditMark(false);
				SetEditMenuCanvas(false);

			}
		}

		/// <summary>
		/// 発言禁止制御有知効化 を押したときの処理を設定する
		/// </summary>
		private void OnNotSpeakerAreaEditOn()
		{
			// 表示切替
			uis[(int)FooterType.NotSpeakerAreaEditOn].gameObject.SetActive(false);
			// The On and Off buttons swap, so only one of them is visible at a time.
			uis[(int)FooterType.NotSpeakerAreaEditOff].gameObject.SetActive(true);

			// 発言禁止制御UIを表示する
			if (notSpeakerAreaEditUI != null && !notSpeakerAreaEditUI.activeInHierarchy) notSpeakerAreaEditUI.SetActive(true);
		}

		/// <summary>
		/// 発言禁止制御無効化 を押したときの処理を設定する
		/// </summary>
		private void OnNotSpeakerAreaEditOff()
		{
			// 表示切替
			uis[(int)FooterType.NotSpeakerAreaEditOn].gameObject.SetActive(true);
			// Turning area editing off also clears the highlights and markers left from editing.
			uis[(int)FooterType.NotSpeakerAreaEditOff].gameObject.SetActive(false);

			// 発言禁止制御UIを非表示にする
			if (notSpeakerAreaEditUI != null && notSpeakerAreaEditUI.activeInHierarchy) notSpeakerAreaEditUI.SetActive(false);

			// 登録済み発言禁止制御UI要素の見た目をリセットする
			ResetNotSpeakerAreaListUIButton();
			// 対象オブジェクトのマーカー表示も消す
			SingletonMonoBehaviour<EditModeManager>.Instance.ResetColliderVisualizers();
		}

		/// <summary>
		/// リンク先編集IOの送信申請ボタンを押したときの処理を設定する
		/// </summary>
		private void OnSendApplicationButton()
		{
			// 情報の送信ボタンを押した際にポップアップを開く
			var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false) as Common2ButtonPopup;
			// If the popup is not a Common2ButtonPopup, the click does nothing.
			if (popup)
			{
				popup.Initialize(
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("確認"),
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_1"),
					new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_2"),
					() =>
					{
						// The request is built when the user confirms, so it reflects the element
						// list at that moment.
						var request = NotSpeakerAreaUpdateContainer.GetRequestData(SingletonMonoBehaviour<EditModeManager>.Instance.GetNotSpeakerAreaEditList(notSpeakerAreaElementList));
						SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
							"gimmick_content/voice_chat/update",
							WebRequestManager.ReceiveType.Json,
							(WWWForm)request,
							() =>
							{
								var response = NotSpeakerAreaUpdateContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

								// Success is only the exact string "OK". On success, highlights
								// and collider markers are cleared before the confirmation popup
								// opens.
								if (response.__bas.result == "OK")
								{
									ResetNotSpeakerAreaListUIButton();
									SingletonMonoBehaviour<EditModeManager>.Instance.ResetColliderVisualizers();

									var okPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
									okPopup.Initialize(
										Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("確認"),
										Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_3"),
										null, null, true);
								}
								else
								{
									// Any other result shows an error popup and logs the failure,
									// while the highlights and markers stay as they are.
									var okPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
									okPopup.Initialize(
										Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_4"),
										Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_editmenucanvas1_5"),
										null, null, true);
									Debug.Log("発言禁止エリア制御情報送信に失敗");
								}
							}
						);
					},
					true),
					null, 1000);
			}
		}
	}
}

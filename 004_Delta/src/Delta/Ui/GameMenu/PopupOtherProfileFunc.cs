/*
 * Runs the pop-up of actions on another player's profile. Initialize stores the character and
 * wires the background, mute and block buttons. Each mute or block press opens a two-button
 * confirmation through ButtonAction, which calls the chosen ProfilePageDataManager method with the
 * character's uuid and shows a result pop-up when that method calls back. EnterAction labels the
 * mute and block buttons from the character's current flags, so Initialize must run before the
 * pop-up enters.
 */
using System.Collections;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Delta.Ui.GameMenu
{
	public class PopupOtherProfileFunc : PopupBase
	{
		[SerializeField] private UiColliderCallbacker bgBtn;
		[SerializeField] private UiColliderCallbacker muteBtn;
		[SerializeField] private UiColliderCallbacker blockBtn;
		[SerializeField] private UiColliderCallbacker reportBtn;
		[SerializeField] private UiColliderCallbacker kickBtn;
		/// <summary>
		/// Set only by Initialize and read by every button callback and by EnterAction.
		/// </summary>
		private CharacterData character;

		public void Initialize(CharacterData data)
		{
			character = data;

			bgBtn.Callback = () => { Close(); };

			// The branch is chosen at press time from character.isMuted: a muted character gets
			// the release texts and MuteRelease, any other gets the mute texts and MuteAdd.
			muteBtn.Callback = () =>
			{
				if (character.isMuted)
				{
					ButtonAction("text_ui_profile_title_mute_release",
					             "text_ui_profile_text_mute_release",
					             Singleton<ProfilePageDataManager>.Instance.MuteRelease,
					             "text_ui_profile_title_mute_release_complete",
					             "text_ui_profile_text_mute_release_complete");
				}
				else
				{
					ButtonAction("text_ui_profile_title_mute",
					             "text_ui_profile_text_mute",
					             Singleton<ProfilePageDataManager>.Instance.MuteAdd,
					             "text_ui_profile_title_mute_complete",
					             "text_ui_profile_text_mute_complete");
				}
			};

			// Same pattern as mute, keyed on character.isBlocked and using the block texts and
			// methods.
			blockBtn.Callback = () =>
			{
				if (character.isBlocked)
				{
					ButtonAction("text_ui_profile_title_block_release",
					             "text_ui_profile_text_block_release",
					             Singleton<ProfilePageDataManager>.Instance.BlockRelease,
					             "text_ui_profile_title_block_release_complete",
					             "text_ui_profile_text_block_release_complete");
				}
				else
				{
					ButtonAction("text_ui_profile_title_block",
					             "text_ui_profile_text_block",
					             Singleton<ProfilePageDataManager>.Instance.BlockAdd,
					             "text_ui_profile_title_block_complete",
					             "text_ui_profile_text_block_complete");
				}
			};
		}

		private void UpdateMute(bool mute)
		{
			if (muteBtn != null)
			{
				// The label comes from character.isMuted rather than the mute argument: the
				// release text if muted, else the plain mute text.
				muteBtn.SetText = character.isMuted ?
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
						"text_ui_profile_button_mute_release") :
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_button_mute");
			}
		}

		private void UpdateBlock(bool block)
		{
			if (blockBtn)
			{
				blockBtn.SetText = character.isBlocked ?
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
						"text_ui_profile_button_block_release") :
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_button_block");
			}
		}

		/// <summary>
		/// The title and body keys are looked up when the confirmation opens, with the character's
		/// name passed for the body. The result keys are looked up only when api invokes its
		/// completion callback.
		/// </summary>
		private void ButtonAction(string title, string body, System.Action<string, System.Action> api,
		                          string resultTitle, string resultBody)
		{
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button"))?.Initialize(
				Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(title),
				Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(body, character.name),
				new Common2ButtonPopup.Param(
					Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
					() => api.Invoke(character.characterUuid,
					                 () =>
					                 {
						                 ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
							                 Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(resultTitle),
							                 Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(resultBody));
					                 }),
					true,
					"se_common_ok"),
				new Common2ButtonPopup.Param(
					Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
					null,
					true,
					"se_common_cancel"),
				1000);
		}

		/// <summary>
		/// Labels are refreshed on every enter, so they reflect the character's flags at the time
		/// the pop-up is shown.
		/// </summary>
		protected override IEnumerator EnterAction()
		{
			PopupManager.Instance?.SetPopupMask();

			UpdateMute(character.isMuted);
			UpdateBlock(character.isBlocked);
			yield return null;
		}
	}
}

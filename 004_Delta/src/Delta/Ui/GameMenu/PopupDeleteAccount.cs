/*
 * Confirms and carries out deletion of the signed-in account. Start localizes the labels and hides
 * the error texts, and Update enables the delete button only while the two password fields match.
 * OnDelete asks for a second confirmation before DeleteAccount posts the first password to
 * account/delete. On an OK result the stored login keys and flags are wiped and saved, device info
 * is reset, and the closing notice clears the cached avatar and returns to the title scene. Any
 * other result, or a request error, shows a failure notice that empties both fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Avatar;
using Delta.Device;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.SaveData;
using Delta.VtClient;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// アカウント削除確認
	/// </summary>
	public class PopupDeleteAccount : PopupBase
	{
		private const int PASSWORD_MIN = 6;
		private const int PASSWORD_MAX = 30;

		[SerializeField] private Text title;
		[SerializeField] private Text info;
		[SerializeField] private Text text_pass1;
		[SerializeField] private Text text_pass2;
		[SerializeField] private Text text_pass1_error1;
		[SerializeField] private Text text_pass2_error1;
		[SerializeField] private Text text_pass2_error2;
		[SerializeField] private Button button_deleteAccount;
		[SerializeField] private Text text_deleteAccount;
		[SerializeField] private Text text_cancel;
		[SerializeField] private InputField passwordInput1;
		[SerializeField] private InputField passwordInput2;

		/// <summary>
		/// Hides all three error labels, skipping any that are not assigned in the prefab.
		/// </summary>
		private void ResetError()
		{
			Text[] error_list = new Text[]{
				text_pass1_error1,
				text_pass2_error1,
				text_pass2_error2
			};
			foreach (Text error in error_list)
			{
				if (error != null)
				{
					error.gameObject.SetActive(false);
				}
			}
		}

		private void Start()
		{
			title.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_title");
			info.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_info");
			text_pass1.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass1");
			text_pass2.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass2");
			text_pass1_error1.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass1_error1");
			text_pass2_error1.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass2_error1");
			text_pass2_error2.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass2_error2");
			text_deleteAccount.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_text_deleteAccount");
			text_cancel.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_text_text_cancel");
			ResetError();
			InputFocusController.Initialize(gameObject);
			// Focus goes to the first password field except when running under cloud gaming.
			if (AppConfig.IsCloudGaming == false )
			{
				passwordInput1.ActivateInputField();
			}
		}

		public void OnDelete()
		{
			// A second confirmation popup: only its yes button calls DeleteAccount, and the no
			// button has no action.
			var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
			popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_confirm"),
				new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_yes"), () => { DeleteAccount(); }, true),
				new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_no"), null, true));
		}

		private void DeleteAccount()
		{
			// Clicks stay blocked for the whole request and are released by CloseAll in both the
			// success and the error callback.
			ClickBlocker.Instance.Open(ClickBlocker.LayerId.Front, 0f);
			BaseRequestData container = new BaseRequestData();
			// Only the first field is sent; the second field exists only for the match check in
			// Update.
			container.AddField("account_password", this.passwordInput1.text);
			WebRequestManager.Instance.StartRequest("account/delete", WebRequestManager.ReceiveType.Json, container,
				() =>
				{
					ClickBlocker.Instance.CloseAll();
					// A response whose result is anything other than the exact string OK counts as
					// a failure, even though the request itself succeeded.
					if (DeleteAccountContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat.result == "OK")
					{
						// アカウントが消されたら初回起動状態にする
						AppConfig.FirstActivated = false;
						// Auto login is turned off both in AppConfig and in the saved environment
						// settings.
						AppConfig.AutoLoginEnabled = false;
						SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);

						// アカウントが消されたら残りのアカウント鍵情報を削除する
						SaveDataManager.DeleteKey_Environment("AccountToken");
						// Keys for both the Auto and the Manual registration modes are removed,
						// whichever mode is current.
						SaveDataManager.DeleteKey_Environment("CharacterUuid");
						SaveDataManager.DeleteKey_Environment($"Delta_DeviceUUID_{DeviceTypeManager.AccountRegistrationMode.Auto}");
						SaveDataManager.DeleteKey_Environment($"Delta_DevicePassword_{DeviceTypeManager.AccountRegistrationMode.Auto}");
						SaveDataManager.DeleteKey_Environment($"Delta_DeviceUUID_{DeviceTypeManager.AccountRegistrationMode.Manual}");
						SaveDataManager.DeleteKey_Environment($"Delta_DevicePassword_{DeviceTypeManager.AccountRegistrationMode.Manual}");

						// 環境設定保存
						SaveDataManager.Save_Environment();

						// オーサリング環境かアプリケーション環境かで鍵情報が異なってくるため
						// そのままだとオーサリング環境設定時にアプリケーションの鍵情報が保存されてしまう
						// そのため、環境設定保存より後に鍵情報のワークを直接消すことでを実行時においてのみ鍵情報全てを消す
						// 環境設定ではなくレジストリからは消さないが、アプリケーションで再度ログインされても（削除後は鍵情報が一切ないため）アカウント追加を行うため問題はない
						// オーサリングは消えている鍵情報でログインするため、鍵情報がないと判断してデバイスごとの設定ページを表示することになる

						SaveDataManager.SetString_Environment($"Delta_DeviceUUID_{DeviceTypeManager.Instance.accountRegistrationMode}", string.Empty);
						SaveDataManager.SetString_Environment($"Delta_DevicePassword_{DeviceTypeManager.Instance.accountRegistrationMode}", string.Empty);

						// With the stored keys gone, the in-memory device info is reset as well.
						UserInfoManager.Instance.UserInfo.DeviceInfo.Initialize();

						AppConfig.MaintenanceCheckEnabled = false;

						// The callback given to this notice clears the cached avatar models and
						// returns to the title scene.
						var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
						popup.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupdeleteaccount_1_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_deleted"), null, 
							() =>
							{
								// アカウントが消されたときに、残っているアバターモデルのキャッシュを削除
								IW_Bridge.Instance.ClearCachedAvatar("");
								MainScene.Instance.BackToTitle();
							}, true);
					}
					else
					{
						// Rejected result: the failure notice's callback empties both fields,
						// which Update then reads as empty and uses to disable the button.
						var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
						popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_failed"),
							() =>
							{
								passwordInput1.text = "";
								passwordInput2.text = "";
							}, null, true);
					}
				},
				(int i, ErrorContainer response) =>
				{
                    // Error path: shows the same failure notice as a rejected result, then clears
                    // the request queue.
                    ClickBlocker.Instance.CloseAll();
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                    popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_failed"),
						() =>
						{
							passwordInput1.text = "";
							passwordInput2.text = "";
						}, null, true);
					WebRequestManager.Instance.ClearRequests();
				});
		}

		public void OnCancel()
		{
			Close();
		}

		/// <summary>
		/// Button rule, traced: with both fields empty the button is disabled. With abc and ab the
		/// lengths differ, so it is disabled and the mismatch error stays hidden, meaning no error
		/// appears while the second field is shorter. With abc and abd the lengths match but the
		/// text differs, so it is disabled and the error is shown. With abc and abc it is enabled.
		/// The empty check comes first because two empty fields would otherwise pass the equality
		/// test.
		/// </summary>
		private void Update()
		{
			// 送信ボタンの有効化判定
			if (button_deleteAccount != null)
			{
				// パスワード未入力では無効
				if (string.IsNullOrEmpty(passwordInput1.text) && string.IsNullOrEmpty(passwordInput2.text))
				{
					button_deleteAccount.interactable = false;
				}
				else
				{
					var length1 = this.passwordInput1.text.Length;
					var length2 = this.passwordInput2.text.Length;

					if (length1 == length2)
					{
						// パスワードが同一かどうか
						var mach = this.passwordInput1.text.Equals(this.passwordInput2.text);

						button_deleteAccount.interactable = mach;
						text_pass2_error1.gameObject.SetActive(!mach);
					}
					else
					{
						button_deleteAccount.interactable = false;
						text_pass2_error1.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}

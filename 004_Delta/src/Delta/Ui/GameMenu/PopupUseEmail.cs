/*
 * Shows a consent popup for email use: it fetches the policy text as JSON in Japanese or English,
 * fills its labels, and on agreement saves the consent and opens the next account popup.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.SaveData;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// JsonUtility fills these public fields from the JSON keys of the same names; body2 is shown
	/// only in the detail popup.
	/// </summary>
	public class EMAIL_TEXT
	{
		public string title;
		public string body1;
		public string body2;
		public string button;
	}

	/// <summary>
	/// Email同意ポップアップ
	/// </summary>
	public class PopupUseEmail : PopupBase
	{
		public bool signin = false;
		public const string MAIL_POLICY_J = "https://content.policy.example/txt/mail-policy-jpn.json";
		public const string MAIL_POLICY_E = "https://content.policy.example/txt/mail-policy-eng.json";
		public UnityEngine.UI.Text title;
		public Text body;
		public Text button_detail;
		public Text button_no;
		public Text button_ok;
		private EMAIL_TEXT email_text;

		public void Start()
		{
			this.button_ok.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_userpolicypopup_bg_frame_btn_buttonok_text");
			this.button_no.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_userpolicypopup_bg_frame_btn_buttoncancel_text");
			this.title.text = "";
			this.body.text = "";
			this.button_detail.text = "";
			string lang = Singleton<ApplicationLanguage>.Instance?.Language ?? "";
			string code = Singleton<ApplicationLanguage>.Instance?.Code?.GetCode(SystemLanguage.Japanese) ?? "";
			string url = MAIL_POLICY_E;
			// The Japanese policy is chosen when the current language equals the code for
			// Japanese; any other language gets the English text.
			if( lang == code) {
				url = MAIL_POLICY_J;
			}
			StartCoroutine(GetText(url));
		}

		IEnumerator GetText(string url)
		{
			UnityWebRequest request = UnityWebRequest.Get(url);
			yield return request.SendWebRequest();
			// On a network or HTTP error the failure is only logged, and the labels keep the empty
			// text that Start gave them.
			if(request.isNetworkError || request.isHttpError) {
				Debug.Log("GET Request Failure:" + url);
			} else {
				try {
					this.email_text = JsonUtility.FromJson<EMAIL_TEXT>(request.downloadHandler.text);
					this.title.text = email_text.title;
					this.body.text = email_text.body1;
					this.button_detail.text = email_text.button;
				} catch(Exception) {
					Debug.Log("GET Responce Failure:" + request.downloadHandler.text);
				}
			}
		}

		public void OnDetail()
		{
			PopupDetailEmail uiPopup = (PopupDetailEmail)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/EmailDetailPopup", true, false);
			uiPopup.title.text = email_text.title;
			uiPopup.body.text = email_text.body2;
		}
			
		public void OnOK()
		{
			// Consent is stored as UseEmailKey = 1 in environment save data and written out at
			// once, before the next popup opens; signin picks account entry, new or regular by
			// flow type, over login.
			SaveDataManager.SetInt_Environment("UseEmailKey", 1);
			SaveDataManager.Save_Environment();
			if (signin) {
				if (AppConfig.flowType == AppConfig.FlowType.Ticket) {
					PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", false, false);
				} else {
					PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountEntryPopup", false, false);
				}
			} else {
				PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup", false, false);
			}
		}
			
		public void OnCancel()
		{
			Close(null);
		}
	}
}

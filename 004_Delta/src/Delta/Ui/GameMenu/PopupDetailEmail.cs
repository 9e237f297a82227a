/*
 * Notice popup shown after an inquiry: Start sets only the button label from localized text, and
 * OnCancel just closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Network.Port1.Container;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// お問い合わせしましたポップアップ(キャンセルボタン)
	/// </summary>
	public class PopupDetailEmail : PopupBase
	{
		public Text title;
		public Text body;
		public Text button_no;

		public void Start()
		{
			button_no.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_popupdetail_email");
		}

		public void OnCancel()
		{
			Close();
		}
	}
}

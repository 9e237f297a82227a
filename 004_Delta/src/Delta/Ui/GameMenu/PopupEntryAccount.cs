/*
 * Account entry chooser: its buttons open the new-account or login popups, open external sign-in
 * and terms pages in a full-screen webview, or close the chooser. Initialize shows or hides the
 * login shortcut.
 */
using UnityEngine;
using Delta.Ui.Common;
using Delta.Webview;
using Delta.Core.Utility;
using UnityEngine.SignInWithApple;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// アカウント選択
	/// </summary>
	public class PopupEntryAccount : PopupBase
	{
		[SerializeField] private GameObject moveLoginButton;

		public void Initialize(bool canMoveLogin)
		{
			// SetActive is called only when the state actually changes.
			if (moveLoginButton.activeSelf != canMoveLogin)
			{
				moveLoginButton.SetActive(canMoveLogin);
			}
		}

		public void EntryMiviVik()
		{
			var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", false, false);
		}

		public void EntryTwitter()
		{
			WebviewControl.Instance.WebviewIndicate_Full(
				"https://twitter.com/home?lang=ja",
				null, null, null);
		}

		public void EntryFacebook()
		{
			WebviewControl.Instance.WebviewIndicate_Full(
				"https://ja-jp.facebook.com/",
				null, null, null);
		}

		public void EntryGoogle()
		{
			WebviewControl.Instance.WebviewIndicate_Full(
				"https://myaccount.google.com/",
				null, null, null);

		}

		/// <summary>
		/// Routes to IncompatibleSiwA, which opens an information page instead of starting a native
		/// sign-in.
		/// </summary>
		public void EntrySignInWithApple()
		{
			IncompatibleSiwA();
		}

		/// <summary>
		/// Logs the credential state and user id; info is dereferenced, so it must not be null.
		/// </summary>
		void CompleteSiwA(UserCredentialState state, UserInfo info)
		{
			Debug.LogFormat("[CompleteSiwA] state:{0} userId:{1}", state, info.userId);
		}

		/// <summary>
		/// Any string the opened page sends back is only logged.
		/// </summary>
		void IncompatibleSiwA()
		{
			// Apple報告URL (https://developer.apple.com/jp/sign-in-with-apple/)
			WebviewControl.Instance.WebviewIndicate_Full("https://developer.apple.com/jp/sign-in-with-apple/",
				null,
				// 開いたWebページから何か送信時の処理
				(string res) => {
					Debug.LogFormat("[IncompatibleSiwA Response]\n{0}", res);
				},
				null, false);
		}

		public void MoveLogin()
		{
			PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup", false, false);
		}

		public void ShowTermsOfService()
		{
			// Uses the terms URL held by WebviewControl, not the ProductURL one used by the
			// terms-of-service popup.
			WebviewControl.Instance.WebviewIndicate_Full(WebviewControl.Instance.TermsOfServiceURL, null, null, null);
		}

		public void Cancel()
		{
			Close();
		}
	}
}

using System;
using System.Collections;
using System.Text.RegularExpressions;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.SaveData;
using Delta.Webview;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using SceneName = Delta.Core.Utility.SceneManager.SceneName;
using Debug = UnityEngine.Debug;

#if !UNITY_VISIONOS
using UnityEngine.SignInWithApple;
#endif

namespace Delta.Ui.GameMenu
{
	public class PopupLoginAccount : PopupBase
	{
		private const int PASSWORD_MIN = 6;
		private const int PASSWORD_MAX = 30;

		[Serializable]
		public class Info
		{
			[SerializeField] public GameObject root;
			[SerializeField] public GameObject warningAddressEmpty;
			[SerializeField] public GameObject warningPasswordOut;
			[SerializeField] public GameObject warningNotFound;
			[SerializeField] public InputField mailAddressInput;
			[SerializeField] public InputField passwordInput;
			[SerializeField] public GameObject saveCheckObject;
			[SerializeField] public Image saveCheckImage;
			[SerializeField] public GameObject guestLoginFrame;
		}

		[SerializeField] private Info[] infos;
		private Info info_;

		[SerializeField] private GameObject titleLogin;
		[SerializeField] private GameObject cancelButton;

		private bool buttonLock;
		private bool isLinkAccount_;

		[SerializeField, EnumNamedArray(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_ACCOUNTLOGINPOPUP))]
		private Text[] localizeTexts;

		protected override IEnumerator Init()
		{
			if (SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.CurrentScene ==
			    Core.Utility.SceneManager.SceneName.Normerel_Main)
			{
				isLinkAccount_ = true;
			}

			foreach (var i in infos)
			{
				i.root.SetActive(false);
			}

			info_ = infos[0];
			info_.root.SetActive(true);
			if (AppConfig.IsCloudGaming)
			{
				info_.saveCheckObject.SetActive(false);
			}

			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device <= DeviceTypeManager.Device.MIDDLE ||
			    SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
			{
				cancelButton.SetActive(true);
			}
			else
			{
				PopupManager.Instance.CreateCancelScreen(this.transform, () => { Close(null); });
			}

			Singleton<LocalizeTextManager>.Instance.SetUITexts(transform,
				localizeTexts,
				Enum.GetNames(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_ACCOUNTLOGINPOPUP)));
			if (info_.warningPasswordOut != null)
			{
				var text = info_.warningPasswordOut?.GetComponent<Text>();
				if (text != null)
				{
					text.text = string.Format(
						Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
							"text_ui_custom_popuploginaccount_6_1"),
						6.ToString(), PASSWORD_MAX.ToString());
				}
			}

			Delta.Ui.Common.InputFocusController.Initialize(this.gameObject,
				(_) => { LoginMiviVik(); });

			if (!AppConfig.IsCloudGaming)
			{
				// フォーカス
				info_.mailAddressInput.ActivateInputField();
			}

			yield return null;
		}

		/// <summary>
		/// パスワード再発行ボタン
		/// </summary>
		public void ForgetPassword()
		{
			Application.OpenURL(
				Singleton<ProductURL>.Instance.PasswordReset +
				"&lang=" +
				Singleton<ApplicationLanguage>.Instance.Language
			);
		}

		/// <summary>
		/// チェックを切り替える
		/// </summary>
		public void SwitchSave()
		{
			info_.saveCheckImage.enabled = !info_.saveCheckImage.enabled;
			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.isSave = info_.saveCheckImage.enabled;
		}

		/// <summary>
		/// デルタワールドでログイン開始
		/// </summary>
		public void LoginMiviVik()
		{
			if (buttonLock)
				return;

			var addressEmpty = false;
			var passwordOut = false;

			if (string.IsNullOrEmpty(info_.mailAddressInput.text))
			{
				addressEmpty = true;
			}

			if ((info_.passwordInput.text.Length < PASSWORD_MIN) ||
			    (PASSWORD_MAX < info_.passwordInput.text.Length))
			{
				passwordOut = true;
			}

			if (info_.warningAddressEmpty.activeSelf != addressEmpty)
			{
				info_.warningAddressEmpty.SetActive(addressEmpty);
			}

			if (info_.warningPasswordOut.activeSelf != passwordOut)
			{
				info_.warningPasswordOut.SetActive(passwordOut);
			}

			if (addressEmpty | passwordOut)
			{
				info_.passwordInput.text = string.Empty;
				if (info_.warningNotFound.activeSelf)
				{
					info_.warningNotFound.SetActive(false);
				}

				return;
			}

			buttonLock = true;

			if (isLinkAccount_)
			{
				SuccessLogin();
				return;
			}

			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountName =
				info_.mailAddressInput.text;
			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountPassword =
				info_.passwordInput.text;
			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.Save();

			var deviceData = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo;
			deviceData.GetData().newUuid = false;
			deviceData.SavePrefs();

			SuccessLogin();
		}

		public void SuccessTransferMiviVik()
		{
			var result = AccountDeviceTransferContainer.GetResponse();

			MiviVikLinkHandler.SuccessMailSend(
				Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
					"text_ui_custom_popuploginaccount_7_1"),
				result.__dat.validateUrl,
				ResetMiviVik
			);
		}

		public void FaildTransferMiviVik(int errorCode, ErrorContainer container)
		{
			MiviVikLinkHandler.FaildTransferMailSend(errorCode, container, ResetMiviVik);
		}

		public void FaildLinkMiviVik(int errorCode, ErrorContainer container)
		{
			MiviVikLinkHandler.FaildEntryMailSend(errorCode, container, ResetMiviVik);
		}

		private void ResetMiviVik()
		{
			buttonLock = false;
			info_.passwordInput.text = string.Empty;
		}

		/// <summary>
		/// Twitter連携開始
		/// </summary>
		public void LoginTwitter()
		{
			SocialLoginCommon("twitter");
		}

		/// <summary>
		/// Facebook連携開始
		/// </summary>
		public void LoginFacebook()
		{
			SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(
				"https://ja-jp.facebook.com/");
		}

		/// <summary>
		/// Google連携開始
		/// </summary>
		public void LoginGoogle()
		{
			SocialLoginCommon("google");
		}

		public void SocialLoginCommon(string requestSocialType)
		{
			var loginData =
				SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.GetSocialLinkLoginData(requestSocialType);
			if (loginData.socialId != "")
			{
				PopupManager.Instance.CloseAllPopup(() => { SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() => { SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.ChangeScene(SceneName.Normerel_Main); }); });
				return;
			}

			var container = SocialRedirectUrlContainer.GetRequestData();
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
				"social/url/get/" + requestSocialType,
				WebRequestManager.ReceiveType.Json,
				container,
				async () =>
				{
					#region 事前通知ポップアップ

					var redirectData = SocialRedirectUrlContainer.GetResponse(
						SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

					Application.OpenURL(redirectData.__dat.url);
					
					((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
						Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
							"text_ui_custom_popuploginaccount_1_1"),
						Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
							"text_ui_custom_popuploginaccount_1_2"),
						() =>
						{
							var deviceData = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
							var resultRequest = SocialResultContainer.GetRequestData(
								deviceData.password,
								deviceData.location,
								redirectData.__dat.state,
								redirectData.__dat.hash);
							SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
								"social/get/" + requestSocialType,
								WebRequestManager.ReceiveType.Json,
								resultRequest,
								async () =>
								{
									var result = SocialResultContainer.GetResponse(
										SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
									loginData.socialId = result.__dat.id;
									loginData.isLinked = result.__dat.isLinked;
									loginData.state = redirectData.__dat.state;
									loginData.hash = redirectData.__dat.hash;
									loginData.Save();

									if (!loginData.isLinked)
									{
										((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button")).Initialize(
											Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
												"text_ui_custom_popuploginaccount_2_1"),
											Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
												"text_ui_custom_popuploginaccount_2_2"),
											new Common2ButtonPopup.Param(
												Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
												() =>
												{
													var linkRequest = SocialCreateLinkContainer.GetRequestData(
														deviceData.password,
														deviceData.location,
														redirectData.__dat.state,
														redirectData.__dat.hash);
													SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
														"social/create_link/" + requestSocialType,
														WebRequestManager.ReceiveType.Json,
														linkRequest,
														async () =>
														{
															SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
															{
																SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.ChangeScene(SceneName.Normerel_Main);
															});
														});
												},
												true,
												""),
											new Common2ButtonPopup.Param(
												Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
												() =>
												{
													PopupManager.Instance.CloseAllPopup(() =>
													{
														SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
														{
															SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.ChangeScene(SceneName.Normerel_Title);
														});
													});
												},
												true,
												""),
											1000);
									}
									else
									{
										PopupManager.Instance.CloseAllPopup(() =>
										{
											SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
											{
												SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.ChangeScene(SceneName.Normerel_Main);
											});
										});
									}
								});
						});

					#endregion
				}
			);
		}

		public void LoginSignInWithApple()
		{
			IncompatibleSiwA();
		}

#if !UNITY_VISIONOS
		private void CompleteSiwA(UserCredentialState state, UserInfo info)
		{
			Debug.LogFormat("[CompleteSiwA] state:{0} userId:{1}", state, info.userId);
		}
#endif

		private void IncompatibleSiwA()
		{
			SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(
				"https://developer.apple.com/jp/sign-in-with-apple/", null,
				(res) =>
				{
					Debug.LogFormat("[IncompatibleSiwA Response]\n{0}", res);
				});
		}

		public void MoveEntry()
		{
			if (AppConfig.flowType == AppConfig.FlowType.Ticket)
			{
				// 新エントリー画面
				PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", true, false);
			}
			else
			{
				// 旧エントリー画面
				PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountEntryPopup");
			}
		}

		private void SuccessLogin()
		{
			if (isLinkAccount_)
			{
				PopupManager.Instance.CloseAllPopup(() =>
				{
					AppConfig.AutoLoginEnabled = false;
					SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
					SaveDataManager.Save_Environment();
					SingletonMonoBehaviour<AccountLinkageManager>.Instance.Login(
						info_.mailAddressInput.text,
						info_.passwordInput.text);
				});
			}
			else
			{
				PopupManager.Instance.CloseAllPopup(() =>
				{
					SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
					{
						SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.ChangeScene(SceneName.Normerel_Main);
					});
				});
			}
		}

		private void ErrorLogin()
		{
			((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
				Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(
					"text_ui_custom_popuploginaccount_5_1"),
				Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popuploginaccount_5_2"),
				null,
				null);
		}

		/// <summary>
		/// メールアドレスを指定した文字のみにする
		/// </summary>
		public void RestrictMailAddress(string text)
		{
			Regex regex = new Regex("[^a-zA-Z0-9-@._+*/=!?#$%&\\{|}'^`~]");
			info_.mailAddressInput.text = regex.Replace(text, String.Empty);
		}

		/// <summary>
		/// パスワードを指定した文字のみにする
		/// </summary>
		public void RestrictPassword(string text)
		{
			Regex regex = new Regex("[^a-zA-z0-9]");
			info_.passwordInput.text = regex.Replace(text, String.Empty);
		}

		protected override IEnumerator EnterAction()
		{
			if (info_.warningAddressEmpty.activeSelf)
			{
				info_.warningAddressEmpty.SetActive(false);
			}

			if (info_.warningPasswordOut.activeSelf)
			{
				info_.warningPasswordOut.SetActive(false);
			}

			if (info_.warningNotFound.activeSelf)
			{
				info_.warningNotFound.SetActive(false);
			}

			if (info_.guestLoginFrame != null)
			{
				info_.guestLoginFrame.SetActive(!isLinkAccount_);
			}

			if (isLinkAccount_)
			{
				info_.saveCheckImage.enabled = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.isSave;
				info_.mailAddressInput.text = SingletonMonoBehaviour<AccountLinkageManager>.Instance.authMailAddress;
				info_.mailAddressInput.interactable = false;
			}
			else
			{
				info_.saveCheckImage.enabled =
					SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.isSave;
				if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.isSave)
				{
					info_.mailAddressInput.text =
						SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountName;
				}
			}

			titleLogin.SetActive(true);

			yield return base.EnterAction();
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		public void Cancel()
		{
			Close();
		}

		public void GuestLogin()
		{
			PopupManager.Instance.CloseAllPopup(() =>
			{
				SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
				{
					AppConfig.AutoLoginEnabled = true;
					SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData().newUuid = true;
					SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
					SaveDataManager.SetBool_Environment("ForceInputAccountName", true);
					SaveDataManager.Save_Environment();
					SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.ChangeScene(SceneName.Normerel_Main);
				});
			});
		}
	}
}

/*
 * Shows the user's business-card profile fields in a popup, lets the user edit them, and sends
 * them to the server; static helpers prompt the user to open this popup or to link an account. The
 * cached profile lives on the UserInfoManager singleton. InitBussinessData fetches it from
 * profile/detail when it is missing or flagged stale, waits for the reply, then copies each value
 * into the matching input. OnClickOK checks the mandatory inputs, posts every field and, after the
 * user confirms success, flags the cache stale so the next open fetches it again. Player movement
 * is held by adding LIMITMOVE_TEXT to MoveController's EnableControlStacker and is released by
 * removing it on the close, cancel and error paths.
 */
namespace Delta.Ui.Common
{
    using Delta.Avatar;
    using Delta.Core.Language;
    using Delta.Core.Utility;
    using Delta.Device;
    using Delta.Network.Container;
    using Delta.Network.WebRequest;
    using Delta.Ui.GameMenu;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class PopupEditRegistration : PopupBase
    {
        /// OKボタン
        [SerializeField]
        protected UiColliderCallbacker okButton;

        /// キャンセルボタン
        [SerializeField]
        protected UiColliderCallbacker canselButton;

        /// 項目の入力欄
        [SerializeField]
        protected List<Param> mInputFields;

        /// <summary>
        /// Filled in the inspector with one Text per TEXT_UI_PROFILEEDITREGISTRATION name;
        /// Initialize passes this array to SetUITexts together with those enum names.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PROFILEEDITREGISTRATION))]
        private Text[] localizeTexts = null;

        /// <summary>
        /// The same string is both added to and removed from MoveController's EnableControlStacker,
        /// so every Add and Remove in this class must use this constant.
        /// </summary>
        private const string LIMITMOVE_TEXT = "registration";

        /// <summary>
        /// Binds one inspector-assigned input to a profile field: type picks both the cached value
        /// that fills it and the form key it is sent under, and mandatory makes OnClickOK reject
        /// the input when it is blank.
        /// </summary>
        [Serializable]
        public class Param
        {
            /// タイプ
            public ParamType type;

            /// 入力欄
            public InputField field;

            /// 必須か
            public bool mandatory;
        }

        /// <summary>
        /// The member names are sent as request field names through ToString in OnClickOK, so
        /// renaming a member changes the key posted to /profile/business_info/edit.
        /// </summary>
        public enum ParamType
        {
            first_name,
            last_name,
            mail,
            company,
            department,
            position
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // The fetch and field filling run over later frames, while the button callbacks below
            // are wired at once.
            StartCoroutine(this.InitBussinessData());

            // No callback is passed here, so a successful save only closes the popup;
            // ReminderEditRegistration wires OK differently and passes its registration action.
            okButton.Callback = () => { OnClickOK(); };
            // Cancel here only closes the popup, because Initialize never adds LIMITMOVE_TEXT.
            canselButton.Callback = () => { Close(); };

            InputFocusController.Initialize(gameObject, null);

            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PROFILEEDITREGISTRATION)));
        }

        /// <summary>
        /// Coroutine that makes sure UserInfoManager.bussinessData is loaded and then fills the
        /// inputs from it. It sends a request when the cache is null or isRegistrationUpdate is
        /// set, which OnClickOK does after a save; otherwise the cached copy is used with no
        /// request.
        /// </summary>
        private IEnumerator InitBussinessData()
        {
            // 名刺情報を取得
            bool sucsess = false;

            if (SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData == null || SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistrationUpdate)
            {
                // The detail request is keyed by the logged-in character's UUID.
                var request = ProfileDetailContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "profile/detail",
                    WebRequestManager.ReceiveType.Json,
                    request,
                    () =>
                    {
                        var res = ProfileDetailContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                        // Only an OK result replaces the cache and sets sucsess; the cache is
                        // replaced with a new ProfileDetailData, not patched field by field.
                        if (res.__bas.result == "OK")
                        {
                            sucsess = true;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData = new ProfileDetailData();
                            SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.firstName = res.__dat.firstName;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.lastName = res.__dat.lastName;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.email = res.__dat.email;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.company = res.__dat.company;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.department = res.__dat.department;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.position = res.__dat.position;
                            // Clearing the flag lets later opens reuse this copy until the next
                            // confirmed save sets it again.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistrationUpdate = false;
                            Debug.Log(SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.firstName);
                        }
                        else
                        {
                            // On a non-OK result an API error popup is shown and sucsess is not
                            // set, so the inputs are not filled from this response.
                            ErrorPopup.CreateTypeAPI(res.__err.errMsg, res.__err.errCode);
                        }

                    }
                );
            }
            else
            {
                // The cache is current, so no request is made and the wait below passes on its
                // first check.
                sucsess = true;
            }

            // Checks once per frame until the request callback sets sucsess, so the inputs are
            // filled only after bussinessData has been replaced.
            yield return new WaitUntil(() =>
            {
                return sucsess;
            });


            //入力欄も初期化
            foreach (var p in mInputFields)
            {
                // All six ParamType values have a case, so every listed input is overwritten with
                // the cached value, whatever it held before.
                switch (p.type)
                {
                    case ParamType.first_name:
                        p.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.firstName;
                        break;

                    case ParamType.last_name:
                        p.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.lastName;
                        break;

                    case ParamType.mail:
                        p.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.email;
                        break;

                    case ParamType.company:
                        p.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.company;
                        break;

                    case ParamType.department:
                        p.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.department;
                        break;

                    case ParamType.position:
                        p.field.text = SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData.position;
                        break;
                }
            }
        }


        /// 名刺編集が続いてどこかに飛ぶケースがあるので、コールバックも登録させます
        private void OnClickOK( Action profileExchangeUpdate = null)
        {
            // flg starts true and is cleared by any blank mandatory input; the loop does not stop
            // at the first blank, so every blank mandatory input gets marked.
            bool flg = true;
            //入力項目のNullチェック
            foreach (var f in mInputFields)
            {
                //必須項目が空かチェック
                if (f.mandatory && f.field.text.Replace(" ", "").Replace("　", "") == "")
                {
                    // Text counts as blank once half-width and full-width spaces are removed, so
                    // an input holding only spaces of either kind fails the check.
                    flg = false;
                    // The placeholder turns red to mark the input; this method never sets the
                    // colour back.
                    f.field.placeholder.color = Color.red;
                }
            }

            //NG項目がある場合、警告を出す
            if (flg == false)
            {
                // Shows a one-button warning and returns before any request is built, so nothing
                // is sent while a mandatory input is blank.
                PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok").GetComponentInChildren<PopupCommonOk>().Initialize(
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_1_2"),
                    null,
                    null,
                    true
                );

                return;
            }

            //データをあつめる
            var request = new BaseRequestData();

            // Every input is sent, mandatory or not, keyed by its ParamType name; for example
            // last_name carries the typed text with its spaces kept.
            foreach (var f in mInputFields)
            {
                request.AddField(f.type.ToString(), f.field.text);
            }

            // The first lambda handles a received response, which still has to be checked for an
            // OK result; the second is called with an error code and an error container.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/profile/business_info/edit",
                WebRequestManager.ReceiveType.Json,
                request,
                () =>
                {
                    ProfileBussinessInfoEditContainer.LoadResponse response = JsonUtility.FromJson<ProfileBussinessInfoEditContainer.LoadResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        var titleTest = string.Empty;
                        var msgText = string.Empty;

                        titleTest = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_2_1");
                        msgText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_2_2");

                        // On success a one-button popup is shown, and all follow-up work runs in
                        // its button callback, so the edit popup stays open until the user
                        // confirms.
                        var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false).GetComponent<PopupCommonOk>();
                        popup.Initialize(
                            titleTest,
                            msgText,
                            () =>
                            {
                                //交換会詳細ページから開いている場合は、交換会情報の更新をしておきたいので、処理を割り込み
                                if (profileExchangeUpdate == null)
                                {
                                    // With no callback, as when the popup was set up by
                                    // Initialize, it simply closes.
                                    Close();
                                }
                                else
                                {
                                    // Records the current event id, or 0 when eventTicketInfo is
                                    // missing, and sends it as event_id in the request below.
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId ?? 0;

                                    var exchangeRequest = new BaseRequestData();
                                    exchangeRequest.AddField("character_uuid", SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
                                    exchangeRequest.AddField("event_id", SingletonMonoBehaviour<UserInfoManager>.Instance?.getQuestionnaireEventID ?? 0);

                                    // Refreshes the exchange details so that userQuestionnaire
                                    // already holds the new exchangeInfo when
                                    // profileExchangeUpdate runs; the edit popup closes only after
                                    // this request returns OK.
                                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                                    "/profile/exchange/detail",
                                    WebRequestManager.ReceiveType.Json,
                                    exchangeRequest,
                                    () =>
                                    {
                                        ProfileExchangeContainer.LoadResponse exchangeResponse = JsonUtility.FromJson<ProfileExchangeContainer.LoadResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                        if (exchangeResponse.__bas.result == "OK")
                                        {
                                            SingletonMonoBehaviour<UserInfoManager>.Instance.userQuestionnaire = exchangeResponse.__dat.exchangeInfo;
                                            profileExchangeUpdate?.Invoke();
                                            Close();
                                        }
                                        else
                                        {
                                            // On failure the stored event id becomes -1 and an
                                            // error popup is shown; the edit popup stays open and
                                            // the callback is not run.
                                            SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = -1;
                                            var errorPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false).GetComponent<PopupCommonOk>();
                                            errorPopup.Initialize(
                                exchangeResponse?.__err?.errCode.ToString() ?? "",
                                exchangeResponse?.__err?.errMsg ?? "",
                                null,
                                null,
                                true
                            );
                                        }
                                    },
                                    null
                                );
                                }
                                // These lines run as soon as the user confirms, in both branches,
                                // without waiting for the exchange request. Marking the cache
                                // stale makes the next InitBussinessData fetch again, and removing
                                // the key releases movement.
                                SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistrationUpdate = true;
                                SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistered = true;
                                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                            },
                            null,
                            true
                            );
                    }
                    else
                    {
                        // A non-OK response shows the server's error code and message, and the
                        // movement lock is removed while the edit popup stays open.
                        var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false).GetComponent<PopupCommonOk>();
                        popup.Initialize(
                response?.__err?.errCode.ToString() ?? "",
                response?.__err?.errMsg ?? "",
                null,
                null,
                true
            );
                        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                    }
                },
                (errorCode, container) =>
                {
                    // MAILADDRESS_ILLEGAL shows the same localized warning as a blank mandatory
                    // field; any other code shows the raw code and the container's message.
                    if (errorCode == MAILADDRESS_ILLEGAL)
                    {
                        PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok").GetComponentInChildren<PopupCommonOk>().Initialize(
                                   Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_1_2"),
                    null,
                    null,
                    true
                                );
                    }
                    else
                    {
                        var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false).GetComponent<PopupCommonOk>();
                        popup.Initialize(
                                    errorCode.ToString() ?? "",
                                    container?.errMsg ?? "",
                                    null,
                                    null,
                                    true
                                );
                    }

                    // Queued requests in WebRequestManager are cleared after either error popup.
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                }
                );
        }

        /// <summary>
        /// Server error code for a rejected mail address, matched in OnClickOK's error handler.
        /// </summary>
        private const int MAILADDRESS_ILLEGAL = -15004;



        ///<summary>
        ///メールアドレスのリンク確認 
        /// </summary>
        public static void ReminderEditRegistration(Action success = null, Action registration = null)
        {
            // Everything runs inside the callback given to AccountMailLinkCheck. When auto-login
            // is enabled the user is sent to the mail-link prompt; otherwise, during a profile
            // exchange event, the profile is fetched and the user is asked to fill it in if it is
            // incomplete.
            SingletonMonoBehaviour<MainScene>.Instance.AccountMailLinkCheck(() =>
            {

                // In the auto-login case the profile is not checked, and neither success nor
                // registration runs.
                if (AppConfig.AutoLoginEnabled)
                {
                    ReminderMailLink();
                    return;
                }


                // Without ticket info there is no event to check, so the method ends without
                // running either callback.
                if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo == null)
                    return;

                // 交換会に入っているときのみの動作
                if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.isProfileExchange)
                {
                    // Same detail request as InitBussinessData, but its result is only inspected
                    // here and is never stored in bussinessData.
                    var request = ProfileDetailContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "profile/detail",
                    WebRequestManager.ReceiveType.Json,
                    request,
                    () =>
                    {
                        ProfileDetailResponse res = ProfileDetailContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                        if (res.__bas.result == "OK")
                        {
                            var titleTest = string.Empty;
                            var msgText = string.Empty;

                            //すでに入力してるを確認
                            bool isBlank = false;
                            // Only first name, last name, mail and company count toward
                            // completeness, so department and position may be empty. The compare
                            // is exact, so a value of spaces only or null does not count as blank.
                            if (res.__dat.firstName == "" || res.__dat.lastName == "" || res.__dat.email == "" || res.__dat.company == "")
                            {
                                isBlank = true;
                            }



                            titleTest = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_3_1");
                            msgText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_3_2");

                            if (isBlank)
                            {
                                PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button",
                                true).GetComponent<Common2ButtonPopup>()
                                .Initialize(
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                    titleTest,
                                    new Common2ButtonPopup.Param(
                                        msgText,
                                        () =>
                                        {
                                            // Accepting adds the movement lock and then sets up
                                            // the edit popup by hand instead of calling
                                            // Initialize, so that OK and cancel are wired
                                            // differently.
                                            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add(LIMITMOVE_TEXT);
                                            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/ProfileEditRegistration", true).GetComponent<PopupEditRegistration>();
                                            // The coroutine is started on the new popup, so it
                                            // runs on, and is owned by, that object.
                                            popup.StartCoroutine(popup.InitBussinessData());
                                            // registration is passed as profileExchangeUpdate, so
                                            // after a confirmed save the exchange details are
                                            // refreshed before it runs.
                                            popup.okButton.Callback = () => { popup.OnClickOK(registration); };
                                            popup.canselButton.Callback = () =>
                                            {
                                                popup.Close();
                                                // Cancel removes the lock added when the user
                                                // accepted, so closing this popup releases movement.
                                                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                                            };

                                            InputFocusController.Initialize(popup.gameObject, null);
                                        },
                                        true
                                    ),
                                    new Common2ButtonPopup.Param(
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_3_5"),
                                        null,
                                        true
                                    ),
                                    1000
                                );
                            }
                            else
                            {
                                // A complete profile marks the user as registered without opening
                                // anything and runs success; success is not run on the blank path.
                                SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistered = true;
                                success?.Invoke();
                            }
                        }
                        else
                        {
                            // A failed detail fetch shows an API error popup, and neither callback
                            // runs.
                            ErrorPopup.CreateTypeAPI(res.__err.errMsg, res.__err.errCode);
                        }
                    },
                    null);
                }
            }, null);
        }


        /// <summary>
        /// Adds the movement lock, then asks the user to link an account. Both buttons remove the
        /// lock: the link button only once AccountLinkageManager calls back on close, the other
        /// button at once, followed by cancelcallback.
        /// </summary>
        public static void ReminderMailLink(Action cancelcallback = null)
        {
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add(LIMITMOVE_TEXT);
            PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button",
                                true).GetComponent<Common2ButtonPopup>()
                                .Initialize(
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_4_1"),

                                    new Common2ButtonPopup.Param(
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_4_2"),
                                        () =>
                                        {
                                            // The lock stays in place for as long as the account
                                            // linkage screen is open.
                                            SingletonMonoBehaviour<AccountLinkageManager>.Instance.Open(() =>
                                            {
                                                //アカウント設定ポップアップで閉じられた時の処理
                                                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                                            });
                                        },
                                        true
                                    ),
                                    new Common2ButtonPopup.Param(
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profileeditregistration_4_3"),
                                        () =>
                                        {
                                            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove(LIMITMOVE_TEXT);
                                            cancelcallback?.Invoke();
                                        },
                                        true
                                    ),
                                    1000
                                );
        }
    }
}

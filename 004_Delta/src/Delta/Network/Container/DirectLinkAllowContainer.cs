/*
 * Handles the direct-link allow endpoint: GetRequestData builds the form sent to URL, GetResponse
 * parses the reply into DirectLinkAllowResponse, and ErrorHandling turns a failure code into a
 * localized OK popup. The methods share no state. A caller sends the request, then parses the
 * reply on success or passes the error code to ErrorHandling on failure.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class DirectLinkAllowContainer
    {

        public const string URL = "/direct_link/allow";

        public static DirectLinkAllowResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<DirectLinkAllowResponse>(json);
        }

        /// <summary>
        /// event_code is always sent, but web_token is added only when it is neither null nor
        /// empty, so the server gets no web_token key at all rather than a blank one.
        /// </summary>
        public static BaseRequestData GetRequestData(string eventCode, string webToken)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("event_code", eventCode);
            if (!string.IsNullOrEmpty(webToken))
            {
                requestData.AddField("web_token", webToken);
            }

            return requestData;
        }

        public static void ErrorHandling(int errCode, ErrorContainer container)
        {
            // 各エラーの文言を取得
            string msg = string.Empty;
            // Each of the five listed codes picks its own UI text key. Any other code falls to
            // default and leaves msg empty, so the popup opens with the confirm title and a blank
            // body.
            switch (errCode)
            {
                case (-20003): // 招待URLではないURLが入力された場合
                    msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_direct_link_allow_error_1");
                    break;
                case (-36004): // 無効な招待URLだった場合
                    msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_direct_link_allow_error_2");
                    break;
                case (-36013): // イベントに定員があったら問い合わせてください
                    msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_direct_link_allow_error_3");
                    break;
                case (-36015): // イベントに参加権がなかったら
                    msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_direct_link_allow_error_4");
                    break;
                case (-36023): // イベント終了時刻を過ぎている
                    msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_direct_link_allow_error_5");
                    break;
                default:
                    break;
            }

            // エラーポップアップ
            // 汎用OKポップアップを表示する
            PopupCommonOk popup = (PopupCommonOk) PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
            // The callback runs when OK is pressed. On the title scene it only calls
            // AppConfig.ResetLinkToEvent; on any other scene it returns to the title through
            // MainScene, and it does nothing if no MainScene instance exists. The request queue is
            // cleared right after the popup opens, before OK is pressed.
            popup.Initialize(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        msg,
                        // 確認押下時、タイトルへ戻る
                        () =>
                        {
                            if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
                            {
                                AppConfig.ResetLinkToEvent();
                            }
                            else
                            {
                                if (SingletonMonoBehaviour<Ui.GameMenu.MainScene>.HasInstance)
                                {
                                    SingletonMonoBehaviour<Ui.GameMenu.MainScene>.Instance.BackToTitle();
                                }
                            }
                        });

            // Requestをクリアする
            SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
        }

    }

    [Serializable]
    public class DirectLinkAllowResponse : BaseResponse
    {
        /// <summary>
        /// JsonUtility fills fields by exact key name, so renaming __dat or any
        /// DirectLinkAllowResourceData field stops that value from being read.
        /// </summary>
        public DirectLinkAllowResourceData __dat;
    }

    [Serializable]
    public class DirectLinkAllowResourceData
    {
        public string eventStart;
        public string eventEnd;
        public int eventId;
        public int roomId;
        public string roomUuid;
        public int avatarId;
        public string avatarBinaryCode;
        public bool isFree;
        public bool isJoinGuest;
        public bool isProfileExchange;
        public bool isUseAllAbility;
        public string ticketURL;
    }
}

/*
 * Builds the request and parses the reply for linking a ticket code, and turns that call's error
 * codes into a popup. The caller sends GetRequestData's fields to URL and reads the reply with
 * GetResponse into LinkTicketCodeResponse. On failure it passes the error code to ErrorHandling,
 * which opens a confirm popup with a message chosen by that code and then clears the web request
 * manager's requests.
 */
using UnityEngine;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Ui.Common;

/// <summary>
/// チケットコードの紐付け
/// </summary>
namespace Delta.Network.Container
{
    public class LinkTicketCodeContainer
    {
        public const string URL = "/ticket/code/link";

        /// <summary>
        /// リクエストデータ取得
        /// </summary>
        /// <param name="ticketCode"> チケットコード </param>
        /// <returns> リクエストデータ </returns>
        public static BaseRequestData GetRequestData( string ticketCode )
        {
            var data = new BaseRequestData();
            // Hyphens are stripped before sending, so "ABCD-1234-EFGH" goes out as "ABCD1234EFGH";
            // a null ticketCode throws here because Replace is called on it.
            data.AddField( "ticket_code", ticketCode.Replace( "-", "" ) );

            return data;
        }

        public static LinkTicketCodeResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<LinkTicketCodeResponse>( json );
        }

        [System.Serializable]
        public class LinkTicketCodeResponse : BaseResponse
        {
            public EventTicketInfoData __dat;
        }

        /// <summary>
        /// Payload of a successful link: the ticket info together with room and avatar identifiers
        /// returned in the same reply.
        /// </summary>
        [System.Serializable]
        public class EventTicketInfoData
        {
            public EventTicketInfo eventTicketInfo = null;
            public string loginRoomId = null;
            public string loginRoomUuid = null;
            public string loginAvatarId = null;
            public string loginAvatarBinaryCode = null;
        }

        public static void ErrorHandling( int errCode, ErrorContainer container )
        {
            // ポップアップを開く
            var popup = (PopupCommonOk) PopupManager.Instance.OpenPopup( "Prefab/Menu/_Main/PopupCommon_ok", false, false );

            // メッセージの判定
            var message = "";
            // Only three codes get their own message; every other code, including any code the
            // server adds later, falls to the default branch.
            switch( errCode )
            {
                // チケット利用不可
                case -36013:
                    message = ApplicationLanguage.Instance.Localiz.GetUIText( "text_ui_custom_register_ticket_code_error_3" );
                    break;
                // 指定のチケットコードが見つからない場合
                case -35013:
                    message = ApplicationLanguage.Instance.Localiz.GetUIText( "text_ui_custom_register_ticket_code_error_2" );
                    break;
                // すでにチケット登録を行なっている場合
                case -35012:
                    message = ApplicationLanguage.Instance.Localiz.GetUIText( "text_ui_custom_register_ticket_code_error_1" );
                    break;
                default:
                    // The raw code and the container are logged only in this branch, the sole
                    // place the container argument is used, before the generic message key is
                    // picked.
                    Debug.Log( $"[LinkTicketCodeContainer] Error code:{errCode}, container:{container}" );
                    message = ApplicationLanguage.Instance.Localiz.GetUIText( "text_ui_custom_register_ticket_code_error_4" );
                    break;
            }

            // ポップアップの初期化
            popup.Initialize(
                ApplicationLanguage.Instance.Localiz.GetSystemText( "text_system_common_confirm" ),
                message
            );

            // Webリクエストを停止する
            WebRequestManager.Instance.ClearRequests();
        }
    }
}

/*
 * Builds the multipart form for uploading a gimmick's content, parses the reply, and shows an
 * error popup when the call fails. GetRequestData takes the settings for every content kind (PDF,
 * movie, web view, browser, image, shared camera) and always adds every plain field, but attaches
 * each of the three files only when its bytes are non-null. ErrorHandling maps the known error
 * codes to localized text, opens a common OK popup whose title is built with the code, and then
 * clears the request manager's queue.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;

namespace Delta.Network.Container
{
    public class GimmickContentUpdateContainer : MonoBehaviour
    {
        /// <summary>
        /// The class is named Update, but the path ends in upload.
        /// </summary>
        public static string URL = "/gimmick_content/upload";

        /// <summary>
        /// 成功のレスポンス
        /// </summary>
        [System.Serializable] public class GimmickContentUpdateResponse : BaseResponse 
        {
            /// <summary>
            /// This GimmickContentData is a different type from the one nested in
            /// GimmickContentResetContainer; refer to it through this class.
            /// </summary>
            public GimmickContentData __dat;
        }

        //堅牢な表彰
        [System.Serializable] public class GimmickContentData
        {
            public int roomId;
            public int contentNumber;
            public string gimmickName;
            public string path;
            /// <summary>
            /// Both paths come back as strings under these exact camel-case names.
            /// </summary>
            public string thumbnailPath;
        }


        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GimmickContentUpdateResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<GimmickContentUpdateResponse>(json);
        }


        /// <summary>
        /// リクエスト作成
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(string devicePassword,string deviceLocation,int roomId,int gimmickType,string gimmickName,string thumbnailFileName,byte[] thumbnailFileBytes,string pdfFileName,byte[] pdfFileBytes,int isPdfSave ,int isPdfSync,int isPdfAvailableToAllUsers,string movieUrl,int isMovieLoop,int isMovieSync,string playMovieRange,string webviewUrl,string browserUrl,int isImageFullScreen,string imageFileName,byte[] imageFileBytes,string playShareCameraRange,int isShareCameraAvailableToAllUsers,int shareCameraBitrate,int isMovieAutoPlay,int playMovieAreaType,string rectangleWidhtPlayMovieRange,string rectangleDepthPlayMovieRange)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("device_password", devicePassword );
            requestData.AddField("device_location", deviceLocation );
            requestData.AddField("room_id", roomId);
            requestData.AddField("gimmick_type",gimmickType);
            requestData.AddField("gimmick_name", gimmickName);
            // A null array leaves that file part out of the form entirely. The file name is passed
            // through UnityWebRequest.EscapeURL, so spaces and non-ASCII characters reach the
            // part's name in escaped form.
            if(thumbnailFileBytes != null)requestData.AddBinaryData("thumbnail_byte_file" , thumbnailFileBytes, UnityWebRequest.EscapeURL( thumbnailFileName));
            if(pdfFileBytes != null)    requestData.AddBinaryData("pdf_byte_file" , pdfFileBytes, UnityWebRequest.EscapeURL( pdfFileName));
            // The isPdfSave parameter is sent under the is_pdf_download key; the wire key differs
            // from the parameter name.
            requestData.AddField("is_pdf_download" , isPdfSave );
            requestData.AddField("is_pdf_sync", isPdfSync );
            requestData.AddField("is_pdf_sync_available_to_all_users", isPdfAvailableToAllUsers );
            requestData.AddField("is_movie_loop", isMovieLoop );
            requestData.AddField("is_movie_sync",isMovieSync);
            // Range strings are passed through as text, so any number format inside them is
            // produced by the caller.
            requestData.AddField("play_movie_range", playMovieRange);
            requestData.AddField("movie_url", movieUrl);
            requestData.AddField("webview_url", webviewUrl );
            requestData.AddField("browser_url", browserUrl );
            requestData.AddField("is_image_full_screen", isImageFullScreen );
            // This uses the same null-bytes rule as the thumbnail and PDF parts: the image part is
            // added only when imageFileBytes is non-null.
            if(imageFileBytes != null)    requestData.AddBinaryData("image_byte_file" , imageFileBytes, UnityWebRequest.EscapeURL( imageFileName));
            requestData.AddField("play_share_camera_range", playShareCameraRange );
            requestData.AddField("is_share_camera_available_to_all_users", isShareCameraAvailableToAllUsers );
            requestData.AddField("share_camera_bitrate", shareCameraBitrate );
            requestData.AddField("is_movie_auto_play", isMovieAutoPlay);
            requestData.AddField("play_movie_area_type", playMovieAreaType);
            // The parameter is spelled Widht, but the key uses width; only the key goes on the
            // wire.
            requestData.AddField("rectangle_width_play_movie_range", rectangleWidhtPlayMovieRange);
            requestData.AddField("rectangle_depth_play_movie_range", rectangleDepthPlayMovieRange);
            return requestData;
        }

        /// <summary>
        /// エラーハンドリング
        /// </summary>
        /// <param name="errCode"></param>
        public static void ErrorHandling(int errCode, ErrorContainer container)
        {
            // Starts empty, so a code with no case still opens the popup, with a title but no body
            // text.
            var messages = string.Empty;

            // Each listed code picks one localized UI string; for example, -16002 loads
            // text_ui_custom_gimmick_content_error_1_5. The key suffixes follow the order of the
            // cases, not the code values.
            switch (errCode)
            {
                case -13000:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_1");
                    break;
                case -13002:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_2");
                    break;
                case -14000:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_3");
                    break;
                case -16000:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_4");
                    break;
                case -16002:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_5");
                    break;
                case -16005:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_6");
                    break;
                case -17000:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_7");
                    break;
                case -17001:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_8");
                    break;
                case -25000:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_9");
                    break;
                case -37002:
                    messages = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gimmick_content_error_1_10");
                    break;
                // Any other code leaves messages empty and still reaches the popup below.
                default:
                    break;
            }

            // Runs for every code. The explicit cast throws InvalidCastException if OpenPopup
            // returns some other component type.
            PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok" , false, false);
            // The title text is fetched with errCode, and the body is the messages chosen above;
            // the final true is passed to Initialize as given.
            popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_error_common_title_api", errCode), messages,null,null,true);

            // Runs right after the popup opens, so the queued requests are dropped before the user
            // dismisses it.
            SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
        }
    }
}

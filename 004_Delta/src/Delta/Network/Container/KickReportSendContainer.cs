/*
 * Builds the form for the kick report send call and parses its reply. It sends the same ids as the
 * exec call plus a chat uuid and the report text. GetResponse parses straight to BaseResponse,
 * since this call has no reply type of its own.
 */
using UnityEngine;

namespace Delta.Network.Container
{
    public class KickReportSendContainer : MonoBehaviour
    {
        public const string URL = "/kick_report/send";

        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static BaseResponse GetResponse(string json)
        {
            // Returns the base type, so only the fields BaseResponse declares are filled.
            return JsonUtility.FromJson<BaseResponse>(json);
        }

        /// <summary>
        /// リクエスト
        /// </summary> 
        /// <param name="character_uuid"></param>
        /// <param name="device_platform"></param>
        /// <param name="event_id"></param>
        /// <param name="tchat_uuid"></param>
        /// <param name="room_uuid"></param>
        /// <param name="suspect_character_uuid"></param>
        /// <param name="report_text"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(
            string character_uuid,
            int device_platform,
            int event_id,
            string tchat_uuid,
            string room_uuid,
            string suspect_character_uuid,
            string report_text
            )
        {



            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("character_uuid", character_uuid);
            requestData.AddField("device_platform", device_platform);
            requestData.AddField("event_id", event_id);
            // The tchat_uuid and report_text fields are the two that the exec form does not send.
            requestData.AddField("tchat_uuid", tchat_uuid);
            requestData.AddField("room_uuid", room_uuid);
            requestData.AddField("suspect_character_uuid", suspect_character_uuid);
            // The report text goes out as passed, with no trimming or length limit applied here.
            requestData.AddField("report_text", report_text);


            return requestData;
        }
    }
}

/*
 * Builds the form for the kick report exec call and parses its reply. GetRequestData sends the
 * reporting character, device platform, event, room and suspect ids under keys that equal its
 * parameter names. KickReportExecResponse adds no fields to BaseResponse, so only the shared reply
 * fields are read.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class KickReportExecContainer : MonoBehaviour
    {
        /// <summary>
        /// Declared const, unlike the gimmick containers' static fields, so its value is compiled
        /// into each caller.
        /// </summary>
        public const string URL = "/kick_report/exec";

        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static KickReportExecResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<KickReportExecResponse>(json);
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        /// <param name="character_uuid"></param>
        /// <param name="device_platform"></param>
        /// <param name="event_id"></param>
        /// <param name="room_uuid"></param>
        /// <param name="suspect_character_uuid"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(
            string character_uuid,
            int device_platform,
            int event_id,
            string room_uuid,
            string suspect_character_uuid
            )
        {



            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("character_uuid", character_uuid);
            // The platform and event are ints passed through; this code defines no values for
            // them.
            requestData.AddField("device_platform", device_platform);
            requestData.AddField("event_id", event_id);
            requestData.AddField("room_uuid", room_uuid);
            // The suspect's uuid is sent beside the reporter's, and both are strings exactly as
            // passed.
            requestData.AddField("suspect_character_uuid", suspect_character_uuid);
            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class KickReportExecResponse : BaseResponse
    {
    }
}

/*
 * Builds the form that updates the last used avatar and parses the reply. GetRequestData sends an
 * avatar code string, a slot number and an avatar detail string. The reply's data type declares no
 * fields, so only what BaseResponse declares carries information.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
    public class LastAvatarUpdateContainer : MonoBehaviour
    {
        /// <summary>
        /// Declared const and without a leading slash.
        /// </summary>
        public const string URL = "my/last_avatar/update";

        /// <summary>
        /// レスポンスを受け取る
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static LastAvatarUpdateResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<LastAvatarUpdateResponse>(json);
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        /// <param name="binary_avatar_code"></param>
        /// <param name="slot_no"></param>
        /// <param name="binary_avatar_detail"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(
            string binary_avatar_code,
            int slot_no,
            string binary_avatar_detail
            )
        {



            BaseRequestData requestData = new BaseRequestData();
            // The code and detail are sent as strings exactly as passed; this code does no
            // encoding of its own.
            requestData.AddField("binary_avatar_code", binary_avatar_code);
            // The slot number is an int; no range is checked here.
            requestData.AddField("slot_no", slot_no);
            requestData.AddField("binary_avatar_detail", binary_avatar_detail);

            return requestData;
        }
    }

    /// <summary>
    /// 成功のレスポンス
    /// </summary>
    [System.Serializable] public class LastAvatarUpdateResponse : BaseResponse
    {
        /// <summary>
        /// Read from __dat, but its type has no fields.
        /// </summary>
        public LastAvatarUpdateData __dat;
    }

    /// <summary>
	/// 堅牢な表彰
	/// </summary>
	[System.Serializable] public class LastAvatarUpdateData
    {
    }
}

/*
 * Builds the request form for the thumbnail existence check and parses its JSON reply, in which
 * __dat.hasThumbnail tells whether the item has a thumbnail.
 */
using UnityEngine;
using Delta.Network.Container;

namespace Delta.Network.WebRequest
{
    public class ThumbnalCheckContainer : MonoBehaviour
    {
        public const string URL = "thumbnail/check";

        public static ThumbnalCheckResponse GetResponse(string json)
        {
            // JsonUtility fills only the public fields of [Serializable] types whose names match
            // the JSON keys, so __dat and hasThumbnail must keep these exact names.
            return JsonUtility.FromJson<ThumbnalCheckResponse>(json);
        }


        /// <summary>
        /// 通信のリクエストを申請する
        /// </summary>
        public static BaseRequestData GetRequestData(
           string account_token,
           string device_uuid,
           string character_uuid,
           int category_id,
           string binary_code)
        {
            var requestData = new BaseRequestData();
            requestData.AddField("category_id", category_id);
            requestData.AddField("binary_code", binary_code);
            return requestData;
        }
    }
    [System.Serializable]

    public class ThumbnalCheckResponse : BaseResponse
    {
        public ThumbnalCheckData __dat;
    }
    [System.Serializable]

   
    public class ThumbnalCheckData
    {
        public bool hasThumbnail;
    }
}

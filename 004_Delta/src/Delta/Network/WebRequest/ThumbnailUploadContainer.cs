/*
 * Builds the thumbnail upload form from category_id, binary_code and the image bytes, and parses
 * the plain BaseResponse returned.
 */
using UnityEngine;
using Delta.Network.Container;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// 共通アップロードコンテナ
    /// </summary>
    public class ThumbnailUploadContainer : MonoBehaviour
    {
        public const string URL = "thumbnail/upload";

        public static BaseResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<BaseResponse>(json);
        }


        /// <summary>
        /// 通信のリクエストを申請する
        /// </summary>
        public static BaseRequestData GetRequestData(
           int category_id,
           string binary_code,
           byte[] bytes)
        {
            var requestData = new BaseRequestData();
            requestData.AddField("category_id", category_id);
            requestData.AddField("binary_code", binary_code);
            // The image bytes are sent under the field name binary_file, which the receiving
            // endpoint must expect.
            requestData.AddBinaryData("binary_file", bytes);
            return requestData;
        }
    }
}

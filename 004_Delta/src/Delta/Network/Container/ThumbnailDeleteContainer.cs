/*
 * Deletes a thumbnail through /thumbnail/delete, identified by a category id and a binary code.
 * The reply is parsed as a plain BaseResponse with no payload. Unlike most paths in these
 * containers, this one starts with a slash.
 */
using UnityEngine;

namespace Delta.Network.Container
{
    /// <summary>
    /// サムネイル削除 Containerクラス
    /// </summary>
    public class ThumbnailDeleteContainer
    {
        public const string URL = "/thumbnail/delete";

        // 成功・失敗共通のレスポンス通知
        public static BaseResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<BaseResponse>(json);
        }

        /// <summary>
        /// リクエストパラメータの生成
        /// </summary>
        /// <param name="category_id">カテゴリID</param>
        /// <param name="binary_code">binaryコード</param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(int category_id, string binary_code)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("category_id", category_id);
            requestData.AddField("binary_code", binary_code);

            return requestData;
        }
    }
}

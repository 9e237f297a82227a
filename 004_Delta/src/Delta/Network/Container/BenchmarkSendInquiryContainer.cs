/*
 * Describes the /benchmark/send/inquiry call. The form adds mail and meta_data to the common
 * fields set by BaseRequestData. The reply is parsed as a plain BaseResponse, so success is read
 * from __bas and __err only.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    public class BenchmarkSendInquiryContainer : MonoBehaviour
    {
        public const string URL = "/benchmark/send/inquiry";

        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static BaseResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<BaseResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(string mail, string meta_data)
        {
            BaseRequestData data = new BaseRequestData();

            data.AddField("mail", mail);
            data.AddField("meta_data", meta_data);
            return data;
        }
    }
}

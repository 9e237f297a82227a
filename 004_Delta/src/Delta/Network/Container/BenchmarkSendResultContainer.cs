/*
 * Describes the /benchmark/send/result call. It sends one meta_data string on top of the common
 * fields from BaseRequestData and parses the reply as a plain BaseResponse.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    public class BenchmarkSendResultContainer : MonoBehaviour
    {
        public const string URL = "/benchmark/send/result";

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
        public static BaseRequestData GetRequestData(string meta_data)
        {
            BaseRequestData data = new BaseRequestData();
            data.AddField("meta_data", meta_data);
            return data;
        }
    }
}

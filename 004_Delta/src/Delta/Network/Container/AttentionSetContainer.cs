/*
 * Builds and parses the /attention/set call. The form carries event_id, room_id and message on top
 * of the common fields from BaseRequestData. The reply is parsed as a plain BaseResponse with no
 * data part.
 */
namespace Delta.Network.Container
{
    using UnityEngine;
    public class AttentionSetContainer : MonoBehaviour
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "/attention/set";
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
        public static BaseRequestData GetRequestData(int event_id, int room_id, string message)
        {
            BaseRequestData data = new BaseRequestData();

            data.AddField("event_id", event_id);
            data.AddField("room_id", room_id);
            data.AddField("message", message);
            return data;
        }
    }
}

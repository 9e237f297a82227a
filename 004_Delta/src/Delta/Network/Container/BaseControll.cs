/*
 * Parses any reply JSON as a bare BaseResponse, reading only the shared __bas and __err parts.
 */
namespace Delta.Network.Container
{
    using UnityEngine;

    public class BaseControll
    {
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static BaseResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<BaseResponse>(json);
        }
    }
}

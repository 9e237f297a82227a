/*
 * Requests the user's profile with an empty request and parses the reply into MyProfileResponse,
 * whose payload also tracks paid and free points.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MyProfileContainer : MonoBehaviour
    {
        public const string URL = "my/profile";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static MyProfileResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<MyProfileResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData()
        {
            // No parameters are sent; a new request is created on every call.
            return new BaseRequestData();
        }
    }
}

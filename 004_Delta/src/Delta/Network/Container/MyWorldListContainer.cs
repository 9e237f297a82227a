/*
 * Requests the user's world lists with an empty request and parses the reply into
 * MyWorldListResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MyWorldListContainer : MonoBehaviour
    {
        public const string URL = "my/world_list";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static MyWorldListResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<MyWorldListResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData()
        {
            // No fields are added; the request body names no user.
            var data = new BaseRequestData();
            return data;
        }
    }
}

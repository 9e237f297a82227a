/*
 * Requests the user's avatar lists with an empty request and parses the reply into AvatarResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MyAvatarListContainer : MonoBehaviour
    {
        public const string URL = "my/avatar_list";

        /// <summary>
        /// APIのレスポンス値を取得
        /// </summary>
        /// <param name="json"> JSON形式のレスポンス </param>
        /// <returns></returns>
        public static AvatarResponse GetResponse( string json )
        {
            // The response type is AvatarResponse, declared in the avatar-list response file, not
            // a type named after this container.
            return JsonUtility.FromJson<AvatarResponse>( json );
        }

        /// <summary>
        /// リクエストパラメータを取得
        /// </summary>
        /// <returns></returns>
        public static BaseRequestData GetRequestData()
        {
            var data = new BaseRequestData();

            return data;
        }
    }
}

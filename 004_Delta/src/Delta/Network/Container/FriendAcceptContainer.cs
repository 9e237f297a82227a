/*
 * Accepts a friend request. GetRequestData sends the other character's uuid as
 * friend_character_uuid, and GetResponse parses the reply as a plain BaseResponse. Both members
 * are static.
 */
using UnityEngine;
using IwSdk.Component;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    public class FriendAcceptContainer : MonoBehaviour
    {
        public const string URL = "friend/accept";

        public static BaseResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<BaseResponse>(json);
        }

        public static BaseRequestData GetRequestData(string friend_character_uuid)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("friend_character_uuid", friend_character_uuid);
            return requestData;
        }
    }
}

/*
 * Removes a friend. The other character's uuid goes out as friend_character_uuid, and the reply is
 * parsed as a plain BaseResponse with no __dat.
 */
using UnityEngine;
using IwSdk.Component;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    public class FriendRemoveContainer : MonoBehaviour
    {
        public const string URL = "friend/remove";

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

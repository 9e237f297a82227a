/*
 * Looks up friend data for one target character and parses it into the shared
 * CharacterListResponse.
 */
using UnityEngine;
using IwSdk.Component;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    public class FriendListTargetContainer : MonoBehaviour
    {
        public const string URL = "friend/list/target";

        public static CharacterListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CharacterListResponse>(json);
        }

        public static BaseRequestData GetRequestData(string target_character_uuid)
        {
            BaseRequestData requestData = new BaseRequestData();
            // The target uuid is sent under friend_character_uuid, the same key that the accept,
            // remove and request calls use.
            requestData.AddField("friend_character_uuid", target_character_uuid);
            return requestData;
        }
    }
}

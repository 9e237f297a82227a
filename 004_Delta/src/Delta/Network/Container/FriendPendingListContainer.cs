/*
 * Requests friend/pending_list with no parameters and parses the reply into the same
 * CharacterListResponse that the friend list uses.
 */
using UnityEngine;
using IwSdk.Component;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
    public class FriendPendingListContainer : MonoBehaviour
    {
        public const string URL = "friend/pending_list";

        public static CharacterListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<CharacterListResponse>(json);
        }

        public static BaseRequestData GetRequestData()
        {
            return new BaseRequestData();
        }
    }
}

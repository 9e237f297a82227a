/*
 * Fetches the members of a room. GetRequestData posts a single room_uuid to the room/user_list
 * path, and GetResponse parses the caller's JSON into RoomUserListResponse. Its __dat holds a
 * characterList of per-character records with owner, internal, blocked, online and official flags
 * plus profile and avatar data.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class RoomUserListContainer : MonoBehaviour
    {
        public const string URL = "room/user_list";

        public static RoomUserListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<RoomUserListResponse>(json);
        }

        public static BaseRequestData GetRequestData(string roomUuid)
        {
            BaseRequestData requestData = new BaseRequestData();

            // The uuid is added as given; no check is made here for null or empty.
            requestData.AddField("room_uuid", roomUuid);

            return requestData;
        }
    }

    [System.Serializable]
    public class RoomUserListResponse : BaseResponse
    {
        public RoomUserData __dat;
    }

    [System.Serializable]
    public class RoomUserData
    {
        public RoomUserinfo[] characterList;
    }

    [System.Serializable]
    public class RoomUserinfo
    {
        public bool isOwner;
        public bool isInternalUser;
        public int characterId;
        public string name;
        public string gender;
        public string profile;
        public string userIcon;
        public string characterUuid;
        public string avatarBinaryCode;
        public bool isBlocked;
        public bool isOnline;
        public bool isOfficial;
    }
}

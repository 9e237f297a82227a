/*
 * Looks up one room either by uuid or by a room key, and parses the room, its invited members and
 * its requests.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomInfoContainer : MonoBehaviour
	{
		public const string URL = "room/info";

		public static RoomInfoResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomInfoResponse>(json);
		}

		public static BaseRequestData GetRequestData(string roomUuid, string roomName = "")
		{
			var req = new BaseRequestData();

			if (roomUuid == null) {
				roomUuid = "";
			}
			if (roomName == null) {
				roomName = "";
			}
			int search_type = 0;
			// search_type is 1 when a room key is given and 0 otherwise; for example, (null,
			// "abc") sends room_uuid "", room_key "abc" and search_type 1.
			if (string.IsNullOrEmpty(roomName)) {
				search_type = 0;
			} else {
				search_type = 1;
			}

			req.AddField("room_uuid", roomUuid);
			req.AddField("room_key", roomName);
			req.AddField("search_type", search_type);
			return req;
		}
	}

	[System.Serializable]
	public class RoomInfoResponse : BaseResponse
	{
		public RoomInfoData __dat;
	}

	[System.Serializable]
	public class RoomInfoData
	{
		public RoomInfo room;
		public CharacterData[] invitedMember;
		public CharacterData[] requests;
	}
}

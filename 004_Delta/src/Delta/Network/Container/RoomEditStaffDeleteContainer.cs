/*
 * Removes a character from a room's staff. The request mirrors the add call, pairing a numeric
 * room_id with the target character's uuid, and the reply's payload type has no fields.
 */
using UnityEngine;

namespace Delta.Network.Container
{ 
	/// <summary>
	/// RoomEditStaffDeleteAPI (Container)
	/// </summary>
	public class RoomEditStaffDeleteContainer : MonoBehaviour
	{
		public const string URL = "room/edit/staff/delete";

		public static RoomEditStaffDeleteResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomEditStaffDeleteResponse>(json);
		}

		public static BaseRequestData GetRequestData(int room_id, string target_character_uuid)
		{
			var req = new BaseRequestData();
			req.AddField("room_id", room_id);
			req.AddField("target_character_uuid", target_character_uuid);
			return req;
		}
	}

	[System.Serializable]
	public class RoomEditStaffDeleteResponse : BaseResponse
	{
		public RoomEditStaffDeleteData __dat;
	}

	[System.Serializable]
	public class RoomEditStaffDeleteData
	{
	}
}

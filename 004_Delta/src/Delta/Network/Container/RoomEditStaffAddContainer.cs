/*
 * Adds a character as staff of a room. The request pairs a numeric room_id with the target
 * character's uuid, and the reply is parsed into a response with an empty payload.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// RoomEditStaffAddAPI (Container)
	/// </summary>
	public class RoomEditStaffAddContainer : MonoBehaviour
	{
		public const string URL = "room/edit/staff/add";

		public static RoomEditStaffAddResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomEditStaffAddResponse>(json);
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
	public class RoomEditStaffAddResponse : BaseResponse
	{
		public RoomEditStaffAddData __dat;
	}

	[System.Serializable]
	public class RoomEditStaffAddData
	{
	}
}

/*
 * Builds the leave request carrying room_name, which defaults to an empty string, and parses the
 * reply into RoomLeaveResponse.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomLeaveContainer : MonoBehaviour
	{
		public const string URL = "room/leave";

		public static RoomLeaveResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomLeaveResponse>(json);
		}

		public static BaseRequestData GetRequestData(string token = "", string d_uuid = "", string room_name = "", string c_uuid = "")
		{
			var req = new BaseRequestData();
			req.AddField("room_name", room_name);
			return req;
		}
	}

	[System.Serializable]
	public class RoomLeaveResponse : BaseResponse
	{
		public RoomJoinData __dat;
	}

	[System.Serializable]
	public class RoomLeaveData
	{
	}
}

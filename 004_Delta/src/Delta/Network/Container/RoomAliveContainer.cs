/*
 * Sends the room name to the room alive endpoint and parses the reply, whose payload type has no
 * fields.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomAliveContainer : MonoBehaviour
	{
		public const string URL = "room/alive";

		public static RoomAliveResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomAliveResponse>(json);
		}

		public static BaseRequestData GetRequestData(string room_name)
		{
			var req = new BaseRequestData();
			req.AddField("room_name", room_name);
			return req;
		}
	}

	[System.Serializable]
	public class RoomAliveResponse : BaseResponse
	{
		public RoomAliveData __dat;
	}

	[System.Serializable]
	public class RoomAliveData
	{
	}
}

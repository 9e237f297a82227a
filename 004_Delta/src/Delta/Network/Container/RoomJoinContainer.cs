/*
 * Sends the room name to the join endpoint and parses the reply into a response with an empty
 * payload.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomJoinContainer : MonoBehaviour
	{
		public const string URL = "room/join";

		public static RoomJoinResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomJoinResponse>(json);
		}

		public static BaseRequestData GetRequestData(string room_name)
		{
			var req = new BaseRequestData();
			req.AddField("room_name", room_name);
			return req;
		}
	}

	[System.Serializable]
	public class RoomJoinResponse : BaseResponse
	{
		public RoomJoinData __dat;
	}

	/// <summary>
	/// Has no fields, so a successful join yields nothing beyond the BaseResponse part.
	/// </summary>
	[System.Serializable]
	public class RoomJoinData
	{
	}
}

/*
 * Fetches per-room occupancy for an event. The request sends event_id as given, and the reply
 * lists each room's current, real and maximum joins, with a breakdown per parallel world.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomJoinInfoListContainer : MonoBehaviour
	{
		public const string URL = "room/join_info_list";

		public static RoomJoinInfoListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomJoinInfoListResponse>(json);
		}

		public static BaseRequestData GetRequestData(string event_id)
		{
			var req = new BaseRequestData();
			// event_id goes out as a string here, whereas RoomAllowContainer parses it to an int
			// first.
			req.AddField("event_id", event_id);
			return req;
		}
	}

	[System.Serializable]
	public class RoomJoinInfoListResponse : BaseResponse
	{
		public RoomJoinInfoData __dat;
	}

	[System.Serializable]
	public class RoomJoinInfoData
	{
		public int eventId;
		public RoomJoinInfo[] roomJoinInfos;
	}

	[System.Serializable]
	public class RoomJoinInfo
	{
		/// <summary>
		/// roomId is a ulong, matching RoomInfo.roomId.
		/// </summary>
		public ulong roomId;
		public int roomJoinNum;
		public int roomJoinRealNum;
		public int roomJoinMaxNum;
		public ParallelInfo[] parallelInfos;
	}

	/// <summary>
	/// ぱられんとーの情報
	/// </summary>
	[System.Serializable]
	public class ParallelInfo
	{
		/// <summary>
		/// ぱられんとー識別子
		/// </summary>
		public int parallelNum;
		/// <summary>
		/// ぱられんとー同時接続数MAX
		/// </summary>
		public int joinNum;
		/// <summary>
		/// ぱられんとー実接続数
		/// </summary>
		public int joinRealNum;
		/// <summary>
		/// N/Aパラレル世界のリストに飾るインスタンス
		/// </summary>
		public GameObject parallelObj;
	}
}

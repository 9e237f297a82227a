/*
 * Builds room creation requests and parses the created room from the reply. Two GetRequestData
 * overloads share the same base fields, and the longer one adds scheduling and ticket fields. The
 * enum lists public grade values in steps of five or ten, which are passed to the request as a
 * plain int.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomCreateContainer : MonoBehaviour
	{
		/// <summary>
		/// Grades rise from Private at 0 to Public at 30; for example, casting PublicGrade.Friend
		/// gives 20 for public_grade.
		/// </summary>
		public enum PublicGrade
		{
			Private = 0,
			Guest = 10,
			GuestOfMyGuests = 15,
			Friend = 20,
			FriendOfMyFriends = 25,
			Public = 30
		}

		public const string URL = "room/create";

		public static RoomCreateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomCreateResponse>(json);
		}
		public static BaseRequestData GetRequestData(int world_binary_id, string room_name, string room_profile, int join_max_num, int public_grade, string room_password) {
			var req = new BaseRequestData();
			req.AddField("world_binary_id", world_binary_id);
			req.AddField("room_name", room_name);
			req.AddField("room_profile", room_profile);
			req.AddField("join_max_num", join_max_num);
			req.AddField ("public_grade", public_grade); 
			// The string "-1" means no password, and the field is then left out; any other value
			// is sent as given.
			if (room_password != "-1") {
				req.AddField("room_password", room_password);
			}
			return req;
		}

		/// <summary>
		/// Uses the same base fields and password rule as the shorter overload, followed by six
		/// ticket and schedule fields sent as integers.
		/// </summary>
		public static BaseRequestData GetRequestData(int world_binary_id, string room_name, string room_profile,
													 int join_max_num, int public_grade, string room_password,
													 int public_started_timestamp, int need_ticket, int ticket_price, int ticket_num_max, int is_lottery_ticket, int lottery_result_announced)
		{
			var req = new BaseRequestData();
			req.AddField("world_binary_id", world_binary_id);
			req.AddField("room_name", room_name);
			req.AddField("room_profile", room_profile);
			req.AddField("join_max_num", join_max_num);
			req.AddField("public_grade", public_grade);
			if (room_password != "-1") {
				req.AddField("room_password", room_password);
			}
			req.AddField("public_started_timestamp", public_started_timestamp);
			req.AddField("need_ticket", need_ticket);
			req.AddField("ticket_price", ticket_price);
			req.AddField("ticket_num_max", ticket_num_max);
			req.AddField("is_lottery_ticket", is_lottery_ticket);
			req.AddField("lottery_result_announced", lottery_result_announced);
			return req;
		}
	}

	[System.Serializable]
	public class RoomCreateResponse : BaseResponse
	{
		public RoomCreateData __dat;
	}

	[System.Serializable]
	public class RoomCreateData
	{
		public RoomInfo room;
	}
}

/*
 * Groups three room invitation calls, each a static class with its own URL: a direct invite, an
 * invite request and the removal of an invite. All three send the same room_uuid and
 * target_character_uuid fields and parse the reply as a bare BaseResponse, so they differ only in
 * their endpoint.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomInviteContainer : MonoBehaviour
	{
		public enum InviteType
		{
			Confluence = 0,
			InviteRequest = 1,
			Invite = 2,
		}

		/// <summary>
		/// ルーム招待（通常）
		/// </summary>
		public static class Invite
		{
			public const string URL = "room/invite";

			public static BaseResponse GetResponse(string json)
			{
				return JsonUtility.FromJson<BaseResponse>(json);
			}

			public static BaseRequestData GetRequestData(string roomUuid, string target_character_uuid)
			{
				var req = new BaseRequestData();
				req.AddField("room_uuid", roomUuid);
				req.AddField("target_character_uuid", target_character_uuid);
				return req;
			}
		}

		/// <summary>
		/// ルーム招待リクエスト（相手側の許可が必要）
		/// </summary>
		public static class InviteRequest
		{
			/// <summary>
			/// This path differs from the Invite path only by the leading underscore, so take care
			/// when editing either string.
			/// </summary>
			public const string URL = "room/_invite";

			public static BaseResponse GetResponse(string json)
			{
				return JsonUtility.FromJson<BaseResponse>(json);
			}

			public static BaseRequestData GetRequestData(string roomUuid, string target_character_uuid)
			{
				var req = new BaseRequestData();
				req.AddField("room_uuid", roomUuid);
				req.AddField("target_character_uuid", target_character_uuid);
				return req;
			}
		}

		/// <summary>
		/// ルーム招待キャンセル
		/// </summary>
		public static class InviteRemove
		{
			/// <summary>
			/// Takes the same two arguments as the invite calls whose invites it cancels.
			/// </summary>
			public const string URL = "room/remove_invite";

			public static BaseResponse GetResponse(string json)
			{
				return JsonUtility.FromJson<BaseResponse>(json);
			}

			public static BaseRequestData GetRequestData(string roomUuid, string target_character_uuid)
			{
				var req = new BaseRequestData();
				req.AddField("room_uuid", roomUuid);
				req.AddField("target_character_uuid", target_character_uuid);
				return req;
			}
		}
	}
}

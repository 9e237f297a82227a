/*
 * Requests the detail view of one character's profile by target_character_uuid and parses the
 * reply. The payload bundles the character, their room, favourite, friend and circle counts, and
 * business card fields such as name, company and email.
 */
using UnityEngine;


namespace Delta.Network.Container
{
	public class ProfileDetailContainer : MonoBehaviour
	{
		public const string URL = "profile/detail";

		public static ProfileDetailResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<ProfileDetailResponse>(json);
		}

		public static BaseRequestData GetRequestData(string target_character_uuid)
		{
			var req = new BaseRequestData();
			req.AddField("target_character_uuid", target_character_uuid);
			return req;
		}
	}

	[System.Serializable]
	public class ProfileDetailResponse : BaseResponse
	{
		public ProfileDetailData __dat;
	}

	[System.Serializable]
	public class ProfileDetailData
	{
		public CharacterData character;
		/// <summary>
		/// Reuses RoomInfo, the same room shape that the room list and create replies carry.
		/// </summary>
		public RoomInfo room;
		public int favoredCount;
		public int favoriteCount;
		public bool postExist;
		public int friendCount;
		public int friendPendingCount;
		public int circleAuthority;
		public int circlePendingCount;
		public bool circleInvited;
		public string firstName;
		public string lastName;
		public string company;
		public string department;
		public string position;
		public string email;
	}
}

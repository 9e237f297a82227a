/*
 * Builds an empty profile request and parses its reply into ProfileResponse, which nests
 * ProfileData and then ProfileInfo. ProfileResponse does not derive from BaseResponse; errors
 * arrive in its own __err field.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class ProfileContainer : MonoBehaviour
	{
		public const string URL = "";

		public static ProfileResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<ProfileResponse>(json);
		}

		public static BaseRequestData GetRequestData()
		{
			var req = new BaseRequestData();

			return req;
		}
	}

	[System.Serializable]
	public class ProfileResponse
	{
		public ProfileData __dat;

		public ErrorContainer __err;
	}

	[System.Serializable]
	public class ProfileData
	{
		public ProfileInfo profileInfo;
		public string result;
	}

	[System.Serializable]
	public class ProfileInfo
	{
		public int frinedType;
		public bool isFavorite;
		public bool isBlock;
		public bool isOfficial;
		public bool isMute;
		public int friendNum;
		public int favoriteNum;
		public AvatarInfo avatarInfo;

		/// <summary>
		/// These string fields are initialised to empty rather than null, so a freshly constructed
		/// ProfileInfo has no null strings.
		/// </summary>
		public string playerName = "";
		public string playerId = "";
		public string profileComment = "";
		public string thumbnailPath = "";
		/// <summary>
		/// オンラインの表示タイプ 0:表示しない 1:一般向けオンラインとして表示 2:友達向けオンラインとして表示 3:すべての人にオンラインとして表示(API非対応)
		/// </summary>
		public int onlineType;
		/// <summary>
		/// ライブの表示タイプ 0:表示しない 1:一般向けライブ中として表示 2:友達向けライブ中として表示 3:すべての人にライブ中として表示(API非対応)
		/// </summary>
		public string liveInfo = "";
		/// <summary>
		/// ルーム情報
		/// </summary>
		public RoomInfo roomInfo;

	}
}

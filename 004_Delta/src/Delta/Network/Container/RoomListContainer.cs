/*
 * Fetches the room lists and defines the room model shared across the room calls. The request
 * sends only device_platform, and the reply holds two RoomInfo arrays, roomList and worldRoomList.
 * RoomInfo gathers identity and binary version data, join counts, ownership and staff, and access
 * rules. It also holds AR spawn distances, near-cast ranges, voice and video volumes and parallel
 * warp gimmicks, with a nested type for each grouping.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomListContainer : MonoBehaviour
	{
		public const string URL = "room/list";

		public static RoomListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomListResponse>(json);
		}

		public static BaseRequestData GetRequestData(int device_platform = 7)
		{
			var req = new BaseRequestData();
			req.AddField("device_platform", device_platform);
			return req;
		}
	}

	[System.Serializable]
	public class RoomListResponse : BaseResponse
	{
		public RoomData __dat;
	}

	/// <summary>
	/// Both arrays use RoomInfo, so the same fields apply to ordinary rooms and world rooms.
	/// </summary>
	[System.Serializable]
	public class RoomData
	{
		public RoomInfo[] roomList;
		public RoomInfo[] worldRoomList;
	}

	[System.Serializable]
	public class SubBinaryInfo
	{
		/// <summary>
		/// binaryVersion starts at -1 rather than 0, the same default that RoomInfo.binaryVersion
		/// uses.
		/// </summary>
		public string binaryCode = "";
		public int binarySize;
		public int binaryVersion = -1;
	}

	[System.Serializable]
	public class RoomInfo
	{
		public ulong roomId;
		public int eventId;
		public int organizationId;
		public string roomName = "";
		public string roomUuid = "";
		/// <summary>
		/// roomProfile defaults to the literal text "roomProfile", not to an empty string like its
		/// neighbours.
		/// </summary>
		public string roomProfile = "roomProfile";
		public string binaryCode = "";
		public string forceUsageAvatarBinaryCode = "";
		public int binarySize;
		public int binaryVersion = -1;
		/// <summary>
		/// Each extra binary carries its own code, size and version in the SubBinaryInfo shape.
		/// </summary>
		public SubBinaryInfo[] subBinaryInfo;
		public string requiredAppVersion = "";
		public string recommendAppVersion = "";
		public int characterId;
		public string publicStarted = "";
		public string publicEnded = "";
		public int roomJoinNum;
		public int roomJoinRealNum;
		public int roomJoinMaxNum;
		public RoomNearCastType roomNearCastType;
		public bool enableOwnerPrivileges;
		public int[] ownerCharacterIds;
		/// <summary>
		/// Staff are identified by a uuid string with a role and grade, while the owners above are
		/// integer character ids.
		/// </summary>
		public StaffCharacter[] staffCharacters;
		public string[] parallelCharacters;
		public string[] playerMenuControlCharacters;
		public bool needPassword;
		public int publicGrade;
		public CharacterData character;
		/// <summary>
		/// created and modified are kept as strings, like publicStarted and publicEnded, and are
		/// not parsed to dates.
		/// </summary>
		public string created = "";
		public string modified = "";
		public bool isOpen;
		public int[] categoryIds;
		public bool isARSupportedArea;
		/// <summary>
		/// ARモードON　スポーン位置 近
		/// </summary>
		public int nearDistance;
		/// <summary>
		/// ARモードON　スポーン位置 遠
		/// </summary>
		public int farDistance;
		public string roomPassword; // bool型の場合はかならず何らかの値が入るためstringとした
		/// <summary>
		/// Near判定SIZEと範囲
		/// </summary>
		public NearCastRange[] nearCastRanges;
		/// <summary>
		/// 会話可能距離
		/// </summary>
		public int conversationalDistance;
		/// <summary>
		/// 拡声器使用時聴取可能距離
		/// </summary>
		public int audibleDistance;
		/// <summary>
		/// アバター拡声器／PVC once Voice
		/// </summary>
		public int loudspeakerPvcVolume;
		/// <summary>
		/// アバター拡声器／3DVC once Voice
		/// </summary>
		public int loudspeaker3dvcVolume;
		/// <summary>
		/// アバター拡声器／PVS once Voice
		/// </summary>
		public int loudspeakerPvsVolume;
		/// <summary>
		/// ボリューム上限設定フラグ
		/// </summary>
		public int volumeControlType;
		/// <summary>
		/// 映像拡声器
		/// </summary>
		public int videoLoudspeakerVolume;
		/// <summary>
		/// 映像PVC
		/// </summary>
		public int videoPvcVolume;
		/// <summary>
		/// 映像3DVC
		/// </summary>
		public int video3dvcVolume;
		/// <summary>
		/// 映像PVS
		/// </summary>
		public int videoPvsVolume;
		/// <summary>
		/// ルームメッセージ
		/// </summary>
		public string attentionMessage;
		/// <summary>
		/// ぱられんとーワープ
		/// </summary>
		public ParallelWarpGimmics[] parallelWarpGimmics;
	}

	/// <summary>
	/// Holds three int sizes; compare NearCastRange below, which adds a threshold and three middle
	/// steps.
	/// </summary>
	[System.Serializable]
	public class RoomNearCastType
	{
		public int small;
		public int medium;
		public int large;
	}

	/// <summary>
	/// role and grade are raw ints; no enum maps them here.
	/// </summary>
	[System.Serializable]
	public class StaffCharacter
	{
		public string uuid;
		public int role;
		public int grade;
		public string name;
	}

	/// <summary>
	/// Each entry pairs a minimum threshold with five range values: small, three middle steps and
	/// big.
	/// </summary>
	[System.Serializable] 
	public class NearCastRange 
	{
		public int thresholdMin;
		public int nearCastRangeSmall;
		public int nearCastRangeMiddle1;
		public int nearCastRangeMiddle2;
		public int nearCastRangeMiddle3;
		public int nearCastRangeBig;
	}

	/// パラレルワープギミック情報
	[System.Serializable]
	public class ParallelWarpGimmics {
		/// 配置パラレルID
		public int gimmickPutRoomParallelId;
		/// ギミック名
		public string gimmickName;
		/// 遷移先ルームキー
		public string gimmickDestinationRoomKey;
		/// 遷移先パラレルID
		public int gimmickDestinationRoomParallelId;
	}
}

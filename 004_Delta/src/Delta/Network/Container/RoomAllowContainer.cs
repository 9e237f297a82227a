using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomAllowContainer : MonoBehaviour
	{
		public const string URL = "room/allow";

		public static RoomAllowResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomAllowResponse>(json);
		}

		/// <summary>
		/// event_id and passWord are optional strings, and each is converted to an int before
		/// sending.
		/// </summary>
		public static BaseRequestData GetRequestData(
			string roomUuid,
			string event_id = null,
			string passWord = null)
		{
			var req = new BaseRequestData();
			req.AddField("room_uuid", roomUuid);
			// event_id must be numeric when given. Otherwise int.Parse throws FormatException or
			// OverflowException.
			if (event_id != null) {
				req.AddField("event_id", int.Parse(event_id));
			}
			// A password that is not a valid int is silently dropped. For example, "0042" goes out
			// as 42 and "ab12" is not sent at all.
			if (passWord != null) {
				int password;
				if (int.TryParse(passWord, out password)) {
					req.AddField("room_password", password);
				}
			}

			return req;
		}
	}

	[System.Serializable]
	public class RoomAllowResponse : BaseResponse
	{
		public RoomAllowData __dat;
	}

	[System.Serializable]
	public class RoomAllowData
	{
		/// <summary>
		/// port arrives as a string, not a number.
		/// </summary>
		public string allowJoin;
		public string host;
		public string port;
		public string wsHost;
		public VoiceChatServerInfo[] loudspeakerVoiceChatServerInfos;		//拡声器
		public VoiceChatServerInfo[] pvcVoiceChatServerInfos;		//PVC
		public VoiceChatServerInfo[] threeDVoiceChatServerInfos;		//3dVC
		public VoiceChatServerInfo[] broadcastVoiceChatServerInfos;		//ブロードキャスト
		/// <summary>
		/// 共有カメラサーバー情報
		/// </summary>
		public ShareCameraServerInfo shareCameraServerInfo;
		/// <summary>
		/// キャスト
		/// </summary>
		public CastInfo[] tipEquipmentList;
		/// <summary>
		/// キャストスタイル情報のマスタ一覧
		/// </summary>
		public CastStyleData[] mstTipEquipmentList;
		/// <summary>
		/// キャストレベル情報のマスタ一覧
		/// </summary>
		public CastLevelData[] mstTipEquipmentLevelList;

		/// <summary>
		/// ルーム情報_並行世界最大分割数
		/// </summary>
		public int parallelRoomNum;

		/// <summary>
		/// ルーム情報_並行世界オフセット_X
		/// </summary>
		public int parallelOffsetX;

		/// <summary>
		/// ルーム情報_並行世界オフセット_Z
		/// </summary>
		public int parallelOffsetZ;

		/// <summary>
		/// ルーム情報_空間音響機能無効フラグ
		/// </summary>
		public bool is3dVoiceDisabled;
	}


	/// <summary>
	/// mstTipEquipmentId links this entry to a CastStyleData row. That row's growthType selects the
	/// CastLevelData rows.
	/// </summary>
	[System.Serializable]
	public class CastInfo
	{
		/// <summary>
		/// キャラクターUUID
		/// </summary>
		public string characterUuid;
		/// <summary>
		/// キャストスタイルマスタID
		/// </summary>
		public int mstTipEquipmentId;
		/// <summary>
		/// 現在の判定値
		/// </summary>
		public int tipValue;
		/// <summary>
		/// キャストレベル
		/// </summary>
		public int level;
	}

	[System.Serializable]
	public class CastStyleData
	{
		/// <summary>
		/// キャストスタイル情報のマスタID
		/// </summary>
		public int mstTipEquipmentId;
		/// <summary>
		/// 装備名称
		/// </summary>
		public string name;
		/// <summary>
		/// 概要
		/// </summary>
		public string profile;
		/// <summary>
		/// 装備スタイル識別子
		/// </summary>
		public int style;
		/// <summary>
		/// サムネイル表示用画像のパス
		/// </summary>
		public string thumbnailPath;
		/// <summary>
		/// アセットバンドルパス
		/// </summary>
		public string assetBundlePath;
		/// <summary>
		/// 成長方法/キャスト成長方法識別子
		/// </summary>
		public int growthType;
	}

	[System.Serializable]
	public class CastLevelData
	{
		/// <summary>
		/// 成長方法/キャスト成長方法識別子
		/// </summary>
		public int growthType;
		/// <summary>
		/// レベル
		/// </summary>
		public int level;
		/// <summary>
		/// 境界値
		/// </summary>
		public int valueBorder;
	}
}

/*
 * Keeps the real-time chat log in memory and lets it outlast moves between event areas.
 * RTLogManager holds one capped list per RTLogType, stamps each incoming RTLogData with a running
 * ID and display names, and raises per-type delegates so listeners can follow adds, removals and
 * clears. Each Add first passes through RTLogLogger, which files fresh entries under the current
 * event and area; on re-entry LoadNowEventAreaLog feeds them back through Add with the logger flag
 * off. RTPrivateLogLogger does the same for private chats, keyed by peer UUID, and replays them
 * into the private chat log UI.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using static Delta.Ui.GameMenu.UiRTLogNode;
using Delta.Core.Utility;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Avatar;
using Delta.Ui.GameMenu;
using Delta.Avatar.Animation;
using Delta.Network.Container;

namespace Delta.Network.RealTime
{
	/// <summary>
	/// One chat or system log entry; the same instance is kept both in an RTLogManager list and in
	/// the RTLogLogger bucket, so changes made to it by Add are seen in both places.
	/// </summary>
	public class RTLogData
	{
		public uint log_id;                                     //ログごとにﾕﾆｰｸIDをいれる
		public ulong entity_id;                                 //ログごとのentityid
		public int entity_type;                                 //ログごとのentitytype
		public ulong character_id;                              //ログごとのcharacter_id
		public string character_uuid = string.Empty;            //ログごとのcharacter_uuid
		public string target_character_uuid = string.Empty;     //ログごとの送り先character_uuid
		public ushort nearcast_type;                            //ログごとのnearcasttype
		public byte[] dat;                                      //ログごとにByteデータをいれる
		public RTLogType log_type;                              //ログをどこの欄に乗せるか振り分ける記入欄
		public string account_name = string.Empty;              //接続先ユーザーアカウント
		public string target_account_name = string.Empty;      //接続先ユーザーアカウント
		public string msg = string.Empty;                       //ログごとの表示チャット
		public string msg_uuid = "";                            //ログごとの表示チャットのuuid
		public RTLogCommandId rtLogCommandId;                   //ログごとの対象

		public RTLogCommandId GetRTLogCommandId() { return rtLogCommandId; }

		public bool isSystemMessage = false;                    //システムからのメッセージ
		public SystemLogtype systemLogtype;                     //システムログタイプ

		public bool b_value = false;							//動的データ：イベント拍手計測スタート合図
		public int i_value = 0;									//動的データ：拍手の値（ボタンを押しているフレーム数）
		public float f_value = 0;								//動的データ：集計用の移動平均値
		public string s_value = string.Empty;					//動的データ：文字列

		public long recvGameUnixTime;

		public bool nameoffflag = false;

		/// <summary>
		/// Does not set log_type or the account names; RTLogManager.Add assigns log_type and a
		/// fresh log_id and fills the names from the UUIDs, so an entry is only complete after it
		/// has been added.
		/// </summary>
		public RTLogData(uint _log_id, ulong _entity_id, int _entity_type, ulong _character_id, string _character_uuid, string _target_character_uuid,
							ushort _nearcast_type, byte[] _dat, string _msg = "", string _msg_uuid = "",
							long _recvGameUnixTime = 0, RTLogCommandId _rtLogCommandId = RTLogCommandId.None,
							bool _isSystemMessage = false, SystemLogtype _systemLogtype = SystemLogtype.None,
							bool _nameoffflag = false)
		{
			log_id = _log_id;
			entity_id = _entity_id;
			entity_type = _entity_type;
			character_id = _character_id;
			character_uuid = _character_uuid;
			target_character_uuid = _target_character_uuid;
			nearcast_type = _nearcast_type;
			dat = _dat;
			msg = _msg;
			msg_uuid = _msg_uuid;
			recvGameUnixTime = _recvGameUnixTime;
			rtLogCommandId = _rtLogCommandId;
			isSystemMessage = _isSystemMessage;
			systemLogtype = _systemLogtype;
			nameoffflag = _nameoffflag;
		}

		/// <summary>
		/// Field-by-field copy used by GetRTLogData; the dat array is shared rather than
		/// duplicated, and recvGameUnixTime and nameoffflag are not copied, so they keep their
		/// default values in the copy.
		/// </summary>
		public RTLogData(RTLogData _data)
		{
			log_id = _data.log_id;
			entity_id = _data.entity_id;
			entity_type = _data.entity_type;
			character_id = _data.character_id;
			character_uuid = _data.character_uuid;
			target_character_uuid = _data.target_character_uuid;
			nearcast_type = _data.nearcast_type;
			dat = _data.dat;
			log_type = _data.log_type;
			account_name = _data.account_name;
			target_account_name = _data.target_account_name;
			msg = _data.msg;
			msg_uuid = _data.msg_uuid;
			rtLogCommandId = _data.rtLogCommandId;
			isSystemMessage = _data.isSystemMessage;
			systemLogtype = _data.systemLogtype;

    		b_value = _data.b_value;
    		i_value	= _data.i_value;
    		f_value	= _data.f_value;
    		s_value	= _data.s_value;
		}

		public void SetID(uint _id)
		{
			log_id = _id;
		}

		public uint GetID()
		{
			return log_id;
		}

		public void SetAccountName(string _account_name)
		{
			account_name = _account_name;
		}

		public string GetAccountName()
		{
			return account_name;
		}

		public void SetTargetAccountName(string _account_name)
		{
			target_account_name = _account_name;
		}

		public string GetTargetAccountName()
		{
			return target_account_name;
		}

		/// <summary>
		/// Drops the reference to the raw payload; the rest of the entry stays usable for display.
		/// </summary>
		public void ClearDat()
		{
			dat = null;
		}
	}

	/// <summary>
	/// One bucket per (eventid, areaid) pair, holding every logged entry for that area in arrival
	/// order with no size cap.
	/// </summary>
	public class RTLogLoggerMasterData
	{
		public int eventid = 0;
		public ulong areaid = 0;
		public List<RTLogLoggerData> datas = new List<RTLogLoggerData>();
	}

	/// <summary>
	/// Pairs an entry with the list type it was added under, so a reload can route it back to the
	/// same RTLogManager list.
	/// </summary>
	public class RTLogLoggerData
	{
		public RTLogType typ = 0;
		public RTLogData data = null;
	}

	/// <summary>
	/// Persistent store that remembers log entries per event area so they can be shown again when
	/// the player comes back to that area.
	/// </summary>
	public class RTLogLogger : SingletonMonoBehaviour<RTLogLogger>
	{
		// Logger

		List<RTLogLoggerMasterData> rtLogLoggers = new List<RTLogLoggerMasterData>();

		/// <summary>
		/// Returns the bucket matching the current event ID (0 when there is no ticket info) and
		/// current area ID, or null if none has been created yet; only the first match is returned.
		/// </summary>
		private RTLogLoggerMasterData GetNowRTLogLoggerMasterData()
		{
			RTLogLoggerMasterData ret = null;

			int eventid = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.eventId ?? 0;
			ulong areaid = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.id;

			for(int i = 0; i < rtLogLoggers.Count; i++)
			{
				if(rtLogLoggers[i].eventid == eventid && rtLogLoggers[i].areaid == areaid)
				{
					ret = rtLogLoggers[i];
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// チャットログの保存
		/// </summary>
		/// <param name="_typ">識別するログタイプ</param>
		/// <param name="_data">識別するログ</param>
		/// <param name="_loggerflag">ローデータから作成かどうか</param>
		public bool SaveNowEventAreaLog(RTLogType _typ, RTLogData _data, bool _loggerflag = true)
		{
			//更新処理から
			if(_loggerflag == true)
			{
				// Fresh entries are stored by reference, so the later ID and name stamping done by
				// Add also lands in the stored copy.
				RTLogLoggerMasterData rTLogLoggerMasterData = GetNowRTLogLoggerMasterData();
				if(rTLogLoggerMasterData == null)
				{
					rTLogLoggerMasterData = new RTLogLoggerMasterData();
					rTLogLoggerMasterData.eventid = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId;
					rTLogLoggerMasterData.areaid = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.id;
					rtLogLoggers.Add(rTLogLoggerMasterData);
				}

				RTLogLoggerData rtloggerdata = new RTLogLoggerData();
				rtloggerdata.typ = _typ;
				rtloggerdata.data = _data;

				rTLogLoggerMasterData.datas.Add(rtloggerdata);
			}
			else
			{
				//データに同じものがあったらリロードはしない
				foreach(RTLogData rTLogData in RTLogManager.Instance.GetRTLog(_typ))
				{
					if(rTLogData == _data)
					{
						return false;
					}
				}
			}

			// Returning true lets RTLogManager.Add carry on and store the entry.
			return true;
		}

		/// <summary>
		/// チャットログの読み込み
		/// </summary>
		public void LoadNowEventAreaLog()
		{
			// Falls back to an empty UUID if any link in the login chain is missing.
			string playerCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

			RTLogLoggerMasterData rTLogLoggerMasterData = GetNowRTLogLoggerMasterData();
			if(rTLogLoggerMasterData != null)
			{
				for(int i = 0; i < rTLogLoggerMasterData.datas.Count; i++)
				{
					// Passing false skips re-recording, so replayed entries are not filed into the
					// bucket a second time; Add still gives each of them a new log_id.
					RTLogManager.Instance.Add(rTLogLoggerMasterData.datas[i].typ, rTLogLoggerMasterData.datas[i].data, false);
				}

				// The area re-entry notice is added with the logger flag on, so it is itself
				// stored in the bucket and will be replayed on later visits along with the other
				// entries.
				RTLogManager.Instance.Add(RTLogType.Room, new RTLogData(0, 0, 0, 0, playerCharacterUuid, string.Empty, 963, null, ApplicationLanguage.Instance?.Localiz?.GetSystemText("text_system_common_areareentry") ?? "", "", SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime(), RTLogCommandId.None, true, SystemLogtype.None, true), true);

				// Scrolls the menu view to the newest entry after the replay.
				MainMenu.Instance.PileUp.OnClickToLatest();
			}
		}

		public void RTLogLoggerClear()
		{
			rtLogLoggers.Clear();
		}

		/// <summary>
		/// Creates the logger on its own GameObject that survives scene loads; returns false
		/// without doing anything when an instance already exists.
		/// </summary>
		public static bool Setup()
		{
			if(SingletonMonoBehaviour<RTLogLogger>.HasInstance) return false;

			GameObject go = new GameObject("RTLogLogger");

			if(go == null) return false;

			go.AddComponent<RTLogLogger>();
			DontDestroyOnLoad(go);

			return true;
		}
	}

	/// <summary>
	/// Owner of the four live log lists and of the add, remove and clear notifications that views
	/// subscribe to.
	/// </summary>
	public class RTLogManager : MonoBehaviour
	{
		/// <summary>
		/// Each list is created with this capacity, and Add uses the capacity as the cap.
		/// </summary>
		public const int LOG_SIZE_MAX = 100;

		/// <summary>
		/// Running counter behind log_id; pre-incremented, so the first ID handed out is 1, and as
		/// a uint it wraps back to 0 after 4294967295.
		/// </summary>
		private uint lognum = 0;			//IDが2億あたりで始まっていたので、比較演算は２変数になる

		//通常
		private List<RTLogData> rtLogs = new List<RTLogData>(LOG_SIZE_MAX);
		//（部屋）
		private List<RTLogData> rtRoomLogs = new List<RTLogData>(LOG_SIZE_MAX);
		//（ギルド）
		private List<RTLogData> rtGuildLogs = new List<RTLogData>(LOG_SIZE_MAX);
		//（プライベート）
		private List<RTLogData> rtPrivateLogs = new List<RTLogData>(LOG_SIZE_MAX);

		/// <summary>
		/// ログ追加
		/// </summary>
		/// <param name="_typ">RTLogTypの種類により、追加する場所を変更する。</param>
		/// <param name="_data">RTLogDataを参照</param>
		/// <param name="_loggerflag">ローデータから作成かどうか</param>
		public void Add(RTLogType _typ, RTLogData _data, bool _loggerflag = true)
		{
			//個人情報の保存処理からする
			if(!RTLogLogger.Instance.SaveNowEventAreaLog(_typ, _data, _loggerflag)) return;

			//手抜き版なので、存在しないnullのログは保存しない
			if(_data == null) return;

			//通し番号をつける
			_data.SetID(++lognum);
			// Recorded so the entry carries its list type; replayed entries get this from the
			// bucket's typ.
			_data.log_type = _typ;

			//get で获取之后，如果本地的好友信息改变了，这儿也不会改变了
			bool accountNameFlag = false;
			// A name already on the entry is kept; the lookup below only runs when the name is
			// empty.
			if (_data.account_name != null && _data.account_name != "")
			{
				accountNameFlag = true;
			}
			if(!string.IsNullOrEmpty(_data.character_uuid) && !accountNameFlag)
			{
				_data.SetAccountName(GetUserName(_data.character_uuid));
			}

			// The target name, unlike the sender name, is looked up and overwritten whenever a
			// target UUID is present.
			if(!string.IsNullOrEmpty(_data.target_character_uuid))
			{
				_data.SetTargetAccountName(GetUserName(_data.target_character_uuid));
			}

			//振り分け
			List<RTLogData> logs = GetRTLogToList(_typ);

			// Unknown types get a throwaway list from GetRTLogToList, so the entry is not kept
			// anywhere and AddLogCallback only logs a warning.
			if(logs != null)
			{
				//規定量超えてたら削る
				if(logs.Count >= logs.Capacity)
				{
					// Removing before adding keeps Count below Capacity, so the list never grows:
					// with 100 entries the oldest is dropped and the new one appended, leaving
					// 100.
					logs.RemoveAt(0);
				}

				logs.Add(_data);

				// Listeners are told only after the entry is in the list, so a handler reading the
				// list already sees it.
				AddLogCallback(_typ, _data);
			}


		}

		/// <summary>
		/// ログ削除
		/// </summary>
		/// <param name="_typ">RTLogTypの種類により、参照場所と削除する場所を変更する。</param>
		/// <param name="_logId">削除するログIDを参照</param>
		public void Remove(RTLogType _typ, uint _logId)
		{
			// Removes every entry with the given ID, then notifies listeners even when nothing
			// matched.
			List<RTLogData> logs = GetRTLogToList(_typ);

			logs?.RemoveAll(l => l.GetID() == _logId);

			// The remove notification has no Guild case, so removing from the guild list ends in a
			// warning and no listener is called.
			RemoveLogCallback(_typ);
		}

		/// <summary>
		/// ログ全削除
		/// </summary>
		/// <param name="_typ">RTLogTypの種類により、参照場所と削除する場所を変更する。</param>
		public void Clear(RTLogType _typ)
		{
			// Empties the list for the type; as with Remove, Guild has no clear delegate and
			// reaches the warning.
			List<RTLogData> logs = GetRTLogToList(_typ);

			logs?.Clear();

			ClearLogCallback(_typ);
		}

		/// <summary>
		/// ログの数
		/// </summary>
		/// <param name="_typ">RTLogTypの種類により、参照場所を変更する。</param>
		/// <returns>指定した_typの要素数</returns>
		public int GetRTLogCount(RTLogType _typ)
		{
			// Unknown types resolve to a new empty list, so they report 0.
			List<RTLogData> logs = GetRTLogToList(_typ);

			if(logs == null) return 0;

			return logs.Count;
		}

		/// <summary>
		/// ログの特定の要素（RTLogData）を取得
		/// </summary>
		/// <param name="_typ">RTLogTypの種類により、参照場所を変更する。</param>
		/// <param name="_idx">取得するログのリストの要素番号を参照</param>
		/// <returns>指定した_idxのリストの要素を返す。なければnullが返ってくる</returns>
		public RTLogData GetRTLogData(RTLogType _typ, int _idx)
		{
			// Returns a copy so callers can change it without touching the stored entry's fields.
			List<RTLogData> logs = GetRTLogToList(_typ);

			if(logs == null || logs.Count <= _idx) return null;

			return new RTLogData(logs[_idx]);
		}

		/// <summary>
		/// ログをまとめて全て取得
		/// </summary>
		/// <param name="_typ">RTLogTypの種類により、参照場所を変更する。</param>
		/// <returns>RTLogTypに対応した値が帰ってくる、指定した型のRTLogDataの配列。参照なのでクラス内のデータの更新には適さない</returns>
		public RTLogData[] GetRTLog(RTLogType _typ)
		{
			// The array is a snapshot of the list at this moment, but its elements are the live
			// entry objects.
			return GetRTLogToList(_typ)?.ToArray();
		}

		/// <summary>
		/// Maps a type to its list; any other value gets a warning and a new empty list, so callers
		/// never receive null from here.
		/// </summary>
		private List<RTLogData> GetRTLogToList(RTLogType _typ)
		{
			//振り分け
			if(_typ == RTLogType.Usual)
			{
				return rtLogs;
			}
			else if(_typ == RTLogType.Room)
			{
				return rtRoomLogs;
			}
			else if(_typ == RTLogType.Guild)
			{
				return rtGuildLogs;
			}
			else if(_typ == RTLogType.Private)
			{
				return rtPrivateLogs;
			}
			else
			{
				Debug.LogWarning("RTLogManager.GetRTLogToList >> the specified type cannot be use. >> RTLogType=" + _typ.ToString());
			}

			return new List<RTLogData>();
		}

		/// <summary>
		/// Log add callback
		/// </summary>
		/// <param name="_typ">RTLogType</param>
		/// <param name="_data">RTLogData</param>
		private void AddLogCallback(RTLogType _typ, RTLogData _data)
		{
			// Routes an added entry to the delegate for its type; a type with no subscriber is
			// skipped silently.
			switch(_typ)
			{
				case RTLogType.Usual:
					if(OnAddLogDeleg != null)
					{
						OnAddLogDeleg(_data);
					}
					break;

				case RTLogType.Room:
					if(OnAddRoomLogDeleg != null)
					{
						OnAddRoomLogDeleg(_data);
					}
					break;

				case RTLogType.Guild:
					if(OnAddGuildLogDeleg != null)
					{
						OnAddGuildLogDeleg(_data);
					}
					break;

				case RTLogType.Private:
					if(OnAddPrivateLogDeleg != null)
					{
						OnAddPrivateLogDeleg(_data);
					}
					break;

				default:
					Debug.LogWarning("RTLogManager.AddLogCallback >> the specified type cannot be use. >> RTLogType=" + _typ.ToString());
					break;
			}
		}

		/// <summary>
		/// Log remove callback
		/// </summary>
		/// <param name="_typ">RTLogType</param>
		private void RemoveLogCallback(RTLogType _typ)
		{
			switch(_typ)
			{
				case RTLogType.Usual:
					if(OnRemoveLogDeleg != null)
					{
						OnRemoveLogDeleg();
					}
					break;

				case RTLogType.Room:
					if(OnRemoveRoomLogDeleg != null)
					{
						OnRemoveRoomLogDeleg();
					}
					break;

				case RTLogType.Private:
					if(OnRemovePrivateLogDeleg != null)
					{
						OnRemovePrivateLogDeleg();
					}
					break;

				default:
					Debug.LogWarning("RTLogManager.RemoveLogCallback >> the specified type cannot be use. >> RTLogType=" + _typ.ToString());
					break;
			}
		}

		/// <summary>
		/// Log clear callback
		/// </summary>
		/// <param name="_typ">RTLogType</param>
		private void ClearLogCallback(RTLogType _typ)
		{
			switch(_typ)
			{
				case RTLogType.Usual:
					if(OnClearLogDeleg != null)
					{
						OnClearLogDeleg();
					}
					break;

				case RTLogType.Room:
					if(OnClearRoomLogDeleg != null)
					{
						OnClearRoomLogDeleg();
					}
					break;

				case RTLogType.Private:
					if(OnClearPrivateLogDeleg != null)
					{
						OnClearPrivateLogDeleg();
					}
					break;

				default:
					Debug.LogWarning("RTLogManager.ClearLogCallback >> the specified type cannot be use. >> RTLogType=" + _typ.ToString());
					break;
			}
		}

		/// <summary>
		/// 指定されたcharacter_uuidのユーザー名を取得
		/// </summary>
		private string GetUserName(string character_uuid)
		{
			// 指定なしで送ってきた場合は、自分キャラで送ってるので、
			// ここでは、自分のID情報を使っている
			if(character_uuid.Length > 0)
			{
				// 受け取ったUUIDがコチラのUUIDと同じ
				if(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid == character_uuid)
				{
					// 受け取ったUUIDのアカウント名を返す
					return SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountName;
				}
				else
				{
					// Searches the other avatars currently known to the avatar manager; a sender
					// who is not present gets an empty name.
					foreach(KeyValuePair<string, OtherPlayer> other in SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic)
					{
						if(other.Value != null && other.Value.SyncObj != null && other.Value.SyncObj.CharacterID == character_uuid)
						{
							// 受け取ったUUIDのcharacterNameを返す
							return other.Value.SyncObj.CharacterName;
						}
					}
				}
			}

			return "";
		}

		private void DummyEvoLog(ulong character_id, string character_uuid, MunObjSync syncObj)
		{
			// Payload layout: 64 bytes of UUID text followed by two 32-bit integers, 64 + 4 + 4 =
			// 72 bytes.
			byte[] ba = new byte[72];
			uint ofs = 0;
			MrsGen.set_str(ba, ofs, character_uuid, 64); ofs += 64;
			MrsGen.set_i32(ba, ofs, 10000); ofs += sizeof(int);
			MrsGen.set_i32(ba, ofs, 12); ofs += sizeof(int);

			RTLogData logdata = new RTLogData(0, syncObj.EntityID, (int)syncObj.EntityType, character_id, character_uuid, string.Empty, 10000, ba);
			// Sets the string slot on the sample entry.
			logdata.s_value = "スタイル";//偽装データ

			// ログ追加
			Add(RTLogType.Room, logdata);
		}
		private void DummyTipLog(ulong character_id, string character_uuid, MunObjSync syncObj)
		{
			// Fills 4 + 64 + 64 + 6 × 4 = 156 bytes; the rest of the 256-byte buffer stays zero.
			byte[] ba = new byte[256];
			uint ofs = 0;
			MrsGen.set_i32(ba, ofs, 8); ofs += sizeof(int);
			MrsGen.set_str(ba, ofs, character_uuid, 64); ofs += 64;
			MrsGen.set_str(ba, ofs, character_uuid, 64); ofs += 64;
			MrsGen.set_f32(ba, ofs, 1.0f); ofs += sizeof(float);
			MrsGen.set_f32(ba, ofs, 1.0f); ofs += sizeof(float);
			MrsGen.set_f32(ba, ofs, 1.0f); ofs += sizeof(float);
			MrsGen.set_f32(ba, ofs, 1.0f); ofs += sizeof(float);
			MrsGen.set_f32(ba, ofs, 1.0f); ofs += sizeof(float);
			MrsGen.set_f32(ba, ofs, 1.0f); ofs += sizeof(float);

			// The same UUID is used as sender and target, so Add fills both account names for it.
			RTLogData logdata = new RTLogData(0, syncObj.EntityID, (int)syncObj.EntityType, character_id, character_uuid, character_uuid, 0x03bc, ba);

			// ログ追加
			Add(RTLogType.Room, logdata);
		}
		private void DummyChatLog(ulong character_id, string character_uuid, MunObjSync syncObj)
		{
			// UTF-8 without a byte order mark, so the payload is only the encoded text.
			System.Text.UTF8Encoding utf8_encoding = new System.Text.UTF8Encoding(false);

			RTLogData log = new RTLogData(0, syncObj.EntityID, (int)syncObj.EntityType, character_id, character_uuid, string.Empty, 0x03c3, utf8_encoding?.GetBytes("チャットだよ"));

			//ログ追加
			Add(RTLogType.Room, log);
		}


		//--------------------------------------------------------------------------------

		#region シングルトン
		//シングルトン
		static RTLogManager instance_ = null;//インスタンス

		/// <summary>
		/// The manager is kept across scene changes only once Start has run on it.
		/// </summary>
		void Start()
		{
			// シーン切り替えで削除されない。
			DontDestroyOnLoad(this);
		}

		/// <summary>
		/// Lazy access: reuses a found or earlier instance, otherwise creates one on a new
		/// GameObject, so reading Instance never returns null.
		/// </summary>
		public static RTLogManager Instance
		{
			get
			{
				// インスタンスを探す
				if(instance_ == null)
				{
					instance_ = FindObjectOfType(typeof(RTLogManager)) as RTLogManager;

					// それでも見つからなかったら生成する
					if(instance_ == null)
					{
						var go = new GameObject("__RTLogManager");
						instance_ = go.AddComponent<RTLogManager>();
					}
				}
				return instance_;
			}
		}

		/// <summary>
		/// Checks for an instance without creating one, unlike Instance.
		/// </summary>
		public static bool isNull
		{
			get { return instance_ == null; }
		}

		#endregion

		/// <summary>
		/// Per-type subscribers; Add passes the new entry, while remove and clear notifications
		/// carry no arguments.
		/// </summary>
		public Action<RTLogData>	OnAddLogDeleg;
		public Action<RTLogData>	OnAddRoomLogDeleg;
		public Action<RTLogData>	OnAddGuildLogDeleg;
		public Action<RTLogData>	OnAddPrivateLogDeleg;

		public Action				OnRemoveLogDeleg;
		public Action				OnRemoveRoomLogDeleg;
		public Action				OnRemovePrivateLogDeleg;

		public Action				OnClearLogDeleg;
		public Action				OnClearRoomLogDeleg;
		public Action				OnClearPrivateLogDeleg;

		#region RTLog Command Check
		/// <summary>
		/// Detects a leading broadcast command, compared case-insensitively, and strips it from the
		/// text. The notoast forms are tested first because they also begin with the plain prefix:
		/// "/ALL notoast hi" gives All, outText "hi" and noToastCheck true, while "/all hi" is
		/// shorter than the 13-character notoast prefix, matches only "/all ", gives "hi" and sets
		/// noToastCheck false. Text with no command returns None, keeps the text and leaves
		/// noToastCheck unchanged.
		/// </summary>
		public RTLogCommandId GetRTLogCommandId(string character_uuid, string text, out string outText)
		{
			RTLogCommandId retFlag = RTLogCommandId.None;
			SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(character_uuid);
			outText = text;

			string command_all		= "/all ";
			string command_eventall	= "/eventall ";

			string command_all_notoast		= "/all notoast ";
			string command_eventall_notoast	= "/eventall notoast ";

			string com_all = "";
			string com_eventall = "";

			string com_all_notoast = "";
			string com_eventall_notoast = "";

			// /allが含まれているかを確認
			if(!String.IsNullOrEmpty(text) && command_all_notoast.Length <= text.Length)		com_all_notoast = text.Substring(0, command_all_notoast.Length).ToLower();
			if(!String.IsNullOrEmpty(text) && command_eventall_notoast.Length <= text.Length)	com_eventall_notoast = text.Substring(0, command_eventall_notoast.Length).ToLower();

			if(!String.IsNullOrEmpty(text) && command_all.Length <= text.Length)				com_all = text.Substring(0, command_all.Length).ToLower();
			if(!String.IsNullOrEmpty(text) && command_eventall.Length <= text.Length)			com_eventall = text.Substring(0, command_eventall.Length).ToLower();

			// コマンド時 文頭からコマンドを削除
			if(com_all_notoast == command_all_notoast)
			{
				retFlag = RTLogCommandId.All;
				// Only the command prefix is lowercased for the test; the remaining text keeps its
				// original case.
				outText = text.Substring(command_all_notoast.Length);

				SingletonMonoBehaviour<AttentionManager>.Instance.noToastCheck = true;
			}
			else if(com_eventall_notoast == command_eventall_notoast)
			{
				retFlag = RTLogCommandId.All;
				outText = text.Substring(command_eventall_notoast.Length);

				SingletonMonoBehaviour<AttentionManager>.Instance.noToastCheck = true;
			}
			else if(com_all == command_all)
			{
				retFlag = RTLogCommandId.All;
				outText = text.Substring(command_all.Length);

				SingletonMonoBehaviour<AttentionManager>.Instance.noToastCheck = false;
			}
			else if(com_eventall == command_eventall)
			{
				retFlag = RTLogCommandId.All;
				outText = text.Substring(command_eventall.Length);

				SingletonMonoBehaviour<AttentionManager>.Instance.noToastCheck = false;
			}

			return retFlag;
		}

		/// <summary>
		/// ログコメント表示名の取得
		/// </summary>
		public string GetLogCommentName(UiRTLogNodeData logNodeData)
		{
			// Broadcast entries show the local player's room user name after the "ToAll" label;
			// every other entry shows the node's account name.
			string retStr = "";

			if(logNodeData.dat_.rtLogCommandId == RTLogCommandId.All)
			{
				RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
				retStr = string.Format("ToAll → {0}", roomUserinfo?.name ?? "");
			}
			else
			{
				retStr = logNodeData.account_name;
			}

			return retStr;
		}

		/// <summary>
		/// ログコメント表示名の取得
		/// </summary>
		public string GetLogCommentName(RTLogCommandId rtLogCommandId)
		{
			// Returns the "ToAll" label only for broadcast commands and an empty string for
			// anything else.
			string retStr = "";

			if(rtLogCommandId == RTLogCommandId.All)
			{
				RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
				retStr = string.Format("ToAll → {0}", roomUserinfo?.name ?? "");
			}

			return retStr;
		}
		#endregion
	}

	/// <summary>
	/// One bucket per (eventid, areaid) pair holding a record for each private chat peer.
	/// </summary>
	public class RTPrivateLogLoggerMasterData
	{
		public int eventid = 0;
		public ulong areaid = 0;
		public List<RTPrivateUserLogLoggerData> datas = new List<RTPrivateUserLogLoggerData>();
	}

	/// <summary>
	/// A peer and that peer's logged messages, in the order they were saved.
	/// </summary>
	public class RTPrivateUserLogLoggerData
	{
		public string uuid = "";
		public string username = "";
		public List<RTPrivateLogLoggerData> logdatas = new List<RTPrivateLogLoggerData>();
	}

	/// <summary>
	/// One saved private message; unreadflag starts true and is cleared by
	/// ReadSaveRTPrivateLogLoggerData.
	/// </summary>
	public class RTPrivateLogLoggerData
	{
		public bool sysmsgflag = false;
		public string msg_uuid = "";
		public string senduuid = "";
		public string sendname = "";
		public string receiveuuid = "";
		public string receivename = "";
		public string msg = "";
		public string unixtime = "";
		public bool unreadflag = true;
	}

	public class RTPrivateLogLogger : SingletonMonoBehaviour<RTPrivateLogLogger>
	{
		// Logger

		List<RTPrivateLogLoggerMasterData> rtPrivateLogLoggers = new List<RTPrivateLogLoggerMasterData>();

		/// <summary>
		/// Same event and area lookup as the public logger, over the private buckets.
		/// </summary>
		private RTPrivateLogLoggerMasterData GetNowRTPrivateLogLoggerMasterData()
		{
			RTPrivateLogLoggerMasterData ret = null;

			int eventid = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.eventId ?? 0;
			ulong areaid = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.id;

			for(int i = 0; i < rtPrivateLogLoggers.Count; i++)
			{
				if(rtPrivateLogLoggers[i].eventid == eventid && rtPrivateLogLoggers[i].areaid == areaid)
				{
					ret = rtPrivateLogLoggers[i];
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the live message list of the peer with the given UUID, or null when the bucket
		/// or peer is missing, so callers can add to it directly.
		/// </summary>
		private List<RTPrivateLogLoggerData> GetRTPrivateLogLoggerDataList(List<RTPrivateUserLogLoggerData> _datas, string _tguuid)
		{
			List<RTPrivateLogLoggerData> ret= null;

			if(_datas != null)
			{
				for(int i = 0; i < _datas.Count; i++)
				{
					if(_datas[i].uuid == _tguuid)
					{
						ret = _datas[i].logdatas;
						break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// チャットログの保存
		/// </summary>
		/// <param name="_uuid">識別する</param>
		/// <param name="_username">ユーザー名</param>
		public bool SaveNowEventAreaPrivateUserLog(string _uuid, string _username, bool _loggerflag = true)
		{
			//更新処理から
			if(_loggerflag == true)
			{
				// A peer has to be registered here before SaveRTPrivateLogLoggerData can store any
				// message with them.
				RTPrivateLogLoggerMasterData rTPrivateLogLoggerMasterData = GetNowRTPrivateLogLoggerMasterData();
				if(rTPrivateLogLoggerMasterData == null)
				{
					rTPrivateLogLoggerMasterData = new RTPrivateLogLoggerMasterData();
					rTPrivateLogLoggerMasterData.eventid = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId;
					rTPrivateLogLoggerMasterData.areaid = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.id;
					rtPrivateLogLoggers.Add(rTPrivateLogLoggerMasterData);
				}

				RTPrivateUserLogLoggerData rtprivateuserloggerdata = new RTPrivateUserLogLoggerData();
				rtprivateuserloggerdata.uuid = _uuid;
				rtprivateuserloggerdata.username = _username;

				for(int i = 0; i < rTPrivateLogLoggerMasterData.datas.Count; i++)
				{
					// A known peer only has its name refreshed and the call returns false; a new
					// peer is appended and true is returned. With the logger flag off nothing is
					// stored and true is returned.
					if(rTPrivateLogLoggerMasterData.datas[i].uuid == rtprivateuserloggerdata.uuid)
					{
						rTPrivateLogLoggerMasterData.datas[i].username = rtprivateuserloggerdata.username;

						return false;
					}
				}

				rTPrivateLogLoggerMasterData.datas.Add(rtprivateuserloggerdata);
			}

			return true;
		}

		public void LoadNowEventAreaPrivateLog()
		{
			RTPrivateLogLoggerMasterData rTPrivateLogLoggerMasterData = GetNowRTPrivateLogLoggerMasterData();
			if(rTPrivateLogLoggerMasterData != null)
			{
				for(int i = 0; i < rTPrivateLogLoggerMasterData.datas.Count; i++)
				{
					// For each stored peer this reopens the chat without logging, replays its
					// messages into the chat log UI, then sends the area re-entry text to that
					// peer.
					SingletonMonoBehaviour<PrivateTextChatManager>.Instance.CommonAccept(rTPrivateLogLoggerMasterData.datas[i].uuid, rTPrivateLogLoggerMasterData.datas[i].username, false);

					LoadRTPrivateLogLoggerData(rTPrivateLogLoggerMasterData?.datas[i]?.logdatas);

					SingletonMonoBehaviour<AnimationEventManager>.Instance.nodeTextChatInput.SendPrivateTextChat(ApplicationLanguage.Instance?.Localiz?.GetSystemText("text_system_common_areareentry") ?? "", rTPrivateLogLoggerMasterData.datas[i].uuid, true);
				}
			}
		}

		public bool SaveRTPrivateLogLoggerData(string _myuuid, string _msg_uuid, string _senduuid, string _sendname, string _receiveuuid, string _receivename, string _msg, string _unixtime, bool _loggerflag = true, bool _sysmsgflag = false)
		{
			if(_loggerflag)
			{
				List<RTPrivateUserLogLoggerData> rTPrivateUserLogLoggerDatas = GetNowRTPrivateLogLoggerMasterData()?.datas;

				// The peer is whichever side is not the local player: if A sends to B with A as
				// the local UUID, the messages are filed under B. If neither side is the local
				// player the key stays empty.
				string tguuid = "";
				if(_senduuid == _myuuid)
				{
					tguuid = _receiveuuid;
				}
				else if(_receiveuuid == _myuuid)
				{
					tguuid = _senduuid;
				}

				List<RTPrivateLogLoggerData> logrtdatas = GetRTPrivateLogLoggerDataList(rTPrivateUserLogLoggerDatas, tguuid);

				bool isNewlog = true;
				if(logrtdatas != null)
				{
					for(int i = 0; i < logrtdatas.Count; i++)
					{
						if(logrtdatas[i].msg_uuid == _msg_uuid)
						{
							isNewlog = false;
							break;
						}
					}
				}
				else
				{
					// With no registered peer the message is not stored, since there is no list to
					// put it in.
					isNewlog = false;
				}

				if(isNewlog)
				{
					RTPrivateLogLoggerData rtloggerdata = new RTPrivateLogLoggerData();
					rtloggerdata.msg_uuid = _msg_uuid;
					rtloggerdata.senduuid = _senduuid;
					rtloggerdata.sendname = _sendname;
					rtloggerdata.receiveuuid = _receiveuuid;
					rtloggerdata.receivename = _receivename;
					rtloggerdata.msg = _msg;
					rtloggerdata.unixtime = _unixtime;
					rtloggerdata.sysmsgflag = _sysmsgflag;

					logrtdatas.Add(rtloggerdata);
				}
			}
			else
			{
				// Reload path: refuses a message whose UUID is already shown in the private chat
				// log UI, so replays add no duplicates.
				List<NodeElement> loglist = SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.getLogObjList;
				for(int i = 0; i < loglist.Count; i++)
				{
					if(loglist[i].msgUUID == _msg_uuid)
					{
						return false;
					}
				}
			}

			return true;
		}

		private void LoadRTPrivateLogLoggerData(List<RTPrivateLogLoggerData> _rtprivateuserlogloggerdata)
		{
			if(_rtprivateuserlogloggerdata == null || _rtprivateuserlogloggerdata.Count <= 0)
			{
				return;
			}

			for(int i = 0; i < _rtprivateuserlogloggerdata.Count; i++)
			{
				// Passes each stored message with its unread state to the private chat log UI; the
				// false argument matches the non-logging path used on reload.
				RTPrivateLogLoggerData data = _rtprivateuserlogloggerdata[i] ?? null;

				if(data != null)
				{
					SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.LogSet(data.msg_uuid, data.senduuid, data.sendname, data.receiveuuid, data.receivename, data.msg, data.unixtime, data.unreadflag, false, data.sysmsgflag);
				}
			}
		}

		/// <summary>
		/// Marks a peer's unread messages as read: every one when no message UUID is given,
		/// otherwise only the matching message.
		/// </summary>
		public void ReadSaveRTPrivateLogLoggerData(string _tguuid, string _msguuid = "")
		{
			List<RTPrivateUserLogLoggerData> rTPrivateUserLogLoggerDatas = GetNowRTPrivateLogLoggerMasterData()?.datas;

			List<RTPrivateLogLoggerData> logrtdatas = GetRTPrivateLogLoggerDataList(rTPrivateUserLogLoggerDatas, _tguuid);

			if(logrtdatas != null)
			{
				for(int i = 0; i < logrtdatas.Count; i++)
				{
						//null check !!!!!
						if(logrtdatas[i] != null)
						{
							if(logrtdatas[i].unreadflag == true)
							{
								if(string.IsNullOrEmpty(_msguuid) || _msguuid == logrtdatas[i].msg_uuid)
								{
									logrtdatas[i].unreadflag = false;
								}
							}
						}
				}
			}
		}

		/// <summary>
		/// Forgets every private bucket; the public logger is cleared separately.
		/// </summary>
		public void RTPrivateLogLoggerClear()
		{
			rtPrivateLogLoggers.Clear();
		}

		/// <summary>
		/// Same single-instance, persistent setup as RTLogLogger.Setup.
		/// </summary>
		public static bool Setup()
		{
			if(SingletonMonoBehaviour<RTPrivateLogLogger>.HasInstance) return false;

			GameObject go = new GameObject("RTPrivateLogLogger");

			if(go == null) return false;

			go.AddComponent<RTPrivateLogLogger>();
			DontDestroyOnLoad(go);

			return true;
		}
	}
}

/*
 * Holds the signed-in user's client-side state: block, friend and favorite character maps keyed by
 * character uuid, the joined room and its password, login data, the avatar in use, device
 * credentials and external-login records. The avatar trial flow copies DefaultInfo into a backup
 * with TryalAvatarInfo, then either restores it with RestoreNowDefaultAvatarInfo or discards it
 * with ClearTryalAvatarInfo. Device uuid and password are loaded lazily from environment save data
 * the first time DeviceInfo is read. GetMyStatus sends a profile/detail request for the logged-in
 * character.
 */
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.Avatar
{
	//=========================================================================
	//---------------------------------------
	/// <summary>
	/// ユーザー情報
	/// </summary>
	public class UserInfomation
	{
		//-----------------------------------------------------
		//-----------------------------------------------------

		/// <summary>
		/// ブロックリストのキャラIDリスト
		/// </summary>
		public Dictionary<string, CharacterData> BlockUserDic { get { return blockUserDic; } }

		/// <summary> タイトルで取ってきたフレンドリスト </summary>
		public Dictionary<string, CharacterData> FriendUserDic { get { return frinedUserDic; } set { frinedUserDic = value; } }

		/// <summary> タイトルで取ってきたお気に入りリスト </summary>
		public Dictionary<string, CharacterData> FavoriteUserDic { get { return favoriteUserDic; } set { favoriteUserDic = value; } }

		/// <summary>
		/// フレンド申請の数
		/// </summary>
		public int FriendRequestCount { set; get; }

		/// <summary>
		/// InvisibleAvatarかどうか
		/// </summary>
		public bool InvisibleAvatar { set; get; }

		//Billingモード用
		public bool IsPicked;
		/// <summary> 請求金額 </summary>
		public int BillingAmount { set; get; }
		/// <summary> 請求制限額 </summary>
		public int BillingLimit { set; get; }

		//-----------------------------------------------------
		//-----------------------------------------------------


		public const string InvisibleAvatarbinaryCode = "avt_99999999-9999-9999-9999-999999999999";
		public const string DefaultAvatarCustombinaryCode = "DefaultAvatarCustom";

		public string hhidState;
		public string hhidHash;


		/// <summary>
		/// ブロックリストへ登録
		/// </summary>
		/// <param name="user"></param>
		public void AddBlockUser(CharacterData user)
		{

			// Dictionary.Add throws on a character uuid that is already blocked, and in that case
			// the removal from the other-avatar list below does not run.
			blockUserDic.Add(user.characterUuid, user);

			// Drops the blocked character from the avatars currently tracked, so blocking takes
			// effect right away rather than only for later arrivals.
			OtherAvatarManager.Instance.OtherList.RemoveUser(user.characterUuid);
		}
		/// <summary>
		/// ブロックリストから削除
		/// </summary>
		/// <param name="user"></param>
		public void RemoveBlockUser(CharacterData user)
		{
			// Removing a uuid that is not in the map leaves it unchanged.
			blockUserDic.Remove(user.characterUuid);
		}
		/// <summary>
		/// ブロックしているか判定
		/// </summary>
		/// <param name="uuid"></param>
		public bool CheckBlockList(string uuid)
		{
			// The guard keeps a null uuid away from ContainsKey, which would throw; null and empty
			// strings both count as not blocked.
			if (!string.IsNullOrEmpty(uuid))
			{
				if (blockUserDic.ContainsKey(uuid))
					return true;
			}

			return false;
		}

		//自分のプロフィール詳細を取得します
		public void GetMyStatus(Action success = null)
		{
			//ユーザー情報取得
			if (UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid == null ||
				UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid == "")
			{
				// Without a character uuid there is nothing to ask for, so no request is sent and
				// success is never invoked.
				return;
			}

			var req = ProfileDetailContainer.GetRequestData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
			WebRequestManager.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, (WWWForm)req, async () =>
			{
				// The response is parsed before the callback runs, so success sees the updated
				// profile data.
				ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);
				success?.Invoke();
			});
		}

		public bool IsCast(ulong userID)
		{
			// True only when userID is positive, the room has a non-null owner list, and the id
			// matches either the room's characterId or one of its owner ids; for example, 0 always
			// gives false, and a null owner list gives false even when characterId matches.
			return userID > 0 &&				
					JoinRoomInfo.ownerCharacterIds != null &&
					((JoinRoomInfo.characterId == (int)userID) ||
					 (JoinRoomInfo.ownerCharacterIds.Any(c => c == (int)userID)));	
		}


		//-----------------------------------
		/// <summary>
		/// 接続ルームの情報
		/// </summary>
		public RoomInfo JoinRoomInfo
		{
			get
			{
				return _JoinRoomInfo;
			}
			private set
			{
				_JoinRoomInfo = value;
			}
		}
		/// <summary>
		/// 接続ルームのパスワード
		/// </summary>
		public string RoomPassword
		{
			get
			{
				return _RoomPassword;
			}
			private set
			{
				_RoomPassword = value;
			}
		}
		/// <summary>
		/// ログイン情報
		/// </summary>
		public LoginInfomation LoginInfo
		{
			get
			{
				return _LoginInfo;
			}
			private set
			{
				_LoginInfo = value;
			}
		}
		/// <summary>
		/// 現在使用中アバター
		/// </summary>
		public DefaultInfo DefaultInfo
		{
			get
			{
				return _UsedInfo;
			}
			private set
			{
				_UsedInfo = value;
			}
		}

		/// <summary>アバター試用時、元のアバター情報をバックアップして上書きする</summary>
		public void TryalAvatarInfo(AvatarInfo newinfo)
		{
			if (newinfo != null)
			{
				// The three fields are copied into the backup, so a second call before a restore
				// replaces the backup with whatever DefaultInfo holds at that moment.
				backupDefaultInfo.OriginalAvatarInfo = DefaultInfo.OriginalAvatarInfo;
				backupDefaultInfo.DefaultAvatarContainerData = DefaultInfo.DefaultAvatarContainerData;
				backupDefaultInfo.DefaultRoomInfo = DefaultInfo.DefaultRoomInfo;
				DefaultInfo.OriginalAvatarInfo = newinfo;
				// The container data is cleared so the trial avatar is used on its own;
				// DefaultRoomInfo is left as it is.
				DefaultInfo.DefaultAvatarContainerData = null;
			}
		}

		/// <summary>アバター試用時、使用する元のアバター情報を返却する</summary>
		public bool RestoreNowDefaultAvatarInfo(out string code, out int version)
		{
			bool ret = false;
			// Outputs start as "" and 0, and they stay that way when no backup exists or when only
			// container data was backed up.
			code = "";
			version = 0;

			// Restores only when a backup was taken.
			if (backupDefaultInfo.OriginalAvatarInfo != null || backupDefaultInfo.DefaultAvatarContainerData != null)
			{
				if (backupDefaultInfo.OriginalAvatarInfo != null)
				{
					// For example, a backed-up avatar with binaryVersion 3 gives version 3 and its
					// binaryCode, and the method returns true.
					code = backupDefaultInfo.OriginalAvatarInfo.binaryCode;
					version = backupDefaultInfo.OriginalAvatarInfo.binaryVersion;
				}
				//情報をセットする
				DefaultInfo.OriginalAvatarInfo = backupDefaultInfo.OriginalAvatarInfo;
				DefaultInfo.DefaultAvatarContainerData = backupDefaultInfo.DefaultAvatarContainerData;
				DefaultInfo.DefaultRoomInfo = backupDefaultInfo.DefaultRoomInfo;
				ret = true;
			}

			//バックアップ情報のクリア
			backupDefaultInfo.OriginalAvatarInfo = null;
			// The backup is cleared on both paths, so a second call returns false and changes
			// nothing.
			backupDefaultInfo.DefaultAvatarContainerData = null;
			backupDefaultInfo.DefaultRoomInfo = null;

			return ret;
		}

		/// <summary> アバター試用時のバックアップ情報のクリア </summary>
		public void ClearTryalAvatarInfo()
		{
			// Discards the backup without restoring it, which leaves the trial avatar in
			// DefaultInfo.
			backupDefaultInfo.OriginalAvatarInfo = null;
			backupDefaultInfo.DefaultAvatarContainerData = null;
			backupDefaultInfo.DefaultRoomInfo = null;
		}

		//	 setter --------------------------
		public void SetJoinRoomInfo(RoomInfo info, string password = null)
		{
			_JoinRoomInfo = info;
			// Because password defaults to null, calling with only a room clears any password
			// stored earlier.
			_RoomPassword = password;
		}

		/// <summary>
		/// デバイス情報
		/// </summary>
		public DeviceData DeviceInfo
		{
			get
			{
				// The first read loads saved credentials or creates new ones through GetData;
				// later reads return the same object without touching storage.
				return deviceData.GetData();
			}
			private set
			{
				deviceData = value;
			}
		}
		/// <summary>
		/// 外部サイトログインの情報
		/// </summary>
		/// <param name="socialType"></param>
		public SocialLinkLoginData GetSocialLinkLoginData(string socialType)
		{

			// The entry is created on first request, and its constructor reads the stored social
			// id.
			if (!socialLinkLogins.ContainsKey(socialType))
			{
				socialLinkLogins.Add(socialType, new SocialLinkLoginData(socialType));
			}
			// Every call marks the entry as login-enabled, including calls for entries that
			// already exist.
			socialLinkLogins[socialType].loginEnable = true;
			return socialLinkLogins[socialType];
		}

		public SocialLinkLoginData HasSosialAccount()
		{
			foreach (var account in socialLinkLogins)
			{
				// Returns the first entry in the dictionary's enumeration order, or null when no
				// social type has been requested yet.
				return account.Value;
			}

			return null;
		}

		//	 setter --------------------------

		/// <summary>
		/// ログイン情報のセット
		/// </summary>
		/// <param name="data"></param>
		public void SetLoginData(LoginInfomation data)
		{
			LoginInfo = data;
		}

		/// <summary>ミュート状態を記憶しておく</summary>
		public void SaveMicSetting(bool isOn)
		{
			int mic = isOn ? 1 : 0;
			// The value is keyed per character uuid and flushed at once, so each character keeps
			// its own mic state.
			SaveDataManager.SetInt_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "DeltaMic", mic);
			SaveDataManager.Save_UserData();
		}
		/// <summary>ミュート状態を記憶しておく</summary>
		public bool LoadMicSetting()
		{
			// Reads the same key through the bool getter with true as the default, so the mic
			// counts as on until a setting has been saved.
			return SaveDataManager.GetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "DeltaMic", true);
		}

		/// <summary>
		/// 設定
		/// </summary>
		/// <param name="info"></param>
		public void SetDefaultRoomInfo(RoomInfo info)
		{
			DefaultInfo.DefaultRoomInfo = info;
		}
		/// <summary>
		/// 設定
		/// </summary>
		/// <param name="info"></param>
		public void SetOriginalAvatarInfo(AvatarInfo info)
		{
			DefaultInfo.OriginalAvatarInfo = info;
		}
		/// <summary>
		/// 設定
		/// </summary>
		/// <param name="data"></param>
		public void SetDefaultAvatarContainerData(DefaultAvatarContainer.Data data)
		{
			DefaultInfo.DefaultAvatarContainerData = data;
		}

		private Dictionary<string, CharacterData> blockUserDic = new Dictionary<string, CharacterData>();
		private Dictionary<string, CharacterData> frinedUserDic = new Dictionary<string, CharacterData>();
		private Dictionary<string, CharacterData> favoriteUserDic = new Dictionary<string, CharacterData>();
		private RoomInfo _JoinRoomInfo = new RoomInfo();
		private string _RoomPassword;
		private LoginInfomation _LoginInfo = new LoginInfomation();
		private DefaultInfo _UsedInfo = new DefaultInfo();
		/// <summary>
		/// Holds the pre-trial avatar values; it counts as holding a backup only while
		/// OriginalAvatarInfo or DefaultAvatarContainerData is non-null.
		/// </summary>
		private DefaultInfo backupDefaultInfo = new DefaultInfo();
		private DeviceData deviceData = new DeviceData();

		public LinkLoginData linkLoginData = new LinkLoginData();
		private Dictionary<string, SocialLinkLoginData> socialLinkLogins = new Dictionary<string, SocialLinkLoginData>();

		/// <summary>
		/// デバイス識別データ管理クラス
		/// </summary>
		public class DeviceData
		{
			public bool load = false;
			public bool newUuid = false;
			public string uuid = "";
			public string password = "";
			public string location = "JP";


			/// <summary>
			/// 初期化
			/// </summary>
			public void Initialize()
			{
				// Resetting load makes the next GetData read storage again.
				load = false;
				newUuid = false;
				uuid = "";
				password = "";
				location = "JP";
			}

			/// <summary>
			/// uuidをセット
			/// </summary>
			public void SetUuid()
			{
				// The "N" format produces 32 hex digits without hyphens, giving a fresh uuid and
				// an independent password.
				uuid = Guid.NewGuid().ToString("N");
				password = Guid.NewGuid().ToString("N");
			}

			/// <summary>
			/// デバイス情報取得
			/// </summary>
			public DeviceData GetData()
			{
				// The load flag limits storage reads to one, so newUuid stays true only on the
				// object that generated the values.
				if (!load)
				{
					LoadPrefs();
					//uuidが読み込めなったら、新規作成
					if ("" == uuid)
					{
						SetUuid();
						// The new values are not written here; SavePrefs must be called for them
						// to persist.
						newUuid = true;
					}

				}
				return this;
			}

			private void LoadPrefs()
			{
				// The keys include accountRegistrationMode, so each registration mode keeps its
				// own uuid and password.
				uuid = SaveDataManager.GetString_Environment(string.Format("Delta_DeviceUUID_{0}", DeviceTypeManager.Instance.accountRegistrationMode), string.Empty);
				password = SaveDataManager.GetString_Environment(string.Format("Delta_DevicePassword_{0}", DeviceTypeManager.Instance.accountRegistrationMode), string.Empty);
				load = true;
			}

			public void SavePrefs()
			{
				SaveDataManager.SetString_Environment(string.Format("Delta_DeviceUUID_{0}", DeviceTypeManager.Instance.accountRegistrationMode), uuid);
				SaveDataManager.SetString_Environment(string.Format("Delta_DevicePassword_{0}", DeviceTypeManager.Instance.accountRegistrationMode), password);
				SaveDataManager.Save_Environment();
			}

			/// <summary>
			/// PCなどデバイスなしの場合、uuidとパスワードを固定
			/// </summary>
			public void SetUuidByValue(string value = "")
			{
				// Setting load stops GetData from overwriting these values with stored ones or
				// with new GUIDs, even when value is empty.
				newUuid = true;
				load = true;
				uuid = value;
				password = value;
			}

		}


		/// <summary>
		/// 外部サイトログイン管理データ
		/// </summary>
		public class LinkLoginData
		{
			public bool isSave = false;
			public string accountName;
			public string accountPassword;

			public LinkLoginData()
			{
				// Reads the saved flag and account name at construction, so the instance starts
				// out holding the stored choice.
				isSave = SaveDataManager.GetBool_Environment("DeltaLinkLoginSave", false);
				accountName = SaveDataManager.GetString_Environment("DeltaAccountName", string.Empty);
			}

			public void Save()
			{
				SaveDataManager.SetBool_Environment("DeltaLinkLoginSave", isSave);

				if (isSave)
				{
					SaveDataManager.SetString_Environment("DeltaAccountName", accountName);
				}
				else
				{
					// When saving is turned off, the stored account name is deleted rather than
					// left behind.
					SaveDataManager.DeleteKey_Environment("DeltaAccountName");
				}

				SaveDataManager.Save_Environment();
			}
		}

		public class SocialLinkLoginData
		{
			public string socialType;
			public string socialId;
			/// <summary>
			/// Set to true by GetSocialLinkLoginData whenever the entry is requested.
			/// </summary>
			public bool loginEnable = false;
			public bool isLinked = false;
			public string state;
			public string hash;

			public SocialLinkLoginData(string socialType)
			{
				this.socialType = socialType;
				// Read from environment storage, where Save writes it.
				socialId = SaveDataManager.GetString_Environment(string.Format("Delta_Social_Account_{0}", this.socialType), string.Empty);
			}

			public void Save()
			{
				// Written to environment storage without the character id, where the constructor
				// reads it.
				SaveDataManager.SetString_Environment(string.Format("Delta_Social_Account_{0}", socialType), socialId);
				SaveDataManager.Save_Environment();
			}
		}
	}

	/// <summary>
	/// 使用中のアバター情報
	/// </summary>
	public class DefaultInfo
	{
		/// <summary>
		/// These two fields start as null, and TryalAvatarInfo and RestoreNowDefaultAvatarInfo may
		/// set them to null again later.
		/// </summary>
		public AvatarInfo OriginalAvatarInfo = null;
		public DefaultAvatarContainer.Data DefaultAvatarContainerData = null;
		public RoomInfo DefaultRoomInfo = new RoomInfo();
	}

	/// <summary>
	/// ログイン情報
	/// </summary>
	public class LoginInfomation : LoginData
	{
		public string accessHost;
		public string accessPort;
		public string accessWsHost;

		// 現在使用しているセーブデータスロット番号
		// クラウドセーブ用
		public int saveDataSlotNum = 0;
	}

}

/*
 * A static front end over one MrsClient and an optional MrsManager scene component. The static
 * constructor creates the client and hands it to MrsPrefabGenerator; the manager exists only after
 * CreateMrsManager. Most operations log an error and return false or null when the client or
 * manager is missing. Sending operations then also require a connection or a joined room before
 * forwarding to the client, and instantiate and destroy calls delegate to MrsPrefabGenerator.
 * PlayerList and OtherPlayerList refill one shared static list, so each read overwrites the list
 * returned by the previous read of either property.
 */
using System.Collections.Generic;
using UnityEngine;
using Theater.Networking.Internal;

namespace Theater
{
	public class MrsNetworkCore
	{
		/// <summary>
		/// Set once by Initialize from the static constructor; nothing shown here resets it to
		/// null.
		/// </summary>
		private static MrsClient s_client = null;
		/// <summary>
		/// Assigned only by CreateMrsManager and cleared by DeleteMrsManager; while it is null,
		/// connect, join, send and instantiate calls refuse to run.
		/// </summary>
		private static MrsManager s_mrsManager = null;

		public static bool IsConnected
		{
			get
			{
				if (s_client == null) return false;
				return s_client.IsConnected;
			}
		}
		public static bool IsInRoom
		{
			get
			{
				if (s_client == null) return false;
				return s_client.IsInRoom;
			}
		}
		public static bool IsHost
				{
			get
			{
				if (s_client == null) return false;
				return s_client.IsHost;
			}
		}
		public static MrsNetworkPlayer Host
		{
			// Resolves the room's OwnerID against the current player list; gives null outside a
			// room, for owner ID 0, or when no listed player has that ID.
			get { return Room == null ? null : GetPlayerWithId(Room.OwnerID); }
		}
		
		/// <summary>
		/// Linear search that treats ID 0 as "no player"; reading PlayerList here refills the
		/// shared list, replacing any list a caller got earlier.
		/// </summary>
		private static MrsNetworkPlayer GetPlayerWithId(uint number)
		{
			if (number == 0) return null;
			if (PlayerList == null || PlayerList.Count == 0) return null;
			foreach ( MrsNetworkPlayer p in PlayerList )
				{
				if (p != null && p.ID == number) return p;
			}
			return null;
		}
		public static MrsNetworkPlayer Player
		{
			get { return s_client?.Player; }
		}
		/// <summary>
		/// Single buffer behind both PlayerList and OtherPlayerList; callers that need to keep a
		/// result must copy it before the next read of either property.
		/// </summary>
		private static List<MrsNetworkPlayer> s_playerList = new List<MrsNetworkPlayer>();

		public static List<MrsNetworkPlayer> PlayerList
		{
			get
			{
				// Cleared first so the list holds only what the client reports now, not players
				// left over from the previous read.
				s_playerList.Clear();
				GetPlayerList(s_playerList);
				return s_playerList;
			}
		}
		public static List<MrsNetworkPlayer> OtherPlayerList
		{
			get
			{
				s_playerList.Clear();
				GetOtherPlayerList(s_playerList);
				return s_playerList;
			}
		}
		public static MrsNetworkRoom Room
		{
			get { return s_client?.Room; }
		}
		public static List<MrsNetworkRoom> RoomList
		{
			get { return s_client?.RoomList; }
		}
		public static int SendRate
		{
			get
			{
				// Converts the manager's interval in seconds into sends per second, truncated to
				// int: 0.05 gives 20, 0.03 gives 33. Returns 0 when there is no manager or the
				// interval is 0.
				return (s_mrsManager == null || s_mrsManager.SendInterval == 0) ? 0 : (int)(1f / s_mrsManager.SendInterval);
			}
			set
			{
				// Ignored while no manager exists, so a rate set before CreateMrsManager is lost;
				// a value of 20 stores an interval of 0.05 seconds.
				if (s_mrsManager != null)
				{
					s_mrsManager.SendInterval = 1f / value;
				}
			}
		}

		public static IMrsObjectPool ObjectPool
		{
			get
			{
				return MrsPrefabGenerator.ObjectPool;
			}

			set
			{
				// Assigning null restores the generator's default pool instead of storing null.
				if (value != null)
				{
					MrsPrefabGenerator.ObjectPool = value;
				}
				else
				{
					MrsPrefabGenerator.ObjectPool = MrsPrefabGenerator.DefaultObjectPool;
				}
			}
		}
		public static Mrs.MrsLogLevel LogLevel
		{
			get
			{
				return Mrs.mrs_get_output_log_level();
			}

			set
			{
				Mrs.mrs_set_output_log_level(value);
			}
		}

		/// <summary>
		/// Runs Initialize once, before the first use of any static member of this class.
		/// </summary>
		static MrsNetworkCore()
		{
			Initialize();
		}
		/// <summary>
		/// The client is created before MrsPrefabGenerator.Initialize, which receives it; the
		/// output log level is then set to INFO.
		/// </summary>
		protected static void Initialize()
		{
			s_client = MrsClient.CreateInstance();

			MrsPrefabGenerator.Initialize(s_client);

			LogLevel = Mrs.MrsLogLevel.MRS_INFO;
		}

		/// <summary>
		/// Forwards straight to the client, which fills outList; the return value is the client's
		/// result.
		/// </summary>
		public static bool GetPlayerList(List<MrsNetworkPlayer> outList)
		{
			return s_client.GetPlayerList(outList);
		}

		public static bool GetOtherPlayerList(List<MrsNetworkPlayer> outList)
		{
			return s_client.GetOtherPlayerList(outList);
		}
		
		public static uint GenerateMrsIdentityID(uint ownerID)
		{
			return MrsIdentityAccessor.GenerateID(ownerID);
		}

		public static bool IsManagedMrsIdentity(MrsIdentity identity)
		{
			return MrsIdentityAccessor.IsExist(identity);
		}

		/// <summary>
		/// Returns false and logs for ID 0, or when the owner already has an identity with that ID.
		/// For example, owner 3 with ID 7 already registered fails, while owner 3 with ID 8 passes.
		/// </summary>
		public static bool CheckMrsIdentityInvalidID(uint owner, uint id)
		{
			// check null
			if (id == 0)
			{
				Logger.MRSEXT_LOG_ERR("AddManageList error: invalid ID. owner=" + owner.ToString() + ", ID=" + id.ToString());
				return false;
			}
			// check duplicate
			if (MrsIdentityAccessor.GetIdentity(owner, id) != null)
			{
				Logger.MRSEXT_LOG_ERR("AddManageList error: ID duplicated. owner=" + owner.ToString() + ", ID=" + id.ToString());
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Only null is rejected here; ID validity and duplicates are checked separately by
		/// CheckMrsIdentityInvalidID.
		/// </summary>
		public static bool AddManageList(MrsIdentity identity)
		{
			if (identity == null)
			{
				Logger.MRSEXT_LOG_ERR("AddManageList error: Identity is null");
				return false;
			}
			MrsIdentityAccessor.Add(identity);

			return true;
		}

		public static void RemoveManageList(MrsIdentity identity)
		{
			if (identity == null)
			{
				Logger.MRSEXT_LOG_ERR("RemoveManageList error: Identity is null");
				return;
			}

			MrsIdentityAccessor.Remove(identity);
		}

		public static bool ConnectServer(Mrs.MrsConnectionType type, string host, ushort port, uint timeoutMsec)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("ConnectServer error: not exist TheaterMrsClient");
				return false;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("ConnectServer error: not exist MrsManager");
				return false;
			}

			// A connection is attempted only from the disconnected state; otherwise this returns
			// false without logging.
			if (!s_client.IsDisconnected) return false;

			return s_client.Connect(type, host, port, timeoutMsec);
		}

		public static void DisconnectServer()
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("DisconnectServer error: not exist TheaterMrsClient");
				return;
			}
			// Silently does nothing unless connected; unlike connecting, it does not require the
			// manager.
			if (!s_client.IsConnected) return;

			s_client.Disconnect();
		}

		public static bool JoinRoom(ulong roomID, JoinPlayerSettings playerSettings)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("JoinRoom error: not exist TheaterMrsClient");
				return false;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("JoinRoom error: not exist MrsManager");
				return false;
			}

			// The connection state is not checked here; the result is whatever SendJoinRoom
			// returns for the request.
			return s_client.SendJoinRoom(roomID, playerSettings);
		}

		public static void LeaveRoom()
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("LeaveRoom error: not exist TheaterMrsClient");
				return;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("LeaveRoom error: not exist MrsManager");
				return;
			}

			s_client.SendLeaveRoom();
		}

		/// <summary>
		/// The recording calls forward directly to the client without the existence or room checks
		/// used elsewhere.
		/// </summary>
		public static void StartRecording()
		{
			s_client.SendStartRecording();
		}

		public static void EndRecording(string filename)
		{
			s_client.SendEndRecording(filename);
		}

		public static bool SendRPC(MrsIdentity identity, string methodName, 
			RPCTarget target, uint[] targetIds, ulong[] targetRoomIds, bool reliable, bool encrypt, params object[] parameters)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("SendRPC error: not exist TheaterMrsClient");
				return false;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SendRPC error: not exist MrsManager");
				return false;
			}

			// Outside a room this returns false without logging; the client's result is returned
			// otherwise.
			if (!IsInRoom) return false;
			return s_client.SendRPC(identity, methodName, target, targetIds, targetRoomIds, reliable, encrypt, parameters);
		}
		public static bool SendOperatorRPC(MrsIdentity identity, string methodName, 
			RPCTarget target, uint[] targetIds, ulong[] targetRoomIds, bool reliable, bool encrypt, params object[] parameters)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("SendOperatorRPC error: not exist TheaterMrsClient");
				return false;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SendOperatorRPC error: not exist MrsManager");
				return false;
			}

			if (!IsInRoom) return false;
			// Same checks as SendRPC, but forwards to the client's SendOperatableRPC.
			return s_client.SendOperatableRPC(identity, methodName, target, targetIds, targetRoomIds, reliable, encrypt, parameters);
		}

		public static bool SendSyncRPC(MrsIdentity identity, string methodName, 
			mrs.STREAM.SyncCommandParameter syncCommand, bool reliable, bool encrypt, params object[] parameters)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("SendSyncRPC error: not exist TheaterMrsClient");
				return false;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SendSyncRPC error: not exist MrsManager");
				return false;
			}

			if (!IsInRoom) return false;
			return s_client.SendSyncRPC(identity, methodName, syncCommand, reliable, encrypt, parameters);
		}

		public static void SetPlayerParameter(string key, object value, bool forceSync = false)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("SetPlayerParameter error: not exist TheaterMrsClient");
				return;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SetPlayerParameter error: not exist MrsManager");
				return;
			}

			// These setters return nothing, so a missing client or manager, or not being in a
			// room, drops the value without telling the caller.
			if (!IsInRoom) return;
			s_client.SetPlayerParameter(key, value, forceSync);
		}
		public static void SetPlayerParameter(Dictionary<string, object> data, bool forceSync = false)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("SetPlayerParameter error: not exist TheaterMrsClient");
				return;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SetPlayerParameter error: not exist MrsManager");
				return;
			}

			if (!IsInRoom) return;
			s_client.SetPlayerParameter(data, forceSync);
		}

		public static void SetRoomParameter(string key, object value, bool forceSync = false)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("SetRoomParameter error: not exist TheaterMrsClient");
				return;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SetRoomParameter error: not exist MrsManager");
				return;
			}

			if (!IsInRoom) return;
			s_client.SetRoomParameter(key, value, forceSync);
		}
		public static void SetRoomParameter(Dictionary<string, object> data, bool forceSync = false)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("SetRoomParameter error: not exist TheaterMrsClient");
				return;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SetRoomParameter error: not exist MrsManager");
				return;
			}

			if (!IsInRoom) return;
			// Passes a new dictionary with the same entries, so later changes to the caller's
			// dictionary do not alter what was handed over. The player-parameter overload passes
			// the caller's dictionary as is.
			s_client.SetRoomParameter(new Dictionary<string, object>(data), forceSync);
		}

		public static bool SendVoice(MrsIdentity identity, RPCTarget target, uint[] targetIds, ulong[] targetRoomIds, bool reliable, bool encrypt,
			object[] parameters, byte[] voice, int voice_size)
		{
			if (s_client == null)
			{
				Logger.MRSEXT_LOG_ERR("SendVoice error: not exist TheaterMrsClient");
				return false;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SendVoice error: not exist MrsManager");
				return false;
			}

			if (!IsInRoom) return false;
			return s_client.SendVoice(identity, target, targetIds, targetRoomIds, reliable, encrypt, parameters, voice, voice_size);
		}

		/// <summary>
		/// The overloads without a type load from Resources, and those without data pass null data
		/// with isDontDestroyOnLoad true. Each returns an enumerator to yield on, or null when no
		/// manager exists.
		/// </summary>
		public static MrsInstantiatePrefab Instantiate(string name, Vector3 postion, Quaternion rotation)
		{
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("Instantiate error: not exist MrsManager");
				return null;
			}
			return MrsPrefabGenerator.Instantiate(InstantiateType.Resources, name, postion, rotation, null, true);
		}
		public static MrsInstantiatePrefab Instantiate(string name, Vector3 postion, Quaternion rotation, object[] data, bool isDontDestroyOnLoad)
		{
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("Instantiate error: not exist MrsManager");
				return null;
			}
			return MrsPrefabGenerator.Instantiate(InstantiateType.Resources, name, postion, rotation, data, isDontDestroyOnLoad);
		}

		public static MrsInstantiatePrefab Instantiate(InstantiateType type, string name, Vector3 postion, Quaternion rotation)
		{
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("Instantiate error: not exist MrsManager");
				return null;
			}
			return MrsPrefabGenerator.Instantiate(type, name, postion, rotation, null, true);
		}
		public static MrsInstantiatePrefab Instantiate(InstantiateType type, string name, Vector3 postion, Quaternion rotation, object[] data, bool isDontDestroyOnLoad)
		{
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("Instantiate error: not exist MrsManager");
				return null;
			}
			return MrsPrefabGenerator.Instantiate(type, name, postion, rotation, data, isDontDestroyOnLoad);
		}

		public static bool Destroy(GameObject obj)
		{
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("Destroy error: not exist MrsManager");
				return false;
			}
			return MrsPrefabGenerator.Destroy(obj);
		}

		/// <summary>
		/// A health check needs only a connection, not a room. A missing client returns false
		/// without logging.
		/// </summary>
		public static bool SendHelthCheck()
		{
			if (s_client == null)
			{
				return false;
			}
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("SendHelthCheck error: not exist MrsManager");
				return false;
			}

			if (!IsConnected) return false;

			return s_client.SendHelthCheck();
		}

		public static void SetHelthCheckCallback(System.Action callback)
		{
			if (s_client == null)
			{
				return;
			}

			// Assignment replaces any earlier callback, so only the last one set is kept.
			s_client.OnHelthCheck = callback;
		}

		public static bool SendRPCRequest()
		{
			if (s_client == null)
			{
				return false;
			}
			if (s_mrsManager == null)
			{
				return false;
			}
			if (!IsInRoom) return false;

			// Sends the client's reserved RPC requests and needs a room. ClearRPCRequest below
			// needs only the client.
			return s_client.SendReserveRPCRequests();
		}

		public static bool ClearRPCRequest()
		{
			if (s_client == null)
			{
				return false;
			}

			return s_client.ClearReserveRPCRequests();
		}

		/// <summary>
		/// A second call logs and keeps the existing manager. With isDontDestroy true, the manager
		/// object survives scene loads.
		/// </summary>
		public static void CreateMrsManager(bool isDontDestroy = false)
		{
			if (s_mrsManager != null)
			{
				Logger.MRSEXT_LOG_ERR("CreateMrsUpdater error: already exist MrsManager");
				return;
			}

			var obj = new GameObject(nameof(MrsManager));
			if (isDontDestroy) Object.DontDestroyOnLoad(obj);
			s_mrsManager = obj.AddComponent<MrsManager>();
		}

		public static void DeleteMrsManager()
		{
			if (s_mrsManager == null)
			{
				Logger.MRSEXT_LOG_ERR("DeleteMrsUpdater error: not exist MrsUpdater");
				return;
			}

			// Unity destroys the object at the end of the frame, but the reference is cleared now,
			// so CreateMrsManager can make a new manager immediately.
			Object.Destroy(s_mrsManager.gameObject);
			s_mrsManager = null;
		}

	}
}

/*
 * Keeps one client's view of its connection to a room server and of the room it has joined.
 * Outgoing operations fill request records held in fields and pass them to a MrsRoomConnector,
 * while the Recv_ methods take incoming results, update m_state, m_room, m_player and m_roomList,
 * and then notify MrsIdentityAccessor and MrsPrefabGenerator. State goes from DISCONNECT to
 * CONNECTING_SERVER when Connect succeeds, to SERVER_CONNECTED in Recv_ServerConnected and to
 * IN_ROOM in a successful Recv_JoinPlayer; creating or joining a room is only sent from
 * SERVER_CONNECTED. Normal, operatable and sync RPCs are queued in a nested pool of reusable
 * records and reach the connector only when SendReserveRPCRequests drains them. Voice data is sent
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using mrs;
using mrs.STREAM;
using mrs_core;
using MrsFoundationLibrary.Serialize;

/// @file
/// @brief @~english Mrs Component  @~japanese MRSコンポーネント
namespace Theater.Networking.Internal
{
	/// @~english
	/// @brief MRS Client
	/// @~japanese
	/// @brief MRSクライアント
	/// @ingroup MrsExtCS
	public class MrsClient
	{

		/// @cond
		private const uint KEEP_ALIVE_TIMEOUT_DEFAULT = 10000;	// 10sec
		/// <summary>
		/// Recv_ServerConnected passes this value to mrs_set_keep_alive_update_msec when the
		/// connector's address type is MRS_CONNECTION_MRU, and passes the 10000 default otherwise.
		/// </summary>
		private const uint KEEP_ALIVE_TIMEOUT_MRU = 1000;		// 1sec

		/// <summary>
		/// Starts as DISCONNECT, the enum's zero value, so IsDisconnected is true before Connect.
		/// It is written only by Connect, Recv_ServerConnected, Recv_ServerDisconnected,
		/// Recv_JoinPlayer and Recv_PlayerLeaveRoom.
		/// </summary>
		private STATE m_state;
		/// <summary>
		/// Every outgoing request goes through this connector. It receives this client in the
		/// constructor, before any Connect call.
		/// </summary>
		private MrsRoomConnector m_RoomConnector = new MrsRoomConnector();
		/// <summary>
		/// Non-null only from a successful Recv_JoinPlayer until Recv_PlayerLeaveRoom or
		/// Recv_ServerDisconnected. Room, IsHost and the player queries test it before reading
		/// players.
		/// </summary>
		private MrsInternalRoom m_room;											// !< ルーム情報
		/// <summary>
		/// The list object is kept for the client's lifetime. Recv_UpdateRoomList clears and
		/// refills it, so a reference taken from RoomList sees each new list.
		/// </summary>
		private List<MrsNetworkRoom> m_roomList = new List<MrsNetworkRoom>();							// !< ルーム情報
		/// <summary>
		/// The local player's entry inside m_room. It is set and cleared together with m_room.
		/// </summary>
		private MrsInternalPlayer m_player;										// !< プレイヤー情報

		/// <summary>
		/// Invoked by Recv_HelthCheck. When it is null, a health check arrives with no listener and
		/// nothing happens.
		/// </summary>
		private Action helthCheckSubject = null;                               // !< 死活監視（寿命監視サブジェクト）

		// Create
		/// @~english
		/// @brief CreateInstance for MrsClient.
		/// @return Instance for MrsClient
		/// @~japanese
		/// @brief MrsClientのインスタンス化用。
		/// @return MrsClientのインスタンスを返却する。
		public static MrsClient CreateInstance()
		{
			return new MrsClient();
		}
		/// @endcond

		// Get
		/// @~english
		/// @brief Gets the current room's network object
		/// @return A room network object
		/// @~japanese
		/// @brief 現在入っているルームのネットワークオブジェクトを取得する
		/// @return ルームのネットワークオブジェクト
		public MrsNetworkRoom Room { get { return m_room; } }

		/// @~english
		/// @brief Gets a list of rooms
		/// @return A list of rooms
		/// @~japanese
		/// @brief ルームのリストを取得する
		/// @return ルームのリスト
		public List<MrsNetworkRoom> RoomList { get { return m_roomList; } }

		/// @~english
		/// @brief Gets the current player's network object
		/// @return A player network object
		/// @~japanese
		/// @brief 現在入っているプレイヤーのネットワークオブジェクトを取得する
		/// @return プレイヤーのネットワークオブジェクト
		public MrsNetworkPlayer Player { get { return m_player; } }

		/// @cond
		public bool GetPlayerList(List<MrsNetworkPlayer> outList)
		{
			// Appends to outList without clearing it. Outside a room it returns false and leaves
			// outList unchanged.
			if(Room == null)
			{
				return false;
			}

			for(int i=0;i<m_room.Players.Count;i++)
			{
				outList.Add(m_room.Players[i]);
			}
			return true;
		}

		/// <summary>
		/// Same as GetPlayerList but skips entries with isLocal set, which excludes the player
		/// Recv_JoinPlayer adds with the local flag true.
		/// </summary>
		public bool GetOtherPlayerList(List<MrsNetworkPlayer> outList)
		{
			if(Room == null)
			{
				return false;
			}

			for(int i=0;i<m_room.Players.Count;i++)
			{
				if(!m_room.Players[i].isLocal)
				{
					outList.Add(m_room.Players[i]);
				}
			}
			return true;
		}

		/// <summary>
		/// Linear scan of the current room's players. It returns false outside a room, which is how
		/// SendKickByPlayerIds rejects kicks when no room is joined.
		/// </summary>
		public bool IsExistPlayer(uint playerId)
		{
			if(Room == null)
			{
				return false;
			}

			for(int i=0;i<m_room.Players.Count;i++)
			{
				if(m_room.Players[i].ID == playerId)
				{
					return true;
				}
			}
			return false;
		}

		/// @endcond

		// Event
		/// @~english
		/// @brief Delegate that monitors the lifespan of a connection
		/// @~japanese
		/// @brief コネクション寿命を監視するデリゲート
		public Action OnHelthCheck { get { return helthCheckSubject; } set { helthCheckSubject = value; } }

		// State
		/// @~english
		/// @brief Whether the client is disconnected
		/// @~japanese
		/// @brief 切断状態かどうか
		public bool IsDisconnected { get { return m_state == STATE.DISCONNECT; } }

		/// @~english
		/// @brief Whether the client is connected to the server
		/// @~japanese
		/// @brief サーバに接続済みかどうか
		public bool IsConnected { get { return m_state != STATE.DISCONNECT && m_state != STATE.CONNECTING_SERVER; } }

		/// @~english
		/// @brief Whether the client is in a room
		/// @~japanese
		/// @brief ルームに入室中かどうか
		public bool IsInRoom { get { return m_state == STATE.IN_ROOM; } }

		/// @~english
		/// @brief Whether the local player owns the current room
		/// @~japanese
		/// @brief 自分がルームのオーナーかどうか
		public bool IsHost { get { return Room != null && Player != null && Room.OwnerID == Player.ID; } }

		// Operator
		/// @cond
		public MrsClient()
		{
			// Gives the connector this client before any request can be made through it.
			m_RoomConnector.Initialize(this);
		}

		/// <summary>
		/// State moves to CONNECTING_SERVER only when the connector accepts the request, and on
		/// false it stays as it was. SERVER_CONNECTED is set later by Recv_ServerConnected, so
		/// IsConnected stays false until then.
		/// </summary>
		public bool Connect(Mrs.MrsConnectionType type, string host, ushort port, uint timeoutMsec)
		{
			bool ret = m_RoomConnector.Connect(type, host, port, timeoutMsec);
			if (ret == true)
			{
				m_state = STATE.CONNECTING_SERVER;
			}
			return ret;
		}

		public void Disconnect()
		{
			// After closing the connector, this runs the same teardown as an incoming disconnect:
			// state becomes DISCONNECT, room and player are cleared if present, and
			// OnDisconnectedFromServer fires.
			m_RoomConnector.Disconnect();
			Recv_ServerDisconnected();
		}

		/// <summary>
		/// Rejected unless the state is exactly SERVER_CONNECTED, so a room cannot be created while
		/// connecting or while already in a room. Only roomId, safetyTime and sceneId are copied
		/// into the reused request field.
		/// </summary>
		public bool SendCreateRoom(RoomSettings roomSettings)
		{
			if (roomSettings == null)
			{
				Logger.MRSEXT_LOG_ERR("CreateRoom error: roomSettings is null");
				return false;
			}

			if (m_state != STATE.SERVER_CONNECTED)
			{
				return false;
			}

			m_createRoomRequest.roomId = roomSettings.roomId;
			m_createRoomRequest.roomSafetyTime = roomSettings.safetyTime;
			m_createRoomRequest.parameter.sceneId = roomSettings.sceneId;

			return m_RoomConnector.SendCreateRoom(ref m_createRoomRequest);
		}

		/// <summary>
		/// Has no state check. The roomIds buffer in the reused request only grows: with a buffer
		/// of 4 and 2 ids, roomIdsLength becomes 2, the first two slots are overwritten and the
		/// last two keep their earlier values.
		/// </summary>
		public bool SendDeleteRoom(ulong[] roomIds)
		{
			if (roomIds.Length == 0)
			{
				Logger.MRSEXT_LOG_ERR("SendDeleteRoom Error. Not set target room ids.");
				return false;
			}

			m_deleteRoomRequest.roomIdsLength = roomIds.Length;
			if (roomIds.Length > m_deleteRoomRequest.roomIds.Length)
			{
				Array.Resize(ref m_deleteRoomRequest.roomIds, roomIds.Length);
			}
			Array.Copy(roomIds, m_deleteRoomRequest.roomIds, roomIds.Length);

			return m_RoomConnector.SendDeleteRoom(ref m_deleteRoomRequest);
		}

		/// <summary>
		/// Only allowed in SERVER_CONNECTED. With null settings only roomId is written, so
		/// playerId, name and parameters keep whatever the reused request last held.
		/// </summary>
		public bool SendJoinRoom(ulong roomID, JoinPlayerSettings playerSettings)
		{
			if (m_state != STATE.SERVER_CONNECTED)
			{
				return false;
			}

			m_joinRoomRequest.roomId = roomID;
			if (playerSettings != null)
			{
				m_joinRoomRequest.playerId = playerSettings.playerId;
				m_joinRoomRequest.playerParameter.playerName.text = playerSettings.playerName;
				// If the player parameters cannot be serialized, nothing is sent and false is
				// returned.
				if (!Converter.Serialize(ref m_joinRoomRequest.playerParameter.playerParameter, ref m_joinRoomRequest.playerParameter.playerParameterLength, ref playerSettings.playerParameter))
				{
					Logger.MRSEXT_LOG_ERR("SendJoinRoom Error. Serialize playerParameter error");
					return false;
				}
			}
			return m_RoomConnector.SendJoinRoom(ref m_joinRoomRequest);
		}

		/// <summary>
		/// Changes no local state. m_room and m_player are cleared only by Recv_PlayerLeaveRoom or
		/// Recv_ServerDisconnected.
		/// </summary>
		public void SendLeaveRoom()
		{
			m_RoomConnector.SendLeaveRoom();
		}

		public void SendStartRecording()
		{
			m_RoomConnector.SendStartRecording();
		}
		/// <summary>
		/// Unlike the other senders, this builds a new request each call instead of reusing a
		/// field.
		/// </summary>
		public void SendEndRecording(string filename)
		{
			EndRecordingRequest request = new EndRecordingRequest();
			request.filename = new Text(filename);
			m_RoomConnector.SendEndRecording(ref request);
		}

		/// <summary>
		/// Expects to be called while in a room, because kickPlayer is taken from m_player.ID.
		/// </summary>
		public bool SendKickByType(KickTarget type)
		{
			m_kickByTypeRequest.kickPlayer = m_player.ID;
			m_kickByTypeRequest.type = (int)type;

			return m_RoomConnector.SendKickByType(ref m_kickByTypeRequest);
		}

		/// <summary>
		/// Every id must belong to a player in the current room. The first id that does not is
		/// logged and the whole request is dropped. Outside a room IsExistPlayer fails for any id,
		/// so Room.ID below is only read while a room exists.
		/// </summary>
		public bool SendKickByPlayerIds(uint[] playerIds = null)
		{
			if (playerIds==null || playerIds.Length == 0)
			{
				Logger.MRSEXT_LOG_ERR("SendKick Error. Not set target player ids.");
				return false;
			}

			for(int i=0; i<playerIds.Length; i++)
			{
				if (!IsExistPlayer(playerIds[i]))
				{
					Logger.MRSEXT_LOG_ERR("SendKick Error. Not in Room. player_id=" + playerIds[i]);
					return false;
				}
			}

			this.m_kickByPlayerIdsRequest.roomId = Room.ID;
			this.m_kickByPlayerIdsRequest.kickPlayer = m_player.ID;
			this.m_kickByPlayerIdsRequest.playerIds_len = playerIds.Length;
			// Grow-only buffer. playerIds_len marks how many leading entries are current.
			if (playerIds.Length > this.m_kickByPlayerIdsRequest.playerIds.Length)
			{
				Array.Resize(ref this.m_kickByPlayerIdsRequest.playerIds, playerIds.Length);
			}
			Array.Copy(playerIds, this.m_kickByPlayerIdsRequest.playerIds, playerIds.Length);

			return this.m_RoomConnector.SendKickByPlayerIds(ref this.m_kickByPlayerIdsRequest);
		}

		/// <summary>
		/// Wraps a single key and value into a one-entry dictionary and uses the dictionary
		/// overload.
		/// </summary>
		public bool SetPlayerParameter(string key, object value, bool forceSync = false)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add(key, value);
			return SetPlayerParameter(dic, forceSync);
		}

		/// <summary>
		/// Serializes the whole dictionary into the reused request and sends it. Unlike
		/// SetRoomParameter, it changes no local copy and raises no local event.
		/// </summary>
		public bool SetPlayerParameter(Dictionary<string, object> data, bool forceSync = false)
		{
			if (Player == null)
			{
				Mrs.MRS_LOG_ERR("SetPlayerParameter Fail. Not in Room.");
				return false;
			}

			if (!Converter.Serialize(ref this.m_updatePlayerParameterRequest.playerParameter, ref this.m_updatePlayerParameterRequest.playerParameterLength, ref data))
			{
				Logger.MRSEXT_LOG_ERR("SetPlayerParameter Error. Serialize playerParameter error");
				return false;
			}

			if (!this.m_RoomConnector.SendSetPlayerParameter(ref this.m_updatePlayerParameterRequest))
			{
				return false;
			}

			return true;
		}

		public bool SetRoomParameter(string key, object value, bool forceSync = false)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add(key, value);
			return SetRoomParameter(dic, forceSync);
		}

		/// <summary>
		/// Only the dictionary returned by m_room.UpdateRoomParameter(data, forceSync) is sent.
		/// When that dictionary is empty, nothing is sent and false is returned, so false means
		/// either nothing to send or a failure.
		/// </summary>
		public bool SetRoomParameter(Dictionary<string, object> data, bool forceSync = false)
		{
			if (m_room == null)
			{
				Mrs.MRS_LOG_ERR("SetRoomParameter Fail. Not in Room.");
				return false;
			}

			Dictionary<string, object> update = m_room.UpdateRoomParameter(data, forceSync);
			if (update.Count > 0)
			{

				if (!Converter.Serialize(ref this.m_updateRoomParameterRequest.roomParameters, ref this.m_updateRoomParameterRequest.roomParametersLength, ref update))
				{
					Logger.MRSEXT_LOG_ERR("SetRoomParameter Error. Serialize roomParameters error");
					return false;
				}

				if (!this.m_RoomConnector.SendSetRoomParameter(ref this.m_updateRoomParameterRequest))
				{
					return false;
				}

				// After a successful send, local listeners get the same update through
				// OnUpdateRoomParameter. The shared m_roomParameterData now refers to this update
				// dictionary.
				this.m_roomParameterData.Room = this.Room.ID;
				this.m_roomParameterData.Parameter = update;

				MrsIdentityAccessor.OnUpdateRoomParameter(m_roomParameterData);

				return true;
			}

			return false;
		}


		/// <summary>
		/// uniqueId is reset to 0 for a new instance, while SendDestroy fills in the id of an
		/// existing one. Both share this one request record.
		/// </summary>
		public void SendInstantiate(string prefabName, System.Collections.Hashtable data)
		{
			m_prefabPrameterRequest.uniqueId = 0;
			m_prefabPrameterRequest.prefabName.text = prefabName;
			Converter.Serialize(ref m_prefabPrameterRequest.parameter, ref data);
			this.m_RoomConnector.SendInstantiate(ref m_prefabPrameterRequest);
		}

		/// <summary>
		/// Blanks the name and parameters left in the shared record by an earlier SendInstantiate,
		/// so only the id is meaningful.
		/// </summary>
		public void SendDestroy(uint uniqueId)
		{
			m_prefabPrameterRequest.uniqueId = uniqueId;
			m_prefabPrameterRequest.prefabName.text = "";
			m_prefabPrameterRequest.parameter.Clear();
			this.m_RoomConnector.SendDestroy(ref m_prefabPrameterRequest);
		}


		/// <summary>
		/// Takes a pooled record, fills it and queues it. Nothing reaches the connector until
		/// SendReserveRPCRequests runs. For the four All targets the local identity also runs the
		/// call at once.
		/// </summary>
		public bool SendRPC(MrsIdentity identity, string methodName, RPCTarget target, uint[] targetIds, ulong[] targetRoomIds, bool reliable, bool encrypt, params object[] parameters)
		{
			SendReserveRPCRequest.ReserveRequest reserve = m_sendReserveRPCRequest.GetAvailableRequest();
			RoomRPCRequest request = reserve.request;

			// Unreliable sends set option bits 2 and 4 together, and encryption sets bit 1.
			// Options are cleared first, so a reused record keeps no bits an earlier call set.
			reserve.options = 0;
			if (!reliable)
			{
				reserve.options |= 2;
				reserve.options |= 4;
			}

			if (encrypt)
			{
				reserve.options |= 1;
			}

			request.targets = (byte)target;
			request.ownerID = identity.OwnerID;
			request.ID = identity.ID;
			request.methodName.text = methodName;
			// Null targetIds sets the length to 0 but leaves the buffer contents in place.
			if (targetIds != null)
			{
				if (targetIds.Length > request.targetIds.Length)
				{
					Array.Resize(ref request.targetIds, targetIds.Length);
				}
				request.targetIdsLen = (uint)targetIds.Length;
				// Clears the whole buffer before copying. With a buffer of 8 and 3 ids,
				// targetIdsLen is 3, slots 0 to 2 hold the ids and slots 3 to 7 are zero.
				Array.Clear(request.targetIds, 0, request.targetIds.Length);
				Array.Copy(targetIds, request.targetIds, targetIds.Length);
			}
			else
			{
				request.targetIdsLen = 0;
			}

			if (targetRoomIds != null)
			{
				if (targetRoomIds.Length > request.targetRoomIds.Length)
				{
					Array.Resize(ref request.targetRoomIds, targetRoomIds.Length);
				}
				request.targetRoomIdsLen = (uint)targetRoomIds.Length;
				Array.Clear(request.targetRoomIds, 0, request.targetRoomIds.Length);
				Array.Copy(targetRoomIds, request.targetRoomIds, targetRoomIds.Length);
			}
			else
			{
				request.targetRoomIdsLen = 0;
			}

			// If serialization fails, the record is not queued and false is returned.
			if (!Converter.Serialize(ref request.data, parameters))
			{
				return false;
			}

			m_sendReserveRPCRequest.ReserveRPC(reserve);

			// 自分も受け取れるRPCコールなら送信バッファに一時保持
			switch(target)
			{
				case RPCTarget.All:
				case RPCTarget.AllInSession:
				case RPCTarget.AllBuffered:
				case RPCTarget.AllInSessionBuffered:
					// recvOptions is filled from sendOptions, so the local handler sees the
					// options the caller set, mirroring what Recv_RPC loads from a received
					// option.
					identity.recvOptions.data.Clear();
					foreach (System.Collections.DictionaryEntry item in identity.sendOptions.data)
					{
						identity.recvOptions.data.Add(item.Key, item.Value);
					}
					identity.OnRPC(methodName, parameters);
					break;
			}

			return true;
		}

		/// <summary>
		/// Same steps as SendRPC, but the record goes to the operatable queue and the local copy
		/// runs through OnOperatableRPC.
		/// </summary>
		public bool SendOperatableRPC(MrsIdentity identity, string methodName, RPCTarget target, uint[] targetIds, ulong[] targetRoomIds, bool reliable, bool encrypt, params object[] parameters)
		{
			SendReserveRPCRequest.ReserveRequest reserve = m_sendReserveRPCRequest.GetAvailableRequest();
			RoomRPCRequest request = reserve.request;

			reserve.options = 0;
			if (!reliable)
			{
				reserve.options |= 2;
				reserve.options |= 4;
			}

			if (encrypt)
			{
				reserve.options |= 1;
			}

			request.targets = (byte)target;
			request.ownerID = identity.OwnerID;
			request.ID = identity.ID;
			request.methodName.text = methodName;
			if (targetIds != null)
			{
				if (targetIds.Length > request.targetIds.Length)
				{
					Array.Resize(ref request.targetIds, targetIds.Length);
				}
				request.targetIdsLen = (uint)targetIds.Length;
				Array.Clear(request.targetIds, 0, request.targetIds.Length);
				Array.Copy(targetIds, request.targetIds, targetIds.Length);
			}
			else
			{
				request.targetIdsLen = 0;
			}

			if (targetRoomIds != null)
			{
				if (targetRoomIds.Length > request.targetRoomIds.Length)
				{
					Array.Resize(ref request.targetRoomIds, targetRoomIds.Length);
				}
				request.targetRoomIdsLen = (uint)targetRoomIds.Length;
				Array.Clear(request.targetRoomIds, 0, request.targetRoomIds.Length);
				Array.Copy(targetRoomIds, request.targetRoomIds, targetRoomIds.Length);
			}
			else
			{
				request.targetRoomIdsLen = 0;
			}

			if (!Converter.Serialize(ref request.data, parameters))
			{
				return false;
			}

			// The operatable queue is drained after the normal RPC queue in SendRequest, so
			// operatable calls go out after normal ones queued in the same frame.
			m_sendReserveRPCRequest.ReserveOperatableRPC(reserve);

			// 自分も受け取れるRPCコールなら送信バッファに一時保持
			switch(target)
			{
				case RPCTarget.All:
				case RPCTarget.AllInSession:
				case RPCTarget.AllBuffered:
				case RPCTarget.AllInSessionBuffered:
					identity.recvOptions.data.Clear();
					foreach (System.Collections.DictionaryEntry item in identity.sendOptions.data)
					{
						identity.recvOptions.data.Add(item.Key, item.Value);
					}
					identity.OnOperatableRPC(methodName, parameters);
					break;
			}

			return true;
		}

		/// <summary>
		/// Uses the separate sync pool and queue. It carries no target ids, its target byte is
		/// fixed, and it is not run locally. The receiving side passes the sync command to the
		/// handler as the first argument (see Recv_SyncRPC).
		/// </summary>
		public bool SendSyncRPC(MrsIdentity identity, string methodName, SyncCommandParameter syncCommand, bool reliable, bool encrypt, params object[] parameters)
		{
			SendReserveRPCRequest.ReserveSyncRequest reserve = m_sendReserveRPCRequest.GetAvailableSyncRequest();
			RoomSyncRPCRequest request = reserve.request;

			reserve.options = 0;
			if (!reliable)
			{
				reserve.options |= 2;
				reserve.options |= 4;
			}

			if (encrypt)
			{
				reserve.options |= 1;
			}

			request.sync = syncCommand;
			// Sync RPCs ignore any caller target and always send this fixed value.
			request.roomRPCRequest.targets = 13;
			request.roomRPCRequest.ownerID = identity.OwnerID;
			request.roomRPCRequest.ID = identity.ID;
			request.roomRPCRequest.methodName.text = methodName;
			if (!Converter.Serialize(ref request.roomRPCRequest.data, parameters))
			{
				return false;
			}

			m_sendReserveRPCRequest.ReserveSyncRPC(reserve);
			return true;
		}

		/// <summary>
		/// Sends through the connector right away instead of queuing. The pooled record is borrowed
		/// only for this call and returned at the end whether or not the send succeeded.
		/// </summary>
		public bool SendVoice(MrsIdentity identity, RPCTarget target, uint[] targetIds, ulong[] targetRoomIds, bool reliable, bool encrypt, object[] parameters, byte[] voice, int voice_size)
		{
			SendReserveRPCRequest.ReserveRequest reserve = m_sendReserveRPCRequest.GetAvailableRequest();
			RoomRPCRequest request = reserve.request;

			reserve.options = 0;
			if (!reliable)
			{
				reserve.options |= 2;
				reserve.options |= 4;
			}

			if (encrypt)
			{
				reserve.options |= 1;
			}

			request.targets = (byte)target;
			request.ownerID = identity.OwnerID;
			request.ID = identity.ID;
			request.methodName.text = "";
			if (targetIds != null)
			{
				if (targetIds.Length > request.targetIds.Length)
				{
					Array.Resize(ref request.targetIds, targetIds.Length);
				}
				request.targetIdsLen = (uint)targetIds.Length;
				Array.Clear(request.targetIds, 0, request.targetIds.Length);
				Array.Copy(targetIds, request.targetIds, targetIds.Length);
			}
			else
			{
				request.targetIdsLen = 0;
			}

			if (targetRoomIds != null)
			{
				if ( targetRoomIds.Length > request.targetRoomIds.Length)
				{
					Array.Resize(ref request.targetRoomIds, targetRoomIds.Length);
				}
				request.targetRoomIdsLen = (uint)targetRoomIds.Length;
				Array.Clear(request.targetRoomIds, 0, request.targetRoomIds.Length);
				Array.Copy(targetRoomIds, request.targetRoomIds, targetRoomIds.Length);
			}
			else
			{
				request.targetRoomIdsLen = 0;
			}

			// Copies exactly voice_size bytes, so voice_size must not exceed voice.Length, or
			// BlockCopy throws. For example, 960 valid bytes in a 4096-byte buffer give a 960-byte
			// array.
			byte[] voiceData = new byte[voice_size];
			System.Buffer.BlockCopy(voice, 0, voiceData, 0, voice_size);

			// Packs a two-element array of parameters and voice bytes. Recv_VoiceChatData accepts
			// only that two-element shape.
			byte[] bytes = MrsPacketFactory.Packs(new object[] {parameters , voiceData});

			request.data.CopyFrom(bytes, bytes.Length);

			// The option bits set above are passed straight to the connector with the request.
			bool result = m_RoomConnector.SendVoice(reserve.options, ref request);

			// 自分も受け取れるRPCコールなら送信バッファに一時保持
			if (result)
			{
				switch(target)
				{
					case RPCTarget.All:
					case RPCTarget.AllInSession:
					case RPCTarget.AllBuffered:
					case RPCTarget.AllInSessionBuffered:
						identity.recvOptions.data.Clear();
						foreach (System.Collections.DictionaryEntry item in identity.sendOptions.data)
						{
							identity.recvOptions.data.Add(item.Key, item.Value);
						}
						// The local handler gets the caller's buffer and voice_size, not the
						// trimmed copy that was sent.
						identity.OnSetVoice(parameters, voice, voice_size);
						break;
				}
			}

			// Returned to the normal pool in both outcomes, so the next GetAvailableRequest can
			// reuse it.
			m_sendReserveRPCRequest.AddAvailableRequest(reserve);

			return result;
		}

		public bool SendHelthCheck()
		{
			return m_RoomConnector.SendHelthCheck();
		}

		/// <summary>
		/// Flushes the queued normal, operatable and sync RPCs in that order. The result is always
		/// true because SendRequest returns true.
		/// </summary>
		public bool SendReserveRPCRequests()
		{
			return m_sendReserveRPCRequest.SendRequest(m_RoomConnector);
		}

		/// <summary>
		/// Drops queued RPCs without sending them. It also empties the normal record pool, so later
		/// calls allocate new records.
		/// </summary>
		public bool ClearReserveRPCRequests()
		{
			return m_sendReserveRPCRequest.ClearRequest();
		}

		/// <summary>
		/// Sets the keep-alive interval from the connection type before telling identities that the
		/// server is connected.
		/// </summary>
		public void Recv_ServerConnected()
		{
			m_state = STATE.SERVER_CONNECTED;
			Mrs.mrs_set_keep_alive_update_msec(m_RoomConnector.addrInfo.type == Mrs.MrsConnectionType.MRS_CONNECTION_MRU ? KEEP_ALIVE_TIMEOUT_MRU : KEEP_ALIVE_TIMEOUT_DEFAULT);
			MrsIdentityAccessor.OnConnectServer();
		}

		/// <summary>
		/// When in a room, OnLeaveRoom and prefab removal for the local player run first, while
		/// m_player is still set. Room and player are then cleared and OnDisconnectedFromServer
		/// fires. Disconnect and Recv_Error reach this path too.
		/// </summary>
		public void Recv_ServerDisconnected()
		{
			m_state = STATE.DISCONNECT;
			if (Room != null)
			{
				MrsIdentityAccessor.OnLeaveRoom(m_player);
				MrsPrefabGenerator.Remove(m_player.ID);
				m_player = null;
				m_room = null;
			}
			MrsIdentityAccessor.OnDisconnectedFromServer();
		}

		/// <summary>
		/// Listeners get OnConnectError before the disconnect teardown and its leave and disconnect
		/// events.
		/// </summary>
		public void Recv_Error(ConnectErrorCode code)
		{
			MrsIdentityAccessor.OnConnectError(code);
			Disconnect();
		}

		/// <summary>
		/// The order matters. The room, its parameters, the local player and the other players are
		/// built first, and each other player fires OnInRoom before the local one. Then the state
		/// becomes IN_ROOM and the local OnInRoom fires. Only after that are earlier instances and
		/// buffered RPCs replayed, so their handlers see IsInRoom true and a full player list.
		/// </summary>
		public void Recv_JoinPlayer(ulong roomId, uint playerId, uint ownerPlayerId, MrsRoom.MrsRoomEvent evt, MrsRoom.MrsRoomResult result, ref JoinRoomResultRequest request)
		{
			if (result == MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_SUCCESS)
			{
				// ルーム追加
				m_room = new MrsInternalRoom(roomId, request.roomParameter.roomName.text.ToString(), ownerPlayerId, request.joinTime);

				// ルームパラメータ設定
				Dictionary<string, object> roomParam = new Dictionary<string, object>();
				Converter.Deserialize(ref roomParam, ref request.roomParameter.roomParameters, request.roomParameter.roomParameterLength);
				m_room.SetRoomParameter(ref roomParam);

				// プレイヤー追加
				m_player = m_room.PlayerJoin(playerId, request.playerParameter.playerName.text.ToString(), true);

				// プレイヤーパラメータ設定
				Dictionary<string, object> player_param = new Dictionary<string, object>();
				Converter.Deserialize(ref player_param, ref request.playerParameter.playerParameter, request.playerParameter.playerParameterLength);
				m_player.SetPlayerParameter(ref player_param);

				// 他のプレイヤー情報
				for (int i = 0; i < request.otherPlayerListLength; i++)
				{
					// JoinOtherPlayer needs m_room, which was assigned just above.
					JoinOtherPlayer(request.otherPlayerList[i].id, request.otherPlayerList[i].param);
				}

				// ステート変更
				m_state = STATE.IN_ROOM;

				// コールバック
				MrsIdentityAccessor.OnInRoom(m_player);

				// 以前に生成された他ユーザのナイスタンス
				for(int i=0; i<request.prefabParameterLength; i++)
				{
					for(int j=0; j<request.prefabParameters[i].prefabParameterLength; j++)
					{
						// Replayed instances are passed with serverResult true, like the ones in
						// Recv_JoinOtherPlayer.
						Recv_OnInstantiate(request.prefabParameters[i].playerId, ref request.prefabParameters[i].prefabParameters[j], true);
					}
				}

				//　バッファリングされたRPC
				for(int i=0; i<request.bufferedRPCListLength; i++)
				{
					// Buffered calls replay grouped by kind: all normal RPCs, then operatable,
					// then sync.
					Recv_RPC(request.bufferedRPCList[i]);
				}
				for (int i = 0; i < request.bufferedOperatableRPCListLength; i++)
				{
					Recv_OperatableRPC(request.bufferedOperatableRPCList[i]);
				}

				for (int i = 0; i < request.bufferedSyncRPCListLength; i++)
				{
					Recv_SyncRPC(request.bufferedSyncRPCList[i]);
				}
				return;
			}

			// Not In Room
			MrsIdentityAccessor.OnInRoomFail((RoomErrorCode)result);
		}

		/// <summary>
		/// Ignored unless IN_ROOM. After the new player is added, only the prefab entries whose
		/// playerId matches that player are instantiated.
		/// </summary>
		public void Recv_JoinOtherPlayer(ulong roomId, uint playerId, uint ownerPlayerId, MrsRoom.MrsRoomResult result, ref JoinRoomResultRequest request)
		{
			if(!IsInRoom)
			{
				return;
			}
			
			JoinOtherPlayer(playerId, request.playerParameter);
			
			//　以前に生成されたナイスタンス
			for(int i=0; i<request.prefabParameterLength; i++)
			{
				PlayerPrefabParameter prefab = request.prefabParameters[i];

				// The request can hold entries for several players, and this keeps only the
				// joining player's instances.
				if (playerId == prefab.playerId)
				{
					for (int j = 0; j < prefab.prefabParameterLength; j++)
					{
						Recv_OnInstantiate(prefab.playerId, ref prefab.prefabParameters[j], true);
					}
				}
			}
		}

		/// <summary>
		/// Adds a non-local player and sets its parameters. It then raises the same OnInRoom
		/// callback used for the local join.
		/// </summary>
		private void JoinOtherPlayer(uint playerId, PlayerParameter playerParameter)
		{
			if (Room == null)
			{
				Mrs.MRS_LOG_ERR("JoinOtherPlayer Fail. Not in Room.");
				return;
			}

			// プレイヤー追加
			MrsInternalPlayer player = m_room.PlayerJoin(playerId, playerParameter.playerName.text.ToString(), false);

			// プレイヤーパラメータ設定
			Dictionary<string, object> player_data = new Dictionary<string, object>();
			Converter.Deserialize(ref player_data, ref playerParameter.playerParameter, playerParameter.playerParameterLength);
			player.SetPlayerParameter(ref player_data);

			// Callback
			MrsIdentityAccessor.OnInRoom(player);
		}

		/// <summary>
		/// Callbacks and prefab removal read m_player, so they must run before it is nulled.
		/// Returning to SERVER_CONNECTED allows SendCreateRoom and SendJoinRoom again.
		/// </summary>
		public void Recv_PlayerLeaveRoom()
		{
			// ルーム退室
			if (Room == null)
			{
				Mrs.MRS_LOG_ERR("Recv_PlayerLeaveRoom Fail. Not in Room.");
				return;
			}

			// Callback
			MrsIdentityAccessor.OnLeaveRoom(m_player);
			MrsPrefabGenerator.Remove(m_player.ID);

			// ステート変更
			m_state = STATE.SERVER_CONNECTED;

			// 退室
			m_player = null;
			m_room = null;
		}

		/// <summary>
		/// Unknown ids are silently ignored. The player is removed from the room before OnLeaveRoom
		/// fires, so listeners no longer find it in Players.
		/// </summary>
		public void Recv_OtherPlayerLeaveRoom(uint playerId)
		{
			if (Room == null)
			{
				Mrs.MRS_LOG_ERR("Recv_OtherPlayerLeaveRoom Fail. Not in Room.");
				return;
			}

			// Callback
			MrsInternalPlayer session = null;
			bool isExist = false;
			for (int i = 0; i < m_room.Players.Count; i++)
			{
				if (m_room.Players[i].ID == playerId)
				{
					session = m_room.Players[i];
					isExist = true;
					break;
				}
			}
			// 見つからないなら無視
			if (!isExist)
			{
				return;
			}

			// 退室
			m_room.PlayerLeave(playerId);
			MrsIdentityAccessor.OnLeaveRoom(session);
			MrsPrefabGenerator.Remove(session.ID);
		}

		/// <summary>
		/// Acts only when the kicked id is the local player's, and then runs the normal leave path.
		/// Kicks of others arrive through Recv_OtherPlayerKickRoom.
		/// </summary>
		public void Recv_KickRoom(uint playerId)
		{
			if (playerId == m_player.ID)
			{
				Recv_PlayerLeaveRoom();
			}
		}

		/// <summary>
		/// A kicked other player is handled exactly like one who left.
		/// </summary>
		public void Recv_OtherPlayerKickRoom(uint playerId)
		{
			Recv_OtherPlayerLeaveRoom(playerId);
		}

		/// <summary>
		/// Looks up the player by id, then fills the shared Parameter dictionary through
		/// UpdatePlayerParameter with the changed entries. The event fires only when that
		/// dictionary is non-empty.
		/// </summary>
		public void Recv_SetPlayerParameter(uint playerId, ref UpdatePlayerParameterRequest request)
		{
			// プレイヤー取得
			MrsInternalPlayer session = null;
			bool isExist = false;
			for (int i = 0; i < m_room.Players.Count; i++)
			{
				if (m_room.Players[i].ID == playerId)
				{
					session = m_room.Players[i];
					isExist = true;
					break;
				}
			}
			// 見つからないならEmitしない
			if (!isExist)
			{
				Mrs.MRS_LOG_ERR("Recv_SetPlayerParameter Fail. Not in Player.");
				return;
			}

			// m_playerParameterData is one object reused for every event, so a listener that keeps
			// it sees the next update overwrite it.
			m_playerParameterData.Player = session;

			// 更新通知
			Dictionary<string, object> parameter = new Dictionary<string, object>();
			Converter.Deserialize(ref parameter, ref request.playerParameter, request.playerParameterLength);
			m_playerParameterData.Parameter.Clear();
			session.UpdatePlayerParameter(parameter, ref m_playerParameterData.Parameter);
			if (m_playerParameterData.Parameter.Count <= 0)
			{
				return;
			}

			MrsIdentityAccessor.OnUpdatePlayerParameter(m_playerParameterData);
		}

		/// <summary>
		/// Same pattern for the room: the decoded values go through UpdateRoomParameter into the
		/// cleared shared dictionary, and the event fires only when something was written.
		/// </summary>
		public void Recv_SetRoomParameter(ref UpdateRoomParameterRequest request)
		{
			if (m_room == null)
			{
				Mrs.MRS_LOG_ERR("Recv_SetRoomParameter Fail. Not in Room.");
				return;
			}

			m_roomParameterData.Room = Room.ID;

			Dictionary<string, object> parameter = new Dictionary<string, object>();
			Converter.Deserialize(ref parameter, ref request.roomParameters, request.roomParametersLength);
			m_roomParameterData.Parameter.Clear();
			m_room.UpdateRoomParameter(parameter, ref m_roomParameterData.Parameter);
			if (m_roomParameterData.Parameter.Count > 0)
			{
				MrsIdentityAccessor.OnUpdateRoomParameter(m_roomParameterData);
			}
		}

		/// <summary>
		/// Always raises the event after clearing. The payload is the room's own Parameter
		/// dictionary, not a list of changed keys.
		/// </summary>
		public void Recv_ClearRoomParameter()
		{
			if (m_room == null)
			{
				Mrs.MRS_LOG_ERR("Recv_ClearRoomParameter Fail. Not in Room.");
				return;
			}

			m_room.ClearRoomParameter();

			// 更新通知
			m_roomParameterData.Room = Room.ID;
			// Assigns a reference to the room's dictionary, not a copy.
			m_roomParameterData.Parameter = m_room.Parameter;
			MrsIdentityAccessor.OnUpdateRoomParameter(m_roomParameterData);
		}

		/// <summary>
		/// If the instance parameters cannot be deserialized, the instantiate event is dropped
		/// silently.
		/// </summary>
		public void Recv_OnInstantiate(uint playerId, ref PrefabPrameter parameter, bool serverResult)
		{
			System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
			if (!Converter.Deserialize(ref hashtable, ref parameter.parameter) )
			{
				return;
			}

			MrsPrefabGenerator.OnInstantiate(serverResult, parameter.prefabName.text.ToString(), playerId, parameter.uniqueId, hashtable);
		}

		/// <summary>
		/// Updates the owner id that IsHost compares against. room_id is not compared with the
		/// current room, and no event is raised.
		/// </summary>
		public void Recv_SetOwnerPlayer(ulong room_id, uint owner_player_id)
		{
			if (m_room == null)
			{
				Mrs.MRS_LOG_ERR("Recv_SetOwnerPlayer Fail. Not in Room.");
				return;
			}
			m_room.SetOwnerId(owner_player_id);
		}

		/// <summary>
		/// Forwarded straight to the prefab generator with no room check.
		/// </summary>
		public void Recv_OnDestroy(uint playerId, ref PrefabPrameter parameter, bool serverResult)
		{
			MrsPrefabGenerator.OnDestroy(playerId, parameter.uniqueId, serverResult);
		}


		/// <summary>
		/// Parameters are decoded first. The target identity is looked up by owner and id, and the
		/// call is dropped if the identity is unknown. recvOptions is reset and loaded from the
		/// received option, and a failure there also cancels the call.
		/// </summary>
		public void Recv_RPC(RoomRPCResultRequest response)
		{
			object[] parameters = null;

			if( !Converter.Deserialize(ref parameters, response.data) )
			{
				return;
			}

			MrsIdentity identity = MrsIdentityAccessor.GetIdentity(response.ownerID, response.ID);

			if(identity!=null)
			{
				identity.recvOptions.data.Clear();

				if( !Converter.Deserialize( ref identity.recvOptions.data, ref response.option ) )
				{
					return;
				}

				identity.OnRPC(response.methodName.text, parameters);
			}
		}

		/// <summary>
		/// Same steps as Recv_RPC, ending in OnOperatableRPC.
		/// </summary>
		public void Recv_OperatableRPC(RoomRPCResultRequest response)
		{
			object[] parameters = null;

			if( !Converter.Deserialize(ref parameters, response.data) )
			{
				return;
			}

			MrsIdentity identity = MrsIdentityAccessor.GetIdentity(response.ownerID, response.ID);

			if(identity!=null)
			{
				identity.recvOptions.data.Clear();

				if( !Converter.Deserialize( ref identity.recvOptions.data, ref response.option ) )
				{
					return;
				}

				identity.OnOperatableRPC(response.methodName.text, parameters);
			}
		}

		/// <summary>
		/// Dispatches through the normal OnRPC handler, with the sync command added as an extra
		/// first argument.
		/// </summary>
		public void Recv_SyncRPC(RoomSyncRPCResultRequest response)
		{
			object[] parameters = null;

			if( !Converter.Deserialize(ref parameters, response.roomRPCResultRequest.data) )
			{
				return;
			}

			MrsIdentity identity = MrsIdentityAccessor.GetIdentity(response.roomRPCResultRequest.ownerID, response.roomRPCResultRequest.ID);

			if(identity!=null)
			{
				// For example, decoded parameters [a, b] become [sync, a, b], so handlers of sync
				// RPCs receive one more argument than was sent.
				object [] callParam = new object[parameters.Length+1];
				callParam[0] = response.sync;
				Array.Copy(parameters, 0, callParam, 1, parameters.Length);

				identity.recvOptions.data.Clear();

				if( !Converter.Deserialize( ref identity.recvOptions.data, ref response.roomRPCResultRequest.option ) )
				{
					return;
				}

				identity.OnRPC(response.roomRPCResultRequest.methodName.text, callParam);
			}
		}

		public void Recv_VoiceChatData(ref RoomRPCResultRequest response)
		{
			// Expects the two-element array SendVoice packs. Any other length is ignored, and the
			// casts below throw if the elements have other types.
			object[] output = (object[])MrsPacketFactory.Unpack<object>(response.data.data);

			if(output.Length==2)
			{
				object[] args = (object[])output[0];
				byte[] voice = (byte[])output[1];

				MrsIdentity identity = MrsIdentityAccessor.GetIdentity(response.ownerID, response.ID);

				if(identity!=null)
				{
					identity.recvOptions.data.Clear();

					if( !Converter.Deserialize( ref identity.recvOptions.data, ref response.option ) )
					{
						return;
					}

					// The voice length passed on is the received array's length, which equals the
					// voice_size the sender used.
					identity.OnSetVoice(args, voice, voice.Length);
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole list from the request, then notifies listeners once after all entries
		/// are added.
		/// </summary>
		public void Recv_UpdateRoomList(RoomListRequest request)
		{
			// 受け取ったルームの一覧でクリア
			m_roomList.Clear();
			for (int i = 0; i < request.roomListLength; i++)
			{
				SummryRoomParameter info = request.roomList[i];
				// Listed rooms get a join time of 0, unlike the joined room, which takes
				// request.joinTime.
				var room = new MrsInternalRoom(info.roomId, info.roomParameters.roomName.text.ToString(), info.ownerId, 0);

				// ルームパラメータ設定
				Dictionary<string, object> roomParam = new Dictionary<string, object>();
				Converter.Deserialize(ref roomParam, ref info.roomParameters.roomParameters, info.roomParameters.roomParameterLength);
				room.SetRoomParameter(ref roomParam);

				m_roomList.Add(room);
			}

			MrsIdentityAccessor.OnUpdateRoomList();
		}

		/// <summary>
		/// Null-conditional invoke, so a health check with no listener is a no-op.
		/// </summary>
		public void Recv_HelthCheck()
		{
			// 監視者に通知
			OnHelthCheck?.Invoke();
		}

		/// <summary>
		/// Only logs. The result does not change the client's state.
		/// </summary>
		public void Recv_StartRecordingResult(RecordingResult result)
		{
			switch (result)
			{
				case mrs.STREAM.RecordingResult.MRS_RECORDING_RESULT_SUCCESS:
					Logger.MRSEXT_LOG_INFO("Start Recording.");
					break;
				case mrs.STREAM.RecordingResult.MRS_RECORDING_RESULT_FAILURE:
					Logger.MRSEXT_LOG_ERR("Start Recording Failure.");
					break;
				case mrs.STREAM.RecordingResult.MRS_RECORDING_RESULT_ALREADY_START:
					Logger.MRSEXT_LOG_ERR("Already Start Recording");
					break;
				default:
				break;
			}
		}
		/// <summary>
		/// An ALREADY_START result on end is neither logged nor acted on.
		/// </summary>
		public void Recv_EndRecordingResult(RecordingResult result)
		{
			switch (result)
			{
				case mrs.STREAM.RecordingResult.MRS_RECORDING_RESULT_SUCCESS:
					Logger.MRSEXT_LOG_INFO("End Recording.");
					break;
				case mrs.STREAM.RecordingResult.MRS_RECORDING_RESULT_FAILURE:
					Logger.MRSEXT_LOG_ERR("End Recording Failure.");
					break;
				case mrs.STREAM.RecordingResult.MRS_RECORDING_RESULT_NOT_START:
					Logger.MRSEXT_LOG_ERR("Not Start Recording");
					break;
				case mrs.STREAM.RecordingResult.MRS_RECORDING_RESULT_ALREADY_START:
					break;
				default:
					break;
			}
		}


		/// @endcond

		private class SendReserveRPCRequest
		{
			/// <summary>
			/// Drains the three queues in a fixed order and sends each record with its stored
			/// option bits. Each sent record goes back to its pool for reuse.
			/// </summary>
			public bool SendRequest(MrsRoomConnector connector)
			{
				while(m_sendRPCList.Count > 0)
				{
					var reserve = m_sendRPCList.Dequeue();
					connector.SendRPC(reserve.options, ref reserve.request);
					// After this, the record is in the pool and may be overwritten by the next
					// GetAvailableRequest, so it must not be used after sending.
					AddAvailableRequest(reserve);
				}

				while(m_sendOperatableRPCList.Count > 0)
				{
					var reserve = m_sendOperatableRPCList.Dequeue();
					connector.SendOperatableRPC(reserve.options, ref reserve.request);
					AddAvailableRequest(reserve);
				}

				while(m_sendSyncRPCList.Count > 0)
				{
					var reserve = m_sendSyncRPCList.Dequeue();
					connector.SendSyncRPC(reserve.options, ref reserve.request);
					AddAvailableRequest(reserve);
				}

				return true;
			}

			/// <summary>
			/// Queued records are dropped without being returned to any pool.
			/// </summary>
			public bool ClearRequest()
			{
				m_sendRPCList.Clear();
				m_sendOperatableRPCList.Clear();
				m_availableList.Clear();
				return true;
			}

			/// <summary>
			/// A reused record keeps every field from its last use. Callers therefore overwrite all
			/// fields they send, as SendRPC does when it clears options and lengths first.
			/// </summary>
			public ReserveRequest GetAvailableRequest()
			{
				ReserveRequest reserve = null;
				if(m_availableList.Count>0)
				{
					reserve = m_availableList.Dequeue();
				}
				else
				{
					reserve = new ReserveRequest();
				}
				return reserve;
			}

			/// <summary>
			/// Sync records have their own pool, because their request type differs from normal RPC
			/// records.
			/// </summary>
			public ReserveSyncRequest GetAvailableSyncRequest()
			{
				ReserveSyncRequest reserve = null;
				if(m_syncAvailableList.Count>0)
				{
					reserve = m_syncAvailableList.Dequeue();
				}
				else
				{
					reserve = new ReserveSyncRequest();
				}
				return reserve;
			}

			/// <summary>
			/// Each Reserve method only enqueues and always returns true.
			/// </summary>
			public bool ReserveRPC(ReserveRequest record)
			{
				m_sendRPCList.Enqueue(record);
				return true;
			}
			public bool ReserveOperatableRPC(ReserveRequest record)
			{
				m_sendOperatableRPCList.Enqueue(record);
				return true;
			}
			public bool ReserveSyncRPC(ReserveSyncRequest record)
			{
				m_sendSyncRPCList.Enqueue(record);
				return true;
			}

			/// <summary>
			/// The two overloads send each record type back to its matching pool.
			/// </summary>
			public void AddAvailableRequest(ReserveRequest record)
			{
				m_availableList.Enqueue(record);
			}
			public void AddAvailableRequest(ReserveSyncRequest record)
			{
				m_syncAvailableList.Enqueue(record);
			}

		// Operator
		public class ReserveRequest
			{
				/// <summary>
				/// Bit flags handed to the connector together with the request when the record is
				/// sent.
				/// </summary>
				public ushort options;
				/// <summary>
				/// The request is allocated once per record and reused each time the record is
				/// taken from the pool.
				/// </summary>
				public RoomRPCRequest request = new RoomRPCRequest();
			}

			/// <summary>
			/// Sync counterpart of ReserveRequest.
			/// </summary>
			public class ReserveSyncRequest
			{
				public ushort options;
				public RoomSyncRPCRequest request = new RoomSyncRPCRequest();
			}

		/// <summary>
		/// Order is preserved only within each queue. RPC A, then operatable B, then RPC C are sent
		/// as A, C, B.
		/// </summary>
		private Queue<ReserveRequest>	 m_sendRPCList = new Queue<ReserveRequest>();
			private Queue<ReserveRequest>	 m_sendOperatableRPCList = new Queue<ReserveRequest>();
			private Queue<ReserveSyncRequest> m_sendSyncRPCList = new Queue<ReserveSyncRequest>();

			/// <summary>
			/// Pools of sent records that are waiting for reuse.
			/// </summary>
			private Queue<ReserveRequest>	 m_availableList = new Queue<ReserveRequest>();
			private Queue<ReserveSyncRequest> m_syncAvailableList = new Queue<ReserveSyncRequest>();
		}

		/// <summary>
		/// The request fields below are reused across calls, and each Send method overwrites the
		/// fields it uses before handing the record to the connector.
		/// </summary>
		private SendReserveRPCRequest m_sendReserveRPCRequest = new SendReserveRPCRequest();
		private CreateRoomRequest m_createRoomRequest = new CreateRoomRequest();
		private DeleteRoomRequest m_deleteRoomRequest = new DeleteRoomRequest();
		private JoinRoomRequest m_joinRoomRequest = new JoinRoomRequest();
		private KickByTypeRequest m_kickByTypeRequest = new KickByTypeRequest();
		private KickByPlayerIdsRequest m_kickByPlayerIdsRequest = new KickByPlayerIdsRequest();
		private UpdateRoomParameterRequest m_updateRoomParameterRequest = new UpdateRoomParameterRequest();
		private UpdatePlayerParameterRequest m_updatePlayerParameterRequest = new UpdatePlayerParameterRequest();
		private PrefabPrameter m_prefabPrameterRequest = new PrefabPrameter();
		
		/// <summary>
		/// Payloads shared by every parameter-update event. They are refilled before each
		/// notification.
		/// </summary>
		private RoomParameterData 	m_roomParameterData = new RoomParameterData();
		private PlayerParameterData m_playerParameterData = new PlayerParameterData();

		private Options m_options = new Options();

		/// <summary>
		/// The enum values run in connection order. DISCONNECT, as the zero value, is the starting
		/// state.
		/// </summary>
		private enum STATE
		{
			DISCONNECT,
			CONNECTING_SERVER,
			SERVER_CONNECTED,
			IN_ROOM
		};
	}
}

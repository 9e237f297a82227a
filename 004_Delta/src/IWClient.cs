/*
 * Runs a single MonoBehaviour that owns one real-time connection. ConnectServer opens one attempt
 * per port, and the static native callbacks look each attempt up by handle in attempts and keep
 * the first one that connects. Records then flow through on_read_record to the receiver hooks.
 * Join, entity, ping and chat calls write through iw.Client on conn and are dropped while not
 * connected or not in a room. inRoom is set by a successful join answer and cleared when the
 * player's entity is removed or the connection drops; a drop while in a room starts up to
 * RECONNECT_MAX new connect rounds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AOT;
using UnityEngine;
using Delta.Network.RealTime;
using iw;
using static Mrs;

/// <summary>
/// The real-time world client: one connection to the world server (the first port of a list that
/// answers), join/leave, entity sync, ping and chat over the records of iw.Client.
/// </summary>
public partial class IWClient : MonoBehaviour
{
	public enum NearcastPosition { Inside, OutsideNear, OutsideFar }

	/// <summary>
	/// One connect attempt on one port of the list given to ConnectServer.
	/// </summary>
	public class ConnectionState
	{
		public IntPtr conn;
		public PortData port;
		/// <summary>
		/// Every attempt starts as CONNECTING and ends as SUCCEEDED or FAILED.
		/// </summary>
		public RealtimeConst.CONNECTION_STATE state = RealtimeConst.CONNECTION_STATE.CONNECTING;
	}

	public delegate void MrsDelegate();
	public delegate void MrsErrorDelegate(MrsConnectionError error);
	public delegate void ReconnectDelegate(uint tryNum);
	public delegate void JoinFailDelegate(ResultCode code);
	public delegate void OtherRoomDelegate(ulong user_id);
	public delegate void MrsUpdateDelegate(ulong server_eid, ushort offset, byte[] data);
	public delegate void MrsPositionDelegate(ulong server_eid, int x, int y, int z);
	public delegate void HolderDelegate(ulong server_eid, ulong holder_eid);
	public delegate void EntityQueryDelegate(ulong server_eid, ulong uuid, ulong holder_eid, int et, byte[] data);
	public delegate void UnicastDelegate(ulong from_user_id, ulong from_entity_id, ushort offset, byte[] data);
	public delegate void EntityCreateDelegate(ulong server_eid, double create_time, ushort len);
	public delegate void EntityRemoveDelegate(ulong server_eid);
	public delegate void SysMsgDelegate(ushort type, byte[] data);

	public static MrsDelegate OnConnect, OnDisConnect, OnJoinRoom, OnLeftRoom, OnInvalidDisconnected, OnConnectionNotFound;
	public static MrsErrorDelegate OnError;
	public static ReconnectDelegate OnRecconectTry;
	public static JoinFailDelegate OnJoinRoomFailed;
	public static OtherRoomDelegate OnOtherJoinRoom, OnOtherDisconnected;
	public static MrsUpdateDelegate OnEntityUpdate;
	public static MrsPositionDelegate OnEntityPosition;
	public static HolderDelegate OnHolder;
	public static EntityQueryDelegate OnEntityQuery;
	public static UnicastDelegate OnUnicastResult;
	public static EntityCreateDelegate OnEntityCreate;
	public static EntityRemoveDelegate OnEntityRemove;
	public static SysMsgDelegate OnSysMsg;

	/// <summary>
	/// Nearcast ranges in world units; the login and room answers set them.
	/// </summary>
	public static float NearDistance = 3f;
	public static float FarDistance = 20f;
	public static bool isWorldCheck = false;

	/// <summary>
	/// Record counters the debug overlay shows and clears.
	/// </summary>
	public static uint mrsReadRecordNum, mrsReadRecordSize, mrsWriteRecordNum, mrsWriteRecordSize;

	/// <summary>
	/// Times the client tries again after losing the connection while in a room.
	/// </summary>
	public const uint RECONNECT_MAX = 3;

	static IWClient instance;
	/// <summary>
	/// The native callbacks are static methods, so they find their attempt by handle here; it is
	/// static so that the lookup needs no instance.
	/// </summary>
	static readonly Dictionary<IntPtr, ConnectionState> attempts = new Dictionary<IntPtr, ConnectionState>();

	/// <summary>
	/// Implemented beside ClientReceiver (IWClient.Receiver.cs): the record decoder and its handlers.
	/// </summary>
	partial void HookReceiver();
	partial void UnhookReceiver();
	partial void ReadRecord(IntPtr connection, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr payload, uint payload_len);
	partial void EndPersonalChannel();

	public static IWClient Instance
	{
		get
		{
			// Searches the scene before creating a new GameObject. AddComponent runs Awake at
			// once, and Awake assigns instance too.
			if (instance == null)
			{
				instance = FindObjectOfType<IWClient>();
				if (instance == null)
					instance = new GameObject("IWClient").AddComponent<IWClient>();
			}
			return instance;
		}
	}

	/// <summary>
	/// Unlike Instance, this never creates a client.
	/// </summary>
	public static bool InstanceExist { get { return instance != null; } }

	public List<ConnectionState> connectionList = new List<ConnectionState>();

	/// <summary>
	/// IntPtr.Zero means not connected; on_connect sets it to the winning attempt's handle.
	/// </summary>
	IntPtr conn = IntPtr.Zero;
	/// <summary>
	/// lastPorts, lastAddr and lastTimeout keep the last ConnectServer arguments so that Reconnect
	/// can repeat the call.
	/// </summary>
	PortData[] lastPorts;
	string lastAddr;
	uint lastTimeout;
	/// <summary>
	/// Zero means no reconnect is in progress. on_disconnect sets it to 1, and each Reconnect call
	/// increments it.
	/// </summary>
	uint reconnectTry;
	float lastPing;

	public bool isConnect { get { return conn != IntPtr.Zero; } }
	public bool inRoom { get; private set; }
	public ulong UserID { get; private set; }
	public ulong PlayerEntityID { get; private set; }
	public ulong CurrentChatUserID { get; set; }

	/// <summary>
	/// Round trip of the last ping in seconds.
	/// </summary>
	public double Ping { get; private set; }

	void Awake()
	{
		// Destroy(this) removes only the duplicate component, not its GameObject.
		if (instance != null && instance != this)
		{
			Destroy(this);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);

		// Every outgoing record passes through write_record, so the write counters see it.
		iw.Client.write_func = write_record;
		HookReceiver();

		mrs_initialize();
	}

	void Update()
	{
		mrs_update();
		// realtimeSinceStartup ignores time scale. A ping therefore goes out once more than
		// IWTime.PING_PERIOD real seconds have passed since the last one, including the ping sent
		// on join.
		if (inRoom && Time.realtimeSinceStartup - lastPing > IWTime.PING_PERIOD)
			ImmidiatePing();
	}

	void OnDestroy()
	{
		// Only the live instance tears down, so a duplicate destroyed in Awake leaves the
		// connection open.
		if (instance != this)
			return;
		// Handles are closed before mrs_finalize, while the library is still initialized.
		Disconnect();
		mrs_finalize();
		attempts.Clear();
		instance = null;
		UnhookReceiver();
	}

	void OnApplicationQuit()
	{
		if (inRoom)
			Leave(true);
	}

	#region CONNECT
	/// <summary>
	/// Tries every port of the list at once; the first that connects is kept and the others are
	/// closed. When none answers, OnConnectionNotFound is raised.
	/// </summary>
	public void ConnectServer(PortData[] ports, string addr, uint timeout_msec = 20000)
	{
		// Old attempts are closed before the list is cleared, so no handle from an earlier call
		// stays open.
		Disconnect();
		lastPorts = ports;
		lastAddr = addr;
		lastTimeout = timeout_msec;
		connectionList.Clear();
		foreach (var port in ports)
		{
			var state = new ConnectionState { port = port };
			connectionList.Add(state);
			state.conn = mrs_connect(port.type, addr, port.port, timeout_msec);
			// A zero handle never enters attempts, so no callback can arrive for it and it counts
			// as failed at once.
			if (state.conn == IntPtr.Zero)
			{
				state.state = RealtimeConst.CONNECTION_STATE.FAILED;
				continue;
			}
			attempts[state.conn] = state;
			mrs_set_connect_callback(state.conn, on_connect);
			mrs_set_read_record_callback(state.conn, on_read_record);
			mrs_set_error_callback(state.conn, on_error);
			mrs_set_disconnect_callback(state.conn, on_disconnect);
		}
		// Reports at once when every port failed synchronously; otherwise on_disconnect repeats
		// this check as attempts fail.
		CheckNotFound();
	}

	/// <summary>
	/// Closes every attempt and the connection at once; OnDisConnect is raised here, not later.
	/// </summary>
	public void Disconnect()
	{
		foreach (var state in connectionList)
		{
			// Each handle is removed from attempts before it is closed, so a disconnect callback
			// for that handle finds no entry and returns. That is why OnDisConnect is raised here.
			// Zero handles were never added, so they are not closed.
			if (attempts.Remove(state.conn))
				mrs_close(state.conn);
		}
		if (!isConnect)
			return;
		conn = IntPtr.Zero;
		inRoom = false;
		OnDisConnect?.Invoke();
	}

	void CheckNotFound()
	{
		// TrueForAll is also true for an empty port list.
		if (connectionList.TrueForAll(s => s.state == RealtimeConst.CONNECTION_STATE.FAILED))
		{
			// A reconnect round in progress goes on to the next try instead of reporting not
			// found.
			if (reconnectTry > 0)
				Reconnect();
			else
				OnConnectionNotFound?.Invoke();
		}
	}

	/// <summary>
	/// After a connection lost in a room, connects again up to RECONNECT_MAX times; OnConnect then
	/// lets the room be joined again.
	/// </summary>
	void Reconnect()
	{
		// Trace after a drop in a room: tries run with reconnectTry 1, 2 and 3, which raise
		// OnRecconectTry with 0, 1 and 2. When the third round fails, reconnectTry is 4, so
		// OnInvalidDisconnected is raised and the counter is reset.
		if (reconnectTry > RECONNECT_MAX)
		{
			reconnectTry = 0;
			OnInvalidDisconnected?.Invoke();
			return;
		}
		OnRecconectTry?.Invoke(reconnectTry - 1);
		reconnectTry++;
		ConnectServer(lastPorts, lastAddr, lastTimeout);
	}

	[MonoPInvokeCallback(typeof(MrsConnectCallback))]
	static void on_connect(IntPtr connection, IntPtr connection_data)
	{
		ConnectionState state;
		if (!attempts.TryGetValue(connection, out state))
			return;
		var self = instance;
		// An attempt that connects after another one already won is closed and marked failed.
		if (self == null || self.isConnect)
		{
			state.state = RealtimeConst.CONNECTION_STATE.FAILED;
			attempts.Remove(connection);
			mrs_close(connection);
			return;
		}
		state.state = RealtimeConst.CONNECTION_STATE.SUCCEEDED;
		self.conn = connection;
		// A successful connection ends any reconnect round.
		self.reconnectTry = 0;
		mrs_connection_set_readbuf_max_size(connection, 9000000);
		foreach (var other in self.connectionList)
		{
			// The losing attempts are only marked FAILED, not closed. If one connects later, the
			// isConnect check above closes it.
			if (other != state && other.state == RealtimeConst.CONNECTION_STATE.CONNECTING)
				other.state = RealtimeConst.CONNECTION_STATE.FAILED;
		}
		OnConnect?.Invoke();
	}

	[MonoPInvokeCallback(typeof(MrsDisconnectCallback))]
	static void on_disconnect(IntPtr connection, IntPtr connection_data)
	{
		ConnectionState state;
		if (!attempts.TryGetValue(connection, out state))
			return;
		attempts.Remove(connection);
		var self = instance;
		if (self == null)
			return;
		// A failing attempt that was never the live connection only updates its state. It triggers
		// the not-found check only while no connection is held.
		if (self.conn != connection)
		{
			if (state.state == RealtimeConst.CONNECTION_STATE.CONNECTING)
				state.state = RealtimeConst.CONNECTION_STATE.FAILED;
			if (!self.isConnect)
				self.CheckNotFound();
			return;
		}
		// inRoom is read before it is cleared, so only a connection lost inside a room starts
		// reconnecting.
		bool lost = self.inRoom;
		self.conn = IntPtr.Zero;
		self.inRoom = false;
		OnDisConnect?.Invoke();
		if (lost)
		{
			self.reconnectTry = 1;
			self.Reconnect();
		}
	}

	[MonoPInvokeCallback(typeof(MrsErrorCallback))]
	static void on_error(IntPtr connection, IntPtr connection_data, MrsConnectionError status)
	{
		// Errors for handles no longer in attempts are ignored, as are the other callbacks.
		if (!attempts.ContainsKey(connection))
			return;
		OnError?.Invoke(status);
		// An error ends the connection: a failed attempt or a lost connection.
		on_disconnect(connection, connection_data);
	}

	[MonoPInvokeCallback(typeof(MrsReadRecordCallback))]
	static void on_read_record(IntPtr connection, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr payload, uint payload_len)
	{
		mrsReadRecordNum++;
		mrsReadRecordSize += payload_len;
		// Records arriving while no instance exists are counted but not decoded.
		instance?.ReadRecord(connection, connection_data, seqnum, options, payload_type, payload, payload_len);
	}

	static bool write_record(IntPtr connection, ushort options, ushort payload_type, byte[] payload, uint payload_len)
	{
		mrsWriteRecordNum++;
		mrsWriteRecordSize += payload_len;
		return mrs_write_record(connection, options, payload_type, payload, payload_len);
	}
	#endregion

	#region ROOM
	public void Join(ulong worldId, ulong userId, ulong accessKey, ushort sync_offset, ushort max_len)
	{
		if (!isConnect)
			return;
		// Set before the answer; join_result clears it when the join is refused.
		UserID = userId;
		iw.Client.send_join(conn, worldId, userId, accessKey, sync_offset, max_len);
	}

	public void Leave(bool disconnect)
	{
		// Leave only sends the request. inRoom stays true until entity_remove_notify sees the
		// player's entity removed.
		if (isConnect)
			iw.Client.send_leave(conn, (byte)(disconnect ? 1 : 0));
	}

	void join_result(IntPtr co, ResultCode result_code, ulong entity_id)
	{
		if (result_code == ResultCode.RESULTCODE_SUCCESS)
		{
			inRoom = true;
			PlayerEntityID = entity_id;
			// Refreshes Ping and server time at once, rather than waiting a full PING_PERIOD.
			ImmidiatePing();
			OnJoinRoom?.Invoke();
		}
		else
		{
			UserID = 0;
			OnJoinRoomFailed?.Invoke(result_code);
		}
	}

	/// <summary>
	/// The removal of the player's own entity is the server's answer to leave.
	/// </summary>
	void entity_remove_notify(IntPtr co, ulong server_eid)
	{
		// OnLeftRoom runs before OnEntityRemove, and OnEntityRemove is raised for the player's own
		// entity too.
		if (inRoom && server_eid == PlayerEntityID)
		{
			inRoom = false;
			PlayerEntityID = 0;
			OnLeftRoom?.Invoke();
		}
		OnEntityRemove?.Invoke(server_eid);
	}
	#endregion

	#region ENTITY
	public void EntityNearcastPosition(ulong eid, Transform t, ushort offset, float pf, byte[] data, bool broadcast = false)
	{
		if (!inRoom)
			return;
		int x = 0, y = 0, z = 0;
		IwSdk.Component.Gimmick.IW_GimmickSynchronize.ConvertNearcastPosition(t, ref x, ref y, ref z);
		// The broadcast flag is sent as 1 or 0.
		iw.Client.send_entity_nearcast_pos(conn, eid, x, y, z, offset, pf, (byte)(broadcast ? 1 : 0), data);
	}

	public void EntityNearcast(ulong eid, ushort offset, float pf, byte[] data, bool broadcast = false)
	{
		if (inRoom)
			iw.Client.send_entity_nearcast(conn, eid, offset, pf, (byte)(broadcast ? 1 : 0), data);
	}

	public void UserUnicast(ulong userID, ushort offset, byte[] data)
	{
		if (inRoom)
			iw.Client.send_user_unicast(conn, userID, offset, data);
	}

	public void CreateEntity(float lifetime, int x, int y, int z, byte[] data, ushort max_len, bool logout_destroy = false)
	{
		if (inRoom)
			iw.Client.send_entity_create(conn, lifetime, x, y, z, data, max_len, (byte)(logout_destroy ? 1 : 0));
	}

	public void RemoveEntity(ulong eid)
	{
		if (inRoom)
			iw.Client.send_entity_remove(conn, eid);
	}

	public void SetEntityHolder(ulong eid)
	{
		if (inRoom)
			iw.Client.send_entity_set_holder(conn, eid);
	}

	public void ReleaseHolder(ulong eid)
	{
		if (inRoom)
			iw.Client.send_entity_release_holder(conn, eid);
	}

	public void QueryEntity(ulong eid)
	{
		if (inRoom)
			iw.Client.send_entity_query(conn, eid);
	}

	public void QueryEntityByUUID(ulong uuid)
	{
		if (inRoom)
			iw.Client.send_uuid_query(conn, uuid);
	}
	#endregion

	#region PING
	public void ImmidiatePing()
	{
		if (!isConnect)
			return;
		// lastPing is both the schedule for Update and the send time that pong echoes.
		lastPing = Time.realtimeSinceStartup;
		iw.Client.send_ping(conn, 0, lastPing);
	}

	/// <summary>
	/// The pong echoes the send time, so the difference is the full round trip.
	/// </summary>
	void pong(IntPtr co, float send_time, double current_time)
	{
		IWTime.UpdateServerTime(current_time);
		// For example, a ping sent at 10.00 s whose pong arrives at 10.08 s gives a Ping of 0.08
		// s.
		Ping = Time.realtimeSinceStartup - send_time;
	}
	#endregion

	#region CHAT
	public void Whisper(ulong userID, string message)
	{
		if (inRoom)
			iw.Client.send_whisper(conn, userID, new UTF8Encoding(false).GetBytes(message));
	}

	public void WaitingLineNum()
	{
		if (inRoom)
			iw.Client.send_get_serial_number(conn);
	}

	public void PersonalVoiceChat(ulong userID)
	{
		if (!inRoom)
			return;
		// The partner is stored before any answer arrives; OnPersonalVoiceFail and
		// OnPersonalVoiceStop clear it.
		CurrentChatUserID = userID;
		iw.Client.send_pchat_request(conn, userID);
	}

	public void StopPersonalVoiceChat()
	{
		// The stop is sent only when a partner is set, but local state is always cleared and the
		// channel ended.
		if (inRoom && CurrentChatUserID != 0)
			iw.Client.send_pchat_stop(conn);
		OnPersonalVoiceStop();
	}

	public void OnPersonalVoiceFail()
	{
		// Unlike OnPersonalVoiceStop, this leaves the voice channel untouched.
		CurrentChatUserID = 0;
	}

	public void OnPersonalVoiceStop()
	{
		CurrentChatUserID = 0;
		EndPersonalChannel();
	}
	#endregion

	#region NEARCAST RANGE
	public static float ComputeNearcastDistance(Vector3 a, Vector3 b)
	{
		return Vector3.Distance(a, b);
	}

	public static bool InsideNearcastRange(Vector3 self, Vector3 other)
	{
		// True for both Inside and OutsideNear, since only FarDistance is tested.
		return ComputeNearcastDistance(self, other) < FarDistance;
	}

	public static NearcastPosition GetNearcastPosition(Vector3 self, Vector3 other)
	{
		float d = ComputeNearcastDistance(self, other);
		// Both bounds are strict. With the defaults 3 and 20, d = 2 gives Inside, d = 5 gives
		// OutsideNear, and d = 20 gives OutsideFar.
		return d < NearDistance ? NearcastPosition.Inside : d < FarDistance ? NearcastPosition.OutsideNear : NearcastPosition.OutsideFar;
	}
	#endregion
}

/*
 * Drives many simulated client connections through a native networking library. Awake routes the
 * library's write function and received-message handlers here, then initializes the library.
 * ConnectServer opens a handle, and on_connect wraps each handle in a DummyUnit stored in the
 * static connections map. Every later handler looks up its unit in that map, updates the unit's
 * room state and forwards to the matching static delegate. The send methods act only for units in
 * a room, and Update pumps the library and sends periodic pings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using AOT;
using System;
using iw;

public class IWDummyClient : Mrs 
{
    /// <summary>
    /// Per-connection state: the native handle, whether the unit is in a room, the user and player
    /// entity IDs set around a join, and the last measured round-trip time.
    /// </summary>
    public class DummyUnit
    {
        public DummyUnit(IntPtr co)
        {
            conn = co;
        }

        public IntPtr conn { get; private set; }
        /// <summary>
        /// Queried from the library on every read rather than cached.
        /// </summary>
        public bool isConnect { get { return mrs_connection_is_connected(conn); } }
        public bool inRoom { get; set; }
        public ulong UserID { get; set; }
        public ulong PlayerEntityID { get; set; }

        /// <summary>
        /// Both are in seconds of Time.realtimeSinceStartup. Because lastPing starts at 0, the
        /// first ping can go out only once startup time passes five seconds.
        /// </summary>
        double lastPing = 0;
        double pingValue = 0;
        public double Ping {
            get { return pingValue; }
        }

        /// <summary>
        /// Sends at most one ping every five seconds, and only while in a room. The send time goes
        /// with the ping and comes back to RecievePong as sendTime.
        /// </summary>
        public void SendPing() {
            var t = Time.realtimeSinceStartup;
            if (inRoom && t - lastPing > 5) {
                Client.send_ping (conn, 6, t);
                lastPing = t;
            }
        }

        /// <summary>
        /// Round-trip time is now minus the echoed send time. For example, a ping sent at 12.0 and
        /// answered at 12.3 gives 0.3 seconds.
        /// </summary>
        public void RecievePong(float sendTime, double current_time) {
            pingValue = Time.realtimeSinceStartup - sendTime;
        }

        public Delta.Network.RealTime.MunObjSync Sync { get; set; }
    }

    /// <summary>
    /// Static, so it is shared by every instance. It is keyed by the native handle, which is how
    /// each handler finds its unit.
    /// </summary>
    static Dictionary<IntPtr, DummyUnit> connections = new Dictionary<IntPtr, DummyUnit> ();
    public static Dictionary<IntPtr, DummyUnit> Connections { get { return connections; } }

    /// <summary>
    /// Player entity ID from the most recent successful join on any connection.
    /// </summary>
    public ulong ActorEntityID { get; private set; }

    public static double AvgPing {
        get {
            // LINQ Average and Max throw on an empty sequence, so an empty map returns 0. Units
            // that have had no pong yet count with a ping of 0.
            if (Connections.Count <= 0)
                return 0;
            return Connections.Values.Select (c => c.Ping).Average ();
        }
    }

    public static double MaxPing {
        get {
            if (Connections.Count <= 0)
                return 0;
            return Connections.Values.Select (c => c.Ping).Max ();
        }
    }
    
    /// <summary>
    /// Static hooks for outside code. Each is null until assigned, and every call site checks for
    /// null first.
    /// </summary>
    public delegate void MrsDelegate(DummyUnit unit);
    public static MrsDelegate OnConnect = null;
    public static MrsDelegate OnDisConnect = null;
    public static MrsDelegate OnJoinRoom = null;
    public static MrsDelegate OnLeftRoom = null;

    public delegate void MrsErrorDelegate(DummyUnit unit, MrsConnectionError error);
    public static MrsErrorDelegate OnError = null;

    public delegate void JoinFailDelegate(DummyUnit unit, ResultCode code);
    public static JoinFailDelegate OnJoinRoomFailed = null;
    public delegate void OtherRoomDelegate(DummyUnit unit, ulong user_id);
    public static OtherRoomDelegate OnOtherJoinRoom = null;
    public static OtherRoomDelegate OnOtherDisconnected = null;
    
    public delegate void MrsUpdateDelegate(DummyUnit unit, ulong server_eid, UInt16 offset, byte[] data);
    public static MrsUpdateDelegate OnEntityUpdate = null;
    public delegate void MrsPositionDelegate(DummyUnit unit, ulong server_eid, int x, int y, int z);
    public static MrsPositionDelegate OnEntityPosition = null;
    public delegate void HolderDelegate(DummyUnit unit, ulong server_eid, ulong holder_eid);
    public static HolderDelegate OnHolder = null;
    public delegate void EntityCreateDelegate(DummyUnit unit, ulong server_eid, double create_time, UInt16 len);
    public static EntityCreateDelegate OnEntityCreate = null;
    public delegate void EntityRemoveDelegate(DummyUnit unit, ulong server_eid);
    public static EntityRemoveDelegate OnEntityRemove = null;

    void Awake() 
    {
        // Outgoing records are written through the library, and each incoming message type is
        // routed to an instance handler below. All of them are assigned before mrs_initialize.
        iw.Client.write_func = Mrs.mrs_write_record;
        
        ClientReceiver.join_result = join_result;
        ClientReceiver.join_notify = join_notify;
        ClientReceiver.leave_notify = leave_notify;
        ClientReceiver.entity_remove_notify = entity_remove_notify;

        ClientReceiver.entity_update = entity_update;
        ClientReceiver.entity_position = entity_position;
        ClientReceiver.entity_holder = entity_holder;
        
        ClientReceiver.entity_create_result = entity_create_result;
        
        ClientReceiver.pong = pong;

        Mrs.mrs_initialize();
        // Library options are set only after initialization.
        Mrs.mrs_mru_set_crc32_enabled(true);

        Mrs.mrs_mru_set_client_peer_limit(1000);
        Mrs.mrs_mru_set_sendq_size(2048);
    }

    void Update() 
    {
        // Pumps the library once per frame, then gives every unit a chance to ping. SendPing
        // itself skips units not in a room or pinged within five seconds.
        Mrs.mrs_update();
        foreach (var item in Connections.Values) {
            item.SendPing ();
        }
    }

    void OnDestroy() 
    {
        // The connection map is static, so it is cleared here so that a later instance does not
        // start with handles from the finalized library.
        Mrs.mrs_finalize();
        connections.Clear();
    }
	
	public void ConnectServer(Mrs.MrsConnectionType type, string addr, UInt16 port, UInt32 timeout_msec)
    {
        // No DummyUnit exists yet at this point; it is created only when the connect callback
        // fires, so callers wait for OnConnect before using the unit.
        var co = Mrs.mrs_connect(type, addr, port, (UInt32)timeout_msec);
        Mrs.mrs_set_connect_callback(co, on_connect);
        // Incoming records go to iw.Client's reader rather than directly to this class.
        Mrs.mrs_set_read_record_callback(co, iw.Client.readRecordCallback);
        Mrs.mrs_set_error_callback(co, on_error);
        Mrs.mrs_set_disconnect_callback(co, on_disconnect);
    }

    public void Disconnect(DummyUnit unit) {
        if (unit != null)
            Mrs.mrs_close(unit.conn);
    }	
    
    #region CONNECT
	/// <summary>
	/// Native callbacks are static and carry MonoPInvokeCallback, which AOT builds need so that
	/// native code can call managed code.
	/// </summary>
	[MonoPInvokeCallback(typeof( Mrs.MrsConnectCallback ))]
    static void on_connect(IntPtr connection, IntPtr connection_data)
    {
        // Raises this connection's read buffer limit before any of its data is handled.
        Mrs.mrs_connection_set_readbuf_max_size(connection, 9000000);

        var unit = new DummyUnit(connection);
        // Dictionary.Add throws if the handle is already registered.
        connections.Add(connection, unit);
        
        if (OnConnect != null)
            OnConnect(unit);
    }

    [MonoPInvokeCallback(typeof( Mrs.MrsDisconnectCallback ))]
    static void on_disconnect(IntPtr connection, IntPtr connection_data)
    {
        if (connections.ContainsKey(connection))
        {
            // The delegate runs before removal, so handlers can still see the unit. Unknown
            // handles are ignored.
            if (OnDisConnect != null)
                OnDisConnect(connections[connection]);

            connections.Remove(connection);
        }
    }

    [MonoPInvokeCallback(typeof( Mrs.MrsErrorCallback ))]
    static void on_error(IntPtr connection, IntPtr connection_data, MrsConnectionError status)
    {
        // Errors are only reported; the unit stays in the map until the disconnect callback
        // removes it.
        if (connections.ContainsKey(connection))
        {
            if (OnError != null)
                OnError(connections[connection], status);
        }
    }
	#endregion

	#region JOIN

    /// <summary>
    /// Rejoining from inside a room first sends a leave and resets local state. UserID is set
    /// before the request is sent, and join_result clears it again on failure.
    /// </summary>
    public void Join(DummyUnit unit, ulong worldId, ulong userId, ulong accessKey, UInt16 sync_offset, UInt16 max_len)
    {
        if (unit != null)
        {
            if (unit.inRoom)
            {
                Leave(unit);
                // The old player entity's removal must not be taken as leaving for good.
                unit.inRoom = false;
                // With PlayerEntityID at 0, the removal notice for the old entity no longer
                // matches in entity_remove_notify, so the connection is not closed.
                unit.PlayerEntityID = 0;
            }

            unit.UserID = userId;
            Client.send_join(unit.conn, worldId, userId, accessKey, sync_offset, max_len);
        }
    }
    
    /// <summary>
    /// Sends even when the unit is not in a room. The disconnect flag is encoded as byte 1 or 0.
    /// </summary>
    public void Leave(DummyUnit unit, bool disconnect = false) {
        if (unit != null)
            Client.send_leave(unit.conn, (byte)(disconnect ? 1 : 0));
    }

    /// <summary>
    /// Converts the transform to integer coordinates and sends them with the payload at the given
    /// offset. It then logs the payload size in DummyBatchLog under that offset. Nothing is sent or
    /// logged outside a room.
    /// </summary>
    public void EntityNearcastPosition(DummyUnit unit, ulong eid, Transform t, UInt16 offset, float pf, byte[] data, bool broadcast = false)
    {
        if (unit != null && unit.inRoom)
        {
            int x = 0, y = 0, z = 0;
            IwSdk.Component.Gimmick.IW_GimmickSynchronize.ConvertNearcastPosition(t, ref x, ref y, ref z);
            Client.send_entity_nearcast_pos(unit.conn, eid, x, y, z, offset, pf, (byte)(broadcast ? 1 : 0), data);

            DummyBatchLog.Instance.AddRecord(eid, (int)offset, data.Length);
        }
    }

    /// <summary>
    /// Same as EntityNearcastPosition but without a position.
    /// </summary>
    public void EntityNearcast(DummyUnit unit, ulong eid, UInt16 offset, float pf, byte[] data, bool broadcast = false)
    {
        if (unit != null && unit.inRoom)
        {
            Client.send_entity_nearcast(unit.conn, eid, offset, pf, (byte)(broadcast ? 1 : 0), data);
            DummyBatchLog.Instance.AddRecord(eid, (int)offset, data.Length);
        }
    }
    
    public void SetEntityHolder(DummyUnit unit, ulong eid)
    {
        if (unit != null && unit.inRoom)
        {
            Client.send_entity_set_holder(unit.conn, eid);
        }
    }

    public void ReleaseHolder(DummyUnit unit, ulong eid)
    {
        if (unit != null && unit.inRoom)
        {
            Client.send_entity_release_holder(unit.conn, eid);
        }
    }

    public void CreateEntity(DummyUnit unit, float lifetime, int x, int y, int z, byte[] data, UInt16 max_len, bool logout_destroy = false)
    {
        if (unit != null && unit.inRoom)
        {
            // logout_destroy is sent as byte 1 or 0.
            Client.send_entity_create(unit.conn, lifetime, x, y, z, data, max_len, (byte)(logout_destroy ? 1 : 0));
        }
    }

    public void RemoveEntity(DummyUnit unit, ulong eid)
    {
        if (unit != null && unit.inRoom)
        {
            Client.send_entity_remove(unit.conn, eid);
        }
    }
    #endregion

    #region MRSCLIENT CALLBACK
    /// <summary>
    /// These handlers index connections directly, so they require the handle to have been
    /// registered by on_connect; an unknown handle throws KeyNotFoundException.
    /// </summary>
    void join_result(IntPtr co, ResultCode result_code, ulong entity_id)
    {
        var unit = connections[co];

        if (result_code == ResultCode.RESULTCODE_SUCCESS)
        {
            // On success the unit is marked in the room and its player entity is stored, which
            // entity_remove_notify later compares against. A ping is attempted at once, still
            // subject to the five-second rule.
            unit.inRoom = true;
            unit.PlayerEntityID = entity_id;
            ActorEntityID = entity_id;

            unit.SendPing();
            
            if (OnJoinRoom != null)
                OnJoinRoom(unit);
        }
        else
        {
            // On failure, the UserID set in Join is cleared.
            unit.UserID = 0;
            if (OnJoinRoomFailed != null)
                OnJoinRoomFailed(unit, result_code);
        }
    }

    void join_notify(IntPtr co, ulong user_id)
    {
        var unit = connections[co];
        
        if (OnOtherJoinRoom != null)
            OnOtherJoinRoom(unit, user_id);
    }

    void leave_notify(IntPtr co, ulong user_id)
    {
        var unit = connections[co];

        if (OnOtherDisconnected != null)
            OnOtherDisconnected(unit, user_id);
    }

    void entity_update(IntPtr co, UInt64 server_eid, UInt16 offset, byte[] data)
    {        
        var unit = connections[co];

        if (OnEntityUpdate != null)
            OnEntityUpdate(unit, server_eid, offset, data);
    }

    void entity_position(IntPtr co, UInt64 server_eid, int x, int y, int z)
    {
        var unit = connections[co];
        
        if (OnEntityPosition != null)
            OnEntityPosition(unit, server_eid, x, y, z);
    }

    void entity_holder(IntPtr co, UInt64 server_eid, UInt64 holder_eid)
    {
        var unit = connections[co];
        
        if (OnHolder != null)
            OnHolder(unit, server_eid, holder_eid);
    }

    void entity_create_result(IntPtr co, UInt64 server_eid, double create_time, UInt16 len)
    {
        var unit = connections[co];
        
        if (OnEntityCreate != null)
            OnEntityCreate(unit, server_eid, create_time, len);
    }

    void entity_remove_notify(IntPtr co, UInt64 server_eid)
    {
        var unit = connections[co];

        // Removal of this unit's own player entity means it has left the room: it is marked out,
        // OnLeftRoom fires and the connection is closed. OnEntityRemove still fires afterwards for
        // every removal, including this one.
        if (server_eid == unit.PlayerEntityID)
        {
            unit.inRoom = false;

            if (OnLeftRoom != null)
                OnLeftRoom(unit);

            Mrs.mrs_close(co);
        }

        if (OnEntityRemove != null)
            OnEntityRemove(unit, server_eid);
    }

    void pong(IntPtr co, float sendTime, double current_time) {
        // Server time is updated from every pong, even one for a handle no longer in the map. Only
        // registered units get a new ping value.
        IWTime.UpdateServerTime(current_time);

        if( connections.ContainsKey( co ) ) {
            connections [co].RecievePong(sendTime, current_time);
        }
    }

    #endregion

    void OnApplicationQuit()
    {
        // Sends a leave with the disconnect flag set for every unit still registered.
        foreach (var item in connections.Values) {
            Leave (item, true);
        }
    }
}

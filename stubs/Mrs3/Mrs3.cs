// Stands in for Mrs3, the voice engine's binding of the native record library: numbered connections
// in a context, carrying records (options byte, payload type, payload) over the Mrs replacement's
// TCP link (MrsLink). Every connection type connects over TCP. Callbacks fire from mrs_update; a connection is
// connected (writable) from the mrs_update that reports it, as a network connect is. Redirect sends every connection
// to one endpoint (the voice server stand-in on 127.0.0.1), as the proxy setting does for HTTP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class Mrs3
{
    public enum MrsConnectionType { UNKNOWN = 0, None = UNKNOWN, TCP = 1, UDP = 2, MRU = 3, WS = 4, WSS = 5 }

    public enum MrsErrorCode { NONE = 0, CONNECT_TIMEOUT = 1, CONNECT_REFUSED = 2, DISCONNECTED = 3 }

    public delegate void MrsConnectCallback(long conn);
    public delegate void MrsDisconnectCallback(long conn);
    public delegate void MrsErrorCallback(long conn, MrsErrorCode code);
    public delegate void MrsReadRecordCallback(long conn, byte options, ushort payload_type, IntPtr payload, uint payload_len);
    public delegate bool MrsSendRecordFunction(long conn, byte options, ushort payload_type, byte[] payload, uint payload_len);

    class Conn
    {
        public MrsLink link;
        public MrsConnectCallback onConnect;
        public MrsDisconnectCallback onDisconnect;
        public MrsErrorCallback onError;
        public MrsReadRecordCallback onRead;
        public volatile bool connected;
    }

    static readonly Dictionary<long, Conn> conns = new Dictionary<long, Conn>();
    static readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();
    static long nextId;

    /// <summary>Where every connection goes in place of the address and port it names; null: the address named.</summary>
    public static System.Net.IPEndPoint Redirect;

    public static void mrs_initialize() { }

    public static void mrs_finalize()
    {
        lock (conns)
        {
            foreach (var c in conns.Values) c.link.Close();
            conns.Clear();
        }
    }

    public static long mrs_context_create(int connections, int options) { return 1; }

    /// <summary>Starts connecting at once and returns the connection's number; the outcome comes through the callbacks.</summary>
    public static long mrs_connect(long ctx, int type, string addr, ushort port, int timeout_msec, int sendbuf, int recvbuf)
    {
        var c = new Conn();
        long id;
        lock (conns)
        {
            id = ++nextId;
            conns[id] = c;
        }
        var to = Redirect;
        c.link = MrsLink.Connect(to != null ? to.Address.ToString() : addr, to != null ? to.Port : port, (uint)timeout_msec, (link, kind, options, payloadType, seq, payload) =>
        {
            switch (kind)
            {
                case MrsLink.Kind.Connected: events.Enqueue(() => { c.connected = true; c.onConnect?.Invoke(id); }); break;
                case MrsLink.Kind.Disconnected: events.Enqueue(() => { Forget(id); c.onDisconnect?.Invoke(id); }); break;
                case MrsLink.Kind.Error: events.Enqueue(() => { Forget(id); c.onError?.Invoke(id, (MrsErrorCode)options); }); break;
                case MrsLink.Kind.Record: events.Enqueue(() => Deliver(c, id, (byte)options, payloadType, payload)); break;
            }
        });
        return id;
    }

    static void Forget(long id)
    {
        lock (conns) conns.Remove(id);
    }

    static void Deliver(Conn c, long id, byte options, ushort payloadType, byte[] payload)
    {
        var h = GCHandle.Alloc(payload, GCHandleType.Pinned);
        try { c.onRead?.Invoke(id, options, payloadType, h.AddrOfPinnedObject(), (uint)payload.Length); }
        finally { h.Free(); }
    }

    static Conn Get(long id)
    {
        Conn c;
        lock (conns) return conns.TryGetValue(id, out c) ? c : null;
    }

    public static void mrs_set_connect_callback(long conn, MrsConnectCallback cb) { var c = Get(conn); if (c != null) c.onConnect = cb; }
    public static void mrs_set_disconnect_callback(long conn, MrsDisconnectCallback cb) { var c = Get(conn); if (c != null) c.onDisconnect = cb; }
    public static void mrs_set_error_callback(long conn, MrsErrorCallback cb) { var c = Get(conn); if (c != null) c.onError = cb; }
    public static void mrs_set_read_record_callback(long conn, MrsReadRecordCallback cb) { var c = Get(conn); if (c != null) c.onRead = cb; }

    /// <summary>Runs the callbacks of everything that happened since the last call.</summary>
    public static void mrs_update()
    {
        Action a;
        while (events.TryDequeue(out a)) a();
    }

    public static bool mrs_send_record(long conn, byte options, ushort payload_type, byte[] payload, uint payload_len)
    {
        var c = Get(conn);
        return c != null && c.link.Write(options, payload_type, payload, (int)payload_len);
    }

    /// <summary>Greater than 0 when a record of the given size can be sent now, 0 while connecting (until an
    /// mrs_update has reported the connection), less than 0 when there is no such connection (never made, closed or lost).</summary>
    public static int mrs_connection_is_writable(long conn, int size)
    {
        var c = Get(conn);
        return c == null ? -1 : c.connected && c.link.IsConnected ? 1 : 0;
    }

    public static void mrs_connection_close(long conn)
    {
        var c = Get(conn);
        if (c == null) return;
        Forget(conn);
        c.link.Close();
    }
}

// Stands in for the C# binding of the native record library "Mrs" (class Mrs with the mrs_* calls).
// No native library is served: this replacement carries records over TCP through MrsLink, and
// every callback fires from mrs_update on the caller's thread, as the native library does.
// All connection types (TCP, MRU, WS...) travel over TCP here; the MRU settings are kept only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class Mrs : UnityEngine.MonoBehaviour
{
    public enum MrsConnectionType { INVALID, MRS_CONNECTION_TYPE_TCP, MRS_CONNECTION_MRU, WS, WSS, PUN }
    public enum MrsConnectionError { CONNECTION_TIMEOUT = 1, CONNECT_ERROR = 2, CONNECTION_LIMIT_OVER = 3 }
    public enum MrsCipherType { SEED_128_CBC = 1 }
    public enum MrsLogLevel { MRS_EMERG, MRS_ALERT, MRS_CRIT, MRS_ERROR, MRS_WARNING, MRS_NOTICE, MRS_INFO, MRS_DEBUG }
    public enum MrsError { MRS_NO_ERROR, MRS_NOT_INITIALIZED, MRS_INVALID_CONNECTION_TYPE, MRS_INVALID_CONNECTION }

    public delegate void MrsConnectCallback(IntPtr connection, IntPtr connection_data);
    public delegate void MrsDisconnectCallback(IntPtr connection, IntPtr connection_data);
    public delegate void MrsErrorCallback(IntPtr connection, IntPtr connection_data, MrsConnectionError status);
    public delegate void MrsKeyExchangeCallback(IntPtr connection, IntPtr connection_data);
    public delegate void MrsReadRecordCallback(IntPtr connection, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr payload, uint payload_len);

    public const string MRS_VERSION_KEY = "mrs";
    const uint VERSION = 0x00030100;

    class Conn
    {
        public IntPtr handle;
        public MrsLink link;
        public MrsConnectCallback onConnect;
        public MrsDisconnectCallback onDisconnect;
        public MrsErrorCallback onError;
        public MrsKeyExchangeCallback onKeyExchange;
        public MrsReadRecordCallback onRecord;
    }

    struct Event
    {
        public Conn conn;
        public MrsLink.Kind kind;
        public ushort options, type;
        public uint seqnum;
        public byte[] payload;
    }

    static readonly Dictionary<IntPtr, Conn> s_conns = new Dictionary<IntPtr, Conn>();
    static readonly ConcurrentQueue<Event> s_events = new ConcurrentQueue<Event>();
    static readonly Dictionary<IntPtr, MrsCipherType> s_ciphers = new Dictionary<IntPtr, MrsCipherType>();
    static readonly Dictionary<string, IntPtr> s_strings = new Dictionary<string, IntPtr>();
    static long s_nextHandle;
    static int s_initCount;
    static MrsError s_lastError;
    static MrsLogLevel s_logLevel = MrsLogLevel.MRS_INFO;
    static uint s_keepAliveMsec = 10000;
    static uint s_sendqSize, s_peerLimit;
    static bool s_crc32;

    public static bool mrs_initialize()
    {
        s_initCount++;
        return true;
    }

    /// <summary>Closes every connection once the last user finalizes.</summary>
    public static void mrs_finalize()
    {
        if (s_initCount == 0 || --s_initCount > 0) return;
        foreach (var c in s_conns.Values) c.link.Close();
        s_conns.Clear();
        while (s_events.TryDequeue(out _)) { }
    }

    public static IntPtr mrs_connect(MrsConnectionType type, string addr, ushort port, uint timeout_msec)
    {
        if (s_initCount == 0) { s_lastError = MrsError.MRS_NOT_INITIALIZED; return IntPtr.Zero; }
        if (type == MrsConnectionType.INVALID || !Enum.IsDefined(typeof(MrsConnectionType), type))
        {
            s_lastError = MrsError.MRS_INVALID_CONNECTION_TYPE;
            return IntPtr.Zero;
        }
        var conn = new Conn { handle = new IntPtr(++s_nextHandle) };
        s_conns[conn.handle] = conn;
        conn.link = MrsLink.Connect(addr, port, timeout_msec, (link, kind, options, payloadType, seqnum, payload) =>
            s_events.Enqueue(new Event { conn = conn, kind = kind, options = options, type = payloadType, seqnum = seqnum, payload = payload }));
        return conn.handle;
    }

    static Conn Find(IntPtr connection)
    {
        Conn c;
        if (s_conns.TryGetValue(connection, out c)) return c;
        s_lastError = MrsError.MRS_INVALID_CONNECTION;
        return null;
    }

    public static void mrs_set_connect_callback(IntPtr connection, MrsConnectCallback callback) { var c = Find(connection); if (c != null) c.onConnect = callback; }
    public static void mrs_set_disconnect_callback(IntPtr connection, MrsDisconnectCallback callback) { var c = Find(connection); if (c != null) c.onDisconnect = callback; }
    public static void mrs_set_error_callback(IntPtr connection, MrsErrorCallback callback) { var c = Find(connection); if (c != null) c.onError = callback; }
    public static void mrs_set_read_record_callback(IntPtr connection, MrsReadRecordCallback callback) { var c = Find(connection); if (c != null) c.onRecord = callback; }

    /// <summary>The disconnect callback follows from a later mrs_update; a connection still connecting just goes.</summary>
    public static void mrs_close(IntPtr connection)
    {
        var c = Find(connection);
        if (c == null) return;
        if (!c.link.IsConnected) s_conns.Remove(connection);
        c.link.Close();
    }

    public static bool mrs_connection_is_connected(IntPtr connection)
    {
        var c = Find(connection);
        return c != null && c.link.IsConnected;
    }

    public static bool mrs_write_record(IntPtr connection, ushort options, ushort payload_type, byte[] payload, uint payload_len)
    {
        var c = Find(connection);
        return c != null && c.link.Write(options, payload_type, payload, (int)payload_len);
    }

    public static void mrs_connection_set_readbuf_max_size(IntPtr connection, uint value)
    {
        var c = Find(connection);
        if (c != null) c.link.ReadBufMax = value;
    }

    public static IntPtr mrs_cipher_create(MrsCipherType type)
    {
        var cipher = new IntPtr(++s_nextHandle);
        s_ciphers[cipher] = type;
        return cipher;
    }

    public static bool mrs_set_cipher(IntPtr connection, IntPtr cipher)
    {
        var c = Find(connection);
        if (c == null || !s_ciphers.ContainsKey(cipher)) return false;
        c.link.HasCipher = true;
        return true;
    }

    public static bool mrs_key_exchange(IntPtr connection, MrsKeyExchangeCallback callback)
    {
        var c = Find(connection);
        if (c == null) return false;
        c.onKeyExchange = callback;
        return c.link.StartKeyExchange();
    }

    /// <summary>Fires the queued connect, key exchange, record, error and disconnect callbacks.</summary>
    public static unsafe void mrs_update()
    {
        Event e;
        while (s_events.TryDequeue(out e))
        {
            var c = e.conn;
            if (!s_conns.ContainsKey(c.handle)) continue;
            switch (e.kind)
            {
                case MrsLink.Kind.Connected:
                    c.onConnect?.Invoke(c.handle, IntPtr.Zero);
                    break;
                case MrsLink.Kind.KeyExchanged:
                    c.onKeyExchange?.Invoke(c.handle, IntPtr.Zero);
                    break;
                case MrsLink.Kind.Record:
                    fixed (byte* p = e.payload)
                    {
                        c.onRecord?.Invoke(c.handle, IntPtr.Zero, e.seqnum, e.options, e.type, (IntPtr)p, (uint)e.payload.Length);
                    }
                    break;
                case MrsLink.Kind.Error:
                    s_conns.Remove(c.handle);
                    c.onError?.Invoke(c.handle, IntPtr.Zero, (MrsConnectionError)e.options);
                    break;
                case MrsLink.Kind.Disconnected:
                    s_conns.Remove(c.handle);
                    c.onDisconnect?.Invoke(c.handle, IntPtr.Zero);
                    break;
            }
        }
    }

    public static void mrs_set_keep_alive_update_msec(uint msec) { s_keepAliveMsec = msec; }

    /// <summary>Sends a keep-alive record on every connection idle for longer than the keep-alive time.</summary>
    public static void mrs_update_keep_alive()
    {
        long now = Environment.TickCount64;
        foreach (var c in s_conns.Values)
        {
            if (c.link.IsConnected && now - c.link.LastSendTicks >= s_keepAliveMsec) c.link.Write(0, MrsLink.KEEP_ALIVE, null, 0);
        }
    }

    public static void mrs_mru_set_sendq_size(uint size) { s_sendqSize = size; }
    public static void mrs_mru_set_crc32_enabled(bool enabled) { s_crc32 = enabled; }
    public static void mrs_mru_set_client_peer_limit(uint limit) { s_peerLimit = limit; }

    public static uint mrs_get_version(string key) { return key == MRS_VERSION_KEY || key == MrsRoom.MRS_ROOM_VERSION_KEY ? VERSION : 0; }

    public static MrsError mrs_get_last_error() { return s_lastError; }
    public static IntPtr mrs_get_error_string(MrsError error) { return Native(error.ToString()); }
    public static IntPtr mrs_get_connection_error_string(MrsConnectionError error) { return Native(error.ToString()); }

    /// <summary>Native strings are made once per text and kept, as the library's static strings are.</summary>
    static IntPtr Native(string text)
    {
        IntPtr p;
        if (!s_strings.TryGetValue(text, out p)) s_strings[text] = p = Marshal.StringToHGlobalAnsi(text);
        return p;
    }

    public static string ToString(IntPtr str) { return str == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(str); }

    public static void mrs_set_output_log_level(MrsLogLevel level) { s_logLevel = level; }
    public static MrsLogLevel mrs_get_output_log_level() { return s_logLevel; }

    public static void mrs_output_log(MrsLogLevel level, string message)
    {
        if (level <= s_logLevel) Console.Error.WriteLine("[mrs " + level + "] " + message);
    }

    static void Log(MrsLogLevel level, string format, object[] args)
    {
        if (level <= s_logLevel) mrs_output_log(level, args == null || args.Length == 0 ? format : string.Format(format, args));
    }

    public static void MRS_LOG_EMERG(string format, params object[] args) { Log(MrsLogLevel.MRS_EMERG, format, args); }
    public static void MRS_LOG_ALERT(string format, params object[] args) { Log(MrsLogLevel.MRS_ALERT, format, args); }
    public static void MRS_LOG_CRIT(string format, params object[] args) { Log(MrsLogLevel.MRS_CRIT, format, args); }
    public static void MRS_LOG_ERR(string format, params object[] args) { Log(MrsLogLevel.MRS_ERROR, format, args); }
    public static void MRS_LOG_WARNING(string format, params object[] args) { Log(MrsLogLevel.MRS_WARNING, format, args); }
    public static void MRS_LOG_NOTICE(string format, params object[] args) { Log(MrsLogLevel.MRS_NOTICE, format, args); }
    public static void MRS_LOG_INFO(string format, params object[] args) { Log(MrsLogLevel.MRS_INFO, format, args); }
    public static void MRS_LOG_DEBUG(string format, params object[] args) { Log(MrsLogLevel.MRS_DEBUG, format, args); }
}

// Stands in for the voice/video relay the 004 client's engine (cyvevik MMVVEngine over Mrs3) joins: speaks the records
// of 004_Delta/src/cyvevik/Client_MonoB.codetmpl.cs over the Mrs replacement's link, on 127.0.0.1 only. Rooms by id;
// casts relayed to their recipients (no distance here: a nearcast reaches the whole room); mics held by index.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    public static class VoiceServer
    {
        // Record types, client to server.
        const ushort PING = 1, JOIN = 3, LEAVE = 5, OTHERCAST = 6, BROADCAST = 7, ECHOBACK = 8, UNICAST = 9, REQUEST_USER_LIST = 13,
            GET_MIC = 15, PUT_MIC = 16, REQUEST_MIC_HOLDER_LIST = 17, UPDATE_POSITION = 19, NEARCAST = 21, COUNT = 22, CONFIG = 26, SET_APP_DATA = 27;
        // Record types, server to client.
        const ushort PONG = 2, JOIN_RESULT = 4, CAST = 10, USER_JOINED = 11, USER_LEFT = 12, USER_LIST_ENTRY = 14, MIC_HOLDER_LIST = 18,
            POSITION_CHANGED = 20, COUNT_RESULT = 23, APP_DATA_UPDATED = 28;
        // The audio format a relayed cast names: the client's cast frames name none, and are Opus (40 ms, 24 kHz, mono).
        const byte AUDIOFORMAT_OPUS_40MS_24KHZ_MONO = 0;

        public class User
        {
            public MrsLink link;
            public uint id, appIntId;
            public string room, appStrId;
            public byte[] appData = new byte[0];
            public int x, y, z;
            public readonly List<string> config = new List<string>();
        }

        static readonly object gate = new object();
        static readonly List<User> users = new List<User>();
        /// <summary>room -> mic index -> holder.</summary>
        static readonly Dictionary<string, Dictionary<byte, User>> mics = new Dictionary<string, Dictionary<byte, User>>();
        static uint nextId;
        static TcpListener listener;

        /// <summary>The port it listens on while started, else 0.</summary>
        public static int Port { get; private set; }

        /// <summary>The users in rooms now (a copy), for tests.</summary>
        public static List<User> Joined { get { lock (gate) return users.Where(u => u.room != null).ToList(); } }

        public static int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var l = listener;
            new Thread(() =>
            {
                while (true)
                {
                    Socket s;
                    try { s = l.AcceptSocket(); } catch (Exception) { return; }
                    var user = new User();
                    lock (gate) { user.id = ++nextId; users.Add(user); }
                    user.link = MrsLink.Accept(s, (link, kind, options, type, seq, payload) => OnLink(user, kind, type, payload));
                }
            }) { IsBackground = true, Name = "VoiceServer" }.Start();
            return Port = ((IPEndPoint)l.LocalEndpoint).Port;
        }

        public static void Stop()
        {
            listener?.Stop();
            listener = null;
            Port = 0;
            lock (gate)
            {
                foreach (var u in users.ToList()) u.link?.Close();
                users.Clear();
                mics.Clear();
            }
        }

        static void OnLink(User u, MrsLink.Kind kind, ushort type, byte[] p)
        {
            lock (gate)
            {
                if (kind == MrsLink.Kind.Disconnected) { Leave(u); users.Remove(u); }
                else if (kind == MrsLink.Kind.Record)
                {
                    try { Handle(u, type, new BinaryReader(new MemoryStream(p))); }
                    catch (EndOfStreamException) { }
                }
            }
        }

        static byte[] Bytes(BinaryReader r) { return r.ReadBytes(r.ReadInt32()); }

        static void Handle(User u, ushort type, BinaryReader r)
        {
            if (type == PING)
            {
                uint seq = r.ReadUInt32();
                Send(new[] { u }, PONG, new Rec().I32((int)seq).U64(r.ReadUInt64()));
                return;
            }
            if (type == JOIN)
            {
                Leave(u);
                u.room = Encoding.UTF8.GetString(Bytes(r));
                u.appStrId = Encoding.UTF8.GetString(Bytes(r));
                u.appIntId = r.ReadUInt32();
                r.ReadByte(); // the join's option bits (member events, nearcast flags)
                u.appData = Bytes(r);
                Send(new[] { u }, JOIN_RESULT, new Rec().I32((int)u.id).I32(0));
                Send(Room(u).Where(o => o != u), USER_JOINED, Entry(u));
                return;
            }
            if (u.room == null) return;
            var room = Room(u);
            switch (type)
            {
                case LEAVE: Leave(u); break;
                case OTHERCAST: case BROADCAST: case ECHOBACK: case UNICAST: case NEARCAST:
                {
                    ushort seq = r.ReadUInt16(), sub = r.ReadUInt16(), w = 0, h = 0;
                    if (type != NEARCAST) { w = r.ReadUInt16(); h = r.ReadUInt16(); }
                    uint to = type == UNICAST ? r.ReadUInt32() : 0;
                    byte[] data = Bytes(r);
                    var dest = type == BROADCAST ? room : type == ECHOBACK ? new[] { u } : type == UNICAST ? room.Where(o => o.id == to) : room.Where(o => o != u);
                    Send(dest, CAST, new Rec().I32((int)u.id).I32((int)u.appIntId).U16(0).U16(seq).U16(sub).U16(w).U16(h).U8(AUDIOFORMAT_OPUS_40MS_24KHZ_MONO).Bytes(data));
                    break;
                }
                case REQUEST_USER_LIST:
                    foreach (var o in room.Where(o => o != u)) Send(new[] { u }, USER_LIST_ENTRY, Entry(o));
                    break;
                case GET_MIC: case PUT_MIC:
                {
                    byte mic = r.ReadByte();
                    if (!mics.TryGetValue(u.room, out var held)) mics[u.room] = held = new Dictionary<byte, User>();
                    if (type == GET_MIC && !held.ContainsKey(mic)) held[mic] = u;
                    else if (type == PUT_MIC && held.TryGetValue(mic, out var h) && h == u) held.Remove(mic);
                    else break;
                    Send(room, MIC_HOLDER_LIST, MicHolders(u.room));
                    break;
                }
                case REQUEST_MIC_HOLDER_LIST: Send(new[] { u }, MIC_HOLDER_LIST, MicHolders(u.room)); break;
                case UPDATE_POSITION:
                    u.x = r.ReadInt32(); u.y = r.ReadInt32(); u.z = r.ReadInt32();
                    uint holder = mics.TryGetValue(u.room, out var m) && m.Count > 0 ? m.Values.First().id : 0;
                    Send(room.Where(o => o != u), POSITION_CHANGED, new Rec().I32((int)u.id).I32((int)holder).I32(u.x).I32(u.y).I32(u.z));
                    break;
                case COUNT:
                {
                    byte[] id = Bytes(r);
                    string name = Encoding.UTF8.GetString(id);
                    Send(new[] { u }, COUNT_RESULT, new Rec().Bytes(id).I32(users.Count(o => o.room == name)));
                    break;
                }
                case CONFIG: u.config.Add(Encoding.UTF8.GetString(Bytes(r))); break;
                case SET_APP_DATA:
                    u.appData = Bytes(r);
                    Send(room, APP_DATA_UPDATED, new Rec().I32((int)u.id).Bytes(u.appData).I32(0).Bytes(new byte[0]));
                    break;
            }
        }

        static List<User> Room(User u) { return users.Where(o => o.room == u.room).ToList(); }

        // A user's entry: the server's id of the user (what casts and positions name), its app id string and integer, its app data.
        static Rec Entry(User u) { return new Rec().I32((int)u.id).Bytes(Encoding.UTF8.GetBytes(u.appStrId)).I32((int)u.appIntId).Bytes(u.appData); }

        /// <summary>The mic slots of a room (the client keeps 16).</summary>
        const int MicSlots = 16;

        static Rec MicHolders(string room)
        {
            // one entry a mic index, as the client reads its slots by their place in the list (a free one: user 0, no id)
            mics.TryGetValue(room, out var held);
            var rec = new Rec().I32(MicSlots);
            for (byte i = 0; i < MicSlots; i++)
            {
                User h = null;
                if (held != null) held.TryGetValue(i, out h);
                rec.I32((int)(h?.id ?? 0)).Bytes(Encoding.UTF8.GetBytes(h?.appStrId ?? ""));
            }
            return rec;
        }

        static void Leave(User u)
        {
            if (u.room == null) return;
            var others = Room(u).Where(o => o != u).ToList();
            if (mics.TryGetValue(u.room, out var held))
                foreach (var k in held.Where(p => p.Value == u).Select(p => p.Key).ToList()) held.Remove(k);
            Send(others, USER_LEFT, new Rec().I32((int)u.id).Bytes(Encoding.UTF8.GetBytes(u.appStrId)).I32((int)u.appIntId));
            u.room = null;
        }

        static void Send(IEnumerable<User> to, ushort type, Rec rec)
        {
            foreach (var o in to.ToList()) o.link.Write(0, type, rec.Data, rec.Length);
        }
    }
}

// Stands in for the real-time world server the 004 client (IWClient) joins: speaks the records of
// 004_Delta/src/iw (Client_out.cs are its requests, Client_in.cs its answers) over the Mrs
// replacement's link, on 127.0.0.1 only. State lives in memory for the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers
{
    /// <summary>
    /// Listens on the loopback address, accepts each connection on one background thread and wraps
    /// it in an MrsLink whose records reach Handle through OnLink, all under the one gate lock that
    /// Allow, Joined, PushWorldMessage and Stop also take. A JOIN succeeds only with the key Allow
    /// stored for that world and user, and until a user has joined, every record but JOIN and PING
    /// is dropped. Entities, the allowed keys and the serial counter stay in memory until Stop, and
    /// Stop clears the entities and keys but leaves the entity id and serial counters as they are.
    /// </summary>
    public static class WorldServer
    {
        // Record types, client to server.
        const ushort JOIN = 1, NEARCAST_POS = 8, NEARCAST = 9, USER_UNICAST = 10, ENTITY_UNICAST = 11, ENTITY_CREATE = 13,
            ENTITY_REMOVE = 15, LEAVE = 17, SET_HOLDER = 18, RELEASE_HOLDER = 19, PING = 21, ENTITY_QUERY = 23, UUID_QUERY = 24,
            PCHAT_REQUEST = 27, PCHAT_ASK_RESULT = 29, PCHAT_STOP = 32, TCHAT = 34, WHISPER = 35, GET_SERIAL_NUMBER = 38,
            TEXT_CHAT = 41, TEXT_CHAT_EVENT_ALL = 42;
        // Record types, server to client.
        const ushort JOIN_RESULT = 2, ENTITY_UPDATE = 3, ENTITY_POSITION = 4, UNICAST_RESULT = 12, ENTITY_CREATE_RESULT = 14,
            ENTITY_REMOVE_NOTIFY = 16, ENTITY_HOLDER = 20, PONG = 22, ENTITY_QUERY_RESULT = 25, SYS_MSG = 26, PCHAT_ASK = 28,
            PCHAT_REQUEST_FAIL = 30, PCHAT_REQUEST_RESULT = 31, PCHAT_STOP_RESULT = 33, TCHAT_RESULT = 36,
            SERIAL_NUMBER_RESULT = 39, WORLD_MESSAGE = 40;
        // iw.ResultCode values.
        const int SUCCESS = 0, NOT_ALLOWED = 2, WORLD_NOT_FOUND = 3;
        const int ET_AVATAR = 1, ET_OBJECT = 2;
        const byte C_PERSONAL = 2;

        class User
        {
            public MrsLink link;
            public ulong world, userId, entity, chatWith;
        }

        class Entity
        {
            public ulong id, uuid, world, holder;
            public User owner;
            public int type, x, y, z;
            public bool logoutDestroy;
            public byte[] buffer = new byte[0];
        }

        static readonly object gate = new object();
        static readonly List<User> users = new List<User>();
        static readonly Dictionary<ulong, Entity> entities = new Dictionary<ulong, Entity>();
        // world id -> (user id -> access key) that the web API let in.
        static readonly Dictionary<ulong, Dictionary<ulong, ulong>> allowed = new Dictionary<ulong, Dictionary<ulong, ulong>>();
        static ulong nextEntity = 1, serial;

        public static int Port { get; private set; }
        static TcpListener listener;

        public static int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var l = listener;
            new Thread(() =>
            {
                while (true)
                {
                    Socket s;
                    try { s = l.AcceptSocket(); } catch (Exception) { return; }
                    var user = new User();
                    lock (gate) users.Add(user);
                    // The link's reader may hand over a record before Accept returns.
                    user.link = MrsLink.Accept(s, (link, kind, options, type, seq, payload) => { user.link = link; OnLink(user, kind, options, type, payload); });
                }
            }) { IsBackground = true, Name = "WorldServer" }.Start();
            return Port;
        }

        /// <summary>
        /// Stops listening, drops every connection and forgets the worlds.
        /// </summary>
        public static void Stop()
        {
            listener?.Stop();
            listener = null;
            lock (gate)
            {
                foreach (var u in users.ToList()) u.link?.Close();
                users.Clear();
                entities.Clear();
                allowed.Clear();
            }
        }

        /// <summary>
        /// Lets a user into a world with a key; the web API's room/allow calls it.
        /// </summary>
        public static void Allow(ulong world, ulong userId, ulong accessKey)
        {
            lock (gate)
            {
                if (!allowed.ContainsKey(world)) allowed[world] = new Dictionary<ulong, ulong>();
                allowed[world][userId] = accessKey;
            }
        }

        /// <summary>
        /// The user ids that have joined the world; the web API's room/user_list answers their accounts.
        /// </summary>
        public static ulong[] Joined(ulong world)
        {
            lock (gate) return users.Where(u => u.entity != 0 && u.world == world).Select(u => u.userId).Distinct().ToArray();
        }

        /// <summary>
        /// Pushes a world message (record 40) to everyone in the world.
        /// </summary>
        public static void PushWorldMessage(ulong world, ushort type, string message)
        {
            var data = System.Text.Encoding.UTF8.GetBytes(message);
            lock (gate) Send(users.Where(u => u.entity != 0 && u.world == world), WORLD_MESSAGE, Rec().U16(type).Bytes(data));
        }

        static double Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0; } }

        static void OnLink(User user, MrsLink.Kind kind, ushort options, ushort type, byte[] p)
        {
            lock (gate)
            {
                if (kind == MrsLink.Kind.Disconnected)
                {
                    Leave(user);
                    users.Remove(user);
                }
                else if (kind == MrsLink.Kind.Record)
                {
                    try { Handle(user, options, type, new BinaryReader(new MemoryStream(p))); }
                    catch (EndOfStreamException) { }
                }
            }
        }

        static void Handle(User u, ushort options, ushort type, BinaryReader r)
        {
            if (type == JOIN)
            {
                ulong world = r.ReadUInt64(), userId = r.ReadUInt64(), key = r.ReadUInt64();
                r.ReadUInt16();
                ushort maxLen = r.ReadUInt16();
                Dictionary<ulong, ulong> keys;
                ulong want;
                int code = !allowed.TryGetValue(world, out keys) ? WORLD_NOT_FOUND
                    : keys.TryGetValue(userId, out want) && want == key ? SUCCESS : NOT_ALLOWED;
                if (code == SUCCESS)
                {
                    Leave(u);
                    var e = NewEntity(world, u, ET_AVATAR, maxLen);
                    u.world = world;
                    u.userId = userId;
                    u.entity = e.id;
                }
                Send(u, JOIN_RESULT, Rec().I32(code).U64(code == SUCCESS ? u.entity : 0));
                return;
            }
            if (type == PING)
            {
                Send(u, PONG, Rec().F32(r.ReadSingle()).F64(Now), options);
                return;
            }
            if (u.entity == 0)
                return;
            var world_users = users.Where(o => o.entity != 0 && o.world == u.world);
            var others = world_users.Where(o => o != u);
            switch (type)
            {
                case NEARCAST_POS:
                case NEARCAST:
                {
                    var e = Find(r.ReadUInt64(), u);
                    int x = 0, y = 0, z = 0;
                    if (type == NEARCAST_POS) { x = r.ReadInt32(); y = r.ReadInt32(); z = r.ReadInt32(); }
                    ushort offset = r.ReadUInt16();
                    r.ReadSingle();
                    r.ReadByte();
                    var data = r.ReadBytes(r.ReadInt32());
                    if (e == null) return;
                    // An avatar's record keeps the size it joined with: a write past its end (an event such as a share's page) is relayed, not kept.
                    bool kept = offset + data.Length <= e.buffer.Length || e.type != ET_AVATAR;
                    if (offset + data.Length > e.buffer.Length && kept) Array.Resize(ref e.buffer, offset + data.Length);
                    if (kept) Buffer.BlockCopy(data, 0, e.buffer, offset, data.Length);
                    if (type == NEARCAST_POS)
                    {
                        e.x = x; e.y = y; e.z = z;
                        Send(others, ENTITY_POSITION, Rec().U64(e.id).I32(x).I32(y).I32(z));
                    }
                    Send(world_users, ENTITY_UPDATE, Rec().U64(e.id).U16(offset).Bytes(data));
                    break;
                }
                case USER_UNICAST:
                case ENTITY_UNICAST:
                {
                    ulong to = r.ReadUInt64();
                    ushort offset = r.ReadUInt16();
                    var data = r.ReadBytes(r.ReadInt32());
                    Entity target;
                    var dest = type == USER_UNICAST ? world_users.Where(o => o.userId == to)
                        : entities.TryGetValue(to, out target) && target.owner != null ? new[] { target.owner } : new User[0];
                    Send(dest, UNICAST_RESULT, Rec().U64(u.userId).U64(u.entity).U16(offset).Bytes(data));
                    break;
                }
                case ENTITY_CREATE:
                {
                    float lifetime = r.ReadSingle();
                    int x = r.ReadInt32(), y = r.ReadInt32(), z = r.ReadInt32();
                    var data = r.ReadBytes(r.ReadInt32());
                    ushort maxLen = r.ReadUInt16();
                    byte option = r.ReadByte();
                    var e = NewEntity(u.world, u, ET_OBJECT, Math.Max(maxLen, data.Length));
                    Buffer.BlockCopy(data, 0, e.buffer, 0, data.Length);
                    e.x = x; e.y = y; e.z = z;
                    e.logoutDestroy = option != 0;
                    Send(u, ENTITY_CREATE_RESULT, Rec().U64(e.id).F64(Now).U16(maxLen));
                    Send(others, ENTITY_POSITION, Rec().U64(e.id).I32(x).I32(y).I32(z));
                    Send(world_users, ENTITY_UPDATE, Rec().U64(e.id).U16(0).Bytes(data));
                    if (lifetime > 0)
                    {
                        ulong id = e.id;
                        new Timer(_ => { lock (gate) Remove(id); }, null, (int)(lifetime * 1000), Timeout.Infinite);
                    }
                    break;
                }
                case ENTITY_REMOVE:
                    Remove(r.ReadUInt64());
                    break;
                case LEAVE:
                    Leave(u);
                    break;
                case SET_HOLDER:
                case RELEASE_HOLDER:
                {
                    var e = Find(r.ReadUInt64(), u);
                    if (e == null) return;
                    if (type == SET_HOLDER && (e.holder == 0 || e.holder == u.entity)) e.holder = u.entity;
                    else if (type == RELEASE_HOLDER && e.holder == u.entity) e.holder = 0;
                    else { Send(u, ENTITY_HOLDER, Rec().U64(e.id).U64(e.holder)); return; }
                    Send(world_users, ENTITY_HOLDER, Rec().U64(e.id).U64(e.holder));
                    break;
                }
                case ENTITY_QUERY:
                case UUID_QUERY:
                {
                    ulong key = r.ReadUInt64();
                    var e = type == ENTITY_QUERY ? Find(key, u) : entities.Values.FirstOrDefault(o => o.world == u.world && o.uuid == key);
                    if (e == null && type == UUID_QUERY)
                    {
                        // A placed gimmick gets its entity on the first query for its uuid.
                        e = NewEntity(u.world, null, ET_OBJECT, 0);
                        e.uuid = key;
                    }
                    if (e == null)
                        Send(u, ENTITY_REMOVE_NOTIFY, Rec().U64(key));
                    else
                        Send(u, ENTITY_QUERY_RESULT, Rec().U64(e.id).U64(e.uuid).U64(e.holder).I32(e.type).Bytes(e.buffer));
                    break;
                }
                case PCHAT_REQUEST:
                {
                    ulong to = r.ReadUInt64();
                    var peer = others.FirstOrDefault(o => o.userId == to);
                    if (peer == null) { Send(u, PCHAT_REQUEST_FAIL, Rec()); return; }
                    u.chatWith = to;
                    Send(peer, PCHAT_ASK, Rec().U64(u.userId));
                    break;
                }
                case PCHAT_ASK_RESULT:
                {
                    int code = r.ReadInt32();
                    ulong caller = r.ReadUInt64();
                    var peer = others.FirstOrDefault(o => o.userId == caller && o.chatWith == u.userId);
                    if (peer == null) return;
                    if (code != SUCCESS) { peer.chatWith = 0; Send(peer, PCHAT_REQUEST_FAIL, Rec()); return; }
                    u.chatWith = caller;
                    Send(new[] { u, peer }, PCHAT_REQUEST_RESULT, Rec().U16((ushort)Port));
                    break;
                }
                case PCHAT_STOP:
                {
                    var peer = others.FirstOrDefault(o => o.userId == u.chatWith && o.chatWith == u.userId);
                    u.chatWith = 0;
                    if (peer != null) peer.chatWith = 0;
                    Send(peer == null ? new[] { u } : new[] { u, peer }, PCHAT_STOP_RESULT, Rec());
                    break;
                }
                case TCHAT:
                case TEXT_CHAT:
                case TEXT_CHAT_EVENT_ALL:
                {
                    byte channel = r.ReadByte();
                    var data = r.ReadBytes(r.ReadInt32());
                    bool everywhere = type == TEXT_CHAT_EVENT_ALL || (type == TEXT_CHAT && r.ReadByte() != 0);
                    Send(everywhere ? users.Where(o => o.entity != 0) : world_users, TCHAT_RESULT, Rec().U64(u.userId).U8(channel).Bytes(data));
                    break;
                }
                case WHISPER:
                {
                    ulong to = r.ReadUInt64();
                    var data = r.ReadBytes(r.ReadInt32());
                    Send(world_users.Where(o => o == u || o.userId == to), TCHAT_RESULT, Rec().U64(u.userId).U8(C_PERSONAL).Bytes(data));
                    break;
                }
                case GET_SERIAL_NUMBER:
                    Send(u, SERIAL_NUMBER_RESULT, Rec().U64(++serial));
                    break;
            }
        }

        static Entity NewEntity(ulong world, User owner, int type, int size)
        {
            var e = new Entity { id = nextEntity++, world = world, owner = owner, type = type, buffer = new byte[size] };
            entities[e.id] = e;
            return e;
        }

        static Entity Find(ulong id, User u)
        {
            Entity e;
            return entities.TryGetValue(id, out e) && e.world == u.world ? e : null;
        }

        static void Remove(ulong id)
        {
            Entity e;
            if (!entities.TryGetValue(id, out e)) return;
            entities.Remove(id);
            Send(users.Where(o => o.entity != 0 && o.world == e.world), ENTITY_REMOVE_NOTIFY, Rec().U64(id));
        }

        /// <summary>
        /// Takes the user out of its world: its avatar and the entities it made to die with it go,
        /// and everyone there (the user too) gets their remove notices; what it held is freed, and
        /// the others are told so as on a release.
        /// </summary>
        static void Leave(User u)
        {
            if (u.entity == 0) return;
            var gone = entities.Values.Where(e => e.owner == u && (e.type == ET_AVATAR || e.logoutDestroy)).Select(e => e.id).ToList();
            foreach (var e in entities.Values.Where(e => e.owner == u)) e.owner = null;
            foreach (var e in entities.Values.Where(e => e.holder == u.entity))
            {
                e.holder = 0;
                Send(users.Where(o => o != u && o.entity != 0 && o.world == e.world), ENTITY_HOLDER, Rec().U64(e.id).U64(0));
            }
            foreach (var id in gone) Remove(id);
            u.entity = 0;
        }

        static void Send(User u, ushort type, Rec rec, ushort options = 0)
        {
            u.link.Write(options, type, rec.Data, rec.Length);
        }

        static void Send(IEnumerable<User> to, ushort type, Rec rec)
        {
            foreach (var u in to.ToList()) Send(u, type, rec);
        }

        static Rec Rec() { return new Rec(); }
    }

    /// <summary>
    /// Little-endian record writer, the layout MrsGen reads.
    /// </summary>
    class Rec
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        public Rec() { w = new BinaryWriter(ms); }
        public byte[] Data { get { return ms.ToArray(); } }
        public int Length { get { return (int)ms.Length; } }
        public Rec U8(byte v) { w.Write(v); return this; }
        public Rec U16(ushort v) { w.Write(v); return this; }
        public Rec I32(int v) { w.Write(v); return this; }
        public Rec U64(ulong v) { w.Write(v); return this; }
        public Rec F32(float v) { w.Write(v); return this; }
        public Rec F64(double v) { w.Write(v); return this; }
        public Rec Bytes(byte[] v) { w.Write(v.Length); w.Write(v); return this; }
    }
}

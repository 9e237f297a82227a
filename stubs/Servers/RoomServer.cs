// Stands in for the real-time room server of 001_Theater: speaks MrsLink's framing and the room
// records that MrsClient, MrsRoomConnector and SessionToRoomServer send and expect (key exchange,
// create/join/leave/kick, player and room parameters, instantiate/destroy with server-assigned
// ids, RPC, operatable and sync RPC relay by target with buffering for late joiners, voice relay,
// recording and the health check). Listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Servers
{
    public class RoomServer
    {
        // Payload types, as mrs.STREAM.MrsPayloadType numbers them.
        const ushort CREATE_ROOM = 1, DELETE_ROOM = 3, DELETE_ROOM_RESPONSE = 4, JOIN_ROOM = 5, RPC = 10, OPERATABLE_RPC = 11,
            SYNC_RPC = 12, INSTANTIATE = 13, DESTROY = 14, SET_PLAYER_PARAMETER = 15, SET_ROOM_PARAMETER = 16, VOICE_CHAT_DATA = 18,
            KICK_BY_PLAYER_IDS = 19, KICK_BY_TYPE = 20, KICK_RESPONSE = 21, HEALTH_CHECK = 24, START_RECORDING = 25, END_RECORDING = 26;
        // mrs.STREAM.RecordingResult
        const byte REC_SUCCESS = 0, REC_FAILURE = 1, REC_ALREADY_START = 2, REC_NOT_START = 3;

        /// <summary>Where END_RECORDING writes the recorded records of a room.</summary>
        public static string RecordingFolder = Path.Combine(Path.GetTempPath(), "RoomServerRecordings");

        static readonly Dictionary<int, RoomServer> s_servers = new Dictionary<int, RoomServer>();

        class Player
        {
            public MrsLink link;
            public uint id;
            public string name = "";
            public Dictionary<string, byte[]> param = new Dictionary<string, byte[]>();
            public Room room;
        }

        class Room
        {
            public ulong id;
            public uint owner;
            public uint nextObjectId = 1;
            public List<Player> players = new List<Player>();
            public Dictionary<string, byte[]> param = new Dictionary<string, byte[]>();
            public List<(uint owner, uint id, byte[] rest)> objects = new List<(uint, uint, byte[])>();
            public List<byte[]> rpcs = new List<byte[]>(), operatableRpcs = new List<byte[]>(), syncRpcs = new List<byte[]>();
            public MemoryStream recording;
        }

        readonly object gate = new object();
        readonly Dictionary<ulong, Room> rooms = new Dictionary<ulong, Room>();
        readonly List<MrsLink> links = new List<MrsLink>();
        TcpListener listener;
        uint nextPlayerId = 1;

        public static int Start(int port)
        {
            var server = new RoomServer();
            server.listener = new TcpListener(IPAddress.Loopback, port);
            server.listener.Start();
            int bound = ((IPEndPoint)server.listener.LocalEndpoint).Port;
            lock (s_servers) s_servers[bound] = server;
            server.listener.BeginAcceptSocket(server.OnAccept, null);
            return bound;
        }

        public static void Stop(int port)
        {
            RoomServer server;
            lock (s_servers)
            {
                if (!s_servers.Remove(port, out server)) return;
            }
            server.listener.Stop();
            lock (server.gate)
            {
                foreach (var link in server.links.ToArray()) link.Close();
            }
        }

        void OnAccept(IAsyncResult ar)
        {
            Socket s;
            try
            {
                s = listener.EndAcceptSocket(ar);
            }
            catch (Exception)
            {
                return;
            }
            lock (gate) links.Add(MrsLink.Accept(s, OnLink));
            listener.BeginAcceptSocket(OnAccept, null);
        }

        void OnLink(MrsLink link, MrsLink.Kind kind, ushort options, ushort type, uint seqnum, byte[] payload)
        {
            lock (gate)
            {
                var player = link.Tag as Player ?? (Player)(link.Tag = new Player { link = link });
                if (kind == MrsLink.Kind.Disconnected)
                {
                    Leave(player, false);
                    links.Remove(link);
                }
                else if (kind == MrsLink.Kind.Record)
                {
                    try
                    {
                        Handle(player, options, type, new Rd(payload));
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("RoomServer: record type " + type + " dropped: " + e.Message);
                    }
                }
            }
        }

        void Handle(Player p, ushort options, ushort type, Rd r)
        {
            Room room = p.room;
            switch (type)
            {
                case CREATE_ROOM:
                    {
                        ulong id = r.U64();
                        bool exists = rooms.ContainsKey(id);
                        if (!exists) rooms[id] = new Room { id = id };
                        Event(p, rooms[id], exists ? MrsRoom.MrsRoomEvent.CREATE_ROOM_ERROR : MrsRoom.MrsRoomEvent.CREATE_ROOM, p.id,
                            exists ? MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_CANNOT_CREATE_ROOM : MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_SUCCESS, null);
                        break;
                    }
                case DELETE_ROOM:
                    {
                        var deleted = new List<ulong>();
                        for (int i = 0, n = r.I32(); i < n; i++)
                        {
                            Room gone;
                            if (!rooms.TryGetValue(r.U64(), out gone)) continue;
                            foreach (var member in gone.players.ToArray()) Leave(member, true);
                            rooms.Remove(gone.id);
                            deleted.Add(gone.id);
                        }
                        var w = new Wr().I16(0).I32(deleted.Count);
                        deleted.ForEach(id => w.U64(id));
                        p.link.Write(0, DELETE_ROOM_RESPONSE, w.Bytes(), w.Length);
                        break;
                    }
                case JOIN_ROOM:
                    Join(p, r);
                    break;
                case MrsRoomClient.ROOM_LEAVE:
                    if (room == null) Event(p, null, MrsRoom.MrsRoomEvent.LEAVE_ROOM_ERROR, p.id, MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_PLAYER_UNJOINED, null);
                    Leave(p, true);
                    break;
                case MrsRoomClient.ROOM_KICK:
                    r.U64();
                    Kick(p, new[] { r.U32() });
                    break;
                case KICK_BY_PLAYER_IDS:
                    {
                        r.U64();
                        r.U32();
                        var ids = new uint[r.I32()];
                        for (int i = 0; i < ids.Length; i++) ids[i] = r.U32();
                        Kick(p, ids);
                        break;
                    }
                case KICK_BY_TYPE:
                    // Only KickAll (0) names a group this server knows: everyone else in the room.
                    r.U32();
                    Kick(p, r.I32() == 0 && room != null ? room.players.Where(x => x != p).Select(x => x.id).ToArray() : new uint[0]);
                    break;
                case RPC:
                case OPERATABLE_RPC:
                case VOICE_CHAT_DATA:
                case SYNC_RPC:
                    Relay(p, options, type, r);
                    break;
                case INSTANTIATE:
                    if (room == null) break;
                    {
                        r.U32();
                        uint id = room.nextObjectId++;
                        byte[] rest = r.Rest();
                        room.objects.Add((p.id, id, rest));
                        byte[] response = new Wr().Bool(true).U32(id).Raw(rest).Bytes();
                        Broadcast(room.players, p, options, INSTANTIATE, response);
                    }
                    break;
                case DESTROY:
                    if (room == null) break;
                    {
                        uint id = r.U32();
                        bool found = room.objects.RemoveAll(o => o.owner == p.id && o.id == id) > 0;
                        byte[] response = new Wr().Bool(found).U32(id).Raw(r.Rest()).Bytes();
                        Broadcast(room.players.Where(x => x != p), p, options, DESTROY, response);
                    }
                    break;
                case SET_PLAYER_PARAMETER:
                    if (room == null) break;
                    Merge(p.param, r);
                    Broadcast(room.players, p, options, SET_PLAYER_PARAMETER, r.All);
                    break;
                case SET_ROOM_PARAMETER:
                    if (room == null) break;
                    Merge(room.param, r);
                    Broadcast(room.players.Where(x => x != p), p, options, SET_ROOM_PARAMETER, r.All);
                    break;
                case HEALTH_CHECK:
                    p.link.Write(0, HEALTH_CHECK, null, 0);
                    break;
                case START_RECORDING:
                    {
                        byte result = room == null ? REC_FAILURE : room.recording != null ? REC_ALREADY_START : REC_SUCCESS;
                        if (result == REC_SUCCESS) room.recording = new MemoryStream();
                        p.link.Write(0, START_RECORDING, new[] { result }, 1);
                        break;
                    }
                case END_RECORDING:
                    {
                        byte result = room == null ? REC_FAILURE : room.recording == null ? REC_NOT_START : REC_SUCCESS;
                        if (result == REC_SUCCESS)
                        {
                            string name = Path.GetFileName(r.Text());
                            if (name.Length == 0) name = "room" + room.id + "_" + DateTime.UtcNow.Ticks + ".rec";
                            try
                            {
                                Directory.CreateDirectory(RecordingFolder);
                                File.WriteAllBytes(Path.Combine(RecordingFolder, name), room.recording.ToArray());
                            }
                            catch (IOException)
                            {
                                result = REC_FAILURE;
                            }
                            room.recording = null;
                        }
                        p.link.Write(0, END_RECORDING, new[] { result }, 1);
                        break;
                    }
            }
        }

        void Join(Player p, Rd r)
        {
            ulong roomId = r.U64();
            uint wanted = r.U32();
            Room room;
            if (!rooms.TryGetValue(roomId, out room)) room = rooms[roomId] = new Room { id = roomId };
            if (p.room != null || (wanted != 0 && room.players.Any(x => x.id == wanted)))
            {
                Event(p, room, MrsRoom.MrsRoomEvent.JOIN_ROOM_ERROR, wanted, MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_PLAYER_ALREADY_JOINED, EmptyJoinResult(p));
                return;
            }
            while (rooms.Values.Any(x => x.players.Any(y => y.id == nextPlayerId))) nextPlayerId++;
            p.id = wanted != 0 ? wanted : nextPlayerId++;
            p.name = r.Text();
            p.param.Clear();
            Merge(p.param, r);
            p.room = room;
            room.players.Add(p);
            if (room.owner == 0) room.owner = p.id;

            var w = new Wr().Text("").Params(room.param).Player(p).U64(Now()).I32(room.players.Count - 1);
            foreach (var other in room.players) if (other != p) w.U32(other.id).Player(other);
            w.I32(room.rpcs.Count).Raws(room.rpcs).I32(room.operatableRpcs.Count).Raws(room.operatableRpcs).I32(room.syncRpcs.Count).Raws(room.syncRpcs);
            var owners = room.objects.Select(o => o.owner).Distinct().ToList();
            w.I32(owners.Count);
            foreach (uint owner in owners)
            {
                var mine = room.objects.Where(o => o.owner == owner).ToList();
                w.U32(owner).I32(mine.Count);
                foreach (var o in mine) w.U32(o.id).Raw(o.rest);
            }
            Event(p, room, MrsRoom.MrsRoomEvent.JOIN_ROOM, p.id, MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_SUCCESS, w.Bytes());
            byte[] joined = EmptyJoinResult(p);
            foreach (var other in room.players) if (other != p) Event(other, room, MrsRoom.MrsRoomEvent.JOIN_ROOM_OTHER_PLAYER, p.id, MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_SUCCESS, joined);
        }

        /// <summary>A join result that carries only the player's own parameters.</summary>
        static byte[] EmptyJoinResult(Player p)
        {
            return new Wr().Text("").I32(0).Player(p).U64(Now()).I32(0).I32(0).I32(0).I32(0).I32(0).Bytes();
        }

        void Leave(Player p, bool tellLeaver)
        {
            Room room = p.room;
            if (room == null) return;
            room.players.Remove(p);
            room.objects.RemoveAll(o => o.owner == p.id);
            p.room = null;
            if (tellLeaver) Event(p, room, MrsRoom.MrsRoomEvent.LEAVE_ROOM, p.id, MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_SUCCESS, null);
            foreach (var other in room.players) Event(other, room, MrsRoom.MrsRoomEvent.LEAVE_ROOM_OTHER_PLAYER, p.id, MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_SUCCESS, null);
            if (room.players.Count == 0)
            {
                rooms.Remove(room.id);
            }
            else if (room.owner == p.id)
            {
                room.owner = room.players[0].id;
                foreach (var other in room.players) Event(other, room, MrsRoom.MrsRoomEvent.SET_OWNER_PLAYER, room.owner, MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_SUCCESS, null);
            }
        }

        void Kick(Player p, uint[] ids)
        {
            var kicked = new List<uint>();
            if (p.room != null)
            {
                foreach (var target in p.room.players.Where(x => ids.Contains(x.id)).ToList())
                {
                    Room room = target.room;
                    Event(target, room, MrsRoom.MrsRoomEvent.KICK_ROOM, target.id, MrsRoom.MrsRoomResult.MRS_ROOM_RESULT_SUCCESS, null);
                    Leave(target, false);
                    kicked.Add(target.id);
                }
            }
            var w = new Wr().I16((short)(kicked.Count == ids.Length ? 0 : -1)).I32(kicked.Count);
            kicked.ForEach(id => w.U32(id));
            p.link.Write(0, KICK_RESPONSE, w.Bytes(), w.Length);
        }

        /// <summary>
        /// Relays an RPC-shaped request (RoomRPCRequest, or a sync command and one) to its targets as
        /// the result shape (the request less its targets), and keeps buffered ones for late joiners.
        /// Targets the sender already ran locally (All, AllInSession and their buffered forms) skip it.
        /// </summary>
        void Relay(Player p, ushort options, ushort type, Rd r)
        {
            Room room = p.room;
            if (room == null) return;
            byte[] sync = type == SYNC_RPC ? r.Bytes(27) : new byte[0];
            byte target = r.U8();
            var ids = new uint[r.U32()];
            for (int i = 0; i < ids.Length; i++) ids[i] = r.U32();
            var roomIds = new ulong[r.U32()];
            for (int i = 0; i < roomIds.Length; i++) roomIds[i] = r.U64();
            byte[] result = new Wr().Raw(sync).Raw(r.Rest()).Bytes();

            IEnumerable<Player> to;
            bool session = target >= 5 && target <= 7 || target >= 11 && target <= 13;
            bool viaServer = target == 4 || target == 7 || target == 10 || target == 13;
            switch (target)
            {
                case 2: to = room.players.Where(x => ids.Contains(x.id)); break;
                case 3: to = room.players.Where(x => x.id == room.owner); break;
                case 14: to = rooms.Values.Where(x => roomIds.Contains(x.id)).SelectMany(x => x.players); break;
                default:
                    to = (session ? rooms.Values.SelectMany(x => x.players) : room.players).Where(x => viaServer || x != p);
                    break;
            }
            Broadcast(to, p, options, type, result);
            if (target >= 8 && target <= 13 && type != VOICE_CHAT_DATA)
            {
                (type == RPC ? room.rpcs : type == OPERATABLE_RPC ? room.operatableRpcs : room.syncRpcs).Add(result);
            }
        }

        static void Merge(Dictionary<string, byte[]> param, Rd r)
        {
            for (int i = 0, n = r.I32(); i < n; i++)
            {
                string key = r.Text();
                int start = r.Pos;
                r.U8();
                r.Bytes((int)r.U32());
                param[key] = r.Slice(start);
            }
        }

        static ulong Now() { return (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

        static Wr Head(Room room)
        {
            var w = new Wr().U64(room == null ? 0 : room.id).U32(room == null ? 0 : room.owner);
            var ids = room == null ? new List<uint>() : room.players.Select(x => x.id).ToList();
            w.U16((ushort)ids.Count);
            ids.ForEach(id => w.U32(id));
            return w;
        }

        static void Event(Player to, Room room, MrsRoom.MrsRoomEvent evt, uint player, MrsRoom.MrsRoomResult result, byte[] data)
        {
            var w = Head(room).U16((ushort)evt).U32(player).I32((int)result).Raw(data ?? new byte[0]);
            to.link.Write(0, MrsRoomClient.ROOM_EVENT, w.Bytes(), w.Length);
        }

        /// <summary>Sends one room record from a player to each target; a recording room keeps it too.</summary>
        static void Broadcast(IEnumerable<Player> targets, Player from, ushort options, ushort type, byte[] payload)
        {
            foreach (var to in targets.ToList())
            {
                var w = Head(to.room).U32(from.id).U16(options).U16(type).Raw(payload);
                to.link.Write((ushort)(options & MrsLink.OPTION_ENCRYPT), MrsRoomClient.ROOM_RECORD, w.Bytes(), w.Length);
            }
            if (from.room.recording != null)
            {
                from.room.recording.Write(new Wr().U16(type).U32(from.id).U32((uint)payload.Length).Raw(payload).Bytes());
            }
        }

        /// <summary>Little-endian reader over one record's payload; reading past the end throws.</summary>
        class Rd
        {
            public readonly byte[] All;
            public int Pos;
            public Rd(byte[] payload) { All = payload; }
            public byte[] Bytes(int n)
            {
                if (n < 0 || Pos + n > All.Length) throw new IndexOutOfRangeException();
                Pos += n;
                return Slice(Pos - n, Pos);
            }
            public byte[] Slice(int start, int end = -1) { return All.AsSpan(start, (end < 0 ? Pos : end) - start).ToArray(); }
            public byte[] Rest() { return Bytes(All.Length - Pos); }
            public byte U8() { return Bytes(1)[0]; }
            public uint U32() { return BitConverter.ToUInt32(Bytes(4)); }
            public int I32() { return BitConverter.ToInt32(Bytes(4)); }
            public ulong U64() { return BitConverter.ToUInt64(Bytes(8)); }
            public string Text() { return Encoding.UTF8.GetString(Bytes((int)U32())); }
        }

        /// <summary>Little-endian writer in the layout of mrs.Buffer.</summary>
        class Wr
        {
            readonly MemoryStream s = new MemoryStream();
            public int Length { get { return (int)s.Length; } }
            public byte[] Bytes() { return s.ToArray(); }
            public Wr Raw(byte[] b) { s.Write(b, 0, b.Length); return this; }
            public Wr Raws(List<byte[]> list) { list.ForEach(b => Raw(b)); return this; }
            public Wr Bool(bool v) { s.WriteByte(v ? (byte)1 : (byte)0); return this; }
            public Wr U16(ushort v) { return Raw(BitConverter.GetBytes(v)); }
            public Wr I16(short v) { return Raw(BitConverter.GetBytes(v)); }
            public Wr U32(uint v) { return Raw(BitConverter.GetBytes(v)); }
            public Wr I32(int v) { return Raw(BitConverter.GetBytes(v)); }
            public Wr U64(ulong v) { return Raw(BitConverter.GetBytes(v)); }
            public Wr Text(string v) { var b = Encoding.UTF8.GetBytes(v); return U32((uint)b.Length).Raw(b); }
            public Wr Params(Dictionary<string, byte[]> param)
            {
                I32(param.Count);
                foreach (var kv in param) Text(kv.Key).Raw(kv.Value);
                return this;
            }
            public Wr Player(Player p) { return Text(p.name).Params(p.param); }
        }
    }
}

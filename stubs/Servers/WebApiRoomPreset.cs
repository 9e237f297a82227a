// Stands in for the game web API's endpoints the room-create popup calls: the room presets and the world each names
// (room/preset), a world's info by its binary code (binary/info/world), the creation of a room (room/create); and an
// avatar's info by its binary code (binary/info/avatar), from the binaries kept, which a world's try-on gimmick asks.
// State lives in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>A world the presets can name.</summary>
        public class World
        {
            public int binaryId;
            public string binaryCode, binaryName;
        }

        public static readonly List<World> Worlds = new List<World> { new World { binaryId = 1, binaryCode = PlainWorldCode, binaryName = "Plain" } };

        /// <summary>Room presets: preset id to the binary code of its world (the shipped fixed phrases' ids 1 and 2: the plain world).</summary>
        public static readonly Dictionary<int, string> Presets = new Dictionary<int, string> { [1] = PlainWorldCode, [2] = PlainWorldCode };

        [WebApi("room/preset")]
        static object RoomPreset(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
                return new { presets = Presets.Select(p => new { presetId = p.Key, binaryCode = p.Value }).ToArray() };
        }

        [WebApi("binary/info/world")]
        static object BinaryInfoWorld(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                var w = Worlds.FirstOrDefault(o => o.binaryCode == req["binary_code"]);
                if (w == null) throw new WebApiError(ErrorNoRoom, "no such world");
                return new { binaryInfo = new { binaryId = w.binaryId.ToString(), w.binaryCode, w.binaryName } };
            }
        }

        /// <summary>An avatar kept among the binaries (category 1); its id is its place among them.</summary>
        [WebApi("binary/info/avatar")]
        static object BinaryInfoAvatar(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                if (!Binaries.TryGetValue(req["binary_code"] ?? "", out var b) || b.category != 1 || b.file == null) throw new WebApiError(ErrorNoBinary, "no such avatar");
                return new { binaryInfo = new { binaryId = (Binaries.Keys.ToList().IndexOf(b.code) + 1).ToString(), characterId = b.characterId.ToString(), binaryCode = b.code,
                    binaryVersion = b.version, binaryName = b.name, binaryProfile = b.profile, binaryPath = "binary/" + b.code } };
            }
        }

        /// <summary>Opens a room in the world of world_binary_id (a public world or one of the caller's uploads), owned by the caller.</summary>
        [WebApi("room/create")]
        static object RoomCreate(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var w = Worlds.Concat(Uploads(a)).FirstOrDefault(o => o.binaryId.ToString() == req["world_binary_id"]);
                if (w == null) throw new WebApiError(ErrorNoRoom, "no such world");
                ulong id = Rooms.Max(r => r.roomId) + 1;
                var r = new Room { roomId = id, roomUuid = "room_" + id.ToString("D4"), roomName = req["room_name"], binaryCode = w.binaryCode, ownerUuid = a.characterUuid, ownerName = a.name,
                    roomPassword = req["room_password"], needPassword = (req["room_password"] ?? "-1") != "-1" };
                Kept(r, req);
                Rooms.Add(r);
                return new { room = RoomInfo(r) };
            }
        }
    }
}

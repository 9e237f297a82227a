/*
 * Starts a room server for each test and drives Peer objects from this assembly against it,
 * checking their logs and state strings. Peers are reached through dynamic because each one's type
 * lives in a separate load context. Run ticks every peer until a condition holds, and Joined
 * connects and joins peers one at a time. Most assertions look at the entries a peer adds to Log
 * in answer to server events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using mrs;
using Servers;
using Xunit;

namespace Theater.Tests
{
    /// <summary>
    /// Clients of 001_Theater against the room server stand-in on a free port. The client keeps
    /// its state in statics, so each peer is loaded into a load context of its own.
    /// </summary>
    public class TheaterTests : IDisposable
    {
        /// <summary>
        /// RoomServer.Start(0) returns the port it bound. xunit creates a new instance for each
        /// test, so each test gets its own server, which Dispose stops again.
        /// </summary>
        readonly int port = RoomServer.Start(0);

        public void Dispose() { RoomServer.Stop(port); }

        class PeerContext : AssemblyLoadContext
        {
            /// <summary>
            /// Stubs, assemblies whose names start with "00", and this test assembly are loaded
            /// from the base directory into this context as its own copies. Returning null for any
            /// other name leaves that assembly to the default context, where all peers share it.
            /// </summary>
            protected override Assembly Load(AssemblyName name)
            {
                bool own = name.Name == "Stubs" || name.Name.StartsWith("00") || name.Name == "Theater.Tests";
                return own ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
            }
        }

        readonly List<object> peers = new List<object>();

        dynamic NewPeer()
        {
            // Loads this test assembly anew into a fresh context and creates its Peer. The
            // instance is kept in peers so that Run ticks it and a timeout message shows its log.
            var asm = new PeerContext().LoadFromAssemblyName(new AssemblyName("Theater.Tests"));
            peers.Add(Activator.CreateInstance(asm.GetType("Theater.Tests.Peer")));
            return peers[peers.Count - 1];
        }

        /// <summary>Ticks every peer's engine until done holds; fails after 10 seconds.</summary>
        void Run(Func<bool> done)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done())
            {
                // The failure message lists every peer's log.
                Assert.True(DateTime.UtcNow < end, "timed out; logs: " + string.Join(" | ", peers.Select(p => string.Join(",", ((dynamic)p).Log))));
                foreach (dynamic p in peers) p.Tick();
                Thread.Sleep(1);
            }
        }

        static bool Has(dynamic peer, string entry) { return ((List<string>)peer.Log).Contains(entry); }

        /// <summary>
        /// Each peer is connected, joined and waited on before the next one starts, so peers join
        /// in array order and the first becomes host, as the state checks expect.
        /// </summary>
        dynamic[] Joined(int count, ulong room = 1)
        {
            var joined = Enumerable.Range(0, count).Select(_ => NewPeer()).ToArray();
            foreach (var p in joined)
            {
                Assert.True(p.Connect(port));
                Run(() => Has(p, "connect"));
                Assert.True(p.Join(room));
                Run(() => Has(p, "joined"));
            }
            return joined;
        }

        [Fact]
        public void ConnectDisconnectAndErrorOnDeadPort()
        {
            var a = NewPeer();
            Assert.True(a.Connect(port));
            Run(() => Has(a, "connect"));
            // After connecting only, the state starts "True False"; once joined, it starts "True
            // True".
            Assert.StartsWith("True False", a.State);
            a.Disconnect();
            Assert.Equal(new[] { "connect", "disconnect" }, a.Log);

            // Binding a listener to port 0 and stopping it yields a port nothing listens on.
            // Connect still returns true, and the failure arrives later as an EXCEPTION_CONNECT
            // error followed by disconnect.
            var dead = new TcpListener(IPAddress.Loopback, 0);
            dead.Start();
            int deadPort = ((IPEndPoint)dead.LocalEndpoint).Port;
            dead.Stop();
            a.Log.Clear();
            Assert.True(a.Connect(deadPort));
            Run(() => Has(a, "disconnect"));
            Assert.Equal(new[] { "error:EXCEPTION_CONNECT", "disconnect" }, a.Log);
            Assert.StartsWith("False False", a.State);
        }

        [Fact]
        public void JoinAndLeaveRaiseEvents()
        {
            var ab = Joined(2);
            dynamic a = ab[0], b = ab[1];
            Run(() => Has(a, "other-joined:" + b.Id));
            // a joined first, so it is host, and b's state names a's id as host; both count 2
            // players in room 1.
            Assert.Equal("True True host=True:" + a.Id + " room=1 players=2", a.State);
            Assert.Equal("True True host=False:" + a.Id + " room=1 players=2", b.State);

            // The id is read before Leave, because afterwards b's state shows no room and no
            // players.
            uint bid = b.Id;
            b.Leave();
            Run(() => Has(b, "left") && Has(a, "other-left:" + bid));
            Assert.Equal("True False host=False: room= players=0", b.State);
            Assert.Equal("True True host=True:" + a.Id + " room=1 players=1", a.State);
        }

        [Fact]
        public void TakenPlayerIdFailsTheJoin()
        {
            dynamic a = NewPeer(), b = NewPeer();
            foreach (var p in new[] { a, b })
            {
                p.Connect(port);
                Run(() => Has(p, "connect"));
                // Both peers ask for player id 7 without waiting between the joins. a's request is
                // sent first, so a joins, and b is refused with PLAYER_ALREADY_JOINED and stays
                // connected but not joined.
                p.Join(1, 7u);
            }
            Run(() => Has(a, "joined") && Has(b, "join-failed:PLAYER_ALREADY_JOINED"));
            Assert.StartsWith("True False", b.State);
        }

        [Fact]
        public void RpcReachesTargetsAndBufferedRpcReachesLateJoiner()
        {
            var ab = Joined(2);
            dynamic a = ab[0], b = ab[1];
            // Others reaches only b, RpcTo reaches b by id, and AllBuffered reaches both peers;
            // b's log keeps the sending order.
            a.Rpc((int)RPCTarget.Others, true, "others", 1);
            a.RpcTo(b.Id, "limited", 2);
            a.Rpc((int)RPCTarget.AllBuffered, false, "buffered", 3);
            Run(() => Has(b, "rpc:buffered3"));
            Assert.Equal(new[] { "rpc:others1", "rpc:limited2", "rpc:buffered3" }, ((List<string>)b.Log).Where(e => e.StartsWith("rpc")));
            Assert.Equal(new[] { "rpc:buffered3" }, ((List<string>)a.Log).Where(e => e.StartsWith("rpc")));

            // A peer that joins later receives only the buffered call.
            dynamic c = Joined(1)[0];
            Run(() => Has(c, "rpc:buffered3"));
            Assert.Single((List<string>)c.Log, e => e.StartsWith("rpc"));
        }

        [Fact]
        public void SpawnAndDestroyGoThroughThePool()
        {
            var ab = Joined(2);
            dynamic a = ab[0], b = ab[1];
            a.Spawn("Cube");
            string spawned = "spawned:" + a.Id + ":data:(1.00, 2.00, 3.00)";
            // SpawnResult is set when the spawn answer arrives, and b learns of the spawn with a's
            // id and the data values shown.
            Run(() => a.SpawnResult != null && Has(b, spawned));
            Assert.Equal("SUCCESS:Cube", a.SpawnResult);
            Assert.Contains(spawned, a.Log);

            // Destroying reports to both peers with a's id.
            Assert.True(a.DestroySpawn());
            Run(() => Has(b, "destroy:" + a.Id));
            Assert.Contains("destroy:" + a.Id, a.Log);
        }

        [Fact]
        public void SpawnOutsideARoomFailsEachTime()
        {
            dynamic a = NewPeer();
            // a never connects, so two spawns in a row each fail, and the result after the second
            // reads "FAILD:" with no name.
            a.Spawn("Cube");
            a.Spawn("Cube");
            Assert.Equal("FAILD:", a.SpawnResult);
        }

        [Fact]
        public void PlayerAndRoomParametersReachTheOtherClient()
        {
            var ab = Joined(2);
            dynamic a = ab[0], b = ab[1];
            a.SetPlayer("hp", 5);
            a.SetRoom("stage", "s1");
            Run(() => Has(b, "player:" + a.Id + ":hp=5") && Has(b, "room:stage=s1"));
            Assert.Contains("player:" + a.Id + ":hp=5", a.Log);
            Assert.Contains("room:stage=s1", a.Log);

            // c joins after stage is already s1 and sets it to that same value. The assert runs
            // without ticking and expects no room entry.
            dynamic c = Joined(1)[0];
            c.SetRoom("stage", "s1");
            Assert.DoesNotContain("room:stage=s1", (List<string>)c.Log);
        }

        [Fact]
        public void RoomParameterHandlerMayAddAnIdentity()
        {
            dynamic a = Joined(1)[0];
            // The entry is expected in a's log right after SetRoom, without any Run.
            a.SetRoom("add", 1);
            Assert.Contains("room:add=1", a.Log);
        }

        [Fact]
        public void VoiceReachesTheOtherClient()
        {
            var ab = Joined(2);
            dynamic a = ab[0], b = ab[1];
            a.Voice(new byte[] { 1, 2, 9 });
            // b logs the voice payload, while the sender's own log gets no voice entry.
            Run(() => Has(b, "voice:v:3:9"));
            Assert.DoesNotContain(((List<string>)a.Log), e => e.StartsWith("voice"));
        }

        [Fact]
        public void RecordingAndHealthCheckGetAnswers()
        {
            // Server messages go to stderr, so stderr is captured in err for the asserts and
            // restored in finally even if an assert fails. Recordings go to a folder named after
            // this test's port.
            var err = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(err);
            RoomServer.RecordingFolder = Path.Combine(Path.GetTempPath(), "theater-tests-" + port);
            try
            {
                dynamic a = Joined(1)[0];
                a.HealthCheck();
                a.StartRecording();
                a.SetPlayer("hp", 1);
                a.EndRecording("take1.rec");
                // The second EndRecording comes when no recording is running, and the server
                // answers with "Not Start Recording". The wait ends on that message together with
                // the health answer.
                a.EndRecording("take2.rec");
                Run(() => Has(a, "health") && err.ToString().Contains("Not Start Recording"));
                Assert.Contains("Start Recording.", err.ToString());
                Assert.Contains("End Recording.", err.ToString());
                // The first EndRecording writes a non-empty take1.rec.
                Assert.True(new FileInfo(Path.Combine(RoomServer.RecordingFolder, "take1.rec")).Length > 0);
            }
            finally
            {
                Console.SetError(stderr);
            }
        }

        [Fact]
        public void ReadingAnArrayMovesTheBufferPastIt()
        {
            // After three writes, reading starts at the first value, so reads keep a position
            // separate from writes. Reading two ints as an array leaves the next read on the
            // third.
            var buffer = new SpanBuffer(new byte[1024]);
            buffer.WriteInt32(1);
            buffer.WriteInt32(2);
            buffer.WriteInt32(3);
            Assert.Equal(new[] { 1, 2 }, buffer.ReadInt32Array(2));
            Assert.Equal(3, buffer.ReadInt32());
        }
    }
}

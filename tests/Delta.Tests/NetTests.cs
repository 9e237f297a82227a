using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Servers;
using UnityEngine;
using Xunit;
using State = Delta.Network.RealTime.RealtimeConst.CONNECTION_STATE;

namespace Delta.Tests
{
    /// <summary>
    /// 004's networking against the world server and web API stand-ins on free ports.
    /// </summary>
    [Collection("engine")]
    public class NetTests : IDisposable
    {
        readonly int worldPort = WorldServer.Start(0);

        public NetTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            IWClient.OnConnect = IWClient.OnConnectionNotFound = IWClient.OnInvalidDisconnected = null;
            IWClient.OnRecconectTry = null;
            IWClient.OnEntityCreate = null;
            IWClient.OnEntityRemove = null;
            WorldServer.Stop();
            WebApiServer.Stop();
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid == "usr_77");
        }

        static PortData Tcp(int port) { return new PortData(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, (ushort)port); }

        /// <summary>
        /// A second user of the world (user 900 unless given), as a raw client of the world server: writes
        /// records in the layout of iw/Client_out.cs and keeps what the server sends it.
        /// </summary>
        internal class Peer : IDisposable
        {
            public const ulong World = 1, UserId = 900, Key = 9009;
            readonly MrsLink link;
            readonly ConcurrentQueue<Tuple<ushort, byte[]>> got = new ConcurrentQueue<Tuple<ushort, byte[]>>();
            public ulong EntityId;

            public Peer(int port, ulong userId = UserId, ulong world = World)
            {
                WorldServer.Allow(world, userId, Key);
                var up = new ManualResetEventSlim();
                link = MrsLink.Connect("127.0.0.1", port, 2000, (l, kind, options, type, seq, payload) =>
                {
                    if (kind == MrsLink.Kind.Connected) up.Set();
                    else if (kind == MrsLink.Kind.Record) got.Enqueue(Tuple.Create(type, payload));
                });
                Assert.True(up.Wait(2000));
                Send(1, world, userId, Key, (ushort)172, (ushort)954);   // the sizes the app joins with
                var r = Next(2);
                Assert.Equal(0, r.ReadInt32());
                EntityId = r.ReadUInt64();
            }

            /// <summary>Fields go little-endian; a byte[] as its u32 count and its bytes.</summary>
            public void Send(ushort type, params object[] fields)
            {
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                foreach (var f in fields)
                {
                    switch (f)
                    {
                        case ulong v: w.Write(v); break;
                        case int v: w.Write(v); break;
                        case ushort v: w.Write(v); break;
                        case byte v: w.Write(v); break;
                        case float v: w.Write(v); break;
                        case byte[] v: w.Write(v.Length); w.Write(v); break;
                    }
                }
                link.Write(0, type, ms.ToArray(), (int)ms.Length);
            }

            /// <summary>The next record of the type (others before it are dropped), while the engine runs.</summary>
            public BinaryReader Next(ushort type)
            {
                Tuple<ushort, byte[]> rec = null;
                Assert.True(EngineLoop.RunUntil(() =>
                {
                    while (rec == null && got.TryDequeue(out var r)) if (r.Item1 == type) rec = r;
                    return rec != null;
                }, 5));
                return new BinaryReader(new MemoryStream(rec.Item2));
            }

            public void Dispose() { link.Close(); }
        }

        /// <summary>
        /// Logs in as a new account of the web API stand-in and enters room 1 as the app does once
        /// the world scene is loaded: room/allow through the app's request, then
        /// FrontierNetworkManager.Connection (the main scene's managers from start/'s builder).
        /// </summary>
        internal static FrontierNetworkManager Enter()
        {
            Setup.StartTheWebApi();
            var login = Setup.LogInAs(77, 4242);
            Setup.PopupsAndThumbnails();
            var network = Start.Program.BuildMainSceneManagers();
            EngineLoop.Tick();
            Setup.EnterRoomOne(network, login);
            return network;
        }

        /// <summary>
        /// Makes the player's avatar where it stands, as the join does (NetworkPlayerManager.CreateVcObj),
        /// with what the main scene and the login leave behind: the move objects, the profile, the ticket and area.
        /// </summary>
        internal static void CreateAvatar(Vector3 at)
        {
            var move = Delta.Device.MoveManager.Instance;
            move.MoveSimulateObjInstance();
            bool profile = false;
            UserInfoManager.Instance.GetMyProfileData(() => profile = true);
            Assert.True(EngineLoop.RunUntil(() => profile));
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo();
            RoomInfoManager.Instance._nowEventAreaInfo = new EventAreaInfo();
            move.MovePos.position = at;
            NetworkPlayerManager.Instance.CreateVcObj();
        }

        /// <summary>A chat line as the chat input sends it: the message as JSON, then its channel.</summary>
        internal static byte[] ChatLine(string uuid, string text, string from, string name, ClientReceiver.ChannelType channel)
        {
            string json = JsonUtility.ToJson(new IWClient.TextChatMessage(uuid, text, "", from, "", name, false));
            Delta.Core.Utility.WordChecker.AddFieldString(ref json, ((int)channel).ToString());
            return System.Text.Encoding.UTF8.GetBytes(json);
        }

        [Fact]
        public void EnterAndLeaveTheRoomThatRoomAllowNames()
        {
            var network = Enter();
            var client = IWClient.Instance;
            Assert.Equal(77ul, client.UserID);
            using (var peer = new Peer(WorldServer.Port))
            {
                Assert.NotEqual(client.PlayerEntityID, peer.EntityId);
                ulong me = client.PlayerEntityID;
                // The world-leave steps after the leave stop on the AR service, which the app's start
                // makes and this test does not; the leave itself is done by then.
                Record.Exception(network.DisConnection);
                Assert.False(client.isConnect);
                Assert.Equal(me, peer.Next(16).ReadUInt64());
            }
            // A key the web API did not give is refused.
            UserInfoManager.Instance.UserInfo.LoginInfo.accessKey = 1;
            network.Connection("1");
            Assert.True(EngineLoop.RunUntil(() => client.isConnect && client.UserID == 0));
            Assert.False(client.inRoom);
        }

        [Fact]
        public void ALostRoomIsJoinedAgainAndGivenUpAfterThreeTries()
        {
            Enter();
            var client = IWClient.Instance;
            var tries = new System.Collections.Generic.List<uint>();
            bool givenUp = false;
            IWClient.OnRecconectTry += n => tries.Add(n);
            IWClient.OnInvalidDisconnected += () => givenUp = true;
            ulong first = client.PlayerEntityID;
            // The world server goes down and comes back on its port.
            WorldServer.Stop();
            WorldServer.Start(worldPort);
            WorldServer.Allow(1, 77, 4242);
            Assert.True(EngineLoop.RunUntil(() => client.inRoom && client.PlayerEntityID != first));
            Assert.Equal(new uint[] { 0 }, tries);

            // Down for good: three tries, then the player is told.
            WorldServer.Stop();
            Assert.True(EngineLoop.RunUntil(() => givenUp));
            Assert.Equal(new uint[] { 0, 0, 1, 2 }, tries);
            Assert.False(client.isConnect);
        }

        [Fact]
        public void TextChatReachesTheRoomLogAndAWhisperOnlyItsAddressee()
        {
            Enter();
            CreateAvatar(Vector3.zero);
            var client = IWClient.Instance;
            using (var peer = new Peer(WorldServer.Port))
            {
                var line = ChatLine("m1", "hello", "usr_77", "user77", ClientReceiver.ChannelType.C_WORLD);
                client.TextChat(ClientReceiver.ChannelType.C_WORLD, System.Text.Encoding.UTF8.GetString(line));
                var r = peer.Next(36);
                Assert.Equal(77ul, r.ReadUInt64());
                Assert.Equal((byte)ClientReceiver.ChannelType.C_WORLD, r.ReadByte());
                Assert.Equal(line, r.ReadBytes(r.ReadInt32()));

                // The peer's lines reach NetworkPlayerManager's chat handler and land in the
                // app's room and private logs; a whisper to someone else does not come.
                peer.Send(41, (byte)0, ChatLine("m2", "hi all", "usr_90", "peer", ClientReceiver.ChannelType.C_WORLD), (byte)0);
                peer.Send(35, 77ul, ChatLine("m3", "psst", "usr_90", "peer", ClientReceiver.ChannelType.C_PERSONAL));
                peer.Send(35, 12345ul, ChatLine("m4", "not you", "usr_90", "peer", ClientReceiver.ChannelType.C_PERSONAL));
                peer.Send(38);
                peer.Next(39);
                EngineLoop.RunFrames(3);
                var room = RTLogManager.Instance.GetRTLog(RTLogType.Room);
                Assert.Equal(new[] { "hello", "hi all" }, room.Select(l => l.msg));
                Assert.Equal("peer", room[1].GetAccountName());
                Assert.Equal(new[] { "psst" }, RTLogManager.Instance.GetRTLog(RTLogType.Private).Select(l => l.msg));
            }
        }

        [Fact]
        public void SharedObjectsAreCreatedHeldByOneAtATimeAndRemoved()
        {
            Enter();
            CreateAvatar(Vector3.zero);
            Delta.VtClient.IW_Bridge.Instance.Initialize();
            var client = IWClient.Instance;
            var lamp = new GameObject("lamp").AddComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();
            lamp.UUID = 4321;
            ulong created = 0, removed = 0;
            IWClient.OnEntityCreate += (eid, time, len) => created = eid;
            IWClient.OnEntityRemove += eid => removed = eid;
            using (var peer = new Peer(WorldServer.Port))
            {
                // A placed gimmick gets its entity by its uuid; who holds it reaches the gimmick.
                IWEntityQuery.QueryEntity(lamp);
                Assert.True(EngineLoop.RunUntil(() => lamp.EntityID != 0));
                peer.Send(18, lamp.EntityID);
                Assert.True(EngineLoop.RunUntil(() => lamp.HolderID == peer.EntityId));
                peer.Send(19, lamp.EntityID);
                Assert.True(EngineLoop.RunUntil(() => lamp.HolderID == 0));
                client.SetEntityHolder(lamp.EntityID);
                Assert.True(EngineLoop.RunUntil(() => lamp.HolderID == client.PlayerEntityID));
                // Held by the app: the peer's claim is refused and it is told who holds it.
                peer.Send(18, lamp.EntityID);
                var seen = Enumerable.Range(0, 4).Select(_ => peer.Next(20)).Select(r => r.ReadUInt64() == lamp.EntityID ? r.ReadUInt64() : 99ul).ToList();
                Assert.Equal(new ulong[] { peer.EntityId, 0, client.PlayerEntityID, client.PlayerEntityID }, seen);
                client.ReleaseHolder(lamp.EntityID);
                Assert.True(EngineLoop.RunUntil(() => lamp.HolderID == 0));

                client.CreateEntity(0f, 10, 20, 30, new byte[] { 1, 2, 3 }, 16);
                Assert.True(EngineLoop.RunUntil(() => created != 0));
                var p = peer.Next(4);
                Assert.Equal(new[] { created, 10ul, 20ul, 30ul }, new[] { p.ReadUInt64(), (ulong)p.ReadInt32(), (ulong)p.ReadInt32(), (ulong)p.ReadInt32() });
                client.RemoveEntity(created);
                Assert.True(EngineLoop.RunUntil(() => removed == created));
                Assert.Equal(created, peer.Next(16).ReadUInt64());

                // The peer holds the lamp and goes: the lamp is freed for the app.
                peer.Send(18, lamp.EntityID);
                Assert.True(EngineLoop.RunUntil(() => lamp.HolderID == peer.EntityId));
            }
            Assert.True(EngineLoop.RunUntil(() => lamp.HolderID == 0));
        }

        [Fact]
        public void PongSetsTheServerClockAndWaitingNumbersAndWorldMessagesArrive()
        {
            double before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
            Enter();
            var client = IWClient.Instance;
            // Joining pings at once; the pong carries the server's clock.
            Assert.True(EngineLoop.RunUntil(() => IWTime.ServerTime >= before));
            Assert.InRange(client.Ping, 0, 5);
            Assert.InRange(IWTime.CurrentTime - IWTime.ServerTime, 0, IWTime.PING_PERIOD);

            // The number reaches WaitingLineManager, which logs it.
            ulong mine = 0;
            Application.LogCallback taken = (message, stack, type) => { if (message.StartsWith("待機列")) mine = ulong.Parse(message.Split(' ').Last()); };
            Application.logMessageReceived += taken;
            using (var peer = new Peer(WorldServer.Port))
            {
                client.WaitingLineNum();
                Assert.True(EngineLoop.RunUntil(() => mine != 0));
                peer.Send(38);
                Assert.Equal(mine + 1, peer.Next(39).ReadUInt64());
            }
            Application.logMessageReceived -= taken;
            // A gimmick content change pushed to the world makes the client fetch the list again.
            WorldServer.PushWorldMessage(1, 6, "{}");
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(c => c.Api == GimmickContentListContainer.URL.Trim('/'))));
        }

        [Fact]
        public void TwoUsersSeeEachOthersAvatarWhereItStands()
        {
            Enter();
            var players = NetworkPlayerManager.Instance;
            using (var peer = new Peer(WorldServer.Port))
            {
                // The app's avatar: the other client gets its transform and, by query, who it is.
                CreateAvatar(new Vector3(1.5f, 0f, 2.5f));
                var u = peer.Next(3);
                Assert.Equal(IWClient.Instance.PlayerEntityID, u.ReadUInt64());
                ushort offset = u.ReadUInt16();
                var transform = u.ReadBytes(u.ReadInt32());
                u.BaseStream.Position = 10;
                Assert.Equal(1.5f, BitConverter.ToSingle(transform, 0));
                Assert.Equal(2.5f, BitConverter.ToSingle(transform, 8));
                var uuid = System.Text.Encoding.UTF8.GetBytes("usr_77");
                // Who it is comes in a later update of its own.
                var avatar = WorldPlayersTests.AvatarRecord(peer, u);
                int at = avatar.AsSpan().IndexOf(uuid);

                // The peer's avatar in the same layout, as user usr_90, comes to the app as
                // another user's, and moves where the peer says.
                System.Text.Encoding.UTF8.GetBytes("usr_90").CopyTo(avatar, at);
                peer.Send(8, peer.EntityId, 0, 0, 0, (ushort)0, 0f, (byte)0, avatar);
                Assert.True(EngineLoop.RunUntil(() => players.GetSyncObject(peer.EntityId)?.CharacterID == "usr_90"));
                BitConverter.GetBytes(4f).CopyTo(transform, 0);
                BitConverter.GetBytes(-2f).CopyTo(transform, 8);
                peer.Send(8, peer.EntityId, 40, 0, -20, offset, 0f, (byte)0, transform);
                var other = players.GetSyncObject(peer.EntityId).transform;
                Assert.True(EngineLoop.RunUntil(() => other.position == new Vector3(4f, 0f, -2f)));
            }
        }

        [Fact]
        public void ConnectKeepsTheFirstPortThatAnswersAndReportsWhenNoneDoes()
        {
            bool connected = false, notFound = false;
            IWClient.OnConnect = () => connected = true;
            IWClient.OnConnectionNotFound = () => notFound = true;
            var client = IWClient.Instance;
            int dead = Setup.DeadPort();

            client.ConnectServer(new[] { Tcp(dead), Tcp(worldPort) }, "127.0.0.1", 2000);
            Assert.True(EngineLoop.RunUntil(() => connected));
            Assert.True(client.isConnect);
            Assert.Equal(new[] { State.FAILED, State.SUCCEEDED }, client.connectionList.ConvertAll(c => c.state));

            client.Disconnect();
            Assert.False(client.isConnect);
            client.ConnectServer(new[] { Tcp(dead) }, "127.0.0.1", 2000);
            Assert.True(EngineLoop.RunUntil(() => notFound));
            Assert.False(client.isConnect);
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using System.Net;
using System.Net.Sockets;
using Delta.Network.RealTime;
using Servers;
using UnityEngine;
using Xunit;
using ResultCode = iw.ResultCode;
using State = Delta.Network.RealTime.RealtimeConst.CONNECTION_STATE;

namespace Delta.Tests
{
    /// <summary>
    /// The networking jobs of 004 against the world server and web API stand-ins on free ports.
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
            IWClient.OnConnect = IWClient.OnConnectionNotFound = null;
            WorldServer.Stop();
            WebApiServer.Stop();
        }

        static PortData Tcp(int port) { return new PortData(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, (ushort)port); }

        static int DeadPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// A second user of the world, as a raw client of the world server: writes records in the
        /// layout of iw/Client_out.cs and keeps what the server sends it.
        /// </summary>
        class Peer : IDisposable
        {
            public const ulong World = 1, UserId = 900, Key = 9009;
            readonly MrsLink link;
            readonly ConcurrentQueue<Tuple<ushort, byte[]>> got = new ConcurrentQueue<Tuple<ushort, byte[]>>();
            public ulong EntityId;

            public Peer(int port)
            {
                WorldServer.Allow(World, UserId, Key);
                var up = new ManualResetEventSlim();
                link = MrsLink.Connect("127.0.0.1", port, 2000, (l, kind, options, type, seq, payload) =>
                {
                    if (kind == MrsLink.Kind.Connected) up.Set();
                    else if (kind == MrsLink.Kind.Record) got.Enqueue(Tuple.Create(type, payload));
                });
                Assert.True(up.Wait(2000));
                Send(1, World, UserId, Key, (ushort)0, (ushort)64);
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
        /// FrontierNetworkManager.Connection.
        /// </summary>
        FrontierNetworkManager Enter()
        {
            WebApiServer.Start(0);
            System.Net.Http.HttpClient.DefaultProxy = new WebProxy(WebApiServer.BaseUrl);
            WebRequestManager.SSLEnabled = false;
            var account = new WebApiServer.Account { characterId = 77, characterUuid = "usr_77", accountToken = "tok77", accessKey = 4242 };
            WebApiServer.Accounts.Add(account);
            _ = UserInfoManager.Instance;
            EngineLoop.Tick();
            var login = new LoginInfomation { characterId = 77, characterUuid = account.characterUuid, accountToken = account.accountToken, accessKey = account.accessKey };
            UserInfoManager.Instance.UserInfo.SetLoginData(login);
            Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            var network = new GameObject("FrontierNetworkManager").AddComponent<FrontierNetworkManager>();
            typeof(FrontierNetworkManager).GetField("networkJoin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(network, true);
            EngineLoop.Tick();

            var room = new RoomInfo { roomId = 1, roomUuid = "room_0001", roomName = "Lobby", binaryCode = "" };
            var web = WebRequestManager.Instance;
            bool allowed = false;
            web.StartRequest(apiName: "room/allow", type: WebRequestManager.ReceiveType.Json, data: RoomAllowContainer.GetRequestData(room.roomUuid, null, null), success: () =>
            {
                var response = RoomAllowContainer.GetResponse(web.JsonText);
                login.accessHost = response.__dat.host;
                login.accessPort = response.__dat.port;
                allowed = response.__dat.allowJoin == "true";
            });
            Assert.True(EngineLoop.RunUntil(() => allowed, 5));
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(room, null);
            RoomInfoManager.Instance.roomInfo = room;
            network.Connection(room.roomId.ToString());
            Assert.True(EngineLoop.RunUntil(() => IWClient.Instance.inRoom, 5));
            return network;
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
                // The world-leave steps after the leave may stop on the video engine, whose native
                // library this machine lacks; the leave itself is done by then.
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
        public void ConnectKeepsTheFirstPortThatAnswersAndReportsWhenNoneDoes()
        {
            bool connected = false, notFound = false;
            IWClient.OnConnect = () => connected = true;
            IWClient.OnConnectionNotFound = () => notFound = true;
            var client = IWClient.Instance;
            int dead = DeadPort();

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

using System;
using System.Net;
using System.Net.Sockets;
using Delta.Network.RealTime;
using Servers;
using UnityEngine;
using Xunit;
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

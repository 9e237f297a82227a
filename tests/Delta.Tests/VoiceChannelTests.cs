using System;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.VtClient;
using Servers;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>Issue 28's screens: the click blocker, the network test inquiry, the log menu, the virtual human by voice, private voice chat.</summary>
    [Collection("engine")]
    public class VoiceChannelTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();

        public VoiceChannelTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
        }

        public void Dispose()
        {
            RoomManager.Reset();
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        [Fact]
        public void TheClickBlockersFrontScreenIsUpWhileTheRoomJoinLoadsAndDownAfter()
        {
            NetWebTests.LogIn();
            var front = ClickBlocker.Instance.transform.Find("ScreenFront").gameObject;
            Assert.True(EngineLoop.RunUntil(() => RoomManager.NowRequestJoin() && front.activeSelf, 20));
            Assert.True(EngineLoop.RunUntil(() => !RoomManager.NowRequestJoin() && IWClient.Instance.inRoom, 30));
            Assert.False(front.activeSelf);
        }
    }
}

using System;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Servers;
using Delta.VtClient;
using Delta.WaitingLine;
using IwSdk.Component.Area;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's players in the world, on the room's state: movement from the keyboard, other
    /// players' avatars, the waiting line.
    /// </summary>
    [Collection("engine")]
    public class WorldPlayersTests : IDisposable
    {
        readonly DeviceTypeManager.Device startDevice = AppStarter.device;

        public WorldPlayersTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            Input.ResetInputAxes();
            IWClient.OnConnect = IWClient.OnConnectionNotFound = IWClient.OnInvalidDisconnected = null;
            IWClient.OnRecconectTry = null;
            WorldServer.Stop();
            WebApiServer.Stop();
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid == "usr_77");
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
            AppStarter.device = startDevice;
        }

        [Fact]
        public void TheKeyboardMovesThePlayerOnPcOnceTheWorldIsEntered()
        {
            // The world entered on a PC.
            var move = Setup.EnterTheWorldOn(DeviceTypeManager.Device.Pc);
            EngineLoop.RunFrames(2);
            var start = move.AvatarPosTransform.position;

            Input.SetKey(KeyCode.W, true);
            EngineLoop.RunFrames(4);
            Input.SetKey(KeyCode.W, false);
            var forward = move.AvatarPosTransform.position - start;
            Assert.True(forward.z > 0.1f, forward.ToString());
            Assert.InRange(forward.x, -0.01f, 0.01f);

            Input.SetKey(KeyCode.D, true);
            EngineLoop.RunFrames(4);
            var right = move.AvatarPosTransform.position - start - forward;
            Assert.True(right.x > 0.1f, right.ToString());
            // The main scene's menus and AR service, which the avatar's animation asks after, are not here.
            Assert.DoesNotContain(EngineLoop.Errors, e => e.StackTrace.Contains("Delta.Device."));
        }

        [Fact]
        public void WithDefaultAvatarsOnAPlayerWhoSavedNoneIsStillGivenOne()
        {
            // The world entered on a PC by a new account of a build with default avatars on, which has saved no default avatar yet.
            var settings = new Setup.AppSettings();
            try
            {
                var move = Setup.EnterTheWorldOn(DeviceTypeManager.Device.Pc);
                Setup.StartTheWebApi();
                Setup.LogInAFreshAccount();
                AppConfig.DefaultAvatarEnabled = true;
                // Its avatar asked for with no code, as the default avatar menu does: the player is given its default avatar.
                _ = IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, "");
                Assert.True(EngineLoop.RunUntil(() => move.Avatar != null && move.Avatar.name == "DefaultAvatar", 5));
                // Asked for a menu's preview: its callback gets it.
                GameObject preview = null;
                _ = IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, "", -1, IW_Bridge.CONFIG.MENU, null, a => preview = a);
                Assert.True(EngineLoop.RunUntil(() => preview != null, 5));
            }
            finally { settings.Restore(); }
        }

        /// <summary>
        /// The app's avatar record as another client of the world gets it (its transform's first
        /// update, then the whole record by query), made into another user's standing elsewhere.
        /// </summary>
        internal static byte[] OtherAvatar(NetTests.Peer peer, out ushort offset, string me = "usr_77")
        {
            var u = peer.Next(3);
            u.ReadUInt64();
            offset = u.ReadUInt16();
            return AvatarRecord(peer, u, me);
        }

        /// <summary>
        /// The app's whole avatar record, asked for by query once its transform update U (read up to its
        /// transform) or a later one names the player.
        /// </summary>
        internal static byte[] AvatarRecord(NetTests.Peer peer, System.IO.BinaryReader u, string me = "usr_77")
        {
            var mine = System.Text.Encoding.UTF8.GetBytes(me);
            while (u.ReadBytes(u.ReadInt32()).AsSpan().IndexOf(mine) < 0)
            {
                u = peer.Next(3);
                u.ReadBytes(10);
            }
            peer.Send(23, IWClient.Instance.PlayerEntityID);
            var q = peer.Next(25);
            q.ReadBytes(28);
            return q.ReadBytes(q.ReadInt32());
        }

        /// <summary>Sends the peer's avatar (the player ME's record) as user UUID standing at X (on the line z = Z).</summary>
        internal static void Stand(NetTests.Peer peer, byte[] avatar, ushort offset, string uuid, float x, string me = "usr_77", float z = 0f)
        {
            var record = (byte[])avatar.Clone();
            int at = record.AsSpan().IndexOf(System.Text.Encoding.UTF8.GetBytes(me));
            System.Text.Encoding.UTF8.GetBytes(uuid).CopyTo(record, at);
            BitConverter.GetBytes(x).CopyTo(record, offset);
            BitConverter.GetBytes(0f).CopyTo(record, offset + 4);
            BitConverter.GetBytes(z).CopyTo(record, offset + 8);
            peer.Send(8, peer.EntityId, (int)(x * 10), 0, (int)(z * 10), (ushort)0, 0f, (byte)0, record);
        }

        [Fact]
        public void OtherPlayersComeMoveAndGoAndOnlyTheNearestAreShown()
        {
            WorldServer.Start(0);
            NetTests.Enter();
            _ = NetworkPlayerManager.Instance;
            using (var near = new NetTests.Peer(WorldServer.Port))
            {
                NetTests.CreateAvatar(Vector3.zero);
                // The main menu from its prefab: another player's query result updates it, and a model asks it what the player last bought.
                UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/_Main/MainMenu"));
                var list = OtherAvatarManager.Instance;
                var avatar = OtherAvatar(near, out ushort offset);
                using (var far = new NetTests.Peer(WorldServer.Port))
                {
                    Stand(near, avatar, offset, "usr_90", 2f);
                    Stand(far, avatar, offset, "usr_91", 20f);
                    Assert.True(EngineLoop.RunUntil(() => list.GetAvatarObject("usr_90") != null && list.GetAvatarObject("usr_91") != null));
                    OtherPlayer P(string uuid) => list.OtherList.UserDic[uuid];
                    Assert.Same(P("usr_91"), list.GetAvatarObjectByEntityId(far.EntityId));
                    Assert.Same(list.OtherList, P("usr_91").transform.parent.GetComponent<OtherPlayerList>());
                    // Their models, as OtherAvatarManager makes them once the bridge has one loaded.
                    var model = new GameObject("Model", typeof(Animator));
                    foreach (var uuid in new[] { "usr_90", "usr_91" })
                    {
                        P(uuid).AvatarObj = model;
                        P(uuid).CreateAvatar(P(uuid).transform, true);
                    }
                    var limit = AvatarDisplayLimit.Instance;
                    // As the scene sets it: a plain limit of one shown avatar, checked every frame.
                    Start.Program.SceneValue(limit, "limitIndicator", AvatarDisplayLimit.LimitIndicator.Basic);
                    Start.Program.SceneValue(limit, "maxPlayers", 1);
                    Start.Program.SceneValue(limit, "updateFrameInterval", 1);
                    Assert.True(limit.BeginDisplayLimit(Delta.Device.MoveManager.Instance.AvatarPosObject));
                    EngineLoop.RunFrames(2);
                    Assert.Equal((true, false), (P("usr_90").munObjavatarObj.activeSelf, P("usr_91").munObjavatarObj.activeSelf));

                    // The far one comes nearer than the near one: it moves there and the two swap.
                    Stand(far, avatar, offset, "usr_91", 1f);
                    Assert.True(EngineLoop.RunUntil(() => P("usr_91").transform.position.x == 1f));
                    EngineLoop.RunFrames(2);
                    Assert.Equal((false, true), (P("usr_90").munObjavatarObj.activeSelf, P("usr_91").munObjavatarObj.activeSelf));
                }
                // The shown one leaves: it goes from the list and the other is shown again.
                Assert.True(EngineLoop.RunUntil(() => !list.OtherList.UserDic.ContainsKey("usr_91")));
                Assert.Equal(new[] { "usr_90" }, list.OtherList.UserDic.Keys);
                EngineLoop.RunFrames(2);
                Assert.True(list.OtherList.UserDic["usr_90"].munObjavatarObj.activeSelf);

                // A newcomer while the player stands still: the player's answer to its query result tells it where the player is.
                using (var late = new NetTests.Peer(WorldServer.Port))
                {
                    Stand(late, avatar, offset, "usr_92", 4f);
                    Assert.Equal(IWClient.Instance.PlayerEntityID, late.Next(4).ReadUInt64());
                }
            }
        }

        [Fact]
        public void EnteringTheWaitingLineTakesATicketNumberFromTheWorldServerAndTheFirstPlace()
        {
            WorldServer.Start(0);
            NetTests.Enter();
            _ = NetworkPlayerManager.Instance;
            NetTests.CreateAvatar(Vector3.zero);
            // A waiting line of the world scene: its entrance, its line area and two places.
            IW_AvatarDetectionArea Area(string name) => new GameObject(name).AddComponent<IW_AvatarDetectionArea>();
            // Another line placed before it, so this line's ID is its unique ID plus 1.
            new GameObject("OtherLine").AddComponent<IW_WaitingLineSpindle>();
            var line = new GameObject("WaitingLine").AddComponent<IW_WaitingLineSpindle>();
            uint lineId = line._uniqueWaitingLineID + 1;
            line._entranceArea = Area("Entrance");
            line._waitingLineArea = Area("Line");
            line._exitColliderObj = new GameObject("Exit");
            line._areaVoiceChatObj = new GameObject("VoiceChat");
            foreach (var z in new[] { 5f, 7f })
            {
                line._playerWaitPosList.Add(new GameObject("Place").transform);
                line._playerWaitPosList[line._playerWaitPosList.Count - 1].position = new Vector3(3f, 0f, z);
            }
            var waiting = WaitingLineManager.Instance;
            waiting.WorldJoinSetUp();
            // A rejoin sets the lines up again (FrontierNetworkManager.OnJoinedRoom): the IDs stay those every client gives them.
            waiting.WorldJoinSetUp();

            // The player, on the layer its avatar puts it on (UserInfoManager.SetupAvatar), walks into the entrance.
            var player = Delta.Device.MoveManager.Instance.AvatarPosTransform;
            player.gameObject.layer = LayerMask.NameToLayer("Delta_Player");
            line._entranceArea.OnTriggerEnter(player.GetComponent<Collider>());
            Assert.True(EngineLoop.RunUntil(() => player.position == new Vector3(3f, 0f, 5f)));
            Assert.False(line._entranceArea.gameObject.activeSelf);
            Assert.True(line._waitingLineArea._getdetectionFlag);
            ulong ticket = (ulong)typeof(WaitingLineManager).GetField("_naw_referenceID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(waiting);
            Assert.Equal(lineId, (uint)typeof(WaitingLineManager).GetField("_nawWaitingMyID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(waiting));
            using (var peer = new NetTests.Peer(WorldServer.Port))
            {
                peer.Send(38);
                Assert.Equal(ticket + 1, peer.Next(39).ReadUInt64());
            }
        }
    }
}

using System;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.VtClient;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The in-world jobs of 004 that run on the room's state: movement from the keyboard, other
    /// players' avatars, the waiting line.
    /// </summary>
    [Collection("engine")]
    public class World2Tests : IDisposable
    {
        readonly DeviceTypeManager.Device startDevice = AppStarter.device;

        public World2Tests()
        {
            EngineLoop.Reset();
            EngineLoop.TimeStep = 0.25f;
        }

        public void Dispose()
        {
            Input.ResetInputAxes();
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
            AppStarter.device = startDevice;
        }

        [Fact]
        public void TheKeyboardMovesThePlayerOnPcOnceTheWorldIsEntered()
        {
            // The PC rig of the device manager, the player's move objects and avatar, and what the
            // bridge and the room set once the world is entered and faded in.
            AppStarter.device = DeviceTypeManager.Device.Pc;
            _ = DeviceTypeManager.Instance;
            _ = UserInfoManager.Instance;
            var move = MoveManager.Instance;
            EngineLoop.RunFrames(6);
            move.MoveSimulateObjInstance();
            var avatar = new GameObject("Avatar", typeof(Animator), typeof(Delta.Avatar.Emote.EmoteManager));
            avatar.transform.SetParent(move.AvatarPosTransform);
            UserInfoManager.Instance.SetupAvatar(avatar);
            IW_Bridge.Instance.isFadeinFinishedEvent = IW_Bridge.Instance.isEndFinishInitializeWorldScene = true;
            RoomInfoManager.Instance.roomInfo = new RoomInfo();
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
    }
}

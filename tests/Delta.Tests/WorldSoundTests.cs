using System;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Sound;
using cyvevik;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>004's in-world sound: the world and SE volumes duck while the microphone is live in a room.</summary>
    [Collection("engine")]
    public class WorldSoundTests : IDisposable
    {
        public WorldSoundTests() { EngineLoop.Reset(); }

        public void Dispose()
        {
            MMVVEngineManager.Instance.SetMicIsMute(false);
            typeof(AppConfig).GetField("instance_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
        }

        [Fact]
        public void WorldAndSeVolumesDuckWhileTheMicrophoneIsLiveInTheRoomAndComeBackAfter()
        {
            // The logged-in user's stored options (world and SE at 50), the mixers at those levels,
            // the microphone flag and an entered room: what the controller reads.
            EngineLoop.TimeStep = 0.05f;
            _ = UserInfoManager.Instance;
            EngineLoop.Tick();
            UserInfoManager.Instance.UserInfo.SetLoginData(new LoginInfomation { characterUuid = "c-sound", accountToken = "t-1" });
            AppConfig.Instance.RestoreEnvSetting();
            IWSound.SetMixerVolume(AudioType.WORLD, -30f);
            IWSound.SetMixerVolume(AudioType.SE, -30f);
            MMVVEngineManager.Instance.SetMicIsMute(true);
            _ = WorldSoundVolumeAutomaticController.Instance;
            RoomInfoManager.Instance.roomInfo = new RoomInfo();
            EngineLoop.RunFrames(10);
            Assert.Equal((-30f, -30f), (IWSound.GetMixerVolume(AudioType.WORLD), IWSound.GetMixerVolume(AudioType.SE)));

            MMVVEngineManager.Instance.SetMicIsMute(false);   // transmitting: down to the floor of 20 (-60 dB)
            EngineLoop.RunFrames(2);
            float world = IWSound.GetMixerVolume(AudioType.WORLD);
            Assert.InRange(world, -59.9f, -30.1f);            // fading, not jumping
            EngineLoop.RunFrames(10);
            Assert.Equal((-60f, -60f), (IWSound.GetMixerVolume(AudioType.WORLD), IWSound.GetMixerVolume(AudioType.SE)));

            MMVVEngineManager.Instance.SetMicIsMute(true);    // muted again: back to the user's 50
            EngineLoop.RunFrames(10);
            Assert.Equal((-30f, -30f), (IWSound.GetMixerVolume(AudioType.WORLD), IWSound.GetMixerVolume(AudioType.SE)));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's gimmick bridge carrying out 003's gimmicks: gimmick trees built as a world holds them,
    /// run through IW_BridgeGimmick as the app installs it.
    /// </summary>
    [Collection("engine")]
    public class BridgeTests : IDisposable
    {
        public BridgeTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
        }

        // The bridge as the app installs it: IW_Bridge.Initialize adds it, its Start sets the SDK's hooks.
        static IW_BridgeGimmick Bridge()
        {
            SingletonMonoBehaviour<UserInfoManager>.Instance.name = "UserInfoManager";
            EngineLoop.RunFrames(1);
            SingletonMonoBehaviour<IW_Bridge>.Instance.Initialize();
            EngineLoop.RunFrames(1);
            return SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;
        }

        static IW_GimmickBase Gimmick(string name, out IW_GimmickTriggerCluster trigger, IW_GimmickTriggerType type)
        {
            var g = new GameObject(name).AddComponent<IW_GimmickBase>();
            trigger = g.MakeTriggerCluster(type).GetComponent<IW_GimmickTriggerCluster>();
            return g;
        }

        // An action cluster under its trigger, as the world's editor leaves it.
        static T Action<T>(IW_GimmickTriggerCluster trigger, params GameObject[] receivers) where T : IW_GimmickActionCluster
        {
            var obj = new GameObject("IW_GimmickActionCluster");
            obj.transform.parent = trigger.transform;
            trigger.AddAction(obj);
            var a = obj.AddComponent<T>();
            foreach (var r in receivers) a.AddReceiver(r);
            return a;
        }

        [Fact]
        public void InteractRunsTheTriggersActionsOnTheirObjects()
        {
            var bridge = Bridge();
            var g = Gimmick("switch", out var t, IW_GimmickTriggerType.OnInteract);
            var lamp = new GameObject("lamp"); lamp.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            var door = new GameObject("door"); door.SetActive(false);
            var sign = new GameObject("sign"); sign.AddComponent<TextMesh>();
            var speaker = new GameObject("speaker").AddComponent<IW_Sound>();
            speaker.setAudioList_.Add(speaker.gameObject.AddComponent<AudioSource>());

            Action<IW_GimmickAction_SetActive>(t, door).isEnable_ = true;
            Action<IW_GimmickAction_SetColor>(t, lamp).color = Color.red;
            Action<IW_GimmickAction_Pos>(t, door).setPos_ = new Vector3(1, 2, 3);
            Action<IW_GimmickAction_Rotate>(t, door).setAngular_ = new Vector3(0, 90, 0);
            Action<IW_GimmickAction_SetText>(t, sign).text_ = "open";
            var volume = Action<IW_GimmickAction_AudioChange>(t);
            volume._soundData = speaker; volume._setType = IW_Sound.eSET_TYPE.VOLUME; volume._setVolume = 0.25f;

            g.Interact();

            Assert.True(door.activeSelf);
            Assert.Equal(Color.red, lamp.GetComponent<MeshRenderer>().material.color);
            Assert.Equal(new Vector3(1, 2, 3), door.transform.localPosition);
            Assert.Equal(90f, door.transform.localEulerAngles.y, 3);
            Assert.Equal("open", sign.GetComponent<TextMesh>().text);
            Assert.Equal(0.25f, speaker.setAudioList_[0].volume);

            // A gimmick for the room's owner does nothing for a player, and runs for the owner.
            var ownerOnly = Gimmick("owner switch", out var ot, IW_GimmickTriggerType.OnInteract);
            JsonUtility.FromJsonOverwrite("{\"authority\":" + (int)IW_AuthorityType.OWNER + "}", ownerOnly);
            Action<IW_GimmickAction_SetActive>(ot, door).isEnable_ = false;
            UserInfoManager.Instance.userRoomAuthority = IW_AuthorityType.PLAYER;
            ownerOnly.Interact();
            Assert.True(door.activeSelf);
            UserInfoManager.Instance.userRoomAuthority = IW_AuthorityType.OWNER;
            ownerOnly.Interact();
            Assert.False(door.activeSelf);
            EngineLoop.RunFrames(2);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}

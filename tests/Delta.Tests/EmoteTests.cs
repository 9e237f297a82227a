using System;
using System.IO;
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Core.Utility;
using Delta.Core.Asset_Bundle;
using Delta.Network.RealTime;
using Delta.Ui;
using Delta.VtClient;
using Servers;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// Emotes of 004: one picked by its id plays on the player's avatar and, through the world server, on the
    /// copy another client has of it.
    /// </summary>
    [Collection("engine")]
    public class EmoteTests : IDisposable
    {
        readonly Delta.Device.DeviceTypeManager.Device startDevice = AppStarter.device;

        public EmoteTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            IWClient.OnConnect = IWClient.OnConnectionNotFound = IWClient.OnInvalidDisconnected = null;
            IWClient.OnRecconectTry = null;
            AssetBundleManager.Instance.URL = "";   // static: the bundle server named here would outlive the test
            foreach (var api in WebApiServer.Handlers.Keys) if (api.StartsWith("assetbundle/")) WebApiServer.Handlers.TryRemove(api, out _);
            WorldServer.Stop();
            WebApiServer.Stop();
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid == "usr_77");
            EngineLoop.Reset();
            AppStarter.device = startDevice;
        }

        /// <summary>The emote master as served, and the bundle of each emote's motion clip on the server.</summary>
        static void Emotes(params (int id, string name, string motion)[] emotes)
        {
            var db = Setup.MasterDb("create table mst_emote (emote_id integer primary key, name text, icon_name text, asset_bundle_name text, motion_name text, effect_name text, sort_no integer)",
                "insert into mst_emote (emote_id, name, icon_name, asset_bundle_name, motion_name, effect_name, sort_no) values (?, ?, '', ?, ?, '', ?)", Array.ConvertAll(emotes, e => new object[] { e.id, e.name, "Emote_" + e.id, e.motion, e.id }));
            foreach (var (id, name, motion) in emotes)
                WebApiServer.AddAssetBundle("Windows", "emote/emote_" + id, Setup.Zip(motion + ".asset.json", "{\"type\": \"UnityEngine.AnimationClip\"}"));
            var masters = Delta.Network.Master.MasterDataManager.Instance;
            masters.Init(Delta.Core.Language.ApplicationLanguage.Instance.Language);
            masters.GetMasterData<Delta.Network.Master.EmoteMaster>().LoadDB(db, 1, 0, Application.temporaryCachePath + "/tmp_master/");
            EmoteMasterData.Initialize();    // as the main scene does once the masters are in
            WebApiServer.AddAssetBundle("Windows", "Windows", Setup.Zip("AssetBundleManifest.json", "{\"bundles\": {" + string.Join(", ", Array.ConvertAll(emotes, e => "\"emote/emote_" + e.id + "\": {}")) + "}}"));
            var bundles = AssetBundleManager.Instance;
            bundles.URL = WebApiServer.BaseUrl + "assetbundle/";
            bool? ready = null;
            bundles.StartCoroutine(bundles.Initialize(ok => ready = ok));
            Assert.True(EngineLoop.RunUntil(() => ready == true));
        }

        /// <summary>The emote clip in the avatar's animator and whether the emote was triggered.</summary>
        static (string, bool) Playing(GameObject avatar)
        {
            var animator = avatar.GetComponentInChildren<Animator>();
            return (((AnimatorOverrideController)animator.runtimeAnimatorController)["DummyEmote"].name, animator.GetBool("Emote"));
        }

        [Fact]
        public void AnEmotePickedByIdPlaysOnTheAvatarAndOnItsCopyAtAnotherClient()
        {
            // The PC rig, the world entered, the masters and the bundle server as the main scene has them.
            AppStarter.device = Delta.Device.DeviceTypeManager.Device.Pc;
            _ = Delta.Device.DeviceTypeManager.Instance;
            EngineLoop.RunFrames(2);
            WorldServer.Start(0);
            NetTests.Enter();
            Emotes((9, "bow", "EMOTE_09_anim"));
            _ = NetworkPlayerManager.Instance;
            IW_Bridge.Instance.Initialize();
            var menu = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/_Main/MainMenu"));
            using (var peer = new NetTests.Peer(WorldServer.Port))
            {
                NetTests.CreateAvatar(Vector3.zero);
                // The other client's user, standing near with the model OtherAvatarManager gives it.
                var record = WorldPlayersTests.OtherAvatar(peer, out ushort offset);
                WorldPlayersTests.Stand(peer, record, offset, "usr_90", 2f);
                Assert.True(EngineLoop.RunUntil(() => OtherAvatarManager.Instance.GetAvatarObject("usr_90") != null));
                var other = OtherAvatarManager.Instance.OtherList.UserDic["usr_90"];
                other.AvatarObj = new GameObject("Model", typeof(Animator));
                other.CreateAvatar(other.transform, true);
                // The player's model as the bridge sets it up, then made the player's avatar.
                var model = new GameObject("Avatar", typeof(Animator));
                model.transform.SetParent(Delta.Device.MoveManager.Instance.AvatarPosTransform);
                IW_Bridge.OriginalAvatarSetUp(false, model, false);
                UserInfoManager.Instance.SetupAvatar(model);
                EngineLoop.RunFrames(2);

                // The emote page's shortcut plays the bow (id 9) on the player's avatar and sends its id to the world.
                EmoteMasterData.Get(9, out EmoteData bow);
                menu.transform.Find("Emote/Window/Shortcuts").GetComponent<EmoteShortcutController>().DoEmote(bow);
                Assert.True(EngineLoop.RunUntil(() => Playing(model) == ("EMOTE_09_anim", true)));
                BinaryReader update;
                do { update = peer.Next(3); update.ReadUInt64(); } while (update.ReadUInt16() != (ushort)MunObjSync.NearcastType.EMOTE_MOTION);
                var sent = update.ReadBytes(update.ReadInt32());
                Assert.Equal(9, BitConverter.ToInt32(sent, 0));

                // The same emote sent by the other client plays on its avatar here.
                Assert.Equal(("DummyEmote", false), Playing(other.munObjavatarObj));
                peer.Send(9, peer.EntityId, (ushort)MunObjSync.NearcastType.EMOTE_MOTION, 0f, (byte)0, sent);
                Assert.True(EngineLoop.RunUntil(() => Playing(other.munObjavatarObj) == ("EMOTE_09_anim", true)));
            }
            Assert.DoesNotContain(EngineLoop.Errors, e => e.StackTrace.Contains("Delta.Avatar."));
        }
    }
}

/*
 * Builds gimmick trees in code and runs them through the app's gimmick bridge, checking what they
 * do to scene objects and what goes to and comes back from the world server. Bridge installs the
 * bridge through IW_Bridge, and it comes first in every test. Tests that need a real world load
 * then call LoadWorld, which logs in against WebApiServer, serves an encrypted world bundle and
 * builds the scene's objects inside the load's scene callback. Tests that need a room call
 * JoinWorld after that. Peer adds a second raw client of the world server, and Dispose undoes the
 * static state the tests change.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.World;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.VtClient.Gimmick.AddOn.WebPage.WebPageDisplay;
using Delta.VtClient.Gimmick.VideoPlayerAction;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Action.Control;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.World;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using Servers;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's gimmick bridge carrying out 003's gimmicks: gimmick trees built as a world holds them,
    /// loaded through the app's world load and run through IW_BridgeGimmick as the app installs it.
    /// </summary>
    [Collection("engine")]
    public class BridgeTests : IDisposable
    {
        /// <summary>
        /// The device in use when the test class is built; LoadWorld switches AppStarter.device to
        /// Smartphone, and Dispose puts this value back.
        /// </summary>
        readonly DeviceTypeManager.Device device = AppStarter.device;

        public BridgeTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // Disconnects first, while the world server is still running, so the client does not
            // outlive the server that Stop shuts down two lines later.
            if (IWClient.InstanceExist) IWClient.Instance.Disconnect();
            IW_BridgeGimmick.ServerTimeStep = IW_BridgeGimmick.ServerTimerCheckStep.Join;   // as RoomManager does on leaving
            WorldServer.Stop();
            WebApiServer.Stop();
            AppStarter.device = device;
            // MediaActionsReachTheirControllers sets a Windows desktop platform; the platform goes
            // back to LinuxPlayer so later tests in the engine collection do not run as Windows.
            Application.platform = RuntimePlatform.LinuxPlayer;
            // Two tests set a 0.25 step for timed waits; a zero step is restored here before the
            // loop is reset.
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
        }

        // The bridge as the app installs it: IW_Bridge.Initialize adds it, its Start sets the SDK's hooks.
        static IW_BridgeGimmick Bridge()
        {
            // The manager gets its plain name before the bridge is initialized, so anything that
            // looks it up by name finds it.
            SingletonMonoBehaviour<UserInfoManager>.Instance.name = "UserInfoManager";
            EngineLoop.RunFrames(1);
            // Initialize runs a frame after the manager exists, and a frame follows it so the
            // bridge's Start can run and set the hooks; BridgeGimmick is read only after that.
            SingletonMonoBehaviour<IW_Bridge>.Instance.Initialize();
            EngineLoop.RunFrames(1);
            return SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;
        }

        // The world scene the build makes, as the app loads a room's world (IW_Bridge.RequestWorldAsync, as RoomManager
        // calls it): its bundle (a zip holding world.unity), sealed as the SDK uploads it, downloaded from the resource
        // server with its key; the scene, its world root and what the build adds, then goes through the bridge's world scan.
        // On a smartphone (its flat loading screen).
        static void LoadWorld(Action build)
        {
            // Set before DeviceTypeManager.Instance is first touched on the next line, so the
            // manager comes up as a smartphone and the load uses the flat loading screen.
            AppStarter.device = DeviceTypeManager.Device.Smartphone;
            _ = DeviceTypeManager.Instance;
            Setup.StartTheWebApi();
            Setup.LogInAFreshAccount();
            // Set after the login because the download URL for the binary is built from this
            // resource root.
            WebRequestManager.SetResourceURL(WebApiServer.BaseUrl + "res/");   // as check_version answers
            byte[] key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray(), iv = new byte[16];
            // The served binary holds the zip encrypted with this key and iv, then wrapped by
            // TreatUploadByte with the same iv; the key is stored beside it so the download can
            // decrypt the file.
            WebApiServer.Binaries["bin_world"] = new WebApiServer.Binary { code = "bin_world", key = key,
                file = IW_BinaryConstant.TreatUploadByte(IW_CryptManager.Encrypt(Setup.Zip("world.unity", ""), iv, key), iv) };
            // When the load opens the "world" scene, this builder makes the World root first and
            // then runs the caller's build, so every object the test adds is in the scene before
            // the bridge's world scan.
            UnityEngine.SceneManagement.SceneManager.Scenes["world"] = () => { new GameObject("World", typeof(IW_World), typeof(IW_WorldParameter)); build(); };
            // RequestWorldAsync runs with a FrontierNetworkManager present, as in the main scene;
            // it is destroyed once the load is done.
            var network = new GameObject("FrontierNetworkManager").AddComponent<FrontierNetworkManager>();   // the main scene's, not joining
            // The room being joined names bin_world, the same code the request and the served
            // binary use.
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(new RoomInfo { binaryCode = "bin_world" }, null);
            GameObject[] roots = null;
            // The coroutine yields once before it asks, so the request starts inside a frame of
            // the loop, and the callback that fills roots runs in a later frame.
            IEnumerator Request() { yield return null; _ = IW_Bridge.Instance.RequestWorldAsync("bin_world", -1, r => roots = r); }
            IW_Bridge.Instance.StartCoroutine(Request());   // in a frame, as RoomManager asks: the load's awaits go on in frames
            // Fails the test if the load has not handed back its root objects within the limit;
            // every test that loads a world depends on this wait.
            Assert.True(EngineLoop.RunUntil(() => roots != null, 5));
            UnityEngine.Object.Destroy(network.gameObject);     // JoinWorld joins the room without it (its join sets up the main scene's menus)
        }

        static IW_GimmickBase Gimmick(string name, out IW_GimmickTriggerCluster trigger, IW_GimmickTriggerType type)
        {
            // A bare gimmick: MakeTriggerCluster adds a child trigger of the given type, and
            // actions are then attached to that trigger.
            var g = new GameObject(name).AddComponent<IW_GimmickBase>();
            trigger = g.MakeTriggerCluster(type).GetComponent<IW_GimmickTriggerCluster>();
            return g;
        }

        // An action cluster under its trigger, as the world's editor leaves it.
        static T Action<T>(IW_GimmickTriggerCluster trigger, params GameObject[] receivers) where T : IW_GimmickActionCluster
        {
            // The cluster object is parented to the trigger and registered with AddAction before
            // its component is added, so the trigger runs its actions in the order they were
            // added.
            var obj = new GameObject("IW_GimmickActionCluster");
            obj.transform.parent = trigger.transform;
            trigger.AddAction(obj);
            var a = obj.AddComponent<T>();
            // Receivers are passed as given, null entries included;
            // InteractRunsTheTriggersActionsOnTheirObjects relies on an empty slot being skipped.
            foreach (var r in receivers) a.AddReceiver(r);
            return a;
        }

        // The player in world 5 of the world server stand-in, its gimmick clock set going as the
        // world load does (RoomManager.SendCheckTimer) once the room is joined.
        static void JoinWorld()
        {
            // Port 0 lets the world server choose a free port; the chosen port is used for the TCP
            // connection below.
            int port = WorldServer.Start(0);
            // The join below uses the numbers 5, 7 and 11, which must match the ones allowed here
            // or the server refuses the join.
            WorldServer.Allow(5, 7, 11);
            var client = IWClient.Instance;
            client.ConnectServer(new[] { new PortData(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, (ushort)port) }, "127.0.0.1", 2000);
            Assert.True(EngineLoop.RunUntil(() => client.isConnect));
            client.Join(5, 7, 11, 0, 64);
            Assert.True(EngineLoop.RunUntil(() => client.inRoom));
            // Starts the gimmick clock; the wait that follows returns only once the server's time
            // has reached the gimmicks, so callers can rely on timer and schedule triggers being
            // live.
            RoomManager.SendCheckTimer();
            Assert.True(EngineLoop.RunUntil(() => IW_BridgeGimmick.ServerTimeToGimmick() > 0));
        }

        // Another player in world 5: a raw client of the world server writing the records of
        // iw/Client_out.cs (join, nearcast), keeping the entities of the entity updates it gets.
        sealed class Peer : IDisposable
        {
            /// <summary>
            /// The peer's own connection; it stays open for the whole using block in the room test
            /// and is closed by Dispose.
            /// </summary>
            readonly MrsLink link;
            /// <summary>
            /// Entity ids from type 3 records, keyed by the first eight bytes of the payload; the
            /// value is unused, so this works as a thread-safe set filled on the link's callback
            /// thread.
            /// </summary>
            public readonly ConcurrentDictionary<ulong, bool> Updated = new ConcurrentDictionary<ulong, bool>();

            public Peer()
            {
                // Allows 5, 8 and 12, the same numbers the join record sends once the link
                // connects.
                WorldServer.Allow(5, 8, 12);
                var joined = new ManualResetEventSlim();
                link = MrsLink.Connect("127.0.0.1", WorldServer.Port, 2000, (l, kind, options, type, seq, payload) =>
                {
                    // On connect the peer sends a type 1 record with the numbers 5, 8 and 12 and
                    // then 0 and 64 as ushorts, the same values JoinWorld passes to client.Join.
                    if (kind == MrsLink.Kind.Connected) Send(l, 1, w => { w.Write(5ul); w.Write(8ul); w.Write(12ul); w.Write((ushort)0); w.Write((ushort)64); });
                    else if (kind == MrsLink.Kind.Record && type == 2) joined.Set();
                    else if (kind == MrsLink.Kind.Record && type == 3) Updated[BitConverter.ToUInt64(payload, 0)] = true;
                });
                // The callback runs off the engine loop, so the constructor blocks on the event
                // until a type 2 record arrives, and fails the test if none comes within 2000.
                Assert.True(joined.Wait(2000));
            }

            public void Nearcast(ulong entity, ushort offset, byte[] data)
            {
                // Writes a type 9 record: entity id, offset into that entity's data, a float 0, a
                // byte 0, then the data length and the data bytes.
                Send(link, 9, w => { w.Write(entity); w.Write(offset); w.Write(0f); w.Write((byte)0); w.Write(data.Length); w.Write(data); });
            }

            static void Send(MrsLink l, ushort type, Action<BinaryWriter> fill)
            {
                // Each record is written whole into a memory stream and sent as one buffer, with
                // the stream's length as the size.
                var ms = new MemoryStream();
                fill(new BinaryWriter(ms));
                l.Write(0, type, ms.ToArray(), (int)ms.Length);
            }

            public void Dispose() { link.Close(); }
        }

        // An action-control action holding one control element.
        static T Control<T>(IW_GimmickTriggerCluster trigger, string json = "{}") where T : IW_ActionControlElement
        {
            // The element goes in the action cluster's ControlList and also becomes its child, so
            // the control runs in the trigger's action order between the actions around it.
            var control = Action<IW_GimmickAction_ActionControl>(trigger);
            var element = new GameObject("element").AddComponent<T>();
            element.transform.parent = control.transform;
            // JsonUtility.FromJsonOverwrite sets the element's serialized fields, private ones
            // included; the default "{}" leaves every field as it was.
            JsonUtility.FromJsonOverwrite(json, element);
            control.ControlList.Add(element);
            return element;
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

            // Each action below is added in turn to the one OnInteract trigger, so the single
            // Interact call after them runs all of them.
            Action<IW_GimmickAction_SetActive>(t, door).isEnable_ = true;
            Action<IW_GimmickAction_SetColor>(t, lamp).color = Color.red;
            Action<IW_GimmickAction_Pos>(t, door).setPos_ = new Vector3(1, 2, 3);
            Action<IW_GimmickAction_Rotate>(t, door).setAngular_ = new Vector3(0, 90, 0);
            Action<IW_GimmickAction_SetText>(t, sign).text_ = "open";
            var volume = Action<IW_GimmickAction_AudioChange>(t);
            volume._soundData = speaker; volume._setType = IW_Sound.eSET_TYPE.VOLUME; volume._setVolume = 0.25f;
            // A flag for an animator the sign lacks, and an empty receiver slot, are passed over.
            Action<IW_GimmickAction_AnimatorParamBool>(t, sign.gameObject).setParamName_ = "open";
            Action<IW_GimmickAction_PostProcess>(t, new GameObject[] { null });

            // Runs the trigger's actions at once; the asserts that follow need no frames to pass.
            g.Interact();

            Assert.True(door.activeSelf);
            Assert.Equal(Color.red, lamp.GetComponent<MeshRenderer>().material.color);
            Assert.Equal(new Vector3(1, 2, 3), door.transform.localPosition);
            Assert.Equal(90f, door.transform.localEulerAngles.y, 3);
            Assert.Equal("open", sign.GetComponent<TextMesh>().text);
            Assert.Equal(0.25f, speaker.setAudioList_[0].volume);

            // A sound operation's buttons play, pause and stop its speaker's list on this client.
            speaker.gameObject.AddComponent<IW_GimmickSynchronize>();
            speaker.soundClipList_.Add(AudioClip.Create("chime", 441000, 1, 44100, false));
            // Both objects get an IW_GimmickSynchronize before the buttons act, as the sound
            // operation and its speaker carry one in a world.
            var buttons = new GameObject("buttons", typeof(IW_GimmickSynchronize)).AddComponent<IW_SoundOperation>();
            buttons.operationTargetSound_ = speaker;
            buttons.Play();
            Assert.True(speaker.setAudioList_[0].isPlaying);
            buttons.Pause();
            Assert.False(speaker.setAudioList_[0].isPlaying);
            buttons.Stop();
            // Stop leaves the speaker at index -1, with no clip current.
            Assert.Equal(-1, speaker.CurrentIndex);

            // A gimmick for the room's owner does nothing for a player, and runs for the owner.
            var ownerOnly = Gimmick("owner switch", out var ot, IW_GimmickTriggerType.OnInteract);
            // The authority field is private, so it is set through JSON using the integer value of
            // IW_AuthorityType.OWNER.
            JsonUtility.FromJsonOverwrite("{\"authority\":" + (int)IW_AuthorityType.OWNER + "}", ownerOnly);
            Action<IW_GimmickAction_SetActive>(ot, door).isEnable_ = false;
            // With the player's authority, this Interact leaves the door as the earlier SetActive
            // left it (active); only the OWNER call that follows hides it.
            UserInfoManager.Instance.userRoomAuthority = IW_AuthorityType.PLAYER;
            ownerOnly.Interact();
            Assert.True(door.activeSelf);
            UserInfoManager.Instance.userRoomAuthority = IW_AuthorityType.OWNER;
            ownerOnly.Interact();
            Assert.False(door.activeSelf);
            // Two frames let any deferred work run, so errors logged after the interacts are
            // caught by the assert.
            EngineLoop.RunFrames(2);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void FlagStoreChangesTheFlagsAndOnValueFiresOnThem()
        {
            Bridge();
            IW_ValueCheckFlagStore flags = null;
            IW_GimmickBase counter = null;
            GameObject prize = null;
            LoadWorld(() =>
            {
                // The object stays inactive while the store is configured and is activated only
                // afterwards, so the store's Awake runs once its flags and checks are already set.
                var flagsObj = new GameObject("flags"); flagsObj.SetActive(false);
                flags = flagsObj.AddComponent<IW_ValueCheckFlagStore>();
                // The store gets 8 bytes, two int flags, and a check with id 9 whose single
                // condition compares flag slot 0 against 2; the watcher's element below uses the
                // same id 9.
                JsonUtility.FromJsonOverwrite("{\"totalByte_\":8,\"intFlag_\":[{\"flagName_\":\"count\"},{\"flagName_\":\"other\"}],"
                    + "\"execute_\":[{\"targetId_\":9,\"condition_\":[{\"checkTarget_\":1,\"checkFlagAssign_\":0,\"compareInt_\":2,\"operate_\":2}]}]}", flags);
                flagsObj.SetActive(true);

                // Each interact adds 1 to the flag "count".
                counter = Gimmick("counter", out var t, IW_GimmickTriggerType.OnInteract);
                // Each interact adds intValue_ 1 to the store's flag: 0 becomes 1 after the first
                // interact and 2 after the second, which is when check 9 passes.
                JsonUtility.FromJsonOverwrite("{\"targetType_\":1,\"operate_\":1,\"intValue_\":1}", Action<IW_GimmickAction_FlagStore>(t, flagsObj));

                // The OnValue gimmick: when "count" is 2 (check 9) its element shows the prize.
                prize = new GameObject("prize"); prize.SetActive(false);
                Gimmick("watcher", out var vt, IW_GimmickTriggerType.OnValue);
                // The OnValue trigger watches the store, and each element in targetAction_ pairs a
                // check id with the nested trigger it fires.
                var onValue = (IW_GimmickTrigger_OnValue)vt;
                onValue.watchingValue_.Add(flags);
                var element = new GameObject("element").AddComponent<IW_GimmickTrigger_ValueElement>();
                element.transform.parent = vt.transform;
                element.id_ = 9;
                var run = new GameObject("run").AddComponent<IW_GimmickTrigger_None>();
                run.transform.parent = element.transform;
                // The element fires this None trigger, and its SetActive is the action that shows
                // the prize.
                element.gimmickTrigger_ = run.gameObject;
                onValue.targetAction_.Add(element.gameObject);
                Action<IW_GimmickAction_SetActive>(run, prize).isEnable_ = true;
            });

            counter.Interact();
            EngineLoop.RunFrames(2);
            // After one interact the flag is 1, below the check's 2, so the prize stays hidden;
            // two frames are enough for the store to process the change.
            Assert.True(flags.GetInt(out int count, 0) && count == 1);
            Assert.False(prize.activeSelf);
            counter.Interact();
            EngineLoop.RunFrames(2);
            Assert.True(flags.GetInt(out count, 0) && count == 2);
            Assert.True(prize.activeSelf);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TimeWaitAndGotoFlowOrderTheActions()
        {
            Bridge();
            // Each frame moves time on by 0.25, so the one-second wait below ends after four
            // frames.
            EngineLoop.TimeStep = 0.25f;
            var g = Gimmick("bell", out var t, IW_GimmickTriggerType.OnInteract);
            var sign = new GameObject("sign").AddComponent<TextMesh>();
            var door = new GameObject("door"); door.SetActive(false);
            Action<IW_GimmickAction_SetText>(t, sign.gameObject).text_ = "ringing";
            // The wait sits between the first text and the goto, so the actions after it run only
            // once the second has passed.
            Control<IW_ActionControlElement_Time_Wait>(t, "{\"waitSeconds_\":1}");
            var jump = Control<IW_ActionControlElement_Goto_Flow>(t);
            Action<IW_GimmickAction_SetText>(t, sign.gameObject).text_ = "skipped";
            var open = Action<IW_GimmickAction_SetActive>(t, door);
            open.isEnable_ = true;
            // toElement_ is private, so it is set by reflection; the goto then jumps to the
            // SetActive action and skips the "skipped" text between them.
            typeof(IW_ActionControlElement_Goto_Flow).GetField("toElement_", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(jump, open);

            g.Interact();
            Assert.Equal("ringing", sign.text);
            // Two frames give 0.5 of the 1 second, so the door is still hidden; four more frames
            // bring the total to 1.5, past the wait, and the goto runs the door action.
            EngineLoop.RunFrames(2);
            Assert.False(door.activeSelf);      // still waiting its second
            EngineLoop.RunFrames(4);
            Assert.True(door.activeSelf);
            Assert.Equal("ringing", sign.text); // the goto jumped over the second text
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void CreateAndDestroyActionsAddAndRemoveObjects()
        {
            Bridge();
            var world = new GameObject("world");
            var g = Gimmick("spawner", out var t, IW_GimmickTriggerType.OnInteract);
            g.transform.parent = world.transform;
            var balloon = new GameObject("balloon");
            var spot = new GameObject("spot").transform;
            spot.position = new Vector3(4, 1, 0);
            var crate = new GameObject("crate");
            crate.transform.parent = world.transform;
            var create = Action<IW_GimmickAction_ObjectCreate>(t);
            create.createObject_ = balloon; create.createTransform_ = spot;
            Action<IW_GimmickAction_ObjectDestroy>(t, crate);
            // BuildSynchronize gives the world's objects their IW_GimmickSynchronize components,
            // as a built world has them; create and destroy go through these, so it runs before
            // the interact.
            IW_GimmickBase.BuildSynchronize(world);     // as the world was built

            g.Interact();
            // The new object and the destroyed one are checked a frame later, since Unity's
            // Destroy takes effect at the end of the frame.
            EngineLoop.RunFrames(1);
            var made = GameObject.Find("balloon(Clone)");
            Assert.NotNull(made);
            Assert.Equal(new Vector3(4, 1, 0), made.transform.position);
            // The test uses == null and not Assert.Null, because a destroyed Unity object compares
            // equal to null while the reference itself is not null.
            Assert.True(crate == null);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void InARoomAnInteractShowsForBothPlayersAndTheOtherPlayersSyncDataReplays()
        {
            Bridge();
            IW_GimmickBase g = null;
            GameObject lamp = null, door = null;
            TextMesh sign = null;
            UnityEngine.Rendering.PostProcessing.Bloom bloom = null;
            IW_GimmickSynchronize look = null;
            LoadWorld(() =>
            {
                var world = new GameObject("world");
                g = Gimmick("switch", out var t, IW_GimmickTriggerType.OnInteract);
                g.transform.parent = world.transform;
                lamp = new GameObject("lamp"); lamp.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                door = new GameObject("door"); door.SetActive(false);
                sign = new GameObject("sign").AddComponent<TextMesh>();
                foreach (var o in new[] { lamp, door, sign.gameObject }) o.transform.parent = world.transform;
                Action<IW_GimmickAction_SetActive>(t, door).isEnable_ = true;
                Action<IW_GimmickAction_SetColor>(t, lamp).color = Color.red;
                Action<IW_GimmickAction_Pos>(t, door);
                Action<IW_GimmickAction_SetText>(t, sign.gameObject).text_ = "open";
                // The world's look: a post-process volume with bloom, which another gimmick of the world changes.
                var volume = new GameObject("volume").AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
                volume.transform.parent = world.transform;
                volume.profile.settings.Add(bloom = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.Bloom>());
                Gimmick("lights", out var lt, IW_GimmickTriggerType.OnInteract).transform.parent = world.transform;
                Action<IW_GimmickAction_PostProcess>(lt, volume.gameObject);
                IW_GimmickBase.BuildSynchronize(world);
                // The UUIDs are set after BuildSynchronize made the components, and before any
                // query, because the entity query is made by UUID.
                foreach (var (o, uuid) in new[] { (door, 30ul), (lamp, 31ul), (sign.gameObject, 32ul), (volume.gameObject, 33ul) })
                    o.GetComponent<IW_GimmickSynchronize>().UUID = uuid;    // the numbers the world's build gave them
                look = volume.GetComponent<IW_GimmickSynchronize>();
            });
            JoinWorld();
            // Made after the join and ticked once, so the player manager starts with the room
            // already joined.
            new GameObject("NetworkPlayerManager").AddComponent<NetworkPlayerManager>();
            EngineLoop.Tick();
            var syncs = new[] { door, lamp, sign.gameObject }.Select(o => o.GetComponent<IW_GimmickSynchronize>()).ToArray();
            Array.ForEach(syncs.Append(look).ToArray(), s => IWEntityQuery.QueryEntity(s));   // as the network manager asks for gimmicks in reach
            // EntityID is set only when the server answers each query; the nearcasts below need
            // these ids.
            Assert.True(EngineLoop.RunUntil(() => syncs.All(s => s.EntityID > 0) && look.EntityID > 0));

            using (var peer = new Peer())
            {
                // The player's interact goes to the room through the world server: it shows on the player's own
                // screen once the server's updates come back, and the other player gets the same updates.
                g.Interact();
                // The local interact shows only after the server's updates come back, which is why
                // this waits instead of checking right away; it also waits until the peer has
                // updates for all three entities.
                Assert.True(EngineLoop.RunUntil(() => sign.text == "open" && syncs.All(s => peer.Updated.ContainsKey(s.EntityID))));
                Assert.True(door.activeSelf);
                Assert.Equal(Color.red, lamp.GetComponent<MeshRenderer>().material.color);

                // What the other player's bridge sends through the world server replays here.
                var active = new byte[2]; MrsGen.set_bool(active, 0, true); MrsGen.set_bool(active, 1, false);
                peer.Nearcast(syncs[0].EntityID, syncs[0].GetOffset(IW_GimmickActionType.SetActive), active);
                // 14 bytes: a bool at 0, byte 1 left alone, then floats 1, 2 and 3 at offsets 2, 6
                // and 10, which give the door position (1, 2, 3) asserted below.
                var pos = new byte[14]; MrsGen.set_bool(pos, 0, true); MrsGen.set_f32(pos, 2, 1); MrsGen.set_f32(pos, 6, 2); MrsGen.set_f32(pos, 10, 3);
                peer.Nearcast(syncs[0].EntityID, syncs[0].GetOffset(IW_GimmickActionType.SetPos), pos);
                // A bool at 0 and three floats at 1, 5 and 9 holding 0, 1, 0; the lamp then turns
                // Color.green.
                var color = new byte[13]; MrsGen.set_bool(color, 0, true); MrsGen.set_f32(color, 1, 0); MrsGen.set_f32(color, 5, 1); MrsGen.set_f32(color, 9, 0);
                peer.Nearcast(syncs[1].EntityID, syncs[1].GetOffset(IW_GimmickActionType.SetColor), color);
                // A bool at 0 and a string of at most 204 bytes from offset 1, 205 bytes in all;
                // its "closed" is what the wait below looks for.
                var text = new byte[205]; MrsGen.set_bool(text, 0, true); MrsGen.set_str(text, 1, "closed", 204);
                peer.Nearcast(syncs[2].EntityID, syncs[2].GetOffset(IW_GimmickActionType.SetText), text);
                // Its bloom: diffusion 7, anamorphic ratio 0.5.
                var post = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.PostProcess)];
                MrsGen.set_bool(post, 0, true); MrsGen.set_u32(post, 1, 4); MrsGen.set_f32(post, 5, 1); MrsGen.set_bool(post, 13, true);
                MrsGen.set_bool(post, 34, true); MrsGen.set_f32(post, 35, 7); MrsGen.set_bool(post, 39, true); MrsGen.set_f32(post, 40, 0.5f);
                peer.Nearcast(look.EntityID, look.GetOffset(IW_GimmickActionType.PostProcess), post);
                // The peer is disposed only after the replay shows here, so every nearcast has
                // arrived before the link closes.
                Assert.True(EngineLoop.RunUntil(() => sign.text == "closed" && bloom.enabled.value));
            }
            // These asserts run after the peer is gone and check the state its nearcasts left
            // behind.
            Assert.False(door.activeSelf);
            Assert.Equal(new Vector3(1, 2, 3), door.transform.position);
            Assert.Equal(Color.green, lamp.GetComponent<MeshRenderer>().material.color);
            Assert.Equal((7f, 0.5f), (bloom.diffusion.value, bloom.anamorphicRatio.value));

            // A late joiner gets the entity's whole record from the server.
            sign.text = "";
            IWEntityQuery.QueryEntity(syncs[2]);
            Assert.True(EngineLoop.RunUntil(() => sign.text == "closed"));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TimerAndScheduleTriggersFireOnTheServersClock()
        {
            Bridge();
            GameObject ball = null, banner = null;
            IW_GimmickTrigger_ScheduleElement at = null;
            LoadWorld(() =>
            {
                ball = new GameObject("ball");
                var g = Gimmick("ticker", out var t, IW_GimmickTriggerType.OnTimer);
                var timer = (IW_GimmickTrigger_OnTimer)t;
                // A repeating half-second timer: the ball rises one unit each time it fires.
                timer.Interval = 0.5f; timer.Repeat = true;
                Action<IW_GimmickAction_AddPos>(t, ball).addPosValue_ = Vector3.up;

                // A schedule by server time: it opened a minute ago, its second element, in three seconds, shows the banner.
                banner = new GameObject("banner"); banner.SetActive(false);
                var clock = Gimmick("clock", out var st, IW_GimmickTriggerType.OnSchedule);
                var schedule = (IW_GimmickTrigger_OnSchedule)st;
                // designation_ true, set through JSON because the field is private; the elements'
                // timings below are then Unix seconds.
                JsonUtility.FromJsonOverwrite("{\"designation_\":true}", schedule);
                var elements = new IW_GimmickTrigger_ScheduleElement[2];
                for (int i = 0; i < 2; i++)
                {
                    var element = schedule.MakeNewElement();
                    element.transform.parent = schedule.transform;
                    schedule.AddNewScheduleElement(element);
                    elements[i] = element.GetComponent<IW_GimmickTrigger_ScheduleElement>();
                }
                at = elements[1];
                Action<IW_GimmickAction_SetActive>(at.gimmickTrigger_.GetComponent<IW_GimmickTriggerCluster>(), banner).isEnable_ = true;
                // The first element is a minute in the past and the second three seconds ahead;
                // only the second one holds the SetActive action.
                elements[0].timing_ = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
                at.timing_ = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3;
            });

            EngineLoop.TimeStep = 0.25f;
            // Four frames of 0.25 give a whole second with no server time, so the timer does not
            // fire and the ball stays at 0.
            EngineLoop.RunFrames(4);
            Assert.Equal(0f, ball.transform.position.y);    // no server time yet: the timer waits
            JoinWorld();

            float y = ball.transform.position.y;
            // Five frames of 0.25 are 1.25 seconds, so a half-second timer fires at 0.5 and 1.0:
            // two steps, hence y + 2.
            EngineLoop.RunFrames(5);
            Assert.Equal(y + 2, ball.transform.position.y); // one step up every half second
            Assert.False(banner.activeSelf);
            // The banner is due about three seconds after the world was built; the limit of 4
            // covers that and the join time already spent.
            Assert.True(EngineLoop.RunUntil(() => banner.activeSelf, 4));
            Assert.True(IWTime.CurrentTime >= at.timing_);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void MediaActionsReachTheirControllers()
        {
            Bridge();
            IW_GimmickBase g = null;
            IW_VideoPlayer player = null;
            IW_WebPageDisplay board = null;
            IW_GimmickAction_WebPageDisplay page = null;
            MeshRenderer mesh = null, sheet = null;
            IW_PDFDisplay pdf = null;
            // Set before the world load so the media controllers it sets up come up as on a
            // Windows desktop; Dispose restores the platform.
            Application.platform = RuntimePlatform.WindowsPlayer;   // a Windows desktop
            LoadWorld(() =>
            {
                var world = new GameObject("world");
                g = Gimmick("remote", out var t, IW_GimmickTriggerType.OnInteract);
                g.transform.parent = world.transform;

                // A video player playing a list of two.
                var screen = new GameObject("screen");
                screen.transform.parent = world.transform;
                player = screen.AddComponent<IW_VideoPlayer>();
                player.videoType = IW_VideoPlayer.VideoType.Url;
                player.videoUrlArray = new[] { "https://127.0.0.1/a.mp4", "https://127.0.0.1/b.mp4" };
                var play = Action<IW_GimmickAction_VideoPlayerControl>(t);
                // PlayClipIdx 1 picks the second URL of the two, so CurrentPlayIndex is 1 after
                // the interact.
                play.ControlVideoPlayer = player; play.ControlType = IW_VideoPlayer.ControlType.Play; play.PlayClipIdx = 1;

                // A web page display on a panel.
                var panel = new GameObject("panel");
                panel.transform.parent = world.transform;
                board = panel.AddComponent<IW_WebPageDisplay>();
                board.URLList.Add("https://127.0.0.1/news"); board.URLList.Add("https://127.0.0.1/map");
                mesh = panel.AddComponent<MeshRenderer>();
                board.GetDisplayTargetList().Add(new IW_WebPageDisplay.WebPageDisplayTargetData { displayMesh_ = mesh });
                // Passes null and then the panel, so the action's receiver list starts with an
                // empty slot that is skipped.
                page = Action<IW_GimmickAction_WebPageDisplay>(t, null, panel);     // its first receiver slot left empty
                JsonUtility.FromJsonOverwrite("{\"URLAssign_\":1,\"operation_\":2}", page);
                // A slide display showing the world's first embedded PDF (one page).
                var bank = new GameObject(IW_BinaryConstant.IW_WORLD_STATIC_OBJECT).AddComponent<IW_PDFBank>();
                bank.PDFList_.Add(new IW_PDFBank.FileBuffer { fileName_ = "guide.pdf", path_ = "", buff_ = new TextAsset("%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n"
                    + "2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 100]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n") });
                var slides = new GameObject("slides");
                slides.transform.parent = world.transform;
                sheet = slides.AddComponent<MeshRenderer>();
                sheet.sharedMaterial = new Material(Shader.Find("Standard"));
                pdf = slides.AddComponent<IW_PDFDisplay>();
                pdf.Index = new List<int> { 0 };
                pdf.GetDisplayTargetList().Add(new IW_PDFDisplayBase.PDFDisplayTargetData { displayMesh_ = sheet });
                JsonUtility.FromJsonOverwrite("{\"listId_\":0,\"page_\":0,\"operation_\":2}", Action<IW_GimmickAction_PDFDisplay>(t, slides));
            });
            // Read after LoadWorld because the world load is what adds the controller to the
            // player.
            var video = player.GetComponent<IW_VideoController>();     // added by the world load

            g.Interact();
            // Three frames let the PDF render, the video start loading and the web view be created
            // before the checks.
            EngineLoop.RunFrames(3);
            Assert.True(pdf.IsDisplayed());
            Assert.Equal(1, pdf.MaxPage());
            Assert.NotNull(sheet.sharedMaterial.mainTexture);
            Assert.Equal(1, player.CurrentPlayIndex);
            Assert.True(video.IsLoading() || video.IsPlaying());
            Assert.True(board.IsDisplayed());
            Assert.Equal(1, board.CurrentAssign());
            Assert.False(mesh.enabled);             // the web view covers the panel
            Assert.Equal("https://127.0.0.1/map", UnityEngine.Object.FindObjectOfType<Vuplex.WebView.WebViewPrefab>().WebView.Url);

            // Paging on while it is shown loads the next page (the first again) in its web view.
            JsonUtility.FromJsonOverwrite("{\"operation_\":4}", page);
            g.Interact();
            EngineLoop.RunFrames(3);
            Assert.Equal(0, board.CurrentAssign());
            Assert.Equal("https://127.0.0.1/news", UnityEngine.Object.FindObjectOfType<Vuplex.WebView.WebViewPrefab>().WebView.Url);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void PlayOnAwakeVideosLeaveTheJoinEventOnceTheRoomIsJoined()
        {
            Bridge();
            // Three screens whose videos play on awake, as a world holds them; the third is taken away before the room is joined.
            var screens = new List<GameObject>();
            for (int i = 0; i < 3; i++)
            {
                var player = new GameObject("screen" + i).AddComponent<IW_VideoPlayer>();
                JsonUtility.FromJsonOverwrite("{\"isPlayOnAwake_\":true}", player);
                player.videoType = IW_VideoPlayer.VideoType.Url;
                player.videoUrlArray = new[] { "https://127.0.0.1/a.mp4" };
                player.gameObject.AddComponent<IW_VideoController>();
                screens.Add(player.gameObject);
            }
            // One frame runs the players' start-up, and each controller then has a handler on both
            // join events.
            EngineLoop.RunFrames(1);
            Assert.Equal(3, IWClient.OnJoinRoom.GetInvocationList().Count(d => d.Target is IW_VideoController));
            // Destroying the third screen removes its controller's handlers, so both event counts
            // drop from 3 to 2 before the room is joined.
            UnityEngine.Object.Destroy(screens[2]);
            EngineLoop.RunFrames(1);
            Assert.Equal(2, IWClient.OnJoinRoom.GetInvocationList().Count(d => d.Target is IW_VideoController));
            Assert.Equal(2, IWClient.OnJoinRoomFailed.GetInvocationList().Count(d => d.Target is IW_VideoController));
            // Once the room is joined, every remaining controller's handlers are gone; the ??
            // guards an event whose list is now null.
            JoinWorld();
            Assert.DoesNotContain(IWClient.OnJoinRoom?.GetInvocationList() ?? new Delegate[0], d => d.Target is IW_VideoController);
            Assert.DoesNotContain(IWClient.OnJoinRoomFailed?.GetInvocationList() ?? new Delegate[0], d => d.Target is IW_VideoController);
        }

        [Fact]
        public void InARoomAMoveSentAfterAShotKeepsToItsOwnPartOfTheRecord()
        {
            Bridge();
            JoinWorld();
            new GameObject("NetworkPlayerManager").AddComponent<NetworkPlayerManager>();
            EngineLoop.Tick();
            // A world with a cannon shooting its ball, a lever moving a door and a wheel turning it.
            var world = new GameObject("world");
            var cannon = Gimmick("cannon", out var ct, IW_GimmickTriggerType.OnInteract);
            var lever = Gimmick("lever", out var lt, IW_GimmickTriggerType.OnInteract);
            var wheel = Gimmick("wheel", out var wt, IW_GimmickTriggerType.OnInteract);
            var ball = new GameObject("ball", typeof(Rigidbody));
            ball.transform.position = new Vector3(1, 2, 3);
            var door = new GameObject("door");
            foreach (var o in new[] { cannon.gameObject, lever.gameObject, wheel.gameObject, ball, door }) o.transform.parent = world.transform;
            // The ball has a Rigidbody so SetVelocity has a body to move; direction forward with
            // force 5.
            var shot = Action<IW_GimmickAction_SetVelocity>(ct, ball);
            shot.setVelocityDir_ = Vector3.forward; shot.setVelocityForce_ = 5;
            Action<IW_GimmickAction_AddPos>(lt, door).addPosValue_ = Vector3.forward;
            Action<IW_GimmickAction_AddRotation>(wt, door).addRotateValue_ = new Vector3(0, 90, 0);
            IW_GimmickBase.BuildSynchronize(world);
            var syncs = new[] { ball, door }.Select(o => o.GetComponent<IW_GimmickSynchronize>()).ToArray();
            // The door's record holds both the wheel's turn and the lever's move, each in its own
            // part; the test checks the turn survives the lever's later update.
            syncs[0].UUID = 43; syncs[1].UUID = 44;     // the numbers the world's build gave them
            Array.ForEach(syncs, s => IWEntityQuery.QueryEntity(s));
            Assert.True(EngineLoop.RunUntil(() => syncs.All(s => s.EntityID > 0)));

            // The ball shot, then the door turned and moved: each goes to the room in its part of its object's record.
            cannon.Interact();
            wheel.Interact();
            lever.Interact();
            var turned = door.transform.rotation;
            Assert.True(EngineLoop.RunUntil(() => syncs[1].IsSet));     // the room's updates came back
            // The door's record, asked for again as a late joiner asks, holds the turn the player sent (its own, not replayed).
            syncs[1].IsSet = false;
            IWEntityQuery.QueryEntity(syncs[1]);
            Assert.True(EngineLoop.RunUntil(() => syncs[1].IsSet));
            Assert.Equal(turned, door.transform.rotation);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void InARoomAHolderActionRunsOnceTheServerMakesThePlayerItsHolder()
        {
            Bridge();
            JoinWorld();
            new GameObject("NetworkPlayerManager").AddComponent<NetworkPlayerManager>();
            EngineLoop.Tick();
            var world = new GameObject("world");
            var g = Gimmick("scoreboard", out var t, IW_GimmickTriggerType.OnInteract);
            g.transform.parent = world.transform;
            var store = Action<IW_GimmickAction_ValueStore>(t);
            // The store is its own receiver, so its value is kept on the object that
            // BuildSynchronize gives a sync component.
            store.AddReceiver(store.gameObject);
            // One int slot starting at 0; SetInt(5, 0) below writes 5 into that slot.
            JsonUtility.FromJsonOverwrite("{\"intValues_\":[0]}", store);
            IW_GimmickBase.BuildSynchronize(world);
            var sync = store.GetComponent<IW_GimmickSynchronize>();
            sync.UUID = 42;                         // the number the world's build gave it
            IWEntityQuery.QueryEntity(sync);        // as the network manager asks for gimmicks in reach
            Assert.True(EngineLoop.RunUntil(() => sync.EntityID > 0));

            // The value 5 is set locally before the interact, which sends it once the player holds
            // the entity.
            store.SetInt(5, 0);
            g.Interact();
            Assert.Equal(0ul, sync.HolderID);       // the store waits for the holder
            // HolderID moves from 0 to the player's entity id only when the server answers; the
            // store's write goes to the server after that.
            Assert.True(EngineLoop.RunUntil(() => sync.HolderID == IWClient.Instance.PlayerEntityID));
            // The value went to the server: the entity's record, asked for again, brings it back.
            IWEntityQuery.QueryEntity(sync);
            Assert.True(EngineLoop.RunUntil(() => store.GetInt(out int v, 0) && v == 5));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}

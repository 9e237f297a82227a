/*
 * Drives the SDK's gimmick components through a simulated engine loop and checks what they report.
 * The Gimmick helper resets EngineLoop and builds one gimmick with a trigger cluster and its
 * action clusters. The first four tests query that tree, fire its hooks or run frames. The later
 * tests exercise video control, interior placement, world-buffer file copying, the encryption
 * workers and the threaded file loader on their own objects. EngineLoop, the IW_GimmickBase hooks,
 * IW_VideoOperation.OperationFunc and the Application paths are all set through static members, so
 * every test starts with EngineLoop.Reset and sets what it needs before use.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using IwSdk.Component.Gimmick.World.Housing;
using UnityEngine;
using Xunit;

namespace IwSdk.Tests
{
    /// <summary>
    /// xunit runs test classes that share a collection name one after another rather than in
    /// parallel, so another test of the collection cannot change this static state mid-run.
    /// </summary>
    [Collection("engine")]
    public class GimmickTests
    {
        /// <summary>
        /// Builds a gimmick whose single trigger cluster has the given type, with one action
        /// cluster per entry of actions, added in that order; the index-based lookups and the
        /// acts[0], acts[1] checks depend on that order. Resetting EngineLoop first starts each
        /// caller from the loop's reset state.
        /// </summary>
        static IW_GimmickBase Gimmick(out IW_GimmickTriggerCluster trigger, IW_GimmickTriggerType type, params IW_GimmickActionType[] actions)
        {
            EngineLoop.Reset();
            var g = new GameObject("gimmick").AddComponent<IW_GimmickBase>();
            // The trigger comes back as the cluster component, which the tests cast to the
            // subclass for the requested type, such as IW_GimmickTrigger_OnEnterCollider.
            trigger = g.MakeTriggerCluster(type).GetComponent<IW_GimmickTriggerCluster>();
            foreach (var a in actions) trigger.MakeActionCluster(a);
            return g;
        }

        [Fact]
        public void MakeClustersBuildsTreeThatFindsItsParts()
        {
            // Expected results: actions are listed in creation order, SetPos is served by the
            // class IW_GimmickAction_Pos, and FindTrigger and FindAction are keyed by a second set
            // of type values (INTERACT_TRG, SET_POS_ACT) rather than the ones the clusters were
            // built with.
            var g = Gimmick(out var t, IW_GimmickTriggerType.OnInteract, IW_GimmickActionType.SetColor, IW_GimmickActionType.SetPos);
            var acts = g.GetUnderTriggerAction(IW_GimmickTriggerType.OnInteract);
            Assert.IsType<IW_GimmickTrigger_OnInteract>(t);
            Assert.IsType<IW_GimmickAction_SetColor>(acts[0]);
            Assert.IsType<IW_GimmickAction_Pos>(acts[1]);
            Assert.Same(t, g.FindTrigger(IW_GimmickTriggerType.INTERACT_TRG).Single());
            Assert.Same(acts[1], g.FindAction(IW_GimmickActionType.SET_POS_ACT).Single());
            // GetGimmickAction(0, 1) reads trigger 0, action 1, which is the SetPos action. With
            // only two actions, index 2 gives null rather than throwing, and a trigger type the
            // gimmick lacks yields an empty list.
            Assert.Same(acts[1], g.GetGimmickAction(0, 1));
            Assert.Same(acts[0], g.GetGimmickAction(IW_GimmickActionType.SetColor).Single());
            Assert.Same(t, acts[0].GetBelongTrigger());
            Assert.Empty(g.GetUnderTriggerAction(IW_GimmickTriggerType.OnTimer));
            Assert.Null(g.GetGimmickAction(0, 2));
        }

        [Fact]
        public void HooksReportCollisionInteractTimerAndEnable()
        {
            var g = Gimmick(out var t, IW_GimmickTriggerType.OnEnterCollider);
            var seen = new List<string>();
            // Each hook appends a tag to seen, so the final assertion checks both which hooks
            // fired and in what order.
            IW_GimmickBase.SetOnCollisionDelegate((r, type) => { seen.Add("hit " + type); return true; });
            IW_GimmickBase.SetExternalExecuteDelegate((r, type) => seen.Add("do " + type));
            IW_GimmickBase.SetOnTimerDelegate((r, timer) => seen.Add("timer " + timer.Interval));
            IW_GimmickBase.SetOnEnableDelegate(r => seen.Add("enable " + r.name));
            IW_GimmickBase.SetServerTimeDelegate(() => 100.0);
            ((IW_GimmickTrigger_OnEnterCollider)t).targetLayer_ = 1 << 3;
            // targetLayer_ was just set to 1 << 3 = 8, a mask holding only layer 3. The collider
            // starts on layer 0, whose bit is 1, and 1 & 8 = 0, so the first enter is filtered
            // out. Only the second enter, after the move to layer 3, reaches the collision hook.
            var other = new GameObject("ball").AddComponent<BoxCollider>();
            g.CallTriggerEnter(other);                      // layer 0: not a target
            other.gameObject.layer = 3;
            g.CallTriggerEnter(other);
            // A target hit also leaves MarkColliderExecute set on the trigger.
            Assert.True(t.MarkColliderExecute);
            g.Interact();
            // A timer trigger is added to the same gimmick and driven by EngineLoop frames: 10
            // frames of 0.02 s make 0.2 s against a 0.05 s interval, yet the expected list holds
            // only one timer entry, carrying that interval.
            var timer = (IW_GimmickTrigger_OnTimer)g.MakeTriggerCluster(IW_GimmickTriggerType.OnTimer).GetComponent<IW_GimmickTriggerCluster>();
            timer.Interval = 0.05f;
            EngineLoop.TimeStep = 0.02f;
            EngineLoop.RunFrames(10);
            EngineLoop.TimeStep = 0;
            g.gameObject.SetActive(false);
            g.gameObject.SetActive(true);                   // no FirstCrawl yet: no enable report
            // After FirstCrawl, the next deactivate and activate reports once, with the object
            // name the helper gave.
            g.FirstCrawl();
            g.gameObject.SetActive(false);
            g.gameObject.SetActive(true);
            Assert.Equal(new[] { "hit OnEnterCollider", "do OnInteract", "timer 0.05", "enable gimmick" }, seen);
        }

        [Fact]
        public void ChecksReportErrorsWarningsAndValueIds()
        {
            var g = Gimmick(out var t, IW_GimmickTriggerType.OnInteract, IW_GimmickActionType.ValueStore, IW_GimmickActionType.Pickup);
            var store = g.GetComponentInChildren<IW_GimmickAction_ValueStore>();
            // FromJsonOverwrite replaces intValues_ with 129 zeros, from string.Join over a fresh
            // int[129]. With this setup ErrorCheck is expected to add exactly one entry and
            // ActionWarningCheck one warning.
            JsonUtility.FromJsonOverwrite("{\"intValues_\":[" + string.Join(",", new int[129]) + "]}", store);
            var errors = new List<string>(); var warnings = new List<string>();
            g.ErrorCheck(errors);
            g.ActionWarningCheck(warnings);
            Assert.Single(errors);
            Assert.Contains("gimmick", warnings.Single());   // the pickup's receiver is not its gimmick
            // Making the gimmick itself the pickup's receiver clears the warning; the list is
            // emptied before the rerun because the check appends to it.
            g.GetComponentInChildren<IW_GimmickAction_Pickup>().AddReceiver(g.gameObject);
            warnings.Clear(); g.ActionWarningCheck(warnings);
            Assert.Empty(warnings);

            // The three checkers are added and filled while their object is inactive, and the
            // object is activated only once all of them hold their JSON values.
            var go = new GameObject("values"); go.SetActive(false);
            var ints = go.AddComponent<IW_ValueCheckInteger>();
            // Entries 3 and 5 each join two conditions as andOr_ 1 sets. With targetInteger_ at 7,
            // the expected ids show entries 1 and 3 matching and entries 2 and 5 not.
            JsonUtility.FromJsonOverwrite("{\"targetInteger_\":7,\"execute_\":[{\"targetId_\":1,\"condition_\":[{\"compareInt_\":5,\"operate_\":5}]},"
                + "{\"targetId_\":2,\"condition_\":[{\"compareInt_\":5,\"operate_\":6}]},{\"targetId_\":3,\"andOr_\":1,\"condition_\":[{\"compareInt_\":1,\"operate_\":8},{\"compareInt_\":8,\"operate_\":2}]},"
                + "{\"targetId_\":5,\"andOr_\":1,\"condition_\":[{\"compareInt_\":8,\"operate_\":8},{\"compareInt_\":1,\"operate_\":2}]}]}", ints);   // an Or with no match: no 5
            // After SetNowColor(Color.red), only entry 4, which compares against pure red, is
            // expected to match.
            var color = go.AddComponent<IW_ValueCheckColor>();
            JsonUtility.FromJsonOverwrite("{\"executeColor_\":[{\"targetId_\":4,\"conditionColor_\":[{\"operate_\":2,\"compareColor_\":{\"r\":1,\"g\":0,\"b\":0,\"a\":1}}]},"
                + "{\"targetId_\":6,\"andOr_\":1,\"conditionColor_\":[{\"operate_\":2,\"compareColor_\":{\"r\":0,\"g\":0,\"b\":1,\"a\":1}}]}]}", color);   // nor 6
            // Sets up two int flags named count and other, and two string flags of at most 4 and 3
            // bytes, the second starting as "xy". Entry 9 carries one condition that compares with
            // 3.
            var flags = go.AddComponent<IW_ValueCheckFlagStore>();
            JsonUtility.FromJsonOverwrite("{\"totalByte_\":19,\"intFlag_\":[{\"flagName_\":\"count\"},{\"flagName_\":\"other\"}],\"stringFlag_\":[{\"maxLength_\":4},{\"maxLength_\":3,\"flag_\":\"xy\"}],"
                + "\"execute_\":[{\"targetId_\":9,\"condition_\":[{\"checkTarget_\":1,\"checkFlagAssign_\":0,\"compareInt_\":3,\"operate_\":2}]}]}", flags);
            go.SetActive(true);
            var ids = new List<int>();
            // ids is passed by ref to all three checkers, and each SearchExecute appends its
            // matches, so the final list 1, 3, 4, 9 follows the order in which the checks ran.
            Assert.True(ints.SearchExecute(ref ids));
            Assert.Equal(new[] { 1, 3 }, ids);
            color.SetNowColor(Color.red);
            Assert.True(color.PollingCheck());
            Assert.True(color.SearchExecute(ref ids));
            // PollingCheck is false until count is set to 3, true afterwards, and false again once
            // SearchExecute has run, so polling sees one change only until it is searched.
            Assert.False(flags.PollingCheck());
            flags.SetImmidiateIntByName(3, "count");
            Assert.True(flags.PollingCheck());
            Assert.True(flags.SearchExecute(ref ids));
            Assert.False(flags.PollingCheck());
            Assert.Equal(new[] { 1, 3, 4, 9 }, ids);
            // SetTemporaryInitializeValue starts a staged array, SetTemporaryString and
            // SetTemporaryInt write into it by flag index, and StoreValue commits TemporaryArray.
            // Afterwards count reads 0, not the 3 set earlier, so the staged array starts from
            // initial values rather than the current ones.
            flags.SetTemporaryInitializeValue();
            Assert.True(flags.SetTemporaryString("ab", 0));
            Assert.False(flags.SetTemporaryString("abcde", 0));  // longer than its 4 bytes
            flags.SetTemporaryInt(-2, 1);
            flags.StoreValue(flags.TemporaryArray);
            Assert.True(flags.GetInt(out int count, 0) && count == 0);
            Assert.True(flags.GetInt(out int other, 1) && other == -2);
            Assert.True(flags.GetString(out string s, 0) && s == "ab");
            Assert.True(flags.GetString(out string next, 1) && next == "xy");   // moved along behind the longer first string
        }

        [Fact]
        public void BuildSynchronizeGivesEachSyncedActionItsIdAndSize()
        {
            // Builds a BroadCast gimmick whose SetPos and SetColor actions both target lamp and
            // whose SetVelocity action targets ball, plus a Local child gimmick that colors quiet.
            // BuildSynchronize then runs on the whole hierarchy from the root.
            var g = Gimmick(out var t, IW_GimmickTriggerType.OnInteract, IW_GimmickActionType.SetPos, IW_GimmickActionType.SetColor, IW_GimmickActionType.SetVelocity);
            g.SetCastType(IW_CastType.BroadCast);
            var lamp = new GameObject("lamp"); lamp.transform.parent = g.transform;
            var ball = new GameObject("ball"); ball.transform.parent = g.transform;
            var acts = g.GetUnderTriggerAction();
            acts[0].AddReceiver(lamp); acts[1].AddReceiver(lamp); acts[2].AddReceiver(ball);
            var local = new GameObject("local").AddComponent<IW_GimmickBase>(); local.transform.parent = g.transform;
            var quiet = new GameObject("quiet"); quiet.transform.parent = g.transform;
            local.MakeTriggerCluster(IW_GimmickTriggerType.OnInteract).GetComponent<IW_GimmickTriggerCluster>().MakeActionCluster(IW_GimmickActionType.SetColor).AddReceiver(quiet);
            local.SetCastType(IW_CastType.Local);

            IW_GimmickBase.BuildSynchronize(g.gameObject);
            var sync = lamp.GetComponent<IW_GimmickSynchronize>();
            // lamp's synchronize lists a CreateObject entry ahead of its two actions, with
            // SetColor before SetPos even though SetPos was added first. Sizes pair up with the
            // types by position.
            Assert.Equal(new[] { IW_GimmickActionType.CreateObject, IW_GimmickActionType.SetColor, IW_GimmickActionType.SetPos }, sync.ActionTypes);
            Assert.Equal(new[] { 29, 13, 14 }, sync.EachByte);
            // An entry's offset is the sum of the sizes before it: SetPos follows 29 and 13, so 29
            // + 13 = 42.
            Assert.Equal(42, sync.GetOffset(IW_GimmickActionType.SetPos));
            Assert.Null(quiet.GetComponent<IW_GimmickSynchronize>());  // a Local gimmick syncs nothing
            // The SetVelocity receiver gets an IW_HolderSynchronize instead, which stays
            // unnumbered (UUID 0) until AddHolderSynchronize runs.
            var holder = ball.GetComponent<IW_HolderSynchronize>();
            Assert.Equal(0ul, holder.UUID);
            ulong next = 5;
            var list = new IW_GimmickBase.ReceiverSizeList { ReceiverSize = new List<IW_GimmickBase.ReceiverSize>() };
            // AddHolderSynchronize takes the next free id by ref. The first call gives ball 5,
            // moves next to 6 and records ball's name in list; the second finds ball already
            // numbered and changes neither.
            g.AddHolderSynchronize(ref next, list);
            g.AddHolderSynchronize(ref next, list);         // numbered once only
            Assert.Equal(6ul, next);
            Assert.Equal(5ul, holder.UUID);
            Assert.Equal("ball", list.ReceiverSize.Single().objectName);
        }

        [Fact]
        public void VideoOperationSendsEachButtonsOwnControl()
        {
            EngineLoop.Reset();
            var op = new GameObject("remote").AddComponent<IW_VideoOperation>();
            op.operationTargetVideo_ = new GameObject("screen").AddComponent<IW_VideoPlayer>();
            var sent = new List<IW_VideoPlayer.ControlType>();
            // Each button passes its own ControlType through the static OperationFunc hook. The
            // hook is set back to null before asserting so that it does not outlive this test.
            IW_VideoOperation.OperationFunc = (sync, player, type) => sent.Add(type);
            op.Play(); op.Stop(); op.Pause(); op.Next(); op.Prev();
            IW_VideoOperation.OperationFunc = null;
            Assert.Equal(new[] { IW_VideoPlayer.ControlType.Play, IW_VideoPlayer.ControlType.Stop, IW_VideoPlayer.ControlType.Pause, IW_VideoPlayer.ControlType.Next, IW_VideoPlayer.ControlType.Prev }, sent);
        }

        [Fact]
        public void InteriorPlacesOnAPlainFloorButNotUnderAPlainCeiling()
        {
            EngineLoop.Reset();
            var lamp = new GameObject("lamp").AddComponent<IW_HousingInteriorBase>();
            // With all three placement flags set, a hit on a surface whose normal points up is
            // expected to allow placing, and one whose normal points down to be refused with moved
            // left false.
            lamp.PlaceInteriorData.SetInteriorFlag(IW_HousingInteriorBase.InteriorPlaceFlag.Dangle_Hang);
            lamp.PlaceInteriorData.SetSelfTerrainFlag(IW_HousingInteriorBase.InteriorPlaceFlag.Dangle_Hang);
            lamp.PlaceInteriorData.SetOtherObjectFlag(IW_HousingInteriorBase.InteriorPlaceFlag.Place_Floor);
            var slab = new GameObject("slab").AddComponent<BoxCollider>();
            Assert.True(lamp.IsInteriorPlaceEnable(new RaycastHit { collider = slab, normal = Vector3.up }, out bool moved, IW_HousingInteriorBase.eInteriorCollType.Body));
            Assert.False(lamp.IsInteriorPlaceEnable(new RaycastHit { collider = slab, normal = Vector3.down }, out moved, IW_HousingInteriorBase.eInteriorCollType.Body));
            Assert.False(moved);
        }

        [Fact]
        public void WorldBufferCopiesAFileSchemeVideoForUpload()
        {
            EngineLoop.Reset();
            // Application.dataPath points at a fresh temporary root, and the upload temp directory
            // is created before SetVideoPlayerData copies into it.
            string root = Path.Combine(Path.GetTempPath(), "iwsdk-upload-" + System.Guid.NewGuid());
            Application.dataPath = root;
            Directory.CreateDirectory(IW_WorldBuffer.UnityFileUploadTempPath);
            string video = Path.Combine(root, "clip.mp4");
            File.WriteAllBytes(video, new byte[] { 1, 2, 3 });
            var buffer = new GameObject("buffer").AddComponent<IW_WorldBuffer>();
            buffer.SetVideoPlayerData(new[] { "file://" + video, "https://example.com/a.mp4" }, null);
            Assert.Equal(video, buffer.urlVideoList_.Single().fullpath_);
            Assert.True(File.Exists(IW_WorldBuffer.UnityFileUploadTempPath + "clip.mp4" + IW_WorldBuffer.INPORT_FILE_EXE));
        }

        [Fact]
        public void CryptWorkersRoundTripThroughBundleHeader()
        {
            EngineLoop.Reset();
            var cm = IW_CryptManager.CreateThreadCryptManager().GetComponent<IW_CryptManager>();
            byte[] key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray(), iv = Enumerable.Range(7, 16).Select(i => (byte)i).ToArray();
            // bad starts as a one-byte array, not null, so the wait below can tell a null result
            // handed to the callback apart from no call at all.
            byte[] plain = Encoding.UTF8.GetBytes("world bundle bytes, more than one block long"), enc = null, dec = null, bad = new byte[1];
            cm.StartEncrypt(plain, key, iv, (r, c) => enc = r);
            Assert.True(EngineLoop.RunUntil(() => enc != null));
            // The 44-byte text comes back as 48 bytes, the next multiple of 16.
            Assert.Equal(48, enc.Length);
            // TreatUploadByte puts the IV together with the cipher text in one file, which passes
            // the bundle check and fails the Unity asset bundle check. TreatVtBundleDownloadByte
            // splits that file back into the body, an IV size of 16 and the same IV.
            byte[] file = IW_BinaryConstant.TreatUploadByte(enc, iv);
            Assert.True(IW_BinaryConstant.IsIWBundle(file));
            Assert.False(IW_BinaryConstant.IsUnityAssetBundle(file));
            byte[] body = IW_BinaryConstant.TreatVtBundleDownloadByte(file, out int ivSize, out byte[] iv2);
            Assert.Equal(16, ivSize);
            Assert.Equal(iv, iv2);
            cm.StartDecrypt(body, key, iv2, (r, c) => dec = r);
            // Decrypting with a key other than the one used to encrypt is expected to hand null to
            // its callback; both jobs are awaited in a single wait.
            cm.StartDecrypt(body, new byte[32], iv2, (r, c) => bad = r);
            Assert.True(EngineLoop.RunUntil(() => dec != null && bad == null));
            // Only the first plain.Length bytes are compared, so any bytes past the text are left
            // out of the check.
            Assert.Equal(plain, dec.Take(plain.Length));
            file[4] = 200;                                   // IV longer than the file: left as it is
            // For such a header, the input array itself is returned and no IV is given.
            Assert.Same(file, IW_BinaryConstant.TreatVtBundleDownloadByte(file, out ivSize, out iv2));
            Assert.Null(iv2);
        }

        [Fact]
        public void FileLoaderSavesLoadsAndDeletes()
        {
            EngineLoop.Reset();
            // Each run gets its own persistent data folder, and InitializeDirectoryCheck runs
            // before the manager is created and before GetBinaryFilePath is read.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "iwsdk-files-" + System.Guid.NewGuid());
            ThreadFileLoaderManager.InitializeDirectoryCheck();
            var fm = ThreadFileLoaderManager.CreateThreadFileLoaderManager().GetComponent<ThreadFileLoaderManager>();
            string dir = ThreadFileLoaderManager.GetBinaryFilePath();
            // Makes 70000 bytes that count 0 to 255 over and over, because the cast to byte keeps
            // only the low 8 bits.
            byte[] data = Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray(), loaded = null;
            var reasons = new List<ThreadFileLoader.Reason>();
            // Save and load report through a callback with a Reason, and the test counts the
            // reasons to know when each job has finished; NONE marks success.
            fm.StartSave("w.bin", dir, data, (f, p, r, reason, id, c) => reasons.Add(reason));
            Assert.True(EngineLoop.RunUntil(() => reasons.Count == 1));
            fm.StartLoad("w.bin", dir, (f, p, r, reason, id, c) => { loaded = r; reasons.Add(reason); });
            Assert.True(EngineLoop.RunUntil(() => reasons.Count == 2));
            Assert.Equal(data, loaded);
            // BlockLoad reads the same file without a callback.
            Assert.Equal(data, fm.BlockLoad("w.bin", dir));
            fm.Delete("w.bin", dir);
            Assert.False(File.Exists(dir + "w.bin"));
            // Loading after Delete still calls back, this time with NOTFOUND.
            fm.StartLoad("w.bin", dir, (f, p, r, reason, id, c) => reasons.Add(reason));
            Assert.True(EngineLoop.RunUntil(() => reasons.Count == 3));
            Assert.Equal(new[] { ThreadFileLoader.Reason.NONE, ThreadFileLoader.Reason.NONE, ThreadFileLoader.Reason.NOTFOUND }, reasons);
        }
    }
}

/*
 * Wraps one networked client so tests can drive it and watch what reaches it. The constructor
 * creates the manager, registers this object as the pool and builds a "probe" object; its
 * behaviour and the health and voice callbacks all append strings to one shared Log. Tests call
 * the thin wrappers to connect, join, send RPCs, parameters, voice and spawns, then call Tick
 * repeatedly so the engine delivers callbacks, which appear as Log entries. Networked objects are
 * created and destroyed through Instantiate and Destroy here, so pool traffic is logged too.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Theater.Tests
{
    /// <summary>
    /// One client as a scene holds it: the manager, a scene object with an identity and a behaviour
    /// that logs what reaches it, and an object pool. Each test loads its peers into load contexts
    /// of their own (see TheaterTests.NewPeer), so every peer has its own engine and client statics.
    /// </summary>
    public class Peer : IMrsObjectPool
    {
        /// <summary>
        /// Shared by Probe, every Spawned object and both callbacks, so entries from all sources
        /// interleave in arrival order and tests can compare whole sequences.
        /// </summary>
        public readonly List<string> Log = new List<string>();
        readonly Probe probe;
        /// <summary>
        /// Holds only the latest Instantiate request; a second Spawn replaces it, so SpawnResult
        /// and DestroySpawn always refer to the most recent one.
        /// </summary>
        MrsInstantiatePrefab spawn;

        public Peer()
        {
            MrsNetworkCore.CreateMrsManager();
            // Set before any networked object exists, so objects the network creates come from
            // Instantiate below.
            MrsNetworkCore.ObjectPool = this;
            var go = new GameObject("probe");
            go.AddComponent<MrsIdentity>();
            probe = go.AddComponent<Probe>();
            // Probe.Log stays null until this assignment, so no callback may run before the
            // constructor reaches this line.
            probe.Log = Log;
            MrsNetworkCore.SetHelthCheckCallback(() => Log.Add("health"));
            // With args ["v"] and bytes {1, 2, 9}, len is 3 and the entry is "voice:v:3:9";
            // voice[len - 1] requires len of at least 1.
            go.GetComponent<MrsIdentity>().SetReceiveVoiceEvent(null, (args, voice, len) => Log.Add("voice:" + args[0] + ":" + len + ":" + voice[len - 1]));
        }

        public void Tick() { EngineLoop.Tick(); }
        /// <summary>
        /// The port is cast to ushort, so values above 65535 wrap. The bool only says the attempt
        /// started; success or failure arrives later as a "connect" or "error:..." entry once
        /// ticked.
        /// </summary>
        public bool Connect(int port) { return MrsNetwork.ConnectServer(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, "127.0.0.1", (ushort)port, 2000); }
        public void Disconnect() { MrsNetwork.DisconnectServer(); }
        public bool Join(ulong room, uint playerId = 0)
        {
            // The name is "p" plus the id, for example "p7".
            var settings = new JoinPlayerSettings { playerId = playerId, playerName = "p" + playerId };
            settings.playerParameter["level"] = 3;
            return MrsNetwork.JoinRoom(room, settings);
        }
        public void Leave() { MrsNetwork.LeaveRoom(); }
        /// <summary>
        /// 0 whenever there is no player, for example before joining.
        /// </summary>
        public uint Id { get { return MrsNetworkCore.Player == null ? 0 : MrsNetworkCore.Player.ID; } }
        public string State
        {
            get
            {
                // For example "True True host=True:5 room=1 players=2"; a null Host or Room gives
                // empty text, as in "host=False: room=".
                return MrsNetworkCore.IsConnected + " " + MrsNetworkCore.IsInRoom + " host=" + MrsNetworkCore.IsHost + ":" + MrsNetworkCore.Host?.ID
                    + " room=" + MrsNetworkCore.Room?.ID + " players=" + MrsNetworkCore.PlayerList.Count;
            }
        }

        /// <summary>
        /// Takes the target as an int because the caller's RPCTarget comes from a different load
        /// context and could not be passed as this one's enum. Hello expects a string and an int.
        /// </summary>
        public void Rpc(int target, bool encrypt, params object[] args) { probe.RPCSecure("Hello", (RPCTarget)target, true, encrypt, args); }
        public void RpcTo(uint player, params object[] args) { probe.RPC("Hello", new uint[] { player }, args); }
        public void SetPlayer(string key, object value) { MrsNetwork.SetPlayerParameter(key, value); }
        public void SetRoom(string key, object value) { MrsNetwork.SetRoomParameter(key, value); }
        /// <summary>
        /// Sent to Others, so the sender never logs its own voice; "v" becomes args[0] on the
        /// receiver.
        /// </summary>
        public void Voice(params byte[] voice) { probe.GetComponent<MrsIdentity>().SendVoice(RPCTarget.Others, null, null, true, true, new object[] { "v" }, voice, voice.Length); }
        public void HealthCheck() { MrsNetwork.SendHelthCheck(); }
        public void StartRecording() { MrsNetwork.StartRecording(); }
        public void EndRecording(string file) { MrsNetwork.EndRecording(file); }

        public void Spawn(string name) { spawn = MrsNetwork.Instantiate(name, new Vector3(1, 2, 3), Quaternion.identity, new object[] { "data" }, false); }
        /// <summary>Null while the spawn waits for the server, then its result.</summary>
        public string SpawnResult { get { return ((IEnumerator)spawn).MoveNext() ? null : spawn.Result + ":" + spawn.InstantiateObject?.name; } }
        /// <summary>
        /// Needs an earlier Spawn; with spawn still null this throws.
        /// </summary>
        public bool DestroySpawn() { return MrsNetwork.Destroy(spawn.InstantiateObject); }

        /// <summary>
        /// Ignores type and rotation and builds a bare object at the position, with an identity and
        /// a Spawned behaviour writing to this peer's Log.
        /// </summary>
        public GameObject Instantiate(InstantiateType type, string prefabName, Vector3 position, Quaternion rotation)
        {
            var go = new GameObject(prefabName);
            go.transform.position = position;
            go.AddComponent<MrsIdentity>();
            go.AddComponent<Spawned>().Log = Log;
            return go;
        }

        public void Destroy(GameObject gameObject)
        {
            // Logs the owner before destroying, for example "destroy:5"; every object built by
            // Instantiate has the MrsIdentity this reads.
            Log.Add("destroy:" + gameObject.GetComponent<MrsIdentity>().OwnerID);
            Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Turns each network callback it overrides into a Log entry.
    /// </summary>
    public class Probe : MrsBehaviour
    {
        public List<string> Log;

        /// <summary>
        /// Reached by name from Peer.Rpc and Peer.RpcTo; arguments "others" and 1 log
        /// "rpc:others1".
        /// </summary>
        [MrsRPC]
        void Hello(string text, int n) { Log.Add("rpc:" + text + n); }

        public override void OnConnectServer() { Log.Add("connect"); }
        public override void OnDisconnectedFromServer() { Log.Add("disconnect"); }
        public override void OnError(ConnectErrorCode code) { Log.Add("error:" + code); }
        public override void OnJoinedRoom() { Log.Add("joined"); }
        public override void OnJoinRoomFailed(RoomErrorCode error) { Log.Add("join-failed:" + error); }
        public override void OnOtherJoinRoom(MrsNetworkPlayer newPlayer) { Log.Add("other-joined:" + newPlayer.ID); }
        public override void OnLeftRoom() { Log.Add("left"); }
        public override void OnOtherLeaveRoom(MrsNetworkPlayer otherPlayer) { Log.Add("other-left:" + otherPlayer.ID); }
        public override void OnRoomParametersChanged(RoomParameterData data)
        {
            foreach (var p in data.Parameter)
            {
                Log.Add("room:" + p.Key + "=" + p.Value);
                // A room parameter that makes the scene add a networked object of its own.
                if (p.Key == "add") new GameObject("added").AddComponent<MrsIdentity>();
            }
        }
        /// <summary>
        /// One entry per changed key, tagged with the player it belongs to, for example
        /// "player:5:hp=5".
        /// </summary>
        public override void OnPlayerParametersChanged(PlayerParameterData data) { foreach (var p in data.Parameter) Log.Add("player:" + data.Player.ID + ":" + p.Key + "=" + p.Value); }
    }

    public class Spawned : MrsBehaviour
    {
        public List<string> Log;

        /// <summary>
        /// InstantiateData[0] is the first object passed to Instantiate, and the position uses
        /// Vector3's text form, giving for example "spawned:5:data:(1.00, 2.00, 3.00)".
        /// </summary>
        public override void OnInstantiate() { Log.Add("spawned:" + GetOwnerID() + ":" + Identity.InstantiateData[0] + ":" + transform.position); }
    }
}

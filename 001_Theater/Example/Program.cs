// What a scene does with 001_Theater: creates the manager, connects, joins a room, spawns a
// networked prefab (Resources/NetCube.prefab.json through the default MrsPrefabPool) and sends an
// RPC that comes back through the room server.
//   dotnet run --project 001_Theater/Example [PORT]   (without PORT it starts the room server itself)
using System;
using System.Collections;
using System.IO;
using Theater;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A port given on the command line is parsed with int.Parse, which throws on text that
            // is not a number; with no argument, the room server is started in this process and
            // the port that Servers.RoomServer.Start(0) returns is used.
            int port = args.Length > 0 ? int.Parse(args[0]) : Servers.RoomServer.Start(0);
            // Adding this root lets the NetCube spawn find its prefab file in the Resources folder
            // beside the built program.
            Resources.Roots.Add(Path.Combine(AppContext.BaseDirectory, "Resources"));

            MrsNetworkCore.CreateMrsManager();
            var scene = new GameObject("Scene");
            scene.AddComponent<MrsIdentity>();
            var script = scene.AddComponent<SceneScript>();

            Console.WriteLine("connecting to 127.0.0.1:" + port);
            MrsNetwork.ConnectServer(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, "127.0.0.1", (ushort)port, 3000);
            // Pumps the engine loop until SceneScript sets Done, which happens only when the Greet
            // RPC arrives; the call returns false when the limit of 10 runs out first.
            bool done = EngineLoop.RunUntil(() => script.Done, 10);
            MrsNetwork.DisconnectServer();
            Console.WriteLine(done ? "done" : "timed out");
            // Exit code 0 means the whole round trip finished, and 1 means it timed out.
            return done ? 0 : 1;
        }
    }

    public class SceneScript : MrsBehaviour
    {
        public bool Done;

        /// <summary>
        /// This is the first step of the callback chain: connect, join room 1, OnJoinedRoom, spawn,
        /// RPC, then Greet.
        /// </summary>
        public override void OnConnectServer()
        {
            Console.WriteLine("connected; joining room 1");
            MrsNetwork.JoinRoom(1, new JoinPlayerSettings { playerName = "example" });
        }

        public override void OnError(ConnectErrorCode code)
        {
            Console.WriteLine("connect error " + code);
        }

        public override void OnJoinedRoom()
        {
            Console.WriteLine("joined room " + MrsNetwork.Room.ID + " as player " + MrsNetwork.Player.ID + (MrsNetwork.IsHost ? " (host)" : ""));
            StartCoroutine(SpawnAndCall());
        }

        IEnumerator SpawnAndCall()
        {
            var request = MrsNetwork.Instantiate("NetCube", new Vector3(0, 1, 0), Quaternion.identity);
            // Yielding the request suspends the coroutine until the spawn completes.
            // InstantiateObject may still be null, so it is read with ?., and the RPC below is
            // sent whatever Result says.
            yield return request;
            Console.WriteLine("spawn " + request.Result + ": " + request.InstantiateObject?.name);
            RPC("Greet", RPCTarget.AllViaServer, "hello", 42);
        }

        [MrsRPC]
        void Greet(string text, int number)
        {
            Console.WriteLine("RPC Greet(" + text + ", " + number + ") came back through the server");
            Done = true;
        }
    }

    public class Cube : MrsBehaviour
    {
        public override void OnInstantiate()
        {
            Console.WriteLine("NetCube instantiated for player " + GetOwnerID() + " at " + transform.position + ", identity " + GetIdentityID());
        }
    }
}

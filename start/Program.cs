// The program's start: does the engine's part. It starts the game web API stand-in on 127.0.0.1, points the
// client's HTTP at it (the proxy setting the stand-in engine's HttpClient honours, so no address the code names is
// called), registers the scenes, loads the first one (Normerel_StartScene: the AppStarter object with its scene
// values) and runs the frame loop until the program quits, the title screen is up, or FRAMES frames have run.
// dotnet run --project start [-- FRAMES]
using System;
using System.Net;
using System.Net.Http;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.WebRequest;
using Delta.Ui.Title;
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Start
{
    public static class Program
    {
        public const string FirstScene = "Normerel_StartScene";

        /// <summary>The proxy every HTTP call of the client goes through; its address is the web API stand-in.</summary>
        public static readonly WebProxy Proxy = new WebProxy();

        /// <summary>Starts the web API and voice server stand-ins on free ports, sends the client's HTTP to the one and the voice
        /// engine's connections to the other (the Mrs3 stand-in's redirect setting); returns the web API's port.</summary>
        public static int StartWebApi()
        {
            int port = Servers.WebApiServer.Start(0);
            Proxy.Address = new Uri(Servers.WebApiServer.BaseUrl);
            HttpClient.DefaultProxy = Proxy;
            Mrs3.Redirect = new IPEndPoint(IPAddress.Loopback, Servers.VoiceServer.Start(0));
            return port;
        }

        /// <summary>Puts the scenes in the build: the first scene's objects, the title scene's TitleScene, and the other scenes it moves on to.</summary>
        public static void RegisterScenes()
        {
            SceneManager.Scenes[FirstScene] = () => BuildStartScene();
            SceneManager.Scenes["Normerel_Title"] = () => new GameObject("TitleScene").AddComponent<TitleScene>();
            foreach (var name in Enum.GetNames(typeof(Delta.Core.Utility.SceneManager.SceneName)))
            {
                SceneManager.Scenes.TryAdd(name, () => { });
            }
        }

        /// <summary>The first scene: the AppStarter object with the values the scene sets on it.</summary>
        public static AppStarter BuildStartScene()
        {
            var starter = new GameObject("AppStarter").AddComponent<AppStarter>();
            starter.ConnectURLtype = WebRequestManager.ConnectURLtype.Dev;
            // Plain HTTP, which the proxy carries to the stand-in.
            starter.SSLEnabled = false;
            starter.createDeviceType = DeviceTypeManager.Device.Pc;
            starter.projectId = AppConfig.ProjectId.Delta;
            starter.flowType = AppConfig.FlowType.Default;
            starter.VoiceChatEnabled = true;
            starter.DefaultAvatarEnabled = true;
            return starter;
        }

        /// <summary>Whether the title screen is up: TitleUi's canvas shown.</summary>
        public static bool TitleScreenUp() => TitleUi.Instance && TitleUi.Instance.GetComponent<Canvas>().enabled;

        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 2000;
            Console.WriteLine("[start] web API stand-in on 127.0.0.1:" + StartWebApi());
            RegisterScenes();
            bool quit = false;
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[start] scene loaded: " + scene.name);
            Application.quitting += () => quit = true;
            SceneManager.LoadScene(FirstScene);
            int frame = 0;
            bool titleUp = false;
            for (; frame < frames && !quit && !titleUp; frame++)
            {
                EngineLoop.Tick();
                System.Threading.Thread.Sleep(1);
                titleUp = TitleScreenUp();
            }
            foreach (var call in Servers.WebApiServer.Received)
            {
                Console.WriteLine("[start] web API call: " + call.Api + " (app_version " + call["app_version"] + ")");
            }
            Console.WriteLine("[start] stopped after " + frame + " frames: " + (titleUp ? "the title screen is open" : quit ? "the program quit" : "frame limit"));
            // The player's exit: every object is told the application quits and is unloaded (OnApplicationQuit,
            // OnDestroy), which ends the threads the app started (the voice engine's network thread).
            Application.Quit();
            EngineLoop.Tick();
            EngineLoop.Reset();
            Servers.WebApiServer.Stop();
            return titleUp ? 0 : 1;
        }
    }
}

// The program's start: does the engine's part. It starts the game web API stand-in on 127.0.0.1, points the
// client's HTTP at it (the proxy setting the stand-in engine's HttpClient honours, so no address the code names is
// called), registers the scenes (each a builder of the scene's root objects), loads the first one
// (Normerel_StartScene: the AppStarter object with its scene values) and runs the frame loop until the program
// quits, the title screen is up, or FRAMES frames have run.
// dotnet run --project start [-- FRAMES]
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using SceneName = Delta.Core.Utility.SceneManager.SceneName;

namespace Start
{
    public static class Program
    {
        public const string FirstScene = "Normerel_StartScene";

        /// <summary>The proxy every HTTP call of the client goes through; its address is the web API stand-in.</summary>
        public static readonly WebProxy Proxy = new WebProxy();

        /// <summary>Starts the web API and voice server stand-ins on free ports, sends the client's HTTP to the one and the voice
        /// engine's connections to the other (the Mrs3 stand-in's redirect setting); returns the web API's port.</summary>
        public static int StartServers()
        {
            int port = Servers.WebApiServer.Start(0);
            Proxy.Address = new Uri(Servers.WebApiServer.BaseUrl);
            HttpClient.DefaultProxy = Proxy;
            Mrs3.Redirect = new IPEndPoint(IPAddress.Loopback, Servers.VoiceServer.Start(0));
            return port;
        }

        /// <summary>Puts the scenes in the build, in the app's order, each with the builder of its objects.</summary>
        public static void RegisterScenes()
        {
            SceneManager.Scenes[FirstScene] = () => BuildStartScene();
            SceneManager.Scenes[SceneName.Normerel_Title.ToString()] = () => BuildTitleScene();
            SceneManager.Scenes[SceneName.Normerel_Main.ToString()] = () => BuildMainScene();
            SceneManager.Scenes[SceneName.Normerel_WorldCheck.ToString()] = () => BuildWorldCheckScene();
        }

        /// <summary>The first scene: the AppStarter object with the values the scene sets on it, and its event system with its pointer input (the version check's popups are pressed through it).</summary>
        public static AppStarter BuildStartScene()
        {
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));
            var starter = new GameObject("AppStarter").AddComponent<AppStarter>();
            starter.ConnectURLtype = WebRequestManager.ConnectURLtype.Dev;
            // Plain HTTP, which the proxy carries to the stand-in.
            starter.SSLEnabled = false;
            starter.createDeviceType = DeviceTypeManager.Device.Pc;
            starter.projectId = AppConfig.ProjectId.Delta;
            starter.flowType = AppConfig.FlowType.Default;
            starter.VoiceChatEnabled = true;
            // Default avatars off: they are built from master data, which cannot be read here (the source's master key is a
            // placeholder), so a new user's first avatar step would stop at the masters' error.
            starter.DefaultAvatarEnabled = false;
            return starter;
        }

        /// <summary>The title scene: the TitleScene object, which opens the title screen from its prefab, and its event system with its pointer input.</summary>
        public static TitleScene BuildTitleScene()
        {
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));
            return new GameObject("TitleScene").AddComponent<TitleScene>();
        }

        /// <summary>The main scene: its managers, the my-info menu (MenuInstance, from its prefab), the camera UI (CameraUI, from its prefab),
        /// the MainScene object with the light the menu turns on and off, and its event system.</summary>
        public static MainScene BuildMainScene()
        {
            BuildMainSceneManagers();
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/_Main/MenuInstance"));
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>(Delta.Ui.Common.UIPrefabPath.CameraUI));
            var main = new GameObject("MainScene").AddComponent<MainScene>();
            main.defaultLight = new GameObject("Default Light", typeof(Light));
            // The scene's event system, through which the controllers tell a press on the menus from one on the world.
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            return main;
        }

        /// <summary>
        /// The main scene's managers: the other avatars' manager with the list their objects go under, the video sharing
        /// service (it starts up in the scene, before a room is left) with its distribution manager, and the network manager, set to join the network (returned).
        /// </summary>
        public static FrontierNetworkManager BuildMainSceneManagers()
        {
            new GameObject("OtherAvatarManager").AddComponent<OtherAvatarManager>().OtherList = new GameObject("OtherList").AddComponent<OtherPlayerList>();
            var sharing = new GameObject("ImageDistributionServiceManager", typeof(ImageDistribution.ImageDistributionServiceManager));
            // its distribution manager, with the camera and screen capture it casts from
            var distribution = new GameObject("ImageDistributionManager").AddComponent<ImageDistribution.ImageDistributionManager>();
            distribution.transform.SetParent(sharing.transform);
            (distribution.webCameraController, distribution.monitorScreenController) = (distribution.gameObject.AddComponent<ImageDistribution.WebCameraController>(), distribution.gameObject.AddComponent<ImageDistribution.MonitorScreenController>());
            var network = new GameObject("FrontierNetworkManager").AddComponent<FrontierNetworkManager>();
            SceneValue(network, "networkJoin", true);
            return network;
        }

        /// <summary>The world check scene: the IW_WorldCheckScene object (the world to check comes from the "ch" link).</summary>
        public static IW_WorldCheckScene BuildWorldCheckScene()
        {
            return new GameObject("IW_WorldCheckScene").AddComponent<IW_WorldCheckScene>();
        }

        /// <summary>Sets a serialized field (the target's own or a base class's, private ones too) as the scene file sets it.</summary>
        public static void SceneValue(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Whether the title screen is up: TitleUi's canvas shown.</summary>
        public static bool TitleScreenUp() => TitleUi.Instance && TitleUi.Instance.GetComponent<Canvas>().enabled;

        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 2000;
            Console.WriteLine("[start] web API stand-in on 127.0.0.1:" + StartServers());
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

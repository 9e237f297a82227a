// Stand-in for UnityEngine.Application (Unity engine app info): settable values, real data folders, Quit flag, log events.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        internal static bool quitRequested;
        internal static void RaiseLog(string message, string stack, LogType type) { logMessageReceivedThreaded?.Invoke(message, stack, type); logMessageReceived?.Invoke(message, stack, type); }
        internal static void RaiseQuitting() => quitting?.Invoke();

        // Beside the program, so two programs (or test assemblies run side by side) keep their data apart.
        static readonly string root = Path.Combine(AppContext.BaseDirectory, "UnityStandIn");
        static string persistent = Path.Combine(root, "persistent"), cache = Path.Combine(root, "cache"), data = Path.Combine(root, "data"), streaming;
        static string Dir(string p) { Directory.CreateDirectory(p); return p; }
        /// <summary>Real folders; tests may point them elsewhere.</summary>
        public static string persistentDataPath { get => Dir(persistent); set => persistent = value; }
        public static string temporaryCachePath { get => Dir(cache); set => cache = value; }
        public static string dataPath { get => Dir(data); set => data = value; }
        public static string streamingAssetsPath { get => Dir(streaming ?? Path.Combine(data, "StreamingAssets")); set => streaming = value; }

        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Delta";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.DefaultCompany.Delta";
        public static string unityVersion => "2021.3.0f1";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor;
        /// <summary>
        /// Always true here; in the Unity editor it is false outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused { get; set; } = true;
        public static bool isBatchMode { get; set; }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>Every URL OpenURL was given, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Only records the URL; Unity hands it to the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => OpenedUrls.Add(url);
        /// <summary>Asks to quit: EngineLoop sends OnApplicationQuit at the frame's end and RunUntil stops.</summary>
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            quitRequested = true;
        }
    }
}

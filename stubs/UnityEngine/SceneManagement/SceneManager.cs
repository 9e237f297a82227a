// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine scene loading). Scenes are a registry
// name → builder (filled by the start project and tests; build index = order added); a scene is loaded by name or
// by path (an asset bundle's NAME.unity: the builder NAME, else the loaded bundle's NAME.unity file, its root objects
// written as prefabs are: see Resources). Loading runs the builder after the current frame;
// Single loads destroy every object not kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal class Entry { public int handle, buildIndex; public string name; public bool loaded; }
        /// <summary>The scenes "in the build": name → action that creates the scene's objects.</summary>
        public static readonly OrderedDictionary<string, Action> Scenes = new OrderedDictionary<string, Action>();
        internal static readonly List<Entry> entries = new List<Entry>();
        static int lastHandle, active, loading;
        const int keepHandle = -1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() => Reset();
        // As a new run: one empty scene, and no one listening to scene changes (the objects that listened are gone).
        internal static void Reset() { entries.Clear(); active = loading = 0; active = Add("", -1).handle; sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
        static Entry Add(string name, int index) { var e = new Entry { handle = ++lastHandle, name = name, buildIndex = index, loaded = true }; entries.Add(e); return e; }
        internal static int CurrentHandle => loading != 0 ? loading : active;

        internal static void KeepOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g is null) return;
            if (g.transform.parent is not null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            g.transform.root.gameObject.sceneHandle = keepHandle;
        }

        public static int sceneCount => entries.Count;
        public static Scene GetActiveScene() => new Scene(active);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene(); active = scene.handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(entries[index].handle);
        public static Scene GetSceneByName(string name) => new Scene(entries.FirstOrDefault(e => e.name == name)?.handle ?? 0);
        public static Scene GetSceneByPath(string scenePath) => GetSceneByName(System.IO.Path.GetFileNameWithoutExtension(scenePath));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(entries.FirstOrDefault(e => e.buildIndex == buildIndex)?.handle ?? 0);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) { if (Builder(sceneName, out var name) is Action build) EngineLoop.afterFrame += () => Load(name, mode, build); }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Builder(sceneName, out var name) is Action build ? new AsyncOperation(() => Load(name, mode, build)) : null;
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || entries.Count < 2) { Debug.LogError("Unloading the last loaded scene or an invalid scene is not supported"); return null; }
            return new AsyncOperation(() => Unload(scene));
        }

        // A scene is loaded by its name or by its path (as an asset bundle's GetAllScenePaths gives it), named by the path's
        // file name without .unity: the builder of that name, else a loaded bundle's scene file of that path.
        static Action Builder(string nameOrPath, out string name)
        {
            name = nameOrPath is not null && nameOrPath.EndsWith(".unity") ? System.IO.Path.GetFileNameWithoutExtension(nameOrPath) : nameOrPath;
            if (name is not null && Scenes.TryGetValue(name, out var build)) return build;
            if (name is not null && AssetBundle.SceneFile(nameOrPath) is string file) return () => Resources.SceneRoots(file);
            Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }
        static string NameOf(int index) => index >= 0 && index < Scenes.Count ? Scenes.GetAt(index).Key : index.ToString();

        static void Load(string name, LoadSceneMode mode, Action build)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in EngineLoop.objects.ToArray()) if (g.transform.parent is null && g.sceneHandle != keepHandle) EngineLoop.DestroyNow(g);
                foreach (var e in entries.ToArray()) { entries.Remove(e); e.loaded = false; sceneUnloaded?.Invoke(new Scene(e.handle)); }
            }
            var entry = Add(name, Scenes.IndexOf(name));
            if (mode == LoadSceneMode.Single) { active = entry.handle; Time.levelLoadTime = Time.time; }
            loading = entry.handle;
            try { build(); } finally { loading = 0; }
            sceneLoaded?.Invoke(new Scene(entry.handle), mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, new Scene(entry.handle));
        }

        static void Unload(Scene scene)
        {
            foreach (var g in scene.GetRootGameObjects()) EngineLoop.DestroyNow(g);
            var e = scene.entry; entries.Remove(e); e.loaded = false;
            if (active == scene.handle) active = entries[0].handle;
            sceneUnloaded?.Invoke(scene);
        }
    }
}

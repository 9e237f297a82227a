// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine loaded-scene handle).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int handleValue;
        internal Scene(int handle) { handleValue = handle; }
        internal SceneManager.Entry entry { get { int h = handleValue; return SceneManager.entries.FirstOrDefault(e => e.handle == h); } }
        public int handle => handleValue;
        public string name => entry?.name;
        /// <summary>
        /// The path is built from the name under one fixed folder, not taken from the scene's real
        /// asset path as in Unity.
        /// </summary>
        public string path => entry is null ? null : "Assets/Scenes/" + entry.name + ".unity";
        public int buildIndex => entry?.buildIndex ?? -1;
        public bool isLoaded => entry?.loaded ?? false;
        public bool IsValid() => entry is not null;
        public GameObject[] GetRootGameObjects() { int h = handleValue; return EngineLoop.objects.Where(g => g.transform.parent is null && g.sceneHandle == h).ToArray(); }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handleValue;
    }
}

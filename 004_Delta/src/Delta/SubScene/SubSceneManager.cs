/*
 * Loads, tracks and unloads additive world scenes delivered as asset bundles, keyed by an id. A
 * lazily created singleton that survives scene changes holds the id-to-scene map and a loading
 * flag. Download fetches a bundle only when the loader reports a newer version. Load asks the
 * loader for the scene and records it in the load callback. Unload and UnloadAll drop entries from
 * the map. Download and Load both set the loading flag and clear it when they finish, and WaitLoad
 * lets coroutines wait on it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Collections;
using Delta.VtClient;
using IwSdk;
using IwSdk.Common.Constant;
using System.Threading.Tasks;
using Delta.Network.WebRequest;

namespace Delta.SubScene
{
    public class SubSceneManager : MonoBehaviour
    {
        private static SubSceneManager instance;
        public static SubSceneManager Instance
        {
            get
            {
                // The field is assigned only here, so a SubSceneManager added to a scene by other
                // means is not the one returned.
                if (instance == null)
                {
                    GameObject obj = new GameObject();
                    instance = obj.AddComponent<SubSceneManager>();
                    obj.name = instance.GetType().ToString();
                    DontDestroyOnLoad(obj);
                }
                return instance;
            }
        }

        private Dictionary<string, Scene> subScenes = new Dictionary<string, Scene>();
        private bool isLoading = false;
        public bool IsLoading { get { return isLoading; } }

        public void UnloadAll()
        {
            // Unloads are started without waiting and the map is emptied at once, so Exists turns
            // false before the scenes are gone.
            foreach (var pair in subScenes)
            {
                SceneManager.UnloadSceneAsync(pair.Value);
            }
            subScenes.Clear();
        }

        public void Unload(string id, Action unloadAction = null)
        {
            // Unknown ids are ignored and unloadAction never runs for them.
            if (subScenes.ContainsKey(id))
            {
                StartCoroutine(UnloadImpl(id, unloadAction));
            }
        }

        IEnumerator UnloadImpl(string id, Action unloadAction)
        {
            // The entry stays in the map until the unload finishes, so a Load of the same id in
            // that time returns early.
            yield return SceneManager.UnloadSceneAsync(subScenes[id]);
            subScenes.Remove(id);
            unloadAction?.Invoke();
        }

        /// <summary>
        /// Matches on the scene name, not on the id key.
        /// </summary>
        public bool Exists(string scene)=> subScenes.Values.Any(x => x.name == scene);

        public IEnumerator WaitLoad()
        {
            while (isLoading)
            {
                yield return null;
            }
        }
        
        public async Task Download(int version, string id, Action<bool> loadAction = null, int fileNo = 0, int totalFiles = 1)
        {
            isLoading = true;
            AsyncBundleLoader loader = IW_Bridge.Instance.GetComponent<AsyncBundleLoader>();

            Debug.LogFormat("DOWNLOAD :{0}", id);

            // No newer version: loadAction gets false to mean cached, and nothing is downloaded.
            if (!loader.IsVersionUpdate(id, version))
            {
                Debug.LogFormat("CACHED : {0}", id);
                loadAction?.Invoke(false);
                isLoading = false;
                return;
            }

            loader.SetFileCount(fileNo, totalFiles);
            // The success value passed to this callback is not examined, so loadAction receives
            // true once the task completes.
            await loader.DownloadBundleTask(id, IwSdk.Common.Constant.CategoryId.World, true, version, null, null, true, (success, result) =>
            {
                return;
            });

            Debug.LogFormat("DOWNLOAD END : {0}", id);
            loadAction?.Invoke(true);
            isLoading = false;
        }

        public async Task Load(string id, Action<Scene> loadAction = null)
        {
            // A duplicate id only logs a warning; loadAction is not called and the loading flag is
            // left as it was.
            if (subScenes.ContainsKey(id))
            {
                Debug.LogWarning("scene is already loaded.");
                return;
            }

            AsyncBundleLoader loader = IW_Bridge.Instance.GetComponent<AsyncBundleLoader>();

            isLoading = true;

            Debug.LogFormat("LOAD :{0}", id);
            await loader.WaitAndLoadBundleTask(
                id,
                CategoryId.World,
                false,
                -1,
                (bool isSuccess,
                      string requestName,
                      string assetName,
                      bool isInstantiated,
                      bool femaleMotion,
                      UnityEngine.Object obj,
                      AsyncBundleCallbackContext context,
                      AsyncBundleLoader.AsyncResult resultInfo) =>
                {
                    // The scene is found by the asset path the loader reports.
                    Scene scene = SceneManager.GetSceneByPath(assetName);
                    Debug.LogFormat("LOAD END : {0}", id);

                    // Set, not added: another load of the id in flight may have stored it first.
                    subScenes[id] = scene;

                    // The bridge's result is handed back to the loader as this callback's result.
                    var ret = IW_Bridge.Instance.WorldRequestDelegate_SubScene(isSuccess, requestName, assetName, isInstantiated, femaleMotion, obj, context);
                    loadAction?.Invoke(scene);
                    isLoading = false;
                    return ret;
                });
        }
    }
}

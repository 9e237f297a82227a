/*
 * Loads Unity AssetBundles, together with every dependency the manifest lists, from one of two
 * sources: a server, through UnityWebRequestAssetBundle and Unity's download cache, or files under
 * StreamingAssets. It then loads one asset, several assets or a bundle's whole content and passes
 * the result to the caller's callback. Each public load coroutine starts the main bundle load and
 * the dependency load side by side, waits for both, checks the responses and loads the assets.
 * Finally it either unloads the bundles or registers them in AssetBundleCache. A manifest must be
 * loaded first by a LoadAssetBundleManifest coroutine, because dependency lookups read it as soon
 * as a load starts. All running coroutines share an in-flight path list, which makes a second
 * request for the same path wait, and a temporary dictionary of loaded bundles that those waiters
 * reuse.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

using Delta.Core.Utility;

namespace Delta.Core.Asset_Bundle
{
    /// <summary>
    /// Every load, including nested dependency loads, is driven through this instance's
    /// StartCoroutine, so the component must sit on an active GameObject while loads run.
    /// </summary>
    public class LoadAssetBundles : MonoBehaviour
    {
        /// <summary>
        /// Server manifest, set only by LoadAssetBundleManifest(url, ...). LoadAssetBundle waits
        /// frame by frame while it is null, and every dependency lookup prefers it over
        /// streamingAssetsManifest.
        /// </summary>
        private AssetBundleManifest manifest = null;


        /// <summary>
        /// Receives UnityWebRequest download progress, from 0 to 1, once per frame while a server
        /// bundle whose manifest hash is not in Unity's cache downloads. LoadAssetBundle calls it
        /// without a null check, so it must be assigned before such a download starts.
        /// </summary>
        public Action<float> WebRequestAssetBundleDownloadProgress { get; set; }

        /// <summary>
        /// Invoked, when assigned, right before a server request for a bundle missing from Unity's
        /// cache. EndWebRequestAssetBundle follows once that request finishes, failed or not.
        /// Bundles already cached on disk raise neither.
        /// </summary>
        public Action StartWebRequestAssetBundle { get; set; }
        public Action EndWebRequestAssetBundle { get; set; }

        /// <summary>
        /// Read-only view of the server manifest; null until LoadAssetBundleManifest(url, ...)
        /// succeeds.
        /// </summary>
        public AssetBundleManifest Manifest
        {
            get
            {
                return manifest;
            }
        }

        /// <summary>
        /// Manifest read from StreamingAssets by LoadAssetBundleManifest(platformType). Dependency
        /// lookups use it only while the server manifest is null.
        /// </summary>
        public AssetBundleManifest streamingAssetsManifest { get; private set; }

        /// <summary>
        /// Optional folder placed between Application.streamingAssetsPath and the platform folder
        /// when GetStreamingAssetsBundlePath builds a path; null or empty leaves it out.
        /// </summary>
        public string FolderHierarchyFromSA
        {
            get;
            set;
        }

        // AssetBundles結果コールバック
        public delegate void AssetBundleLoaded(
            ResponseInfo response,
            Dictionary<string, System.Object> assetdict,
            List<AssetBundle> assetBundles
            );

        // AssetBundles結果コールバック
        public delegate void AssetBundlePackageLoaded(
            ResponseInfo response,
            Dictionary<string, System.Object> assetdict,
            List<AssetBundle> assetBundles
            );

        // AssetBundles結果コールバック
        public delegate void AsyncAssetLoaded<T>(
            ResponseInfo response,
            T asset,
            List<AssetBundle> assetBundles
            ) where T : class;

        // ダウンロードファイルサイズ計算
        public delegate void AssetBundleDownloadFileSize(
            ulong totalBytes,
            string error
            );

        /// <summary>
        /// Outcome of loading one bundle. It is either copied from a finished UnityWebRequest or
        /// built by the loaders for cache hits, file loads and caught exceptions. isLoadedFromCache
        /// marks a bundle taken from AssetBundleCache, and the unload and cache helpers use it to
        /// decide whether this class unloads the bundle itself or passes it to AssetBundleCache.
        /// </summary>
        public struct ResponseInfo
        {
            /// <summary>
            /// Empty in the predefined values; a failed StreamingAssets load sets it to the file
            /// path it tried.
            /// </summary>
            public string url;

            // https://developer.mozilla.org/ja/docs/Web/HTTP/Status
            public long code;
            public bool isHttpError;
            public bool isNetworkError;
            public string error;
            public bool isLoadedFromCache;


            /// <summary>
            /// Every parameter is optional, so a caller sets only what matters, e.g. url, code and
            /// error for an exception caught while starting an asset load.
            /// </summary>
            public ResponseInfo(
                string url = "",
                long code = 0L,
                bool isHttpError = false,
                bool isNetworkError = false,
                string error = "",
                bool isLoadedFromCache = false
                )
            {
                this.url = url;
                this.code = code;
                this.isHttpError = isHttpError;
                this.isNetworkError = isNetworkError;
                this.error = error;
                this.isLoadedFromCache = isLoadedFromCache;
            }

            /// <summary>
            /// isLoadedFromCache is false even when Unity served the bytes from its download cache,
            /// because the flag refers only to AssetBundleCache.
            /// </summary>
            public ResponseInfo(UnityWebRequest request)
            {
                this.url = request.url;
                this.code = request.responseCode;
                this.isHttpError = request.isHttpError;
                this.isNetworkError = request.isNetworkError;
                this.error = request.error;
                this.isLoadedFromCache = false;
            }

            /// <summary>
            /// True when either flag is set or error holds text. A response built from a caught
            /// exception has both flags false and the message as error, so it still counts as an
            /// error. Success has code 200 and an empty error, so it does not.
            /// </summary>
            public bool IsError()
            {
                return this.isHttpError || this.isNetworkError || !string.IsNullOrEmpty(this.error);
            }

            /// <summary>
            /// Each getter returns a new value, so a caller can change a field, as LoadAssetBundle
            /// does with isLoadedFromCache, without affecting anyone else.
            /// </summary>
            public static ResponseInfo Success
            {
                get
                {
                    return new ResponseInfo(string.Empty, 200L, false, false, "", false);
                }
            }

            /// <summary>
            /// Code 400 with isHttpError set, so IsError is true although error is empty.
            /// </summary>
            public static ResponseInfo HttpError
            {
                get
                {
                    return new ResponseInfo(string.Empty, 400L, true, false, "", false);
                }
            }

            /// <summary>
            /// Code 500 with isNetworkError set; as with HttpError, the flag alone makes IsError
            /// true.
            /// </summary>
            public static ResponseInfo NetworkError
            {
                get
                {
                    return new ResponseInfo(string.Empty, 500L, false, true, "", false);
                }
            }
        }

        /// <summary>
        /// Paths whose bundle this component is loading right now. A loader for a path already
        /// listed yields each frame until the owner removes it, then takes the bundle from
        /// assetBundleTemporarilyCaches_, so one bundle is not loaded twice at once.
        /// </summary>
        private List<string> webRequestedAssetBundleList_ = new List<string>();
        /// <summary>
        /// Bundles loaded by this component, keyed by the path they were requested with, so
        /// concurrent loads of the same path can share them. The public coroutines remove the
        /// entries for their main path and its dependencies after the callback or on failure.
        /// Removing an entry does not unload the bundle.
        /// </summary>
        private Dictionary<string, AssetBundle> assetBundleTemporarilyCaches_ = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// AssetBundlesからUnityオブジェクトを取得する。
        /// </summary>
        public IEnumerator LoadAssetBundleCoroutine<T>(
            string url,
            string assetPath,
            AssetBundlePlatformType platform,
            AsyncAssetLoaded<T> callback,
            bool isImmediatelyUnload,
            bool unloadAllLoadedObjects
            ) where T : class
        {
            // Coroutines started below run side by side; this list is walked afterwards to wait
            // for all of them.
            List<Coroutine> task = new List<Coroutine>();

            // Main bundle plus every dependency bundle, handed to the callback so the caller can
            // see which bundles this load involved.
            List<AssetBundle> allAssetBundles = new List<AssetBundle>();

            AssetBundle mainAssetBundle = null;
            ResponseInfo mainResponseInfo = new ResponseInfo();

            // StartCoroutine runs LoadAssetBundle up to its first yield. On an AssetBundleCache
            // hit with the manifest already loaded, this callback therefore fires before
            // StartCoroutine returns. Otherwise it fires on a later frame.
            task.Add(StartCoroutine(LoadAssetBundle(url, assetPath, platform, (response, assetbundle) =>
            {
                allAssetBundles.Add(assetbundle);
                mainResponseInfo = response;
                mainAssetBundle = assetbundle;
            })));

            // Both stay null when the manifest lists no dependencies; CacheAssetBundles,
            // UnloadAssetBundles and UnloadAssetBundlesFromCache all accept null here.
            AssetBundle[] dependenceAssetBundles = null;
            ResponseInfo[] dependenceResponseInfos = null;
            // Runs right after the main load starts, possibly while LoadAssetBundle is still
            // waiting for the manifest, and reads manifest or else streamingAssetsManifest at
            // once, so one of them must already be loaded.
            if (HasDependenciesAsset(assetPath))
            {
                task.Add(StartCoroutine(LoadDependencies(url, assetPath, platform, (responses, bundles) =>
                {
                    allAssetBundles.AddRange(bundles);
                    dependenceResponseInfos = responses;
                    dependenceAssetBundles = bundles;
                })));
            }

            T asset;
            // Yielding a Coroutine waits until it ends; since both loads already run, the total
            // wait is the longer of the two.
            foreach (var t in task)
            {
                yield return t;
            }

            // When this fails, the helper has already logged and, for a dependency error, unloaded
            // the main bundle unless it came from AssetBundleCache. The caller then gets the
            // failing response with a null asset and a null bundle list.
            if (!CheckAssetBundleLoaded(
                 assetPath,
                 mainAssetBundle,
                 mainResponseInfo,
                 dependenceAssetBundles,
                 dependenceResponseInfos,
                 (responseInfo) => {
                     // Main and dependency failures reach the caller the same way; only the
                     // response passed along differs.
                     callback(responseInfo, null, null);
                 },
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 }
                 ))
            {
                yield break;
            }

            // Declared outside the try because C# forbids yield inside a try block that has a
            // catch clause, so only starting the request is guarded.
            AssetBundleRequest request;
            try
            {
                // The asset is looked up by file name without folder or extension:
                // "ui/title.prefab" becomes "title".
                string assetName = Path.GetFileNameWithoutExtension(assetPath);
                ActionLogger.MessageFormat("LoadAsset : {0}", assetPath);
                request = mainAssetBundle.LoadAssetAsync<T>(assetName);
            }
            catch(Exception e)
            {
                // Failure cleanup mirrors the normal end, but releases everything whatever
                // isImmediatelyUnload says.
                Debug.LogException(e);
                ClearAssetBundleTemporarilyCache(assetPath);
                foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
                {
                    ClearAssetBundleTemporarilyCache(depAssetPath);
                }
                // The two calls split the bundles by isLoadedFromCache, so each bundle goes to
                // exactly one of them: UnloadAssetBundles unloads this call's own loads and
                // UnloadAssetBundlesFromCache hands the others to AssetBundleCache.
                UnloadAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
                UnloadAssetBundlesFromCache(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
                // Rebuilt with both flags false, so IsError holds through the message alone.
                callback(new ResponseInfo(mainResponseInfo.url, mainResponseInfo.code, false, false, e.Message), null, null);
                yield break;
            }

            // Waits until the asset is loaded from the bundle.
            yield return request;

            // アセットバンドル
            asset = (T)(object)request.asset;

            // Keeping the bundles means registering the ones this call loaded in AssetBundleCache,
            // with the main-to-dependency link, before the callback runs.
            if(!isImmediatelyUnload)
            {
                CacheAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
            }

            // 通知
            callback(
                mainResponseInfo,
                asset,
                allAssetBundles
                );


            // Entries are removed only after the callback, so loads of the same paths that began
            // meanwhile can still pick up these bundles from the temporary cache.
            ClearAssetBundleTemporarilyCache(assetPath);
            foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
            {
                ClearAssetBundleTemporarilyCache(depAssetPath);
            }

            // Either unload what this call loaded itself, or, in keep mode, call
            // AssetBundleCache.Unload for the bundles that were taken from AssetBundleCache at
            // load time, the ones the loader called AddReferencedCount for.
            if (isImmediatelyUnload)
            {
                UnloadAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
            }
            else
            {
                UnloadAssetBundlesFromCache(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
            }


        }

        public IEnumerator LoadAssetBundlePackageCoroutine(
            string url,
            string assetPath,
            AssetBundlePlatformType platform,
            AssetBundlePackageLoaded callback,
            bool isImmediatelyUnload,
            bool unloadAllLoadedObjects
            )
        {
            // Same flow as the single-asset overload, except that every asset in the main bundle
            // is loaded and returned keyed by name.
            List<Coroutine> task = new List<Coroutine>();

            List<AssetBundle> allAssetBundles = new List<AssetBundle>();

            AssetBundle mainAssetBundle = null;
            ResponseInfo mainResponseInfo = new ResponseInfo();

            task.Add(StartCoroutine(LoadAssetBundle(url, assetPath, platform, (response, assetbundle) =>
            {
                allAssetBundles.Add(assetbundle);
                mainResponseInfo = response;
                mainAssetBundle = assetbundle;
            })));

            AssetBundle[] dependenceAssetBundles = null;
            ResponseInfo[] dependenceResponseInfos = null;
            if (HasDependenciesAsset(assetPath))
            {
                task.Add(StartCoroutine(LoadDependencies(url, assetPath, platform, (responses, bundles) =>
                {
                    allAssetBundles.AddRange(bundles);
                    dependenceResponseInfos = responses;
                    dependenceAssetBundles = bundles;
                })));
            }

            Dictionary<string, object> assetDict;
            foreach (var t in task)
            {
                yield return t;
            }

            if (!CheckAssetBundleLoaded(
                 assetPath,
                 mainAssetBundle,
                 mainResponseInfo,
                 dependenceAssetBundles,
                 dependenceResponseInfos,
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 },
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 }
                 ))
            {
                yield break;
            }

            AssetBundleRequest request;
            try
            {
                ActionLogger.MessageFormat("LoadAsset : {0}", assetPath);
                // LoadAllAssetsAsync takes no name, so assetPath only selects the bundle here.
                request = mainAssetBundle.LoadAllAssetsAsync();

            }
            catch (Exception e)
            {
                Debug.LogException(e);
                ClearAssetBundleTemporarilyCache(assetPath);
                foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
                {
                    ClearAssetBundleTemporarilyCache(depAssetPath);
                }
                UnloadAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
                UnloadAssetBundlesFromCache(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
                callback(new ResponseInfo(mainResponseInfo.url, mainResponseInfo.code, false, false, e.Message), null, null);
                yield break;
            }

            yield return request;

            // アセットバンドル
            var assetObjects = request.allAssets;

            // Keys are the loaded objects' name values, not paths.
            assetDict = new Dictionary<string, object>();
            foreach (var assetObject in assetObjects)
            {
                // When two assets in the bundle share a name, the first one is kept.
                if (!assetDict.ContainsKey(assetObject.name))
                {
                    assetDict.Add(assetObject.name, assetObject);
                }
            }

            // Same keep-or-unload choice as the single-asset overload.
            if (!isImmediatelyUnload)
            {
                CacheAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
            }

            // 通知
            callback(
                mainResponseInfo,
                assetDict,
                allAssetBundles
                );

            ClearAssetBundleTemporarilyCache(assetPath);
            foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
            {
                ClearAssetBundleTemporarilyCache(depAssetPath);
            }

            if (isImmediatelyUnload)
            {
                UnloadAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
            }
            else
            {
                UnloadAssetBundlesFromCache(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
            }
        }

        public IEnumerator LoadAssetBundleCoroutine(
            string url,
            string[] assetPaths,
            AssetBundlePlatformType platform,
            AssetBundleLoaded callback,
            bool isImmediatelyUnload,
            bool unloadAllLoadedObjects
            )
        {
            // Loads several bundles in one pass: every main bundle and dependency set starts at
            // once, and results land in dictionaries keyed by the requested asset path.
            List<Coroutine> task = new List<Coroutine>();

            // Per-path lists of the main bundle and its dependencies, flattened for the callback
            // at the end.
            var allAssetBundles = new Dictionary<string, List<AssetBundle>>();
            var mainAssetBundles = new Dictionary<string, AssetBundle>();
            var mainResponseInfos = new Dictionary<string, ResponseInfo>();
            var dependenceAssetBundles = new Dictionary<string, AssetBundle[]>();
            var dependenceResponseInfos = new Dictionary<string, ResponseInfo[]>();
            var assetDict = new Dictionary<string, object>();

			// Grows in keep mode by one entry per asset loaded so far. Each entry calls
			// AssetBundleCache.Unload for that path's bundles that came from AssetBundleCache. It
			// runs at the end, or on a failure for the paths finished before it.
			Action unloadDelegate = null;

			foreach (string assetPath in assetPaths)
            {
                allAssetBundles[assetPath] = new List<AssetBundle>();

                // Since C# 5 each foreach iteration has its own assetPath, so each lambda writes
                // under its own key. If a path appears twice, both loads write the same keys and
                // the later callback wins.
                task.Add(StartCoroutine(LoadAssetBundle(url, assetPath, platform, (response, assetbundle) =>
                    {
                        allAssetBundles[assetPath].Add(assetbundle);
                        mainResponseInfos[assetPath] = response;
                        mainAssetBundles[assetPath] = assetbundle;
                    })));
                // Dependencies are loaded per path, so a bundle shared by two paths is requested
                // twice; the second request waits on the in-flight list and reuses the first
                // result.
                if (HasDependenciesAsset(assetPath))
                {
                    task.Add(StartCoroutine(LoadDependencies(url, assetPath, platform, (responses, bundles) =>
                        {
                            allAssetBundles[assetPath].AddRange(bundles);
                            dependenceResponseInfos[assetPath] = responses;
                            dependenceAssetBundles[assetPath] = bundles;
                        })));
                }
            }

            foreach (var t in task)
            {
                yield return t;
            }

            // The first failing main bundle or dependency set ends the whole batch; paths that
            // loaded fine are reported nothing further.
            if (!CheckAssetBundleLoaded(
                mainAssetBundles,
                mainResponseInfos,
                dependenceAssetBundles,
                dependenceResponseInfos,
                (responseInfo) => {
                    callback(responseInfo, null, null);
                },
                (responseInfo) => {
                    callback(responseInfo, null, null);
                }
                ))
            {
                yield break;
            }

            // Assets are loaded one after another, not in parallel; a failure in one ends the
            // coroutine with an error callback.
            foreach (var assetPath in mainAssetBundles.Keys)
            {
                // mainAssetBundles holds one key per distinct path, since every load callback has
                // run by now.
                AssetBundle assetBundle = mainAssetBundles[assetPath];
                string assetName = Path.GetFileNameWithoutExtension(assetPath);
                AssetBundleRequest request;
                try
                {
                    ActionLogger.MessageFormat("LoadAsset : {0}", assetPath);
                    // The non-generic LoadAssetAsync returns the first asset with that name
                    // regardless of type.
                    request = assetBundle.LoadAssetAsync(assetName);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    // Temporary entries are dropped for every requested path, not only the failing
                    // one.
                    foreach (var path in assetPaths)
                    {
                        ClearAssetBundleTemporarilyCache(path);
                        foreach (var depAssetPath in GetDependencyAssetBundleNames(path))
                        {
                            ClearAssetBundleTemporarilyCache(depAssetPath);
                        }
                    }
                    // In keep mode only the paths finished before this one were registered, so
                    // unloadDelegate covers those; it is null if this is the first path, hence the
                    // null-conditional call.
                    if (isImmediatelyUnload)
                    {
                        UnloadAssetBundles(mainResponseInfos, mainAssetBundles, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
                    }
                    else
                    {
                        unloadDelegate?.Invoke();
                    }
                    // Reports the failing path's url and code together with the exception message.
                    callback(new ResponseInfo(mainResponseInfos[assetPath].url, mainResponseInfos[assetPath].code, false, false, e.Message), null, null);
                    yield break;
                }

                yield return request;

				// Keys are the full requested paths, unlike the package loaders, which key by
				// asset name.
				assetDict.Add(assetPath, request.asset);

                if(!isImmediatelyUnload)
                {
                    // Local copies for the closure below, so each delegate entry releases the
                    // bundles of its own path only.
                    var tempResponseInfo = mainResponseInfos[assetPath];
                    var tempAssetBundle = mainAssetBundles[assetPath];
                    var tempDependenceResponseInfos = dependenceResponseInfos.ContainsKey(assetPath) ? dependenceResponseInfos[assetPath] : null;
                    var tempDependenceBundles = dependenceAssetBundles.ContainsKey(assetPath) ? dependenceAssetBundles[assetPath] : null;
                    // Registered right after each asset loads, before the next path is processed.
                    CacheAssetBundles(tempResponseInfo, tempAssetBundle, tempDependenceResponseInfos, tempDependenceBundles);

                    unloadDelegate += () =>
                    {
                        UnloadAssetBundlesFromCache(tempResponseInfo, tempAssetBundle, tempDependenceResponseInfos, tempDependenceBundles);
                    };
                }
            }

            // Flattens the per-path lists; the order follows the dictionary's enumeration.
            List<AssetBundle> listAllAssetBundles = new List<AssetBundle>();
            foreach (var pair in allAssetBundles)
            {
                listAllAssetBundles.AddRange(pair.Value);
            }

            // 通知
            callback(
                mainResponseInfos.ElementAt(0).Value,
                assetDict,
                listAllAssetBundles
                );

            foreach (var assetPath in assetPaths)
            {
                ClearAssetBundleTemporarilyCache(assetPath);
                foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
                {
                    ClearAssetBundleTemporarilyCache(depAssetPath);
                }
            }

            if (isImmediatelyUnload)
            {
                UnloadAssetBundles(mainResponseInfos, mainAssetBundles, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
            }
            else
            {
                // Non-null in keep mode because each loaded path added an entry.
                unloadDelegate();
            }
        }

        /// <summary>
        /// Manifestを読み込む。
        /// </summary>
        public IEnumerator LoadAssetBundleManifest(
            string url,
            UnityVersionType versionType,
            AssetBundlePlatformType platformType
            )
        {
            var unityVer = "?unity_version=";
            // Builds {url}/{platform}/{platform}?unity_version={version}: the manifest bundle sits
            // in the platform folder under the platform's own name.
            string manifestPath = url + "/" + platformType.ToString() + "/" + platformType.ToString() + unityVer + versionType.ToString();
            using (var uwr = UnityWebRequestAssetBundle.GetAssetBundle(manifestPath))
            {
                // リクエスト送信
                yield return uwr.SendWebRequest();

                // A failure only logs; manifest stays null, so every server load started
                // afterwards keeps waiting in LoadAssetBundle until a later call succeeds.
                if (uwr.isHttpError || uwr.isNetworkError)
                {
                    // エラー
                    Debug.LogError("Load manifestfile url : " + manifestPath + " error : " + uwr.error);
                    yield break;
                }

                // 成功
                var bundle = DownloadHandlerAssetBundle.GetContent(uwr);
                // "assetbundlemanifest" is the name Unity gives the manifest object inside a
                // platform manifest bundle. Unload(false) frees the bundle while the loaded
                // manifest object stays usable.
                this.manifest = bundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");
                bundle.Unload(false);

                Debug.Log("Load manifest completed.");
            }
        }

        /// <summary>
        /// StreamingAssetsのAssetBundlesからUnityオブジェクトを取得する。
        /// </summary>
        public IEnumerator LoadAssetBundleCoroutine<T>(
            string assetPath,
            AssetBundlePlatformType platformType,
            AsyncAssetLoaded<T> callback,
            bool isImmediatelyUnload,
            bool unloadAllLoadedObjects
            ) where T : class
        {
            // Same flow as the server overload, with bundles read from files under StreamingAssets
            // through LoadAssetBundleFromStreamingAssets.
            List<Coroutine> task = new List<Coroutine>();

            List<AssetBundle> allAssetBundles = new List<AssetBundle>();

            AssetBundle mainAssetBundle = null;
            ResponseInfo mainResponseInfo = new ResponseInfo();

            // This loader does not wait for a manifest, but the dependency check just below still
            // needs one to be loaded.
            task.Add(StartCoroutine(LoadAssetBundleFromStreamingAssets(assetPath, platformType, (response, assetbundle) =>
            {
                allAssetBundles.Add(assetbundle);
                mainResponseInfo = response;
                mainAssetBundle = assetbundle;
            })));

            AssetBundle[] dependenceAssetBundles = null;
            ResponseInfo[] dependenceResponseInfos = null;
            // Dependencies come from manifest if loaded, else streamingAssetsManifest.
            if (HasDependenciesAsset(assetPath))
            {
                task.Add(StartCoroutine(LoadDependenciesFromStreamingAssets(assetPath, platformType, (responseInfos, bundles) =>
                {
                    allAssetBundles.AddRange(bundles);
                    dependenceResponseInfos = responseInfos;
                    dependenceAssetBundles = bundles;
                })));
            }

            T asset;
            foreach (var t in task)
            {
                yield return t;
            }

            if (!CheckAssetBundleLoaded(
                 assetPath,
                 mainAssetBundle,
                 mainResponseInfo,
                 dependenceAssetBundles,
                 dependenceResponseInfos,
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 },
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 }
                 ))
            {
                yield break;
            }

            AssetBundleRequest request;
            try
            {
                string assetName = Path.GetFileNameWithoutExtension(assetPath);
                ActionLogger.MessageFormat("LoadAsset : {0}", assetPath);
                request = mainAssetBundle.LoadAssetAsync<T>(assetName);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                ClearAssetBundleTemporarilyCache(assetPath);
                foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
                {
                    ClearAssetBundleTemporarilyCache(depAssetPath);
                }
                UnloadAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
                UnloadAssetBundlesFromCache(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
                callback(new ResponseInfo(mainResponseInfo.url, mainResponseInfo.code, false, false, e.Message), null, null);
                yield break;
            }
            yield return request;


            // アセットバンドル
            asset = (T)(object)request.asset;

            if (!isImmediatelyUnload)
            {
                CacheAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
            }

            // 通知
            callback(
                mainResponseInfo,
                asset,
                allAssetBundles
                );

            ClearAssetBundleTemporarilyCache(assetPath);
            foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
            {
                ClearAssetBundleTemporarilyCache(depAssetPath);
            }

            if (isImmediatelyUnload)
            {
                UnloadAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
            }
            else
            {
                UnloadAssetBundlesFromCache(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
            }
        }

        public IEnumerator LoadAssetBundlePackageCoroutine(
            string assetPath,
            AssetBundlePlatformType platformType,
            AssetBundlePackageLoaded callback,
            bool isImmediatelyUnload,
            bool unloadAllLoadedObjects
            )
        {
            // Same as the server package overload, reading files under StreamingAssets.
            List<Coroutine> task = new List<Coroutine>();

            List<AssetBundle> allAssetBundles = new List<AssetBundle>();

            AssetBundle mainAssetBundle = null;
            ResponseInfo mainResponseInfo = new ResponseInfo();

            task.Add(StartCoroutine(LoadAssetBundleFromStreamingAssets(assetPath, platformType, (response, assetbundle) =>
            {
                allAssetBundles.Add(assetbundle);
                mainResponseInfo = response;
                mainAssetBundle = assetbundle;
            })));

            AssetBundle[] dependenceAssetBundles = null;
            ResponseInfo[] dependenceResponseInfos = null;
            if (HasDependenciesAsset(assetPath))
            {
                task.Add(StartCoroutine(LoadDependenciesFromStreamingAssets(assetPath, platformType, (responseInfos, bundles) =>
                {
                    allAssetBundles.AddRange(bundles);
                    dependenceResponseInfos = responseInfos;
                    dependenceAssetBundles = bundles;
                })));
            }

            Dictionary<string, object> assetDict;
            foreach (var t in task)
            {
                yield return t;
            }

            if (!CheckAssetBundleLoaded(
                 assetPath,
                 mainAssetBundle,
                 mainResponseInfo,
                 dependenceAssetBundles,
                 dependenceResponseInfos,
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 },
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 }
                 ))
            {
                yield break;
            }

            AssetBundleRequest request;
            try
            {
                ActionLogger.MessageFormat("LoadAsset : {0}", assetPath);
                request = mainAssetBundle.LoadAllAssetsAsync();

            }
            catch (Exception e)
            {
                Debug.LogException(e);
                ClearAssetBundleTemporarilyCache(assetPath);
                foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
                {
                    ClearAssetBundleTemporarilyCache(depAssetPath);
                }
                UnloadAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
                UnloadAssetBundlesFromCache(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
                callback(new ResponseInfo(mainResponseInfo.url, mainResponseInfo.code, false, false, e.Message), null, null);
                yield break;
            }

            yield return request;

            // アセットバンドル
            var assetObjects = request.allAssets;

            assetDict = new Dictionary<string, object>();
            foreach (var assetObject in assetObjects)
            {
                if (!assetDict.ContainsKey(assetObject.name))
                {
                    assetDict.Add(assetObject.name, assetObject);
                }
            }

            if (!isImmediatelyUnload)
            {
                CacheAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
            }

            // 通知
            callback(
                mainResponseInfo,
                assetDict,
                allAssetBundles
                );

            ClearAssetBundleTemporarilyCache(assetPath);
            foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
            {
                ClearAssetBundleTemporarilyCache(depAssetPath);
            }

            if (isImmediatelyUnload)
            {
                UnloadAssetBundles(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
            }
            else
            {
                UnloadAssetBundlesFromCache(mainResponseInfo, mainAssetBundle, dependenceResponseInfos, dependenceAssetBundles);
            }
        }

        public IEnumerator LoadAssetBundleCoroutine(
			string[] assetPaths,
			AssetBundlePlatformType platformType,
			AssetBundleLoaded callback,
			bool isImmediatelyUnload,
			bool unloadAllLoadedObjects
			)
		{
			// Same batch flow as the server overload, reading each bundle from StreamingAssets.
			List<Coroutine> task = new List<Coroutine>();

			var allAssetBundles = new Dictionary<string, List<AssetBundle>>();
			var mainAssetBundles = new Dictionary<string, AssetBundle>();
            var mainResponseInfos = new Dictionary<string, ResponseInfo>();
			var dependenceAssetBundles = new Dictionary<string, AssetBundle[]>();
            var dependenceResponseInfos = new Dictionary<string, ResponseInfo[]>();
			var assetDict = new Dictionary<string, object>();

			Action unloadDelegate = null;

			foreach (string assetPath in assetPaths)
			{
				allAssetBundles[assetPath] = new List<AssetBundle>();

				task.Add(StartCoroutine(LoadAssetBundleFromStreamingAssets(assetPath, platformType, (response, assetbundle) =>
					{
						allAssetBundles[assetPath].Add(assetbundle);
						mainResponseInfos[assetPath] = response;
						mainAssetBundles[assetPath] = assetbundle;
					})));

				if (HasDependenciesAsset(assetPath))
				{
					task.Add(StartCoroutine(LoadDependenciesFromStreamingAssets(assetPath, platformType, (responses, bundles) =>
						{
							allAssetBundles[assetPath].AddRange(bundles);
                            dependenceResponseInfos[assetPath] = responses;
							dependenceAssetBundles[assetPath] = bundles;
						})));
				}
			}

            foreach(var t in task)
            {
                yield return t;
            }

            if (!CheckAssetBundleLoaded(
                 mainAssetBundles,
                 mainResponseInfos,
                 dependenceAssetBundles,
                 dependenceResponseInfos,
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 },
                 (responseInfo) => {
                     callback(responseInfo, null, null);
                 }
                 ))
            {
                yield break;
            }

            foreach (var assetPath in mainAssetBundles.Keys)
            {
				AssetBundle assetBundle = mainAssetBundles[assetPath];
				string assetName = Path.GetFileNameWithoutExtension(assetPath);

                AssetBundleRequest request;
                try
                {
                    ActionLogger.MessageFormat("LoadAsset : {0}", assetPath);
                    request = assetBundle.LoadAssetAsync(assetName);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    foreach (var path in assetPaths)
                    {
                        ClearAssetBundleTemporarilyCache(path);
                        foreach (var depAssetPath in GetDependencyAssetBundleNames(path))
                        {
                            ClearAssetBundleTemporarilyCache(depAssetPath);
                        }
                    }
                    if (isImmediatelyUnload)
                    {
                        UnloadAssetBundles(mainResponseInfos, mainAssetBundles, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
                    }
                    else
                    {
                        unloadDelegate?.Invoke();
                    }
                    callback(new ResponseInfo(mainResponseInfos[assetPath].url, mainResponseInfos[assetPath].code, false, false, e.Message), null, null);
                    yield break;
                }

                yield return request;

			    // Add cannot meet a duplicate key, since the keys come from mainAssetBundles.
			    assetDict.Add(assetPath, request.asset);

				if(!isImmediatelyUnload)
				{
					var tempResponseInfo = mainResponseInfos[assetPath];
					var tempAssetBundle = mainAssetBundles[assetPath];
                    var tempDependenceResponseInfos = dependenceResponseInfos.ContainsKey(assetPath) ? dependenceResponseInfos[assetPath] : null;
					var tempDependenceBundles = dependenceAssetBundles.ContainsKey(assetPath) ? dependenceAssetBundles[assetPath] : null;
                    CacheAssetBundles(tempResponseInfo, tempAssetBundle, tempDependenceResponseInfos, tempDependenceBundles);

					unloadDelegate += () =>
					{
						UnloadAssetBundlesFromCache(tempResponseInfo, tempAssetBundle, tempDependenceResponseInfos, tempDependenceBundles);
					};
				}
            }

			List<AssetBundle> listAllAssetBundles = new List<AssetBundle>();
			foreach (var pair in allAssetBundles)
			{
				listAllAssetBundles.AddRange(pair.Value);
			}

			// 通知
			callback(
                mainResponseInfos.ElementAt(0).Value,
	           	assetDict,
				listAllAssetBundles
	        );

			foreach (var assetPath in assetPaths)
			{
				ClearAssetBundleTemporarilyCache(assetPath);
				foreach (var depAssetPath in GetDependencyAssetBundleNames(assetPath))
				{
					ClearAssetBundleTemporarilyCache(depAssetPath);
				}
			}

			if (isImmediatelyUnload)
			{
				UnloadAssetBundles(mainResponseInfos, mainAssetBundles, dependenceResponseInfos, dependenceAssetBundles, unloadAllLoadedObjects);
			}
			else
			{
				unloadDelegate();
			}
		}

        /// <summary>
        /// StreamingAssetsのAssetBundlesのManifestを読み込む。
        /// </summary>
        public IEnumerator LoadAssetBundleManifest(AssetBundlePlatformType platformType)
        {
            // マニフェストのパスを取得。
            string manifestPath = GetStreamingAssetsBundlePath(platformType, platformType.ToString());
            // A missing file only logs; streamingAssetsManifest then stays null. The
            // StreamingAssets loaders read dependencies from manifest, the server one, when it
            // is loaded.
            if (!File.Exists(manifestPath))
            {
                // streamingAssetsManifest keeps whatever value it had before.
                Debug.Log("Not exist asset bundle manifest. path=" + manifestPath);
                yield break;
            }


            // マニュフェストファイルを読み込む
            var bundle = AssetBundle.LoadFromFile(manifestPath);
            streamingAssetsManifest = bundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");
            bundle.Unload(false);

            Debug.Log("Load streaming assets manifest completed.");

            yield break;
        }

        /// <summary>
        /// Rooted paths are returned unchanged. Otherwise, with FolderHierarchyFromSA "Bundles",
        /// platform P and path "ui/title", the result is streamingAssetsPath/Bundles/P/ui/title;
        /// with no folder set it is streamingAssetsPath/P/ui/title.
        /// </summary>
        private string GetStreamingAssetsBundlePath(AssetBundlePlatformType platformType, string assetPath)
        {
            if(Path.IsPathRooted(assetPath))
            {
                return assetPath;
            }

            var path = string.IsNullOrEmpty(FolderHierarchyFromSA) ?
                    Path.Combine(Application.streamingAssetsPath, platformType.ToString(), assetPath) :
                    Path.Combine(Application.streamingAssetsPath, FolderHierarchyFromSA, platformType.ToString(), assetPath);
            return path;
        }

        private IEnumerator LoadAssetBundle(string url, string assetPath, AssetBundlePlatformType platform, Action<ResponseInfo, AssetBundle> callback)
        {
            // The server manifest supplies the bundle hash, so this waits, with no timeout, for
            // LoadAssetBundleManifest(url, ...) to succeed.
            while (manifest == null)
            {
                yield return null;
            }

            // On an AssetBundleCache hit, the call returns at once with a new Success response
            // marked isLoadedFromCache. The count added here is matched later by an
            // AssetBundleCache.Unload call in UnloadAssetBundlesFromCache.
            var bundle = AssetBundleCache.GetAssetBundle(assetPath);
            if (bundle != null)
            {
                Debug.Log("Load AssetBundle From Cache: " + assetPath);
                AssetBundleCache.AddReferencedCount(assetPath);

                ResponseInfo responseInfo = ResponseInfo.Success;
                responseInfo.isLoadedFromCache = true;
                callback(responseInfo, bundle);

                yield break;
            }

            // GetCachedVersions below needs Unity's download cache to be ready.
            while (!Caching.ready)
            {
                yield return null;
            }

            // Pairs the bundle name with the hash the manifest lists, so only that exact version
            // counts as cached.
            var cacheInfo = GetCachedAssetBundle(assetPath);

            // Stays true unless Unity's cache already holds this hash. It decides whether progress
            // and start/end events fire and which query string the URL gets.
            bool isNotCache = true;
            List<Hash128> cachedScrVersions = new List<Hash128>();
            Caching.GetCachedVersions(cacheInfo.name, cachedScrVersions);
            if (cachedScrVersions.Contains(cacheInfo.hash))
            {
                isNotCache = false;
            }

            // Stays Success when the bundle is reused from the temporary cache.
            ResponseInfo info = ResponseInfo.Success;

            Debug.Log("Load AssetBundle : " + assetPath);
            // Waits while another coroutine of this component loads the same path; that loader
            // stores its result in the temporary cache before leaving the list.
            while (webRequestedAssetBundleList_.Contains(assetPath))
            {
                yield return null;
            }

            // A bundle reused from another coroutine is reported as plain Success with
            // isLoadedFromCache false, so the caller treats it like its own load.
            if (assetBundleTemporarilyCaches_.ContainsKey(assetPath) && assetBundleTemporarilyCaches_[assetPath] != null)
            {
                bundle = assetBundleTemporarilyCaches_[assetPath];
                callback(info, bundle);
            }
            else
            {
                // Marked as in flight before the first yield below, so later requests for this
                // path wait instead of starting a second download.
                webRequestedAssetBundleList_.Add(assetPath);

                if(isNotCache)
                {
                    StartWebRequestAssetBundle?.Invoke();
                }

                var unityVer = "unity_version=";
                // A bundle not in Unity's cache gets
                // {url}/{platform}/{path}?version={hash}&unity_version={type}; a cached one gets
                // only ?unity_version={type}. Either way the cacheInfo hash goes to the request,
                // and CRC 0 skips the CRC check.
                var url_path = url + "/" + platform.ToString() + "/" + assetPath;
                url_path += isNotCache ? "?version=" + cacheInfo.hash.ToString() + "&" + unityVer + AssetBundleManager.Instance.VersionType.ToString() : "?" + unityVer + AssetBundleManager.Instance.VersionType.ToString();
                using (var uwr = UnityWebRequestAssetBundle.GetAssetBundle(url_path, cacheInfo, 0))
                {
                    // The send operation is not yielded; the loop polls once per frame so progress
                    // can be reported while it runs.
                    uwr.SendWebRequest();
                    do
                    {
                        yield return null;

                        if(isNotCache)
                        {
                            WebRequestAssetBundleDownloadProgress(uwr.downloadProgress);
                        }
                    } while (!uwr.isDone);

                    // On an HTTP or network error no bundle is read, so bundle stays null and the
                    // error response goes to the callback.
                    info = new ResponseInfo(uwr);
                    if (!info.IsError())
                    {
                        bundle = DownloadHandlerAssetBundle.GetContent(uwr);
                        // Stored before the path leaves the in-flight list, so a waiter finds it
                        // on its next frame.
                        assetBundleTemporarilyCaches_[assetPath] = bundle;
                    }
                }

                // Paired with the StartWebRequestAssetBundle call above under the same condition.
                if (isNotCache)
                {
                    EndWebRequestAssetBundle?.Invoke();
                }

                // Removed before the callback in every outcome. After a failed request, waiters
                // find no bundle and send their own request.
                webRequestedAssetBundleList_.Remove(assetPath);

                callback(info, bundle);
            }
        }

        /// <summary>
        /// Removes the entry without unloading the bundle; an unknown path is ignored.
        /// </summary>
        private void ClearAssetBundleTemporarilyCache(string assetPath)
        {
            if (assetBundleTemporarilyCaches_.ContainsKey(assetPath))
            {
                assetBundleTemporarilyCaches_.Remove(assetPath);
            }
        }

        /// <summary>
        /// Unloads the temporarily held bundle but leaves its entry; a null entry is skipped.
        /// </summary>
        public void UnloadAssetBundleTemporarilyCache(string assetPath, bool unloadAllLoadedObjects = true)
        {
            if (assetBundleTemporarilyCaches_.ContainsKey(assetPath))
            {
                assetBundleTemporarilyCaches_[assetPath]?.Unload(unloadAllLoadedObjects);
            }
        }

        private bool HasDependenciesAsset(string assetPath)
        {
            // This reads manifest, or streamingAssetsManifest when it is null, so it throws a
            // NullReferenceException if neither manifest has been loaded.
            return GetDependenciesAssetCount(assetPath) != 0;
        }

        /// <summary>
        /// 依存アセットの数を取得する
        /// </summary>
        private int GetDependenciesAssetCount(string assetPath)
        {
            // GetAllDependencies returns direct and indirect dependencies, so a bundle A needing
            // B, which needs C, counts 2.
            return (manifest ?? streamingAssetsManifest).GetAllDependencies(assetPath).Length;
        }

        /// <summary>
        /// Names of every direct and indirect dependency as the manifest lists them, preferring
        /// manifest over streamingAssetsManifest; an empty array means none.
        /// </summary>
        public string[] GetDependencyAssetBundleNames(string assetPath)
        {
            return (manifest ?? streamingAssetsManifest).GetAllDependencies(assetPath);
        }

        /// <summary>
        /// 依存アセットをロードする
        /// </summary>
        private IEnumerator LoadDependencies(
            string url,
            string assetPath,
            AssetBundlePlatformType platform,
            Action<ResponseInfo[], AssetBundle[]> callback)
        {
            List<Coroutine> task = new List<Coroutine>();

            // Reads the server manifest only, without the StreamingAssets fallback. Indirect
            // dependencies are already in this flat list, so each one is loaded once, with no
            // recursion.
            string[] depPaths = manifest.GetAllDependencies(assetPath);
            List<AssetBundle> dependenceBundles = new List<AssetBundle>();
            List<ResponseInfo> responseInfos = new List<ResponseInfo>();
            foreach (var depPath in depPaths)
            {
                // Both lists are appended in the same callback, so index i refers to the same load
                // in each, in completion order rather than manifest order.
                task.Add(StartCoroutine(LoadAssetBundle(url, depPath, platform, (response, assetbundle) =>
                {
                    responseInfos.Add(response);
                    dependenceBundles.Add(assetbundle);
                })));
            }

            foreach (var t in task)
            {
                yield return t;
            }

            // One failed dependency fails the whole set. The bundle list is emptied but every
            // response is kept, so callers can get, e.g., three responses and no bundles, and must
            // find the error in the responses.
            foreach(var responseInfo in responseInfos)
            {
                if(responseInfo.IsError())
                {
                    // エラーになったら依存アセットをロードしたAssetBundleをUnloadする
                    for (int i = 0; i < dependenceBundles.Count; i++)
                    {
                        // キャッシュから読み込んでいる場合は、アンロードしない
                        if (responseInfos[i].isLoadedFromCache == false)
                        {
                            // Unload(true) also destroys any objects already loaded from the
                            // bundle.
                            dependenceBundles[i]?.Unload(true);
                        }
                    }

                    dependenceBundles.Clear();
                    break;
                }
            }

            // Also called when the manifest lists no dependencies, so callers always receive
            // non-null arrays from here.
            callback(responseInfos.ToArray(), dependenceBundles.ToArray());
        }

        /// <summary>
        /// streamingAssetsからバンドルデータ（ローカル）を読み込む
        /// </summary>
        private IEnumerator LoadAssetBundleFromStreamingAssets(string assetPath, AssetBundlePlatformType platform, Action<ResponseInfo, AssetBundle> callback)
        {
            // An empty path is reported at once with a null bundle, without touching any cache.
            if (string.IsNullOrEmpty(assetPath))
            {
                callback(new ResponseInfo(), null);
                yield break;
            }
            // Built before the cache lookup, but only used when the file has to be read.
            string bundlePath = GetStreamingAssetsBundlePath(platform, assetPath);

            var responseInfo = ResponseInfo.Success;
            // AssetBundleCache is looked up by keyName, while the in-flight list and temporary
            // cache use assetPath as given.
            var keyName = assetPath;

            // フルパスの場合は、ファイル名だけを取得する
            if (Path.IsPathRooted(assetPath))
            {
                string delimiter = platform.ToString();
                // For a rooted path the key is what follows the last occurrence of the platform
                // name and one separator: ".../P/ui/title" with platform P gives "ui/title".
                keyName = assetPath.Substring(assetPath.LastIndexOf(delimiter) + delimiter.Length + 1);
            }

            var bundle = AssetBundleCache.GetAssetBundle(keyName);
            if (bundle != null)
            {
                // The count is added under the bundle's own name, not keyName.
                AssetBundleCache.AddReferencedCount(bundle.name);
                responseInfo.isLoadedFromCache = true;
            }
            else
            {
                // ロード中のリクエストがあるかどうか
                while (webRequestedAssetBundleList_.Contains(assetPath))
                {
                    yield return null;
                }

                // 一時的なキャッシュにあれば、それを使用する
                if (assetBundleTemporarilyCaches_.ContainsKey(assetPath) && assetBundleTemporarilyCaches_[assetPath] != null)
                {
                    // Reused with plain Success and isLoadedFromCache false, as in
                    // LoadAssetBundle.
                    bundle = assetBundleTemporarilyCaches_[assetPath];
                    callback(responseInfo, bundle);
                    yield break;
                }

                // Marked in flight before yielding, so concurrent loads of this path wait for this
                // one.
                webRequestedAssetBundleList_.Add(assetPath);
                // Reads the file without blocking the frame; the coroutine resumes once the bundle
                // is loaded or has failed.
                var async = AssetBundle.LoadFromFileAsync(bundlePath);
                yield return async;
                bundle = async.assetBundle;
                // A null bundle means the file could not be loaded; url and error are filled in so
                // IsError is true for this response.
                if (bundle == null)
                {
                    responseInfo.url = bundlePath;
                    responseInfo.error = "AssetBundle load failed : " + bundlePath;
                }
                else
                {
                    assetBundleTemporarilyCaches_.Add(assetPath, bundle);
                }

                // Removed on success and failure alike, so waiters never block on a failed path.
                webRequestedAssetBundleList_.Remove(assetPath);
            }

            // An AssetBundleCache hit arrives here without waiting a frame, so the callback can
            // fire inside StartCoroutine.
            callback(responseInfo, bundle);
        }

        /// <summary>
        /// 依存アセットをロードする
        /// </summary>
        private IEnumerator LoadDependenciesFromStreamingAssets(
            string assetPath,
            AssetBundlePlatformType platform,
            Action<ResponseInfo[], AssetBundle[]> callback)
        {
            List<Coroutine> task = new List<Coroutine>();

            // Unlike LoadDependencies, this falls back to streamingAssetsManifest when no server
            // manifest is loaded.
            string[] depPaths = (manifest ?? streamingAssetsManifest).GetAllDependencies(assetPath);
            List<AssetBundle> dependenceBundles = new List<AssetBundle>();
            List<ResponseInfo> responseInfos = new List<ResponseInfo>();
            foreach (var depPath in depPaths)
            {
                // As in LoadDependencies, responses and bundles are appended together, so index i
                // matches in both lists.
                task.Add(StartCoroutine(LoadAssetBundleFromStreamingAssets(depPath, platform, (response, assetbundle) =>
                {
                    responseInfos.Add(response);
                    dependenceBundles.Add(assetbundle);
                })));
            }
            
            foreach (var t in task)
            {
                yield return t;
            }

            // Same failure rule as LoadDependencies: unload the bundles not taken from
            // AssetBundleCache, empty the bundle list, keep every response.
            foreach(var responseInfo in responseInfos)
            {
                if(responseInfo.IsError())
                {
                    // エラーになったら依存アセットをロードしたAssetBundleをUnloadする
                    for (int i = 0; i < dependenceBundles.Count; i++)
                    {
                        // キャッシュから読み込んでいる場合は、アンロードしない
                        if (responseInfos[i].isLoadedFromCache == false)
                        {
                            dependenceBundles[i]?.Unload(true);
                        }
                    }

                    dependenceBundles.Clear();
                    break;
                }
            }

            callback(responseInfos.ToArray(), dependenceBundles.ToArray());
        }

        /// <summary>
        /// キャッシュされているAssetBundleをすべて削除する
        /// </summary>
        public void ClearAllCachedAssetBundle(string assetPath)
        {
            // Removes every version of the named bundle from Unity's download cache, whatever the
            // manifest says.
            Caching.ClearAllCachedVersions(assetPath);
        }


        /// <summary>
        /// 指定したバージョン以外のキャッシュをすべて削除する
        /// </summary>
        public void ClaerOtherCachedAssetBundles(string assetPath)
        {
            // Keeps only the version whose hash the server manifest lists; the server manifest
            // must be loaded.
            Hash128 hash = manifest.GetAssetBundleHash(assetPath);
            Caching.ClearOtherCachedVersions(assetPath, hash);
        }

        /// <summary>
        /// ダウンロードするファイルのサイズを取得する。
        /// </summary>
        public IEnumerator GetDownloadFileSize(
            string url,
            string[] assetPaths,
            AssetBundlePlatformType platform,
            AssetBundleDownloadFileSize handler
            )
        {
            // Sum of the Content-Length values of the bundles that would be downloaded.
            ulong bytes = 0;
            string error = "";

            // キャッシュが完了するまで待つ
            while (!Caching.ready)
            {
                yield return null;
            }

            // Each path is reduced to folder plus file name: "ui/title.prefab" gives dirName "ui"
            // and assetName "title", checked against loaded bundles as "ui/title" and requested at
            // {url}/{platform}/ui/title?t={time}.
            foreach (var assetPath in assetPaths)
            {
                string assetName = Path.GetFileNameWithoutExtension(assetPath);
                string dirName = Path.GetDirectoryName(assetPath);

                // さらにロード済みAssetBundleに含まれていないかチェック
                bool isLoadedBundle = IsAleadyLoaded(dirName + "/" + assetName);
                // A bundle already loaded in memory is skipped together with all its dependencies.
                // Bundles present only in Unity's disk cache are still requested and counted.
                if (!isLoadedBundle)
                {
                    // ダウンロードするバンドルデータファイルの情報を取得する
                    string assetPath_ = url + "/" + platform.ToString() + "/" + dirName + "/" + assetName;
                    // Adds a per-second query value to the URL.
                    assetPath_ = SetTimestamp(assetPath_);

                    // ファイル情報を取得
                    using (UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(assetPath_))
                    {
                        // リクエスト送信
                        uwr.SendWebRequest();

                        // Ends at the first positive Content-Length. If progress reaches 1 before
                        // a usable header is read, nothing is added for that file.
                        while (uwr.downloadProgress < 1f)
                        {
                            // リクエスト結果の確認
                            if (uwr.isHttpError || uwr.isNetworkError)
                            {
                                // The exception ends the coroutine, so handler is not called for
                                // this run.
                                throw new UnityException("GetDownloadFileSize Error : " + uwr.error);
                            }
                            else
                            {
                                ulong responseBytes;

                                // リクエストからファイルサイズを取得
                                if (ulong.TryParse(uwr.GetResponseHeader("Content-Length"), out responseBytes) && responseBytes > 0)
                                {
                                    // Stops polling once the size is known; leaving the using
                                    // block disposes the request.
                                    bytes += responseBytes;
                                    break;
                                }
                                else
                                {
                                    // ファイル情報取得待ち
                                    yield return null;
                                }
                            }
                        }
                    }

                    // 依存関係にあるAssetBundleデータ
                    string[] depAssetPaths = manifest.GetAllDependencies(assetName);

                    // Each dependency, looked up by assetName without its folder, is checked and
                    // counted the same way as the main bundle.
                    for (int i = 0; i < depAssetPaths.Length; i++)
                    {
                        // 依存アセットが読み込み済みかチェック
                        bool isLoadedDepBundle = IsAleadyLoaded(dirName + depAssetPaths[i]);
                        if (!isLoadedDepBundle)
                        {
                            // パスを取得
                            string depAssetPath = url + "/" + platform.ToString() + "/" + dirName + "/" + depAssetPaths[i];

                            depAssetPath = SetTimestamp(depAssetPath);

                            // ファイル情報を取得
                            using (UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(depAssetPath))
                            {
                                uwr.SendWebRequest();

                                while (uwr.downloadProgress < 1f)
                                {
                                    // リクエスト結果の確認
                                    if (uwr.isHttpError || uwr.isNetworkError)
                                    {
                                        throw new UnityException("GetDownloadFileSize Error : " + uwr.error);
                                    }
                                    else
                                    {
                                        ulong responseBytes;

                                        // リクエストからファイルサイズを取得
                                        if (ulong.TryParse(uwr.GetResponseHeader("Content-Length"), out responseBytes) && responseBytes > 0)
                                        {
                                            // ダウンロードサイズを加算
                                            bytes += responseBytes;
                                            break;
                                        }
                                        else
                                        {
                                            yield return null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Failures come out as the UnityException thrown above, not through the error
            // argument.
            if (handler != null)
            {
                handler(bytes, error);
            }
        }

        #region ExceptAssetBundleIfAlreadyLoaded

        /// <summary>
        /// Exact, case-sensitive match against the name of each AssetBundle currently loaded.
        /// </summary>
        private bool IsAleadyLoaded(string assetBundleName)
        {
            AssetBundle[] loadedBundles = AssetBundle.GetAllLoadedAssetBundles().ToArray();
            for (int i = 0; i < loadedBundles.Length; i++)
            {
                AssetBundle loadedBundle = loadedBundles[i];
                if (loadedBundle.name == assetBundleName)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Utilities


        private string SetTimestamp(string url)
        {
            // Appends t=<local time as 14 digits, year down to second>, with ? when the URL has no
            // query yet and & otherwise; two calls in the same second give the same value.
            url = url + (url.Contains("?") ? "&" : "?") + "t=" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
            return url;
        }

        private CachedAssetBundle GetCachedAssetBundle(string assetBundleName)
        {
            // The hash from the server manifest identifies which version Unity's cache must hold
            // for this bundle name.
            Hash128 hash = manifest.GetAssetBundleHash(assetBundleName);
            return new CachedAssetBundle(assetBundleName, hash);
        }

        #endregion

        /// <summary>
        /// Returns false after invoking the matching failure callback for the first problem found.
        /// The main bundle fails only when it is null and its response reports an error; a null
        /// bundle without an error passes. Dependencies are judged by their responses alone.
        /// </summary>
        private bool CheckAssetBundleLoaded(
            string assetPath,
            AssetBundle mainAssetBundle,
            ResponseInfo mainResponseInfo,
            AssetBundle[] dependenceAssetBundles,
            ResponseInfo[] dependenceResponseInfos,
            Action<ResponseInfo> OnFailedMainAssetBundleLoaded,
            Action<ResponseInfo> OnFailedDependencyAssetBundleLoaded
            )
        {
            // メインAssetBundle
            if (mainAssetBundle == null && mainResponseInfo.IsError())
            {
                Debug.LogError(assetPath + "の読み込みに失敗しました。");
                OnFailedMainAssetBundleLoaded?.Invoke(mainResponseInfo);
                return false;
            }

            // 依存アセット
            if (HasDependenciesAsset(assetPath))
            {
                // This loop walks dependenceResponseInfos, which keeps every entry even when
                // LoadDependencies has cleared the bundle array after a failure.
                for (int i = 0; i < dependenceResponseInfos.Length; i++)
                {
                    if (dependenceResponseInfos[i].IsError())
                    {
                        // エラーになったら読み込んだAssetBundleをUnloadする
                        if (mainResponseInfo.isLoadedFromCache == false)
                        {
                            // Unload(true) also destroys objects already loaded from the main
                            // bundle; a bundle taken from AssetBundleCache is not unloaded here.
                            mainAssetBundle.Unload(true);
                        }

                        Debug.LogError(assetPath + "の依存アセットの読み込みに失敗しました。");
                        // Only the first failing dependency is reported.
                        OnFailedDependencyAssetBundleLoaded?.Invoke(dependenceResponseInfos[i]);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same checks per path. Every main bundle is checked before any dependency set, so a main
        /// failure is reported even if another path's dependencies also failed.
        /// </summary>
        private bool CheckAssetBundleLoaded(
            Dictionary<string, AssetBundle> mainAssetBundles,
            Dictionary<string, ResponseInfo> mainResponseInfos,
            Dictionary<string, AssetBundle[]> dependenceAssetBundles,
            Dictionary<string, ResponseInfo[]> dependenceResponseInfos,
            Action<ResponseInfo> OnFailedMainAssetBundleLoaded,
            Action<ResponseInfo> OnFailedDependencyAssetBundleLoaded
            )
        {
            // メインAssetBundle
            foreach (var pair in mainAssetBundles)
            {
                if (pair.Value == null)
                {
                    ResponseInfo responseInfo = mainResponseInfos[pair.Key];

                    if (responseInfo.IsError())
                    {
                        Debug.LogError(pair.Key + "の読み込みに失敗しました。");
                        OnFailedMainAssetBundleLoaded?.Invoke(mainResponseInfos[pair.Key]);
                        return false;
                    }
                }
            }

            // 依存アセット
            foreach (var pair in dependenceAssetBundles)
            {
                string assetPath = pair.Key;
                // Only paths with a key in dependenceAssetBundles are checked, which are those
                // whose dependency load called back.
                if (HasDependenciesAsset(assetPath))
                {
                    for (int i = 0; i < dependenceResponseInfos[assetPath].Length; i++)
                    {
                        if (dependenceResponseInfos[assetPath][i].IsError())
                        {
                            // エラーになったら読み込んだAssetBundleをUnloadする
                            if (mainResponseInfos[assetPath].isLoadedFromCache == false)
                            {
                                mainAssetBundles[assetPath].Unload(true);
                            }

                            Debug.LogError(assetPath + "の依存アセットの読み込みに失敗しました。");
                            OnFailedDependencyAssetBundleLoaded?.Invoke(dependenceResponseInfos[assetPath][i]);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the exact runtime type, so a subclass of T does not match; the first match wins
        /// and null means none.
        /// </summary>
        private T GetSubAsset<T>(UnityEngine.Object[] allAssets) where T : class
        {
            for (int i = 0; i < allAssets.Length; i++)
            {
                if(allAssets[i].GetType() == typeof(T))
                {
                    return allAssets[i] as T;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads synchronously: first the named main asset as T, then, when that is not a T, the
        /// first sub-asset of exactly type T, such as a Sprite inside a texture asset. When neither
        /// matches it logs the stored type.
        /// </summary>
        private T LoadAsset<T>(AssetBundle assetBundle, string assetPath) where T : class
        {
            string assetName = Path.GetFileNameWithoutExtension(assetPath);
            T asset = assetBundle.LoadAsset(assetName) as T;
            if(asset == null)
            {
                asset = GetSubAsset<T>(assetBundle.LoadAssetWithSubAssets(assetName));
                if(asset == null)
                {
                    Debug.LogError(string.Format("型変換エラー：{0}を{1}へ変換できませんでした。{2}型として作成されています。", assetName, typeof(T), assetBundle.LoadAsset(assetName).GetType()));
                }
            }

            return asset;
        }

        /// <summary>
        /// Unloads only bundles this load read itself; those marked isLoadedFromCache are left to
        /// AssetBundleCache. unloadAllLoadedObjects true also destroys objects loaded from them.
        /// </summary>
        private void UnloadAssetBundles(
            ResponseInfo mainResponseInfo,
            AssetBundle mainAssetBundle,
            ResponseInfo[] dependenceResponseInfos,
            AssetBundle[] dependenceAssetBundles,
            bool unloadAllLoadedObjects)
        {
            if(mainResponseInfo.isLoadedFromCache == false && mainAssetBundle != null)
            {
                mainAssetBundle.Unload(unloadAllLoadedObjects);
            }

            if (dependenceAssetBundles != null)
            {
                // Walks the responses and indexes the bundle array with the same i, so a non-null
                // bundle array must be at least as long as the responses.
                for (int i = 0; i < dependenceResponseInfos.Length; i++)
                {
                    //依存アセットがキャシュからロードされたものかどうか
                    if (dependenceResponseInfos[i].isLoadedFromCache == false)
                    {
                        var dependence = dependenceAssetBundles[i];

                        // 依存アセットの解放
                        if (null != dependence)
                        {
                            dependence.Unload(unloadAllLoadedObjects);
                        }
                    }
                }

            }
        }

        private void UnloadAssetBundles(
            Dictionary<string, ResponseInfo> mainResponseInfos,
            Dictionary<string, AssetBundle> mainAssetBundles,
            Dictionary<string, ResponseInfo[]> dependenceResponseInfos,
            Dictionary<string, AssetBundle[]> dependenceAssetBundles,
            bool unloadAllLoadedObjects)
        {
            foreach (var assetPath in mainAssetBundles.Keys)
            {
                // Bundles marked isLoadedFromCache are skipped here, as in the single-path
                // overload.
                if (mainResponseInfos[assetPath].isLoadedFromCache == false && mainAssetBundles[assetPath] != null)
                {
                    mainAssetBundles[assetPath].Unload(unloadAllLoadedObjects);
                }
            }

            // Both dependency dictionaries are written in one callback, so they share keys. When
            // lengths differ, as after a dependency failure empties the bundles, a warning is
            // logged and only indexes present in both are used: three responses and no bundles
            // unloads nothing.
            foreach (var assetPath in dependenceResponseInfos.Keys)
            {
                var responseInfos = dependenceResponseInfos[assetPath];
                var bundles = dependenceAssetBundles[assetPath];

                if(responseInfos != null && bundles != null)
                {
                    if(responseInfos.Length != bundles.Length)
                    {
                        Debug.LogWarning(string.Format("responseInfos({0})とdependencies({1})の要素数が一致しません。", responseInfos.Length, bundles.Length));
                    }

                    for (int i = 0; i < responseInfos.Length; i++)
                    {
                        //依存アセットがキャシュからロードされたものかどうか
                        if (responseInfos[i].isLoadedFromCache == false && i < bundles.Length)
                        {
                            var bundle = bundles[i];

                            // 依存アセットの解放
                            if (null != bundle)
                            {
                                bundle.Unload(unloadAllLoadedObjects);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers in AssetBundleCache only the bundles this load read itself, then records the
        /// main bundle's dependency set. Mismatched lengths log an error and register nothing,
        /// since responses and bundles are paired by index.
        /// </summary>
        private void CacheAssetBundles(ResponseInfo responseInfo, AssetBundle assetBundle, ResponseInfo[] dependenceResponseInfos, AssetBundle[] dependenceBundles)
        {
            if (dependenceResponseInfos != null && dependenceBundles != null && dependenceResponseInfos.Length != dependenceBundles.Length)
            {
                Debug.LogError("依存アセットの数と依存アセットを読み込んだ情報の数が一致していません。");
                return;
            }

            // A bundle taken from AssetBundleCache is already there and is not added again.
            if (!responseInfo.isLoadedFromCache)
            {
                // メインAssetBundleを範囲指定した参照カウンタでキャッシュに保持
                AssetBundleCache.AddAssetBundle(assetBundle);
            }

            // 依存アセットのキャッシュ
            if (dependenceBundles != null)
            {
                for (int i = 0; i < dependenceBundles.Length; i++)
                {
                    AssetBundle depenceBundle = dependenceBundles[i];

                    // Same rule per dependency: only bundles read by this load are added.
                    if (!dependenceResponseInfos[i].isLoadedFromCache)
                    {
                        // 依存アセットを範囲指定した参照カウンタでキャッシュに保持
                        AssetBundleCache.AddAssetBundle(depenceBundle);
                    }
                }

                // メインAssetBundleをkeyにして、依存アセットを参照カウンタ用として記録する
                AssetBundleCache.SetDependencyAssetBundles(assetBundle, dependenceBundles);
            }
        }

        /// <summary>
        /// Calls AssetBundleCache.Unload for exactly the bundles marked isLoadedFromCache, the ones
        /// the loaders called AddReferencedCount for. The rest are left to UnloadAssetBundles or to
        /// AssetBundleCache. It uses the same length check as CacheAssetBundles.
        /// </summary>
        private void UnloadAssetBundlesFromCache(
            ResponseInfo responseInfo,
            AssetBundle assetBundle,
            ResponseInfo[] dependenceResponseInfos,
            AssetBundle[] dependenceBundles
            )
        {
            if (dependenceResponseInfos != null && dependenceBundles != null && dependenceResponseInfos.Length != dependenceBundles.Length)
            {
                Debug.LogError("依存アセットの数と依存アセットを読み込んだ情報の数が一致していません。");
                return;
            }

            if (responseInfo.isLoadedFromCache)
            {
                // Looked up by the bundle's own name.
                AssetBundleCache.Unload(assetBundle.name, true);
            }

            if (dependenceBundles != null)
            {
                for (int i = 0; i < dependenceBundles.Length; i++)
                {
                    AssetBundle depenceBundle = dependenceBundles[i];
                    // Dependencies read by this load itself are skipped, mirroring
                    // CacheAssetBundles.
                    if (dependenceResponseInfos[i].isLoadedFromCache)
                    {
                        AssetBundleCache.Unload(depenceBundle.name, true);
                    }
                }
            }
        }        
    }
}

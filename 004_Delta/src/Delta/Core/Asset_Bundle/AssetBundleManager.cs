/*
 * Queues asset bundle loads and runs them through a LoadAssetBundles component, from either a
 * remote url or streaming assets. Initialize must run first. It fetches the manifest, wires the
 * loader's web request events to a progress bar and empties both queues. Each Start call either
 * merges with a pending load of the same key or queues a new one. Update then moves waiting loads
 * into at most ten running ones, never two that share a bundle path. DownloadCheck compares
 * manifest hashes with Unity's cache so that StartLoadAssetBundles fetches only stale bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
namespace Delta.Core.Asset_Bundle
{
	
	public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
	{
		private LoadAssetBundles loader;
		/// <summary>
		/// Ready whenever the waiting queue is empty, even while loads are still running; Loading
		/// otherwise. RunCoroutine sets it each frame.
		/// </summary>
		public AssetBundleManager.AssetBundleLoadState LoadState;
		
		/// <summary>
		/// Backed by a static field, so every instance shares the value; Update does no work while
		/// it is empty.
		/// </summary>
		public string URL
		{
			get
			{
				return AssetBundleManager.url;
			}
			set
			{
				AssetBundleManager.url = value;
			}
		}

		public bool loadFromStreamingAssets { get; set; }

		protected override void Awake()
		{
			base.Awake();
			// Kept across scene loads, so queued loads and the progress bar parented under this
			// object survive a scene change.
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		}

		private void OnDestroy()
		{
			// Passing false unloads the cached bundles but leaves alive the objects already loaded
			// from them.
			AssetBundleCache.AllUnload(false);
		}

		/// <summary>
		/// Searches the waiting queue before the running one, matching the exact key string. A
		/// multi load keyed "a,b" is not found by "b,a" or by "a".
		/// </summary>
		private AssetBundleManager.LoadCoroutine GetLoadCoroutine(string bundlePath)
		{
			using (List<AssetBundleManager.LoadCoroutine>.Enumerator enumerator = this.waitingCoroutines.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AssetBundleManager.LoadCoroutine coroutine = enumerator.Current;
					if (coroutine.bundlePath == bundlePath)
					{
						return coroutine;
					}
				}
			}
			using (List<AssetBundleManager.LoadCoroutine>.Enumerator enumerator = this.runningCoroutines.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AssetBundleManager.LoadCoroutine coroutine2 = enumerator.Current;
					if (coroutine2.bundlePath == bundlePath)
					{
						return coroutine2;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Whether a load of this path is waiting or running. A load whose error popup was
		/// cancelled is neither, and its callbacks are never called.
		/// </summary>
		public bool IsLoading(string bundlePath)
		{
			return GetLoadCoroutine(bundlePath) != null;
		}

		public IEnumerator Initialize(AssetBundleManager.AssetBundleInitializeFinished onFinished)
		{
			// Without a url no loader is set up, and Update also checks the url, so no load can
			// run.
			if (string.IsNullOrEmpty(AssetBundleManager.url))
			{
				global::UnityEngine.Debug.LogError("Failed to get AssetBundle url.");
				onFinished(false);
				yield break;
			}

			this.loader = base.gameObject.GetComponent<LoadAssetBundles>() ?? base.gameObject.AddComponent<LoadAssetBundles>();
			this.platformType = this.GetPlatformType();
			this.ProgressUiInitialize();
			this.loader.StartWebRequestAssetBundle = new Action(this.Open);
			this.loader.EndWebRequestAssetBundle = new Action(this.Close);
			this.loader.WebRequestAssetBundleDownloadProgress = new Action<float>(this.SetProgress);
			// Drops any loads queued before this call; their callbacks are never called.
			this.waitingCoroutines.Clear();
			this.runningCoroutines.Clear();
			yield return this.LoadManifest();
			// A null manifest means the fetch failed, and onFinished(false) is the caller's only
			// signal.
			if (this.loader.Manifest == null)
			{
				onFinished(false);
				yield break;
			}
			global::UnityEngine.Debug.Log("AssetBundleManager initialized. url : " + AssetBundleManager.url);
			onFinished(true);
			yield break;
		}

		public IEnumerator LoadManifest()
		{
			if (this.loadFromStreamingAssets)
			{
				this.loader.LoadAssetBundleManifest(this.platformType);
				yield break;
			}
			// downloadDir is appended to the url as is, so the url must carry its own trailing "/"
			// to form ".../asset_bundle/download".
			yield return base.StartCoroutine(this.loader.LoadAssetBundleManifest(AssetBundleManager.url + this.downloadDir, this.VersionType, this.platformType));
			yield break;
		}

		public void StartLoadAssetBundle<T>(string assetPath, AssetBundleManager.AsyncAssetLoaded<T> callback, bool isImmediatelyUnload = true, bool unloadAllLoadedObjects = false) where T : class
		{
			// If a load with the same key exists but is of another kind or another T, the cast
			// gives null and a second entry with that key is queued. CheckAnyLoadCoroutine then
			// keeps the new entry waiting until the first one leaves the running list.
			AssetBundleManager.SingleLoadCoroutine<T> singleLoadCoroutine = GetLoadCoroutine(assetPath) as AssetBundleManager.SingleLoadCoroutine<T>;
			if (singleLoadCoroutine != null)
			{
				singleLoadCoroutine.AddCallback(callback);
				return;
			}
			AssetBundleManager.SingleLoadCoroutine<T> singleLoadCoroutine2 = new AssetBundleManager.SingleLoadCoroutine<T>(assetPath, callback);
			// The factory is stored, not only its result, because an IEnumerator cannot be
			// rewound; WrapCoroutine calls the factory again for each retry.
			singleLoadCoroutine2.createCoroutine = () => (this.loadFromStreamingAssets ? this.loader.LoadAssetBundleCoroutine<T>(assetPath, this.platformType, new LoadAssetBundles.AsyncAssetLoaded<T>(singleLoadCoroutine2.OnLoaded), isImmediatelyUnload, unloadAllLoadedObjects) : this.loader.LoadAssetBundleCoroutine<T>(AssetBundleManager.url + this.downloadDir, assetPath, this.platformType, new LoadAssetBundles.AsyncAssetLoaded<T>(singleLoadCoroutine2.OnLoaded), isImmediatelyUnload, unloadAllLoadedObjects));
			singleLoadCoroutine2.coroutine = singleLoadCoroutine2.createCoroutine();
			this.waitingCoroutines.Add(singleLoadCoroutine2);
		}

		public void StartLoadAssetBundlePackage(string assetPath, AssetBundleManager.AssetBundlePackageLoaded callback, bool isImmediatelyUnload = true, bool unloadAllLoadedObjects = false)
		{
			AssetBundleManager.LoadPackageCoroutine loadPackageCoroutine = GetLoadCoroutine(assetPath) as AssetBundleManager.LoadPackageCoroutine;
			if (loadPackageCoroutine != null)
			{
				loadPackageCoroutine.AddCallback(callback);
				return;
			}
			AssetBundleManager.LoadPackageCoroutine loadPackageCoroutine2 = new AssetBundleManager.LoadPackageCoroutine(assetPath, callback);
			loadPackageCoroutine2.createCoroutine = () => (this.loadFromStreamingAssets ? this.loader.LoadAssetBundlePackageCoroutine(assetPath, this.platformType, new LoadAssetBundles.AssetBundlePackageLoaded(loadPackageCoroutine2.OnLoaded), isImmediatelyUnload, unloadAllLoadedObjects) : this.loader.LoadAssetBundlePackageCoroutine(AssetBundleManager.url + this.downloadDir, assetPath, this.platformType, new LoadAssetBundles.AssetBundlePackageLoaded(loadPackageCoroutine2.OnLoaded), isImmediatelyUnload, unloadAllLoadedObjects));
			loadPackageCoroutine2.coroutine = loadPackageCoroutine2.createCoroutine();
			this.waitingCoroutines.Add(loadPackageCoroutine2);
		}

		public void StartLoadAssetBundle(string[] assetPaths, AssetBundleManager.AssetBundleLoaded callback, bool isImmediatelyUnload = true, bool unloadAllLoadedObjects = false)
		{
			// Order matters: {"a","b"} and {"b","a"} give different keys and are not merged, but
			// CheckAnyLoadCoroutine still stops them running together.
			string assetPath = string.Join(",", assetPaths);
			AssetBundleManager.MultiLoadCoroutine multiLoadCoroutine = GetLoadCoroutine(assetPath) as AssetBundleManager.MultiLoadCoroutine;
			if (multiLoadCoroutine != null)
			{
				multiLoadCoroutine.AddCallback(callback);
				return;
			}
			AssetBundleManager.MultiLoadCoroutine multiLoadCoroutine2 = new AssetBundleManager.MultiLoadCoroutine(assetPath, callback);
			multiLoadCoroutine2.createCoroutine = () => (this.loadFromStreamingAssets ? this.loader.LoadAssetBundleCoroutine(assetPaths, this.platformType, new LoadAssetBundles.AssetBundleLoaded(multiLoadCoroutine2.OnLoaded), isImmediatelyUnload, unloadAllLoadedObjects) : this.loader.LoadAssetBundleCoroutine(AssetBundleManager.url + this.downloadDir, assetPaths, this.platformType, new LoadAssetBundles.AssetBundleLoaded(multiLoadCoroutine2.OnLoaded), isImmediatelyUnload, unloadAllLoadedObjects));
			multiLoadCoroutine2.coroutine = multiLoadCoroutine2.createCoroutine();
			this.waitingCoroutines.Add(multiLoadCoroutine2);
		}

		public void ClearAllAssetBundleCaches()
		{
			// Clears Unity's whole download cache, not only the bundles this manager loaded.
			Caching.ClearCache();
		}

		public void ClearAllCachedAssetBundle(string assetPath)
		{
			this.loader.ClearAllCachedAssetBundle(assetPath);
		}

		public void ClearOtherCachedAssetBundle(string assetPath)
		{
			this.loader.ClaerOtherCachedAssetBundles(assetPath);
		}

		public void GetDownloadFilesSize(string[] assetPaths, LoadAssetBundles.AssetBundleDownloadFileSize handler)
		{
			// Always queries the remote url, even when loadFromStreamingAssets is set. It is
			// started directly and bypasses the queue and the concurrency cap.
			base.StartCoroutine(this.loader.GetDownloadFileSize(AssetBundleManager.url + this.downloadDir, assetPaths, this.platformType, handler));
		}

		/// <summary>
		/// This method and GetNeedUpdateVersionsSize read the list built by DownloadCheck, which
		/// must run first; before that the list is null.
		/// </summary>
		public int GetNeedUpdateVersionsCount()
		{
			return this.needUpdateVersions.Count;
		}

		public int GetNeedUpdateVersionsSize()
		{
			int num = 0;
			using (List<CheckDownloadContainer.AssetBundleVersionInfo>.Enumerator enumerator = this.needUpdateVersions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					CheckDownloadContainer.AssetBundleVersionInfo assetBundleVersionInfo = enumerator.Current;
					num += assetBundleVersionInfo.size;
				}
			}
			return num;
		}

		public bool DownloadCheck(CheckDownloadContainer.AssetBundleVersionInfo[] startAssetBundleList)
		{
			// Returns false and leaves both lists as they were when the manifest is not loaded.
			if (null == this.loader.Manifest)
			{
				global::UnityEngine.Debug.LogError("Not DownLoad AssetBundleManifest");
				return false;
			}
			this.needUpdateVersions = new List<CheckDownloadContainer.AssetBundleVersionInfo>();
			this.existVersions = new List<CheckDownloadContainer.AssetBundleVersionInfo>();
			Hash128 assetBundleHash = default(Hash128);
			List<Hash128> list = new List<Hash128>();
			foreach (CheckDownloadContainer.AssetBundleVersionInfo assetBundleVersionInfo in startAssetBundleList)
			{
				// Entries of size 0 are skipped, as are entries whose manifest hash gives a hash
				// code of 0; these land in neither list.
				if (assetBundleVersionInfo.size != 0)
				{
					assetBundleHash = this.loader.Manifest.GetAssetBundleHash(assetBundleVersionInfo.name);
					if (assetBundleHash.GetHashCode() != 0)
					{
						Caching.GetCachedVersions(assetBundleVersionInfo.name, list);
						// A bundle counts as present only if its cached versions hold the exact
						// hash from the manifest; an older cached version puts it in
						// needUpdateVersions.
						if (list.Contains(assetBundleHash))
						{
							this.existVersions.Add(assetBundleVersionInfo);
						}
						else
						{
							this.needUpdateVersions.Add(assetBundleVersionInfo);
						}
					}
				}
			}
			return true;
		}

		public void StartLoadAssetBundles(Action allSuccess = null, Action onesSuccess = null)
		{
			if (null == this.loader)
			{
				return;
			}
			// With nothing stale, allSuccess runs at once and no progress bar opens.
			if (this.needUpdateVersions.Count == 0)
			{
				if (allSuccess != null)
				{
					allSuccess();
				}
				return;
			}
			LoadAssetBundles loadAssetBundles = this.loader;
			// onesSuccess joins the loader's end-of-request event, so it runs after every web
			// request alongside Close. Only the completion callback below removes it again.
			loadAssetBundles.EndWebRequestAssetBundle = (Action)Delegate.Combine(loadAssetBundles.EndWebRequestAssetBundle, onesSuccess);
			List<string> list = new List<string>();
			using (List<CheckDownloadContainer.AssetBundleVersionInfo>.Enumerator enumerator = this.needUpdateVersions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					CheckDownloadContainer.AssetBundleVersionInfo assetBundleVersionInfo = enumerator.Current;
					list.Add(assetBundleVersionInfo.name);
				}
			}
			// All stale bundles go as one multi load, so this callback fires once after every
			// bundle has loaded.
			this.StartLoadAssetBundle(list.ToArray(), delegate(Dictionary<string, object> dic)
			{
				if (allSuccess != null)
				{
					allSuccess();
				}
				this.Close();
				LoadAssetBundles loadAssetBundles2 = this.loader;
				loadAssetBundles2.EndWebRequestAssetBundle = (Action)Delegate.Remove(loadAssetBundles2.EndWebRequestAssetBundle, onesSuccess);
			}, true, false);
		}

		public AssetBundlePlatformType GetPlatformType()
		{
			// Returns Windows whatever platform is running.
			return AssetBundlePlatformType.Windows;
		}

		private void Update()
		{
			if (!string.IsNullOrEmpty(AssetBundleManager.url))
			{
				this.RunCoroutine();
			}
		}

		/// <summary>
		/// Runs one load and, on error, shows a popup that holds this coroutine until it closes.
		/// Retry runs the load anew after one second; cancel drops every waiting load and
		/// stops every running one.
		/// </summary>
		private IEnumerator WrapCoroutine(AssetBundleManager.LoadCoroutine runningCoroutine)
		{
			bool isRetry = true;
			do
			{
				yield return base.StartCoroutine(runningCoroutine.coroutine);
				// Value throws if the inner coroutine ended without OnLoaded having set a
				// response, so every load path must report one.
				LoadAssetBundles.ResponseInfo responseInfo = runningCoroutine.response.Value;
				isRetry = responseInfo.IsError();
				if (isRetry)
				{
					string message = "ERROR";
					ErrorPopup pop = ErrorPopup.Create(message, responseInfo.error);
					pop.CancelOrRetryButtonSetting(delegate(UiColliderBase ui)
					{
						isRetry = false;
					}, null);
					// A destroyed popup compares equal to null through Unity's overloaded
					// equality, so this loop waits for the user's choice.
					while (pop != null)
					{
						yield return null;
					}
					if (!isRetry)
					{
						this.waitingCoroutines.Clear();
						foreach (AssetBundleManager.LoadCoroutine coroutine in this.runningCoroutines)
						{
							// Only the inner load enumerators are stopped. The list is cleared, so
							// the Remove below finds nothing.
							base.StopCoroutine(coroutine.coroutine);
						}
						this.runningCoroutines.Clear();
						break;
					}
					yield return new WaitForSeconds(1f);
					// Retries need a fresh enumerator from the factory, because the old one has
					// run to its end.
					runningCoroutine.coroutine = runningCoroutine.createCoroutine();
				}
			}
			while (isRetry);
			// Leaving the running list frees a slot and unblocks waiting loads that share a bundle
			// path with this one.
			this.runningCoroutines.Remove(runningCoroutine);
			yield break;
		}

		/// <summary>
		/// Called from Update each frame. It walks the waiting queue in order and starts a load
		/// only while fewer than ten run and none of them conflicts with it; blocked loads stay
		/// queued for a later frame.
		/// </summary>
		private void RunCoroutine()
		{
			if (this.waitingCoroutines.Count == 0)
			{
				this.LoadState = AssetBundleManager.AssetBundleLoadState.Ready;
				return;
			}
			this.LoadState = AssetBundleManager.AssetBundleLoadState.Loading;
			int i = 0;
			while (i < this.waitingCoroutines.Count)
			{
				if (this.runningCoroutines.Count >= 10)
				{
					break;
				}
				// For example, a running multi load "a,b" blocks a waiting single load of "b"
				// until it finishes.
				if (!this.runningCoroutines.Any((AssetBundleManager.LoadCoroutine e) => this.CheckAnyLoadCoroutine(e, this.waitingCoroutines[i])))
				{
					this.runningCoroutines.Add(this.waitingCoroutines[i]);
					AssetBundleManager.LoadCoroutine coroutine = this.runningCoroutines.Find((AssetBundleManager.LoadCoroutine e) => e.bundlePath == this.waitingCoroutines[i].bundlePath);
					base.StartCoroutine(this.WrapCoroutine(coroutine));
					this.waitingCoroutines.Remove(this.waitingCoroutines.Find((AssetBundleManager.LoadCoroutine e) => e.bundlePath == coroutine.bundlePath));
				}
				int num = i;
				i = num + 1;
			}
		}

		/// <summary>
		/// Conflict means a shared bundle name. Multi keys are split on commas and single keys are
		/// compared whole. "a,b" against "c,a" is true, "a,b" against "b" is true, and "a" against
		/// "ab" is false. A single load and a package load with the same path also conflict.
		/// </summary>
		private bool CheckAnyLoadCoroutine(AssetBundleManager.LoadCoroutine self, AssetBundleManager.LoadCoroutine other)
		{
			if (self is AssetBundleManager.MultiLoadCoroutine && other is AssetBundleManager.MultiLoadCoroutine)
			{
				string[] array = self.bundlePath.Split(',', StringSplitOptions.None);
				string[] array2 = other.bundlePath.Split(',', StringSplitOptions.None);
				foreach (string text in array)
				{
					foreach (string text2 in array2)
					{
						if (text == text2)
						{
							return true;
						}
					}
				}
				return false;
			}
			if (self is AssetBundleManager.MultiLoadCoroutine)
			{
				foreach (string text3 in self.bundlePath.Split(',', StringSplitOptions.None))
				{
					if (text3 == other.bundlePath)
					{
						return true;
					}
				}
				return false;
			}
			if (other is AssetBundleManager.MultiLoadCoroutine)
			{
				foreach (string text4 in other.bundlePath.Split(',', StringSplitOptions.None))
				{
					if (text4 == self.bundlePath)
					{
						return true;
					}
				}
				return false;
			}
			return self.bundlePath == other.bundlePath;
		}

		private void ProgressUiInitialize()
		{
			if (!this.progressBar)
			{
				// The prefab is instantiated only once; later Initialize calls reuse it. Parenting
				// it under this object lets it share the DontDestroyOnLoad lifetime.
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load("Prefab/Menu/_Main/NewProgressBar") as GameObject);
				gameObject.transform.parent = base.transform;
				this.progressBar = gameObject.GetComponent<ProgressBar>();
			}
			this.Close();
		}

		private void Open()
		{
			// Stays hidden while LoadManager is in its Load state, so no second progress bar
			// appears over that one.
			if (LoadManager.HasInstance && LoadManager.Instance.loadState == LoadManager.LoadState.Load)
			{
				return;
			}
			this.progressBar.SetProgress(0f);
			this.progressBar.SetProgressText("0%");
			this.progressBar.Open();
		}

		private void Close()
		{
			this.progressBar.Close();
		}

		private void SetProgress(float progress)
		{
			this.progressBar.SetProgress(progress);
			// The percentage is truncated, not rounded: 0.456 shows "45%".
			this.progressBar.SetProgressText(((int)(progress * 100f)).ToString() + "%");
		}

		private readonly string downloadDir = "asset_bundle/download";

		public UnityVersionType VersionType;

		private AssetBundlePlatformType platformType;

		/// <summary>
		/// RunCoroutine stops moving loads from waiting to running once ten are running.
		/// </summary>
		private const int CONCURRENT_COROUTINES = 10;

		/// <summary>
		/// Loads queued by the Start methods, in request order.
		/// </summary>
		private List<AssetBundleManager.LoadCoroutine> waitingCoroutines = new List<AssetBundleManager.LoadCoroutine>();

		/// <summary>
		/// Loads started by RunCoroutine; each one leaves this list when its WrapCoroutine ends.
		/// </summary>
		private List<AssetBundleManager.LoadCoroutine> runningCoroutines = new List<AssetBundleManager.LoadCoroutine>();

		/// <summary>
		/// Built by DownloadCheck: bundles whose cached copies lack the manifest hash.
		/// </summary>
		private List<CheckDownloadContainer.AssetBundleVersionInfo> needUpdateVersions;

		private List<CheckDownloadContainer.AssetBundleVersionInfo> existVersions;

		private ProgressBar progressBar;

		private static string url = "";

		public enum AssetBundleLoadState
		{
			Ready,
			Loading
		}

		public delegate void AssetBundleInitializeFinished(bool succeed);

		public delegate void AsyncAssetLoaded<T>(T asset) where T : class;

		public delegate void AssetBundleLoaded(Dictionary<string, object> assetdict);

		public delegate void AssetBundlePackageLoaded(Dictionary<string, object> assetdict);

		/// <summary>
		/// One queued load. bundlePath is the merge key, comma-joined for multi loads. coroutine is
		/// the current attempt and createCoroutine builds a new one. OnLoaded fills response and
		/// WrapCoroutine reads it.
		/// </summary>
		private class LoadCoroutine
		{
			public IEnumerator coroutine;

			public Func<IEnumerator> createCoroutine;

			public string bundlePath;

			public LoadAssetBundles.ResponseInfo? response;
		}

		private class SingleLoadCoroutine<T> : AssetBundleManager.LoadCoroutine where T : class
		{
			public SingleLoadCoroutine(string bundlePath, AssetBundleManager.AsyncAssetLoaded<T> callback)
			{
				base.bundlePath = bundlePath;
				this.callbacks.Add(callback);
			}

			public void AddCallback(AssetBundleManager.AsyncAssetLoaded<T> callback)
			{
				this.callbacks.Add(callback);
			}

			/// <summary>
			/// Stores the response even on failure, so that WrapCoroutine sees the error. Callbacks
			/// run only when an asset arrived; otherwise they stay registered, so a later
			/// successful retry still reaches them. Each callback adds one reference per bundle:
			/// two callbacks and three bundles give six AddReferencedCount calls.
			/// </summary>
			public void OnLoaded(LoadAssetBundles.ResponseInfo response, T asset, List<AssetBundle> assetBundles)
			{
				base.response = new LoadAssetBundles.ResponseInfo?(response);
				if (asset != null)
				{
					foreach (AssetBundleManager.AsyncAssetLoaded<T> callback in this.callbacks)
					{
						foreach (AssetBundle assetBundle in assetBundles)
						{
							if (assetBundle != null)
							{
								AssetBundleCache.AddReferencedCount(assetBundle.name);
							}
						}
						if (callback != null)
						{
							callback(asset);
						}
					}
					// Cleared so that a later OnLoaded call does not run these callbacks twice.
					this.callbacks.Clear();
				}
			}

			private List<AssetBundleManager.AsyncAssetLoaded<T>> callbacks = new List<AssetBundleManager.AsyncAssetLoaded<T>>();
		}

		private class MultiLoadCoroutine : AssetBundleManager.LoadCoroutine
		{
			public MultiLoadCoroutine(string bundlePath, AssetBundleManager.AssetBundleLoaded callback)
			{
				base.bundlePath = bundlePath;
				this.callbacks.Add(callback);
			}

			public void AddCallback(AssetBundleManager.AssetBundleLoaded callback)
			{
				this.callbacks.Add(callback);
			}

			/// <summary>
			/// Same steps as SingleLoadCoroutine.OnLoaded, with a non-null dictionary as the test
			/// for success.
			/// </summary>
			public void OnLoaded(LoadAssetBundles.ResponseInfo response, Dictionary<string, object> assetdict, List<AssetBundle> assetBundles)
			{
				base.response = new LoadAssetBundles.ResponseInfo?(response);
				if (assetdict != null)
				{
					foreach (AssetBundleManager.AssetBundleLoaded callback in this.callbacks)
					{
						foreach (AssetBundle assetBundle in assetBundles)
						{
							if (assetBundle != null)
							{
								AssetBundleCache.AddReferencedCount(assetBundle.name);
							}
						}
						if (callback != null)
						{
							callback(assetdict);
						}
					}
					this.callbacks.Clear();
				}
			}

			private List<AssetBundleManager.AssetBundleLoaded> callbacks = new List<AssetBundleManager.AssetBundleLoaded>();
		}

		private class LoadPackageCoroutine : AssetBundleManager.LoadCoroutine
		{
			public LoadPackageCoroutine(string bundlePath, AssetBundleManager.AssetBundlePackageLoaded callback)
			{
				base.bundlePath = bundlePath;
				this.callbacks.Add(callback);
			}

			public void AddCallback(AssetBundleManager.AssetBundlePackageLoaded callback)
			{
				this.callbacks.Add(callback);
			}

			/// <summary>
			/// Same steps as MultiLoadCoroutine.OnLoaded, for package loads.
			/// </summary>
			public void OnLoaded(LoadAssetBundles.ResponseInfo response, Dictionary<string, object> assetdict, List<AssetBundle> assetBundles)
			{
				base.response = new LoadAssetBundles.ResponseInfo?(response);
				if (assetdict != null)
				{
					foreach (AssetBundleManager.AssetBundlePackageLoaded callback in this.callbacks)
					{
						foreach (AssetBundle assetBundle in assetBundles)
						{
							if (assetBundle != null)
							{
								AssetBundleCache.AddReferencedCount(assetBundle.name);
							}
						}
						if (callback != null)
						{
							callback(assetdict);
						}
					}
					this.callbacks.Clear();
				}
			}

			private List<AssetBundleManager.AssetBundlePackageLoaded> callbacks = new List<AssetBundleManager.AssetBundlePackageLoaded>();
		}
	}
}

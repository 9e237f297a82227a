/*
 * Keeps loaded AssetBundles in static dictionaries shared by every caller: one keyed by lowercased
 * bundle name that holds each bundle with a reference count, and one that maps a cached bundle to
 * the bundles it depends on. Callers add a bundle, may then register its dependencies, raise the
 * count once per use and call Unload once per use. When an Unload brings a count to zero, each
 * dependency gets one Unload of its own, and the bundle is unloaded and forgotten. AllUnload drops
 * everything regardless of counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;

namespace Delta.Core.Asset_Bundle
{
    /// <summary>
    /// AssetBundleCache
    /// </summary>
    public static class AssetBundleCache
    {
        /// <summary>
        /// LoadedAssetBundle
        /// </summary>
        private class LoadedAssetBundle
        {
            /// <summary>
            /// The cached bundle; set to null once it has been unloaded, so the wrapper no longer
            /// refers to it.
            /// </summary>
            public AssetBundle assetBundle_;
            /// <summary>
            /// Outstanding uses. It starts at 0, AddReferencedCount raises it and Unload lowers it,
            /// and the bundle is released only when an Unload brings it to exactly 0.
            /// </summary>
            public int referencedCount_;

            public LoadedAssetBundle(AssetBundle assetBundle)
            {
                assetBundle_ = assetBundle;
                referencedCount_ = 0;
            }
        }

        /// <summary>
        /// loadedAssetBundles_
        /// </summary>
        static Dictionary<string, LoadedAssetBundle> loadedAssetBundles_
            = new Dictionary<string, LoadedAssetBundle>();
        /// <summary>
        /// dependencyAssetBundles_
        /// </summary>
        static Dictionary<LoadedAssetBundle, AssetBundle[]> dependencyAssetBundles_
            = new Dictionary<LoadedAssetBundle, AssetBundle[]>();

        /// <summary>
        /// AddAssetBundle
        /// </summary>
        /// <param name="assetBundle"></param>
        public static void AddAssetBundle(AssetBundle assetBundle)
        {
            // Contains lowercases the name, so a bundle whose name differs only in case from a
            // cached one is ignored rather than replacing it or making Add throw.
            if (!Contains(assetBundle.name))
            {
                string path = assetBundle.name.ToLower();
                loadedAssetBundles_.Add(path, new LoadedAssetBundle(assetBundle));
            }
        }
        /// <summary>
        /// SetDependencyAssetBundles
        /// </summary>
        /// <param name="assetBundle"></param>
        /// <param name="dependencyAssetBundles"></param>
        public static void SetDependencyAssetBundles(AssetBundle assetBundle, AssetBundle[] dependencyAssetBundles)
        {
            // Only bundles already added are matched and any other bundle is ignored, so
            // AddAssetBundle must be called first.
            LoadedAssetBundle loadedAssetBundle = GetLoadedAssetBundle(assetBundle.name);
            if (loadedAssetBundle != null)
            {
                // The indexer replaces any earlier dependency array for the same bundle; arrays
                // are not merged.
                dependencyAssetBundles_[loadedAssetBundle] = dependencyAssetBundles;
            }
        }
        /// <summary>
        /// AddReferencedCount
        /// </summary>
        /// <param name="assetPath"></param>
        public static void AddReferencedCount(string assetPath)
        {
            LoadedAssetBundle loadedAssetBundle = GetLoadedAssetBundle(assetPath);
            if (loadedAssetBundle != null)
            {
                // An empty path or a bundle that has not been added is ignored, so no count exists
                // before AddAssetBundle.
                loadedAssetBundle.referencedCount_++;
            }
        }
        /// <summary>
        /// AddReferencedCount
        /// </summary>
        /// <param name="assetBundle"></param>
        public static void AddReferencedCount(AssetBundle assetBundle)
        {
            AddReferencedCount(assetBundle.name);
        }
        /// <summary>
        /// Contains
        /// </summary>
        /// <param name="assetPath"></param>
        /// <returns></returns>
        public static bool Contains(string assetPath)
        {
            return (GetAssetBundle(assetPath) != null);
        }
        /// <summary>
        /// GetAssetBundle
        /// </summary>
        /// <param name="assetPath"></param>
        /// <returns></returns>
        public static AssetBundle GetAssetBundle(string assetPath)
        {
            string name = assetPath.ToLower();
            if (loadedAssetBundles_.ContainsKey(name))
            {
                return loadedAssetBundles_[name].assetBundle_;
            }
            return null;
        }
        /// <summary>
        /// Unload
        /// </summary>
        /// <param name="assetPath"></param>
        /// <param name="unloadAllLoadedObjects"></param>
        public static void Unload(string assetPath, bool unloadAllLoadedObjects)
        {
            LoadedAssetBundle loadedAssetBundle = GetLoadedAssetBundle(assetPath);
            if (loadedAssetBundle != null)
            {
                // Each Unload call drops one reference, and the dependencies are released when the
                // count reaches zero.
                loadedAssetBundle.referencedCount_--;
                // Dependencies are released only on the call that brings this bundle to zero, each
                // with one Unload that may cascade further. Example: A depends on B, A is at 1 and
                // B at 2. Unload(A) drops A to 0 and B to 1, so B stays loaded, and then A itself
                // is unloaded.
                if (loadedAssetBundle.referencedCount_ == 0 && dependencyAssetBundles_.ContainsKey(loadedAssetBundle) && dependencyAssetBundles_[loadedAssetBundle] != null)
                {
                    foreach (var dependencyAssetBundle in dependencyAssetBundles_[loadedAssetBundle])
                    {
                        Unload(dependencyAssetBundle.name, unloadAllLoadedObjects);
                    }
                    // The entry is removed so the same dependencies are not released a second
                    // time.
                    dependencyAssetBundles_[loadedAssetBundle] = null;
                    dependencyAssetBundles_.Remove(loadedAssetBundle);
                }
                if (loadedAssetBundle.referencedCount_ == 0)
                {
                    // Unity's AssetBundle.Unload with true also destroys objects loaded from the
                    // bundle; with false those objects stay alive.
                    loadedAssetBundle.assetBundle_.Unload(unloadAllLoadedObjects);
                    loadedAssetBundle.assetBundle_ = null;
                    // Removed under the lowercased key, the same form AddAssetBundle stored it
                    // under.
                    loadedAssetBundles_.Remove(assetPath.ToLower());
                }
            }
        }
        /// <summary>
        /// AllUnload
        /// </summary>
        /// <param name="unloadAllLoadedObjects"></param>
        public static void AllUnload(bool unloadAllLoadedObjects)
        {
            ActionLogger.DebugLog("AllUnload()");
            if (loadedAssetBundles_ != null)
            {
                // Every cached bundle is unloaded whatever its reference count, and then both
                // dictionaries are emptied.
                foreach (var loadedAssetBundle in loadedAssetBundles_.Values)
                {
                    if (loadedAssetBundle != null && loadedAssetBundle.assetBundle_ != null)
                    {
                        loadedAssetBundle.assetBundle_.Unload(unloadAllLoadedObjects);
                        loadedAssetBundle.assetBundle_ = null;
                    }
                }
                loadedAssetBundles_.Clear();
            }
            if (dependencyAssetBundles_ != null)
            {
                dependencyAssetBundles_.Clear();
            }
        }
        /// <summary>
        /// GetLoadedAssetBundle
        /// </summary>
        /// <param name="assetPath"></param>
        /// <returns></returns>
        static LoadedAssetBundle GetLoadedAssetBundle(string assetPath)
        {
            // Null or empty paths return null before ToLower is reached.
            if (string.IsNullOrEmpty(assetPath))
            {
                return null;
            }
            string name = assetPath.ToLower();
            if (loadedAssetBundles_.ContainsKey(name))
            {
                return loadedAssetBundles_[name];
            }
            return null;
        }
    }
}

/*
 * Default object pool: loads a prefab either from Resources or from an asset bundle file under
 * StreamingAssets, then clones it at the given position and rotation. A failed load is logged and
 * gives null. Destroy hands the object to Unity's Object.Destroy, which removes it at the end of
 * the frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Theater
{
    public class MrsPrefabPool : IMrsObjectPool
    {
        public GameObject Instantiate(InstantiateType type, string prefabName, Vector3 postion, Quaternion rotation)
        {
            //load prefab
            GameObject prefab = null;
            // Any type other than the two handled cases leaves prefab null, which is logged and
            // returns null.
            switch (type)
            {
                case InstantiateType.Resources:
                    prefab = LoadWithResourcesHandle(prefabName);
                    break;
                case InstantiateType.Assetbundle:
                    prefab = LoadWithAssetbundleHandle(prefabName);
                    break;
            }
            if (prefab == null)
            {
                Mrs.MRS_LOG_ERR("Mrs Instantiate Fail: " + prefabName);
                return null;
            }

            //instantiate game object
            return Object.Instantiate(prefab, postion, rotation);
        }

        private GameObject LoadWithResourcesHandle(string prefabName)
        {
            // The name is a path relative to a Resources folder, without extension; Resources.Load
            // returns null when nothing matches, and the cast keeps that null.
            return (GameObject)Resources.Load(prefabName, typeof(GameObject));
        }

        private GameObject LoadWithAssetbundleHandle(string assetBundleName)
        {
            var bundlePath = Application.streamingAssetsPath;

            var assets = new List<GameObject>();
            try
            {
                // The name is a file directly under streamingAssetsPath, and the bundle is loaded
                // again on every call. When the file cannot load, LoadFromFile returns null, and
                // the member access that follows throws into the catch below.
                var assetbundle = AssetBundle.LoadFromFile($"{bundlePath}/{assetBundleName}");
                foreach (var assetName in assetbundle.GetAllAssetNames())
                {
                    var asset = assetbundle.LoadAsset<GameObject>(assetName);
                    if (asset != null)
                        assets.Add(asset);
                }
                // Unload(false) releases the bundle but keeps the GameObjects already loaded from
                // it, so the returned prefab stays usable.
                assetbundle.Unload(false);
            }
            catch (System.Exception)
            {
                Mrs.MRS_LOG_ERR("AssetBundle.LoadAsset() failed.");
                return null;
            }
            if (assets.Count > 0)
            {
                // Only the first GameObject listed by the bundle is used; a bundle with no GameObject
                // gives null.
                return assets[0];
            }

            return null;
        }

        public void Destroy(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }


    }
}

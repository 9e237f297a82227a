/*
 * Base component for the avatar texture classes: it turns a texture name into a new Texture2D copy
 * loaded from Resources and hands it to a callback. Loading is synchronous, so the callback runs
 * before LoadTexture returns. Subclasses treat the copy as theirs to destroy. On destroy, every
 * name in unloadTextureNames_ is passed to AssetBundleCache.Unload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Asset_Bundle;

namespace Delta.Avatar.Default
{
    public class TextureLoader : MonoBehaviour
    {
        private const string texture_AssetBundlePath = "avatar_textures/";

        private List<string> unloadTextureNames_ = new List<string>();

        protected virtual void OnDestroy()
        {
            foreach (string name in unloadTextureNames_)
            {
                AssetBundleCache.Unload(name, true);
            }
        }

        /// <summary>
        /// A null or empty name, a missing asset or a non-texture asset all give the callback null.
        /// For example, "hair01" is looked up at "avatar_textures/hair01".
        /// </summary>
        public void LoadTexture(string texture_name, Action<Texture2D> callback)
        {
            if(String.IsNullOrEmpty(texture_name)) {
                callback?.Invoke(null);
                return;
            }

            var texObj = Resources.Load(texture_AssetBundlePath + texture_name);
            if(texObj == null) {
                callback?.Invoke(null);
            }
            else {
                callback?.Invoke(Instantiate(texObj) as Texture2D);
            }

        }
    }
}

/*
 * Caches fonts loaded from an asset bundle, keyed by asset name, so they can be looked up by name.
 * LoadFonts is a coroutine: it empties the cache, asks AssetBundleManager to load the package, and
 * yields each frame until the load callback has added every asset and set the done flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Core.Asset_Bundle;

namespace Delta.Core.Language
{
    /// <summary>
    /// Catalog.xmlにあるフォント情報を格納・取得する
    /// </summary>
    public class LanguageFont : Singleton<LanguageFont>
    {
        /// <summary>
        /// フォント格納パス
        /// レポジトリのパスであるため小文字で記述しています。
        /// </summary>
        public const string FONT_ASSET_PATH = "fonts";

        /// <summary>
        /// フォントリスト
        /// </summary>
        Dictionary<string, Font> fonts = new Dictionary<string, Font>();
        
        /// <summary>
        /// フォント取得
        /// </summary>
        /// <param name="fontName">Catalog.xmlに紐付いている名前</param>
        public Font GetFont(string fontName)
        {
            // An unknown name gives null instead of throwing; a null name throws from ContainsKey.
            if (this.fonts.ContainsKey(fontName))
            {
                return this.fonts[fontName];
            }

            return null;
        }

        public bool TryGetFont(string fontName, out Font font)
        {
            font = GetFont(fontName);
            return font != null;
        }

        /// <summary>
        /// Catalog.xmlに指定したフォントをアセットバンドルからロードしてくる
        /// </summary>
        /// <param name="path">アセットバンドルのパス</param>
        public IEnumerator LoadFonts(string path)
        {
            // Clearing first lets a reload replace the old set instead of colliding with it on
            // Add.
            this.Clean();

            bool isLoaded = false;

            SingletonMonoBehaviour<AssetBundleManager>.Instance
                .StartLoadAssetBundlePackage(path, assets =>
                {
                    foreach (var asset in assets)
                    {
                        // Each asset is cast to Font, so a non-font asset throws; a repeated key
                        // throws from Dictionary.Add.
                        this.fonts.Add(asset.Key, (Font)asset.Value);
                    }
                    isLoaded = true;
                }, true, false);

            while (!isLoaded)
            {
                yield return null;
            }
        }

        /// <summary>
        /// クリーン処理
        /// </summary>
        public void Clean()
        {
            this.fonts.Clear();
        }
    }
}

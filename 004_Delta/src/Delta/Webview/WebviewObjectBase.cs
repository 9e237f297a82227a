using UnityEngine;

namespace Delta.Webview {

    /// <summary>
    /// Webview 格納用基本クラス
    /// </summary>
    public abstract class WebviewObjectBase {

        /// <summary>
        /// Webview 初期化フラグ
        /// </summary>
        protected bool isWebviewInitialized = false;

        /// <summary>
        /// UGUI にて WebView を読み込む
        /// </summary>
        /// <param name="url">読み込み URL</param>
        /// <param name="onInitialized">WebView 読み込み後の設定</param>
        /// <param name="preLoaded">指定した場合は WebView の複製を行わず読み込む</param>
        /// <param name="parent">WebView 格納先</param>
        public abstract void LoadCanvasWebView(string url = null, System.Action<Object> onInitialized = null, GameObject preLoaded = null, Transform parent = null);

        /// <summary>
        /// Only loads once the view is initialized; calls made before LoadCanvasWebView or after
        /// Close are ignored.
        /// </summary>
        public abstract void LoadUrl(string url);

        /// <summary>
        /// Reloads the current page; ignored when the view is not initialized.
        /// </summary>
        public abstract void Reload();

        /// <summary>
        /// Width and height are cut to whole pixels, so a size of 800.9 becomes 800.
        /// </summary>
        public abstract void Resize(float width, float height);

        /// <summary>
        /// ブラウザを閉じる
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// 戻る
        /// </summary>
        public abstract void GoBack();

        /// <summary>
        /// 進む
        /// </summary>
        public abstract void GoForward();
    }
}

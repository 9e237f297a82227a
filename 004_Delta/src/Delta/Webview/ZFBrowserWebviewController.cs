/*
 * Wraps the ZenFulcrum Browser behind WebviewObjectBase. LoadCanvasWebView instantiates the
 * browser prefab, stretches it over its parent and stores its Browser. The navigation and reload
 * methods do nothing until that load has set isWebviewInitialized, and Close clears it again.
 * Loading and closing also pair up through the "ZFBrowserWebview" entry in MoveController's
 * control stacker, so the same key must be added and removed.
 */
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.GameMenu;
using System;
using UnityEngine.EventSystems;
using Delta.Ui.Common;
using System.Collections.Generic;

namespace Delta.Webview {
    public class ZFBrowserWebviewController : WebviewObjectBase {

        /// <summary>
        /// Set only by LoadCanvasWebView; null until then.
        /// </summary>
        private Browser zfbrowserObject_ = null;

        public override void LoadCanvasWebView(string url = null, Action<UnityEngine.Object> onInitialized = null, GameObject preLoaded = null, Transform parent = null) {

            // The prefab comes from Resources at this fixed path, so it must be placed there.
            var webviewObject = UnityEngine.Object.Instantiate(Resources.Load("Prefab/ZFBrowser/ZFBrowserWebViewObject") as GameObject);
            zfbrowserObject_ = webviewObject?.GetComponent<Browser>();

            //URLを指定した場合のみ遷移
            if (!string.IsNullOrEmpty(url)) {
                // An empty url keeps whatever URL the prefab has.
                zfbrowserObject_.Url = url;
            }

            //パレント（UIを格納するオブジェクト）を設定
            if (parent != null) {
                webviewObject.transform.SetParent(parent);
            }

            //Uiの大きさ調整
            RectTransform rect = webviewObject.GetComponent<RectTransform>();
            // Anchors 0–1 with zero offsets make the view fill its parent rect exactly.
            if (rect != null) {
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.rotation = Quaternion.identity;
                rect.localScale = Vector3.one;
            }

            //初期化後処理
            onInitialized?.Invoke(zfbrowserObject_);

            // The flag is set after the callback has run, so LoadUrl and the other navigation
            // methods still do nothing if the callback calls them.
            isWebviewInitialized = true;

            //Moveコントローラの操作を停止する
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("ZFBrowserWebview");

            //WebView表示中フラグを立てる
            SingletonMonoBehaviour<WebviewControl>.Instance.isDispWebview = true;
        }

        public override void Close() {

            isWebviewInitialized = false;

            //拡張入力
            NodeWebViewInput nodeWebViewInput = SingletonMonoBehaviour<WebviewControl>.Instance?.inputObject?.GetComponentInChildren<NodeWebViewInput>();
            // The input node is looked up again here rather than cached, and Close skips this step
            // if any link in the chain is missing.
            if (nodeWebViewInput != null) {
                nodeWebViewInput.CloseTextChatInput();
            }

            //Moveコントローラの操作を稼働させる
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("ZFBrowserWebview");
        }

        public override void Resize(float width, float height) {
            // The size is truncated, not rounded: 1280.9 by 720.5 becomes 1280 by 720.
            zfbrowserObject_.Resize((int)width, (int)height);
        }

        public override void LoadUrl(string url) {
            // Navigation needs both a completed load and a live browser; otherwise the call is
            // ignored.
            if (!isWebviewInitialized) {
                return;
            }
            if(zfbrowserObject_ == null) {
                return;
            }

            zfbrowserObject_.Url = url;
            Debug.Log("[ZFBrowserWebview.LoadUrl]");
        }

        public override void Reload() {
            if (!isWebviewInitialized) {
                return;
            }
            if (zfbrowserObject_ == null) {
                return;
            }

            zfbrowserObject_.Reload(false);
            Debug.Log("[ZFBrowserWebview.Reload]");
        }

        public override void GoBack() {
            if (!isWebviewInitialized) {
                return;
            }
            if (zfbrowserObject_ == null) {
                return;
            }

            zfbrowserObject_.GoBack();
        }

        public override void GoForward() {
            if (!isWebviewInitialized) {
                return;
            }
            if (zfbrowserObject_ == null) {
                return;
            }

            zfbrowserObject_.GoForward();
        }

        /// <summary>
        /// Returns the browser's Size, or (0, 0) before any load.
        /// </summary>
        public Vector2 GetWidthHeight() {
            if (zfbrowserObject_ != null) {
                return zfbrowserObject_.Size;
            }
            return Vector2.zero;
        }
    }
}

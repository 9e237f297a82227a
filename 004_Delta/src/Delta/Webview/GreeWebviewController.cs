/*
 * Wraps a WebViewObject as one WebviewObjectBase implementation. LoadCanvasWebView creates the
 * object, configures and shows it, and marks it initialised. The navigation methods do nothing
 * until then, and again after Close clears the flag and the reference.
 */
using System;
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Webview
{
    public class GreeWebviewController : WebviewObjectBase
    {
        WebViewObject greeObject_;

        public override void LoadCanvasWebView(
            string url = null,
            Action<UnityEngine.Object> onInitialized = null,
            GameObject preLoaded = null,
            Transform parent = null)
        {
            var gameObject = new GameObject("GreeWebViewObject");
            greeObject_ = gameObject.AddComponent<WebViewObject>();
            // onInitialized receives the component before its margins, visibility and URL are set.
            onInitialized?.Invoke(greeObject_);

            // A top margin of WebviewControl.DEFAULT_HEADER_PIXEL keeps the header area above the
            // page uncovered.
            greeObject_.SetMargins(0, (int)WebviewControl.DEFAULT_HEADER_PIXEL, 0, 0, false);
            greeObject_.SetVisibility(true);

            // With no URL, the view stays empty until LoadUrl is called.
            if (!string.IsNullOrEmpty(url))
            {
                greeObject_.LoadURL(url);
            }

            if (parent != null)
            {
                gameObject.transform.SetParent(parent);
            }

            this.isWebviewInitialized = true;
            // Also tells the shared WebviewControl that a web view is on screen.
            SingletonMonoBehaviour<WebviewControl>.Instance.isDispWebview = true;
        }

        public override void Close()
        {
            this.isWebviewInitialized = false;
            greeObject_ = null;
        }

        public override void Resize(float width, float height)
        {
        }

        public override void LoadUrl(string url)
        {
            if (!isWebviewInitialized) { return; }
            greeObject_?.LoadURL(url);
            Debug.Log("[GreeWebview.LoadUrl]");
        }

        public override void Reload()
        {
            if (!isWebviewInitialized) { return; }
            greeObject_?.Reload();
            Debug.Log("[GreeWebview.Reload]");
        }

        public override void GoBack()
        {
            if (!isWebviewInitialized || greeObject_ == null) { return; }
            if (greeObject_.CanGoBack())
            {
                greeObject_.GoBack();
            }
        }

        public override void GoForward()
        {
            if (!isWebviewInitialized || greeObject_ == null) { return; }
            if (greeObject_.CanGoForward())
            {
                greeObject_.GoForward();
            }
        }
    }
}

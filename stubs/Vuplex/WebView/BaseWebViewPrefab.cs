// Stands in for Vuplex 3D WebView's BaseWebViewPrefab: on Start it makes its web view (a MockWebView),
// raises Initialized and loads InitialUrl; a pointer press on it clicks the page.
using System;
using UnityEngine;

namespace Vuplex.WebView
{
    public abstract class BaseWebViewPrefab : MonoBehaviour
    {
        public event EventHandler Initialized;
        public event EventHandler<ClickedEventArgs> Clicked;

        public string InitialUrl { get; set; }
        public DragMode DragMode { get; set; }
        public bool ClickingEnabled { get; set; } = true;
        public bool ScrollingEnabled { get; set; } = true;
        public IWebView WebView { get; private set; }
        // Shown or hidden: its renderers are turned on or off, the view keeps running.
        public bool Visible { get { return visible_; } set { visible_ = value; foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = value; } }
        private bool visible_ = true;

        protected virtual void Start()
        {
            WebView = new MockWebView();
            Initialized?.Invoke(this, EventArgs.Empty);
            if (!string.IsNullOrEmpty(InitialUrl)) WebView.LoadUrl(InitialUrl);
        }

        protected virtual void InputDetector_PointerDown(object sender, PointerEventArgs eventArgs)
        {
            if (!ClickingEnabled || WebView == null) return;
            WebView.Click(eventArgs.Point);
            Clicked?.Invoke(this, new ClickedEventArgs(eventArgs.Point));
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}

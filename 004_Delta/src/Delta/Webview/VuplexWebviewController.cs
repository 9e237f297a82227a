/*
 * Drives a Vuplex webview shown either as a canvas prefab or as a world object, with isCanvasMode
 * choosing which prefab field is active. Each Load method first closes any existing view. It then
 * instantiates the prefab from Resources, or from preLoaded if given, and hooks the prefab's
 * Initialized event. That event sets isWebviewInitialized, and every navigation, resize and input
 * method does nothing until then. Close clears the flag and tears the view down.
 */
using Delta.Core;
using System;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;

namespace Delta.Webview
{
    public class VuplexWebviewController : WebviewObjectBase
    {
        /// <summary>
        /// These are Resources paths used when the caller passes no preLoaded object.
        /// </summary>
        private const string VuplexObjectWebviewPrefabPath = "WebViewPrefab";
        private const string VuplexCanvasWebviewPrefabPath = "CanvasWebViewPrefab";

        private Vuplex.WebView.Demos.HardwareKeyboardListener hardwareKeyboardListener;

        private bool isCanvasMode;

        private WebViewPrefab webViewPrefab;
        private CanvasWebViewPrefab canvasWebViewPrefab;

        /// <summary>
        /// This returns whichever prefab matches the last Load call, so callers do not need to know
        /// the mode.
        /// </summary>
        public BaseWebViewPrefab VuplexWebviewPrefab
        {
            get
            {
                return isCanvasMode
                    ? (BaseWebViewPrefab)this.canvasWebViewPrefab
                    : this.webViewPrefab;
            }
        }

        public IWebView Webview => this.VuplexWebviewPrefab == null ? null : this.VuplexWebviewPrefab.WebView;

        ///<summary>
        ///指定prefabをロードして起動
        /// initializeで完了を判定できる
        ///</summary>
        public override void LoadCanvasWebView(String url = null, System.Action<UnityEngine.Object> onInitialized = null, GameObject preLoaded = null, Transform parent = null)
        {
            if (VuplexWebviewPrefab != null)
            {
                // A view still initializing is closed as well, so it cannot outlive this load.
                this.isWebviewInitialized = true;
                Close();
            }
            this.isCanvasMode = true;

            GameObject canvasPrefab_ = UnityEngine.Object.Instantiate(preLoaded == null
                ? Resources.Load<GameObject>(VuplexCanvasWebviewPrefabPath) : preLoaded, parent);
            this.canvasWebViewPrefab = canvasPrefab_.GetComponent<CanvasWebViewPrefab>();

            Initialize(url, onInitialized);
        }

        ///<summary>
        ///指定プレハブをロードしてオブジェクトとして起動
        /// initializeで完了を判定できる
        ///</summary>
        public void LoadObjectWebView(String url = null, System.Action<UnityEngine.Object> onInitialized = null, GameObject preLoaded = null, Transform parent = null)
        {
            if (VuplexWebviewPrefab != null)
            {
                // Close returns early unless the flag is set, so the flag is forced here to make
                // sure an older view is torn down even if it never finished initializing.
                this.isWebviewInitialized = true;
                Close();
            }
            this.isCanvasMode = false;

            GameObject webPrefab_ = UnityEngine.Object.Instantiate(preLoaded == null
                ? Resources.Load<GameObject>(VuplexObjectWebviewPrefabPath) : preLoaded, parent);
            this.webViewPrefab = webPrefab_.GetComponent<WebViewPrefab>();

            Initialize(url, onInitialized);

            // Only the object mode sets this display flag; the canvas path leaves it unchanged.
            WebviewControl.Instance.isDispWebview = true;
        }

        private void Initialize(String url = null, System.Action<UnityEngine.Object> onInitialized = null)
        {
            VuplexWebviewPrefab.DragMode = DragMode.DragWithinPage;

            // InitialUrl is assigned before Vuplex initializes, so the first page loads as part of
            // startup rather than through LoadUrl.
            VuplexWebviewPrefab.InitialUrl = url;
            // Vuplex内部の初期化後にイベントが呼ばれるので注意
            VuplexWebviewPrefab.Initialized += (sender, args) =>
            {
                Debug.Log("[VuplexCanvasWebview.Initialize] Webview Prefab Initialized.");
                // Setting this flag enables Resize, LoadUrl, Reload, GoBack, GoForward and
                // keyboard input.
                this.isWebviewInitialized = true;
                onInitialized?.Invoke(VuplexWebviewPrefab);
            };
        }

        ///<summary>
        /// webviewを閉じる
        ///</summary>
        public override void Close()
        {
            // Calling Close twice is harmless because the second call returns here.
            if (!isWebviewInitialized)
            {
                return;
            }
            this.isWebviewInitialized = false;

            if (hardwareKeyboardListener != null)
            {
                UnityEngine.Object.Destroy(hardwareKeyboardListener.gameObject);
            }

            // Rendering is stopped before the prefab is destroyed. Both GameObjects are then
            // destroyed whatever the current mode.
            this.Webview?.SetRenderingEnabled(false);
            this.VuplexWebviewPrefab?.Destroy();

            UnityEngine.Object.Destroy(this.canvasWebViewPrefab?.gameObject);
            UnityEngine.Object.Destroy(this.webViewPrefab?.gameObject);

            Debug.Log ("[VuplexCanvasWebview.Close]");
        }

        //webviewのprefabを返す
        public BaseWebViewPrefab GetCanvasWebViewPrefab()
        {
            return this.VuplexWebviewPrefab == null ? null : this.VuplexWebviewPrefab;
        }

        //webviewのサイズを返す
        public Vector2 GetSize()
        {
            // Before initialization this returns Vector2.zero instead of querying Vuplex.
            if (!isWebviewInitialized || this.Webview == null)
            {
                return Vector2.zero;
            }
            return this.Webview.Size;
        }

        //webviewのサイズを変更
        public override void Resize(float width, float height)
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            this.Webview?.Resize(width, height);
        }

        //キーボード入力を受付
        public void HandleKeyboardInput(string key)
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            this.Webview?.HandleKeyboardInput(key);
        }

        //別のURLを開く
        public override void LoadUrl(string url)
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            this.Webview?.LoadUrl(url);
            Debug.Log ("[VuplexCanvasWebview.LoadUrl]");
        }

        //開いたwebviewをリロードする
        public override void Reload()
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            this.Webview?.Reload();
            Debug.Log ("[VuplexCanvasWebview.Reload]");
        }

        //webviewの履歴で戻る
        public override void GoBack()
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            // CanGoBack answers through a callback, so the actual GoBack happens later and only if
            // history allows it.
            this.Webview?.CanGoBack(canGoBack =>
            {
                if (canGoBack)
                {
                    this.Webview.GoBack();
                    Debug.Log ("[VuplexCanvasWebview.GoBack]");
                }
            });
        }

        //webviewの履歴を進める
        public override void GoForward()
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            // Works the same way as GoBack: the move happens in the callback, only when
            // CanGoForward reports true.
            this.Webview?.CanGoForward(canGoForward =>
            {
                if (canGoForward)
                {
                    this.Webview.GoForward();
                    Debug.Log ("[VuplexCanvasWebview.GoForward]");
                }
            });
        }

        void KeyDownReceived(object sender, Vuplex.WebView.Demos.KeyboardInputEventArgs eventArgs)
        {
            // Webviews that support separate key down and up receive the modifiers. Others get
            // only the key value through HandleKeyboardInput.
            var withKeyDownAndUp = this.Webview as IWithKeyDownAndUp;
            if (withKeyDownAndUp == null)
            {
                this.Webview.HandleKeyboardInput(eventArgs.Value);
                return;
            }
            withKeyDownAndUp.KeyDown(eventArgs.Value, eventArgs.Modifiers);
        }

        void KeyUpReceived(object sender, Vuplex.WebView.Demos.KeyboardInputEventArgs eventArgs)
        {
            // Without key down and up support nothing is sent on release, so a key is not entered
            // twice.
            var withKeyDownAndUp = this.Webview as IWithKeyDownAndUp;
            if (withKeyDownAndUp != null)
            {
                withKeyDownAndUp.KeyUp(eventArgs.Value, eventArgs.Modifiers);
            }
        }
    }
}

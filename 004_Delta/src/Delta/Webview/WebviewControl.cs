/*
 * Shows web pages inside a Unity canvas panel and routes the page's events back into the app.
 * Initialized must run first: it loads the panel prefabs, creates a ZFBrowser-based accessor, a
 * Vuplex accessor and a hidden text-input object. WebviewIndicate stores the callbacks, builds one
 * IndicateArea panel with or without a header, and loads the URL through one of the two accessors.
 * It then hides movement and title UI and resizes the page for PC. URL changes reach HHIDCallback,
 * which can change scene or close the panel, and page messages reach MessageEmitted; Close tears
 * the panel down, runs the close callback and restores the other UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Delta.Avatar;
using Delta.CloudGaming;
using Delta.Core.Language;
using Delta.Core.Language.Code;
using Delta.Core.Test;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using UnityEngine;
using VRUIParts;
using Vuplex.WebView;
using ZenFulcrum.EmbeddedBrowser;
using Object = UnityEngine.Object;

namespace Delta.Webview
{
    /// <summary>
    /// Scene-persistent singleton that shows at most one panel at a time: both GenerateIndicateArea
    /// methods return early while indicateArea is set, and only Close clears it.
    /// </summary>
    public class WebviewControl : SingletonMonoBehaviour<WebviewControl>
    {
        // Prefab
        private const string VuplexCanvasWebviewPrefabPath = "Prefab/Webview/VuplexCanvasWebview";

        // Signaling method for WEB side
        private const string MESSAGE_CLOSE = "close";
        /// <summary>
        /// Type names compared with the type parsed from a page message in MessageEmitted: close
        /// closes the panel, response passes the message value to the responseAction given to
        /// WebviewIndicate, and focusin parses the value as FOCUS_INFO JSON.
        /// </summary>
        private const string MESSAGE_RESPONSE = "response";
        public const string MESSAGE_ELEMENT = "ACTIVE_ELEMENT_TYPE_CHANGED";
        private const string MESSAGE_FOCUSIN = "focusin"; 

        //vuplex.webview
        private VuplexWebviewController vuplexWebviewPluginAccessor;
        // 取得中のプログレス状況。取得してるプログレスが何のプログレスかを知りたかった
        private ProgressChangeType loadProgressType = ProgressChangeType.Started;
        // 取得中のプログレス値。1以上で読み込み中であることを確認したい
        private float loadProgress = 0;

        /// <summary>
        /// Returns the Vuplex IWebView, or null before Initialized has created the Vuplex accessor.
        /// InputAction dereferences this without a check, so it needs a loaded Vuplex view.
        /// </summary>
        public Vuplex.WebView.IWebView Webview
        {
            get
            {
                if(vuplexWebviewPluginAccessor == null)
                {
                    return null;
                }
                return vuplexWebviewPluginAccessor?.Webview;
            }
        }

        /// <summary>
        /// True only when the Vuplex accessor exists and GetCanvasWebViewPrefab returns an object,
        /// so it reports whether a Vuplex canvas view has been created. The warning is logged on
        /// every call.
        /// </summary>
        public bool GetFullSizeWebview()
        {
            Debug.LogWarning("ここがいいかげんになっている可能性がある");
            if (vuplexWebviewPluginAccessor == null)
                return false;

            return vuplexWebviewPluginAccessor?.GetCanvasWebViewPrefab() != null;
        }

        /// <summary>
        /// Called at the end of Close so the next page's progress tracking starts again from
        /// Started and 0.
        /// </summary>
        private void ResetLoadProgress()
        {
            loadProgressType = ProgressChangeType.Started;
            loadProgress = 0;
            Debug.Log("[WebviewControl.ResetLoadProgress]");
        }

        /// <summary>
        /// Fixed browser width used by Resize on PC; the height is derived from the panel's aspect
        /// ratio. For a 1920 x 972 webviewArea, the height is 960 * 972 / 1920 = 486.
        /// </summary>
        private const int RESIZEWIDTH = 960;
        private const int RESIZEHEIGHT = 640;
        /// <summary>
        /// Height of the title strip. Full panels leave it free by using an offsetMax.y of -108,
        /// and DEFAULT_SIZE works out to 1920 x 972. The -54 in DEFAULT_ADJUST equals half of it.
        /// </summary>
        public static readonly float DEFAULT_HEADER_PIXEL = 108f;
        public static readonly Vector2 DEFAULT_SIZE = new Vector2(
            1920f,
            1080f - DEFAULT_HEADER_PIXEL
        );

        public static readonly Vector2 DEFAULT_ADJUST = new Vector2(
            0f,
            -54f
        );


        /// <summary>
        /// Result cached in webviewType by CurrentWebviewType; None means not resolved yet or no
        /// matching device.
        /// </summary>
        private enum WebviewType
        {
            None,
            Smartphone,
            PC,
            Vive,
        }

        //横画面のみをワールド空間に移動させる場合用のパラメータ
        private struct WebviewWorldSpaceValue
        {
            /// <summary>
            /// SetCanvasPos applies the menu_ values to the outer panel object and the other values
            /// to indicateArea.head; scale multiplies the head's current scale.
            /// </summary>
            public Vector3 menu_Position;
            public Vector2 menu_SizeDelta;
            public Vector3 menu_Scale;
            public Vector3 position;
            public Vector3 rotation;
            public float scale;
        }

        private WebviewType webviewType;
        /// <summary>
        /// Concatenated directly after ServerURL, so ServerURL needs a trailing slash for paths
        /// such as ServerURL + "web_view/contact" to be well formed.
        /// </summary>
        private const string WEB_VIEW_DOMAIN = "web_view/";

        /// <summary>
        /// CloseOnly selects the header-less panel with the hover close button; Default selects the
        /// panel with a title bar.
        /// </summary>
        public enum ControllType
        {
            Default,
            CloseOnly
        }

        public enum HideUIType
        {
            All,
            Chat
        }

        /// <summary>
        /// Booth parents the browser under indicateArea.Blind instead of indicateArea.webviewArea.
        /// </summary>
        public enum IndicateAreaId
        {
            Default,
            Booth
        }
        /// <summary>
        /// Kept from opening so Close restores the other UI with the same value it was hidden with.
        /// </summary>
        private HideUIType hideUI_;

        /// <summary>
        /// True when the caller supplied a parent. On Vive, that case only moves the panel forward
        /// and rebuilds the mask collider, instead of converting the canvas to world space.
        /// </summary>
        private bool alreadyWorldSpace_;
        /// <summary>
        /// Prefab templates loaded once in Initialized and instantiated for each opened panel.
        /// </summary>
        GameObject loadDefaultIndicateArea;
        GameObject loadFullSizeIndicateArea;
        /// <summary>
        /// Non-null exactly while a panel is open. It blocks a second panel, and Close sets it back
        /// to null.
        /// </summary>
        private IndicateArea indicateArea;

        /// <summary>
        /// Makes Initialized run its body only once; later calls return at once.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Base for every URL property. Initialized replaces null with an empty string, so the
        /// properties then yield bare relative paths.
        /// </summary>
        public string ServerURL { get; set; }

        /// <summary>
        /// Overwritten by every WebviewIndicate call, even when a panel is already open and no new
        /// panel is built.
        /// </summary>
        private System.Action<string> onResponseAction;
        private System.Action onCloseAction;

        /// <summary>
        /// Set by UrlUpdate on each WebviewIndicate call and reloaded by UrlLoad.
        /// </summary>
        private string currentUrl;

        /// <summary>
        /// Text-entry overlay created once in Initialized as a child of this object. Its view stays
        /// hidden until OpenInput opens it.
        /// </summary>
        public GameObject inputObject;
        /// <summary>
        /// Accessor that last opened the input overlay. CloseInput closes the overlay only when the
        /// same accessor asks.
        /// </summary>
        VuplexWebviewController inputBorrower;
        GameObject cameraObject;

        /// <summary>
        /// Set true when a page input field gains focus, and false on lost focus or Close.
        /// </summary>
        private bool lastClickIsInput_;
        private WebviewObjectBase webviewPluginAccessor;
        /// <summary>
        /// Set by callers of the property; Close always resets it to false.
        /// </summary>
        private bool isDispWebview_;
        /// <summary>
        /// Set only on the Vive world-space path in SetupVuplexWebview; LateUpdate moves the panel
        /// through it.
        /// </summary>
        private HeadFrontMoveWebview headFront;

        /// <summary>
        /// Evaluated on every read, so Help and Notice URLs follow the current application
        /// language. No other URL property appends it.
        /// </summary>
        private string WEB_VIEW_LANGUAGE => $"?language={ISO.GetLanguageCode(Singleton<ApplicationLanguage>.Instance.Language)}";
        public string HelpURL => ServerURL + WEB_VIEW_DOMAIN + "help/list" + WEB_VIEW_LANGUAGE;
        public string ContactURL => ServerURL + WEB_VIEW_DOMAIN + "contact";
        public string TermsOfServiceURL => ServerURL + WEB_VIEW_DOMAIN + "termsofservice";
        public string PrivacyPlicyURL => ServerURL + WEB_VIEW_DOMAIN + "privacypolicy";
        public string TransactionActURL => ServerURL + WEB_VIEW_DOMAIN + "tokute";
        public string SoundLicenceURL => ServerURL+ WEB_VIEW_DOMAIN + "consent";
        public string LicenceURL => ServerURL + WEB_VIEW_DOMAIN + "license";
        /// <summary>
        /// The literal equals WEB_VIEW_DOMAIN, so the result has the same form as the other URLs.
        /// </summary>
        public string FinancialURL => ServerURL + "web_view/shikin";
        public string NoticeURL => ServerURL + WEB_VIEW_DOMAIN + "news/list" + WEB_VIEW_LANGUAGE;

        public GameObject IndicateAreaObj { get; private set; }

        public bool LastClickIsInput => lastClickIsInput_;

        public bool isDispWebview
        {
            get => isDispWebview_;
            set => isDispWebview_ = value;
        }

        /// <summary>
        /// Filled by JsonUtility from the focusin message value; JsonUtility matches public fields
        /// by name.
        /// </summary>
        class FOCUS_INFO
        {
            public string Type;
            public string Name;
            public string Value;
        }

        /// <summary>
        /// Must run before any WebviewIndicate call, because the prefabs, both accessors and
        /// inputObject are only created here.
        /// </summary>
        public void Initialized()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;

            if (ServerURL == null)
            {
                ServerURL = string.Empty;
            }

            // Keeps this controller and its input overlay alive across scene changes, such as the
            // one HHIDCallback starts after LOGIN_DONE.
            DontDestroyOnLoad(gameObject);

            loadDefaultIndicateArea = Resources.Load("Prefab/WebView/IndicateAreaCanvas") as GameObject;
            loadFullSizeIndicateArea = Resources.Load("Prefab/WebView/IndicateAreaCanvasFull") as GameObject;

            // webviewPluginAccessor is assigned only here, so the non-Vuplex branch of
            // GenerateWebview acts on a ZFBrowser controller. The Vuplex accessor is used only
            // when vuplexflag is passed.
            webviewPluginAccessor = new ZFBrowserWebviewController();
            vuplexWebviewPluginAccessor = new VuplexWebviewController();

            //入力欄の生成をしておく
            inputObject = Instantiate(Resources.Load("Prefab/Menu/_Main/WebViewInput") as GameObject, gameObject.transform);
            inputObject.name = "WebView_Input";
            // The overlay starts hidden, and FocusedInputFieldChanged opens it through OpenInput.
            inputObject.GetComponentInChildren<NodeWebViewInput>().ViewObject.SetActive(false);

        }

        /// <summary>
        /// Opens the panel with a title bar and an active close button, hiding all other UI;
        /// vuplexflag selects the Vuplex browser.
        /// </summary>
        public void WebviewIndicate_Full(
            string url,
            System.Action closeAction = null,
            System.Action<string> responseAction = null,
            Transform parent = null, bool vuplexflag = false)
        {
            WebviewIndicate(url, closeAction, responseAction, parent, ControllType.Default, true, HideUIType.All, vuplexflag);
        }
        /// <summary>
        /// Opens the header-less panel with a hover close button and always uses the non-Vuplex
        /// browser path.
        /// </summary>
        public void WebviewIndicate_SimpleCloseButton(
            string url,
            System.Action closeAction = null,
            System.Action<string> responseAction = null,
            Transform parent = null,
            HideUIType hideUiForMac = HideUIType.All)
        {
            WebviewIndicate(url, closeAction, responseAction, parent, ControllType.CloseOnly, true, hideUiForMac, false);
        }

        /// <summary>
        /// The order matters: callbacks and parent are resolved first, the panel is built next, and
        /// Resize runs last because it reads the size of indicateArea.webviewArea, which exists
        /// only after the panel is built.
        /// </summary>
        public void WebviewIndicate(
            string url,
            System.Action closeAction = null,
            System.Action<string> responseAction = null,
            Transform parent = null,
            ControllType controlType = ControllType.Default,
            bool enableClose = true,
            HideUIType hideUIforMac = HideUIType.All,
            bool vuplexflag = false)
        {
            onResponseAction = responseAction;
            onCloseAction = closeAction;

            // A null parent places the panel under this object and marks it as not yet in world
            // space. Any given parent sets alreadyWorldSpace_.
            if (parent == null)
            {
                parent = transform;
                alreadyWorldSpace_ = false;
            }
            else
            {
                alreadyWorldSpace_ = true;
            }
            hideUI_ = hideUIforMac;

            UrlUpdate(url);

            // 通知で開く場合は小さい枠で表示するので、専用の処理を使う
            if (controlType == ControllType.CloseOnly)
            {
                GenerateIndicateArea_NoHeaderArea(url, parent);
            }
            // それ以外は通常の枠サイズで表示
            else
            {
                GenerateIndicateArea_Full(url, parent, enableClose, vuplexflag);
            }
            // Disables movement control and hides the title UI; Close calls the same method with
            // true to undo it.
            SetOtherUIActive(false, hideUI_);

            Resize();
        }
        private void GenerateIndicateArea_NoHeaderArea(string url, Transform parent)
        {
            // When a panel is already open, this returns without loading the new url, although
            // currentUrl and the callbacks were already replaced.
            if (indicateArea)
            {
                return;
            }

            IndicateAreaObj = Instantiate(loadDefaultIndicateArea, parent);
            indicateArea = IndicateAreaObj.GetComponent<IndicateArea>();
            // Resets the scale to one, so the panel takes on the parent's scale and not the
            // prefab's.
            IndicateAreaObj.transform.localScale = Vector3.one;

            // Anchors 0..1 with zero offsets stretch the area to fill its parent completely.
            var anchorMin = new Vector2(0, 0);
            var anchorMax = new Vector2(1, 1);
            var pivot = new Vector2(0.5f, 0.5f);
            var offsetMin = new Vector2(0, 0);
            var offsetMax = new Vector2(0, 0);
            
            // No title strip and no offset, so the page uses the whole area; the hover button is
            // the only close control.
            indicateArea.EnableTitleArea(false);
            indicateArea.SetAreaSize(anchorMin, anchorMax, pivot, offsetMin, offsetMax);
            indicateArea.hoverCloseButton.SetActive(true);
            GenerateWebview(url, IndicateAreaId.Default);
        }

        private void GenerateIndicateArea_Full(string url, Transform parent, bool enableClose, bool vuplexflag = false)
        {
            if (indicateArea)
            {
                return;
            }

            IndicateAreaObj = Instantiate(loadDefaultIndicateArea, parent);
            indicateArea = IndicateAreaObj.GetComponent<IndicateArea>();
            IndicateAreaObj.transform.localScale = Vector3.one;
            
            var anchorMin = new Vector2(0, 0);
            var anchorMax = new Vector2(1, 1);
            var pivot = new Vector2(0.5f, 0.5f);
            var offsetMin = new Vector2(0, 0);
            // Pulls the top edge down by 108 so the title strip above the page stays clear.
            var offsetMax = new Vector2(0, -DEFAULT_HEADER_PIXEL);

            indicateArea.EnableTitleArea(true);
            indicateArea.SetAreaSize(anchorMin, anchorMax, pivot, offsetMin, offsetMax);
            // enableClose only sets whether the title close button can be clicked; the hover
            // button is hidden in this layout.
            indicateArea.InteractableTitleCloseButton(enableClose);
            indicateArea.hoverCloseButton.SetActive(false);
            GenerateWebview(url, IndicateAreaId.Default, vuplexflag);
        }

        private void GenerateWebview(string url, IndicateAreaId indicateAreaId = IndicateAreaId.Default, bool vuplexflag = false)
        {
            // Vuplex path. The initialization callback checks the accessor again before wiring the
            // page events through SetupLoadedVuplexPrefab. A Booth id parents the view under
            // Blind, otherwise under webviewArea.
            if(vuplexflag && vuplexWebviewPluginAccessor != null)
            {
                vuplexWebviewPluginAccessor.LoadCanvasWebView(
                    url,
                    (loaded) =>
                    {
                        if(vuplexWebviewPluginAccessor != null)
                        {
                            SetupLoadedVuplexPrefab((BaseWebViewPrefab)loaded);
                        }
                    },
                    null,
                    indicateAreaId == IndicateAreaId.Booth ? indicateArea.Blind.transform : indicateArea.webviewArea
                );
                // Runs right after LoadCanvasWebView returns, not inside its callback. It reads
                // GetCanvasWebViewPrefab, so it depends on that object being available at this
                // point.
                if (vuplexWebviewPluginAccessor != null)
                {
                    SetupVuplexWebview(indicateAreaId);
                }
            }
            else
            {
                // The initialization callback casts the loaded object to match the accessor type.
                // A Vuplex prefab gets the event handlers, a ZFBrowser Browser gets an onLoad
                // handler, and a Gree WebViewObject is initialized with a URL-change callback; the
                // last two feed HHIDCallback.
                webviewPluginAccessor.LoadCanvasWebView(
                    url,
                    onInitialized: (loaded) =>
                    {
                        if (webviewPluginAccessor is VuplexWebviewController)
                        {
                            SetupLoadedVuplexPrefab((BaseWebViewPrefab)loaded);
                        }
                        if (webviewPluginAccessor is ZFBrowserWebviewController)
                        {
                            ((Browser)loaded).onLoad += (JSONNode node) =>
                            {
                                // Reads the loaded page URL from the onLoad JSON and hands it to
                                // HHIDCallback, which may close the panel.
                                string loadUrl = (string)node["url"];
                                HHIDCallback(loadUrl);
                            };
                        }
                        if (webviewPluginAccessor is GreeWebviewController)
                        {
                            ((WebViewObject)loaded).Init(
                                null,
                                false,
                                true,
                                "",
                                null,
                                null,
                                (msg) =>
                                {
                                    Debug.Log($"CallOnLoaded[{msg}]");
                                },
                                0,
                                true,
                                0,
                                (changeUrl) =>
                                {
                                    HHIDCallback(changeUrl);
                                });
                        }


                    },
                    parent: indicateAreaId == IndicateAreaId.Booth ? indicateArea.Blind.transform : indicateArea.webviewArea
                );

                if (webviewPluginAccessor is VuplexWebviewController)
                {
                    SetupVuplexWebview(indicateAreaId);
                }
            }
        }

        /// <summary>
        /// Subscribes progress tracking, page messages, input focus handling and URL detection to
        /// the loaded Vuplex view, plus a click log on the prefab.
        /// </summary>
        private void SetupLoadedVuplexPrefab(BaseWebViewPrefab prefab)
        {
            Debug.Log($"[WebviewControl.OpenWebviewFullScreen] On Vuplex Canvas Webview Initialized.");
            prefab.WebView.LoadProgressChanged += LoadProgressChanged;
            prefab.WebView.MessageEmitted += MessageEmitted;
            prefab.WebView.FocusedInputFieldChanged += FocusedInputFieldChanged;
            prefab.WebView.UrlChanged += UrlChanged;
            prefab.Clicked += Clicked;
        }

        /// <summary>
        /// On Smartphone and Pc the view is only stretched to its parent. On Vive it is also either
        /// pushed forward inside a caller-supplied world-space parent, or its canvas is turned into
        /// a world-space panel that follows the head. Other device values change nothing.
        /// </summary>
        private void SetupVuplexWebview(IndicateAreaId indicateAreaId)
        {
            // Pc/Ui3dはフル幅フルハイトにしたいのでサイズを調整
            switch (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device)
            {
                case DeviceTypeManager.Device.Smartphone:
                case DeviceTypeManager.Device.Pc:
                    TransformReset(vuplexWebviewPluginAccessor.GetCanvasWebViewPrefab().gameObject);
                    break;
                case DeviceTypeManager.Device.Vive:
                    TransformReset(vuplexWebviewPluginAccessor.GetCanvasWebViewPrefab().gameObject);
                    if (alreadyWorldSpace_)
                    {
                        // A local z of -1 moves the panel slightly in front of the parent it was
                        // attached to.
                        IndicateAreaObj.transform.localPosition = new Vector3(0, 0, -1);

                        // 最初にイベント欄を閉じた時にColliderが消えるので、再作成 
                        SetMask(true);
                        SetMaskCollider();
                    }
                    else
                    {
                        // Values for the world-space case: the outer canvas gets CameraRigScale *
                        // 0.001. With a rig scale of 1, a 1920-unit canvas spans 1.92 world units.
                        WebviewWorldSpaceValue value = new WebviewWorldSpaceValue();

                        value.menu_Position = new Vector3(0, 0, -1);
                        value.menu_SizeDelta = new Vector2(1920, 1080);
                        var scale = SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale;
                        value.menu_Scale = new Vector3(scale * 0.001f, scale * 0.001f, scale * 0.001f);

                        value.position = new Vector3(0, 0, -1);
                        value.rotation = new Vector3(0, 0, 0);
                        value.scale = 1;
                        
                        // Switches the panel canvas to world space, with the device camera as its
                        // camera, before positioning it.
                        SetScreenSpace(IndicateAreaObj, RenderMode.WorldSpace, SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_);
                        SetCanvasPos(value);

                        // The component is added when the prefab lacks it. LateUpdate then calls
                        // UpdatePosition on it every frame.
                        headFront = IndicateAreaObj.GetComponent<HeadFrontMoveWebview>();
                        if (!headFront)
                        {
                            headFront = IndicateAreaObj.AddComponent<HeadFrontMoveWebview>();
                        }
                        SetWebviewFront();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Resolves the type once and caches it. A Smartphone device counts only when the request
        /// device is Android or iOS; otherwise the result stays None, and the device check repeats
        /// on the next read.
        /// </summary>
        WebviewType CurrentWebviewType
        {
            get
            {
                if(webviewType != WebviewType.None)
                {
                    return webviewType;
                }

                var deviceTypeManager = SingletonMonoBehaviour<DeviceTypeManager>.Instance;
                switch (deviceTypeManager.device)
                {
                    case DeviceTypeManager.Device.Pc:
                        webviewType = WebviewType.PC;
                        break;
                    case DeviceTypeManager.Device.Smartphone:
                        if (deviceTypeManager.RequestDevice == DeviceTypeManager.RequestDeviceType.Android ||
                            deviceTypeManager.RequestDevice == DeviceTypeManager.RequestDeviceType.Ios)
                        {
                            webviewType = WebviewType.Smartphone;
                        }
                        break;
                    case DeviceTypeManager.Device.Vive:
                        webviewType = WebviewType.Vive;
                        break;
                    default:
                        webviewType = WebviewType.None;
                        break;
                }
                return webviewType;
            }
        }

        public void UrlUpdate(string url)
        {
            currentUrl = url;
        }

        /// <summary>
        /// Loads the stored URL in the ZFBrowser accessor, which exists after Initialized, and also
        /// in the Vuplex accessor when present.
        /// </summary>
        public void UrlLoad()
        {
            webviewPluginAccessor.LoadUrl(currentUrl);
            if (vuplexWebviewPluginAccessor != null)
            {
                vuplexWebviewPluginAccessor.LoadUrl(currentUrl);
            }
        }

        /// <summary>
        /// Only PC resizes the browser: the width is fixed at 960 and the height keeps the area's
        /// aspect ratio. Vive only logs, and any other type does nothing.
        /// </summary>
        private void Resize()
        {
            switch (CurrentWebviewType)
            {
                case WebviewType.PC:
                    // 横/縦比から、縦幅を逆算したい
                    var resizeHeight = indicateArea.webviewArea.rect.height * RESIZEWIDTH / indicateArea.webviewArea.rect.width;
                    webviewPluginAccessor.Resize(RESIZEWIDTH, resizeHeight);
                    if (vuplexWebviewPluginAccessor != null)
                    {
                        vuplexWebviewPluginAccessor.Resize(RESIZEWIDTH, resizeHeight);
                    }
                    Debug.Log("リサイズ");
                    break;
                case WebviewType.Vive:
                    Debug.Log("リサイズ");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Lets callers set the ZFBrowser size directly; it does nothing before Initialized has
        /// created the accessor.
        /// </summary>
        public void ZFBrowserResize(float width, float height)
        {
            if(webviewPluginAccessor!= null)
            {
                webviewPluginAccessor.Resize(width, height);
            }
        }

        /// <summary>
        /// Navigation goes to both accessors, the Vuplex one only when it exists; GoForward and
        /// Reload follow the same pattern.
        /// </summary>
        public void GoBack()
        {
            webviewPluginAccessor.GoBack();
            if (vuplexWebviewPluginAccessor != null)
            {
                vuplexWebviewPluginAccessor.GoBack();
            }
        }


        public void GoForward()
        {
            webviewPluginAccessor.GoForward();
            if (vuplexWebviewPluginAccessor != null)
            {
                vuplexWebviewPluginAccessor.GoForward();
            }
        }

        public void Reload()
        {
            webviewPluginAccessor.Reload();
            if (vuplexWebviewPluginAccessor != null)
            {
                vuplexWebviewPluginAccessor.Reload();
            }
        }

        /// <summary>
        /// Tears down in a fixed order: input state and the extra camera, then both browsers, then
        /// the panel object. Only after the references are cleared does it run the close callback,
        /// restore the other UI and reset progress.
        /// </summary>
        public void Close()
        {
            Debug.Log("CloseAsync():Start");
            lastClickIsInput_ = false;

            if (cameraObject != null)
            {
                Destroy(cameraObject);
                cameraObject = null;
            }

            // Turns the device's target camera back on, whether or not anything here turned it
            // off.
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera.gameObject.SetActive(true);

            if (vuplexWebviewPluginAccessor != null)
            {
                if (vuplexWebviewPluginAccessor != null)
                {
                    CloseInput(vuplexWebviewPluginAccessor);
                }
            }

            webviewPluginAccessor.Close();
            if (vuplexWebviewPluginAccessor != null)
            {
                vuplexWebviewPluginAccessor.Close();
            }

            // Clearing indicateArea lets the next WebviewIndicate call build a new panel instead
            // of returning at the guard. It also happens before onCloseAction runs.
            Destroy(IndicateAreaObj);
            IndicateAreaObj = null;
            indicateArea = null;

            onCloseAction?.Invoke();

            SetOtherUIActive(true, hideUI_);
            ResetLoadProgress();

            // Reached through the singleton Instance, which is this object.
            SingletonMonoBehaviour<WebviewControl>.Instance.isDispWebview = false;

            Debug.Log("CloseAsync():End");
        }

        /// <summary>
        /// Returns Vector2.zero unless the accessor is the ZFBrowser controller, for example before
        /// Initialized.
        /// </summary>
        public Vector2 GetWidthHeight()
        {
            var web = webviewPluginAccessor as ZFBrowserWebviewController;
            if (web == null)
                return Vector2.zero;

            return web.GetWidthHeight();
        }

        /// <summary>
        /// v1.52より、webview情報が頭にかぶさらないようにするため、headFront移動処理を実装する
        /// </summary>
        void LateUpdate()
        {
            // Runs after all Update calls each frame. It repositions a head-following panel only
            // for device values ordered before Smartphone, or when ui3D is set, and only while a
            // panel and its mover exist.
            if ((SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Smartphone)
                || (SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
            {
                if (IndicateAreaObj != null && headFront)
                {
                    headFront.UpdatePosition();
                }
            }
        }

        /// <summary>
        /// Static, so it can run without an open panel. Each singleton is checked for null, so a
        /// scene without a move controller or title UI changes only what exists.
        /// </summary>
        public static void SetOtherUIActive(bool isActive, HideUIType allHideUI)
        {
            if (SingletonMonoBehaviour<MoveController>.Instance != null)
            {
                SingletonMonoBehaviour<MoveController>.Instance.SetActiveObject(isActive);
            }

            if (SingletonMonoBehaviour<MoveController>.Instance != null)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableControl = isActive;
            }

            if (MenuSingleton<TitleUi>.Instance != null)
            {
                if (isActive)
                {
                    MenuSingleton<TitleUi>.Instance.Active();
                }
                else
                {
                    MenuSingleton<TitleUi>.Instance.Inactive();
                }
            }
        }

        /// <summary>
        /// Stretches the target over its parent with zero offsets and unit scale. For device values
        /// ordered before Smartphone, or with ui3D, it also pushes the target to z -1 and clears
        /// its rotation.
        /// </summary>
        private static void TransformReset(GameObject target)
        {
            var rt = target.GetComponent<RectTransform>();

            if (!rt)
            {
                return;
            }

            rt.offsetMin = new Vector2(0, 0);
            rt.offsetMax = new Vector2(0, 0);

            rt.localScale = new Vector3(1, 1, 1);

            if ((SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Smartphone)
                || (SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
            {
                rt.localPosition = new Vector3(0, 0, -1);
                rt.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Does nothing while no panel is open.
        /// </summary>
        public void SetMask(bool active)
        {
            indicateArea?.Mask?.SetActive(active);
        }
        /// <summary>
        /// Replaces any BoxCollider on the mask with a UiColliderBackGround component.
        /// DestroyImmediate removes the old collider at once, not at the end of the frame, before
        /// the new component is added.
        /// </summary>
        public void SetMaskCollider()
        {
            if (!indicateArea)
            {
                return;
            }

            var maskObj = indicateArea.Mask;

            if (maskObj)
            {
                if (maskObj.GetComponent<BoxCollider>())
                {
                    DestroyImmediate(maskObj.GetComponent<BoxCollider>());
                }
                maskObj.AddComponent<UiColliderBackGround>();
            }
        }

        /// <summary>
        /// Passes the head transform, 1f and the head's current height to the panel's own
        /// HeadFrontMoveWebview; the local variable shadows the headFront field.
        /// </summary>
        public void SetWebviewFront()
        {
            if (IndicateAreaObj != null)
            {
                // Webview を UserSpace でカメラの前方に表示する
                HeadFrontMoveWebview headFront = IndicateAreaObj.GetComponent<HeadFrontMoveWebview>();
                if (headFront)
                {
                    headFront.SetMoveFront(SingletonMonoBehaviour<MoveManager>.Instance.HeadObj, 1f,
                    SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.position.y);
                }
            }

        }

        /// <summary>
        /// Sets the outer panel from the menu_ values, then the inner head. Zeroing the head's
        /// offsets after its localPosition recomputes its x and y from the anchors, while the z of
        /// -1 from value.position remains.
        /// </summary>
        private void SetCanvasPos(WebviewWorldSpaceValue value)
        {
            IndicateAreaObj.transform.localPosition = value.menu_Position;
            IndicateAreaObj.transform.localScale = value.menu_Scale;
            IndicateAreaObj.transform.localRotation = Quaternion.identity;

            indicateArea.head.localPosition = value.position;

            indicateArea.head.offsetMin = Vector3.zero;
            indicateArea.head.offsetMax = Vector3.zero;

            indicateArea.head.localRotation = Quaternion.Euler(value.rotation);
            // Multiplies the head's existing scale, so a value.scale of 1 leaves it unchanged.
            indicateArea.head.localScale = new Vector3(indicateArea.head.localScale.x, indicateArea.head.localScale.y,
                indicateArea.head.localScale.z) * value.scale;
        }

        /// <summary>
        /// Posts the stored device password and location with the request device number to
        /// /hhid/init/login. On response it saves state and hash, opens the returned URL in a full
        /// panel and hides forward, back and reload. A result other than OK is only logged, and the
        /// flow continues.
        /// </summary>
        public void OpenHHIDLoginWebview()
        {
            UserInfomation.DeviceData d = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
            int device = (int)SingletonMonoBehaviour<DeviceTypeManager>.getInstance.RequestDevice;

            BaseRequestData data = HHIDContainer.GetHHIDInitRequestData(d.password, d.location, device);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/hhid/init/login",
                WebRequestManager.ReceiveType.Json,
                data,
                () =>
                {
                    HHIDInitResponse res = HHIDContainer.GetHHIDInitResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    if (res.__bas.result != "OK")
                    {
                        Debug.LogError("HHID Init Login Request Failed.");
                    }
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.hhidState = res.__dat.state;
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.hhidHash = res.__dat.hash;
                    WebviewIndicate_Full(res.__dat.url);
                    // These buttons stay hidden until HHIDCallback turns them back on just before
                    // it closes the panel.
                    indicateArea.buttonForward.SetActive(false);
                    indicateArea.buttonBack.SetActive(false);
                    indicateArea.buttonReload.SetActive(false);
                },
                HHIDContainer.ErrorHandling
            );


        }
        /// <summary>
        /// Same flow as the login method but posts to /hhid/init/edit and does not store state or
        /// hash.
        /// </summary>
        public void OpenRegistrationWebview()
        {
            UserInfomation.DeviceData d = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
            int device = (int)SingletonMonoBehaviour<DeviceTypeManager>.getInstance.RequestDevice;

            BaseRequestData data = HHIDContainer.GetHHIDInitRequestData(d.password, d.location, device);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/hhid/init/edit",
                WebRequestManager.ReceiveType.Json,
                data,
                () =>
                {
                    HHIDInitResponse res = HHIDContainer.GetHHIDInitResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    if (res.__bas.result != "OK")
                    {
                        Debug.LogError("HHID Init Edit Request Failed.");
                    }
                    WebviewIndicate_Full(res.__dat.url);
                    indicateArea.buttonForward.SetActive(false);
                    indicateArea.buttonBack.SetActive(false);
                    indicateArea.buttonReload.SetActive(false);
                },
                HHIDContainer.ErrorHandling
            );
        }

        /// <summary>
        /// Receives every page URL. A URL with /register/input/complete closes at once, and any URL
        /// without hhid/callback/result is ignored. For a URL with hhid/callback/result and a query
        /// of event=LOGIN_DONE, the eventType is LOGIN_DONE and a scene change is scheduled; the
        /// panel then closes either way.
        /// </summary>
        private void HHIDCallback(string url)
        {
            if (url.Contains("/register/input/complete"))
            {
                Close();
                return;
            }


            if (!url.Contains("hhid/callback/result"))
            {
                return;
            }

            // new Uri throws UriFormatException for a relative or malformed string, so only
            // absolute URLs reach the query parsing.
            Dictionary<string, string> queryMap = DecodeQueryParameters(new Uri(url));

            if (queryMap.ContainsKey("event"))
            {
                string eventType = queryMap["event"];
                Debug.Log("hhid callback result : " + eventType);
                if (eventType == "LOGIN_DONE")
                {
                    // The scene change runs only after every popup has closed and the fade-out has
                    // finished. It first persists newUuid as false, and the cursor is reset as
                    // soon as the fade starts.
                    PopupManager.Instance.CloseAllPopup(() =>
                    {
                        SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
                        {
                            UserInfomation.DeviceData deviceInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo;
                            deviceInfo.GetData().newUuid = false;
                            deviceInfo.SavePrefs();

                            SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
                        });
                        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                    });
                }
                else if (eventType == "EDIT_DONE") //編集完了メッセージを表示 
                {

                        PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")
                            as PopupCommonOk;
                        popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                       Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_edit_registration_info_done"),
                       null,
                       null,
                       true);
                        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

                }

            }
            // Reached for every callback-result URL, with or without an event key, and always ends
            // by closing the panel.
            indicateArea.buttonForward.SetActive(true);
            indicateArea.buttonBack.SetActive(true);
            indicateArea.buttonReload.SetActive(true);
            Close();
        }

#region BrowserActionProcess

        /// <summary>
        /// Only logs the click point; it does not affect focus or input.
        /// </summary>
        private void Clicked(object sender, ClickedEventArgs e)
        {
            Debug.Log($"[WebviewControl.Clicked] Point: {e.Point.x}, {e.Point.y}");
        }

        // 読み込みプログレスが変わった際に実行されるイベント関数
        // serverにいずれかのアクションを起こした際には1度は実行される。

        private void LoadProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            // Keeps the latest progress type and value; Close resets them through
            // ResetLoadProgress.
            loadProgressType = args.Type;
            loadProgress = args.Progress;
            Debug.Log($"[WebviewControl.LoadProgressChanged] type: {args.Type}, progress: {args.Progress}");
        }

        // 読み込んでるページからイベント通知が来たときのイベント関数

        private void MessageEmitted(object sender, EventArgs<string> eventArgs)
        {
            // Type and value are both parsed from the same serialized string. A type that matches
            // no case only reaches the debug text output below.
            var serializedMessage = eventArgs.Value;
            var type = BridgeMessage.ParseType(serializedMessage);
            var value = StringBridgeMessage.ParseValue(serializedMessage);
            
            Debug.Log($"[WebviewControl.MessageEmitted] serializedMessage: {serializedMessage}, type: {type}, value: {value}");
            switch (type)
            {
                case MESSAGE_CLOSE:
                    Close();
                    break;
                case MESSAGE_RESPONSE:
                    // Calls the responseAction from the latest WebviewIndicate call; a null action
                    // makes this a no-op.
                    onResponseAction?.Invoke(value);
                    break;
                case MESSAGE_FOCUSIN:
                    FOCUS_INFO info = JsonUtility.FromJson<FOCUS_INFO>(value);
                    break;
            }

            //デバック用 CallFromJSに送られてきたメッセージを表示させます

            SingletonMonoBehaviour<DebugOutText>.Instance.SetText("CallFromJS : [" + type + "]", 120);
        }

        // focus input fieldが変わったら実行されるイベント関数。inputが触られたかどうかを判別するのに使わせてもらってます
        private void FocusedInputFieldChanged(object sender, FocusedInputFieldChangedEventArgs eventArgs)
        {
            // On focus, flat devices (Smartphone or later, without ui3D) open the text overlay and
            // VR or 3D devices open the VR keyboard. In cloud gaming both cases send
            // OnFocusInputField instead. Any other change type is handled as lost focus.
            Debug.Log($"[WebviewControl.FocusedInputFieldChanged] type: {eventArgs.Type}");
            switch (eventArgs.Type)
            {
                case FocusedInputFieldChangeType.Focused:
                    Debug.Log("[WebviewControl.FocusedInputFieldChanged] Focus on input.");
                    if ((SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.Smartphone) && (!SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
                    {
                        // If the overlay component is missing, nothing opens, but
                        // lastClickIsInput_ is still set to true below.
                        if (inputObject.GetComponentInChildren<NodeWebViewInput>() != null)
                        {
                            if (AppConfig.IsCloudGaming == true)
                            {
                                TencentCloudGamingUDPController.IsWebViewSendMessage = true;
                                SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OnFocusInputField", "");
                            }
                            else
                            {
                                // Routes overlay typing, backspace, delete and close to the key
                                // helpers below; frame commands, key presses and native input stay
                                // null.
                                OpenInput(vuplexWebviewPluginAccessor, InputAction, null, null, BackSpaceAction, DeleteAction, CloseAction, null);
                            }
                        }
                    }
                    else
                    {
                        if (AppConfig.IsCloudGaming == true)
                        {
                            TencentCloudGamingUDPController.IsWebViewSendMessage = true;
                            SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OnFocusInputField", "");
                        }
                        else
                        {
                            OpenVRInput(vuplexWebviewPluginAccessor);
                        }
                    }

                    lastClickIsInput_ = true;

                    break;
                // The default case shares this path, so any unrecognised change closes the overlay
                // or sends OutOfFocusInputField.
                case FocusedInputFieldChangeType.LostFocus:
                default:
                    Debug.Log("[WebviewControl.FocusedInputFieldChanged] Focus not on input.");

                    if (AppConfig.IsCloudGaming == true)
                    {
                        TencentCloudGamingUDPController.IsWebViewSendMessage = false;
                        SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OutOfFocusInputField", "");
                    }
                    else
                    {
                        CloseInput(vuplexWebviewPluginAccessor);
                    }

                    lastClickIsInput_ = false;
                    break;
            }
        }

        /// <summary>
        /// Vuplex counterpart of the ZFBrowser onLoad handler: each URL change goes to
        /// HHIDCallback.
        /// </summary>
        private void UrlChanged(object sender, UrlChangedEventArgs args)
        {
            Debug.Log($"[WebviewControl.UrlChange] url : {args.Url}, type : {args.Type}");
            HHIDCallback(args.Url);
        }

        /// <summary>
        /// Records the borrower so that only the same accessor can close the overlay later; a null
        /// borrower or missing overlay makes this a no-op.
        /// </summary>
        public void OpenInput(VuplexWebviewController borrower, 
            System.Action<string> inputAct = null, 
            System.Action<ZenFulcrum.EmbeddedBrowser.BrowserNative.FrameCommand> sendFrameCommandAct = null, 
            System.Action<KeyCode, KeyAction> pressKeyAct = null, 
            System.Action backspaceAct = null, 
            System.Action deleteAct = null, 
            System.Action closeAct = null,
            System.Action<string> nativeAct = null,
            bool forWebView = false,
            bool noscanfield = false)
        {
            if (inputObject == null || borrower == null)
            {
                return;
            }
             
            inputBorrower = borrower;

            inputObject.GetComponentInChildren<NodeWebViewInput>()?.OpenWebViewInput(inputAct, sendFrameCommandAct, pressKeyAct, backspaceAct, deleteAct, closeAct, nativeAct, forWebView, noscanfield);
        }

        /// <summary>
        /// Places the VR keyboard in front of the user before activating it, and records the
        /// borrower the same way as OpenInput.
        /// </summary>
        public void OpenVRInput(VuplexWebviewController borrower)
        {
            if (inputObject == null || borrower == null)
            {
                return;
            }

            inputBorrower = borrower;

            SingletonMonoBehaviour<UI_Keyboard>.Instance.SetVRKeyboardFront();
            SingletonMonoBehaviour<UI_Keyboard>.Instance.Activate(null, true);
        }

        /// <summary>
        /// Compares references, so another accessor cannot close an overlay it did not open;
        /// inputBorrower itself is kept.
        /// </summary>
        public void CloseInput(VuplexWebviewController viewobj)
        {
            if (inputBorrower == viewobj)
            {
                inputObject.GetComponentInChildren<NodeWebViewInput>()?.CloseTextChatInput();
            }
        }

        /// <summary>
        /// Selects the field's existing text first, so the typed string replaces it. Each character
        /// is then sent as a key, with a newline sent as Enter: "ab\n" becomes "a", "b", "Enter". A
        /// '\r' is sent as its own character.
        /// </summary>
        public void InputAction(string input)
        {
            Webview.SelectAll();
            foreach(var inputed in input)
            {
                if(inputed.ToString() == "\n")
                {
                    //改行だったら、Enterをクリック
                    vuplexWebviewPluginAccessor.HandleKeyboardInput("Enter");
                }
                else
                {
                    vuplexWebviewPluginAccessor.HandleKeyboardInput(inputed.ToString());
                }
            }
        }

        /// <summary>
        /// Passes the key name through unchanged, for keys such as "Enter" that InputAction sends
        /// for a newline.
        /// </summary>
        public void InputSpecialKeyAction(string inputed)
        {
            vuplexWebviewPluginAccessor.HandleKeyboardInput(inputed);
        }

        public void BackSpaceAction()
        {
            vuplexWebviewPluginAccessor.HandleKeyboardInput("Backspace");
        }

        public void DeleteAction()
        {
            vuplexWebviewPluginAccessor.HandleKeyboardInput("Delete");
        }

        /// <summary>
        /// Has no body, so closing the overlay through its close callback triggers nothing here.
        /// </summary>
        public void CloseAction()
        {

        }
#endregion


        /// <summary>
        /// Does nothing when the object has no Canvas; otherwise sets the render mode and camera
        /// together.
        /// </summary>
        private void SetScreenSpace(GameObject obj, RenderMode render, Camera cam = null)
        {
            Canvas canvas = obj.GetComponent<Canvas>();
            if (!canvas)
            {
                return;
            }
            canvas.renderMode = render;
            canvas.worldCamera = cam;
        }

        /// <summary>
        /// Splits the query on '&amp;' and ';' and then on '='. Repeated keys are joined with
        /// commas, and values keep their percent-escapes. For "?a=1&amp;b=x=y&amp;a=2;c", a is
        /// "1,2", b is "x=y" and c is "".
        /// </summary>
        private static Dictionary<string, string> DecodeQueryParameters(Uri uri)
        {
            // A null Uri throws, and an empty query returns an empty dictionary, so HHIDCallback
            // finds no event key.
            if (uri == null)
                throw new ArgumentNullException("uri");
            if (uri.Query.Length == 0)
                return new Dictionary<string, string>();

            return uri.Query.TrimStart('?')
                            .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
                            .GroupBy(parts => parts[0],
                                     parts => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) :
                                              parts.Length > 1 ? parts[1] :
                                              "")
                            .ToDictionary(grouping => grouping.Key,
                                          grouping => string.Join(",", grouping));
        }
    }
}

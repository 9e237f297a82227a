/*
 * Switches every registered CanvasScaler between constant pixel size and screen-size scaling as
 * the window is resized on PC. The scale factor and the window-size thresholds are scaled by the
 * monitor width relative to 1920. Update compares the first camera's pixel size with the previous
 * size and re-evaluates every scaler only when it has changed, resizing the web view when its
 * canvas is affected. Under cloud gaming, CheckDevice switches between PC and smartphone handling
 * based on the deep-link device type.
 */
namespace Delta.Core.Utility
{
    using Delta.Device;
    using Delta.Ui.Common;
    using Delta.Webview;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class CanvasScaleManager : SingletonMonoBehaviour<CanvasScaleManager>
    {
        /// <summary>
        /// Reference width; CalcScale multiplies values by the monitor width divided by this.
        /// </summary>
        public const int DefaultResolutionWidth = 1920;
        public const int DefaultResolutionHeight = 1080;
        /// <summary>
        /// DefaultPixel works out to 96 / 25.4, about 3.78 pixels per millimetre.
        /// </summary>
        public const float OneInch = 25.4f;
        public const float DefaultDPI = 96f;
        public const float DefaultPixel = DefaultDPI / OneInch;
        /// <summary>
        /// Window-size thresholds at the reference width: below either one, canvases use
        /// ScaleWithScreenSize instead of a constant pixel size.
        /// </summary>
        public const float DefaultConvertValueWidth = 1150f;
        public const float DefaultConvertValueHeight = 648f;
        /// <summary>
        /// Base scale factor for ConstantPixelSize before monitor scaling.
        /// </summary>
        private const float UIScaleValue = 0.6f;

        /// <summary>
        /// The thresholds after monitor scaling, set by Initialize.
        /// </summary>
        private float convertValueWidth_;
        private float convertValueHeight_;

        /// <summary>
        /// Filled by CanvasScaleController; entries can become null once their objects are
        /// destroyed, and the loops skip those.
        /// </summary>
        public List<CanvasScaler> scalerList = new List<CanvasScaler>();
        private float scale_ = UIScaleValue;
        /// <summary>
        /// Last seen size; setting it to zero forces the next size check to re-evaluate every
        /// scaler.
        /// </summary>
        private Vector2 prevSize_ = Vector2.zero;
        /// <summary>
        /// None until Start reads the device type.
        /// </summary>
        private DeviceTypeManager.Device device_ = DeviceTypeManager.Device.None;

        /// <summary>
        /// Setupメソッド
        /// CanvasScaleManagerのオブジェクトを生成して設定する
        /// </summary>
        public static bool Setup()
        {
            // Creates a persistent GameObject carrying the manager.
            var instance = new GameObject("CanvasScaleManager");
            if (instance != null)
            {
                DontDestroyOnLoad(instance);
                instance.AddComponent<CanvasScaleManager>();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Start
        /// </summary>
        void Start()
        {
            this.device_ = SingletonMonoBehaviour<DeviceTypeManager>.Instance.device;
        }

        /// <summary>
        /// CalcScale
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        private float CalcScale(float scale)
        {
            // Uses the monitor resolution, not the window size. On a 2560-wide monitor the ratio
            // is 1.3333, giving a scale of 0.8 and thresholds of about 1533 by 864.
            float screen_par = (float)Screen.currentResolution.width / DefaultResolutionWidth;
            scale = scale * screen_par;
            return scale;
        }

        /// <summary>
        /// ScaleModeを初回設定
        /// </summary>
        void InitializeScaleMode()
        {
            // Acts only on the last scaler in the list, the newly registered one.
            Vector2 ab = new Vector2(Screen.width, Screen.height);

            // For a smartphone under cloud gaming, only the size is recorded and the scaler is
            // left unchanged.
            if (AppConfig.IsCloudGaming && SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.deviceType == UniversalDeepLinkManager.DeviceType.Smartphone)
            {
                prevSize_ = ab;
                return;
            }
            // With the 2560-wide example, a 1400x900 window is under the width threshold of about
            // 1533, so the canvas scales with the screen size in Expand match mode.
            if (ab.x < convertValueWidth_ || ab.y < convertValueHeight_)
            {
                scalerList[scalerList.Count - 1].uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                if (scalerList[scalerList.Count - 1].screenMatchMode != CanvasScaler.ScreenMatchMode.Expand)
                {
                    scalerList[scalerList.Count - 1].screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                }
            }
            else//class or App
            {
                // Otherwise the canvas uses a constant pixel size with the monitor-scaled factor.
                UpdateScale(scalerList.Count - 1);

                // The canvas with this name holds the web view, which is resized once it has been
                // laid out.
                if (this.scalerList[this.scalerList.Count - 1].gameObject.name == "IndicateAreaCanvas(Clone)")
                {
                    StartCoroutine(InitResize());
                }
            }

            prevSize_ = ab;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // The scale and thresholds must be computed before InitializeScaleMode reads them.
            // That call indexes the last list entry, so at least one scaler must have been added
            // first, as CanvasScaleController does.
            scale_ = CalcScale(UIScaleValue);
            convertValueWidth_ = CalcScale(DefaultConvertValueWidth);
            convertValueHeight_ = CalcScale(DefaultConvertValueHeight);
            InitializeScaleMode();
        }

        /// <summary>
        /// Update
        /// </summary>
        void Update()
        {
            // The device check runs first, so a switch to smartphone takes effect before the
            // PC-only resize handling.
            CheckDevice();

            if (this.device_ == DeviceTypeManager.Device.Pc)
            {
                ChangeScreenMode();
            }
        }

        void OnGUI()
        {
        }

        /// <summary>
        /// KeyChangeScale
        /// スケールをキー入力で変更するメソッド
        /// </summary>
        private void KeyChangeScale()
        {
            // Keys 1 to 4 set the shared scale_ to 0.7, 0.6, 0.5 or 0.4 without monitor scaling
            // and apply it to every scaler with a toast. Key 0 is checked separately and toggles
            // each scaler between ConstantPixelSize and ScaleWithScreenSize.
            for (int i = 0; i < scalerList.Count; i++)
            {
                if (scalerList[i] != null)
                {
                    if (Input.GetKeyDown(KeyCode.Alpha1))
                    {
                        scale_ = 0.7f;
                        UpdateScale(i);
                        ToastMessageManager.Instance.Show(string.Format("{0}:{1}", scalerList[i].uiScaleMode.ToString(), scale_));
                    }
                    else if (Input.GetKeyDown(KeyCode.Alpha2))
                    {
                        scale_ = UIScaleValue;
                        UpdateScale(i);
                        ToastMessageManager.Instance.Show(string.Format("{0}:{1}", scalerList[i].uiScaleMode.ToString(), scale_));
                    }
                    else if (Input.GetKeyDown(KeyCode.Alpha3))
                    {
                        scale_ = 0.5f;
                        UpdateScale(i);
                        ToastMessageManager.Instance.Show(string.Format("{0}:{1}", scalerList[i].uiScaleMode.ToString(), scale_));
                    }
                    else if (Input.GetKeyDown(KeyCode.Alpha4))
                    {
                        scale_ = 0.4f;
                        UpdateScale(i);
                        ToastMessageManager.Instance.Show(string.Format("{0}:{1}", scalerList[i].uiScaleMode.ToString(), scale_));
                    }
                    if (Input.GetKeyDown(KeyCode.Alpha0))
                    {
                        if (scalerList[i] != null)
                        {
                            if (scalerList[i].uiScaleMode == CanvasScaler.ScaleMode.ConstantPixelSize)
                            {
                                scalerList[i].uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                                ToastMessageManager.Instance.Show(scalerList[i].uiScaleMode.ToString());
                            }
                            else
                            {
                                scalerList[i].uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
                                ToastMessageManager.Instance.Show(string.Format("{0}:{1}", scalerList[i].uiScaleMode.ToString(), scale_));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UpdateScale
        /// </summary>
        /// <param name="no"></param>
        private void UpdateScale(int no)
        {
            // Switches the scaler to constant pixel size and applies the shared scale_.
            scalerList[no].uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            scalerList[no].scaleFactor = scale_;
        }

        /// <summary>
        /// ChangeScreenMode
        /// </summary>
        private void ChangeScreenMode()
        {
            // The size comes from Camera.allCameras[0], so nothing is done while there are no
            // cameras.
            if (Camera.allCamerasCount == 0)
            {
                return;
            }

            ControllWindowSize();
        }

        /// <summary>
        /// ウインドウサイズで、スケーリング方法を変更する
        /// </summary>
        private void ControllWindowSize()
        {
            // Uses the first camera's scaled pixel size; every scaler is re-evaluated only when
            // this differs from the previous frame.
            Vector2 ab = new Vector2(Camera.allCameras[0].scaledPixelWidth, Camera.allCameras[0].scaledPixelHeight);

            if (ab != prevSize_)
            {
                for (int i = 0; i < scalerList.Count; i++)
                {
                    if (scalerList[i] != null)
                    {
                        if (ab.x < convertValueWidth_ || ab.y < convertValueHeight_)
                        {
                            if (scalerList[i].uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
                            {
                                scalerList[i].uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                                if (scalerList[i].screenMatchMode != CanvasScaler.ScreenMatchMode.Expand)
                                {
                                    scalerList[i].screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                                }
                            }
                        }
                        else//class or App
                        {
                            // The factor is reapplied only when the mode changes, so a factor
                            // already in effect, such as one set by a key, is kept.
                            if (scalerList[i].uiScaleMode != CanvasScaler.ScaleMode.ConstantPixelSize)
                            {
                                UpdateScale(i);
                            }

                            // The web view is resized after each size change while its canvas is
                            // at constant pixel size.
                            if (this.scalerList[i].gameObject.name == "IndicateAreaCanvas(Clone)")
                            {
                                StartCoroutine(WebViewResize());
                            }
                        }
                    }
                }
            }
            // Recorded on every frame, changed or not.
            prevSize_ = ab;
        }

        /// <summary>
        /// WebViewReize
        /// WebViewのリサイズ処理
        /// </summary>
        private IEnumerator WebViewResize()
        {
            // Waits one frame first. par is the screen width divided by 1150, so a 2300-wide
            // screen gives 2 and a 1600x900 web view is resized to 800x450.
            yield return null;
            if (WebviewControl.HasInstance)
            {
                float par = (float)Screen.width / DefaultConvertValueWidth;
                Vector2 size = new Vector2(WebviewControl.Instance.GetWidthHeight().x / par, WebviewControl.Instance.GetWidthHeight().y / par);
                WebviewControl.Instance.ZFBrowserResize(size.x, size.y);
            }
        }

        /// <summary>
        /// InitResize
        /// 初期設定リサイズ処理
        /// </summary>
        private IEnumerator InitResize()
        {
            // Does nothing if there is no web view instance.
            if (WebviewControl.HasInstance)
            {
                // Waits until the web view reports a width of at least the scaled threshold width, meaning it
                // has been laid out; par is then computed from the screen width.
                yield return new WaitUntil(() => WebviewControl.Instance.GetWidthHeight().x >= convertValueWidth_);
                float par = (float)Screen.width / DefaultConvertValueWidth;

                // The web view's size is divided by par, just as in WebViewResize.
                Vector2 size = new Vector2(WebviewControl.Instance.GetWidthHeight().x / par, WebviewControl.Instance.GetWidthHeight().y / par);
                WebviewControl.Instance.ZFBrowserResize(size.x, size.y);
            }
        }

        /// <summary>
        /// デバイスをチェック
        /// </summary>
        void CheckDevice()
        {
            // Acts only under cloud gaming. Switching to smartphone sets every scaler to
            // ScaleWithScreenSize and stops Update's PC resize handling. Switching back to PC
            // zeroes prevSize_ so the next frame re-evaluates every scaler.
            if (!AppConfig.IsCloudGaming)
            {
                return;
            }

            if (device_ == DeviceTypeManager.Device.Pc)
            {
                if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.deviceType == UniversalDeepLinkManager.DeviceType.Smartphone)
                {
                    device_ = DeviceTypeManager.Device.Smartphone;
                    for (int i = 0; i < scalerList.Count; i++)
                    {
                        if (scalerList[i] != null)
                        {
                            scalerList[i].uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                        }
                    }
                }
            }
            else
            {
                if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.deviceType != UniversalDeepLinkManager.DeviceType.Smartphone)
                {
                    device_ = DeviceTypeManager.Device.Pc;
                    this.prevSize_ = Vector2.zero;
                }
            }
        }
    }
}

/*
 * Captures one monitor or one window through the SL.Screen_Capture library and turns each captured
 * frame into Unity textures for a preview object and for the cast controller. Initialize builds a
 * ScreenCaptureManager whose frame and mouse callbacks copy raw BGRA bytes into two CaptureInfo
 * buffers and raise a changed flag, all under castController_.locker. Update, under the same lock,
 * loads those bytes into textures, draws the cursor image onto the frame when it fits inside it,
 * and copies the result into the preview texture and the cast TextureInfo. The phase field moves
 * None, Initializing, Running, then through Finalizing back to None on Destroy. PreviewInfo,
 * TextureInfo and TextureUtils hold the display objects, the pinned pixel copy and the pixel
 * helpers this flow uses.
 */
using Delta.Core.Def;
using DeltaConfig.Def;
using DeltaConfig;
using static SL.Screen_Capture;
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

namespace ImageDistribution
{
    public class MonitorScreenController : MonoBehaviour
    {
        /// <summary>
        /// True between a successful Initialize and Destroy; Initialize returns at once while it is
        /// set, so a second call cannot replace a running capture.
        /// </summary>
        public bool initialized { get { return initialized_; } }
        bool initialized_           = false;

        Phase phase_                = Phase.None;
        public Phase phase { get { return phase_; } }

        ScreenCaptureManager screenCaptureManager_  = null;
        /// <summary>
        /// Latest mouse record from the mouse callback; Update reads its Position to place the
        /// cursor image on the frame.
        /// </summary>
        MousePoint scMousePoint_                    = null;

        /// <summary>
        /// Raised by the mouse callback when the cursor position differs from the previous record.
        /// </summary>
        bool updateMousePoint_                      = false;

        /// <summary>
        /// Receives frames for both monitor and window captures; captureInfoMouse_ receives the
        /// cursor image.
        /// </summary>
        CaptureInfo captureInfoMonitor_             = null;
        CaptureInfo captureInfoMouse_               = null;

        /// <summary>
        /// Set by whichever Create method built the manager; the frame callbacks compare it so that
        /// only the matching capture kind writes frames.
        /// </summary>
        CaptureType captureType_                    = CaptureType.None;

        ScreenCaptureInfo selectedScreenCaptureInfo_    = null;

        CastController castController_                  = null;

        PreviewInfo previewInfo_                        = new PreviewInfo();

        /// <summary>
        /// Remembered full-screen target, so SetFullScreenViewObject can be called again with no
        /// argument and reuse it.
        /// </summary>
        GameObject fullScreenViewObject_                = null;
        void Start()
        {
        }

        /// <summary>
        /// With an argument it stores the object; with none it falls back to the stored one, and
        /// stops if neither exists. It reads captureInfoMonitor_, which is only set between
        /// Initialize and Destroy, and it shows previewInfo_.viewObjectTexture, so the preview
        /// texture must already have been created by CreateTexture.
        /// </summary>
        public void SetFullScreenViewObject(GameObject fullScreenViewObject = null)
        {
            if (fullScreenViewObject != null)   {   fullScreenViewObject_ = fullScreenViewObject;   }
            else                                {   fullScreenViewObject  = fullScreenViewObject_;  }
            if (fullScreenViewObject == null) { return; }

            if (captureInfoMonitor_.scImage == null) { return; }

            var width  = captureInfoMonitor_.scImage.Bounds.width;
            var height = captureInfoMonitor_.scImage.Bounds.height;

            // The y scale is forced negative, mirroring the image vertically whatever the object's
            // scale sign was before.
            bool flipAxis = true;
            var originalLocalScale = fullScreenViewObject.transform.localScale;
            originalLocalScale.y = flipAxis ? Mathf.Abs(originalLocalScale.y) * -1f : Mathf.Abs(originalLocalScale.y);
            fullScreenViewObject.transform.localScale = originalLocalScale;

            var image = fullScreenViewObject.GetComponent<UnityEngine.UI.Image>();
            if (image != null) 
            {
                // The sprite rectangle uses the capture size, which matches the preview texture
                // because CreateTexture sizes that texture from the same capture image.
                image.sprite = Sprite.Create(previewInfo_.viewObjectTexture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            }

            var aspectRatioFitter = fullScreenViewObject.GetComponent<UnityEngine.UI.AspectRatioFitter>();
            if (aspectRatioFitter != null)
            {
                // FitInParent with the capture's aspect keeps the whole frame visible; for example
                // 1920x1080 gives a ratio of about 1.78.
                aspectRatioFitter.aspectMode    = UnityEngine.UI.AspectRatioFitter.AspectMode.FitInParent;
                aspectRatioFitter.aspectRatio   = (float)width / (float)height;    
            }
        }

        public void CloseFullScreenViewObject()
        {
            fullScreenViewObject_ = null;
        }

        /// <summary>
        /// Does nothing if already initialized, if the info is null, or if it names neither a
        /// monitor nor a window. When both are set, the monitor wins. Capture starts right away,
        /// and the phase is left at Initializing so the next Update turns encoding on.
        /// </summary>
        public void Initialize(ScreenCaptureInfo selectedScreenCaptureInfo)
        {
            if (initialized_ == true) { return; }

            if (selectedScreenCaptureInfo == null) { return; }
            if (selectedScreenCaptureInfo.IsEnabled == false) { return; }


            phase_ = Phase.Initializing;

            castController_ = Delta.Core.Utility.SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController;

            fullScreenViewObject_ = null;

            selectedScreenCaptureInfo_ = selectedScreenCaptureInfo;

            if (selectedScreenCaptureInfo_.monitor != null)
            {
                // Capture starts here, before the CaptureInfo buffers below exist; GetImage
                // ignores a null CaptureInfo, so any frame that arrives in between is dropped.
                screenCaptureManager_ = CreateScreenCaptureManagerMonitorType();
            }
            else if (selectedScreenCaptureInfo_.window != null)
            {
                screenCaptureManager_ = CreateScreenCaptureManagerWindowType();
            }

            captureInfoMonitor_ = new CaptureInfo();
            captureInfoMouse_   = new CaptureInfo();


            initialized_ = true;

            
        }

        /// <summary>
        /// Holds ImageDistributionManager.locker while tearing down, and only acts when
        /// initialized. The capture manager is disposed before the buffers are cleared, and the
        /// phase returns to None so Update stops working on frames.
        /// </summary>
        public void Destroy()
        {

            lock (ImageDistributionManager.locker)
            {
                if (initialized_ == true)
                {
                    phase_ = Phase.Finalizing;

                    selectedScreenCaptureInfo_ = null;

                    if (screenCaptureManager_ != null)
                    {
                        screenCaptureManager_.Dispose();
                        screenCaptureManager_ = null;
                    }

                    captureInfoMonitor_ = null;
                    captureInfoMouse_   = null;

                    phase_ = Phase.None;

                    initialized_ = false;
                }
            }
            
        }

        /// <summary>
        /// Stops capturing when the application quits.
        /// </summary>
        void OnApplicationQuit()
        {
            Destroy();
        }

        /// <summary>
        /// Builds and starts a monitor capture. The monitor callback returns one monitor: the
        /// selected one, refreshed from a new GetMonitors list by matching Id, so its name, size
        /// and offsets are current. When no match is found, the old record is kept. Once the
        /// selection is cleared by Destroy, it returns an empty array.
        /// </summary>
        ScreenCaptureManager CreateScreenCaptureManagerMonitorType()
        {
            captureType_ = CaptureType.Monitor;

            var captureConfiguration = CaptureConfiguration.CreateCaptureConfiguration(
                new MonitorCallback(() =>
                {
                    // The field is copied to a local so a concurrent Destroy that nulls it cannot
                    // change the value mid-callback.
                    var selectedInfo = selectedScreenCaptureInfo_;
                    if (selectedInfo != null)
                    {
                        var monitors = GetMonitors();
                        for (int i = 0; i < monitors.Length; i++)
                        {
                            if (monitors[i].Id == selectedInfo.monitor.Id)
                            {
                                selectedInfo.monitor = monitors[i];
                                break;
                            }
                        }

                        var nMonitors = new Monitor[] { selectedInfo.monitor };
                        Debug.Log(string.Format("Monitors Name={0} : Size={1},{2}", selectedInfo.monitor.Name, selectedInfo.monitor.Width, selectedInfo.monitor.Height));

                        return (nMonitors);
                    }
                    else
                    {
                        return (new Monitor[0]);
                    }
                }));

            // Both callbacks must be registered on the configuration before start_capturing;
            // frames go to ImageMonitorCallback and cursor updates to ImageMousePointCallback.
            onNewFrame(captureConfiguration, ImageMonitorCallback);
            onMouseChanged(captureConfiguration, ImageMousePointCallback);

            ScreenCaptureManager screenCaptureManager = start_capturing(captureConfiguration);
            // Frame and mouse intervals are both set to 1 as soon as capture starts.
            screenCaptureManager.setFrameChangeInterval(1);
            screenCaptureManager.setMouseChangeInterval(1);


            return (screenCaptureManager);
        }

        /// <summary>
        /// Same as the monitor variant but for a window, matched by Handle against a new GetWindows
        /// list so the stored window record is refreshed. Frames go to ImageWindowCallback.
        /// </summary>
        ScreenCaptureManager CreateScreenCaptureManagerWindowType()
        {
            captureType_ = CaptureType.Window;

            var captureConfiguration = CaptureConfiguration.CreateCaptureConfiguration(
                new WindowCallback(() =>
                {
                    var selectedInfo = selectedScreenCaptureInfo_;
                    if (selectedInfo != null)
                    {
                        var windows = GetWindows();
                        for (int i = 0; i < windows.Length; i++)
                        {
                            if (windows[i].Handle == selectedInfo.window.Handle)
                            {
                                selectedInfo.window = windows[i];
                                break;
                            }
                        }

                        var nWindow = new Window[] { selectedInfo.window };
                        Debug.Log(string.Format("Window Name={0} : Size={1},{2}", selectedInfo.window.Name, selectedInfo.window.Size.x, selectedInfo.window.Size.y));

                        return (nWindow);
                    }
                    else
                    {
                        return (new Window[0]);
                    }
                }));

            onNewFrame(captureConfiguration, ImageWindowCallback);
            onMouseChanged(captureConfiguration, ImageMousePointCallback);

            ScreenCaptureManager screenCaptureManager = start_capturing(captureConfiguration);
            screenCaptureManager.setFrameChangeInterval(1);
            screenCaptureManager.setMouseChangeInterval(1);

            return (screenCaptureManager);
        }

        /// <summary>
        /// Copies a captured image into a CaptureInfo under castController_.locker, which Update
        /// also holds while reading. The buffer is width * height * 4 bytes, one BGRA pixel per 4
        /// bytes, so 1920x1080 gives 8,294,400 bytes. When the size changes, the buffer is
        /// reallocated and the texture dropped, and Update then rebuilds the texture at the new
        /// size. The changed flag is what tells Update there is new data.
        /// </summary>
        void GetImage(CaptureInfo captureInfo, SL.Screen_Capture.Image img)
        {
            if (captureInfo == null) { return; }
            lock (castController_.locker)
            {
                if (img != null)
                {
                    captureInfo.scImage = img;

                    var bytesLen = img.Bounds.width * img.Bounds.height * 4;
                    if (captureInfo.scBytes.Length != bytesLen)
                    {
                        captureInfo.scBytes = new byte[bytesLen];
                        captureInfo.scTexture = null;
                    }

                    // img.Data points to native memory; Marshal.Copy moves exactly the buffer's
                    // length out of it into the managed array.
                    Marshal.Copy(img.Data, captureInfo.scBytes, 0, captureInfo.scBytes.Length);

                    captureInfo.scDataChanged = true;
                }
            }
        }

        /// <summary>
        /// Monitor frame callback; any exception is logged here so it never reaches the capture
        /// library.
        /// </summary>
        void ImageMonitorCallback(SL.Screen_Capture.Image img, Monitor monitor)
        {
            try
            {
                if (captureType_ == CaptureType.Monitor)
                {
                    GetImage(captureInfoMonitor_, img);
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Window frame callback; it also records the window's current position, which Update uses
        /// as the offset when placing the cursor.
        /// </summary>
        void ImageWindowCallback(SL.Screen_Capture.Image img, Window window)
        {
            try
            {
                if (captureType_ == CaptureType.Window && selectedScreenCaptureInfo_ != null)
                {
                    selectedScreenCaptureInfo_.window.Position = window.Position;

                    GetImage(captureInfoMonitor_, img);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Records the latest mouse point and copies its cursor image into captureInfoMouse_. The
        /// position is compared to the previous record before that record is replaced.
        /// </summary>
        void ImageMousePointCallback(SL.Screen_Capture.Image img, MousePoint mousePoint)
        {
            try
            {
                if (scMousePoint_ == null || scMousePoint_.Position != mousePoint.Position)
                {
                    updateMousePoint_ = true;
                }

                scMousePoint_ = mousePoint;

                GetImage(captureInfoMouse_, img);

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs from Update when the first frame arrives or the frame size changes. It sizes the
        /// preview object and preview texture to the capture, then gives the cast controller a new
        /// BGRA32 texture of the same size. It reads captureInfoMonitor_.scImage, so it needs at
        /// least one captured frame.
        /// </summary>
        public void CreateTexture()
        {

            var Width = captureInfoMonitor_.scImage.Bounds.width;
            var Height = captureInfoMonitor_.scImage.Bounds.height;

            var flipAxis = true;


            if (previewInfo_.viewObject != null)
            {
                // Starts from the scale saved when the view object was assigned, so repeated calls
                // do not stack flips or resizes.
                var originalLocalScale = previewInfo_.originalLocalScale;
                originalLocalScale.y = flipAxis ? Mathf.Abs(previewInfo_.originalLocalScale.y) * -1f : Mathf.Abs(previewInfo_.originalLocalScale.y);
                previewInfo_.viewObject.transform.localScale = originalLocalScale;

                Delta.Core.Utility.SingletonMonoBehaviour<ImageDistributionManager>.Instance.FlipShareCameraPlayerMenu(previewInfo_.viewObject, flipAxis);
                // Creates the preview texture at the full capture size; Update later copies every
                // frame into it pixel for pixel.
                previewInfo_.CreateViewObjectTexture(Width, Height);

                if (previewInfo_.viewObject.GetComponent<UnityEngine.UI.Image>() != null)
                {
                    var aspectRatioFitter = previewInfo_.viewObject.GetComponent<UnityEngine.UI.AspectRatioFitter>();
                    if (aspectRatioFitter != null)
                    {
                        // For a UI Image the height stays fixed and the width follows the capture
                        // aspect.
                        aspectRatioFitter.aspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.HeightControlsWidth;
                        aspectRatioFitter.aspectRatio = (float)Width / (float)Height;
                    }
                }
                else if (previewInfo_.viewObject.GetComponent<MeshRenderer>() != null)
                {
                    // For a mesh the object's own x/y aspect is compared with the capture's
                    // aspect, and only one axis is changed. For example, scale (16, 9) gives 1.78.
                    // A 1280x1024 capture gives 1.25, so x becomes 9 * 1.25 = 11.25 and y stays at
                    // the flipped -9.
                    var ratio1 = Mathf.Abs(previewInfo_.originalLocalScale.x / previewInfo_.originalLocalScale.y);

                    var textureRatio1 = (float)Width / (float)Height;
                    var textureRatio2 = (float)Height / (float)Width;


                    var localScale = previewInfo_.originalLocalScale;
                    if (ratio1 >= textureRatio1)
                    {
                        // originalLocalScale here is the flipped copy made above, so y keeps its
                        // negative sign in this branch.
                        localScale.x = Mathf.Abs(originalLocalScale.y) * textureRatio1;
                        localScale.y = originalLocalScale.y;

                        previewInfo_.viewObject.transform.localScale = localScale;
                    }
                    else
                    {
                        // The object is narrower than the capture, so x stays and y shrinks. For
                        // example, scale (4, 3) with a 1920x1080 capture gives y = -(4 * 1080 /
                        // 1920) = -2.25.
                        localScale.y = flipAxis ? Mathf.Abs(originalLocalScale.x * textureRatio2) * -1f : Mathf.Abs(originalLocalScale.x * textureRatio2);


                        previewInfo_.viewObject.transform.localScale = localScale;
                    }
                }
            }

            Texture2D texture = new Texture2D(Width, Height, TextureFormat.BGRA32, false);

            // SetTexture pins a pixel copy of this texture for the cast controller, and
            // viewingTextureSize records its size.
            Delta.Core.Utility.SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.textureInfo.SetTexture(texture);
            Delta.Core.Utility.SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.viewingTextureSize = new Vector2Int(texture.width, texture.height);
        }


        /// <summary>
        /// Reused for each frame's pixel copy, which goes into both the preview texture and the
        /// cast texture.
        /// </summary>
        Color32[] pixels_ = null;

        /// <summary>
        /// In Initializing it enables encoding and moves to Running, so capture-to-encode starts
        /// one frame after Initialize. In Running it works under castController_.locker so the
        /// callbacks cannot replace buffers midway. Cursor bytes are loaded and mirrored
        /// horizontally. Monitor bytes are loaded into the frame texture, the cursor is drawn onto
        /// it, and the result is copied to the preview texture and the cast texture. Exceptions are
        /// logged and the next frame tries again.
        /// </summary>
        void Update()
        {
            if (phase_ == Phase.Initializing)
            {
                Delta.Core.Utility.SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.encodeEnabled = true;

                phase_ = Phase.Running;
            }
            else if (phase_ == Phase.Running)
            {
                // Destroy nulls both buffers, so these checks stop work right after a teardown.
                if(captureInfoMonitor_ == null) { return; }

                if (captureInfoMouse_ == null) { return; }

                try
                {
                    lock (castController_.locker)
                    {
                        if (captureInfoMouse_.scDataChanged)
                        {
                            captureInfoMouse_.scDataChanged = false;


                            if (captureInfoMouse_.scTexture == null)
                            {
                                captureInfoMouse_.scTexture = new Texture2D(captureInfoMouse_.scImage.Bounds.width,
                                                                            captureInfoMouse_.scImage.Bounds.height,
                                                                            TextureFormat.BGRA32, false);
                            }

                            try
                            {
                                captureInfoMouse_.scTexture.LoadRawTextureData(captureInfoMouse_.scBytes);
                                captureInfoMouse_.scTexture.Apply();

                                // FlipH mirrors each row of the cursor image in place after
                                // loading and Apply.
                                TextureUtils.FlipH(captureInfoMouse_.scTexture);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }


                        if (captureInfoMonitor_.scDataChanged)
                        {
                            captureInfoMonitor_.scDataChanged = false;

                            // A null texture means this is the first frame or the size changed, as
                            // GetImage drops the texture on resize. All size-dependent objects are
                            // rebuilt here, and the encoder is recreated last so it picks up the
                            // new size.
                            if (captureInfoMonitor_.scTexture == null)
                            {
                                captureInfoMonitor_.scTexture = new Texture2D(  captureInfoMonitor_.scImage.Bounds.width, 
                                                                                captureInfoMonitor_.scImage.Bounds.height, 
                                                                                TextureFormat.BGRA32, false);
                                CreateTexture();

                                if (Delta.Ui.GameMenu.ShareContent.ShareContentManager.Instance.IsShareCameraFullScreen)
                                {
                                    SetFullScreenViewObject();
                                }

                                Delta.Core.Utility.SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.RecreateEncoder();

                            }
                        }

                        // The frame bytes are loaded on every Update once the texture exists,
                        // whether or not the changed flag was set.
                        if (captureInfoMonitor_.scTexture != null)
                        {
                            captureInfoMonitor_.scTexture.LoadRawTextureData(captureInfoMonitor_.scBytes);
                            captureInfoMonitor_.scTexture.Apply();

                            if (captureInfoMouse_.scTexture != null)
                            {
                                // MonitorのオフセットX
                                //   キャプチャオブジェクトがモニターの場合はモニター分のオフセットを足す
                                int scTextureOffsetX = 0;
                                int scTextureOffsetY = 0;
                                // The cursor position is in desktop coordinates, so the capture's
                                // origin is subtracted: the monitor's offset for a monitor, the
                                // window's last reported position for a window.
                                if (captureType_ == CaptureType.Monitor)
                                {
                                    scTextureOffsetX = selectedScreenCaptureInfo_.monitor.OffsetX;
                                    scTextureOffsetY = selectedScreenCaptureInfo_.monitor.OffsetY;
                                }
                                else if (captureType_ == CaptureType.Window)
                                {
                                    scTextureOffsetX = selectedScreenCaptureInfo_.window.Position.x;
                                    scTextureOffsetY = selectedScreenCaptureInfo_.window.Position.y;
                                }

                                // desX and desY start as the raw position and are only made
                                // relative when the cursor fits inside the frame.
                                int desX = scMousePoint_.Position.x;
                                int desY = scMousePoint_.Position.y;

                                int minX = scMousePoint_.Position.x;
                                int minY = scMousePoint_.Position.y;
                                int maxX = scMousePoint_.Position.x + captureInfoMouse_.scTexture.width;
                                int maxY = scMousePoint_.Position.y + captureInfoMouse_.scTexture.height;

                                // screenTexSize (マウスカーソル画像) がcaptureInfoMonitor_.scTextureにオーバーラップした場合のみ、マウスカーソルを描画する
                                // (ウィンドウのキャプチャサイズに比べると、マウスカーソルが小さいので、マウスカーソルが画面外にいる場合はキャプチャを行わない)
                                if ( scTextureOffsetX <= minX && scTextureOffsetY <= minY && 
                                     maxX < scTextureOffsetX + captureInfoMonitor_.scTexture.width && 
                                     maxY < scTextureOffsetY + captureInfoMonitor_.scTexture.height )
                                {
                                    // Example: monitor offset (1920, 0) with a 1920x1080 frame and
                                    // a 32x32 cursor at (2000, 500). 2032 < 3840 and 532 < 1080,
                                    // so the cursor is drawn at (80, 500).
                                    desX = scMousePoint_.Position.x - scTextureOffsetX;
                                    desY = scMousePoint_.Position.y - scTextureOffsetY;

                                    TextureUtils.SetPixels(captureInfoMouse_.scTexture, captureInfoMonitor_.scTexture, desX, desY);
                                }
                            }

                            if (previewInfo_.viewObjectTexture != null)
                            {
                                // SetPixel writes to the CPU-side pixels, so this GetPixels32 read
                                // already includes the cursor drawn above.
                                pixels_ = captureInfoMonitor_.scTexture.GetPixels32();
                                previewInfo_.viewObjectTexture.SetPixels32(pixels_);
                                previewInfo_.viewObjectTexture.Apply();

                                var textureInfo = Delta.Core.Utility.SingletonMonoBehaviour<ImageDistributionManager>.Instance.castController.textureInfo;
                                if (textureInfo.texture != null)
                                {
                                    textureInfo.texture.SetPixels32(pixels_);
                                    textureInfo.texture.Apply();
                                    // UpdateTexture re-reads and re-pins the pixels, so the cast
                                    // controller's colorPtr changes on every frame.
                                    textureInfo.UpdateTexture();
                                }
                            }
                        }
                    }


                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }


        /// <summary>
        /// Assigning through the viewObject property also saves the object's current scale, which
        /// CreateTexture uses as its base.
        /// </summary>
        public void SetSrcViewObject(GameObject viewObject)
        {
            previewInfo_.viewObject = viewObject;
        }

        /// <summary>
        /// Calls UnityEngine.Object.Destroy on the GameObject; the parameterless Destroy above is a
        /// different overload that stops capture.
        /// </summary>
        public void DestroySrcViewObject()
        {
            if (previewInfo_.viewObject != null)
            {
                Destroy(previewInfo_.viewObject);
                previewInfo_.viewObject = null;
            }
        }

        /// <summary>
        /// Fills the preview texture with one color; does nothing before CreateTexture has made it.
        /// </summary>
        public void SetPixelFull(Color color)
        {
            if (previewInfo_.viewObjectTexture != null)
            {
                TextureUtils.SetPixelFull(previewInfo_.viewObjectTexture, color);
            }
        }

        public enum Phase
        {
            None,
            Initializing,
            Running,
            Finalizing,
        }

        /// <summary>
        /// One capture stream shared between a capture callback and Update. scBytes starts empty,
        /// so the first frame always allocates a buffer. A null scTexture tells Update to build a
        /// new texture at the image size.
        /// </summary>
        class CaptureInfo
        {
            public SL.Screen_Capture.Image scImage;
            public byte[] scBytes   = { };
            public Texture2D scTexture;
            public bool scDataChanged;
        }

        /// <summary>
        /// The selection passed to Initialize: a monitor or a window, at least one of which must be
        /// set for IsEnabled to be true.
        /// </summary>
        public class ScreenCaptureInfo
        {
            public Monitor monitor;
            public Window window;
            public int bitrate;

            public bool IsEnabled { get { return monitor != null || window != null; } }
        }

        enum CaptureType
        {
            None,
            Monitor,
            Window,
        }
    }

    /// <summary>
    /// Holds the preview target and the textures made for it. The viewObject setter records the
    /// object's scale at assignment and records zero when it is set to null.
    /// </summary>
    public class PreviewInfo
    {
        /// <summary>
        /// Target size for the shrink texture: the shorter axis ends up at one of these values.
        /// </summary>
        public const int CastTextureSizeW   = 320;
        public const int CastTextureSizeH   = 240;

        public GameObject viewFrame = null;
        GameObject viewObject_      = null;
        public GameObject viewObject
        {
            get { return viewObject_; } 
            set 
            {
                viewObject_         = value;
                originalLocalScale  = viewObject_ != null ? viewObject_.transform.localScale : Vector3.zero;
            }
        }

        public UnityEngine.UI.Image viewObjectImage = null;

        public MeshRenderer viewObjectMeshRenderer  = null;

        public Texture2D viewObjectTexture          = null;

        public Texture2D shrinkTexture              = null;
        public int shrinkTextureWidth               = 0;
        public int shrinkTextureHeight              = 0;

        public WebCamImage webCamImage              = null;

        public Vector3 originalLocalScale = Vector3.zero;

        /// <summary>
        /// Clearing viewObject through its property also resets originalLocalScale to zero.
        /// </summary>
        public void Reset()
        {
            viewFrame                   = null;
            viewObject                  = null;
            viewObjectImage             = null;
            viewObjectTexture           = null;
            shrinkTexture               = null;
            shrinkTextureWidth          = 0;
            shrinkTextureHeight         = 0;
            webCamImage                 = null;
        }

        /// <summary>
        /// Makes an RGBA32 texture of the given size, fills it black, and shows it through a UI
        /// Image, taken from webCamImage when set and from viewObject otherwise, and through a
        /// MeshRenderer when viewObject has one. It calls GetComponent on viewObject, so viewObject
        /// must be set.
        /// </summary>
        public void CreateViewObjectTexture(int textureWidth, int textureHeight)
        {
            viewObjectTexture   = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
            TextureUtils.SetPixelFull(viewObjectTexture, Color.black);

            if (webCamImage != null)
            {
                viewObjectImage = webCamImage.image;
            }
            else
            {
                viewObjectImage = viewObject.GetComponent<UnityEngine.UI.Image>();

            }

            if (viewObjectImage != null)
            {
                viewObjectImage.sprite = Sprite.Create(viewObjectTexture, new Rect(0, 0, textureWidth, textureHeight), new Vector2(0.5f, 0.5f));
            }


            viewObjectMeshRenderer = viewObject.GetComponent<MeshRenderer>();
            if (viewObjectMeshRenderer != null)
            {
                // A new material with the renderer's shader is assigned, so the new texture only
                // goes on this renderer's material.
                Material viewMaterial = new Material(viewObjectMeshRenderer.material.shader);
                viewMaterial.SetTexture("_MainTex", viewObjectTexture);

                viewObjectMeshRenderer.material = viewMaterial;
            }
        }

        /// <summary>
        /// Picks a size that keeps the source aspect. Landscape keeps height 240 and scales the
        /// width, so 1920x1080 gives (int)(1920 * 240 / 1080) = 426. Otherwise the width stays 320
        /// and the height scales, so 1080x1920 gives 568 and a square source gives 320x320. The
        /// locals shadow the fields, which are then set through this.
        /// </summary>
        public void CreateShrinkTexture(int textureWidth, int textureHeight)
        {
            var shrinkTextureWidth = CastTextureSizeW;
            var shrinkTextureHeight = CastTextureSizeH;

            if (textureWidth > textureHeight)
            {
                float scale = (float)shrinkTextureHeight / textureHeight;
                int scaleShrinkTextureWidth = (int)(textureWidth * scale);
                shrinkTextureWidth = scaleShrinkTextureWidth;
            }
            else
            {
                float scale = (float)shrinkTextureWidth / textureWidth;
                int scaleShrinkTextureHeigh = (int)(textureHeight * scale);
                shrinkTextureHeight = scaleShrinkTextureHeigh;
            }

            this.shrinkTextureWidth = shrinkTextureWidth;
            this.shrinkTextureHeight = shrinkTextureHeight;

            shrinkTexture = new Texture2D(shrinkTextureWidth, shrinkTextureHeight, TextureFormat.BGRA32, false);
        }
    }

    /// <summary>
    /// Holds a pinned copy of a texture's pixels, so colorPtr stays a fixed address until the
    /// handle is freed. Each SetTexture or UpdateTexture frees the old handle first, so only one
    /// array is pinned at a time.
    /// </summary>
    public class TextureInfo
    {
        public Color32[] color      = null;
        public GCHandle colorHandle;
        public IntPtr colorPtr      = IntPtr.Zero;

        public Texture2D texture    = null;
        public int textureWidth     = 0;
        public int textureHeight    = 0;

        /// <summary>
        /// Frees the pin and clears every field, so IsEnabled and IsCompletedSetTexture both return
        /// false afterwards.
        /// </summary>
        public void Destroy()
        {
            if (colorHandle.IsAllocated)
            {
                colorHandle.Free();
            }

            color   = null;

            colorPtr = IntPtr.Zero;

            texture         = null;
            textureWidth    = 0;
            textureHeight   = 0;
        }

        /// <summary>
        /// Ready for pointer use: a pinned address and a positive size.
        /// </summary>
        public bool IsEnabled()
        {
            return (colorPtr != IntPtr.Zero && 0 < textureWidth && 0 < textureHeight);
        }

        /// <summary>
        /// Stores the texture, pins a copy of its pixels and records its size; a null texture
        /// leaves everything as it was.
        /// </summary>
        public void SetTexture(Texture2D texture)
        {
            if (texture != null)
            {
                if (colorHandle.IsAllocated)
                {
                    colorHandle.Free();
                }

                this.texture    = texture;
                color           = texture.GetPixels32();

                colorHandle     = GCHandle.Alloc(color, GCHandleType.Pinned);
                colorPtr        = colorHandle.AddrOfPinnedObject();

                textureWidth    = texture.width;
                textureHeight   = texture.height;
            }
        }

        /// <summary>
        /// Reads the texture's pixels into a new array and pins it. The address differs after each
        /// call, so colorPtr must be read again after every update.
        /// </summary>
        public void UpdateTexture()
        {
            if (texture != null)
            {
                if (colorHandle.IsAllocated)
                {
                    colorHandle.Free();
                }

                color = texture.GetPixels32();

                colorHandle = GCHandle.Alloc(color, GCHandleType.Pinned);
                colorPtr = colorHandle.AddrOfPinnedObject();
            }
        }

        /// <summary>
        /// Checks the texture and size only, not the pinned pointer.
        /// </summary>
        public bool IsCompletedSetTexture()
        {
            return (texture != null && textureWidth > 0 && textureHeight > 0);
        }
    }

    /// <summary>
    /// Static pixel helpers. Scale stores w1, w2, ratioX and ratioY in static fields for
    /// BilinearScale to read, so calls to Scale must not overlap.
    /// </summary>
    public class TextureUtils
    {
        private static int w1;
        private static float ratioX;
        private static float ratioY;
        private static int w2;

        /// <summary>
        /// Swaps row z with row height-1-z for the top half of the rows; an odd middle row stays in
        /// place.
        /// </summary>
        public static void FlipV(Texture2D texture)
        {

            int texWidth = texture.width;
            int texHeight = texture.height;

            Color32[] texPixels = texture.GetPixels32();
            
            for (int z = 0; z < texHeight / 2; z++)
            {
                int start = z * texWidth;
                int end = (texHeight - z - 1) * texWidth;

                for (int x = 0; x < texWidth; x++)
                {
                    Color32 c = texPixels[start + x];
                    texPixels[start + x] = texPixels[end + x];
                    texPixels[end + x] = c;
                }
            }
     
            texture.SetPixels32(texPixels);
            texture.Apply();
        }

        /// <summary>
        /// Swaps column x with column width-1-x in each row, mirroring the image left to right.
        /// </summary>
        public static void FlipH(Texture2D texture)
        {
            int texWidth = texture.width;
            int texHeight = texture.height;

            Color32[] texPixels = texture.GetPixels32();

            for (int y = 0; y < texHeight; y++)
            {
                int rowStart = y * texWidth;
                for (int x = 0; x < texWidth / 2; x++)
                {
                    int indexStart = x;
                    int indexEnd = texWidth - x - 1;
                    Color32 c = texPixels[rowStart + indexStart];
                    texPixels[rowStart + indexStart] = texPixels[rowStart + indexEnd];
                    texPixels[rowStart + indexEnd] = c;
                }
            }

            texture.SetPixels32(texPixels);
            texture.Apply();
        }

        /// <summary>
        /// The output is height by width. When the texture is square, Reinitialize is skipped and
        /// the same storage is reused.
        /// </summary>
        public static void Rotate90R(Texture2D texture)
        {
            Color32[] src = texture.GetPixels32();
            int width = texture.height;
            int height = texture.width;
            Color32[] pxs = new Color32[src.Length];

            // The first pass transposes the pixels into a new array, and the second pass reverses
            // each row. Together they turn the pixels a quarter turn clockwise.
            for (int y = 0; y < height; y++)
            {
                int rowBegin = y * width;

                for (int x = 0; x < width; x++)
                {
                    pxs[rowBegin + x] = src[x * height + y];
                }
            }
            for (int y = 0; y < height; y++)
            {
                int rowBegin = y * width;
                int rowEnd = rowBegin + width - 1;

                for (int x = 0; x < width / 2; x++)
                {
                    Color32 c = pxs[rowBegin + x];
                    pxs[rowBegin + x] = pxs[rowEnd - x];
                    pxs[rowEnd - x] = c;
                }
            }
            if (texture.width != width)
            {
                texture.Reinitialize(width, height);
            }
            texture.SetPixels32(pxs);
            texture.Apply();
        }

        /// <summary>
        /// Copies srcTexture onto desTexture with its lower-left corner at (desX, desY). Pixels
        /// whose red, green and blue are all zero, or whose alpha is zero, are skipped, so pure
        /// black cursor pixels are not drawn. Only SetPixel is called, with no Apply.
        /// </summary>
        public static void SetPixels(Texture2D srcTexture, Texture2D desTexture, int desX, int desY)
        {
            var pixels = srcTexture.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                var pixel = pixels[i];
                if (pixel.r > 0f || pixel.g > 0f || pixel.b > 0f)
                {
                    if (pixel.a > 0f)
                    {
                        // The flat index is turned into coordinates; with a width of 32, index 70
                        // is x 6, y 2.
                        int x = i % srcTexture.width;
                        int y = i / srcTexture.width;

                        desTexture.SetPixel(desX + x, desY + y, pixel);
                    }
                }
            }
        }


        /// <summary>
        /// Makes a new texture of the requested size and fills it with the centred crop below.
        /// </summary>
        public static Texture2D Crop(Texture2D srcTex, int desWidth, int desHeight)
        {
            Texture2D desTex = new Texture2D(desWidth, desHeight);

            Crop(srcTex, desTex);

            return (desTex);
        }

        /// <summary>
        /// Takes the centred region of the source: the extra size on each axis is halved for the
        /// start. For example, 1920x1080 cropped to 1280x720 starts at (320, 180). On an axis where
        /// the source is not larger, the start is 0 and the full destination size is read.
        /// </summary>
        public static void Crop(Texture2D srcTex, Texture2D desTex)
        {
            int startX = 0;
            int startY = 0;

            int width   = desTex.width;
            int height  = desTex.height;

            if (srcTex.width > desTex.width)
            {
                startX  = srcTex.width - desTex.width;
                width   = desTex.width;
            }

            if (srcTex.height > desTex.height)
            {
                startY  = srcTex.height - desTex.height;
                height  = desTex.height;
            }

            var colors = srcTex.GetPixels(startX / 2, startY / 2, width, height);

            desTex.SetPixels(colors);
            desTex.Apply();
        }

        /// <summary>
        /// Resizes a texture in place with bilinear sampling; it returns early when the size
        /// already matches.
        /// </summary>
        public static void Scale(Texture2D srcTex, int desWidth, int desHeight)
        {
            if (srcTex.width == desWidth && srcTex.height == desHeight)
            {
                return;
            }

            var colors = Scale(srcTex.GetPixels(), srcTex.width, srcTex.height, desWidth, desHeight);

            srcTex.Reinitialize(desWidth, desHeight);

            srcTex.SetPixels(colors);
            srcTex.Apply();
        }

        /// <summary>
        /// ratioX is (srcWidth-1)/desWidth, so x * ratioX stays below srcWidth-1 and floorX + 1 is
        /// always a valid column. For example, 4 to 8 pixels gives 0.375; x = 7 maps to 2.625,
        /// which blends columns 2 and 3 with weight 0.625.
        /// </summary>
        public static Color[] Scale(Color[] srcColors, int srcWidth, int srcHeight, int desWidth, int desHeight)
        {
            if (srcWidth == desWidth && srcHeight == desHeight)
            {
                return srcColors;
            }

            Color[] desColors = new Color[desWidth * desHeight];

            ratioX = 1.0f / ((float)desWidth / (srcWidth - 1));
            ratioY = 1.0f / ((float)desHeight / (srcHeight - 1));
            w1 = srcWidth;
            w2 = desWidth;

            BilinearScale(srcColors, desColors, 0, desHeight);

            return desColors;
        }

        /// <summary>
        /// Converts through Graphics.ConvertTexture into a new texture of the requested size.
        /// </summary>
        public static Texture2D ResizeTexture(Texture2D srcTexture, int newWidth, int newHeight)
        {
            Texture2D result = new Texture2D(newWidth, newHeight);

            Graphics.ConvertTexture(srcTexture, result);

            return result;
        }

        /**
         *  BilinearScale
         */
        private static void BilinearScale(
            Color[] srcColors,
            Color[] desColors,
            int start,
            int end
        )
        {
            try
            {
                for (int y = start; y < end; y++)
                {
                    // Each destination row blends two source rows, floorY and floorY + 1, by the
                    // fraction of y * ratioY.
                    int floorY      = (int)Mathf.Floor(y * ratioY);
                    int floorY_W1   = floorY * w1;
                    int floorY1_W1  = (floorY + 1) * w1;
                    int y_W2        = y * w2;

                    for (int x = 0; x < w2; x++)
                    {
                        int floorX  = (int)Mathf.Floor(x * ratioX);
                        float lerpX = x * ratioX - floorX;

                        desColors[y_W2 + x] = ColorLerpUnclamped(
                            ColorLerpUnclamped(srcColors[floorY_W1 + floorX], srcColors[floorY_W1 + floorX + 1], lerpX),
                            ColorLerpUnclamped(srcColors[floorY1_W1 + floorX], srcColors[floorY1_W1 + floorX + 1], lerpX),
                            y * ratioY - floorY
                        );
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Linear blend of each channel with no clamping of value.
        /// </summary>
        private static Color ColorLerpUnclamped(Color c1, Color c2, float value)
        {
            return new Color((c1.r + (c2.r - c1.r) * value),
                                (c1.g + (c2.g - c1.g) * value),
                                (c1.b + (c2.b - c1.b) * value),
                                (c1.a + (c2.a - c1.a) * value));
        }

        /// <summary>
        /// Fills the whole texture with one colour. A texture that is not CPU-readable is left
        /// untouched. The fast path builds one array and calls SetPixels; the other path calls
        /// SetPixel per pixel. Both end with one Apply.
        /// </summary>
        public static void SetPixelFull(Texture2D texture, Color color, bool fast=true)
        {
            if (texture != null)
            {
                if (!texture.isReadable) { return; }

                if (fast)
                {
                    var colors = new Color[texture.width * texture.height];
                    for (int i = 0;i < colors.Length; i++)
                    {
                        colors[i] = color;
                    }

                    texture.SetPixels(colors);
                }
                else
                {
                    for (int ix = 0; ix < texture.width; ix++)
                    {
                        for (int iy = 0; iy < texture.height; iy++)
                        {
                            texture.SetPixel(ix, iy, color);
                        }
                    }
                }

                texture.Apply();
            }
        }
    }
}

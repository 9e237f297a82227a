/*
 * Captures frames from a webcam and feeds them both to a local preview and to the shared cast
 * controller's texture, which is sent on for encoding. Initialize or AutoSetupWebCamera starts a
 * coroutine that opens the first usable device and fills selectedWebCameraInfo_; when the
 * coroutine marks itself finished, Update builds the preview and cast textures once. After that,
 * each frame Update copies camera pixels into those textures by way of the Chat or Share path. If
 * the camera is not playing, both textures are painted black instead. In no-camera mode the Chat
 * path draws a moving test pattern every half second.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DeltaEngine.Networking.Tcp;
using VARCOLLAGE;
using Delta.Core.Utility;
using UnityEngine.UI;

namespace ImageDistribution {

public class WebCameraController : MonoBehaviour
{
	public bool initialized { get { return initialized_; } }
	public Phase phase { get { return phase_; } }

    public UsedType usedType { get { return usedType_; } set { usedType_ = value; } }
    public bool isNotUseCameraMode { get { return isNotUseCameraMode_; } set { isNotUseCameraMode_ = value; } }
    public SelectedWebCameraInfo selectedWebCameraInfo  { get { return selectedWebCameraInfo_; } }

    private IEnumerator Start()
	{
        yield return null;
    }

    /// <summary>
    /// Coroutine that picks a device and fills selectedWebCameraInfo_. Encoding stays disabled
    /// while it runs, and Update skips frame copying while setupWebCameraPhase_ is Running. It
    /// always ends as Finished, even when no device opens, so Update still calls CreateTexture.
    /// </summary>
    private IEnumerator SetupWebCamera(string webCameraDeviceName, int requestedWidth, int requestedHeight, bool flip)
	{     
		setupWebCameraPhase_ = SetupWebCameraPhase.Running;

        ImageDistributionManager.Instance.castController.encodeEnabled = false;

        // Stops any texture from an earlier setup and resets the size to 16x16. If no device
        // succeeds, CreateTexture later builds 16x16 textures from these defaults.
        selectedWebCameraInfo_.Destroy();

        webCamDevices_ = WebCamTexture.devices;

        // In no-camera mode a WebCamTexture is created but never played, and the pixel buffer is
        // fixed at 320x240. Only the Chat path draws anything for this mode.
        if (isNotUseCameraMode)
        {
            // 画像非使用モード

            WebCamTexture webCamTexture = new WebCamTexture();
            webCamTexture.requestedFPS = 15f;

            selectedWebCameraInfo_.webCamTexture = webCamTexture;
            selectedWebCameraInfo_.textureWidth = 320;
            selectedWebCameraInfo_.textureHeight = 240;
            selectedWebCameraInfo_.flip = flip;

            selectedWebCameraInfo_.webCamColor = new Color32[selectedWebCameraInfo_.textureWidth * selectedWebCameraInfo_.textureHeight];

            ImageDistributionManager.Instance.castController.encodeEnabled = true;

            setupWebCameraPhase_ = SetupWebCameraPhase.Finished;
            yield break;
        }

		if (webCamDevices_.Length > 0)
        {
		    for (int i = 0; i < webCamDevices_.Length; ++i)
		    {
                // Waits one frame between device attempts, so each try starts on a fresh frame.
                if (i > 0)
                {
                    yield return null;
                }

			    // A non-empty name limits the search to that device. A null or empty name accepts
			    // the first device that reports a usable size.
			    if (string.IsNullOrEmpty(webCameraDeviceName) == false)
			    {
                    if (webCamDevices_[i].name != webCameraDeviceName) continue;
			    }

                WebCamTexture webCamTexture;
                // The requested size is passed only when both values are positive. Otherwise the
                // device picks its own resolution.
                if (requestedWidth > 0 && requestedHeight > 0)
                {
                    webCamTexture = new WebCamTexture(webCamDevices_[i].name, requestedWidth, requestedHeight);
                }
                else
                {
                    webCamTexture = new WebCamTexture(webCamDevices_[i].name);
                }

                webCamTexture.Play();
                // Kept in a field so AutoSetupWebCamera or Destroy can stop this texture if they
                // cancel the coroutine while it is still polling.
                pendingWebCamTexture_ = webCamTexture;

                int texWidth = 0;
                int texHeight = 0;

                // Reads the size once per frame. Any value of 16 or less is treated as not yet
                // known. Polling ends when both sides exceed 16 or the device stops playing.
                do
				{
					texWidth = webCamTexture.width;
					texHeight = webCamTexture.height;

                    yield return null;
                }
                while ((texWidth <= 16 || texHeight <= 16) && webCamTexture.isPlaying);

                pendingWebCamTexture_ = null;

                // This check fires when the device stopped playing before reporting a size above 16.
                if (texWidth <= 16 || texHeight <= 16)
                {
                    webCamTexture.Stop();
                    continue;
                }

                // Settings stored here describe the live texture. The pixel buffer holds
                // width*height entries (640x480 gives 307200), which matches what GetPixels32
                // fills each frame.
                webCamTexture.requestedFPS = 15f;

                selectedWebCameraInfo_.webCamTexture = webCamTexture;
                selectedWebCameraInfo_.webCamDevice = webCamDevices_[i];
                selectedWebCameraInfo_.webCamIndex = i;
                selectedWebCameraInfo_.textureWidth = texWidth;
                selectedWebCameraInfo_.textureHeight = texHeight;
                selectedWebCameraInfo_.flip = flip;

                selectedWebCameraInfo_.webCamColor = new Color32[selectedWebCameraInfo_.textureWidth * selectedWebCameraInfo_.textureHeight];

                ImageDistributionManager.Instance.castController.encodeEnabled = true;

                break;
            }
        }

		setupWebCameraPhase_ = SetupWebCameraPhase.Finished;
    }

	/// <summary>
	/// カメラデバイスを自動的に選択する
	/// </summary>
	/// <param name="webCameraDeviceName">使用するカメラデバイス名</param>
	/// <param name="requestedWidth">テクスチャの幅</param>
	/// <param name="requestedHeight">テクスチャの高さ</param>
	/// <param name="flip">映像を反転させるかどうか</param>
	public void AutoSetupWebCamera(string webCameraDeviceName = null, int requestedWidth = 0, int requestedHeight = 0, bool flip = false)
	{
        // Cancels a setup that is still running and stops its half-opened texture before starting
        // a new one. Only one setup runs at a time.
        if(coroutineSetupWebCamera_ != null)
        {
            StopCoroutine(coroutineSetupWebCamera_);
            StopPendingWebCamTexture();
        }
        coroutineSetupWebCamera_ = StartCoroutine(this.SetupWebCamera(webCameraDeviceName, requestedWidth, requestedHeight, flip));
    }

    /// <summary>
    /// Mirrors the preview vertically through the sign of the Y scale. Mathf.Abs makes the result
    /// depend only on the flag: a scale of 2 becomes -2 when flipped and 2 when not, no matter how
    /// often this is called. webCamImage takes priority over viewObject.
    /// </summary>
    public void Flip()
    {
        selectedWebCameraInfo_.flip = !selectedWebCameraInfo_.flip;

        if (previewInfo_.webCamImage != null)
        {
			Vector3 scale = previewInfo_.webCamImage.image.transform.localScale;
            scale.y = selectedWebCameraInfo_.flip ? Mathf.Abs(scale.y) * -1 : Mathf.Abs(scale.y);
            previewInfo_.webCamImage.image.transform.localScale = scale;
        }
        else if (previewInfo_.viewObject != null)
        {
			Vector3 scale = previewInfo_.viewObject.transform.localScale;
            scale.y = selectedWebCameraInfo_.flip ? Mathf.Abs(scale.y) * -1 : Mathf.Abs(scale.y);
            previewInfo_.viewObject.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Called once by Update after setup finishes. It sizes the preview textures to the camera
    /// resolution and hands a new BGRA32 cast texture of the same size to the cast controller. For
    /// UsedType None it does nothing.
    /// </summary>
    public void CreateTexture()
    {
        if (usedType == UsedType.Chat)
        {
            if (previewInfo_.webCamImage != null)
            {
                Vector3 scale = previewInfo_.webCamImage.image.transform.localScale;
                scale.y = selectedWebCameraInfo_.flip ? Mathf.Abs(scale.y) * -1 : Mathf.Abs(scale.y);
                previewInfo_.webCamImage.image.transform.localScale = scale;

                previewInfo_.CreateViewObjectTexture(selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight);
                // Only the Chat path has a shrink texture. UpdateForChat uses it in no-camera mode
                // to scale and crop into the cast texture.
                previewInfo_.CreateShrinkTexture(selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight);
            }
            
            var texture = new Texture2D(selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight, TextureFormat.BGRA32, false);

            ImageDistributionManager.Instance.castController.SetTexture(texture);
        }
        else if (usedType == UsedType.Share)
        {
            if (previewInfo_.viewObject != null)
            {
				Vector3 scale = previewInfo_.viewObject.transform.localScale;
                scale.y = selectedWebCameraInfo_.flip ? Mathf.Abs(scale.y) * -1 : Mathf.Abs(scale.y);
                previewInfo_.viewObject.transform.localScale = scale;

                ImageDistributionManager.Instance.FlipShareCameraPlayerMenu(previewInfo_.viewObject, selectedWebCameraInfo_.flip);

                previewInfo_.CreateViewObjectTexture(selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight);

                var aspectRatioFitter = previewInfo_.viewObject.GetComponent<AspectRatioFitter>();
                if (aspectRatioFitter != null)
                {
                    aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
                    // Width over height keeps the preview's shape, for example 640/480 gives about
                    // 1.333.
                    aspectRatioFitter.aspectRatio = (float)selectedWebCameraInfo_.textureWidth / (float)selectedWebCameraInfo_.textureHeight;
                }
            }

            var texture = new Texture2D(selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight, TextureFormat.BGRA32, false);

            ImageDistributionManager.Instance.castController.SetTexture(texture);
        }
    }

    /// <summary>
    /// Needs previewInfo_.viewObjectTexture to exist already, since the sprite is built from it.
    /// That texture exists only after CreateTexture has run with a view object set. The sprite
    /// covers the whole camera-sized texture with a centred pivot.
    /// </summary>
    public void SetFullScreenViewObject(GameObject fullScreenViewObject)
    {
		Vector3 scale = fullScreenViewObject.transform.localScale;
        scale.y = selectedWebCameraInfo_.flip ? Mathf.Abs(scale.y) * -1 : Mathf.Abs(scale.y);
		fullScreenViewObject.transform.localScale = scale;

        var image = fullScreenViewObject.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = Sprite.Create(previewInfo_.viewObjectTexture, new Rect(0, 0, selectedWebCameraInfo_.textureWidth, selectedWebCameraInfo_.textureHeight), new Vector2(0.5f, 0.5f));
        }

        var aspectRatioFitter = fullScreenViewObject.GetComponent<AspectRatioFitter>();
        if (aspectRatioFitter != null)
        {
            aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            aspectRatioFitter.aspectRatio = (float)selectedWebCameraInfo_.textureWidth / (float)selectedWebCameraInfo_.textureHeight;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="usedType">用途</param>
    /// <param name="selectedWebCameraInfo">使用するカメラの情報</param>
    /// <param name="isNotUseCameraMode">カメラを使用しないか</param>
    public void Initialize(UsedType usedType, SelectedWebCameraInfo selectedWebCameraInfo = null, bool isNotUseCameraMode = false)
	{
		// Runs only once until Destroy clears initialized_. Later calls are ignored, including any
		// with a different usedType.
		if (initialized_ == false) {
			phase_ = Phase.Initializing;

            this.usedType = usedType;
            this.isNotUseCameraMode = isNotUseCameraMode;

            if (selectedWebCameraInfo != null)
            {
                // A texture that is already playing is adopted as is, and the setup coroutine is
                // skipped. The caller's object is shared, not copied, so Destroy here later stops
                // that texture and resets that same object. Marking the phase Finished still makes
                // Update build the textures.
                if (selectedWebCameraInfo.webCamTexture != null && selectedWebCameraInfo.webCamTexture.isPlaying == true)
                {
                    selectedWebCameraInfo_ = selectedWebCameraInfo;

                    ImageDistributionManager.Instance.castController.encodeEnabled = true;

                    setupWebCameraPhase_ = SetupWebCameraPhase.Finished;
                }
                else
                {
                    // Restarts setup with the stored device name, size and flip. WebCamDevice is a
                    // struct, so its name may be null. A null name lets any device be chosen.
                    this.AutoSetupWebCamera(selectedWebCameraInfo.webCamDevice.name, selectedWebCameraInfo.textureWidth, selectedWebCameraInfo.textureHeight, selectedWebCameraInfo.flip);
                }
            }
            else
            {
                this.AutoSetupWebCamera(null);
            }
            
			initialized_ = true;
		}
	}

	/// <summary>
	/// Cancels the setup first, so the coroutine cannot refill selectedWebCameraInfo_ after
	/// teardown. The release itself runs under ImageDistributionManager.locker.
	/// </summary>
	public void Destroy()
	{
        if(coroutineSetupWebCamera_ != null)
        {
            StopCoroutine(coroutineSetupWebCamera_);
            coroutineSetupWebCamera_ = null;
            StopPendingWebCamTexture();
        }

        lock(ImageDistributionManager.locker)
        {
	        if(initialized_)
	        {
		        phase_ = Phase.Finalizing;

                if (selectedWebCameraInfo_ != null)
                {
                    selectedWebCameraInfo_.Destroy();
                }

                if (previewInfo_ != null)
                {
                    previewInfo_.Reset();
                }

				phase_ = Phase.None;
				initialized_ = false;
	        }
        }
	}

    /// <summary>
    /// Stops and forgets the texture that SetupWebCamera is still polling, if there is one. It has
    /// nothing to do once polling has finished.
    /// </summary>
    private void StopPendingWebCamTexture()
    {
        if (pendingWebCamTexture_ != null)
        {
            if (pendingWebCamTexture_.isPlaying)
            {
                pendingWebCamTexture_.Stop();
            }
            pendingWebCamTexture_ = null;
        }
    }

    private void OnApplicationQuit()
	{
		this.Destroy();
	}

	/// <summary>
	/// Initializing moves to Running after one frame. While setup is Running, nothing is copied. A
	/// Finished setup triggers CreateTexture once, and then the phase is set to None so this does
	/// not repeat.
	/// </summary>
	private void Update()
	{
		if (phase_ == Phase.Initializing) {												// 初期化中
			phase_ = Phase.Running;
		} else if (phase_ == Phase.Running) {											// 実行中
            if(setupWebCameraPhase_ == SetupWebCameraPhase.Running)
            {
                return;
            }
            else if(setupWebCameraPhase_ == SetupWebCameraPhase.Finished)
            {
                this.CreateTexture();

                setupWebCameraPhase_ = SetupWebCameraPhase.None;
            }

            if ( usedType == UsedType.Chat )
            {
				this.UpdateForChat();
			} else if ( usedType == UsedType.Share )
            {
                this.UpdateForShare();
			}
        } else if (phase_ == Phase.Finalizing) {										// 終了中
		}
	}

    private void UpdateForChat()
    {
        // Read every frame, so a texture newly given to the cast controller by CreateTexture is
        // picked up.
        TextureInfo textureInfo = ImageDistributionManager.Instance.castController.textureInfo;

        if (isNotUseCameraMode)
        {
			// Redraws the test pattern every UpdateTimeSec (0.5 s). The loop variable y walks the
			// width and x walks the height, and SetPixel receives them as column and row. With
			// seed 0, pixel (1,0) gets red 2049%256/256 = 1/256. The 2048 offset keeps each sum
			// non-negative while y+x stays at or below 2048.
			if (this.updateTimeMeasurer_.HasPassed(UpdateTimeSec))
			{
				this.updateTimeMeasurer_.Reset();

				if (previewInfo_.viewObjectTexture != null)
				{
					for (int y = 0; y < previewInfo_.viewObjectTexture.width; y++)
					{
						for (int x = 0; x < previewInfo_.viewObjectTexture.height; x++)
						{
							previewInfo_.viewObjectTexture.SetPixel(y, x, new Color(((2048 + seed + y + x) % 256) / 256.0f, ((2048 + seed + y - x) % 256) / 256.0f, ((2048 + seed - y - x) % 256) / 256.0f));
						}
					}
					previewInfo_.viewObjectTexture.Apply();

					seed = seed + 10;
					// Starts seed again from 0 if adding 10 overflows int.
					if (seed < 0)
						seed = 0;
				}
			}

			// Runs every frame, not just on redraw: the preview is scaled down into the shrink
			// texture, cropped into the cast texture and flipped vertically when flip is set.
			if (previewInfo_.viewObjectTexture != null)
            {
                if (previewInfo_.viewObjectMeshRenderer != null)
                {
					previewInfo_.viewObjectMeshRenderer.material.SetTexture("_MainTex", previewInfo_.viewObjectTexture);
                }
				
                if (previewInfo_.shrinkTexture != null)
                {
                    Color[] dstPixels = TextureUtils.Scale(previewInfo_.viewObjectTexture.GetPixels(), previewInfo_.viewObjectTexture.width, previewInfo_.viewObjectTexture.height, previewInfo_.shrinkTexture.width, previewInfo_.shrinkTexture.height);

                    previewInfo_.shrinkTexture.SetPixels(dstPixels);
                    previewInfo_.shrinkTexture.Apply();

                    if (textureInfo.texture != null)
                    {
                        TextureUtils.Crop(previewInfo_.shrinkTexture, textureInfo.texture);
                        if (selectedWebCameraInfo_.flip)
                        {
                            TextureUtils.FlipV(textureInfo.texture);
                        }
                    }
                }
            }

            ImageDistributionManager.Instance.castController.UpdateTexture();

            return;
        }

		if (selectedWebCameraInfo_.webCamTexture != null && selectedWebCameraInfo_.webCamColor != null && selectedWebCameraInfo_.webCamTexture.isPlaying == true)
		{
			// Fills the reused buffer. Its length was set during setup to the camera's
			// width*height.
			selectedWebCameraInfo_.webCamTexture.GetPixels32(selectedWebCameraInfo_.webCamColor);

			if (previewInfo_.viewObjectTexture != null)
            {
				try
				{
					previewInfo_.viewObjectTexture.SetPixels32(selectedWebCameraInfo_.webCamColor);
					previewInfo_.viewObjectTexture.Apply();

					// The cast texture is written only when its size equals the live camera size.
					// A texture built from other dimensions is left unchanged. Any exception from
					// these copies is logged, and the cast update below still runs.
					if (textureInfo.texture != null && (textureInfo.texture.width == selectedWebCameraInfo_.webCamTexture.width && textureInfo.texture.height == selectedWebCameraInfo_.webCamTexture.height))
					{
						textureInfo.texture.SetPixels32(selectedWebCameraInfo_.webCamColor);
						textureInfo.texture.Apply();
					}
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
			}

            ImageDistributionManager.Instance.castController.UpdateTexture();

            return;
        }
		
		// Reached when no camera is playing: both textures are painted black, so stale frames are
		// not sent.
		if (previewInfo_.viewObjectTexture != null)
        {
            TextureUtils.SetPixelFull(previewInfo_.viewObjectTexture, Color.black, true);
        }
	
        if (textureInfo.texture != null)
        {
            TextureUtils.SetPixelFull(textureInfo.texture, Color.black, true);
        }

        ImageDistributionManager.Instance.castController.UpdateTexture();
    }

    /// <summary>
    /// Same flow as the camera branch of UpdateForChat, but with no size check and no exception
    /// handling before writing the cast texture. No-camera mode has no pattern here, so it ends in
    /// the black fill.
    /// </summary>
    private void UpdateForShare()
    {
        TextureInfo textureInfo = ImageDistributionManager.Instance.castController.textureInfo;

		if (selectedWebCameraInfo_.webCamTexture != null && selectedWebCameraInfo_.webCamColor != null && selectedWebCameraInfo_.webCamTexture.isPlaying == true)
        {
			selectedWebCameraInfo_.webCamTexture.GetPixels32(selectedWebCameraInfo_.webCamColor);

			if (previewInfo_.viewObjectTexture != null)
            {
				previewInfo_.viewObjectTexture.SetPixels32(selectedWebCameraInfo_.webCamColor);
                previewInfo_.viewObjectTexture.Apply();
            }

            if (textureInfo.texture != null)
            {
                textureInfo.texture.SetPixels32(selectedWebCameraInfo_.webCamColor);
                textureInfo.texture.Apply();
            }

            ImageDistributionManager.Instance.castController.UpdateTexture();
            
            return;
        }

		if (previewInfo_.viewObjectTexture != null)
        {
            TextureUtils.SetPixelFull(previewInfo_.viewObjectTexture, Color.black, true);
        }

        if (textureInfo.texture != null)
        {
            TextureUtils.SetPixelFull(textureInfo.texture, Color.black, true);
        }

        ImageDistributionManager.Instance.castController.UpdateTexture();
    }

    public void SetSrcViewObject(GameObject viewObject)
    {
		previewInfo_.viewObject = viewObject;
		// May be null. Flip then falls back to the view object's own transform, while the Chat
		// branch of CreateTexture skips its preview setup.
		previewInfo_.webCamImage = viewObject.GetComponent<WebCamImage>();
    }

    public void DestroySrcViewObject()
    {
        if (previewInfo_.viewObject != null)
        {
            // This is UnityEngine.Object.Destroy on the view object, not this class's Destroy.
            Destroy(previewInfo_.viewObject);
            previewInfo_.viewObject = null;
            previewInfo_.webCamImage = null;
        }
    }

    public bool IsPlaying()
    {
        return (selectedWebCameraInfo_.webCamTexture != null && selectedWebCameraInfo_.webCamTexture.isPlaying);
    }

    public void Play()
    {
        if (selectedWebCameraInfo_.webCamTexture != null)
        {
            selectedWebCameraInfo_.webCamTexture.Play();
            Debug.Log("Play()");
        }
    }

    public void Stop()
    {
        if (selectedWebCameraInfo_.webCamTexture != null)
        {
            selectedWebCameraInfo_.webCamTexture.Stop();
            Debug.Log("Stop()");
        }
    }

    /// <summary>
    /// Fills only the preview texture; the cast texture is left unchanged.
    /// </summary>
    public void SetPixelFull(Color color)
    {
        if (previewInfo_.viewObjectTexture != null)
        {
            TextureUtils.SetPixelFull(previewInfo_.viewObjectTexture, color, true);
        }
    }

    /// <summary>
    /// Life cycle driven by Initialize, Update and Destroy. Update does per-frame work only in
    /// Running.
    /// </summary>
    public enum Phase
	{
		None = 0,
		Initializing,
		Running,
		Finalizing
	}

    /// <summary>
    /// Progress of the setup coroutine. Finished tells Update to call CreateTexture once.
    /// </summary>
    private enum SetupWebCameraPhase
    {
        None = 0,
        Running,
        Finished
    }

    /// <summary>
    /// Chooses the per-frame path in Update and the texture layout in CreateTexture. None does
    /// neither.
    /// </summary>
    public enum UsedType
    {
        None,
        Chat,
        Share
    }

    /// <summary>
    /// Settings and buffers for the chosen camera, shared by setup, texture creation and per-frame
    /// copying.
    /// </summary>
    public class SelectedWebCameraInfo
    {
        public WebCamDevice webCamDevice;
        public WebCamTexture webCamTexture;
		public int webCamIndex = -1;
		public Color32[] webCamColor;
        /// <summary>
        /// 16x16 is the default here and after Destroy. It is also the size SetupWebCamera treats
        /// as not yet known.
        /// </summary>
        public int textureWidth = 16;
		public int textureHeight = 16;
        public bool flip = false;
        public int bitrate;

        /// <summary>
        /// Stops the texture and restores the defaults. webCamDevice and bitrate keep their values.
        /// </summary>
        public void Destroy()
        {
			webCamIndex = -1;

			if ( webCamTexture != null )
			{
				if ( webCamTexture.isPlaying)
				{
					webCamTexture.Stop();
				}
				webCamTexture = null;
			}

            webCamColor = null;

			textureWidth = 16;
			textureHeight = 16;
			flip = false;
        }
    }

	private bool initialized_ = false;
	private Phase phase_ = Phase.None;
    private UsedType usedType_ = UsedType.None;
    private bool isNotUseCameraMode_ = false;

    private WebCamDevice[] webCamDevices_ = null;

    private SelectedWebCameraInfo selectedWebCameraInfo_ = new SelectedWebCameraInfo();
    private PreviewInfo previewInfo_ = new PreviewInfo();

    private SetupWebCameraPhase setupWebCameraPhase_ = SetupWebCameraPhase.None;
    private Coroutine coroutineSetupWebCamera_;
    /// <summary>
    /// Non-null only while SetupWebCamera is waiting for a device to report its size.
    /// </summary>
    private WebCamTexture pendingWebCamTexture_;

    private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);
    /// <summary>
    /// Offset for the no-camera test pattern. It grows by 10 on each redraw, so the pattern shifts
    /// over time.
    /// </summary>
    int seed;
    const float UpdateTimeSec = 0.5f;
}

} // namespace ImageDistribution

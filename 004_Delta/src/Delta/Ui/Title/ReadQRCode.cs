/*
 * Scans QR codes from the device camera and offers to open the scanned link as an in-app deep
 * link. Open starts a coroutine that starts the camera, waits for real frames, shows the preview
 * and launches a worker thread. Update and the worker pass frames back and forth through the
 * decoding_ flag. Update copies a frame's pixels and sets the flag; the thread decodes about once
 * a second, stores the text in qrcode_ and clears the flag; Update then shows a confirm popup for
 * any non-empty result. Close stops the camera, restores the AR service object and ends the thread
 * loop.
 */
using Cysharp.Threading.Tasks;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

namespace Delta.Ui.Title
{
    public class ReadQRCode : MonoBehaviour
    {
        [SerializeField]
        private Text notice_;

        [SerializeField]
        private Text text_;

        [SerializeField]
        private RawImage rawImage_;

        [SerializeField]
        private AspectRatioFitter aspectRatioFitter_;

        [SerializeField]
        private GameObject focus_;

        private WebCamTexture webCamTexture_;

        /// <summary>
        /// Decoded text written by the worker thread; an empty string means the last frame held no
        /// code, and null means nothing is pending.
        /// </summary>
        private volatile string qrcode_;

        private BarcodeReader barcodeReader_;

        private bool initialized_;

        private readonly UnityEngine.Object sync_ = new UnityEngine.Object();

        private bool threadDone_;

        private Thread thread_;

        /// <summary>
        /// True while a captured frame is waiting to be decoded, or is being decoded, by the worker
        /// thread.
        /// </summary>
        private volatile bool decoding_;

        private TextureInfo textureInfo_;

        private Coroutine initializeCoroutine_;

        private const int DefaultThreadSleepMS = 1000;

        #region Unityイベント
        /// <summary>
        /// 起動時の処理
        /// </summary>
        private void Awake()
        {
        }

        /// <summary>
        /// Scanning waits while not initialized, while any popup is open or while a decode is
        /// pending, so at most one frame is queued at a time.
        /// </summary>
        private void Update()
        {
            if (!initialized_)
            {
                /* 処理無し */
            }
            else if (!PopupManager.HasInstance)
            {
                /* 処理無し */
            }
            else if (PopupManager.Instance.GetPopup() != null)
            {
                /* 処理無し */
            }
            else if (decoding_)
            {
                /* 処理無し */
            }
            else if (!string.IsNullOrEmpty(qrcode_))
            {
                // Clearing the result after opening the popup stops the same code from reopening
                // it; scanning resumes once the popup closes.
                OpenPopup(qrcode_);
                qrcode_ = null;
            }
            else
            {
                // An empty decode result also ends up here, so a frame without a code simply leads
                // to the next capture.
                textureInfo_ = new TextureInfo();
                textureInfo_.rawRGB = webCamTexture_.GetPixels32();
                textureInfo_.width = webCamTexture_.width;
                textureInfo_.height = webCamTexture_.height;
                decoding_ = true;
            }
        }
        #endregion

        #region スレッド処理
        /// <summary>
        /// Requests 1280x720; the camera may deliver another size, which is read back once frames
        /// arrive.
        /// </summary>
        private IEnumerator Initialize()
        {
            int width = 1280;
            int height = 720;
            this.rawImage_.gameObject.SetActive(false);
            // Stops a camera left over from an earlier Open before creating a new one.
            if (webCamTexture_ != null)
            {
                webCamTexture_.Stop();
            }
            webCamTexture_ = new WebCamTexture(width, height);
            // Real sizes are available only once the camera has delivered a frame; earlier
            // sizes are placeholders.
            this.webCamTexture_.Play();
            //カメラ起動が完了するまで待つ（再生前にやるとクラッシュする）
            while (!this.webCamTexture_.didUpdateThisFrame || this.webCamTexture_.width <= 16)
            {
                yield return null;
            }

            this.aspectRatioFitter_.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
            // A 1280x720 frame, for example, gives a ratio of about 1.78, which EnvelopeParent
            // uses to fill the parent while keeping the frame's proportions.
            this.aspectRatioFitter_.aspectRatio = (float)webCamTexture_.width / (float)webCamTexture_.height;
            this.rawImage_.texture = webCamTexture_;
            this.rawImage_.gameObject.SetActive(true);

            // Flips the preview vertically when the camera reports mirrored video.
            if (webCamTexture_.videoVerticallyMirrored)
            {
                var scale = rawImage_.GetComponent<RectTransform>().localScale;
                scale.y = -1;
                rawImage_.GetComponent<RectTransform>().localScale = scale;
            }

            this.barcodeReader_ = new BarcodeReader();
            this.focus_.SetActive(true);
            this.notice_.gameObject.SetActive(true);

            // The AR service object stays off while scanning; Close switches it back on.
            ARServiceManager.Instance.gameObject.SetActive(false);

            // Reset before the start so that the new thread keeps looping until Close sets it.
            threadDone_ = false;
            thread_ = new Thread(ThreadWork);
            thread_.Start();
            this.initialized_ = true;
            yield return null;
        }

        /// <summary>
        /// Decodes the texture's current frame on the calling thread and returns the text, an empty
        /// string when no code is found, or null when no reader exists.
        /// </summary>
        private string Read(WebCamTexture texture)
        {
            if (this.barcodeReader_ != null)
            {
                var source = texture.GetPixels32();
                var width = texture.width;
                var height = texture.height;
                var result = this.barcodeReader_.Decode(source, width, height);

                return result != null ? result.Text : string.Empty;
            }
            return null;
        }
        #endregion

        #region publicメソッド
        public void Open()
        {
            if (initializeCoroutine_ != null)
            {
                StopCoroutine(initializeCoroutine_);
                initializeCoroutine_ = null;
            }

            this.gameObject.SetActive(true);
            initializeCoroutine_ = StartCoroutine(Initialize());
        }

        public void Close()
        {
            // Stops Update from queueing frames right away; setting threadDone_ below lets the
            // worker leave its loop after its current sleep.
            this.initialized_ = false;
            if (initializeCoroutine_ != null)
            {
                StopCoroutine(initializeCoroutine_);
                initializeCoroutine_ = null;
            }
            if( webCamTexture_ != null)
            {
                webCamTexture_.Stop();
                webCamTexture_ = null;
            }
            this.barcodeReader_ = null;
            this.gameObject.SetActive(false);

            if (ARServiceManager.HasInstance)
            {
                ARServiceManager.Instance.gameObject.SetActive(true);
            }

            threadDone_ = true;
        }
        #endregion

        #region privateメソッド
        private void OpenPopup(string url)
        {
            this.focus_.SetActive(false);
            this.notice_.gameObject.SetActive(false);

            Common2ButtonPopup popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");

            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), $"{url}",
        new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_system_common_button_ok"), delegate
        {
            // Keeps only the last '/'-separated segment, so "a/b/abc" yields "abc", which becomes
            // the ec query value after the app's URL scheme.
            string[] array = url.Split("/", StringSplitOptions.None);
            string url2 = string.Format("{0}?ec={1}", UniversalDeepLinkManager.URLScheme, array[array.Length - 1]);
            ImaginationOverflow.UniversalDeepLinking.DeepLinkManager.Instance.ManuallyTriggerDeepLink(url2);
            Close();
        }, true),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), delegate
                {
                    // Cancel brings back the scan hints; Update resumes capturing once the popup
                    // is gone.
                    focus_.SetActive(true);
                    notice_.gameObject.SetActive(true);
                }, true), 1000);
            popup.SetBodyWidth(800);
        }
        #endregion

        #region スレッド処理
        /// <summary>
        /// Each pass sleeps for DefaultThreadSleepMS, then decodes the pending frame, if there is
        /// one, under the lock.
        /// </summary>
        private void ThreadWork()
        {
            // スレッドが終了するまで繰り返す
            while (!threadDone_)
            {
                Thread.Sleep(DefaultThreadSleepMS);

                lock (sync_)
                {
                    if (decoding_)
                    {
                        // If Close has cleared the reader, the flag is still cleared, but no
                        // result is written.
                        if (barcodeReader_ != null && textureInfo_ != null)
                        {
                            var result = barcodeReader_.Decode(textureInfo_.rawRGB, textureInfo_.width, textureInfo_.height);
                            qrcode_ = result != null ? result.Text : string.Empty;
                        }

                        decoding_ = false;
                    }
                }
            }
        }
        #endregion

        #region 内部クラス
        private class TextureInfo
        {
            public Color32[] rawRGB;
            public int width;
            public int height;
        }
        #endregion
    }
}

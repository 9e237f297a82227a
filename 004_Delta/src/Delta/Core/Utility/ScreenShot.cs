/*
 * Renders the attached camera into an offscreen RenderTexture and copies the result into a
 * caller's Texture2D through an asynchronous GPU readback, then invokes a callback. TakeScreenShot
 * creates the render texture on first use and starts CaptureToReadPixels. That coroutine waits for
 * any readback in progress, matches the render texture's size to the target, renders once, and
 * starts SplitReadPixels. isSplitReadingPixels stays set for the whole readback, so a new capture
 * waits rather than rendering over the shared texture mid-read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Experimental.Rendering;
using Unity.Collections;

namespace Delta.Core.Utility
{
    [RequireComponent(typeof(Camera))]
    public class ScreenShot : MonoBehaviour
    {
        Camera cam;
        RenderTexture renderTexture;

        [SerializeField, Range(1, 100)]
        int numSplitRead = 10;

        /// <summary>
        /// True from the start of SplitReadPixels until after the callback has run.
        /// </summary>
        public bool isSplitReadingPixels { get; private set; }
        bool isDirectXAPI;

        void Start()
        {
            var currentApi = SystemInfo.graphicsDeviceType;
            isDirectXAPI = currentApi == GraphicsDeviceType.Direct3D9 || currentApi == GraphicsDeviceType.Direct3D11 || currentApi == GraphicsDeviceType.Direct3D12;
            cam = GetComponent<Camera>();
        }

        public void TakeScreenShot(Texture2D target, System.Action onShotCallback)
        {
            // A null target only logs a warning, and the callback is never invoked.
            if (target == null)
            {
                Debug.LogWarning("Target Texture is null");
                return;
            }

            if (renderTexture == null)
            {
                // The render texture is sized from the first target and reused, and it is recreated
                // in CaptureToReadPixels when a later target has a different size.
                renderTexture = new RenderTexture(target.width, target.height, 16, RenderTextureFormat.ARGB32);
            }

            StartCoroutine(CaptureToReadPixels(target, onShotCallback));
        }

        /// <summary>
        /// 画像保存処理が終わるまで待つ
        /// </summary>
        IEnumerator CaptureToReadPixels(Texture2D target, Action onShotCallback)
        {
            // schreenShotが終わるまで待つ
            while (isSplitReadingPixels) yield return null;

            // Replacing a texture of the wrong size keeps the pixel count read back equal to the
            // target's width times height.
            if (renderTexture.width != target.width || renderTexture.height != target.height)
            {
                if (RenderTexture.active == renderTexture) RenderTexture.active = null;
                renderTexture.Release();
                Destroy(renderTexture);
                renderTexture = new RenderTexture(target.width, target.height, 16, RenderTextureFormat.ARGB32);
            }

            // 一時的にターゲットテクスチャをセット
            var targetTexture = cam.targetTexture;
            // The camera's own target texture is saved and restored around a single Render call,
            // so its normal output is unchanged.
            cam.targetTexture = renderTexture;

            // 描画
            cam.Render();

            //カメラのターゲットとしていたテクスチャを元に戻す
            cam.targetTexture = targetTexture;

            ScreenShotTask task = new ScreenShotTask
            {
                tmpRenderTexture = renderTexture,
                screenShotTargetTexture = target,
                onShotCallback = onShotCallback
            };

            // ピクセルを読み込む
            StartCoroutine(SplitReadPixels(task));
        }

        /// <summary>
        /// GPU上のビデオメモリを分割して読み込み → CPU上のメインメモリに転送
        /// </summary>
        IEnumerator SplitReadPixels(ScreenShotTask task)
        {
            isSplitReadingPixels = true;

            var queue = new Queue<AsyncGPUReadbackRequest>();

            //ビデオメモリからRenderTextureの内容を読み取る
            RenderTexture.active = task.tmpRenderTexture;

            Graphics.Blit(null, task.tmpRenderTexture);

            // A single mip-0 readback request is queued; the loop below yields one frame at a time
            // until it is done or reports an error.
            var request = AsyncGPUReadback.Request(task.tmpRenderTexture, mipIndex: 0);
            queue.Enqueue(request);

            // ビデオメモリからデータを読み終わるまで1フレーム待つ
            while (queue.Count > 0)
            {
                //ビデオメモリからのデータ読み込み処理を終了させる。
                var req = queue.Peek();

                // On an error the request is dropped and the target keeps its old pixels, but the
                // callback below still runs.
                if (req.hasError)
                {
                    //エラー処理

                    Debug.Log("GPU readback error detected.");
                    queue.Dequeue();
                }
                else if (req.done)
                {
                    //ビデオメモリからのデータ書き込みの完了したなら

                    //テクスチャにビデオメモリからのデータをセットする。
                    NativeArray<Color32> data = req.GetData<Color32>();

                    // The data is read as Color32, one per pixel of the 32-bit render texture;
                    // Apply then uploads the new pixels of the target texture.
                    task.screenShotTargetTexture.SetPixels32(data.ToArray());
                    task.screenShotTargetTexture.Apply();
                    queue.Dequeue();
                }
                else
                {
                    //終了していないのなら1フレーム待つ
                    yield return null;
                }
            }

            task.onShotCallback?.Invoke();

            // Clearing the flag lets any waiting CaptureToReadPixels proceed.
            isSplitReadingPixels = false;
        }

        /// <summary>
        /// Bundles everything SplitReadPixels needs for one capture.
        /// </summary>
        class ScreenShotTask
        {
            //ビデオメモリ上に展開するためのテクスチャデータ
            public RenderTexture tmpRenderTexture;

            //ビデオメモリから読み取ったデータを入れるテクスチャデータ
            public Texture2D screenShotTargetTexture;

            //スクリーンショットを撮った時に呼ばれる処理
            public Action onShotCallback;
        }
    }
}

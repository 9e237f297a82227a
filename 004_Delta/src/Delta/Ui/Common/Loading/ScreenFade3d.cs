/*
 * Fades the screen by drawing a quad over the whole viewport after the camera renders, tinted with
 * fadeMaterial's color while the fade coroutines animate its alpha. Create adds the component to
 * the device camera, because Unity calls OnPostRender only on components attached to a camera.
 * Initialize must run before any fade, since it builds the material. FadeIn goes from opaque to
 * clear and then removes the component; FadeOut goes from clear to opaque and keeps drawing, which
 * leaves the screen covered.
 */
using Delta.Device;
using System.Collections;
using UnityEngine;

namespace Delta.Ui.Common.Loading
{
    /// <summary>
    /// 暗転(Fade)スクリーン.
    /// </summary>
    public class ScreenFade3d : ScreenBase
    {
        /// <summary>
        /// 暗転シェーダー.
        /// </summary>
        public Shader fadeShader;

        /// <summary>
        /// 暗転マテリアル.
        /// </summary>
        private Material fadeMaterial;

        private bool postRendering;
        private GameObject loadingCameraResouce;

        public static ScreenFade3d Create()
        {
            // Returns null when DeviceTypeManager has no camera.
            var obj = DeviceTypeManager.Instance.Camera_?.gameObject.AddComponent<ScreenFade3d>();

            return obj;
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        public void Initialize()
        {
            fadeMaterial = new Material(Shader.Find("Transparent/Diffuse"));
            return;
        }
        private void OnDestroy()
        {
            if (fadeMaterial != null)
            {
                Destroy(fadeMaterial);
            }
            if(loadingCameraResouce != null)
            {
                Destroy(loadingCameraResouce);
            }
        }

        /// <summary>
        /// フェードイン
        /// </summary>
        protected override IEnumerator FadeIn()
        {
            var elapsedTime = 0.0f;

            // The inherited fadeColor's alpha is overwritten, so the fade always starts fully
            // opaque, whatever alpha was configured.
            fadeColor.a = 1.0f;

            Color color = fadeMaterial.color = fadeColor;

            isFading = true;
            postRendering = true;

            while (elapsedTime < fadeTime)
            {
                yield return new WaitForEndOfFrame();
                elapsedTime += Time.deltaTime;

                // Example: with fadeTime 0.5, alpha is 0.5 after 0.25 seconds; Clamp01 holds it at
                // 0 once the time has run out.
                color.a = 1.0f - Mathf.Clamp01(elapsedTime / fadeTime);
                fadeMaterial.color = color;
            }

            isFading = false;
            postRendering = false;
            // Destroying the component triggers OnDestroy, which frees the material and the
            // loading camera object.
            Destroy(this);
        }


        /// <summary>
        /// フェードアウト
        /// </summary>
        protected override IEnumerator FadeOut()
        {
            float elapsedTime = 0.0f;

            fadeColor.a = 0.0f;

            Color color = fadeMaterial.color = fadeColor;

            isFading = true;
            postRendering = true;

            while (elapsedTime < fadeTime)
            {
                yield return new WaitForEndOfFrame();
                elapsedTime += Time.deltaTime;

                color.a = 0.0f + Mathf.Clamp01(elapsedTime / fadeTime);
                fadeMaterial.color = color;
            }

            // postRendering stays true, so the quad keeps being drawn at full alpha after the fade
            // ends.
            isFading = false;
        }


        void OnPostRender()
        {
            if (this.postRendering)
            {
                fadeMaterial.SetPass(0);

                GL.PushMatrix();
                // LoadOrtho maps 0..1 to the viewport, so the quad from (0,0) to (1,1) covers all
                // of it; PushMatrix and PopMatrix keep the camera's matrices intact.
                GL.LoadOrtho();

                GL.Color(fadeMaterial.color);
                GL.Begin(GL.QUADS);

                GL.Vertex3(0f, 0f, -12f);
                GL.Vertex3(0f, 1f, -12f);
                GL.Vertex3(1f, 1f, -12f);
                GL.Vertex3(1f, 0f, -12f);

                GL.End();
                GL.PopMatrix();
            }
        }
    }
}

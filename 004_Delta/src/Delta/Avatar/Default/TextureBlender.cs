/*
 * Combines several source textures into one 512x512 texture on the GPU and copies the result back
 * into a CPU-side Texture2D. Callers size the slot arrays with SetBlendTextureCount, fill slots
 * through LoadAndSetTexture or SetTexture, then call Blend. Blend runs a coroutine that pushes the
 * slot textures and their enable flags into the material, renders the CustomRenderTexture, reads
 * it back into blendedTexture_ and invokes the callback. The slot arrays, the enable flags and the
 * native readback buffer are shared by all these steps, so SetBlendTextureCount must run before
 * any slot is touched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Profiling;
using Unity.Collections;
using Delta.Core.Asset_Bundle;

namespace Delta.Avatar.Default {
    public class TextureBlender : TextureLoader {
        /// <summary>
        /// SetBlendTextureCount rejects slot counts above this value, and it is also the fixed
        /// length of isEnableTextures.
        /// </summary>
        private const int BLEND_MAX_COUNT = 10;
        private const int TASK_COUNT_MAX = 8;
        
        protected const int DEFAULT_BLENDED_TEXTURE_WIDTH = 512;
        protected const int DEFAULT_BLENDED_TEXTURE_HEIGHT = 512;

        protected Texture2D[] textures_;
        /// <summary>
        /// Per-slot flags: 1 when the slot holds a texture, 0 otherwise. They are floats because
        /// they go to the shader through SetFloatArray, which always sends all ten entries whatever
        /// the slot count.
        /// </summary>
        protected float[] isEnableTextures = new float[BLEND_MAX_COUNT];

        protected Texture2D blendedTexture_;
        /// <summary>
        /// Persistent allocation, so it is disposed in OnDestroy. 512*512 = 262144 Color32 values
        /// at 4 bytes each matches one ARGB32 frame of blendedTexture_ exactly.
        /// </summary>
        private NativeArray<Color32> buffer_ = new NativeArray<Color32>(DEFAULT_BLENDED_TEXTURE_WIDTH * DEFAULT_BLENDED_TEXTURE_HEIGHT, Allocator.Persistent);
        
        protected string[] textureNames_;

        protected Material material_ = null;
        protected CustomRenderTexture customRenderTexture_ = null;
  
        /// <summary>
        /// The render target size is written as 512 here and must stay equal to the
        /// DEFAULT_BLENDED_TEXTURE size constants, or the readback into buffer_ and blendedTexture_
        /// no longer fits.
        /// </summary>
        protected virtual void Awake() {
            CreateBlendedTexture();
            
            material_ = new Material(Shader.Find("Unlit/Texture"));

            customRenderTexture_ = new CustomRenderTexture(512, 512, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            customRenderTexture_.anisoLevel = 0;
            customRenderTexture_.depth = 0;
            customRenderTexture_.filterMode = FilterMode.Point;
            customRenderTexture_.dimension = TextureDimension.Tex2D;
            customRenderTexture_.doubleBuffered = false;
            customRenderTexture_.shaderPass = 0;
            customRenderTexture_.initializationSource = CustomRenderTextureInitializationSource.Material;
            // OnDemand means nothing is drawn until BlendCoroutine calls Initialize.
            customRenderTexture_.initializationMode = CustomRenderTextureUpdateMode.OnDemand;
            customRenderTexture_.updateMode = CustomRenderTextureUpdateMode.OnDemand;
            customRenderTexture_.autoGenerateMips = false;
            customRenderTexture_.useMipMap = false;
            // Blend renders through Initialize, which draws with initializationMaterial, so that
            // material must be material_ as well.
            customRenderTexture_.initializationMaterial = customRenderTexture_.material = material_;
            customRenderTexture_.Create();
                
        }

        /// <summary>
        /// Clear runs before material_ is destroyed; ClearSourceTextures checks material_ for null,
        /// so this order is not required for correctness.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            Clear();
            Destroy(material_);
            Destroy(customRenderTexture_);
            buffer_.Dispose();
        }

        /// <summary>
        /// Source textures are instantiated rather than shared, so each blender can destroy its own
        /// copies. The blended texture is not copied, so Blend must run again before this blender's
        /// result matches the source.
        /// </summary>
        public void DeepCopy(TextureBlender srcTextureBlender) {
            textures_ = new Texture2D[srcTextureBlender.textures_.Length];
            this.textureNames_ = new string[srcTextureBlender.textureNames_.Length];

            for(int i = 0; i < textures_.Length; i++) {
                if(srcTextureBlender.textures_[i] == null) {
                    textures_[i] = null;
                }
                else {
                    textures_[i] = GameObject.Instantiate(srcTextureBlender.textures_[i]) as Texture2D;
                }
            }

            for(int i = 0; i < textureNames_.Length; i++) {
                textureNames_[i] = srcTextureBlender.textureNames_[i];
            }

            for(int i = 0; i < isEnableTextures.Length; i++) {
                isEnableTextures[i] = srcTextureBlender.isEnableTextures[i];
            }
        }

        /// <summary>
        /// Destroys the slot textures and the blended output. BlendCoroutine rebuilds the output on
        /// its next run.
        /// </summary>
        public void Clear() {
            ClearSourceTextures();
            Destroy(blendedTexture_);
            blendedTexture_ = null;
        }

        /// <summary>
        /// Names are reset to "" so a later LoadAndSetTexture with a real name reloads. All ten
        /// flags are cleared and sent to the material even when textures_ is still null.
        /// </summary>
        public void ClearSourceTextures() {
            if(textures_ != null) {
                for(int i = 0; i < textures_.Length; i++) {
                    Destroy(textures_[i]);
                    textures_[i] = null;
                    textureNames_[i] = "";
                    if (material_ != null) material_.SetTexture(string.Format("_SrcTexture_{0}", i), null);
                }
            }

            for(int i = 0; i < isEnableTextures.Length; i++) {
                isEnableTextures[i] = 0;
            }

            if (material_ != null) material_.SetFloatArray("_IsEnableTextures", isEnableTextures);
        }

        /// <summary>
        /// An over-limit count only logs and leaves the current arrays as they are. Otherwise the
        /// old slots are destroyed before the arrays are replaced, and the new name entries start
        /// as null, not "".
        /// </summary>
        public virtual void SetBlendTextureCount(int texture_count) {
            // @note ブレンドを行うシェーダーの調整にも手を入れる必要がある。
            if (BLEND_MAX_COUNT >= texture_count) {
                ClearSourceTextures();
                textures_ = new Texture2D[texture_count];
                textureNames_ = new string[texture_count];
            }
            else {
                Debug.LogError($"ブレンド可能なテクスチャ枚数を超える値({texture_count})が指定されました。");
            }
        }

        /// <summary>
        /// When the slot already has this name, nothing is loaded and the callback runs at once. A
        /// failed load still stores the null texture (flag 0) under the requested name.
        /// </summary>
        public virtual void LoadAndSetTexture(int texture_index, string texture_name, Action callback) {
            if (textureNames_[texture_index] == texture_name) {
                callback?.Invoke();
                return;
            }
            LoadTexture(texture_name, (tex) => {
                SetTexture(texture_index, tex, texture_name);
                textureNames_[texture_index] = texture_name;
                callback?.Invoke();
            });
        }

        /// <summary>
        /// Takes ownership of texture and destroys the previous one in the slot. The material is
        /// not updated here; new slot contents reach the shader only on the next Blend.
        /// </summary>
        public virtual void SetTexture(int texture_index, Texture2D texture) {
            textureNames_[texture_index] = "";
            Destroy(textures_[texture_index]);
            textures_[texture_index] = texture;
            if (texture != null) {
                isEnableTextures[texture_index] = 1;
            }
            else {
                isEnableTextures[texture_index] = 0;
            }
        }

        /// <summary>
        /// The name is written after the call because the other overload blanks it.
        /// </summary>
        public void SetTexture(int texture_index, Texture2D texture, string texture_name) {
            SetTexture(texture_index, texture);
            textureNames_[texture_index] = texture_name;

        }

        public virtual Texture2D GetTexture(int texture_index) {
            return textures_[texture_index];
        }

        public virtual string GetTextureName(int texture_index) {
            return textureNames_[texture_index];
        }

        /// <summary>
        /// Returns at once. The callback fires after readback on a later frame, and concurrent
        /// calls share buffer_ and the material.
        /// </summary>
        public virtual void Blend(Action callback) {
            StartCoroutine(BlendCoroutine(callback));
        }

        private IEnumerator BlendCoroutine(Action callback) {
            // Needed after Clear, which destroys and nulls the output.
            if (blendedTexture_ == null) {
                CreateBlendedTexture();
            }
            // material_ and customRenderTexture_ are only created in Awake, so a Blend started
            // earlier waits here frame by frame.
            while (material_ == null || customRenderTexture_ == null || blendedTexture_ == null)
            {
                yield return null;
            }

            for (int i = 0; i < textures_.Length; i++)
            {
                material_.SetTexture(string.Format("_SrcTexture_{0}", i), textures_[i]);
            }
            
            material_.SetFloatArray("_IsEnableTextures", isEnableTextures);

            // Initialize draws the render target once with the current material properties.
            customRenderTexture_.Initialize();

            // Waits until rendering for this frame is finished before reading the target.
            yield return new WaitForEndOfFrame();
            if(SystemInfo.supportsAsyncGPUReadback) {
                // Copies into buffer_ with the same ARGB32 layout as blendedTexture_, so the raw
                // bytes can be loaded without conversion.
                var reqest = AsyncGPUReadback.RequestIntoNativeArray(ref buffer_, customRenderTexture_, 0, TextureFormat.ARGB32, null);
                while(!reqest.done) {
                    yield return null;
                }
                blendedTexture_.LoadRawTextureData(buffer_);
                blendedTexture_.Apply(false);
            }
            else {
                // @note GetActiveRenderTextureがたまにアクティブのレンダーテクスチャのポインタとは異なる値が帰ってくるのでスタックしてる
                var a = RenderTexture.active;
                // ReadPixels reads from whatever render texture is active, so the target is
                // swapped in and the previous one restored afterwards.
                RenderTexture.active = customRenderTexture_;
                blendedTexture_.ReadPixels(new Rect(0, 0, customRenderTexture_.width, customRenderTexture_.height), 0, 0, false);
                blendedTexture_.Apply(false);
                RenderTexture.active = a;
            }

            callback?.Invoke();
        }
        
        /// <summary>
        /// Replaces any existing output with a point-filtered texture without mipmaps, matching the
        /// render target's settings.
        /// </summary>
        private void CreateBlendedTexture() {
            Destroy(blendedTexture_);
            blendedTexture_ = new Texture2D(DEFAULT_BLENDED_TEXTURE_WIDTH, DEFAULT_BLENDED_TEXTURE_HEIGHT, TextureFormat.ARGB32, false);
            blendedTexture_.filterMode = FilterMode.Point;
        }
        
        public virtual Texture2D GetBlendedTexture() {
            return blendedTexture_;
        }

        /// <summary>
        /// Frees the source copies but keeps names, flags and the blended result. A later Blend
        /// would bind null textures while the flags still say enabled.
        /// </summary>
        public void ClearIntermediateTexture() {
            for(int i = 0; i < textures_.Length; i++) {
                Destroy(textures_[i]);
                textures_[i] = null;
            }
            return;
        }

        // テクスチャの総サイズをメモリサイズで返す
        public long GetTotalTextureSize() {
            long total = 0;

            foreach(Texture2D t in textures_) {
                if(t == null) continue;
                long size = Profiler.GetRuntimeMemorySizeLong(t);
                total += size;
            }
            if(blendedTexture_ != null) {
                long size = Profiler.GetRuntimeMemorySizeLong(blendedTexture_);
                total += size;
            }

            return total;
        }
    }
}

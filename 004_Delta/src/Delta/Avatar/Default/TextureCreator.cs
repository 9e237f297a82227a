/*
 * Colors grayscale avatar-part textures, one slot per Type value. Each part is rendered through a
 * shader material into a 512x512 render target, and the pixels are read back into a new Texture2D.
 * Callers load a main texture and an optional mask for a part, set its base, light and dark
 * colors, then yield on Create(type). The stored result is available through GetCreatedTexture.
 * All parts share one material and one render target, so overlapping Create calls would overwrite
 * each other's inputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Profiling;

using Delta.Core.Config;
using Delta.Core.Asset_Bundle;
using UnityEngine.Rendering.PostProcessing;
using Valve.Newtonsoft.Json.Linq;

namespace Delta.Avatar.Default
{
    public sealed class TextureCreator : TextureLoader
    {
        /// <summary>
        /// Values index every per-part array; Max is the array length (7), not a part.
        /// </summary>
        public enum Type
        {
            Hair = 0,
            Eyebrow,
            Pupil,
            Tops,
            Bottoms,
            Shoes,
            AccessoryFace,

            Max,
        };

        private const int DEFAULT_TEXTURE_WIDTH = 512;
        private const int DEFAULT_TEXTURE_HEIGHT = 512;

        /// <summary>
        /// Colors default to transparent black until set.
        /// </summary>
        Color[] baseColors_ = new Color[(int)Type.Max];
        Color[] lightColors_ = new Color[(int)Type.Max];
        Color[] darkColors_ = new Color[(int)Type.Max];

        /// <summary>
        /// Compared in LoadAndSetTexture to skip reloading the same name.
        /// </summary>
        string[] textureNames_ = new string[(int)Type.Max];
        string[] masktextureNames_ = new string[(int)Type.Max];
        Texture2D[] mainTextures_ = new Texture2D[(int)Type.Max];
        Texture2D[] maskTextures_ = new Texture2D[(int)Type.Max];
        
        /// <summary>
        /// Rendered results, owned and destroyed by this component.
        /// </summary>
        Texture2D[] createdTextures_ = new Texture2D[(int)Type.Max];

        Material material_ = null;
        CustomRenderTexture customRenderTexture_ = null;



        void Awake()
        {
            material_ = new Material(Shader.Find("MiviVik/TexFactoryShader"));
            CreateRenderTextureAwake();
            
        }

        /// <summary>
        /// The render target is only built here and in no other method, so once
        /// ClearIntermediateResources destroys it, it does not come back.
        /// </summary>
        private void CreateRenderTextureAwake() {
            customRenderTexture_ = new CustomRenderTexture(DEFAULT_TEXTURE_WIDTH, DEFAULT_TEXTURE_HEIGHT, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            customRenderTexture_.anisoLevel = 0;
            customRenderTexture_.depth = 0;
            customRenderTexture_.filterMode = FilterMode.Point;
            customRenderTexture_.dimension = TextureDimension.Tex2D;
            customRenderTexture_.doubleBuffered = false;
            customRenderTexture_.shaderPass = 0;
            customRenderTexture_.initializationSource = CustomRenderTextureInitializationSource.Material;
            customRenderTexture_.initializationMode = CustomRenderTextureUpdateMode.OnDemand;
            customRenderTexture_.updateMode = CustomRenderTextureUpdateMode.OnDemand;
            customRenderTexture_.autoGenerateMips = false;
            customRenderTexture_.useMipMap = false;
            customRenderTexture_.initializationMaterial = customRenderTexture_.material = material_;
            customRenderTexture_.name = "TextureCreatorRenderTarget";
            customRenderTexture_.Create();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            foreach(Texture2D tex in mainTextures_)
            {
                if (tex != null)
                {
                    Destroy(tex);
                }
            }
            foreach(Texture2D tex in createdTextures_)
            {
                if (tex != null)
                {
                    Destroy(tex);
                }
            }
            Destroy(material_);

            if(customRenderTexture_ != null) {
                Destroy(customRenderTexture_);
            }
        }
        
        /// <summary>
        /// Same name means no reload and an immediate callback.
        /// </summary>
        public void LoadAndSetTexture(Type type, string texture_name, Action callback) {
            if (textureNames_[(int) type] == texture_name) {
                callback?.Invoke();
                return;
            }
            LoadTexture(texture_name, (tex) => {
                // SetTexture records the loaded copy's object name, which Instantiate suffixes
                // with "(Clone)". The next line overwrites it with texture_name so that a repeated
                // call with the same texture_name is recognised.
                SetTexture(type, tex);
                textureNames_[(int) type] = texture_name;
                callback?.Invoke();
            });
        }

        /// <summary>
        /// No name check: every call loads a fresh copy and replaces the current mask.
        /// </summary>
        public void LoadAndSetMaskTexture(Type type, string texture_name, Action callback = null)
        {
            LoadTexture(texture_name, (tex) => {
                SetMaskTexture(type, tex);
                masktextureNames_[(int)type] = texture_name;
                callback?.Invoke();
            });
        }

        /// <summary>
        /// A null texture clears the slot and its name. The previous main texture is destroyed, and
        /// ownership of the new one passes here.
        /// </summary>
        public void SetTexture(Type type, Texture2D texture)
        {
            textureNames_[(int)type] = texture?.name;
            Destroy(mainTextures_[(int)type]);
            mainTextures_[(int)type] = texture;
        }

        public void SetMaskTexture(Type type, Texture2D texture)
        {
            Destroy(maskTextures_[(int)type]);
            maskTextures_[(int)type] = texture;
        }

        public void SetBaseColor(Type type, Color color)
        {
            baseColors_[(int)type] = color;
        }

        public void GetBaseColor(Type type, out Color color)
        {
            color = baseColors_[(int)type];
        }

        public void SetLightColor(Type type, Color color)
        {
            lightColors_[(int)type] = color;
        }

        public void GetLightColor(Type type, out Color color)
        {
            color = lightColors_[(int)type];
        }

        public void SetDarkColor(Type type, Color color)
        {
            darkColors_[(int)type] = color;
        }

        public void GetDarkColor(Type type, out Color color)
        {
            color = darkColors_[(int)type];
        }

        public Texture2D GetCreatedTexture(Type type)
        {
            return createdTextures_[(int)type];
        }

        public string GetTextureName(Type type) {
            return textureNames_[(int)type];
        }

        /// <summary>
        /// Wrapping CreateCoroutine lets callers yield until readback is complete.
        /// </summary>
        public IEnumerator Create(Type type)
        {
            yield return StartCoroutine(CreateCoroutine(type));
        }
        private IEnumerator CreateCoroutine(Type type)
        {
            int index = (int)type;

            // The old result is destroyed first, so references obtained earlier from
            // GetCreatedTexture become invalid. Without a main texture the slot stays null.
            Destroy(createdTextures_[index]);
            createdTextures_[index] = null;

            if (mainTextures_[index] == null)
            {
                yield break;
            }

            createdTextures_[index] = new Texture2D(DEFAULT_TEXTURE_WIDTH, DEFAULT_TEXTURE_HEIGHT, TextureFormat.ARGB32, false);
            createdTextures_[index].filterMode = FilterMode.Bilinear;
            // An unnamed texture gets a fallback name, for example "TextureCreatorNoName_Hair" for
            // Type.Hair.
            if (textureNames_[index] != null && textureNames_[index] != "") {
                createdTextures_[index].name = textureNames_[index];
            } else {
                createdTextures_[index].name = "TextureCreatorNoName_" + type.ToString();
            }
            // The mask may be null when none was loaded for this part.
            material_.SetTexture("_GrayScaleTexture", mainTextures_[index]);
            material_.SetTexture("_MaskTexture", maskTextures_[index]);
            material_.SetColor("_BaseColor1", baseColors_[index]);
            material_.SetColor("_BaseColor2", lightColors_[index]);
            material_.SetColor("_BaseColor3", darkColors_[index]);

            // Update draws with material_ using the properties just set; the wait lets that
            // frame's rendering finish before the pixels are read.
            customRenderTexture_.Update();
            yield return new WaitForEndOfFrame();
            var a = RenderTexture.active;
            // ReadPixels reads from the active render texture, so the previous one is saved and
            // restored.
            RenderTexture.active = customRenderTexture_;
            createdTextures_[index].ReadPixels(new Rect(0, 0, customRenderTexture_.width, customRenderTexture_.height), 0, 0);
            createdTextures_[index].Apply();
            RenderTexture.active = a;
        }


        /// <summary>
        /// Pupil, Eyebrow and AccessoryFace results survive; all other results, every main texture
        /// and the render target are freed. Masks, colors and names are left untouched.
        /// </summary>
        public void ClearIntermediateResources()
        {
            for(int i = 0; i < mainTextures_.Length; i++)
            {
                if (mainTextures_[i] != null)
                {
                    Destroy(mainTextures_[i]);
                    mainTextures_[i] = null;
                }
            }
            for (int i = 0; i < createdTextures_.Length; i++)
            {
                if(i != (int)Type.Pupil && i != (int)Type.Eyebrow && i != (int)Type.AccessoryFace && createdTextures_[i] != null)
                {
                    Destroy(createdTextures_[i]);
                    createdTextures_[i] = null;
                }
            }

            Destroy(customRenderTexture_);
            customRenderTexture_ = null;

            return;
        }

        /// <summary>
        /// Unlike TextureBlender, this total includes the render target while it exists. Masks are
        /// not counted.
        /// </summary>
        public long GetTotalTextureSize()
        {
            long total = 0;

            foreach(Texture2D t in mainTextures_) {
                if (t == null) continue;
                long size = Profiler.GetRuntimeMemorySizeLong(t);
                total += size;
            }
            foreach(Texture2D t in createdTextures_)
            {
                if (t == null) continue;
                long size = Profiler.GetRuntimeMemorySizeLong(t);
                total += size;
            }
            if(customRenderTexture_ != null) {
                long size = Profiler.GetRuntimeMemorySizeLong(customRenderTexture_);
                total += size;
            }

            return total;
        }
    }
}

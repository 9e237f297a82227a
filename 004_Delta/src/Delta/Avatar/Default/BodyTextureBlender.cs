/*
 * Adapts a generic texture blender to body layers by casting a two-value layer enum to the base
 * class's integer slot indices and forwarding each call. On wake it names the blended output and
 * reserves two blend slots, one per layer.
 */
using UnityEngine;
using System;
using UniRx;
using UniRx.Async;


namespace Delta.Avatar.Default {
    public sealed class BodyTextureBlender : TextureBlender {
        /// <summary>
        /// Max equals 2, the same count passed to SetBlendTextureCount.
        /// </summary>
        public enum Type {
            Skin = 0,
            Socks,
            Max,
        }

        // 생성된 텍스쳐
        protected override void Awake() {
            base.Awake();
            blendedTexture_.name = "BodyBlendedTexture";

            // 텍스쳐 메모리 낭비가 너무 심각합니다. 2 까지 할당합시다. 
            SetBlendTextureCount( 2 );
        }



        /// <summary>
        /// Skin maps to slot 0 and Socks to slot 1.
        /// </summary>
        public void LoadAndSetTexture(Type type, string texture_name, Action callback) {
            this.LoadAndSetTexture((int)type, texture_name, callback);
        }

        public void SetTexture(Type type, Texture2D texture) {
            this.SetTexture((int)type, texture);
        }


        public  void SetTexture(Type type, Texture2D texture, string texture_name) {
            base.SetTexture((int)type, texture, texture_name);
        }

        public string GetTextureName(Type type) {
            return base.GetTextureName((int)type);
        }
    }
}

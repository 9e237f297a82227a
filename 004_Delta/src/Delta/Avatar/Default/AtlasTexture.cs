/*
 * Packs up to five per-part textures into one atlas with Texture2D.PackTextures.
 * SetTextureOrder(string[]) must run first: it maps each part Type to a slot index, and
 * SetTexture, LoadAndSetTexture and GetTexture ignore any Type without a slot. The component owns
 * its textures: it destroys a texture replaced in a slot, a texture passed for an unregistered
 * Type, and everything left at OnDestroy. Awake creates the atlas; Clear destroys it along with
 * the order table, and the next PackTextures call recreates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

namespace Delta.Avatar.Default
{
    /// <summary>
    /// パーツごとに分けられているテクスチャをアトラス化するコンポーネント
    /// </summary>
    public sealed class AtlasTexture : TextureLoader
    {
        /// <summary>
        /// アトラス化する単位の種類
        /// </summary>
        public enum Type
        {
            Hair = 0,
            Face,
            Tops,
            Bottoms,
            Shoes,
            /// <summary>
            /// Max sizes the slot arrays (5); SetTextureOrder matches the names before it as
            /// substrings of texture names.
            /// </summary>
            Max,
        };

        /// <summary>
        /// アトラス化した後の一辺のピクセル数
        /// ※非同期で読み込んだ後に変更することはできません。
        /// ※変更する場合は起動時に行ってください。
        /// </summary>
        public static int AtlasTextureSize = 1024;

        #region MonoBehaviour functions

        private void Awake()
        {
            CreateAtlasTexture();
        }

        /// <summary>
        /// 破棄が呼ばれた時のコールバック
        /// </summary>
        protected override void OnDestroy()
        {
            // The base cleanup runs first, then every slot texture and the atlas are destroyed.
            base.OnDestroy();
            foreach (var texture in textures_)
            {
                Destroy(texture);
            }

            Destroy(atlasTexture_);
        }

        #endregion


        #region instance methods

        /// <summary>
        /// 空のアトラステクスチャを作成する
        /// ※元テクスチャとなるものはSetTexture関数で別途設定が必要。
        /// </summary>
        private void CreateAtlasTexture()
        {
            if (atlasTexture_ == null)
            {
                // The atlas size is read only here, so changing AtlasTextureSize later affects
                // only a newly created atlas and the limit passed to PackTextures; the format is
                // DXT5 with no mipmaps and point filtering.
                atlasTexture_ = new Texture2D(AtlasTextureSize, AtlasTextureSize, TextureFormat.DXT5, false);
                atlasTexture_.name = "AtlasTexture";
                atlasTexture_.filterMode = FilterMode.Point;
            }
        }

        /// <summary>
        /// 全テクスチャを破棄
        /// </summary>
        public void Clear()
        {
            ClearSourceTextures();
            Destroy(atlasTexture_);
            atlasTexture_ = null;
            // With the order table empty, SetTextureOrder must run again before any texture can be
            // set.
            textureOrderDic_.Clear();
        }

        /// <summary>
        /// 元テクスチャを全て破棄する
        /// </summary>
        public void ClearSourceTextures()
        {
            for (int count = 0; count < textures_.Length; count++)
            {
                Destroy(textures_[count]);
                textures_[count] = null;
                textureNames_[count] = "";
            }
        }


        /// <summary>
        /// テクスチャ名が異なる場合に非同期で読み込んでアトラステクスチャのパックを行う
        /// </summary>
        /// <param name="type">読み込む種別</param>
        /// <param name="texture_name">元テクスチャのファイル名</param>
        /// <param name="callback">コールバック</param>
        public void LoadAndSetTexture(Type type, string texture_name, Action callback)
        {
            // Nothing happens, and callback is not called, when the Type has no slot or its slot
            // already records this file name.
            if (textureOrderDic_.ContainsKey(type))
            {
                var index = textureOrderDic_[type];
                if (textureNames_[index] != texture_name)
                {
                    // LoadTexture comes from TextureLoader; after SetTexture stores the texture's
                    // own name, the requested file name overwrites it.
                    LoadTexture(texture_name, (tex) =>
                    {
                        SetTexture(type, tex);
                        textureNames_[index] = texture_name;
                        callback?.Invoke();
                    });
                }
            }
        }
        
        /// <summary>
        /// アトラス化する単位のテクスチャを設定する
        /// </summary>
        /// <param name="type">設定先の単位の種類</param>
        public void SetTexture(Type type, Texture2D texture)
        {
            // 設定順が登録されていない種類は設定できない
            if (textureOrderDic_.ContainsKey(type))
            {
                var order = textureOrderDic_[type];
                // A null texture empties the slot and stores a null name.
                textureNames_[order] = (texture == null) ? null : texture.name;
                // The texture previously in the slot is destroyed, so callers must not keep using
                // it.
                Destroy(textures_[order]);
                textures_[order] = texture;
            }
            else
            {
                // A texture for a Type without a slot is destroyed rather than kept.
                Destroy(texture);
            }
        }

        /// <summary>
        /// アトラス化する単位のテクスチャを返す
        /// </summary>
        /// <param name="type">テクスチャを返す種類</param>
        public Texture2D GetTexture(Type type)
        {
            if (textureOrderDic_.ContainsKey(type))
            {
                return textures_[textureOrderDic_[type]];
            }
            return null;
        }

        /// <summary>
        /// アトラス化する単位のテクスチャのファイル名を返す
        /// </summary>
        /// <param name="type">ファイル名を返す種類</param>
        public string GetTextureName(Type type)
        {
            return textureNames_[(int)type];
        }


        /// <summary>
        /// 種類ごとのテクスチャ設定順を登録する
        /// </summary>
        /// <param name="type">アトラス化する単位の種類</param>
        /// <returns>false : 登録済み、true : 新規に登録</returns>
        bool SetTextureOrder(Type type, int texture_order)
        {
            // Only the first registration counts; a repeated Type keeps its first slot.
            var ret = !textureOrderDic_.ContainsKey(type);

            if (ret) textureOrderDic_[type] = texture_order;

            return ret;
        }

        /// <summary>
        /// テクスチャ名から設定順をセットする
        /// </summary>
        /// <param name="texture_names"></param>
        public void SetTextureOrder(string[] texture_names)
        {
            // Slots follow the order of texture_names: ["Face_a", "Hair_b", "Face_c"] gives Face
            // slot 0 and Hair slot 1, and Face_c is skipped without using up a slot index.
            textureOrderDic_.Clear();

            int order = 0;
            foreach(var name in texture_names)
            {
                for (Type type = Type.Hair; type < Type.Max; type++)
                {
                    // Types are tried in enum order and the match is case-sensitive, so a name
                    // containing both Hair and Face maps to Hair; a name matching no Type takes no
                    // slot.
                    if (name.Contains(type.ToString()))
                    {
                        if (SetTextureOrder(type, order) == false) break;

                        order++;
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Unity標準のテクスチャパックを使ったテクスチャのパック
        /// </summary>
        /// <param name="textures"></param>
        /// <returns></returns>
        public Rect[] PackTextures(Texture2D[] textures)
        {
            CreateAtlasTexture();
            // Uses zero padding and a maximum size of AtlasTextureSize; the returned rects give
            // each input's UV area in the atlas, in input order.
            return atlasTexture_.PackTextures(textures, 0, AtlasTextureSize);
        }

        /// <summary>
        /// アトラス化する単位を一体に纏める
        /// </summary>
        public void ConvertToAtlas()
        {
            PackTextures(textures_);
        }

        /// <summary>
        /// アトラス化する単位を一体に纏める ※callbackあり
        /// </summary>
        public void ConvertToAtlas(Action callback)
        {
            StartCoroutine(ConvertToAtlasCoroutine(callback));
        }

        /// <summary>
        ///  ※callbackあり
        /// </summary>
        IEnumerator ConvertToAtlasCoroutine(Action callback)
        {
            // The coroutine has no yield before the callback, so packing and the callback both
            // finish inside the StartCoroutine call.
            ConvertToAtlas();

            callback?.Invoke();

            yield break;
        }

        /// <summary>
        /// アトラステクスチャを返す
        /// </summary>
        public Texture2D GetAtlasTexture()
        {
            return atlasTexture_;
        }

        /// <summary>
        /// 元テクスチャ～アトラステクスチャまで全ての容量を足し合わせたサイズを返す
        /// </summary>
        public long GetPartialTextureSize()
        {
            long sum = 0;

            // Sums the profiler's runtime memory size of every filled slot, then adds the atlas if
            // it exists.
            for (Type type = Type.Hair; type < Type.Max; type++)
            {
                if (textures_[(int)type] != null)
                {
                    var textureSize = Profiler.GetRuntimeMemorySizeLong(textures_[(int)type]);
                    sum += textureSize;
                }
            }

            if (atlasTexture_ != null)
            {
                var textureSize = Profiler.GetRuntimeMemorySizeLong(atlasTexture_);
                sum += textureSize;
            }

            return sum;
        }

        public void ClearIntermediateTexture()
        {
        }
        
        #endregion

        private Texture2D atlasTexture_;
        private string[] textureNames_ = new string[(int)Type.Max];
        private Texture2D[] textures_ = new Texture2D[(int)Type.Max];
        private Dictionary<Type, int> textureOrderDic_ = new Dictionary<Type, int>();
    }
}

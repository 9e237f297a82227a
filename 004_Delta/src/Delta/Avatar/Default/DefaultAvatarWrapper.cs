/*
 * Drives a DefaultAvatar component on the same GameObject. Callers pick gender, body, clothing
 * parts, accessories and colour palettes, usually by master-data ids that the DefaultAvatarCache
 * singleton turns into asset names and hex colour codes. Those lookups use the gender stored on
 * the DefaultAvatar, so gender has to be set before any id is resolved. A load coroutine then
 * rebuilds the model: it waits on the shared IsLoading flag, hides the renderers while
 * DefaultAvatar's SetUp and DressUpByAccessories run, and shows them again before firing a
 * completion callback. Helpers parse colour codes, report memory use and release intermediate
 * textures.
 */
namespace Delta.Avatar.Default
{
    #region Import
    using Delta.Core.Utility;
    using Delta.Network.Container;
    using Delta.Network.Master;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using UnityEngine;
    #endregion
    /// <summary>
    /// Makes Unity add a DefaultAvatar alongside this wrapper. Awake fetches that component, and
    /// every other member uses it without a null check.
    /// </summary>
    [RequireComponent(typeof(DefaultAvatar))]
    public sealed class DefaultAvatarWrapper : MonoBehaviour
    {
        // デフォルトアバター
        private DefaultAvatar defaultAvatar_;
        // ロード中であるかどうか
        private bool isLoading_ = false;
        /// <summary>
        /// True while either this wrapper's load coroutine or the underlying DefaultAvatar reports
        /// loading. The private setter only changes the wrapper's own flag, so the avatar's state
        /// can keep this true after the wrapper has cleared its part.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading_ || defaultAvatar_.IsLoading;
            }
            private set
            {
                isLoading_ = value;
            }
        }

        /// <summary>
        /// Caches the DefaultAvatar once. Any member called before Awake has run would find
        /// defaultAvatar_ still null.
        /// </summary>
        void Awake()
        {
            defaultAvatar_ = gameObject.GetComponent<DefaultAvatar>();
        }

        /// <summary>
        /// Splits a comma-separated list of hex codes into a three-element array. For example,
        /// "FF0000, 00FF00,0000FF" gives red, green and blue; the spaces are tolerated because the
        /// whole string and each piece are trimmed. Fewer than three codes leave the remaining
        /// slots as default Color (all channels zero). A fourth code indexes past the array and
        /// throws IndexOutOfRangeException, and a null text throws at Trim.
        /// </summary>
        public static Color[] ConvertToColors(string text)
        {
            Color[] color = new Color[3];
            text = text.Trim();
            // StringSplitOptions.None keeps empty pieces, so "FF0000,,0000FF" passes an empty
            // string to ConvertToColor, where int.Parse throws FormatException.
            string[] text_array = text.Split(',', StringSplitOptions.None);
            for (int index = 0; text_array.Length > index; ++index)
            {
                color[index] = ConvertToColor(text_array[index]);
            }
            return color;
        }
        #region Color
        /// <summary>
        /// Parses an RRGGBB hex code into an opaque Color, scaling each channel from 0–255 to 0–1.
        /// For "FF8000": hex = 0xFF8000, r = 0xFF/255 = 1.0, g = 0x80/255 ≈ 0.502, b = 0/255 = 0, a
        /// = 1.
        /// </summary>
        public static Color ConvertToColor(string text)
        {
            Color color = new Color();
            text = text.Trim();
            // NumberStyles.HexNumber accepts only hex digits and surrounding white space, so a
            // leading "#" or "0x" makes int.Parse throw FormatException. Any bits above the low 24
            // are dropped by the masks below.
            int hex = int.Parse(text, NumberStyles.HexNumber);
            // Each channel is masked, then shifted down to 0–255 before dividing: r takes bits
            // 16–23, g bits 8–15 and b bits 0–7.
            color.r = ((float)((hex & 0xFF0000) >> 16)) / 255.0f;
            color.g = ((float)((hex & 0xFF00) >> 8)) / 255.0f;
            color.b = ((float)((hex & 0xFF) >> 0)) / 255.0f;
            // Alpha is always fully opaque because the code carries no alpha byte.
            color.a = 1.0f;
            return color;
        }
        #endregion

        #region Render
        /// <summary>
        /// LoadAvatar uses this to hide the model while it is rebuilt and to show it again
        /// afterwards.
        /// </summary>
        public void SetRendererEnabled(bool isEnabled)
        {
            defaultAvatar_.SetRendererEnabled(isEnabled);
        }

        /// <summary>
        /// Affects only the renderers managed by the accessory attacher, not the body and clothing.
        /// </summary>
        public void SetAccessoryRendererEnabled(bool isEnabled)
        {
            defaultAvatar_.GetAccessoryAttacher().SetRendererEnabled(isEnabled);
        }
        #endregion

        #region Gender
        /// <summary>
        /// Every ...ByMasterDataId lookup reads gender through GetGender. Changing gender after
        /// parts are resolved leaves the stored asset names tied to the previous gender's records.
        /// </summary>
        public void SetGender(DefaultAvatar.Gender gender)
        {
            defaultAvatar_.gender = gender;
        }

        public DefaultAvatar.Gender GetGender()
        {
            return defaultAvatar_.gender;
        }
        #endregion

        #region Body
        /// <summary>
        /// The body asset name is stored against the avatar's current gender, and
        /// GetStandardBodyFileName reads it back the same way.
        /// </summary>
        [System.Obsolete("代わりに 'SetStandardBodyFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetStandardBodyFileName(string body_file_name)
        {
            defaultAvatar_.SetStandardBodyAssetName(defaultAvatar_.gender, body_file_name);
        }

        /// <summary>
        /// Resolves the id with the current gender and stores the result. An unknown id stores an
        /// empty asset name instead of keeping the previous one.
        /// </summary>
        public void SetStandardBodyFileNameByMasterDataId(int id)
        {
            SetStandardBodyFileName(GetStandardBodyFileNameByMasterDataId(id));
        }

        /// <summary>
        /// Reads the name stored for the current gender, so after SetGender it returns that
        /// gender's entry rather than the one set before.
        /// </summary>
        public string GetStandardBodyFileName()
        {
            return defaultAvatar_.GetStandardBodyAssetName(defaultAvatar_.gender);
        }

        /// <summary>
        /// Looks up the parts record for this id and the current gender in DefaultAvatarCache.
        /// Returns its asset_name, or an empty string when no record exists.
        /// </summary>
        public string GetStandardBodyFileNameByMasterDataId(int id)
        {
            AvatarPartsRecord record = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(id, GetGender());
            if (record != null)
            {
                return record.asset_name;
            }
            return "";
        }
        #endregion

        #region Parts
        /// <summary>
        /// Every part assignment reaches DefaultAvatar through this setter, including the id-based
        /// ones.
        /// </summary>
        [System.Obsolete("代わりに 'SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType parts_type, int id)' の使用を推奨します。")]
        public void SetPartsFileName(SkinnedMeshCombiner.PartsType parts_type, string parts_file_name)
        {
            defaultAvatar_.SetPartAssetName(parts_type, parts_file_name);
        }
        /// <summary>
        /// Resolves, then stores. As with the body, an id with no record sets the part's asset name
        /// to an empty string.
        /// </summary>
        public void SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType parts_type, int id)
        {
            SetPartsFileName(parts_type, GetPartsFileNameByMasterDataId(parts_type, id));
        }

        /// <summary>
        /// Returns the stored asset name for the part, which is empty after an id that had no
        /// record.
        /// </summary>
        public string GetPartsFileName(SkinnedMeshCombiner.PartsType parts_type)
        {
            return defaultAvatar_.GetPartAssetName(parts_type);
        }

        /// <summary>
        /// The record is found by id and gender only; parts_type takes no part in the lookup, so
        /// the id itself has to belong to the intended part.
        /// </summary>
        public string GetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType parts_type, int id)
        {
            AvatarPartsRecord record = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(id, GetGender());
            if (record != null)
            {
                return record.asset_name;
            }
            return "";
        }
        #endregion

        #region Hair
        /// <summary>
        /// The Hair, Face, Tops, Bottoms and Shoes regions each bind one PartsType to the generic
        /// part setters and getters.
        /// </summary>
        [System.Obsolete("代わりに 'SetHairPartsFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetHairPartsFileName(string hair_parts_file_name)
        {
            SetPartsFileName(SkinnedMeshCombiner.PartsType.Hair, hair_parts_file_name);
        }

        public void SetHairPartsFileNameByMasterDataId(int id)
        {
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Hair, id);
        }

        public string GetHairPartsFileName()
        {
            return GetPartsFileName(SkinnedMeshCombiner.PartsType.Hair);
        }
        public string GetHairPartsFileNameByMasterDataId(int id)
        {
            return GetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Hair, id);
        }
        #endregion

        #region Face
        [System.Obsolete("代わりに 'SetFacePartsFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetFacePartsFileName(string face_parts_file_name)
        {
            SetPartsFileName(SkinnedMeshCombiner.PartsType.Face, face_parts_file_name);
        }

        public void SetFacePartsFileNameByMasterDataId(int id)
        {
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Face, id);
        }

        public string GetFacePartsFileName()
        {
            return GetPartsFileName(SkinnedMeshCombiner.PartsType.Face);
        }

        public string GetFacePartsFileNameByMasterDataId(int id)
        {
            return GetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Face, id);
        }
        #endregion

        #region Tops
        [System.Obsolete("代わりに 'SetTopsPartsFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetTopsPartsFileName(string tops_parts_file_name)
        {
            SetPartsFileName(SkinnedMeshCombiner.PartsType.Tops, tops_parts_file_name);
        }

        public void SetTopsPartsFileNameByMasterDataId(int id)
        {
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Tops, id);
        }

        public string GetTopsPartsFileName()
        {
            return GetPartsFileName(SkinnedMeshCombiner.PartsType.Tops);
        }

        public string GetTopsPartsFileNameByMasterDataId(int id)
        {
            return GetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Tops, id);
        }
        #endregion

        #region Bottoms
        [System.Obsolete("代わりに 'SetBottomsPartsFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetBottomsPartsFileName(string bottoms_parts_file_name)
        {
            SetPartsFileName(SkinnedMeshCombiner.PartsType.Bottoms, bottoms_parts_file_name);
        }

        public void SetBottomsPartsFileNameByMasterDataId(int id)
        {
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Bottoms, id);
        }

        public string GetBottomsPartsFileName()
        {
            return GetPartsFileName(SkinnedMeshCombiner.PartsType.Bottoms);
        }

        public string GetBottomsPartsFileNameByMasterDataId(int id)
        {
            return GetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Bottoms, id);
        }
        #endregion

        #region Shoes
        [System.Obsolete("代わりに 'SetShoesPartsFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetShoesPartsFileName(string shoes_parts_file_name)
        {
            SetPartsFileName(SkinnedMeshCombiner.PartsType.Shoes, shoes_parts_file_name);
        }

        public void SetShoesPartsFileNameByMasterDataId(int id)
        {
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Shoes, id);
        }

        public string GetShoesPartsFileName()
        {
            return GetPartsFileName(SkinnedMeshCombiner.PartsType.Shoes);
        }

        public string GetShoesPartsFileNameByMasterDataId(int id)
        {
            return GetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Shoes, id);
        }
        #endregion

        #region Load
        /// <summary>
        /// Overload without a combine type. It fixes TextureAtlas and returns the full version's
        /// enumerator unstarted, so the caller still has to run it with StartCoroutine or yield it.
        /// </summary>
        public IEnumerator LoadAvatar(DefaultAvatarContainer.Data info, GameObject avatarObj, Action onComleteLoad = null)
        {
            return LoadAvatar(info, avatarObj, SkinnedMeshCombiner.CombineType.TextureAtlas, onComleteLoad);
        }

        /// <summary>
        /// Rebuilds the avatar from a container record. It waits for any running load, applies
        /// gender, parts, accessories and palette colours, and then runs SetUp and
        /// DressUpByAccessories side by side. Only after both finish does it show the model and
        /// invoke onComleteLoad.
        /// </summary>
        public IEnumerator LoadAvatar(DefaultAvatarContainer.Data info, GameObject avatarObj, SkinnedMeshCombiner.CombineType combineType = SkinnedMeshCombiner.CombineType.TextureAtlas, Action onComleteLoad = null)
        {
            // Defers all work by one frame, so the caller's frame finishes before any state
            // changes.
            yield return null;
            // Serialises loads: a later call waits a frame at a time until both this wrapper and
            // DefaultAvatar report idle, then claims the flag. The check and the claim happen with
            // no yield between them, so two coroutines on the main thread cannot both get past
            // here.
            while (IsLoading)
            {
                yield return null;
            }
            IsLoading = true;

            // A null record releases the flag and stops. Renderers and existing settings are left
            // as they were.
            if (info == null)
            {
                Debug.LogError("LoadAvatar():info == null");
                IsLoading = false;
                yield break;
            }

            // レンダラーを無効化
            SetRendererEnabled(false);

            // Gender is applied first because every ...ByMasterDataId call below passes
            // GetGender() to the cache lookup.
            SetGender((DefaultAvatar.Gender)info.gender);
            // ボディ
            SetStandardBodyFileNameByMasterDataId(info.mstAvatarPartsBodyId);
            // 顔
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Face, info.mstAvatarPartsFaceId);
            // 髪
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Hair, info.mstAvatarPartsHairId);
            // 上
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Tops, info.mstAvatarPartsTopsId);
            // 下
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Bottoms, info.mstAvatarPartsBottomsId);
            // 靴
            SetPartsFileNameByMasterDataId(SkinnedMeshCombiner.PartsType.Shoes, info.mstAvatarPartsShoesId);

            // アタッチメント
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Eyewear, info.mstAvatarPartsAccessoryFaceId);
            // Accessory ids resolve through the same parts-record lookup. A missing record sets
            // that accessory's asset name to empty.
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Pupil, info.mstAvatarPartsPupilId);
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Eyebrow, info.mstAvatarPartsEyebrowId);

            // 色
            SetColorByMasterDataId(TextureCreator.Type.Hair, info.mstAvatarPartsHairColorPaletteId);
            // A palette id with no record leaves that texture type's current colours unchanged,
            // unlike part ids, which clear the asset name.
            SetColorByMasterDataId(TextureCreator.Type.Tops, info.mstAvatarPartsTopsColorPaletteId);
            SetColorByMasterDataId(TextureCreator.Type.Bottoms, info.mstAvatarPartsBottomsColorPaletteId);
            SetColorByMasterDataId(TextureCreator.Type.Shoes, info.mstAvatarPartsShoesColorPaletteId);
            SetColorByMasterDataId(TextureCreator.Type.Eyebrow, info.mstAvatarPartsEyebrowColorPaletteId);
            SetColorByMasterDataId(TextureCreator.Type.Pupil, info.mstAvatarPartsPupilColorPaletteId);
            SetColorByMasterDataId(TextureCreator.Type.AccessoryFace, info.mstAvatarPartsAccessoryFaceColorPaletteId);

            // 平行して実行する必要のあるコルーチン
            List<Coroutine> parallelCoroutines = new List<Coroutine>();

            // 組み合わせて生成
            parallelCoroutines.Add(StartCoroutine(defaultAvatar_.SetUp(avatarObj, false, combineType)));

            // SetUp has already been started; this yield makes DressUpByAccessories begin one
            // frame later, after which both advance in parallel.
            yield return null;

            parallelCoroutines.Add(StartCoroutine(defaultAvatar_.DressUpByAccessories(false)));

            yield return null;

            // Yielding each Coroutine in turn means the loop resumes only once both have finished,
            // whichever ends first.
            foreach (Coroutine parallelCoroutine in parallelCoroutines)
            {
                yield return parallelCoroutine;
            }

            yield return null;

            // レンダラーを有効化
            SetRendererEnabled(true);

            // The callback runs before the flag is cleared, so code inside it still sees IsLoading
            // as true. A LoadAvatar it starts waits until this one releases the flag.
            if (onComleteLoad != null)
            {
                onComleteLoad();
            }
            IsLoading = false;
        }
        #endregion

        // 以下はロードのProject内残存のためのレガシーコード
        #region Load
        [System.Obsolete("代わりに 'LoadAvatar(DefaultAvatarContainer.Data info, GameObject avatarObj, SkinnedMeshCombiner.CombineType combineType = SkinnedMeshCombiner.CombineType.TextureAtlas, System.Action onComleteLoad = null)' の使用を推奨します。")]
        public IEnumerator LoadAvatar(GameObject parent = null, bool is_renderer_enable = true, Action onCompleteLoad = null)
        {
            // Waits for and claims the flag as the record-driven overload does, but without the
            // initial one-frame delay. This overload rebuilds from whatever part names and colours
            // are already set instead of applying a record.
            while (IsLoading)
            {
                yield return null;
            }
            IsLoading = true;

            // A null parent builds the avatar on this wrapper's own GameObject.
            if (parent == null)
            {
                parent = gameObject;
            }
            // Yielding the nested enumerator makes Unity run it to completion before the flag is
            // cleared.
            yield return LoadAvatarCoroutine(parent, is_renderer_enable, SkinnedMeshCombiner.CombineType.TextureAtlas, onCompleteLoad);
            IsLoading = false;
        }
        #endregion

        /// <summary>
        /// Legacy build sequence. It hides the renderers and runs SetUp and DressUpByAccessories
        /// one after the other, not in parallel. It then converts the textures to an atlas, applies
        /// colours, and finally sets visibility to is_renderer_enable.
        /// </summary>
        private IEnumerator LoadAvatarCoroutine(GameObject parent, bool is_renderer_enable, SkinnedMeshCombiner.CombineType combineType = SkinnedMeshCombiner.CombineType.TextureAtlas, Action onCompleteLoad = null)
        {
            // レンダラを有効・無効にする
            defaultAvatar_.SetRendererEnabled(false); //!< 非表示にする

            yield return defaultAvatar_.SetUp(parent, false, SkinnedMeshCombiner.CombineType.TextureAtlas); //!< 破棄とセットアップを行う
            yield return defaultAvatar_.DressUpByAccessories(false); //!< アクセサリー着替え

            // テクスチャブレンドの完了状態
            bool is_blended = false;

            // アトラステクスチャに変換
            var atlasTexture = defaultAvatar_.GetAtlasTexture();
            // ConvertToAtlas reports completion through this delegate. The delegate puts the
            // finished atlas on the atlas material's main texture when that material exists, then
            // raises is_blended, which the loop below polls once per frame.
            atlasTexture.ConvertToAtlas(delegate ()
            {
                var atlas_material = defaultAvatar_.GetAtlasMaterial();
                if (atlas_material != null)
                {
                    atlas_material.mainTexture = atlasTexture.GetAtlasTexture();
                }
                is_blended = true;
            });

            // テクスチャベンドが完了するまで待機
            while (is_blended == false)
            {
                yield return null;
            }

            // Colour is applied only after the atlas is in place. The wrapper's ApplyColor runs
            // DefaultAvatar's ApplyColor as a child coroutine and waits for it.
            yield return ApplyColor(TextureCreator.Type.Max);

            // Visibility follows the caller's argument, so a legacy load can finish with the
            // avatar still hidden.
            defaultAvatar_.SetRendererEnabled(is_renderer_enable);

            // 読み込み後のコールバック
            if (onCompleteLoad != null)
            {
                onCompleteLoad();
            }
        }

        #region Accessory
        /// <summary>
        /// As with parts, every accessory assignment reaches DefaultAvatar through this setter, the
        /// id-based ones included.
        /// </summary>
        [System.Obsolete("代わりに 'SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType accessory_type, int id)' の使用を推奨します。")]
        public void SetAccessoryFileName(AccessoryAttacher.AccessoryType accessory_type, string accessory_file_name)
        {
            defaultAvatar_.SetAccessoryAssetName(accessory_type, accessory_file_name);
        }

        public void SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType accessory_type, int id)
        {
            SetAccessoryFileName(accessory_type, GetAccessoryFileNameByMasterDataId(accessory_type, id));
        }

        public string GetAccessoryFileName(AccessoryAttacher.AccessoryType accessory_type)
        {
            return defaultAvatar_.GetAccessoryAssetName(accessory_type);
        }

        /// <summary>
        /// Uses the same parts-record lookup as bodies and parts, keyed by id and current gender.
        /// accessory_type is not part of the lookup, and a missing record yields an empty name.
        /// </summary>
        public string GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType accessory_type, int id)
        {
            AvatarPartsRecord record = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(id, GetGender());
            if (record != null)
            {
                return record.asset_name;
            }
            return "";
        }
        #endregion

        #region EyewearAccessory
        /// <summary>
        /// The Eyewear, Chest, Head, hand, Back, ear, Pupil and Eyebrow regions each bind one
        /// AccessoryType to the generic accessory setters and getters.
        /// </summary>
        [System.Obsolete("代わりに 'SetEyewearAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetEyewearAccessoryFileName(string eyewear_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.Eyewear, eyewear_accessory_file_name);
        }

        public void SetEyewearAccessoryFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Eyewear, id);
        }

        public string GetEyewearAccessoryFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.Eyewear);
        }

        public string GetEyewearAccessoryFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Eyewear, id);
        }
        #endregion

        #region Chest
        [System.Obsolete("代わりに 'SetChestAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetChestAccessoryFileName(string chest_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.Chest, chest_accessory_file_name);
        }

        public void SetChestAccessoryFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Chest, id);
        }

        public string GetChestAccessoryFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.Chest);
        }

        public string GetChestAccessoryFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Chest, id);
        }
        #endregion

        #region Head
        [System.Obsolete("代わりに 'SetHeadAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetHeadAccessoryFileName(string head_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.Head, head_accessory_file_name);
        }

        public void SetHeadAccessoryFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Head, id);
        }

        public string GetHeadAccessoryFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.Head);
        }

        public string GetHeadAccessoryFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Head, id);
        }
        #endregion

        #region LeftHand
        [System.Obsolete("代わりに 'SetLeftHandAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetLeftHandAccessoryFileName(string left_hand_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.LeftHand, left_hand_accessory_file_name);
        }

        public void SetLeftHandAccessoryFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.LeftHand, id);
        }

        public string GetLeftHandAccessoryFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.LeftHand);
        }

        public string GetLeftHandAccessoryFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.LeftHand, id);
        }
        #endregion

        #region RightHand
        [System.Obsolete("代わりに 'SetRightHandAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetRightHandAccessoryFileName(string right_hand_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.RightHand, right_hand_accessory_file_name);
        }

        public void SetRightHandAccessoryFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.RightHand, id);
        }

        public string GetRightHandAccessoryFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.RightHand);
        }

        public string GetRightHandAccessoryFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.RightHand, id);
        }
        #endregion

        #region Back
        [System.Obsolete("代わりに 'SetBackAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetBackAccessoryFileName(string back_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.Back, back_accessory_file_name);
        }

        public void SetBackAccessoryFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Back, id);
        }

        public string GetBackAccessoryFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.Back);
        }

        public string GetBackAccessoryFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Back, id);
        }
        #endregion

        #region LeftEar
        [System.Obsolete("代わりに 'SetLeftEarAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetLeftEarAccessoryFileName(string left_ear_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.LeftEar, left_ear_accessory_file_name);
        }

        public void SetLeftEarAccessoryFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.LeftEar, id);
        }

        public string GetLeftEarAccessoryFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.LeftEar);
        }

        public string GetLeftEarAccessoryFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.LeftEar, id);
        }
        #endregion

        #region RightEar
        [System.Obsolete("代わりに 'SetRightEarAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetRightEarAccessoryFileName(string right_ear_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.RightEar, right_ear_accessory_file_name);
        }

        public void SetRightEarAccessoryFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.RightEar, id);
        }

        public string GetRightEarAccessoryFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.RightEar);
        }

        public string GetRightEarAccessoryFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.RightEar, id);
        }
        #endregion

        #region Pupil
        [System.Obsolete("代わりに 'SetRightEarAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetPupilFileName(string right_pupil_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.Pupil, right_pupil_file_name);
        }

        public void SetPupilFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Pupil, id);
        }

        public string GetPupilFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.Pupil);
        }

        public string GetPupilFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Pupil, id);
        }
        #endregion

        #region Eyebrow
        [System.Obsolete("代わりに 'SetRightEarAccessoryFileNameByMasterDataId(int id)' の使用を推奨します。")]
        public void SetEyebrowFileName(string right_ear_accessory_file_name)
        {
            SetAccessoryFileName(AccessoryAttacher.AccessoryType.Eyebrow, right_ear_accessory_file_name);
        }

        public void SetEyebrowFileNameByMasterDataId(int id)
        {
            SetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Eyebrow, id);
        }

        public string GetEyebrowFileName()
        {
            return GetAccessoryFileName(AccessoryAttacher.AccessoryType.Eyebrow);
        }

        public string GetEyebrowFileNameByMasterDataId(int id)
        {
            return GetAccessoryFileNameByMasterDataId(AccessoryAttacher.AccessoryType.Eyebrow, id);
        }
        #endregion

        /// <summary>
        /// Forwards straight to DefaultAvatar without LoadAvatar's renderer toggling or IsLoading
        /// checks, so nothing here stops it from overlapping a running load.
        /// </summary>
        public IEnumerator DressUpByAccessories(bool is_enable_render = true)
        {
            yield return defaultAvatar_.DressUpByAccessories(is_enable_render);
        }

        #region Texture
        /// <summary>
        /// The callback is handed to DefaultAvatar.SetTexture unchanged; this method returns
        /// nothing of its own.
        /// </summary>
        public void SetTextureFileName(TextureCreator.Type type, string texture_file_name, Action callback)
        {
            defaultAvatar_.SetTexture(type, texture_file_name, callback);
        }

        public void SetMaskTextureFileName(TextureCreator.Type type, string texture_file_name, Action callback)
        {
            defaultAvatar_.SetMaskTexture(type, texture_file_name, callback);
        }

        public string GetTextureFileName(TextureCreator.Type type)
        {
            return defaultAvatar_.GetTextureName(type);
        }
        #endregion

        #region Color
        /// <summary>
        /// Sets the three colours of one texture type in base, light, dark order. The id-based
        /// setter below also goes through this method.
        /// </summary>
        [System.Obsolete("代わりに 'SetColorByMasterDataId(int id)' の使用を推奨します。")]
        public void SetColor(TextureCreator.Type type, Color base_color, Color light_color, Color dark_color)
        {
            defaultAvatar_.SetColor(type, base_color, light_color, dark_color);
        }

        /// <summary>
        /// Resolves a palette id to three colours and applies them. A palette id with no record is
        /// ignored, keeping the colours already set.
        /// </summary>
        public void SetColorByMasterDataId(TextureCreator.Type type, int id)
        {
            Color[] color = GetPaletteColorsByMasterDataId(id);
            if (color != null)
            {
                // Indexes 0, 1 and 2 are base, light and dark, in the order
                // GetPaletteColorsByMasterDataId builds them.
                SetColor(type, color[0], color[1], color[2]);
            }
        }

        public void GetColor(TextureCreator.Type type, out Color base_color, out Color light_color, out Color dark_color)
        {
            defaultAvatar_.GetColor(type, out base_color, out light_color, out dark_color);
        }

        /// <summary>
        /// Looks up the palette record, then converts each of its three colour ids to a Color
        /// through the colour table. Returns null when the palette id has no record.
        /// </summary>
        public Color[] GetPaletteColorsByMasterDataId(int color_palette_id)
        {
            Color[] palette_color = null;
            ColorPaletteRecord record = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetColorPaletteRecordByColorPaletteId(color_palette_id);
            if (record != null)
            {
                palette_color = new Color[]
                {
                GetColorByMasterDataId(record.mst_base_color_id),
                GetColorByMasterDataId(record.mst_light_color_id),
                GetColorByMasterDataId(record.mst_dark_color_id),
                };
            }
            return palette_color;
        }

        /// <summary>
        /// Reads the colour record's color_code and parses it with ConvertToColor, so a code that
        /// is not bare RRGGBB hex throws FormatException.
        /// </summary>
        public Color GetColorByMasterDataId(int id)
        {
            return ConvertToColor(SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetColorRecordByColorId(id).color_code);
        }
        #endregion

        /// <summary>
        /// Runs DefaultAvatar.ApplyColor as a child coroutine and waits for it to finish; the
        /// callback is passed through unchanged.
        /// </summary>
        public IEnumerator ApplyColor(TextureCreator.Type type, Action callback = null)
        {
            yield return StartCoroutine(defaultAvatar_.ApplyColor(type, callback));
        }

        #region BodyPreset
        public void ApplyBodyPreset(int preset_index)
        {
        }
        #endregion

        #region Clear
        /// <summary>
        /// Asks the face and body texture blenders, the texture creator and the atlas builder to
        /// release their intermediate resources.
        /// </summary>
        public void ClearIntermediateTexture()
        {
            defaultAvatar_.GetFaceTextureBlender().ClearIntermediateTexture();
            defaultAvatar_.GetBodyTextureBlender().ClearIntermediateTexture();
            defaultAvatar_.GetTextureCreator().ClearIntermediateResources();
            defaultAvatar_.GetAtlasTexture().ClearIntermediateTexture();
        }
        #endregion

        /// <summary>
        /// Estimates the avatar's footprint in bytes. It adds the texture creator's textures, both
        /// blenders' textures, the atlas's partial texture size and the combined mesh renderer
        /// size, each as reported by its component.
        /// </summary>
        public long GetModelMemorySize()
        {
            long creator_texture_bytes = defaultAvatar_.GetTextureCreator().GetTotalTextureSize();
            long body_blend_texture_bytes = defaultAvatar_.GetBodyTextureBlender().GetTotalTextureSize();
            long face_blend_texture_bytes = defaultAvatar_.GetFaceTextureBlender().GetTotalTextureSize();
            long atlas_texture_bytes = defaultAvatar_.GetAtlasTexture().GetPartialTextureSize();
            long total_mesh_byte = defaultAvatar_.GetCombinedMeshRendererSize();
            return creator_texture_bytes + body_blend_texture_bytes + face_blend_texture_bytes
                + atlas_texture_bytes + total_mesh_byte;
        }
        #region Resource
        /// <summary>
        /// Asks Unity to unload assets no longer referenced by any object. The returned
        /// AsyncOperation is discarded, so unloading may still be in progress when this method
        /// returns.
        /// </summary>
        public static void CallUnuseAsset()
        {
            Resources.UnloadUnusedAssets();
        }
        #endregion
    }
}

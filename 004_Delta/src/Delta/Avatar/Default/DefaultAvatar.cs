/*
 * Builds a skinned avatar on a parent object from assets loaded through Unity's
 * Resources.LoadAsync, then recolours it. Callers first store a gender and the body, part and
 * accessory asset names, then run SetUp. SetUp loads the body and parts, hands them to a
 * SkinnedMeshCombiner and moves the body's Animator settings onto this object; for atlas combines
 * it also rebuilds each atlas slot through TextureCreator and AtlasTexture. DressUpByAccessories
 * loads accessories and attaches them through AccessoryAttacher, and ApplyColor later regenerates
 * coloured textures. IsLoading is the shared flag that blocks a second load and makes colour and
 * accessory work wait until the body is finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Delta.Avatar.Default
{
    /// <summary>
    /// Loaded assets are cached in three parallel sets of arrays: stored names, in-flight
    /// ResourceRequests and finished assets, each indexed by enum value. A request and its asset
    /// therefore share the index of the name that started them, and helper components are fetched
    /// from this GameObject or added on first use.
    /// </summary>
    public sealed class DefaultAvatar : MonoBehaviour
    {
        /// <summary>
        /// Only Male and Female get a body slot; NotKnown and NotApplicable map to index -1 in
        /// GetGenderInnerIndex and are rejected by every setter and loader here.
        /// </summary>
        public enum Gender
        {
            NotKnown = 0,
            Male = 1,
            Female = 2,
            NotApplicable = 9,
            /// <summary>
            /// Max has the same numeric value (2) as Female, so switches and comparisons cannot
            /// tell the two apart, and it sizes the per-gender name array to exactly two entries.
            /// </summary>
            Max = 2,
        }

        /// <summary>
        /// The getter is true only when a WaitForFPS instance is installed, so it stays false until
        /// the setter is first used. Setting false installs a NotWait instance rather than leaving
        /// the field null.
        /// </summary>
        public bool WaitOnFPSDelay { get => (null != waitForFPS_) && (waitForFPS_ is WaitForFPS); set => waitForFPS_ = value ? new WaitForFPS() : new NotWait(); }
        /// <summary>
        /// True from the moment LoadAvatar passes its gender check until it finishes or fails at
        /// body or part instantiation; ApplyColor and LoadAccessories poll it, and LoadAvatar
        /// refuses to start while it is set.
        /// </summary>
        public bool IsLoading { get; private set; }
        /// <summary>
        /// Read by LoadAvatar to choose which standard body name to load; only Male and Female pass
        /// its check.
        /// </summary>
        public Gender gender { get; set; }

        #region statement
        /// <summary>
        /// Yielded between instantiation steps in the load coroutines. While it is still null,
        /// yielding it behaves like yield return null inside a Unity coroutine and waits one frame.
        /// </summary>
        CustomYieldInstruction waitForFPS_ = default;

        /// <summary>
        /// Indexed by the inner gender index (Male 0, Female 1); a never-set entry is null, a
        /// cleared one is empty, otherwise it carries the body prefix and a lower-cased name.
        /// </summary>
        private string[] standardBodyAssetNames_ = new string[(int)Gender.Max];
        /// <summary>
        /// Sized Max + 1 so the Max value itself is a valid slot; names are stored lower-cased and
        /// without a prefix.
        /// </summary>
        private string[] partAssetNames_ = new string[(int)SkinnedMeshCombiner.PartsType.Max + 1];
        /// <summary>
        /// Same Max + 1 sizing as the part names; entries already include the accessory prefix
        /// because LoadAccessories passes them to Resources.LoadAsync unchanged.
        /// </summary>
        private string[] accessoryAssetNames_ = new string[(int)AccessoryAttacher.AccessoryType.Max + 1];

        /// <summary>
        /// The currently instantiated standard body. LoadAvatar destroys and replaces it on each
        /// run. LoadAccessories only instantiates accessories while it is set, and SetUpBones and
        /// the Animator transfer read it.
        /// </summary>
        private UnityEngine.GameObject body_ = null;

        /// <summary>
        /// Resources path prefixes: body and accessory names get theirs when stored, part names get
        /// theirs only when LoadAvatar builds its request list.
        /// </summary>
        private const string standardBody_AssetBundlePath = "avatar_bodies/";
        private const string part_AssetBundlePath = "avatar_parts/";
        private const string accessory_AssetBundlePath = "avatar_accessories/";

        /// <summary>
        /// Kept between loads so LoadAvatar can reuse a request whose asset name matches the stored
        /// body name instead of starting a new load.
        /// </summary>
        private UnityEngine.ResourceRequest standardBodyReq_ = null;
        /// <summary>
        /// One request per part slot, filled by LoadAsset; a null entry means the slot's name was
        /// empty, and IsLoadComplete counts it as finished.
        /// </summary>
        private UnityEngine.ResourceRequest[] partResourceReqs_ = new UnityEngine.ResourceRequest[(int)SkinnedMeshCombiner.PartsType.Max + 1];
        private UnityEngine.ResourceRequest[] accessoryResourceReqs_ = new UnityEngine.ResourceRequest[(int)AccessoryAttacher.AccessoryType.Max + 1];

        /// <summary>
        /// Finished assets copied out of the requests once polling ends; these are prefabs, and the
        /// loaders instantiate them rather than using them directly.
        /// </summary>
        private UnityEngine.Object standardBodyResource_ = null;
        private UnityEngine.Object[] partResources_ = new UnityEngine.Object[(int)SkinnedMeshCombiner.PartsType.Max + 1];
        private UnityEngine.Object[] accessoryResources_ = new UnityEngine.Object[(int)AccessoryAttacher.AccessoryType.Max + 1];

        #endregion

        #region MonoBehaviour Variables

        /// <summary>
        /// Only drops the cached asset references; the instantiated body, parts and accessories are
        /// not destroyed here.
        /// </summary>
        public void OnDestroy()
        {
            UnloadResources();
            ClearResource();
        }

        private void UnloadResources()
        {
        }

        /// <summary>
        /// The request arrays and standardBodyReq_ are left untouched, so each finished request
        /// still holds its asset after this runs.
        /// </summary>
        private void ClearResource()
        {
            for (int i = 0; i < accessoryResources_.Length; i++)
            {
                accessoryResources_[i] = null;
            }
            for (int i = 0; i < partResources_.Length; i++)
            {
                partResources_[i] = null;
            }
            standardBodyResource_ = null;
        }
        #endregion

        #region public static methods
        /// <summary>
        /// 性別をアバター内部インデックスに変換
        /// </summary>
        /// <param name="gender">性別</param>
        /// <returns>アバター内部インデックス( 性別が男性と女性以外の場合は、無効値(-1) )</returns>
        public static int GetGenderInnerIndex(Gender gender)
        {
            // Starts at -1 so any value without a case, including integers cast to Gender, comes
            // back invalid. Example: Female gives 1, NotApplicable gives -1, and Max, sharing
            // Female's value 2, gives 1.
            int index = -1;
            switch (gender)
            {
                case Gender.Male: index = 0; break;
                case Gender.Female: index = 1; break;
                case Gender.NotKnown: break;
                case Gender.NotApplicable: break;
            }

            return index;
        }

        /// <summary>
        /// アバター内部インデックスから性別を取得
        /// </summary>
        /// <param name="index">アバター内部インデックス</param>
        /// <returns>性別( 不正なインデックス値の場合は不明("NotKnown") )</returns>
        public static Gender GetGenderByIndex(int index)
        {
            // Only 0 and 1 map to a gender; -1 or any other index falls through and stays
            // NotKnown, which IsGenderValidByInnerIndex then rejects.
            Gender gender = Gender.NotKnown;

            switch (index)
            {
                case 0: gender = Gender.Male; break;
                case 1: gender = Gender.Female; break;
            }

            return gender;
        }

        /// <summary>
        /// 有効な性別かどうかをアバター内部インデックスで判定する
        /// </summary>
        /// <param name="gender_index">アバター内部インデックス</param>
        /// <returns>有効な性別かどうか( true: 男性または女性, false: 上記以外 )</returns>
        public static bool IsGenderValidByInnerIndex(int gender_index)
        {
            // Round-trips through GetGenderByIndex, so exactly the indices 0 and 1 are valid and
            // -1 is not.
            Gender gender = GetGenderByIndex(gender_index);

            return gender == Gender.Male || gender == Gender.Female;
        }
        #endregion

        #region public methods
        public void SetStandardBodyAssetName(Gender gender, string assetName)
        {
            int gender_index = GetGenderInnerIndex(gender);            

            // Invalid genders are ignored without a log, leaving the stored name unchanged.
            if (IsGenderValidByInnerIndex(gender_index) == false)
            {
                return;
            }

            // Null and empty both store an empty string, which LoadAsset later turns into a null
            // request. Example: Female with Body_A stores avatar_bodies/body_a at index 1.
            standardBodyAssetNames_[gender_index] = string.IsNullOrEmpty(assetName) ? "" : standardBody_AssetBundlePath + assetName.ToLower();
        }

        public string GetStandardBodyAssetName(Gender gender)
        {
            int gender_index = GetGenderInnerIndex(gender);

            // An invalid gender reads as an empty string, while a valid slot that was never set
            // returns null.
            if (IsGenderValidByInnerIndex(gender_index) == false)
            {
                return "";
            }

            return standardBodyAssetNames_[gender_index];
        }

        public void SetPartAssetName(SkinnedMeshCombiner.PartsType part, string assetName)
        {
            // A part value outside 0 to Max throws IndexOutOfRangeException. The stored lower-case
            // name is also used by LoadAvatar to build the mask texture name T_<name>_Mask.
            partAssetNames_[(int)part] = string.IsNullOrEmpty(assetName) ? "" : assetName.ToLower();
        }

        public string GetPartAssetName(SkinnedMeshCombiner.PartsType part)
        {
            // Returns null for a slot that was never set, and an empty string for one cleared with
            // a null or empty name.
            return partAssetNames_[(int)part];
        }

        public void SetAccessoryAssetName(AccessoryAttacher.AccessoryType type, string assetName)
        {
            // Example: Pupil with Eye01 stores avatar_accessories/eye01. Null or empty stores an
            // empty string, which makes LoadAccessories detach that accessory type.
            accessoryAssetNames_[(int)type] = string.IsNullOrEmpty(assetName) ? "" : accessory_AssetBundlePath + assetName.ToLower();
        }
        public string GetAccessoryAssetName(AccessoryAttacher.AccessoryType type)
        {
            // Returns the prefixed name exactly as SetAccessoryAssetName stored it, or null if
            // that slot was never set.
            return accessoryAssetNames_[(int)type];
        }


        public AccessoryAttacher GetAccessoryAttacher()
        {
            // Like the explicit null checks in the other getters, this treats a destroyed
            // component as missing.
            AccessoryAttacher attacher = gameObject.GetComponent<AccessoryAttacher>();
            return null != attacher ? attacher : gameObject.AddComponent<AccessoryAttacher>();
        }

        public FaceTextureBlender GetFaceTextureBlender()
        {
            // The first call attaches a FaceTextureBlender to this GameObject, and later calls
            // return that same instance.
            FaceTextureBlender texture_blender = gameObject.GetComponent<FaceTextureBlender>();
            if (null == texture_blender)
            {
                texture_blender = gameObject.AddComponent<FaceTextureBlender>();
            }

            return texture_blender;
        }

        public BodyTextureBlender GetBodyTextureBlender()
        {
            // Same get-or-add pattern as the face blender, for the body texture blender.
            BodyTextureBlender texture_blender = gameObject.GetComponent<BodyTextureBlender>();
            if (null == texture_blender)
            {
                texture_blender = gameObject.AddComponent<BodyTextureBlender>();
            }

            return texture_blender;
        }

        public Material GetFaceMaterial()
        {
            // Expects a SkinnedMeshCombiner on this GameObject and, unlike the other getters, does
            // not add one.
            return GetComponent<SkinnedMeshCombiner>().GetFaceMaterial();
        }

        public AtlasTexture GetAtlasTexture()
        {
            // The same AtlasTexture instance is shared by ApplyColor and LoadAvatar, so a slot set
            // by one is still in place for the other's next ConvertToAtlas.
            AtlasTexture atlas_texture = gameObject.GetComponent<AtlasTexture>();
            if (null == atlas_texture)
            {
                atlas_texture = gameObject.AddComponent<AtlasTexture>();
            }

            return atlas_texture;
        }

        public Material GetAtlasMaterial()
        {
            // Like GetFaceMaterial, this reads a SkinnedMeshCombiner on this GameObject and does
            // not add one; the atlas callbacks tolerate a null result.
            return GetComponent<SkinnedMeshCombiner>().GetAtlasMaterial();
        }

        public TextureCreator GetTextureCreator()
        {
            // TextureCreator holds the per-type source textures and colours that SetTexture,
            // SetColor, LoadAvatar and LoadAccessories fill, so all of them reach this one
            // instance through here.
            TextureCreator texture_creator = gameObject.GetComponent<TextureCreator>();
            if (null == texture_creator)
            {
                texture_creator = gameObject.AddComponent<TextureCreator>();
            }

            return texture_creator;
        }

        /// <summary>
        /// アタッチされているレンダラーの有効、無効を切り替える
        /// </summary>
        /// <param name="isEnabled">true:有効、false:無効</param>
        public void SetRendererEnabled(bool isEnabled)
        {
            // GetComponentsInChildren includes this GameObject itself and, by default, only active
            // objects, so renderers under inactive children keep their state.
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = isEnabled;
            }
        }

        /// <summary>
        /// スキンテクスチャの差し替え
        /// </summary>
        /// <param name="type">TextureCreator.Typeに指定する種類</param>
        /// <param name="texture_file_name">テクスチャファイル名(拡張子なし)</param>
        /// <param name="callback">差し替え完了後のコールバック</param>
        public void SetTexture(TextureCreator.Type type, string texture_file_name, Action callback)
        {
            TextureCreator creator = GetTextureCreator();

            creator.LoadAndSetTexture(type, texture_file_name, callback);
        }

        /// <summary>
        /// スキンマスクテクスチャの差し替え
        /// </summary>
        /// <param name="type">TextureCreator.Typeに指定する種類</param>
        /// <param name="texture_file_name">テクスチャファイル名(拡張子なし)</param>
        /// <param name="callback">差し替え完了後のコールバック</param>
        public void SetMaskTexture(TextureCreator.Type type, string texture_file_name, Action callback)
        {
            TextureCreator creator = GetTextureCreator();

            creator.LoadAndSetMaskTexture(type, texture_file_name, callback);
        }

        /// <summary>
        /// スキンテクスチャの取得
        /// </summary>
        /// <param name="type">TextureCreator.Typeに指定する種類</param>
        /// <returns>スキンテクスチャ名</returns>
        public string GetTextureName(TextureCreator.Type type)
        {
            TextureCreator creator = GetTextureCreator();

            return creator.GetTextureName(type);
        }

        /// <summary>
        /// 各部位で指定する色をまとめて指定
        /// </summary>
        public void SetColor(TextureCreator.Type type, Color baseColor, Color lightColor, Color darkColor)
        {
            TextureCreator creator = GetTextureCreator();

            creator.SetBaseColor(type, baseColor);
            creator.SetLightColor(type, lightColor);
            creator.SetDarkColor(type, darkColor);
        }

        public void GetColor(TextureCreator.Type type, out Color baseColor, out Color lightColor, out Color darkColor)
        {
            TextureCreator creator = GetTextureCreator();

            creator.GetBaseColor(type, out baseColor);
            creator.GetLightColor(type, out lightColor);
            creator.GetDarkColor(type, out darkColor);
        }

        /// <summary>
        /// 設定した色をアバターに反映させる
        /// </summary>
        public IEnumerator ApplyColor(TextureCreator.Type type, Action callback)
        {
            // Polls once per frame until any running LoadAvatar has finished or failed; if a load
            // never clears the flag, this coroutine never proceeds.
            while (IsLoading)
            {
                yield return null;
            }

            // TextureCreator.Type.Max is used as an all-types request. Example:
            // ApplyColor(Type.Tops, cb) rebuilds only the Tops atlas slot, while
            // ApplyColor(Type.Max, cb) creates every type and converts the atlas once.
            if (type == TextureCreator.Type.Max)
            {
                yield return ApplyAllColorCoroutine(callback);
            }
            else
            {
                yield return ApplyColorCoroutine(type, callback);
            }
        }

        /// <summary>
        /// Creates every TextureCreator type from Hair up to, but not including, Max. Only Hair,
        /// Tops, Bottoms and Shoes are then copied into the atlas; the other created textures stay
        /// in TextureCreator and are not applied here.
        /// </summary>
        private IEnumerator ApplyAllColorCoroutine(Action callback)
        {
            TextureCreator textureCreator = GetTextureCreator();
            for (TextureCreator.Type type = TextureCreator.Type.Hair;
                 type < TextureCreator.Type.Max;
                 type++)
            {
                yield return textureCreator.Create(type);
            }

            AtlasTexture atlasTexture = GetAtlasTexture();
            atlasTexture.SetTexture(AtlasTexture.Type.Hair, textureCreator.GetCreatedTexture(TextureCreator.Type.Hair));
            atlasTexture.SetTexture(AtlasTexture.Type.Tops, textureCreator.GetCreatedTexture(TextureCreator.Type.Tops));
            atlasTexture.SetTexture(AtlasTexture.Type.Bottoms, textureCreator.GetCreatedTexture(TextureCreator.Type.Bottoms));
            atlasTexture.SetTexture(AtlasTexture.Type.Shoes, textureCreator.GetCreatedTexture(TextureCreator.Type.Shoes));

            // ConvertToAtlas reports completion through a callback, so a captured flag is polled
            // once per frame; the callback also points the atlas material at the new atlas when
            // that material exists.
            bool is_converted = false;
            atlasTexture.ConvertToAtlas(() =>
            {
                Material atlasMaterial = GetAtlasMaterial();
                if (null != atlasMaterial)
                {
                    atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                }
                is_converted = true;
            });

            while (!is_converted)
            {
                yield return null;
            }

            // Called once after conversion; a null callback is allowed.
            callback?.Invoke();
        }

        /// <summary>
        /// Create runs before any branch, so a type without a case still regenerates its texture
        /// and still gets the callback.
        /// </summary>
        private IEnumerator ApplyColorCoroutine(TextureCreator.Type type, Action callback)
        {
            TextureCreator textureCreator = GetTextureCreator();
            yield return textureCreator.Create(type);

            switch (type)
            {
                // Each atlas case replaces one slot, rebuilds the whole atlas and ends with yield
                // break. The callback is therefore invoked once inside the case, and the final
                // invocation at the end is skipped.
                case TextureCreator.Type.Hair:
                    {
                        AtlasTexture atlasTexture = GetAtlasTexture();
                        atlasTexture.SetTexture(AtlasTexture.Type.Hair, textureCreator.GetCreatedTexture(type));

                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }

                        callback?.Invoke();

                        yield break;
                    }
                case TextureCreator.Type.Tops:
                    {
                        AtlasTexture atlasTexture = GetAtlasTexture();
                        atlasTexture.SetTexture(AtlasTexture.Type.Tops, textureCreator.GetCreatedTexture(type));

                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }

                        callback?.Invoke();

                        yield break;
                    }
                case TextureCreator.Type.Bottoms:
                    {
                        AtlasTexture atlasTexture = GetAtlasTexture();
                        atlasTexture.SetTexture(AtlasTexture.Type.Bottoms, textureCreator.GetCreatedTexture(type));

                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }

                        callback?.Invoke();

                        yield break;
                    }
                case TextureCreator.Type.Shoes:
                    {
                        AtlasTexture atlasTexture = GetAtlasTexture();
                        atlasTexture.SetTexture(AtlasTexture.Type.Shoes, textureCreator.GetCreatedTexture(type));

                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }

                        callback?.Invoke();

                        yield break;
                    }
                // Accessory cases write straight to the accessory's own material.
                // GetAccessoryAttacher always returns a component, so the conditional access never
                // short-circuits; an accessory that is not attached gives null and is skipped.
                case TextureCreator.Type.Eyebrow:
                    {
                        GameObject accessory = GetAccessoryAttacher()?.GetAccessoryGameObject(AccessoryAttacher.AccessoryType.Eyebrow);
                        if(accessory != null)
                        {
                            // Renderer.material returns a per-renderer material instance, so the
                            // texture and shader change only affect this accessory and not other
                            // users of the shared material.
                            Material accessoryMaterial = accessory.GetComponentInChildren<Renderer>().material;
                            accessoryMaterial.mainTexture = textureCreator.GetCreatedTexture(TextureCreator.Type.Eyebrow);
                            // Shader.Find resolves the Unlit/Texture shader by name at run time;
                            // it is only found if that shader is available in the build.
                            accessoryMaterial.shader = Shader.Find("Unlit/Texture");
                        }
                        break;
                    }
                case TextureCreator.Type.Pupil:
                    {
                        GameObject accessory = GetAccessoryAttacher()?.GetAccessoryGameObject(AccessoryAttacher.AccessoryType.Pupil);
                        if(accessory != null)
                        {
                            Material accessoryMaterial = accessory.GetComponentInChildren<Renderer>().material;
                            accessoryMaterial.mainTexture = textureCreator.GetCreatedTexture(TextureCreator.Type.Pupil);
                            accessoryMaterial.shader = Shader.Find("Unlit/Texture");
                        }
                        break;
                    }
                case TextureCreator.Type.AccessoryFace:
                    {
                        GameObject accessory = GetAccessoryAttacher()?.GetAccessoryGameObject(AccessoryAttacher.AccessoryType.Eyewear);
                        if(accessory != null)
                        {
                            Material accessoryMaterial = accessory.GetComponentInChildren<Renderer>().material;
                            accessoryMaterial.mainTexture = textureCreator.GetCreatedTexture(TextureCreator.Type.AccessoryFace);
                            accessoryMaterial.shader = Shader.Find("Unlit/Texture");
                        }
                        break;                        
                    }
            }

            // Reached by the three accessory cases and by any type without a case; the atlas cases
            // have already returned.
            callback?.Invoke();
        }

        /// <summary>
        /// Runs LoadAvatar as a nested coroutine, so the caller resumes only after the body is
        /// loaded, combined and set up, or after LoadAvatar exits early. Gender and asset names
        /// must be set beforehand.
        /// </summary>
        public IEnumerator SetUp(GameObject parent, bool is_enable_render, SkinnedMeshCombiner.CombineType combineType = SkinnedMeshCombiner.CombineType.TextureAtlas)
        {
            yield return StartCoroutine(LoadAvatar(parent, is_enable_render, combineType));

        }

        /// <summary>
        /// LoadAccessories waits for IsLoading to clear before attaching, and it instantiates
        /// accessories only while a body exists; with no body, requested accessories are neither
        /// attached nor logged.
        /// </summary>
        public IEnumerator DressUpByAccessories(bool is_enable_render)
        {
            yield return StartCoroutine(LoadAccessories(is_enable_render));
        }

        public HairPresetter GetHairPresetter()
        {
            // Same get-or-add pattern: the first call adds a HairPresetter to this GameObject.
            HairPresetter presetter = gameObject.GetComponent<HairPresetter>();

            if (null == presetter)
            {
                presetter = gameObject.AddComponent<HairPresetter>();
            }

            return presetter;
        }

        public MakeupPresetter GetMakeupPresetter()
        {
            // Same get-or-add pattern for the MakeupPresetter.
            MakeupPresetter presetter = gameObject.GetComponent<MakeupPresetter>();

            if (null == presetter)
            {
                presetter = gameObject.AddComponent<MakeupPresetter>();
            }

            return presetter;
        }

        #endregion

        #region private methods

        private IEnumerator LoadAccessories(bool is_enable_render)
        {
            // Issues or reuses one request per accessory slot; empty names become null requests
            // that count as complete at once.
            LoadAsset(accessoryResourceReqs_, accessoryAssetNames_);
            while (true)
            {
                bool is_complete = IsLoadComplete(accessoryResourceReqs_);
                // Disables renderers on each finished prefab on every poll, so instances made from
                // it start hidden.
                HiddenCompleteCheck(accessoryResourceReqs_);

                if (false != is_complete)
                {
                    break;
                }

                yield return null;
            }

            // Covers Eyewear through Max inclusive, matching the Max + 1 array size; a null
            // request yields a null resource.
            for (AccessoryAttacher.AccessoryType type = AccessoryAttacher.AccessoryType.Eyewear; type <= AccessoryAttacher.AccessoryType.Max; type++)
            {
                accessoryResources_[(int)type] = accessoryResourceReqs_[(int)type]?.asset as GameObject;
            }

            // Accessories are attached only after any LoadAvatar run has finished, so body_ refers
            // to the new body rather than one about to be replaced.
            while (IsLoading)
            {
                yield return null;
            }

            AccessoryAttacher avatarAccessory = GetAccessoryAttacher();

            for (AccessoryAttacher.AccessoryType type = AccessoryAttacher.AccessoryType.Eyewear; type <= AccessoryAttacher.AccessoryType.Max; type++)
            {
                //アクセサリーをつけていない
                if (accessoryResources_[(int)type] == null)
                {
                    // An empty slot detaches any accessory of that type and clears the matching
                    // TextureCreator source; only Eyewear, Pupil and Eyebrow have such a source.
                    avatarAccessory.Set(type, null);
                    SetAccessoryTextureFortextureCreator(type, null);
                    continue;
                }
                // Yields once per accessory that is actually loaded; slots with no accessory do
                // not yield.
                yield return waitForFPS_;
                if (null != body_)
                {
                    GameObject accessoryGameObject = UnityEngine.Object.Instantiate(accessoryResources_[(int)type] as GameObject) as GameObject;
                    if (null != accessoryGameObject)
                    {
                        avatarAccessory.Set(type, accessoryGameObject);

                        //テクスチャ色指定用
                        UnityEngine.Texture2D createTexture2D = UnityEngine.Object.Instantiate(accessoryGameObject.GetComponentInChildren<Renderer>().material.mainTexture as UnityEngine.Texture2D);
                        // The main texture was copied with Object.Instantiate just before, so
                        // TextureCreator works on its own Texture2D rather than on the prefab's
                        // shared one. The copy needs the accessory's first renderer to have a
                        // Texture2D as its main texture.
                        SetAccessoryTextureFortextureCreator(type, createTexture2D);
                        TextureCreator textureCreator = GetTextureCreator();
                        // Only Eyewear, Pupil and Eyebrow are recoloured. ApplyColor runs Create
                        // again for the same type and then writes the result into the accessory's
                        // material; other accessory types are attached without recolouring.
                        switch (type)
                        {
                            case AccessoryAttacher.AccessoryType.Eyewear:
                                {
                                    yield return StartCoroutine(textureCreator.Create(TextureCreator.Type.AccessoryFace));
                                    yield return StartCoroutine(ApplyColor(TextureCreator.Type.AccessoryFace, null));
                                }
                                break;
                            case AccessoryAttacher.AccessoryType.Pupil:
                                {
                                    yield return StartCoroutine(textureCreator.Create(TextureCreator.Type.Pupil));
                                    yield return StartCoroutine(ApplyColor(TextureCreator.Type.Pupil, null));
                                }
                                break;
                            case AccessoryAttacher.AccessoryType.Eyebrow:
                                {
                                    yield return StartCoroutine(textureCreator.Create(TextureCreator.Type.Eyebrow));
                                    yield return StartCoroutine(ApplyColor(TextureCreator.Type.Eyebrow, null));
                                }
                                break;
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError(string.Format("アクセサリー({0})のインスタンス化に失敗しました", accessoryAssetNames_[(int)type]));
                    }
                }
            }

            // Visibility is set through the attacher once, after every slot has been processed,
            // including slots that were skipped or cleared.
            avatarAccessory.SetRendererEnabled(is_enable_render);
        }
        private IEnumerator LoadAvatar(GameObject parent, bool is_enable_render, SkinnedMeshCombiner.CombineType combineType)
        {
            bool is_combine_complete = false;

            // A call made while another load is running returns at once, so SetUp completes
            // without loading anything.
            if (false != IsLoading)
            {
                yield break;
            }

            int gender_index = GetGenderInnerIndex(gender);

            if (false == IsGenderValidByInnerIndex(gender_index))
            {
                // The flag is not touched on this exit because it has not been set yet.
                UnityEngine.Debug.Log("not set gender!");
                yield break;
            }

            IsLoading = true;

            // Reuses the previous body request only when its asset's name equals the stored name
            // for this gender; otherwise a new asynchronous load starts and replaces the
            // reference.
            if (null == standardBodyReq_
                || null == standardBodyReq_.asset
                || standardBodyReq_.asset.name != standardBodyAssetNames_[gender_index])
            {
                standardBodyReq_ = UnityEngine.Resources.LoadAsync<UnityEngine.GameObject>(standardBodyAssetNames_[gender_index]);
            }

            // The array form of LoadAsset only issues requests when both arrays have equal length,
            // so this five-entry list must match PartsType.Max + 1. Example: a stored hair name
            // hair01 becomes avatar_parts/hair01.
            string[] parts = new string[5];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = part_AssetBundlePath + partAssetNames_[i];
            }
            LoadAsset(partResourceReqs_, parts);
            while (true)
            {
                // The body request is never null here, so both it and every part request must
                // finish before the loop exits. Only the part prefabs are hidden while polling,
                // not the body.
                bool is_complete = standardBodyReq_.isDone && IsLoadComplete(partResourceReqs_);
                HiddenCompleteCheck(partResourceReqs_);

                if (false != is_complete)
                {
                    break;
                }

                yield return null;
            }

            // An asset that is not a GameObject comes out as null here and is treated as a failed
            // body load below.
            standardBodyResource_ = standardBodyReq_?.asset as GameObject;

            for (int i = (int)SkinnedMeshCombiner.PartsType.Hair; i <= (int)SkinnedMeshCombiner.PartsType.Max; i++)
            {
                // Copies each finished part asset by slot; a slot whose request is null gets a
                // null resource.
                partResources_[(int)i] = partResourceReqs_[i]?.asset as GameObject;
            }

            #region combine
            // The combiner lives on the parent passed to SetUp, which is not necessarily this
            // GameObject.
            SkinnedMeshCombiner combiner = parent.GetComponent<SkinnedMeshCombiner>();
            if (null == combiner)
            {
                combiner = parent.AddComponent<SkinnedMeshCombiner>();
            }

            //以前に生成した body を破棄
            try
            {
                // Destroy defers removal to the end of the frame; the reference is replaced below
                // only when a new body is instantiated.
                if (null != body_)
                {
                    Destroy(body_);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("body destroy fail " + e.ToString());
                body_ = null;
            }

            yield return waitForFPS_;

            // If the body asset is missing, body_ still holds the previous reference at this
            // point.
            if (standardBodyResource_ != null)
            {
                body_ = UnityEngine.Object.Instantiate(standardBodyResource_ as GameObject) as GameObject;
            }

            // The new body sits under the parent with identity local position and rotation and
            // unit scale, then becomes the combiner's standard body.
            if (null != body_)
            {
                Transform body_trans = body_.transform;
                body_trans.parent = parent.transform;
                body_trans.localPosition = UnityEngine.Vector3.zero;
                body_trans.localScale = UnityEngine.Vector3.one;
                body_trans.localRotation = UnityEngine.Quaternion.identity;

                combiner.SetStandardBody(body_);
            }
            else
            {
                // This exit clears IsLoading so a later SetUp can try again; no parts are passed
                // to the combiner.
                UnityEngine.Debug.LogError("素体のインスタンス化に失敗しました");
                IsLoading = false;
                yield break;
            }


            // Each slot from Hair to Max inclusive gets a SetPart call, with null for slots that
            // have no asset, so the combiner receives a value for every slot.
            for (SkinnedMeshCombiner.PartsType parts_type = SkinnedMeshCombiner.PartsType.Hair; parts_type <= SkinnedMeshCombiner.PartsType.Max; parts_type++)
            {
                UnityEngine.Object[] parts_resources = partResources_;

                GameObject obj = parts_resources[(int)parts_type] as UnityEngine.GameObject;
                GameObject part_body = null;
                if (null != obj)
                {
                    yield return waitForFPS_;

                    part_body = UnityEngine.GameObject.Instantiate(obj) as UnityEngine.GameObject;
                    if (null != part_body)
                    {
                        Transform body_trans = part_body.transform;
                        body_trans.parent = parent.transform;
                        body_trans.localPosition = UnityEngine.Vector3.zero;
                        body_trans.localScale = UnityEngine.Vector3.one;
                        body_trans.localRotation = UnityEngine.Quaternion.identity;
                    }
                    else
                    {
                        // A failed part instantiation ends the load after the body has already
                        // been instantiated and registered, without combining.
                        UnityEngine.Debug.LogError(string.Format("パーツ({0})のインスタンス化に失敗しました", obj.name));
                        IsLoading = false;
                        yield break;
                    }
                }
                combiner.SetPart(parts_type, part_body);
            }


            is_combine_complete = false;

            // Combine reports completion through its callback; the captured flag is polled once
            // per frame.
            combiner.Combine(is_enable_render, combineType,
                             () =>
                             {
                                 is_combine_complete = true;
                             });

            while (false == is_combine_complete)
            {
                yield return null;
            }
            #endregion

            // The body prefab must carry an Animator. Its avatar, controller and root-motion
            // setting are copied to an Animator on this GameObject, which is added if needed, and
            // the body's own Animator is then destroyed.
            Animator animator = body_.GetComponent<Animator>();
            Animator parentAnimator = gameObject.GetComponent<Animator>();
            if (parentAnimator == null)
            {
                parentAnimator = gameObject.AddComponent<Animator>();
            }

            parentAnimator.avatar = animator.avatar;
            parentAnimator.runtimeAnimatorController = animator.runtimeAnimatorController;
            parentAnimator.applyRootMotion = animator.applyRootMotion;

            Destroy(animator);

            // HasFlag treats CombineType as a set of bits, so the atlas rebuild runs whenever the
            // TextureAtlas bit is set, even alongside other bits.
            if (combineType.HasFlag(SkinnedMeshCombiner.CombineType.TextureAtlas))
            {
                AtlasTexture atlasTexture = null;
                // Keys name the source textures. Their order becomes the atlas texture order, and
                // each AtlasTexture.Type is matched by the first key that contains that type's
                // name.
                Dictionary<string, Texture2D> dictionarySourceTextures = combiner.GetSourceTexturesForAtlas();

                atlasTexture = GetAtlasTexture();
                atlasTexture.SetTextureOrder(dictionarySourceTextures.Keys.ToArray());
                TextureCreator textureCreator = GetTextureCreator();

                // Enum.GetValues returns one entry per member, so members sharing a value would
                // repeat; Distinct leaves one pass per value. Types other than Hair, Face, Tops,
                // Bottoms and Shoes get no work.
                foreach (AtlasTexture.Type type in Enum.GetValues(typeof(AtlasTexture.Type)).Cast<AtlasTexture.Type>().Distinct())
                {
                    if (AtlasTexture.Type.Hair == type)
                    {
                        // Contains is a case-sensitive substring test on the key. Example: a key
                        // such as BodyHairTex matches Hair, while a dictionary with no match
                        // yields the default pair, whose key and value are both null, and the slot
                        // is cleared.
                        var atlasTextureHair = dictionarySourceTextures.FirstOrDefault(pair => pair.Key.Contains(AtlasTexture.Type.Hair.ToString()));
                        if (atlasTextureHair.Equals(default(KeyValuePair<string, Texture2D>)))
                        {
                            atlasTexture.SetTexture(AtlasTexture.Type.Hair, null);
                        }
                        else
                        {
                            // A key found with a null texture skips this type entirely, including
                            // the atlas conversion, and leaves its slot as it was.
                            if (atlasTextureHair.Value == null)
                            {
                                continue;
                            }

                            yield return waitForFPS_;
                            // The source texture is copied before TextureCreator uses it, so the
                            // combiner's original stays unchanged; the created texture is what
                            // goes into the atlas.
                            Texture2D hairTexture = UnityEngine.Object.Instantiate(atlasTextureHair.Value);
                            textureCreator.SetTexture(TextureCreator.Type.Hair, hairTexture);
                            yield return textureCreator.Create(TextureCreator.Type.Hair);
                            atlasTexture.SetTexture(type, textureCreator.GetCreatedTexture(TextureCreator.Type.Hair));
                        }

                        // The atlas is rebuilt after each type is handled, so ConvertToAtlas runs
                        // once per type that is not skipped, up to five times per load.
                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }

                    }
                    else if (AtlasTexture.Type.Face == type)
                    {
                        var atlasTextureFace = dictionarySourceTextures.FirstOrDefault(pair => pair.Key.Contains(AtlasTexture.Type.Face.ToString()));
                        if (atlasTextureFace.Equals(default(KeyValuePair<string, Texture2D>)))
                        {
                            atlasTexture.SetTexture(AtlasTexture.Type.Face, null);
                        }
                        else
                        {
                            if (atlasTextureFace.Value == null)
                            {
                                continue;
                            }

                            yield return waitForFPS_;
                            // Face is copied into the atlas directly, without TextureCreator, so
                            // it is not recoloured here.
                            atlasTexture.SetTexture(type, UnityEngine.Object.Instantiate(atlasTextureFace.Value));
                        }

                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }

                    }
                    else if (AtlasTexture.Type.Tops == type)
                    {
                        var atlasTextureTops = dictionarySourceTextures.FirstOrDefault(pair => pair.Key.Contains(AtlasTexture.Type.Tops.ToString()));
                        if (atlasTextureTops.Equals(default(KeyValuePair<string, Texture2D>)))
                        {
                            atlasTexture.SetTexture(AtlasTexture.Type.Tops, null);
                        }
                        else
                        {
                            if (atlasTextureTops.Value == null)
                            {
                                continue;
                            }

                            yield return waitForFPS_;
                            Texture2D tops = UnityEngine.Object.Instantiate(atlasTextureTops.Value);
                            textureCreator.SetTexture(TextureCreator.Type.Tops, tops);
                            // The mask name is built from the stored lower-case part name.
                            // Example: a tops part named shirt01 loads T_shirt01_Mask.
                            textureCreator.LoadAndSetMaskTexture(TextureCreator.Type.Tops, "T_" + partAssetNames_[(int)SkinnedMeshCombiner.PartsType.Tops] + "_Mask");
                            yield return textureCreator.Create(TextureCreator.Type.Tops);
                            atlasTexture.SetTexture(type, textureCreator.GetCreatedTexture(TextureCreator.Type.Tops));

                        }

                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }

                    }
                    else if (AtlasTexture.Type.Bottoms == type)
                    {
                        var atlasTextureBottoms = dictionarySourceTextures.FirstOrDefault(pair => pair.Key.Contains(AtlasTexture.Type.Bottoms.ToString()));
                        if (atlasTextureBottoms.Equals(default(KeyValuePair<string, Texture2D>)))
                        {
                            atlasTexture.SetTexture(AtlasTexture.Type.Bottoms, null);
                        }
                        else
                        {
                            if (atlasTextureBottoms.Value == null)
                            {
                                continue;
                            }

                            yield return waitForFPS_;
                            Texture2D bottoms = UnityEngine.Object.Instantiate(atlasTextureBottoms.Value);
                            textureCreator.SetTexture(TextureCreator.Type.Bottoms, bottoms);
                            textureCreator.LoadAndSetMaskTexture(TextureCreator.Type.Bottoms, "T_" + partAssetNames_[(int)SkinnedMeshCombiner.PartsType.Bottoms] + "_Mask");
                            yield return textureCreator.Create(TextureCreator.Type.Bottoms);
                            atlasTexture.SetTexture(type, textureCreator.GetCreatedTexture(TextureCreator.Type.Bottoms));

                        }

                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }
                    }
                    else if (AtlasTexture.Type.Shoes == type)
                    {
                        var atlasTextureShoes = dictionarySourceTextures.FirstOrDefault(pair => pair.Key.Contains(AtlasTexture.Type.Shoes.ToString()));
                        if (atlasTextureShoes.Equals(default(KeyValuePair<string, Texture2D>)))
                        {
                            atlasTexture.SetTexture(AtlasTexture.Type.Shoes, null);
                        }
                        else
                        {
                            if (atlasTextureShoes.Value == null)
                            {
                                continue;
                            }

                            yield return waitForFPS_;
                            Texture2D shoes = UnityEngine.Object.Instantiate(atlasTextureShoes.Value);
                            textureCreator.SetTexture(TextureCreator.Type.Shoes, shoes);
                            textureCreator.LoadAndSetMaskTexture(TextureCreator.Type.Shoes, "T_" + partAssetNames_[(int)SkinnedMeshCombiner.PartsType.Shoes] + "_Mask");
                            yield return textureCreator.Create(TextureCreator.Type.Shoes);
                            atlasTexture.SetTexture(type, textureCreator.GetCreatedTexture(TextureCreator.Type.Shoes));
                        }

                        bool is_converted = false;
                        atlasTexture.ConvertToAtlas(() =>
                        {
                            Material atlasMaterial = GetAtlasMaterial();
                            if (null != atlasMaterial)
                            {
                                atlasMaterial.mainTexture = atlasTexture.GetAtlasTexture();
                            }
                            is_converted = true;
                        });

                        while (!is_converted)
                        {
                            yield return null;
                        }
                    }

                }
                // Drops the combiner's source-texture list once every slot has been copied into
                // the atlas.
                combiner.ClearSourceTexturesForAtlas();
            }

            // SetUpBones waits once and then hands the body's root transform to the accessory
            // attacher.
            yield return SetUpBones();

            // Part prefabs were hidden while polling, so part instances start with their renderers
            // disabled; this sets every renderer found under this GameObject to the requested
            // state.
            SetRendererEnabled(is_enable_render);
            // Reached only on full success; the breaks above clear IsLoading themselves.
            IsLoading = false;
        }

        private IEnumerator SetUpBones()
        {
            // Requires body_ to be set; LoadAvatar only reaches this after a body was
            // instantiated.
            Transform root = body_.transform;
            yield return waitForFPS_;
            GetAccessoryAttacher().SetUpBones(root);
        }

#region resource load
        /// <summary>
        /// Returns the distinct requested names that no cached resource already satisfies,
        /// comparing the prefix plus the resource name, lower-cased. Example: names
        /// avatar_parts/hair01, an empty name and avatar_parts/hair01 again, with a resource named
        /// Hair01 and prefix avatar_parts/, leave only the empty name.
        /// </summary>
        private List<string> GetLoadAssetNames(string[] assetNames, UnityEngine.Object[] resources, string prefix)
        {
            List<string> loadAssetNames = assetNames.Distinct().ToList();

            foreach (UnityEngine.Object resource in resources)
            {
                if (null != resource)
                {
                    string name = (prefix + resource.name).ToLower();
                    if (loadAssetNames.Contains(name))
                    {
                        loadAssetNames.Remove(name);
                    }
                }
            }
            return loadAssetNames;
        }

        /// <summary>
        /// Returns true without changes when the arrays differ in length. Otherwise it returns
        /// false when no non-empty name remains in loadAssetNames, nulls resources whose name is
        /// empty, and fills a mismatched non-null slot from another slot that already holds the
        /// named asset. Example: if slot 0 wants avatar_parts/a but holds b, and slot 1 holds a,
        /// slot 0 receives a's reference and slot 1 keeps it too.
        /// </summary>
        private bool CheckLoadAssets(List<string> loadAssetNames, string[] assetNames, ref UnityEngine.Object[] resources, string prefix)
        {
            bool completed = true;

            if (resources.Length == assetNames.Length)
            {
                if (loadAssetNames.Where(str => false == string.IsNullOrEmpty(str)).Count() == 0)
                {
                    completed = false;
                }

                for (int i = 0; i < assetNames.Length; i++)
                {
                    if (string.IsNullOrEmpty(assetNames[i]))
                    {
                        resources[i] = null;
                    }
                    else if (null != resources[i] && (prefix + resources[i].name).ToLower() != assetNames[i])
                    {
                        int find_index = Array.FindIndex(resources,
                                                         obj => (null != obj) && (prefix + obj.name).ToLower() == assetNames[i]);
                        if (-1 != find_index)
                        {
                            resources[i] = resources[find_index];
                        }
                    }
                }
            }

            return completed;
        }

        /// <summary>
        /// An empty name sets the request to null, which IsLoadComplete treats as finished and
        /// which leaves the asset slot null. A request is reused only when its asset's name equals
        /// assetName; otherwise a new Resources.LoadAsync replaces it.
        /// </summary>
        private void LoadAsset(ref UnityEngine.ResourceRequest resourceRequest, string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                resourceRequest = null;
                return;
            }

            if (null == resourceRequest || null == resourceRequest.asset || resourceRequest.asset.name != assetName)
            {
                resourceRequest = UnityEngine.Resources.LoadAsync<UnityEngine.Object>(assetName);
            }
        }

        /// <summary>
        /// A length mismatch returns without issuing any request, so the polling that follows sees
        /// only the requests already in the array.
        /// </summary>
        private void LoadAsset(UnityEngine.ResourceRequest[] resourceRequests, string[] assetNames)
        {
            if (resourceRequests.Length != assetNames.Length)
            {
                return;
            }

            for (int i = 0; i < resourceRequests.Length; i++)
            {
                LoadAsset(ref resourceRequests[i], assetNames[i]);
            }
        }

        /// <summary>
        /// A null request counts as complete, so empty slots never hold up the polling loops.
        /// </summary>
        private bool IsLoadComplete(UnityEngine.ResourceRequest resourceRequest)
        {
            if (null != resourceRequest && false == resourceRequest.isDone)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Stops at the first unfinished request; an empty array counts as complete.
        /// </summary>
        private bool IsLoadComplete(UnityEngine.ResourceRequest[] resourceRequests)
        {
            foreach (UnityEngine.ResourceRequest rr in resourceRequests)
            {
                if (false == IsLoadComplete(rr))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Works on the loaded prefab asset itself, not on an instance, so every instance made from
        /// it afterwards starts with its renderers disabled. It runs on every poll and re-disables
        /// prefabs that finished earlier.
        /// </summary>
        private void HiddenCompleteCheck(UnityEngine.ResourceRequest[] resourceRequests)
        {
            foreach (UnityEngine.ResourceRequest rr in resourceRequests)
            {
                if (true == IsLoadComplete(rr))
                {
                    GameObject part = rr?.asset as UnityEngine.GameObject;
                    if (null != part)
                    {
                        Renderer[] renderer = part.GetComponentsInChildren<Renderer>();
                        foreach (Renderer r in renderer)
                        {
                            r.enabled = false;
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Returns 0 when this GameObject has no SkinnedMeshCombiner; otherwise it returns the
        /// value reported by the combiner's GetRendererMeshSize.
        /// </summary>
        public long GetCombinedMeshRendererSize()
        {
            long size = 0;
            SkinnedMeshCombiner combiner;
            if (TryGetComponent<SkinnedMeshCombiner>(out combiner))
            {
                size += combiner.GetRendererMeshSize();
            }

            return size;
        }

        //textureCreatorに渡す用のテクスチャを格納
        private void SetAccessoryTextureFortextureCreator(AccessoryAttacher.AccessoryType accessoryType, Texture2D texture)
        {
            // Maps the three colourable accessory types to their TextureCreator slots; a null
            // texture clears that slot.
            TextureCreator textureCreator = GetTextureCreator();
            switch (accessoryType)
            {
                case AccessoryAttacher.AccessoryType.Eyewear:
                    textureCreator.SetTexture(TextureCreator.Type.AccessoryFace, texture);
                    return;
                case AccessoryAttacher.AccessoryType.Pupil:
                    textureCreator.SetTexture(TextureCreator.Type.Pupil, texture);
                    return;
                case AccessoryAttacher.AccessoryType.Eyebrow:
                    textureCreator.SetTexture(TextureCreator.Type.Eyebrow, texture);
                    return;
                    //眼鏡、眼球、眉毛いずれでもないなら処理の必要なし。
            }
        }
    }
}

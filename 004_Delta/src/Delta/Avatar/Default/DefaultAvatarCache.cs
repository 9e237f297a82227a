/*
 * Caches avatar master data and default avatar data for one logged-in user, and keeps
 * per-character avatar data as JSON files on disk. Awake creates the root cache folder under the
 * persistent data path. Initialize copies each master table from MasterDataManager into the record
 * arrays. The gender-filtered getters, the id lookups, GetDefaultData and IsExistAvatarParts all
 * read those arrays, so Initialize must run before any of them. The file cache names each file
 * after a character uuid and a last update time, and GetDefaultAvatarLastUpdateTimeCache supplies
 * that time. For the logged-in character the time comes from an info file, for other characters
 * from an in-memory dictionary, and otherwise it is the current game time.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System;
using Delta.Core;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Network.Master;
using Delta.Network.Container;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// アバターの初期データやパーツなどマスター系のデータをキャッシュするクラス
	/// </summary>
	public class DefaultAvatarCache : SingletonMonoBehaviour<DefaultAvatarCache>
	{
		/// <summary>
		/// キャラクタ特有のデータをキャッシュしているかどうかを判定するためのクラス
		/// </summary>
		public class DefaultAvatarLastUpdateTimeInfo
		{
			/// <summary>
			/// 最終更新時間
			/// </summary>
			public long lastUpdateTime = 0;
			
			/// <summary>
			/// キャラクタのUUID
			/// </summary>
			public string uuid = "";
		}

		/// <summary>キャラクタ特有のキャッシュ判定に使うテーブル</summary>
		private Dictionary<string, long> _defaultAvatarLastUpdateTimeCache = new Dictionary<string, long>();

		///<summary>アバター部位のアセットバンドルパス</summary>
		const string avatarBody_AssetBundlePath = "avatar_bodies";

		///<summary>
		/// アバターの部位ID
		///</summary>
		public const int mst_category_avatar_parts_body = 1001001;
		/// <summary>
		/// Category ids are compared against each record's mst_category_id, both for parts and for
		/// colour palettes. By their names, the 1001xxx values are body and clothing slots, 1002xxx
		/// are accessories and 1003xxx are make-up.
		/// </summary>
		public const int mst_category_avatar_parts_hair = 1001002;
		public const int mst_category_avatar_parts_face = 1001003;
		public const int mst_category_avatar_parts_tops = 1001004;
		public const int mst_category_avatar_parts_bottoms = 1001005;
		public const int mst_category_avatar_parts_socks = 1001006;
		public const int mst_category_avatar_parts_shoes = 1001007;
		public const int mst_category_avatar_parts_accessory_head = 1002001;
		public const int mst_category_avatar_parts_accessory_face = 1002002;
		public const int mst_category_avatar_parts_accessory_chest = 1002003;
		public const int mst_category_avatar_parts_accessory_bcack = 1002004;
		public const int mst_category_avatar_parts_accessory_arm = 1002005;
		public const int mst_category_avatar_parts_accessory_ear = 1002006;
		public const int mst_category_avatar_parts_make_up_cheek = 1003001;
		public const int mst_category_avatar_parts_make_up_face_paint = 1003002;
		public const int mst_category_avatar_parts_make_up_eye_shadow = 1003003;
		public const int mst_category_avatar_parts_make_up_lip = 1003004;
		public const int mst_category_avatar_parts_make_up_eyelash = 1003005;
		public const int mst_category_avatar_parts_make_up_eyebrow = 1003006;
		public const int mst_category_avatar_parts_make_up_pupil = 1003007;

		/// <summary>
		/// キャラクター初期データキャッシュのルートディレクトリパス
		/// </summary>
		private string _cachePath;

		///<summary>
		/// マスター系
		///</summary>
		public AvatarPartsRecord[] partsRecords { get; private set; }
		/// <summary>
		/// Like partsRecords, each of these arrays stays null until Initialize assigns it.
		/// </summary>
		public AvatarPresetBodyRecord[] presetBodyRecords { get; private set; }
		public AvatarPresetFaceRecord[] presetFaceRecords { get; private set; }
		public AvatarSkinPartsRecord[] skinPartsRecords { get; private set; }
		public AvatarCoordinateRecord[] coordinateRecords { get; private set; }
		public AvatarViewPartsRecord[] viewPartsRecords { get; private set; }
		public ColorPaletteRecord[] colorPaletteRecords { get; private set; }
		public ColorRecord[] colorRecords { get; private set; }

		/// <summary>
		/// サムネイル画像のアセットバンドル
		/// </summary>
		public System.Collections.Generic.Dictionary<string, object> thumbnailAssetDic { get; private set; }

		/// <summary>
		/// サムネイル画像の取得
		/// </summary>
		/// <param name="assetBundleName"></param>
		/// <returns></returns>
		public Sprite GetThumbnail(string assetBundleName)
		{
			// The key is lowercased so that it matches the lowercased names produced by
			// GetLoadThumbnailAssetName.
			object asset = null;
			thumbnailAssetDic.TryGetValue(assetBundleName.ToLower(), out asset);
			// A name that is missing and a name stored with a null value both give null.
			if (asset == null)
			{
				return null;
			}
			// The stored asset is expected to be a Texture2D. Every call creates a new Sprite
			// covering the whole texture, with its pivot at the bottom-left corner (Vector2.zero).
			var tex = asset as Texture2D;
			return Sprite.Create(asset as Texture2D, new Rect(0f, 0f, tex.width, tex.height), Vector2.zero);
		}

		/// <summary>
		/// This stays null until Awake has run, and every file path in this class is built from it.
		/// </summary>
		public string CachePath { get { return _cachePath; } }

		protected override void Awake()
		{
			// The base Awake runs first, then the cache root is built and its folder is created.
			// The per-user subfolders and info files are created later, beneath this root.
			base.Awake();
			// キャラクター初期データキャッシュのルートディレクトリパスを作成しておく
			_cachePath = Application.persistentDataPath + "/DefaultAvatarCache";
			// キャッシュデレクトリを生成
			this.CreateCacheDirectory();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			// Each master is fetched and its records are copied into the matching public array,
			// replacing any earlier contents. If a lookup runs before this method, its foreach or
			// Array.Find gets a null array and throws.
			var partsMaster = SingletonMonoBehaviour<Delta.Network.Master.MasterDataManager>.Instance.GetMasterData<AvatarPartsMaster>();
			partsRecords = partsMaster.GetRecordValues<AvatarPartsRecord>();
			var presetBodyMaster = SingletonMonoBehaviour<Delta.Network.Master.MasterDataManager>.Instance.GetMasterData<AvatarPresetBodyMaster>();
			presetBodyRecords = presetBodyMaster.GetRecordValues<AvatarPresetBodyRecord>();
			var presetFaceMaster = SingletonMonoBehaviour<Delta.Network.Master.MasterDataManager>.Instance.GetMasterData<AvatarPresetFaceMaster>();
			presetFaceRecords = presetFaceMaster.GetRecordValues<AvatarPresetFaceRecord>();
			var skinPartsMaster = SingletonMonoBehaviour<Delta.Network.Master.MasterDataManager>.Instance.GetMasterData<AvatarSkinPartsMaster>();
			skinPartsRecords = skinPartsMaster.GetRecordValues<AvatarSkinPartsRecord>();
			var coordinateMaster = SingletonMonoBehaviour<Delta.Network.Master.MasterDataManager>.Instance.GetMasterData<AvatarCoordinateMaster>();
			coordinateRecords = coordinateMaster.GetRecordValues<AvatarCoordinateRecord>();
			var viewPartsMaster = SingletonMonoBehaviour<Delta.Network.Master.MasterDataManager>.Instance.GetMasterData<AvatarViewPartsMaster>();
			viewPartsRecords = viewPartsMaster.GetRecordValues<AvatarViewPartsRecord>();
			var colorPaletteMaster = SingletonMonoBehaviour<Delta.Network.Master.MasterDataManager>.Instance.GetMasterData<ColorPaletteMaster>();
			colorPaletteRecords = colorPaletteMaster.GetRecordValues<ColorPaletteRecord>();
			var colorMaster = SingletonMonoBehaviour<Delta.Network.Master.MasterDataManager>.Instance.GetMasterData<ColorMaster>();
			colorRecords = colorMaster.GetRecordValues<ColorRecord>();
		}

		/// <summary>
		/// パーツレコード
		/// </summary>
		/// <param name="mst_parts_id"></param>
		/// <returns></returns>
		public AvatarPartsRecord GetPartsRecordByPartsId(int mst_parts_id, DefaultAvatar.Gender gender)
		{
			// The search runs over the gender-filtered list, so an id that belongs only to the
			// other gender returns null even though it exists in partsRecords. The result is also
			// null when no record matches.
			return Array.Find(GetPartsRecords(gender), (AvatarPartsRecord r) => r.id == mst_parts_id);
		}

		/// <summary>
		/// プリセットボディレコード
		/// </summary>
		/// <param name="mst_avatar_preset_body_id"></param>
		/// <returns></returns>
		public AvatarPresetBodyRecord GetPresetBodyRecordByPresetId(int mst_avatar_preset_body_id, DefaultAvatar.Gender gender)
		{
			// This uses the same gender filter as the parts lookup, so an id outside the filtered
			// list gives null.
			return Array.Find(GetPresetBodyRecords(gender), (AvatarPresetBodyRecord r) => r.id == mst_avatar_preset_body_id);
		}

		/// <summary>
		/// プリセット表情レコード
		/// </summary>
		/// <param name="mst_avatar_preset_face_id"></param>
		/// <returns></returns>
		public AvatarPresetFaceRecord GetPresetFaceByPresetId(int mst_avatar_preset_face_id, DefaultAvatar.Gender gender)
		{
			// This applies the same gender-filtered search to preset faces.
			return Array.Find(GetPresetFaceRecords(gender), (AvatarPresetFaceRecord r) => r.id == mst_avatar_preset_face_id);
		}

		/// <summary>
		/// パーツカラーパレットレコード
		/// </summary>
		/// <param name="mst_color_palette_id"></param>
		/// <returns></returns>
		public ColorPaletteRecord GetColorPaletteRecordByColorPaletteId(int mst_color_palette_id)
		{
			// Colour palettes have no gender, so the whole array is searched. The result is null
			// when the id is absent.
			return Array.Find(colorPaletteRecords, (ColorPaletteRecord r) => r.id == mst_color_palette_id);
		}

		/// <summary>
		/// パーツカラーレコード
		/// </summary>
		/// <param name="mst_color_id"></param>
		/// <returns></returns>
		public ColorRecord GetColorRecordByColorId(int mst_color_id)
		{
			// Colours are searched without a gender filter, and an unknown id returns null.
			return Array.Find(colorRecords, (ColorRecord r) => r.id == mst_color_id);
		}

		/// <summary>
		/// スキンパーツテーブルからレコードを取得する
		/// </summary>
		public AvatarSkinPartsRecord GetSkinRecordById(int mst_avatar_parts_skin_id, DefaultAvatar.Gender gender)
		{
			// Skin records pass through the same gender filter before the id is matched.
			return Array.Find(GetSkinPartsRecords(gender), (AvatarSkinPartsRecord r) => r.id == mst_avatar_parts_skin_id);
		}

		/// <summary>
		/// コーディネートパーツテーブルからレコードを取得する
		/// </summary>
		/// <param name="mst_avatar_coordinate_id"></param>
		/// <param name="gender"></param>
		/// <returns></returns>
		public AvatarCoordinateRecord GetCoordinateRecordById(int mst_avatar_coordinate_id, DefaultAvatar.Gender gender)
		{
			// Coordinates are filtered by gender before the id is matched.
			return Array.Find(GetCoordinateRecords(gender), (AvatarCoordinateRecord r) => r.id == mst_avatar_coordinate_id);
		}

		/// <summary>
		/// 表示パーツテーブルからレコードを取得する
		/// </summary>
		public AvatarViewPartsRecord GetViewPartsRecordById(int mst_avatar_view_parts_id)
		{
			// View parts are searched across the whole array with no gender filter.
			return Array.Find(viewPartsRecords, (AvatarViewPartsRecord r) => r.id == mst_avatar_view_parts_id);
		}

		/// <summary>
		/// パーツ
		/// </summary>
		/// <param name="gender"></param>
		/// <returns></returns>
		public AvatarPartsRecord[] GetPartsRecords(DefaultAvatar.Gender gender)
		{
			// A new list is built on every call, so repeated lookups each allocate and scan again.
			var records = new List<AvatarPartsRecord>();
			foreach (AvatarPartsRecord record in partsRecords)
			{
				// A record with gender 0 is shared by all genders. For example, a gender value of
				// 2 keeps the records whose gender is 2 or 0, in master order.
				if ((record.gender == (int) gender) || (record.gender == 0))
				{
					records.Add(record);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// プリセットボディ
		/// </summary>
		/// <param name="gender"></param>
		/// <returns></returns>
		public AvatarPresetBodyRecord[] GetPresetBodyRecords(DefaultAvatar.Gender gender)
		{
			// This uses the same rule as GetPartsRecords: the requested gender plus gender 0, in
			// master order.
			var records = new List<AvatarPresetBodyRecord>();
			foreach (AvatarPresetBodyRecord record in presetBodyRecords)
			{
				if ((record.gender == (int)gender) || (record.gender == 0))
				{
					records.Add(record);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// プリセット表情
		/// </summary>
		/// <param name="gender"></param>
		/// <returns></returns>
		public AvatarPresetFaceRecord[] GetPresetFaceRecords(DefaultAvatar.Gender gender)
		{
			// The same gender-plus-0 filter is applied to preset faces.
			var records = new List<AvatarPresetFaceRecord>();
			foreach (AvatarPresetFaceRecord record in presetFaceRecords)
			{
				if ((record.gender == (int)gender) || (record.gender == 0))
				{
					records.Add(record);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// アバターSKINパーツ
		/// </summary>
		/// <param name="gender"></param>
		/// <returns></returns>
		public AvatarSkinPartsRecord[] GetSkinPartsRecords(DefaultAvatar.Gender gender)
		{
			// The same gender-plus-0 filter is applied to skin parts.
			var records = new List<AvatarSkinPartsRecord>();
			foreach (AvatarSkinPartsRecord record in skinPartsRecords)
			{
				if ((record.gender == (int)gender) || (record.gender == 0))
				{
					records.Add(record);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// コーディネートパーツ
		/// </summary>
		/// <param name="gender"></param>
		/// <returns></returns>
		public AvatarCoordinateRecord[] GetCoordinateRecords(DefaultAvatar.Gender gender)
		{
			// The same gender-plus-0 filter is applied to coordinates.
			var records = new List<AvatarCoordinateRecord>();
			foreach (AvatarCoordinateRecord record in coordinateRecords)
			{
				if ((record.gender == (int)gender) || (record.gender == 0))
				{
					records.Add(record);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// 初期アバターを取得
		/// </summary>
		/// <param name="gender">ジェンダー</param>
		/// <returns>初期アバターの情報</returns>
		public DefaultAvatarContainer.Data GetDefaultData(DefaultAvatar.Gender gender)
		{
			// The result starts as a fresh Data object and is filled only if every required master
			// row is found.
			var data = new DefaultAvatarContainer.Data();
			try
			{
				// The predicate requires an exact gender match, so shared gender-0 parts are never
				// chosen as defaults. First takes the earliest match in master order and throws
				// when there is none, which sends control to the catch block.
				AvatarPartsRecord body = GetPartsRecords(gender).First((AvatarPartsRecord value) => (int)gender == value.gender && value.mst_category_id == mst_category_avatar_parts_body);
				AvatarPartsRecord face = GetPartsRecords(gender).First((AvatarPartsRecord value) => (int)gender == value.gender && value.mst_category_id == mst_category_avatar_parts_face);
				AvatarPartsRecord hair = GetPartsRecords(gender).First((AvatarPartsRecord value) => (int)gender == value.gender && value.mst_category_id == mst_category_avatar_parts_hair);
				// Colour palettes are chosen by category alone, so the first palette of that
				// category in master order becomes the default.
				ColorPaletteRecord hairPalette = colorPaletteRecords.First((ColorPaletteRecord value) => value.mst_category_id == mst_category_avatar_parts_hair);
				AvatarPartsRecord top = GetPartsRecords(gender).First((AvatarPartsRecord value) => (int)gender == value.gender && value.mst_category_id == mst_category_avatar_parts_tops);
				ColorPaletteRecord topPalette = colorPaletteRecords.First((ColorPaletteRecord value) => value.mst_category_id == mst_category_avatar_parts_tops);
				AvatarPartsRecord bottom = GetPartsRecords(gender).First((AvatarPartsRecord value) => (int)gender == value.gender && value.mst_category_id == mst_category_avatar_parts_bottoms);
				ColorPaletteRecord bottomsPalette = colorPaletteRecords.First((ColorPaletteRecord value) => value.mst_category_id == mst_category_avatar_parts_bottoms);
				AvatarPartsRecord shoes = GetPartsRecords(gender).First((AvatarPartsRecord value) => (int)gender == value.gender && value.mst_category_id == mst_category_avatar_parts_shoes);
				ColorPaletteRecord shoesPalette = colorPaletteRecords.First((ColorPaletteRecord value) => value.mst_category_id == mst_category_avatar_parts_shoes);
				AvatarPartsRecord avatarPartsMakeUpEyebrow = GetPartsRecords(gender).First((AvatarPartsRecord value) => (int)gender == value.gender && value.mst_category_id == mst_category_avatar_parts_make_up_eyebrow);
				ColorPaletteRecord makeUpEyebrowColorPalette = colorPaletteRecords.First((ColorPaletteRecord value) => value.mst_category_id == mst_category_avatar_parts_make_up_eyebrow);
				AvatarPartsRecord avatarPartsMakeUpPupil = GetPartsRecords(gender).First((AvatarPartsRecord value) => (int)gender == value.gender && value.mst_category_id == mst_category_avatar_parts_make_up_pupil);
				ColorPaletteRecord makeUpPupilColorPalette = colorPaletteRecords.First((ColorPaletteRecord value) => value.mst_category_id == mst_category_avatar_parts_make_up_pupil);
				ColorPaletteRecord faceAccessoryColorPalette = colorPaletteRecords.First((ColorPaletteRecord value) => value.mst_category_id == mst_category_avatar_parts_accessory_face);

				// HD体型をデフォルトにする
				data.mstAvatarPartsBodyId = body.id; // mst_category_avatar_parts_body
				// -1 marks an empty slot. IsExistAvatarParts skips ids of 0 or below, so these
				// values pass its check.
				data.mstAvatarPartsSkinId = -1;
				data.gender = (int)gender;

				// Every body shape slider starts at 0.
				data.headSize = 0;
				data.aroundTheChest = 0;
				data.bust = 0;
				data.waist = 0;
				data.armLength = 0;
				data.armThickness = 0;
				data.torsoLength = 0;
				data.shoulderWidth = 0;
				data.hipSize = 0;
				data.pelvicWidth = 0;
				data.footLength = 0;
				data.footThickness = 0;

				// The face shape sliders start at 0.
				data.lowerChinSize = 0;
				data.chinSize = 0;
				data.chinPosition = 0;
				data.cheekBulge = 0;
				data.lowerChinProtrusion = 0;
				data.lowerChinCracking = 0;

				// The eye and eyebrow sliders start at 0.
				data.eyebrowHeight = 0;
				data.eyebrowLength = 0;
				data.eyebrowThickness = 0;
				data.betweenTheEyebrows = 0;
				data.eyebrowAngle = 0;
				data.eyePosition = 0;
				data.eyeSize = 0;
				data.betweenEyes = 0;
				data.eyeVerticalLength = 0;
				data.eyeHorizontalLength = 0;
				data.innerCornersOfEyes = 0;
				data.eyelidsHeight = 0;
				data.eyelashThickness = 0;
				data.eyeCorner = 0;
				data.pupilSize = 0;

				// The nose sliders start at 0.
				data.nosePosition = 0;
				data.noseHeight = 0;
				data.widthOfNose = 0;
				data.noseLength = 0;
				data.noseTipAngle = 0;
				data.noseTipSize = 0;

				// The mouth sliders start at 0.
				data.mouthPosition = 0;
				data.mouthProtrusion = 0;
				data.lipLength = 0;
				data.lipThickness = 0;
				data.mouthCorner = 0;

				// 初期服
				data.mstAvatarPartsTopsId = top.id; // mst_category_avatar_parts_tops
				data.mstAvatarPartsTopsColorPaletteId = topPalette.id;
				data.mstAvatarPartsBottomsId = bottom.id; // mst_category_avatar_parts_bottoms
				data.mstAvatarPartsBottomsColorPaletteId = bottomsPalette.id;
				data.mstAvatarPartsSocksId = -1; // mst_category_avatar_parts_socks CC2では靴下を実装をしないため、入力しない
				data.mstAvatarPartsShoesId = shoes.id; // mst_category_avatar_parts_shoes
				data.mstAvatarPartsShoesColorPaletteId = shoesPalette.id;
				// アクセサリー
				data.mstAvatarPartsAccessoryHeadId = -1; // mst_category_avatar_parts_accessory_head
				data.mstAvatarPartsAccessoryFaceId = -1; // mst_category_avatar_parts_accessory_face
				// No face accessory is equipped, but a palette id is still stored, so a face
				// accessory added later already has a colour.
				data.mstAvatarPartsAccessoryFaceColorPaletteId = faceAccessoryColorPalette.id;
				data.mstAvatarPartsAccessoryChestId = -1; // mst_category_avatar_parts_accessory_chest
				data.mstAvatarPartsAccessoryBackId = -1; // mst_category_avatar_parts_accessory_bcack
				data.mstAvatarPartsAccessoryRightArmId = -1; // mst_category_avatar_parts_accessory_arm
				data.mstAvatarPartsAccessoryLeftArmId = -1; // mst_category_avatar_parts_accessory_arm
				data.mstAvatarPartsAccessoryRightEarId = -1; // mst_category_avatar_parts_accessory_ear
				data.mstAvatarPartsAccessoryLeftEarId = -1; // mst_category_avatar_parts_accessory_ear

				// 初期顔
				data.mstAvatarPartsFaceId = face.id;

				// 初期髪
				data.mstAvatarPartsHairId = hair.id; // mst_category_avatar_parts_hair 
				data.mstAvatarPartsHairColorPaletteId = hairPalette.id;

				// 初期メイク // mst_category_avatar_parts_make_up_*
				data.mstAvatarPartsEyelashId = -1;
				// Make-up slots other than eyebrow and pupil start empty, and their palettes are
				// empty too.
				data.mstAvatarPartsEyelashColorPaletteId = -1;
				data.mstAvatarPartsEyebrowId = avatarPartsMakeUpEyebrow.id;
				data.mstAvatarPartsEyebrowColorPaletteId = makeUpEyebrowColorPalette.id;
				data.mstAvatarPartsPupilId = avatarPartsMakeUpPupil.id;
				data.mstAvatarPartsPupilColorPaletteId = makeUpPupilColorPalette.id;
				data.mstAvatarPartsCheekId = -1;
				data.mstAvatarPartsCheekColorPaletteId = -1;
				data.mstAvatarPartsLipId = -1;
				data.mstAvatarPartsLipColorPaletteId = -1;
				data.mstAvatarPartsEyeShadowId = -1;
				data.mstAvatarPartsEyeShadowColorPaletteId = -1;
				data.mstAvatarPartsFacePaintId = -1;

				// No preset or coordinate is applied, so the avatar is described only by the part
				// ids set above.
				data.mstAvatarPresetBodyId = -1;
				data.mstAvatarPresetFaceId = -1;
				data.mstAvatarCoordinateId = -1;
			}
			catch (Exception e)
			{
				// Any failure above is logged, including a missing master row, and the method
				// returns null. Callers must check for null.
				Debug.LogErrorFormat(
					"マスターデータの整合性が取れませんでした。マスターデータがクライアントの定義と合っているか確認してください。\n  exception:{0}",
					e);
				data = null;
			}

			return data;
		}

		/// <summary>
		/// キャッシュディレクトリを生成
		/// </summary>
		private void CreateCacheDirectory()
		{
			// Directory.CreateDirectory also creates any missing parent folders.
			if (false == Directory.Exists(_cachePath))
			{
				Directory.CreateDirectory(_cachePath);
			}
		}

		/// <summary>
		/// キャッシュフォルダの中身を全て削除
		/// </summary>
		public void CleanCache()
		{
			// キャッシュファイルを削除
			DirectoryInfo directory = new DirectoryInfo(_cachePath);
			// Every file directly in the root is deleted, including the _info_ files of
			// SaveMyCusutomAvatarLastUpdateTime. The logged-in character's time is therefore
			// recreated from the current game time on its next load.
			foreach (FileInfo file in directory.GetFiles())
			{
				file.Delete();
			}
			// フォルダ削除
			foreach (DirectoryInfo subDirectory in directory.GetDirectories())
			{
				// Each user subfolder is deleted together with its contents. The root folder
				// itself remains, and the in-memory time dictionary is left unchanged.
				subDirectory.Delete(true);
			}
		}

		/// <summary>
		/// キャラクターの初期データをキャッシュ保存する
		/// </summary>
		/// <param name="character_uuid">キャラクタのUUID</param>
		/// <param name="customAvatarData">保存するデータ</param>
		public void SetDefaultAvatarDataCache(string character_uuid, DefaultAvatarContainer.Data customAvatarData)
		{
			// ユーザのUUIDを取得
			string userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

			// ユーザのキャッシュフォルダパス
			string userCachePath = this._cachePath + "/" + userUuid;
			// The folder is named after the logged-in character's uuid, so each login keeps a
			// separate set of cached files.
			if (false == Directory.Exists(userCachePath))
			{
				Directory.CreateDirectory(userCachePath);
			}

			// 最終更新時刻の取得
			long lastUpdateTime = GetDefaultAvatarLastUpdateTimeCache(character_uuid);

			// ファイル名
			string filePath = string.Format("{0}/{1}_{2}.json", userCachePath, character_uuid, lastUpdateTime);

			// jsonファイルが存在していない場合
			if (false == File.Exists(filePath))
			{
				// フォルダの中にある自分が管理しているjsonファイルの削除
				string fileNameFilter = string.Format("{0}_*.json", character_uuid);
				// Files for this character with any other time are deleted first, so at most one
				// version per character stays in the folder.
				DirectoryInfo directoryInfo = new DirectoryInfo(userCachePath);
				FileInfo[] fileInfos = directoryInfo.GetFiles(fileNameFilter);
				foreach (FileInfo fileInfo in fileInfos)
				{
					fileInfo.Delete();
				}

				// jsonファイルのセーブ
				string json = JsonUtility.ToJson(customAvatarData);
				// This writes the new version, overwriting nothing because the file was just
				// checked to be absent.
				File.WriteAllText(filePath, json);
			}
		}

		/// <summary>
		/// キャラクター初期データキャッシュを削除
		/// </summary>
		/// <param name="character_uuid"></param>
		public void RemoveDefaultAvatarDataCache(string character_uuid)
		{
			// ユーザのUUIDを取得
			string userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

			// ユーザのキャッシュフォルダパス
			string userCachePath = this._cachePath + "/" + userUuid;

			// ファイルをフィルタしつつ一覧を取得
			string fileNameFilter = string.Format("{0}_*.json", character_uuid);

			// ディレクトリの存在確認
			if (false == Directory.Exists(userCachePath))
			{
				// The early return skips the case where the user folder was never created.
				return;
			}

			// 検索条件合致するファイルをループ
			DirectoryInfo directoryInfo = new DirectoryInfo(userCachePath);
			// Every time-stamped version for this character is deleted, whatever its time.
			foreach (FileInfo fileInfo in directoryInfo.GetFiles(fileNameFilter))
			{
				// ファイルを削除
				fileInfo.Delete();
			}
		}

		/// <summary>
		/// キャラクター初期データ取得
		/// </summary>
		/// <param name="character_uuid"></param>
		/// <returns></returns>
		public DefaultAvatarContainer.Data GetDefaultAvatarDataCache(string character_uuid)
		{
			// FromJsonOverwrite fills this fresh object, so fields missing from the JSON keep
			// their constructor values.
			var data = new DefaultAvatarContainer.Data();

			// ユーザのUUIDを取得
			string userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
			// ユーザのキャッシュフォルダパス
			string userCachePath = this._cachePath + "/" + userUuid;

			// 最終更新時刻の取得
			long lastUpdateTime = GetDefaultAvatarLastUpdateTimeCache(character_uuid);

			// ファイル名
			string filePath = string.Format("{0}/{1}_{2}.json", userCachePath, character_uuid, lastUpdateTime);

			// Only the file for the current last update time counts as a hit. For example, if the
			// stored file is abc_100.json and the time is now 200, the method returns null.
			if (File.Exists(filePath))
			{
				// 中身を読み取って返す
				string read_text = File.ReadAllText(filePath);
				JsonUtility.FromJsonOverwrite(read_text, data);
				return data;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// キャラクター初期データ存在確認
		/// </summary>
		/// <param name="character_uuid"></param>
		/// <returns></returns>
		public bool IsExistDefaultAvatarDataCache(string character_uuid)
		{
			// ユーザのUUIDを取得
			string userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
			// ユーザのキャッシュフォルダパス
			string userCachePath = this._cachePath + "/" + userUuid;

			// 最終更新時刻の取得
			long lastUpdateTime = GetDefaultAvatarLastUpdateTimeCache(character_uuid);

			// ファイル名
			string filePath = string.Format("{0}/{1}_{2}.json", userCachePath, character_uuid, lastUpdateTime);

			// キャッシュが存在していることを返す
			if (File.Exists(filePath))
			{
				// This checks the same path as GetDefaultAvatarDataCache, so a true result means
				// that call will find the file.
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 最終更新時間をキャッシュする
		/// </summary>
		/// <param name="character_uuid">キャラクタのUUID</param>
		/// <param name="lastUpdateTime">更新時間</param>
		public void SetDefaultAvatarLastUpdateTimeCache(string character_uuid, long lastUpdateTime)
		{
			// nullじゃない場合
			if (null != character_uuid)
			{
				// A null uuid is ignored because Dictionary does not accept a null key. An
				// existing entry is overwritten.
				_defaultAvatarLastUpdateTimeCache[character_uuid] = lastUpdateTime;
			}
		}

		/// <summary>
		/// 最終更新時間キャッシュを削除
		/// </summary>
		/// <param name="character_uuid"></param>
		public void RemoveDefaultAvatarLastUpdateTimeCache(string character_uuid)
		{
			// キャッシュが存在していたら
			if (true == IsExistDefaultAvatarLastUpdateTimeCache(character_uuid))
			{
				// The key is removed only if it is present. Files already written under the old
				// time stay on disk until a save or remove for that character.
				_defaultAvatarLastUpdateTimeCache.Remove(character_uuid);
			}
		}

		/// <summary>
		/// 最終更新時間取得
		/// </summary>
		/// <param name="character_uuid"></param>
		/// <returns></returns>
		public long GetDefaultAvatarLastUpdateTimeCache(string character_uuid)
		{
			// 自身のデータパスを取得する場合
			if (character_uuid == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid)
			{
				// For the logged-in character, the time comes from the info file, which may be
				// created on this call.
				return LoadMyCusutomAvatarLastUpdateTime();
			}

			// キャッシュが存在していたら
			if (true == IsExistDefaultAvatarLastUpdateTimeCache(character_uuid))
			{
				// A time stored through SetDefaultAvatarLastUpdateTimeCache takes precedence over
				// the current game time.
				return _defaultAvatarLastUpdateTimeCache[character_uuid];
			}

			// With no stored time, the current game time is used. A file saved under such a key
			// matches later only if the same time value is produced again.
			return GameTimeManager.Instance.GetGameUnixTime();
		}
		
		/// <summary>
		/// 最終更新時間キャッシュが存在しているかどうかを確認
		/// </summary>
		/// <param name="character_uuid"></param>
		/// <returns></returns>
		public bool IsExistDefaultAvatarLastUpdateTimeCache(string character_uuid)
		{
			// This checks the in-memory dictionary only; the files on disk are not consulted.
			return _defaultAvatarLastUpdateTimeCache.ContainsKey(character_uuid);
		}

		/// <summary>
		/// 最終更新時間キャッシュを全削除
		/// </summary>
		public void AllClearDefaultAvatarLastUpdateTimeCache()
		{
			// Only the in-memory times are cleared, and cached JSON files remain on disk.
			_defaultAvatarLastUpdateTimeCache.Clear();
		}

		/// <summary>
		/// 自身のカスタムアバターのデータを保存する
		/// </summary>
		/// <param name="lastUpdateTime"></param>
		public void SaveMyCusutomAvatarLastUpdateTime(long lastUpdateTime)
		{
			// ユーザのUUIDを取得
			string userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

			// The info file sits in the root folder, not in the user subfolder, and any previous
			// file for this uuid is overwritten.
			string filePath = string.Format("{0}/_info_{1}_.json", this._cachePath, userUuid);
			DefaultAvatarLastUpdateTimeInfo info = new DefaultAvatarLastUpdateTimeInfo();
			info.uuid = userUuid;
			info.lastUpdateTime = lastUpdateTime;

			// jsonファイルのセーブ
			string json = JsonUtility.ToJson(info, false);
			File.WriteAllText(filePath, json);
		}

		/// <summary>
		/// 自身のカスタムアバターのデータを読み込む
		/// </summary>
		/// <returns></returns>
		public long LoadMyCusutomAvatarLastUpdateTime()
		{
			// ユーザのUUIDを取得
			string userUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

			string filePath = string.Format("{0}/_info_{1}_.json", this._cachePath, userUuid);
			// The current game time is the fallback. When no file exists, that time is saved, so
			// later calls return the same value and the cache key stays stable.
			long lastUpdateTime = GameTimeManager.Instance.GetGameUnixTime();

			// 存在しているとき
			if (true == File.Exists(filePath))
			{
				// ファイルを読み込む
				string json = File.ReadAllText(filePath);
				// Only lastUpdateTime is read from the file. The stored uuid is not compared.
				DefaultAvatarLastUpdateTimeInfo info = JsonUtility.FromJson<DefaultAvatarLastUpdateTimeInfo>(json);
				lastUpdateTime = info.lastUpdateTime;
			}
			// 存在していないとき
			else
			{
				SaveMyCusutomAvatarLastUpdateTime(lastUpdateTime);
			}

			return lastUpdateTime;
		}

		/// <summary>
		/// This gathers thumbnail names from parts, preset bodies, preset faces and coordinates.
		/// Skin, view-part and colour records are not included.
		/// </summary>
		private List<string> GetLoadThumbnailAssetName()
		{
			List<string> result = new List<string>();

			string assetBundleName;
			foreach (AvatarPartsRecord record in this.partsRecords)
			{
				// Names are lowercased so they match the lookup key used by GetThumbnail.
				assetBundleName = record.thumbnail_name.ToLower();
				result.Add(assetBundleName);
			}
			foreach (AvatarPresetBodyRecord record in this.presetBodyRecords)
			{
				assetBundleName = record.thumbnail_name.ToLower();
				result.Add(assetBundleName);
			}
			foreach (AvatarPresetFaceRecord record in this.presetFaceRecords)
			{
				assetBundleName = record.thumbnail_name.ToLower();
				result.Add(assetBundleName);
			}
			foreach (AvatarCoordinateRecord record in this.coordinateRecords)
			{
				assetBundleName = record.thumbnail_name.ToLower();
				result.Add(assetBundleName);
			}

			// Distinct keeps the first occurrence of each name, so the order follows the order in
			// which the tables are read.
			return result.Distinct().ToList();
		}

		/// <summary>
		/// アバターのパーツが存在しているか
		/// </summary>
		/// <param name="slotInfo"></param>
		/// <returns></returns>
		public bool IsExistAvatarParts(DefaultAvatarContainer.SlotInfo slotInfo)
		{
			// Eight part slots are checked. Socks, accessories and other make-up slots are not
			// checked.
			foreach (var mst_parts_id in new int[]{ 
				slotInfo.defaultAvatar.mstAvatarPartsBodyId,
				slotInfo.defaultAvatar.mstAvatarPartsTopsId,
				slotInfo.defaultAvatar.mstAvatarPartsBottomsId,
				slotInfo.defaultAvatar.mstAvatarPartsFaceId,
				slotInfo.defaultAvatar.mstAvatarPartsHairId,
				slotInfo.defaultAvatar.mstAvatarPartsPupilId,
				slotInfo.defaultAvatar.mstAvatarPartsShoesId,
				slotInfo.defaultAvatar.mstAvatarPartsEyebrowId,
				})
			{
				// Ids of 0 or below are skipped, so the -1 placeholders written by GetDefaultData
				// never cause a failure.
				if (mst_parts_id > 0)
				{
					// The lookup is gender-filtered, so a part id that exists only for the other
					// gender makes the slot count as missing.
					var record = GetPartsRecordByPartsId(mst_parts_id, (DefaultAvatar.Gender)slotInfo.defaultAvatar.gender);
					if (null == record)
					{
						return false;
					}
				}
			}

			// The method returns true only when every positive id among the eight resolved to a
			// parts record.
			return true;
		}
	}
}

/*
 * Applies hair presets to a DefaultAvatar on the same GameObject. Awake builds, per gender, a list
 * of hair part id and color palette id pairs from the preset face records, so a preset index is a
 * position in that record list. ApplyPreset swaps the hair asset and rebuilds the avatar. It then
 * recolors the hair texture from the palette and waits until the atlas is rebuilt and assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar.Default
{
	public sealed class HairPresetter : MonoBehaviour
	{
		public struct PresetData
		{
			public int master_data_id;
			public int color_palette_id;
		}

		private void Awake()
		{
			// Only Male and Female are filled; each maps through GetGenderInnerIndex to one of the
			// two lists in presetTable_.
			foreach (DefaultAvatar.Gender gender in new DefaultAvatar.Gender[] { DefaultAvatar.Gender.Male, DefaultAvatar.Gender.Female })
			{
				List<PresetData> presetTable = presetTable_[DefaultAvatar.GetGenderInnerIndex(gender)];
				presetTable.Clear();

				foreach (var faceData in DefaultAvatarCache.Instance.GetPresetFaceRecords(gender))
				{
					presetTable.Add(new HairPresetter.PresetData() { master_data_id = faceData.mst_avatar_parts_hair_id, color_palette_id = faceData.mst_avatar_parts_hair_color_palette_id });
				}
			}
		}

		/// <summary>
		/// preset_index is not range-checked, so a value past the gender's record count makes the
		/// list indexer throw. An invalid gender yields a default PresetData with both ids 0.
		/// </summary>
		public PresetData GetPreset(DefaultAvatar.Gender gender, int preset_index)
		{
			int gender_index = DefaultAvatar.GetGenderInnerIndex(gender);
			if (!DefaultAvatar.IsGenderValidByInnerIndex(gender_index))
			{
				return new PresetData() { };
			}

			return presetTable_[gender_index][preset_index];
		}

		public IEnumerator ApplyPreset(DefaultAvatar.Gender gender, int preset_index)
		{
			int gender_index = DefaultAvatar.GetGenderInnerIndex(gender);
			if (!DefaultAvatar.IsGenderValidByInnerIndex(gender_index))
			{
				yield break;
			}

			HairPresetter.PresetData presetData = presetTable_[gender_index][preset_index];
			DefaultAvatar defaultAvatar = gameObject.GetComponent<DefaultAvatar>();
			var defaultAvatarCache = Delta.Core.Utility.SingletonMonoBehaviour<DefaultAvatarCache>.Instance;
			defaultAvatar.SetPartAssetName(SkinnedMeshCombiner.PartsType.Hair, defaultAvatarCache.GetPartsRecordByPartsId(presetData.master_data_id, gender).asset_name);
			// Yielding the nested enumerator waits for SetUp to finish before the recoloring steps
			// below run.
			yield return defaultAvatar.SetUp(defaultAvatar.gameObject, false, SkinnedMeshCombiner.CombineType.TextureAtlas);

			//テクスチャの色を取得して差し替え
			Network.Master.ColorPaletteRecord colorPaletteRecord = defaultAvatarCache.GetColorPaletteRecordByColorPaletteId(presetData.color_palette_id);
			// Each palette holds three color ids (base, light and dark), which are looked up and
			// converted to Color.
			Color b_color = DefaultAvatarWrapper.ConvertToColor(defaultAvatarCache.GetColorRecordByColorId(colorPaletteRecord.mst_base_color_id).color_code);
			Color l_color = DefaultAvatarWrapper.ConvertToColor(defaultAvatarCache.GetColorRecordByColorId(colorPaletteRecord.mst_light_color_id).color_code);
			Color d_color = DefaultAvatarWrapper.ConvertToColor(defaultAvatarCache.GetColorRecordByColorId(colorPaletteRecord.mst_dark_color_id).color_code);

			TextureCreator textureCreator = defaultAvatar.GetTextureCreator();
			textureCreator.SetBaseColor(TextureCreator.Type.Hair, b_color);
			textureCreator.SetLightColor(TextureCreator.Type.Hair, l_color);
			textureCreator.SetDarkColor(TextureCreator.Type.Hair, d_color);
			yield return textureCreator.Create(TextureCreator.Type.Hair);

			AtlasTexture atlasTexture = defaultAvatar.GetAtlasTexture();
			atlasTexture.SetTexture(AtlasTexture.Type.Hair, textureCreator.GetCreatedTexture(TextureCreator.Type.Hair));
			// The atlas reports completion through a callback; the loop polls this flag once per
			// frame, so the coroutine ends only after the callback has run.
			bool is_converted = false;
			atlasTexture.ConvertToAtlas(() =>
			{
				Material atlasMaterial = defaultAvatar.GetAtlasMaterial();
				if (atlasMaterial != null)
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

		private List<PresetData>[] presetTable_ = new List<PresetData>[] {
			new List<PresetData>() ,
			new List<PresetData>() ,
		};
	}
}

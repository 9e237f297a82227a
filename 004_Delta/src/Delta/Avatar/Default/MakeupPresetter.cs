/*
 * Applies makeup presets to the face of a DefaultAvatar on the same GameObject. Awake stores, per
 * gender, one seven-entry array per preset face record in Type order, with -1 marking a missing
 * value. Face paint has no color palette, and eyelash and eyebrow have no part id.
 * ApplyPresetCoroutine walks the types and loads or recolors the layers it handles through
 * TextureCreator and FaceTextureBlender. It then blends them and puts the result on the face
 * material.
 */
using Delta.Avatar.Default;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar.Default
{
	public sealed class MakeupPresetter : MonoBehaviour
	{
		public enum Type
		{
			Cheek,
			FacePaint,
			Eyelash,
			Eyebrow,
			Eyeshadow,
			Lip,
			Pupil,
			Max
		}

		public struct PresetData
		{
			public int master_data_id;
			public int color_palette_id;
		}

		private void Awake()
		{
			foreach (DefaultAvatar.Gender gender in new DefaultAvatar.Gender[] { DefaultAvatar.Gender.Male, DefaultAvatar.Gender.Female })
			{
				// Array positions must follow Type order, because ApplyPresetCoroutine indexes
				// with (int)type.
				List<PresetData[]> presetTable = presetTable_[DefaultAvatar.GetGenderInnerIndex(gender)];
				presetTable.Clear();

				foreach (var faceData in Delta.Core.Utility.SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPresetFaceRecords(gender))
				{
					presetTable.Add(new PresetData[] {
						new PresetData() {master_data_id=faceData.mst_avatar_parts_cheek_id, color_palette_id = faceData.mst_avatar_parts_cheek_color_id},
						new PresetData() {master_data_id=faceData.mst_avatar_parts_face_paint_id, color_palette_id = -1},
						new PresetData() {master_data_id=-1, color_palette_id = faceData.mst_avatar_parts_eyelash_color_id},
						new PresetData() {master_data_id=-1, color_palette_id = faceData.mst_avatar_parts_eyebrow_color_id},
						new PresetData() {master_data_id=faceData.mst_avatar_parts_eye_shadow_id, color_palette_id = faceData.mst_avatar_parts_eye_shadow_color_id},
						new PresetData() {master_data_id=faceData.mst_avatar_parts_lip_id, color_palette_id = faceData.mst_avatar_parts_lip_color_id},
						new PresetData() {master_data_id=faceData.mst_avatar_parts_pupil_id, color_palette_id = faceData.mst_avatar_parts_pupil_color_id},
					});
				}
			}
		}

		/// <summary>
		/// preset_index is not range-checked. An invalid gender returns Type.Max (seven) zeroed
		/// entries, whose ids are 0 rather than -1.
		/// </summary>
		public PresetData[] GetPreset(DefaultAvatar.Gender gender, int preset_index)
		{
			int gender_index = DefaultAvatar.GetGenderInnerIndex(gender);
			if (!DefaultAvatar.IsGenderValidByInnerIndex(gender_index))
			{
				return new PresetData[(int)Type.Max];
			}

			return presetTable_[gender_index][preset_index];
		}

		public IEnumerator ApplyPreset(DefaultAvatar.Gender gender, int preset_index)
		{
			yield return ApplyPresetCoroutine(gender, preset_index);
		}

		private IEnumerator ApplyPresetCoroutine(DefaultAvatar.Gender gender, int preset_index)
		{
			int gender_index = DefaultAvatar.GetGenderInnerIndex(gender);
			if (!DefaultAvatar.IsGenderValidByInnerIndex(gender_index))
			{
				yield break;
			}
			DefaultAvatar defaultAvatar = gameObject.GetComponent<DefaultAvatar>();
			Material faceMaterial = defaultAvatar.GetFaceMaterial();

			// Without a face material there is nothing to receive the blend, so nothing is
			// applied.
			if (faceMaterial == null)
			{
				yield break;
			}
			var defaultAvatarCache = Delta.Core.Utility.SingletonMonoBehaviour<DefaultAvatarCache>.Instance;
			PresetData[] presetData = presetTable_[gender_index][preset_index];

			TextureCreator textureCreator = defaultAvatar.GetTextureCreator();
			FaceTextureBlender faceTextureBlender = defaultAvatar.GetFaceTextureBlender();

			for (var type = Type.Cheek; type < Type.Max; ++type)
			{
				// Max acts as "not handled": only FacePaint, Eyebrow and Pupil get a target, so
				// Cheek, Eyelash, Eyeshadow and Lip pass through the loop without effect.
				var textureCreatorType = TextureCreator.Type.Max;
				var faceTextureBlenderType = FaceTextureBlender.Type.Max;

				switch (type)
				{
					case Type.FacePaint:
						faceTextureBlenderType = FaceTextureBlender.Type.FacePaint;
						break;
					case Type.Eyebrow:
						textureCreatorType = TextureCreator.Type.Eyebrow;
						faceTextureBlenderType = FaceTextureBlender.Type.Eyebrow;
						break;
					case Type.Pupil:
						textureCreatorType = TextureCreator.Type.Pupil;
						faceTextureBlenderType = FaceTextureBlender.Type.Pupil;
						break;
				}

				bool is_loading = false;
				var preset = presetData[(int)type];
				if (type == Type.FacePaint && faceTextureBlenderType == FaceTextureBlender.Type.FacePaint)
				{
					// Face paint is loaded straight into its blender slot with no recoloring; an
					// id of -1 leaves that slot unchanged.
					if (-1 != preset.master_data_id)
					{
						//顔ペイントのみ　テクスチャの種類だけトランスポーズ
						Network.Master.AvatarPartsRecord partsRecord = defaultAvatarCache.GetPartsRecordByPartsId(preset.master_data_id, gender);
						faceTextureBlender.LoadAndSetTexture(faceTextureBlenderType, partsRecord.asset_name,
								() => { is_loading = true; }
						);
						while (!is_loading)
						{
							yield return null;
						}
					}
				}
				else
				{

					if (textureCreatorType != TextureCreator.Type.Max && faceTextureBlenderType != FaceTextureBlender.Type.Max)
					{
						// テクスチャの種類とパーツの色合いをトランスポーズ
						if (-1 != preset.master_data_id)
						{
							Network.Master.AvatarPartsRecord partsRecord = defaultAvatarCache.GetPartsRecordByPartsId(preset.master_data_id, gender);
							if (partsRecord == null)
							{
								// A missing part record is only logged; the color and Create steps
								// still run on whatever texture the creator already holds.
								Debug.LogError("Not Found id=" + preset.master_data_id + "  type=" + textureCreatorType);
							}
							else
							{
								textureCreator.LoadAndSetTexture(textureCreatorType, partsRecord.asset_name,
										() => { is_loading = true; }
								);
								while (!is_loading)
								{
									yield return null;
								}
							}
						}
						// Example: an Eyebrow preset has part id -1, so no texture is loaded and
						// only its palette colors are applied before Create.
						if (-1 != preset.color_palette_id)
						{
							//テクスチャの色を取得して差し替え
							Network.Master.ColorPaletteRecord colorPaletteRecord = defaultAvatarCache.GetColorPaletteRecordByColorPaletteId(preset.color_palette_id);
							var b_color = DefaultAvatarWrapper.ConvertToColor(defaultAvatarCache.GetColorRecordByColorId(colorPaletteRecord.mst_base_color_id).color_code);
							var l_color = DefaultAvatarWrapper.ConvertToColor(defaultAvatarCache.GetColorRecordByColorId(colorPaletteRecord.mst_light_color_id).color_code);
							var d_color = DefaultAvatarWrapper.ConvertToColor(defaultAvatarCache.GetColorRecordByColorId(colorPaletteRecord.mst_dark_color_id).color_code);
							textureCreator.SetBaseColor(textureCreatorType, b_color);
							textureCreator.SetLightColor(textureCreatorType, l_color);
							textureCreator.SetDarkColor(textureCreatorType, d_color);
						}
						// Create runs even when both ids are -1, so the blender slot is refilled
						// from the creator's current texture.
						yield return textureCreator.Create(textureCreatorType);

						faceTextureBlender.SetTexture(faceTextureBlenderType, textureCreator.GetCreatedTexture(textureCreatorType));
					}
				}
			}
			bool is_blended = false;
			faceTextureBlender.Blend(() =>
			{
				// The old main texture is destroyed before the blended one replaces it; the flag
				// lets the loop below wait, frame by frame, until this callback has run.
				Object.Destroy(faceMaterial.mainTexture);
				faceMaterial.mainTexture = faceTextureBlender.GetBlendedTexture();
				is_blended = true;
			}
			);
			while (!is_blended)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Two lists, one per gender inner index; each element is one preset's per-type array.
		/// </summary>
		private List<PresetData[]>[] presetTable_ = new List<PresetData[]>[] {
			new List<PresetData[]>() ,
			new List<PresetData[]>() ,
		};
	}
}

/*
 * Face variant of TextureBlender with one slot per face layer. Awake names the blended texture and
 * sets the slot count to Type.Max (eight), and each wrapper casts its Type to the base class's
 * integer slot index.
 */
using UnityEngine;

namespace Delta.Avatar.Default
{
	public sealed class FaceTextureBlender : TextureBlender
	{
		public enum Type
		{
			Skin,
			Cheek,
			FacePaint,
			Eyeshadow,
			Lip,
			Pupil,
			Eyelash,
			Eyebrow,
			Max
		}

		protected override void Awake()
		{
			base.Awake();
			blendedTexture_.name = "FaceBlendedTexture";
			// Using Max as the count keeps slots 0–7 matched to Skin through Eyebrow.
			SetBlendTextureCount((int)Type.Max);
		}

		public void LoadAndSetTexture(Type type, string texture_name, System.Action callback)
		{
			LoadAndSetTexture((int)type, texture_name, callback);
		}
		public void SetTexture(Type type, Texture2D texture)
		{
			SetTexture((int)type, texture);
		}
		public void SetTexture(Type type, Texture2D texture, string texture_name)
		{
			SetTexture((int)type, texture, texture_name);
		}
		public Texture2D GetTexture(Type type)
		{
			return GetTexture((int)type);
		}
		public string GetTextureName(Type type)
		{
			return GetTextureName((int)type);
		}
	}
}

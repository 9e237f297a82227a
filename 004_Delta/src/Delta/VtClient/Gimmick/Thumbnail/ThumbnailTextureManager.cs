using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.VtClient.Gimmick.Thumbnail
{
	/// <summary>
	/// Keeps one texture per thumbnail file and counts how many thumbnails show it; as with the PDF
	/// pages, a Countdown texture is destroyed only after staying unused for a while.
	/// </summary>
	public class ThumbnailTextureManager : MonoBehaviour
	{
		private const float DELAY_DELETE_TEXTURE_SEC = 15.0f;

		public Texture2D IncrementIfFind( string fileName, TexturePosition.DeleteType deletable, out bool isNative )
		{
			isNative = false;
			MakedTexture tex;
			if( string.IsNullOrEmpty( fileName ) || managingTexture_.TryGetValue( fileName, out tex ) == false )
			{
				return null;
			}
			tex.refCount_++;
			tex.zeroTime_ = 0;
			isNative = tex.isNative_;
			return tex.texture_;
		}

		/// <summary>Stores a texture made by the caller; on a hit only the count goes up.</summary>
		public void RegistImmidiate( Texture2D texture, string fileName, TexturePosition.DeleteType deletable, bool isNative )
		{
			MakedTexture tex;
			if( managingTexture_.TryGetValue( fileName, out tex ) == false )
			{
				managingTexture_.Add( fileName, new MakedTexture { texture_ = texture, refCount_ = 1, isNative_ = isNative, deleteType_ = deletable } );
			}
			else
			{
				tex.refCount_++;
			}
		}

		/// <summary>One user fewer; with force the texture goes at once (its file was replaced).</summary>
		public void Unregist( string fileName, bool force )
		{
			MakedTexture tex;
			if( managingTexture_.TryGetValue( fileName, out tex ) == false )
			{
				return;
			}
			if( tex.refCount_ > 0 ) { tex.refCount_--; }
			if( force || ( tex.refCount_ == 0 && tex.deleteType_ == TexturePosition.DeleteType.Immidiate ) )
			{
				Destroy( tex.texture_ );
				managingTexture_.Remove( fileName );
			}
		}

		public void Clear()
		{
			foreach( MakedTexture tex in managingTexture_.Values )
			{
				if( tex.texture_ != null ) { Destroy( tex.texture_ ); }
			}
			managingTexture_.Clear();
		}

		private void LateUpdate()
		{
			foreach( var kv in managingTexture_.Where( kv => kv.Value.refCount_ == 0 && kv.Value.deleteType_ == TexturePosition.DeleteType.Countdown ).ToList() )
			{
				kv.Value.zeroTime_ += Time.deltaTime;
				if( kv.Value.zeroTime_ >= DELAY_DELETE_TEXTURE_SEC )
				{
					Destroy( kv.Value.texture_ );
					managingTexture_.Remove( kv.Key );
				}
			}
		}

		private Dictionary<string, MakedTexture> managingTexture_ = new Dictionary<string, MakedTexture>();

		public class TexturePosition
		{
			public enum DeleteType
			{
				Immidiate,
				Countdown
			}
		}

		private class MakedTexture
		{
			public Texture2D texture_;
			public int refCount_;
			public float zeroTime_;
			public bool isNative_;
			public TexturePosition.DeleteType deleteType_;
		}
	}
}

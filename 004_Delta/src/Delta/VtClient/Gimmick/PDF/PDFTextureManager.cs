/*
 * Reference-counted cache of PDF page textures keyed by bank index, page and delete type. Regist
 * builds a texture with IW_BridgeGimmick.MakePDFTexture only when the key is absent.
 * RegistImmidiate stores a texture that was made elsewhere, and IncrementIfFind only adds a
 * reference. Unegist drops a reference. An Immidiate entry is destroyed as soon as its count
 * reaches zero. A Countdown entry is destroyed by LateUpdate after 15 seconds at zero. Clear
 * destroys every texture whatever its count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Core.Utility;
using Paroxe.PdfRenderer;

namespace Delta.VtClient.Gimmick.PDF
{
	public class PDFTextureManager : MonoBehaviour
	{
		private const float DELAY_DELETE_TEXTURE_SEC = 15.0f;

		//----------------------------------------------
		// publicメソッド
		//----------------------------------------------
		public Texture2D Regist( PDFDocument pdfDocument, int bankAssign, int page, TexturePosition.DeleteType deletable )
		{
			Texture2D ret = null;
			// すでに作られてるかfind
			TexturePosition pos = new TexturePosition( bankAssign, page, deletable );
			MakedTexture tex;
			// The key is a fresh object; lookup works because TexturePosition compares by value.
			if( managingTexture_.TryGetValue( pos, out tex ) == false )
			{
				// A null texture adds no entry, so the caller gets null and a later Unegist for
				// that key does nothing.
				ret = IW_BridgeGimmick.MakePDFTexture( pdfDocument, page );
				if( ret != null )
				{
					managingTexture_.Add( pos, new MakedTexture( ret, 1 ) );
				}
			}
			else
			{
				// MakedTexture is a class, so incrementing through tex changes the stored entry.
				tex.refCount_++;
				ret = tex.texture_;
			}

			return ret;
		}

		/// <summary>
		/// If the key already exists, the texture passed in is ignored and only the count rises.
		/// </summary>
		public void RegistImmidiate( Texture2D texture, int bankAssign, int page, TexturePosition.DeleteType deletable )
		{
			TexturePosition pos = new TexturePosition( bankAssign, page, deletable );
			MakedTexture tex;
			if( managingTexture_.TryGetValue( pos, out tex ) == false )
			{
				managingTexture_.Add( pos, new MakedTexture( texture, 1 ) );
			}
			else
			{
				tex.refCount_++;
			}
		}

		/// <summary>
		/// On a miss nothing changes and null is returned.
		/// </summary>
		public Texture2D IncrementIfFind( int bankAssign, int page, TexturePosition.DeleteType deletable )
		{
			Texture2D ret = null;
			// すでに作られてるかfind
			TexturePosition pos = new TexturePosition( bankAssign, page, deletable );
			MakedTexture tex;
			if( managingTexture_.TryGetValue( pos, out tex ) == true )
			{
				tex.refCount_++;
				ret = tex.texture_;
			}

			return ret;
		}

		public void Unegist( int bankAssign, int page, TexturePosition.DeleteType deleteType )
		{
			TexturePosition pos = new TexturePosition( bankAssign, page, deleteType );
			MakedTexture tex;
			if( managingTexture_.TryGetValue( pos, out tex ) == true )
			{
				tex.refCount_--;
				// A Countdown entry at zero stays in the map, so Regist or IncrementIfFind can
				// pick it up again before LateUpdate removes it.
				if( tex.refCount_ == 0 )
				{
					if( pos.deleteType_ == TexturePosition.DeleteType.Immidiate )
					{
						Destroy( tex.texture_ );
						managingTexture_.Remove( pos );
					}
				}
			}
		}

		public void Clear()
		{
			foreach (MakedTexture tex in managingTexture_.Values) {
				if (tex.texture_ != null) {
					Destroy (tex.texture_);
				}
			}
			managingTexture_.Clear();
		}

		//----------------------------------------------
		// privateメソッド
		//----------------------------------------------
		private void LateUpdate()
		{
			// ToList snapshots the zero-count pairs because entries are removed from the
			// dictionary inside the loop.
			IEnumerable<KeyValuePair<TexturePosition, MakedTexture>> zeroTextures = managingTexture_.Where( kv => kv.Value.refCount_ == 0 );
			foreach( KeyValuePair<TexturePosition, MakedTexture> texKv in zeroTextures.ToList() )
			{
				if( texKv.Key.deleteType_ == TexturePosition.DeleteType.Countdown )
				{
					if( texKv.Value.refCount_ == 0 )
					{
						// Accumulates per-frame time; at 60 fps roughly 900 frames reach the
						// 15-second limit.
						texKv.Value.zeroTime_ += Time.deltaTime;
						if( texKv.Value.zeroTime_ >= DELAY_DELETE_TEXTURE_SEC )
						{
							Destroy( texKv.Value.texture_ );
							managingTexture_.Remove( texKv.Key );
						}
					}
					else
					{
						texKv.Value.zeroTime_ = 0;
					}
				}
			}
		}

		private Dictionary<TexturePosition, MakedTexture> managingTexture_ = new Dictionary<TexturePosition, MakedTexture>();

		/// <summary>
		/// Value-equality dictionary key built from bank index, page and delete type.
		/// </summary>
		public class TexturePosition
		{
			//----------------------------------------------
			// public変数
			//----------------------------------------------
			public enum DeleteType
			{
				Immidiate,
				Countdown,
				/// <summary>
				/// BankFree is the same value as Immidiate, so such keys match Immidiate ones and
				/// are destroyed immediately.
				/// </summary>
				BankFree = Immidiate
			};
			public int assign_;
			public int page_;
			public DeleteType deleteType_;

			//----------------------------------------------
			// コンストラクタ
			//----------------------------------------------
			public TexturePosition() { }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="assign"></param>
			/// <param name="page"></param>
			/// <param name="delType"></param>
			public TexturePosition( int assign, int page, DeleteType delType )
			{
				assign_ = assign;
				page_ = page;
				deleteType_ = delType;
			}

			//----------------------------------------------
			// publicメソッド
			//----------------------------------------------
	        public override int GetHashCode()
	        {
	            // Summed hashes collide for pairs such as (1,2) and (2,1), but Equals still tells
	            // them apart.
	            return assign_.GetHashCode() + page_.GetHashCode() + deleteType_.GetHashCode();
	        }

	        public override bool Equals( object obj )
	        {
	            TexturePosition other = obj as TexturePosition;
	            if( (object)other == null )
	            {
	                return false;
	            }
	            
	            return (assign_ == other.assign_ && page_ == other.page_ && deleteType_ == other.deleteType_);
	        }

	        public static bool operator == (TexturePosition a, TexturePosition b)
	        {
	            if ((object)a == null || (object)b == null)
	            {
	                return false;
	            }
	            
	            return (a.assign_ == b.assign_ && a.page_ == b.page_ && a.deleteType_ == b.deleteType_);
	        }

	        public static bool operator != (TexturePosition a, TexturePosition b)
	        {
	            return !(a == b);
	        }
		}

		/// <summary>
		/// Mutable cache entry; the reference count and zeroTime_ are updated in place through
		/// dictionary lookups.
		/// </summary>
		public class MakedTexture
		{
			//----------------------------------------------
			// コンストラクタ
			//----------------------------------------------
			public MakedTexture() { }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="tex"></param>
			/// <param name="count"></param>
			public MakedTexture( Texture2D tex, int count )
			{
				texture_ = tex;
				refCount_ = count;
			}

			//----------------------------------------------
			// public変数
			//----------------------------------------------
			public Texture2D texture_;
			public int refCount_;
			/// <summary>
			/// Seconds spent at zero references; only LateUpdate advances it, and only for
			/// Countdown keys.
			/// </summary>
			public float zeroTime_;
		}
	}
}

/*
 * Base for PDF displays. It keeps the list of target mesh and sprite renderers, records their
 * starting texture, sprite and scale in a parallel list, and holds the current display state.
 * StoreInitialize must run before GetInitTargetData can return anything; SetCurrentDisplay sets
 * all four state values in one call, and the getter methods read them back.
 */
using UnityEngine;

using IwSdk.Common;
using IwSdk.Common.Constant;
using System.Collections.Generic;

namespace IwSdk.Component.Gimmick.Gadget
{
	public class IW_PDFDisplayBase : IW_GimmickBase
	{
		#region NonSeialize

		private bool isDisplayed_ = false;
		/// <summary>
		/// Numbered None = 0 through ToViewer = 6; each alias shares the value of the name it is
		/// set to.
		/// </summary>
		public enum Operation
		{
			/// <summary>
			/// 何もしない
			/// </summary>
			None,
			Toggle,
			On,
			Off,
			NextPage,
			PrevPage,

			/// <summary>
			/// ビューワを開く
			/// </summary>
			ToViewer,
			// The same values under the names the app uses.
			ToggleHide = Toggle, Open = On, Close = Off, Next = NextPage, Prev = PrevPage, PDF = ToViewer,
		}

		private int currentPDFIndex_;
		private int currentPage_;
		private int maxPage_;

		#endregion

		#region Serializable Variables

		[System.Serializable]
		public class PDFDisplayTargetData
		{
			/// <summary>
			/// 表示ターゲット(mesh)
			/// </summary>
			[SerializeField]
			public MeshRenderer displayMesh_ = null ;

			/// <summary>
			/// テクスチャ名
			/// </summary>
			[SerializeField]
			public string displayMeshTextureName_ = "";

			/// <summary>
			/// 表示ターゲット(Sprite)
			/// </summary>
			[SerializeField]
			public SpriteRenderer displaySprite_ = null;

			[SerializeField]
			public MeshRenderer spriteSizeReferenceMesh_ = null;

			[SerializeField]
			public Vector2 displaySpriteSizeDirect_ = Vector2.zero;

		}

		/// <summary>
		/// ターゲットリストの初期化データ
		/// </summary>
		public class InitTargetData
		{
			/// <summary>
			/// 表示ターゲット(mesh)の初期テクスチャ
			/// </summary>
			public Texture initTexture_;

			/// <summary>
			/// 表示ターゲット(mesh)の初期スプライト
			/// </summary>
			public Sprite initSprite_;

			/// <summary>
			/// initTextureもしくはinitSpriteが設定されていたときの、mesh又はRendererの初期スケール
			/// </summary>
			public Vector3 initLossyScale_ = Vector3.one;
		}

		/// <summary>
		/// 表示先情報
		/// </summary>
		[SerializeField]
		protected List< PDFDisplayTargetData> displayTargetList_ = new List<PDFDisplayTargetData>();

		/// <summary>
		/// Matches displayTargetList_ by index, and only StoreInitialize fills it.
		/// </summary>
		private List<InitTargetData> initList_ = new List<InitTargetData>();
		public void StoreInitialize()
		{
			try
			{
				// Clearing first means repeated calls replace the snapshot instead of adding to
				// it.
				initList_.Clear();

				foreach (var t in displayTargetList_)
				{
					var init = new InitTargetData();
					if (t.displayMesh_ != null)
					{
						// Reading Renderer.material gives this renderer its own material instance,
						// and the snapshot is taken from that instance.
						var material = t.displayMesh_.GetComponent<MeshRenderer>().material ;
						// Uses the named texture property when it is set and the material has it;
						// otherwise it falls back to mainTexture.
						if (t.displayMeshTextureName_ != "" && material.HasProperty(t.displayMeshTextureName_))
						{
							init.initTexture_ = material.GetTexture(t.displayMeshTextureName_);
						}
						else
						{
							init.initTexture_ = t.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture;
						}

						// Only mesh targets record a scale; targets with only a sprite keep
						// Vector3.one.
						init.initLossyScale_ = t.displayMesh_.transform.lossyScale ;
					}

					if (t.displaySprite_ != null)
					{
						init.initSprite_ = t.displaySprite_.sprite;
					}

					initList_.Add(init);
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("StoreInitialize " + e.ToString());
			}
		}

		/// <summary>
		/// Returns null for any index outside the snapshot.
		/// </summary>
		public InitTargetData GetInitTargetData(int index)
		{
			if (0 <= index && index < initList_.Count)
			{
				return initList_[index];
			}
			return null;
		}

		public List<PDFDisplayTargetData> GetDisplayTargetList()
		{
			return displayTargetList_;
		}
		/// <summary>
		/// Stores the given list itself, so later changes made by the caller show here.
		/// </summary>
		public void SetDisplayTargetList(List<PDFDisplayTargetData> list)
		{
			displayTargetList_ = list;
		}

		public void SetCurrentDisplay(bool display, int pdfIndex, int page, int maxPage)
		{
			isDisplayed_ = display;
			currentPDFIndex_ = pdfIndex;
			currentPage_ = page;
			maxPage_ = maxPage;
		}

		public bool IsDisplayed()
		{
			return isDisplayed_;
		}

		public int CurrentPDF()
		{
			return currentPDFIndex_;
		}

		public int CurrentPage()
		{
			return currentPage_;
		}

		public int MaxPage()
		{
			return maxPage_;
		}

		#endregion
	}
}

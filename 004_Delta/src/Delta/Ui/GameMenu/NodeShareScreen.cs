/*
 * Shows one screen-share candidate, either a monitor or a window, as a cell of a reusable grid
 * scroll list. UpdateData stores the data through the base cell, and SetInfo draws the captured
 * sprite and title from captureInfos at the data's id, then shows the selection frame according to
 * the selected flag. SetSelected updates the flag and the frame together, and OnSelectCell
 * forwards the index and data to the delegate.
 */
using UnityEngine;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;
using Delta.Ui.Common;
using Delta.Utility;
using Delta.Network.Thumbnail;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// 画面共有の候補を表示するNode
	/// </summary>
	public class NodeShareScreen: GridScrollCell<NodeShareScreenGridScrollData>
	{
		[SerializeField]
		private Image thumbnailImage = null;
		[SerializeField]
		private GameObject selectedFrame = null;
		[SerializeField]
		private Text title = null;
		[SerializeField]
		private GameObject viewObject = null;

		/// <summary>
		/// Use this for initialization
		/// </summary>
		void Awake()
		{
		}

		/// <summary>
		/// Update is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		void Update()
		{
		}

		/// <summary>
		/// 情報を表示
		/// </summary>
		public void SetInfo()
		{
			UpdateImage();
			selectedFrame.SetActive(mData.selected);
		}

		public void UpdateImage()
		{
			// If the list is null or the id is outside captureInfos, the image and title are
			// cleared instead of indexing.
			if (mData.captureInfos != null && mData.id < (uint)(mData.captureInfos.Count))
			{
				thumbnailImage.gameObject.SetActive(true);
				var info = mData.captureInfos[(int)mData.id];
				thumbnailImage.sprite = info.sprite;

				// 画像解像度を取得
				int width = info.sprite.texture.width;
				int height = info.sprite.texture.height;
				
				// AspectRatio固定
				AspectRatioFitter aspect = viewObject.GetComponent<AspectRatioFitter>();
				aspect.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
				// The fitter keeps the sprite's shape within its parent, so a 1920x1080 capture
				// gives a ratio of about 1.78.
				aspect.aspectRatio = (float)width / (float)height;

				if (info.monitor != null)
				{
					// Monitors get a one-based number, so index 0 is labeled as screen 1; windows
					// use their own name.
					title.text = $"画面 {info.monitor.Index + 1}";
				}

				else if (info.window != null)
				{
					title.text = info.window.Name;
				}
			}
			else
			{
				thumbnailImage.gameObject.SetActive(false);
				thumbnailImage.sprite = null;
				title.text = string.Empty;
			}
		}

		public void SetSelected(bool value)
		{
			mData.selected = value;

			// The frame is changed only when its state differs from the flag.
			if (selectedFrame.activeSelf != mData.selected)
			{
				selectedFrame.SetActive(mData.selected);
			}
		}

		/// <summary>
		/// 選択時処理
		/// </summary>
		public void OnSelectCell()
		{
			if (mData.mSelectCellDlg != null)
			{
				mData.mSelectCellDlg(mIndex, mData);
			}
		}

		/// <summary>
		/// データ更新時処理
		/// </summary>
		public override void UpdateData(int _index, NodeShareScreenGridScrollData _data)
		{
			base.UpdateData(_index, _data);
			SetInfo();
		}

		/// <summary>
		/// オブジェクト破壊時
		/// </summary>
		void OnDestroy()
		{
		}
	}
}

/*
 * A selectable entry for one of the user's worlds. SetInfo stores the data and callback, shows the
 * binary name and requests the world thumbnail through SetContnetInfo. The thumbnail code is kept,
 * so the same code is not requested again and a changed code releases the old reference. A click
 * plays a sound and passes the data to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Delta.Ui.Common;
using Delta.Network.Thumbnail;

namespace Delta.Ui.GameMenu
{
	public class NodeSelectMyWorld : NodeBase
	{
		private SelectMyWorldGridScrollData data ;

		[SerializeField]
		private Text name ;
		[SerializeField]
		private Image thumbnailImage = null;

		[SerializeField]
		private UiColliderNode uiCollider ;

		private Action<SelectMyWorldGridScrollData> selectFunc ;

		private string thumbnailBinaryCode = null;

		public void SetInfo( SelectMyWorldGridScrollData _data )
		{
			// data must be set before SetContnetInfo is called, because that method writes the
			// thumbnail image back into it.
			data = _data ;
			selectFunc = _data.selectFunc ;
			name.text = _data.info.binaryName ;
			SetContnetInfo(_data.info.binaryName, _data.info.binaryCode, ThumbnailManager.DownloadType.World);
			uiCollider.Initialize();
		}

		public override void OnClickNode()
		{
			Sound.IWAudioManager.Instance.PlaySound( "se_common_ok" );

			if ( selectFunc != null )
			{
				selectFunc( data ) ;
			}
		}

		public void SetContnetInfo(string name = null, string binaryCode = null, ThumbnailManager.DownloadType type = ThumbnailManager.DownloadType.Unknown)
		{
			// An empty name leaves the label unchanged.
			if (!string.IsNullOrEmpty(name) && this.name)
			{
				this.name.text = name;
			}

			if (!string.IsNullOrEmpty(binaryCode) && thumbnailImage)
			{
				// サムネイルの取得
				bool isNew = true;
				if (!string.IsNullOrEmpty(thumbnailBinaryCode))
				{
					// バイナリコードに変更があるかどうか
					if (thumbnailBinaryCode != binaryCode)
					{
						// 古いのを除去
						ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
					}
					else
					{
						// バイナリコードに変更なし
						isNew = false;
					}
				}

				if (isNew)
				{
					thumbnailBinaryCode = binaryCode;
					var result = ThumbnailManager.Instance.StartRequest(type, binaryCode, thumbnailImage);
				}
			}
			// Runs whether or not a request was made, so the data refers to this node's image
			// component either way.
			data.thumbnail = thumbnailImage;
		}
	}
}

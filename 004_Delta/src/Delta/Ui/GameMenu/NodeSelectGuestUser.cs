/*
 * A selectable guest user entry that shows the name, the character id, the mute, friend and
 * favorite states and a user thumbnail. SetInfo stores the data and callback and fills in the
 * fields. The last requested thumbnail code is kept, so the same code is not requested twice and a
 * changed code releases the old reference first. A click plays a sound and passes the data and
 * this node to the callback, and ChangeStyle shows the mask for the selected state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Delta.Ui.Common;
using Delta.Sound;
using Delta.Network.Thumbnail;

namespace Delta.Ui.GameMenu
{
	public class NodeSelectGuestUser : NodeBase
	{
		private SelectGuestUserGridScrollData data ;
		[SerializeField]
		private Text name;
		[SerializeField]
		private Text id;
		[SerializeField]
		private Image icon;
		[SerializeField]
		private Image publicIcon;
		[SerializeField]
		private GameObject[] micState;
		[SerializeField]
		private GameObject[] friendState;
		[SerializeField]
		private GameObject[] favoriteState;
		[SerializeField]
		private GameObject[] wishState;
		[SerializeField]
		private GameObject mask;

		[SerializeField]
		private UiColliderNode uiCollider ;

		private Action<SelectGuestUserGridScrollData, NodeSelectGuestUser> selectFunc ;

		private string thumbnailBinaryCode = null;

		public void SetInfo( SelectGuestUserGridScrollData _data )
		{
			data = _data ;
			selectFunc = _data.selectFunc ;
			uiCollider.Initialize();
			name.text = _data.info.name ;
			id.text = $"{_data.info.characterUuid}";
			UiChangeActive(micState, _data.info.isMuted );
			// friendStatus is converted to a bool to choose which of the two friend objects is
			// shown.
			UiChangeActive(friendState, Convert.ToBoolean( _data.info.friendStatus) );
			UiChangeActive(favoriteState, _data.info.isFavorite);
			// The character uuid serves as the thumbnail code, with the User download type.
			GetThumbnailAsync(_data.info.characterUuid, ThumbnailManager.DownloadType.User);
		}

		public void GetThumbnailAsync(string binaryCode = null, ThumbnailManager.DownloadType type = ThumbnailManager.DownloadType.Unknown)
		{
			// An empty code or a missing icon skips the thumbnail step entirely.
			if (!string.IsNullOrEmpty(binaryCode) && icon)
			{
				// サムネイルの取得
				bool isNew = true;
				if (!string.IsNullOrEmpty(thumbnailBinaryCode))
				{
					// バイナリコードに変更があるかどうか
					if (thumbnailBinaryCode != binaryCode)
					{
						// 古いのを除去
						ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, icon);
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
					var result = ThumbnailManager.Instance.StartRequest(type, binaryCode, icon);
				}
			}
		}

		public void ChangeStyle( bool isSelect )
		{
			mask.SetActive( isSelect ) ;
		}

		void UiChangeActive(GameObject[] objs, bool active)
		{
			if (objs == null)
				return;

			// Index 1 is shown for true and index 0 for false, and the other one is hidden, so
			// each array needs two entries.
			objs[Convert.ToInt32(active)].SetActive(true);
			objs[Convert.ToInt32(!active)].SetActive(false);
		}

		// Uiのフレーム外接触でHover以外のtouch処理
		public override void OnClickNode()
		{
			IWAudioManager.Instance.PlaySound( "se_common_ok" );

			if ( selectFunc != null )
			{
				selectFunc( data, this ) ;
			}
		}
	}
}

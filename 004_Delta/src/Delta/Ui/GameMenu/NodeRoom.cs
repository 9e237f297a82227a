/*
 * Shows one room as a cell of a reusable grid scroll list. UpdateData stores the index and data
 * through the base cell, then SetInfo writes the room name, join count and password icon, hides
 * the ticket icon, initializes the cell's collider and requests the room thumbnail. The last
 * requested thumbnail code is kept, so reuse with the same code makes no new request and a changed
 * code releases the old reference first; OnDestroy releases the last one. OnSelectCell forwards
 * the index and data to the delegate in the data.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;
using Delta.Network.Thumbnail;
using Delta.Network.ARequest;
using Cysharp.Threading.Tasks;
using Delta;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// NodeRoomGridScrollData用のNode
	/// </summary>
	public class NodeRoom: GridScrollCell<NodeRoomGridScrollData>
	{
		// ルーム名を表示するText
		[SerializeField]
		private Text roomName = null;

		// 参加人数を表示するText
		[SerializeField]
		private Text joinNum = null;

		// パスワード保護アイコン
		[SerializeField]
		private GameObject passwordIcon = null;

		// チケット要求アイコン
		[SerializeField]
		private GameObject ticketIcon = null;

		// サムネイル画像表示Component
		private Image thumbnailImage = null;

		// サムネイルのバイナリコード
		private string thumbnailBinaryCode = null;

		/// <summary>
		/// 情報を表示
		/// </summary>
		public void SetInfo()
		{
			// When the name label or the room info is missing, nothing is refreshed, including the
			// thumbnail.
			if ( roomName == null || data.RoomInfo == null )
			{
				return;
			}

			roomName.text = data.RoomInfo.roomName;
			this.gameObject.name = data.RoomInfo.roomName;
			// Written as joined/max, so 3 joined out of 20 shows 3/20.
			joinNum.text = data.RoomInfo.roomJoinNum.ToString() + "/" + data.RoomInfo.roomJoinMaxNum.ToString();

			if ( data.RoomInfo.needPassword )
			{
				passwordIcon.SetActive( true );
			}
			else
			{
				passwordIcon.SetActive( false );
			}

			// This method always hides the ticket icon.
			ticketIcon.SetActive( false );

			// The this check relies on Unity's object test, so a destroyed cell takes the logging
			// branch instead of using its components.
			if (this && GetComponent<UiColliderBase>())
			{
				GetComponent<UiColliderBase>().Initialize();
			}
			else
			{
				Debug.Log("壊れたデータ　ChangeAvatar");
			}

			if (thumbnailImage == null)
				thumbnailImage = GetComponent<Image>();

			// サムネイルの取得
			bool isNew = true;
			// A stored code means an earlier request was made. A different room code releases it,
			// while a matching one skips the new request.
			if (!string.IsNullOrEmpty(thumbnailBinaryCode))
			{
				// バイナリコードに変更があるかどうか
				if (thumbnailBinaryCode != data.RoomInfo.binaryCode)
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
				thumbnailBinaryCode = data.RoomInfo.binaryCode;
				bool request = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, thumbnailBinaryCode, thumbnailImage, "world");
				if (!request)
					Debug.LogWarningFormat("[NodeRoom] thumbnail<{0}> request = {1}", thumbnailBinaryCode, request);
			}
		}

		/// <summary>
		/// 選択時処理
		/// </summary>
		public void OnSelectCell()
		{
			if ( mData.mSelectCellDlg != null )
			{
				mData.mSelectCellDlg( mIndex, mData );
			}
		}

		/// <summary>
		/// データ更新時処理
		/// </summary>
		public override void UpdateData( int _index, NodeRoomGridScrollData _data )
		{
			base.UpdateData( _index, _data );
			SetInfo();
		}

		/// <summary>
		/// オブジェクト破壊時
		/// </summary>
		void OnDestroy()
		{
			// ダウンロード画像の静的リソース参照を除去
			if (!string.IsNullOrEmpty(thumbnailBinaryCode))
				ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
		}
	}
}

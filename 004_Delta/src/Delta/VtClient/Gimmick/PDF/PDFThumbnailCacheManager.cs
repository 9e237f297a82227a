/*
 * Shows and hides PDF thumbnails by distance from the local avatar. Initialize, or OverrideRegist
 * later, records the bank index and page for each display flagged IsThumbnail. LateUpdate runs
 * only in a room after IW_Bridge reports EndReceivePDFInfo. It then compares each display's
 * horizontal distance to the avatar with 20 units and calls SetPDFDisplay locally only when the
 * shown state must change. Displays without a thumbnail file name, or with IsUploadThumbnail set,
 * are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Component.Gimmick.Gadget;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.VtClient.Gimmick.PDF
{
	public class PDFThumbnailCacheManager : MonoBehaviour
	{
		//----------------------------------------------
		// public, privateメソッド
		//----------------------------------------------
		private void LateUpdate()
		{
			if( IWClient.Instance.inRoom == false )
			{
				return;
			}

			IW_BridgeGimmick bridgeInstance = IW_BridgeGimmick.instance;
			if( SingletonMonoBehaviour<IW_Bridge>.HasInstance == false
				|| SingletonMonoBehaviour<IW_Bridge>.Instance.EndReceivePDFInfo == false )
			{
				return;
			}

			Vector3 avatarPos = MoveManager.Instance.AvatarPosTransform.position;
			foreach( KeyValuePair<IW_PDFDisplay, PDFInformation> kv in thumbnailPDFDisplays_ )
			{
				if( string.IsNullOrEmpty( kv.Key.ThumbnailFileName ) == false && kv.Key.IsUploadThumbnail == false )
				{
					Vector3 toPdfDir = kv.Key.gameObject.transform.position - avatarPos;
					toPdfDir.y = 0;
					// Comparing squares avoids a square root. A display 15 units away gives 225 <=
					// 400 and is shown; one 25 units away gives 625 and is hidden.
					if( toPdfDir.sqrMagnitude <= disappearDistance_ * disappearDistance_ )
					{
						if( kv.Value.isDisplay_ == false )
						{
							DisplayPDFThumbnail( true, bridgeInstance, kv.Key, kv.Value );
						}
					}
					else
					{
						if( kv.Value.isDisplay_ == true )
						{
							DisplayPDFThumbnail( false, bridgeInstance, kv.Key, kv.Value );
						}
					}
				}
			}
		}

		public void Clear()
		{
			thumbnailPDFDisplays_.Clear();
		}

		public void Initialize( List<IW_PDFDisplay> pdfdisplays )
		{
			thumbnailPDFDisplays_.Clear();
			foreach( IW_PDFDisplay tpdf in pdfdisplays )
			{
				if( tpdf.IsThumbnail )
				{
					PDFInformation info = new PDFInformation();
					// Keeps the bank index within 0..Index.Count; for example, 7 with three
					// entries becomes 3.
					info.assign_ = Mathf.Clamp( tpdf.ThumbnailAssign, 0, tpdf.Index.Count );
					info.page_ = tpdf.ThumbnailPage;
					thumbnailPDFDisplays_.Add( tpdf, info );
					tpdf.SetCurrentDisplay( false, info.assign_, info.page_, tpdf.MaxPage() );
				}
			}
		}

		/// <summary>
		/// Displays not registered by Initialize are ignored. isDisplay_ is left unchanged, so a
		/// display already shown keeps its old page until LateUpdate next toggles it.
		/// </summary>
		public void OverrideRegist( IW_PDFDisplay display, int assign, int thumbnail )
		{
			PDFInformation info;
			if( thumbnailPDFDisplays_.TryGetValue( display, out info ) == true )
			{
				info.assign_ = assign;
				info.page_ = thumbnail;
				display.SetCurrentDisplay( false, info.assign_, info.page_, display.MaxPage() );
			}
		}

		private void DisplayPDFThumbnail( bool isOn, IW_BridgeGimmick bridgeInstance, IW_PDFDisplay display, PDFInformation information )
		{
			// Records the new state first so LateUpdate does not repeat the call next frame.
			information.isDisplay_ = isOn;
			// 文書を表示しない指定
			bridgeInstance.SetPDFDisplay( display.gameObject, isOn, information.assign_, information.page_, IW_BridgeGimmick.ViewerType.None, isLocal: true );
		}
	
		private Dictionary<IW_PDFDisplay, PDFInformation> thumbnailPDFDisplays_ = new Dictionary<IW_PDFDisplay, PDFInformation>();
		private float disappearDistance_ = 20.0f;

		private class PDFInformation
		{
			public bool isDisplay_;
			public int assign_;
			public int page_;
		}
	}
}

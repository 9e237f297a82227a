/*
 * Shows PDFs for a world gimmick in three ways: page textures on in-world IW_PDFDisplay objects, a
 * screen-overlay PDFViewer for the old viewer mode, and thumbnails. It also downloads documents
 * with a cancellable progress popup and saves document bytes to disk. SetPDFDisplay is the central
 * entry point: it finds the IW_PDFBank under the static world object, then builds the overlay
 * viewer or applies a texture to a display, queuing a load or download request when the data is
 * not ready yet. SendPDFDisplay packs display state into a byte buffer for synchronization, and
 * RecievePDFDisplay unpacks it and calls SetPDFDisplay. AwakePDFObject creates the cache ID
 * manager and helper components that CheckPDFObject and ExitPDFObject use, so it must run first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using System.Collections;
using IwSdk.Common.Constant;
using IwSdk.Common;
using UnityEngine.Networking;
using MEC;
using Delta.Ui.Common;
using Delta.Ui.Operator;
using UnityEngine.Rendering;
using Delta.Ui.DeltaVN;
using IwSdk.Application;
using delta = Delta;
using Delta.Avatar;
using Delta.Device;
using Delta.VtClient.Specialized;
using Delta.Core.Utility;
using Delta.VtClient.Gimmick.PDF;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.World;
using IwSdk.Component.Gimmick.Gadget;
using Paroxe.PdfRenderer.Internal;
using CodeUV = System.Text.Encoding;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
		/// <summary>
		/// Root of the overlay canvas that holds the PDFViewer child. MakeViewer creates it and
		/// destroys it on a switch or close, and LateCheckPDFObject destroys it after the close
		/// button is pressed.
		/// </summary>
		private GameObject usingPDFViewer_																			;
		/// <summary>
		/// Holds the isLocal flag of the request that created the current viewer. MakeViewer uses
		/// it so that a non-local close request does not remove a viewer the local user opened.
		/// </summary>
		private bool isLocalViewer_																					;
		/// <summary>
		/// Set only by ClosePFDButton. The destroy itself waits until LateCheckPDFObject instead of
		/// happening inside the viewer's callback.
		/// </summary>
		private bool reserveViewerDestroy_																			;
		/// <summary>
		/// MakeViewer's creation check reads this together with usingPDFViewer_, and reload
		/// requires it to be non-null. The close and exit paths reset it to null.
		/// </summary>
		private PopupCommonPDF popup																				;
		/// <summary>
		/// AwakePDFObject adds these two managers as components only if they are missing. The cache
		/// ID manager is filled from the encrypted file named by PDFCHACHE_BIN.
		/// </summary>
		private PDFThumbnailCacheManager pdfThumbnailCacheManager_													;
		private PDFTextureManager pdfTextureManager_																;
		private PDFCacheIDManager pdfCacheIdManager_                                                                ;

		/// <summary>
		/// Name of the encrypted cache ID dictionary file. AwakePDFObject reads it and IDEncrypted
		/// writes it, both under GetPDFFilePath().
		/// </summary>
		private const string PDFCHACHE_BIN = "DLPDFCHACHE.bin"														;

		private int previewViewerAssign_																			;//プレビュー後決定前のビューアに入っているPDFのバンクのアサイン
		/// <summary>
		/// When true, NextAction steps page indices upward and PrevAction downward. When false the
		/// two swap, and reload also swaps which arrow button is disabled.
		/// </summary>
		private bool leftDirection																					;//PDF左進行

        private List<IW_PDFDisplay> pdfDisplayList_ = new List<IW_PDFDisplay>();//IW_PDFDisplayコンポーネントのリスト
        /// <summary>
        /// Indexed by bank assign. Downloaded bytes and documents are stored here, and their bytes_
        /// take priority over the bank's bundled buffer in GetPDFDataBytesByAssign.
        /// </summary>
        private List<BuildedPDF> pdfEmbededList_ = new List<BuildedPDF>();
        private List<WebReservedPDF> downloadingPDF_ = new List<WebReservedPDF>();//Webからのダウンロード中予約
        private List<PDFLoadContext> pdfLoadingList_ = new List<PDFLoadContext>();//ロード中PDFのコンテキストを格納するリスト

		/// <summary>
		/// Keeps the most recent load request. Each request is also copied into its own
		/// PDFLoadContext in pdfLoadingList_.
		/// </summary>
		private int loadBankAssign_                                                                                 ;//PDFロード予約のバンク番号
		private int loadPage                                                                                        ;//PDFロード予約のページ番号
		private List<LoadingCachedPDF> loadReservePDF_ = new List<LoadingCachedPDF>();//PDF予約リスト
		private List<LoadingCachedPDF> nowLoadingPDF_ = new List<LoadingCachedPDF>();//ロード中のPDF
		private List<PDFWebDownloadReserve> newDownloadReserveList_ = new List<PDFWebDownloadReserve>();//DL新規予約
		private List<PDFWebDownloadReserve> pdfDownloadThumbnailReserveList_ = new List<PDFWebDownloadReserve>();//DLサムネイル予約
		private List<LoadingCachedPDF> loadReserveThumbnail_ = new List<LoadingCachedPDF>();//ロードサムネイル予約

		/// <summary>
		/// Static because the static DoneDelegate sets it. PDFFileLoadCoroutine clears it before
		/// starting a load.
		/// </summary>
		private static bool loadsemaphore																			;

		/// <summary>
		/// Key string and IV passed to the crypt manager for the cache ID file. Reading in
		/// AwakePDFObject and writing in CheckPDFObject must use this same pair, or the stored
		/// dictionary cannot be decoded.
		/// </summary>
		private static string PDF_ID_KEY = "iYpBq2LkuNocqNtePVKcKDH0wNIY5upM";
        private static byte[] PDF_ID_IVVEC = new byte[] { 0x08, 0xCF, 0x08, 0xCF, 0x6E, 0x51, 0xDC, 0x2D, 0x58, 0xF7, 0x08, 0x05, 0xEB, 0xB0, 0xFC, 0x3B };
		#region セーブ
		/// <summary>
		/// Rejects an out-of-range assign or an entry with isSaveOK_ false, then hands the bytes to
		/// the loader's asynchronous save. A ".pdf" suffix is appended unless the name already ends
		/// with one in any case: "report" becomes "report.pdf", "A.PDF" stays as it is, and "ab"
		/// becomes "ab.pdf".
		/// </summary>
		private void SavePDFDocument( int bankAssign, string fileName, string filePath )
		{
            if (0 > bankAssign || pdfEmbededList_.Count <= bankAssign)
            {
                Debug.LogError("PDF配列番号が不正です " + bankAssign);
                return;
            }
            if (pdfEmbededList_[bankAssign].isSaveOK_ == false)
            {
                Debug.LogError("保存不可です " + bankAssign);
                return;
            }

            // The downloaded bytes are used when present, otherwise the bank's bundled buffer. A
            // null result means nothing is saved and nothing is logged.
            byte[] bytes = this.GetPDFDataBytesByAssign(bankAssign);
             if ( bytes != null)
             {
				 bool isSuffix = false;
                 if (fileName.Length >= 4)
                 {
                     if( fileName.Substring(fileName.Length - 4, 4).ToLower() != ".pdf" ) isSuffix = true;
				 }
                 else isSuffix = true;

                 if (isSuffix) fileName += ".pdf";

				 IW_Bridge.Instance.GetLoader().StartSave(fileName, filePath, bytes , PDFSaveDoneDelegate,null);
			 }
	   }

		public static void PDFSaveDoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
		{
		}
		#endregion

		/// <summary>
		/// Does a linear scan of every display's Index list and returns the first display that
		/// lists assign, or null if none does. When two displays share an assign, the earlier one
		/// in pdfDisplayList_ wins.
		/// </summary>
		public IW_PDFDisplay SearchPDFDisplayByBankAssign( int assign )
		{
			{
				foreach( IW_PDFDisplay t in pdfDisplayList_ )
				{
					foreach( int i in t.Index )
					{
						if( assign == i ) return t;
					}
				}
			}

			return null;
		}

		//コルーチン
		private IEnumerator PDFDownloadCoroutine( IW_PDFBank bank ,string url , WebReservedPDF newMake )
		{
			Debug.Log("Start Download document " + url );

			bool cancel = false;
			var bar = (PopupCommonProgress)PopupManager.Instance.OpenPopup( "Prefab/Menu/_Main/PopupCommon_Progress", isStack: true );
			bar.Initialize( "NowLoading...", null, () => cancel = true, buttonActive: true );


			using ( PDFWebRequest www = new PDFWebRequest( url ) )
			{
				www.SendWebRequest();
				Debug.Log("Downloading document... "+url);
				while ( !www.isDone )
				{
					yield return null;
					if( cancel )	break;
					bar.progress = www.downloadProgress;
				}
				// This runs before the outcome check, so the reservation is dropped whether the
				// download succeeded, failed or was cancelled.
				downloadingPDF_.Remove( newMake );

				// On error the bar is closed here before exiting. On cancel it is not, because the
				// cancel button is expected to have dismissed the popup already.
				if ( www == null || string.IsNullOrEmpty( www.error ) == false || !www.isDone || cancel)
				{
					if( !cancel )	bar.Close();
					yield break;
				}

				PDFDocument doc = new PDFDocument(www.bytes, "");
                pdfEmbededList_[ newMake.assign_ ].bytes_ = www.bytes;
                pdfEmbededList_[ newMake.assign_ ].document_ = doc;

                if ( doc != null)
                {
					if( newMake.displayTarget_ == null)
					{
						MakeViewer( newMake.assign_ , newMake.page_, newMake.isLocal_, bank );
					}
					else
					{
						ApplyPDF( doc , newMake.displayTarget_ , newMake.assign_, newMake.page_ );
					}

				}
			}
			// Only the success path reaches this point; the error path closed the bar above.
			if(! cancel)	bar.Close();

		}


		/// <summary>
		/// Maps a display operation to a new display flag, page and PDF without side effects, and
		/// returns whether the caller should apply them. Next and Prev wrap around: with maxPage 5,
		/// Next from page 4 gives 0 and Prev from 0 gives 4. Both return true only while displayed.
		/// Open with a negative pdfBankId keeps the current PDF and page. Close sets only setDisp,
		/// leaving setPage and setPDF as the caller passed them.
		/// </summary>
		private bool PDFOperation(IW_PDFDisplayBase.Operation operation,bool currentIsDisp , int currentPage,int currentPDF , int maxPage, int pdfBankId , int pageId , ref bool setDisp, ref int setPage , ref int setPDF)
		{
			bool retValue = false;

			switch(operation)
			{
			   case IW_PDFDisplayBase.Operation.ToggleHide:
				   setDisp = !currentIsDisp;
                   setPage = currentPage;
                   setPDF = currentPDF;
                   retValue = true;
				   break;

			   case IW_PDFDisplayBase.Operation.Next:
				   setDisp = currentIsDisp;
				   setPage = currentPage + 1;
				   if(setPage >= maxPage)					setPage = 0;
                   setPDF = currentPDF;
				   retValue = currentIsDisp;
				   break;

			   case IW_PDFDisplayBase.Operation.Prev:
				   setDisp = currentIsDisp;
				   setPage = currentPage - 1;
				   if(setPage < 0)							setPage = maxPage-1;
                   setPDF = currentPDF;
				   retValue = currentIsDisp;
				   break;

			   case IW_PDFDisplayBase.Operation.Open:
				   setDisp = true;
				   setPage = pdfBankId >= 0 ? pageId : currentPage;
				   setPDF = pdfBankId >= 0 ? pdfBankId : currentPDF;
				   retValue = true;
				   break;

			   case IW_PDFDisplayBase.Operation.Close:
				   setDisp = false;
				   retValue = true;
				   break;
			}
			return retValue;
		}

		/// <summary>
		/// Shows or hides a PDF on the target, which is the overlay viewer in OldViewer mode and
		/// otherwise the IW_PDFDisplay on obj. If no IW_PDFBank is found under the static world
		/// object, it logs and does nothing.
		/// </summary>
		public void SetPDFDisplay( GameObject obj , bool isDisp , int assign , int page  , ViewerType isViewer , bool isLocal)
		{
		   	IW_PDFBank bank = null;
			{
				GameObject staticObj = (GetStaticInWorld());
				if(staticObj != null && (bank = staticObj.GetComponentInChildren<IW_PDFBank>()) != null)
				{
				}
				else
				{
					Debug.LogError("Missing IW_PDFBank");
					return;
				}
			}
				// In overlay mode, all buffering viewers are erased before the document is
				// fetched. Hiding passes -1 to MakeViewer, which closes the viewer. The bank's
				// state is then recorded with maxPage 0 when hidden or when no document is
				// returned yet.
				if(isViewer == ViewerType.OldViewer)
			{
				int maxPage = 0;
				if(isDisp == true)
				{
					EraseAllBufferingPDFViewer();
					var doc = GetPDFListMember(bank, assign , page, isLocal, null, ViewerType.OldViewer);
					if(doc != null)
					{
						maxPage = doc.GetPageCount();
						MakeViewer(assign , page ,  isLocal, bank );
					}
				}
				else
				{
					MakeViewer(-1 , 0 ,  isLocal, null );
				}

				bank.SetCurrentDisplay(isDisp ,assign , page ,maxPage );
			}
			else
			{
				if(obj != null && obj.TryGetComponent<IW_PDFDisplay>(out IW_PDFDisplay toDisplay))
				{
					if(toDisplay.IsThumbnail)
					{
						if(isDisp)
						{
							// Thumbnails always report a page count of 1 to SetCurrentDisplay.
							var bankIndex = toDisplay.GetBankIndex(assign);

							if (!(string.IsNullOrEmpty(toDisplay.ThumbnailFileName)) )
							{

								// Looks up a texture already built for this bank index and page. A
								// null result sends the request into the download or load queues
								// below.
								Texture2D tex2d = pdfTextureManager_.IncrementIfFind(bankIndex ,page, PDFTextureManager.TexturePosition.DeleteType.Countdown);

								if(tex2d == null)
								{
									//ダウンロード中
									{
										// If this thumbnail file is still downloading, the display
										// request is attached to that download's pre-display
										// reservation, so it is shown when the download finishes.
										var dlMake = SearchDownloadingThumbnail( toDisplay.ThumbnailFileName );
										if( dlMake != null )
										{
											dlMake.preDisplayReserve_.fileName_ = toDisplay.ThumbnailFileName;
											dlMake.preDisplayReserve_.bankAssign_ = bankIndex;
											LoadEndDisplayPDF data = new LoadEndDisplayPDF( toDisplay , page, isLocal, ViewerType.None );
											dlMake.preDisplayReserve_.loadEndDisplayList_.Add( data  );
											return;
										}
										LoadingCachedPDF t = null;
										// Otherwise the request joins an existing load reservation
										// for the same file, or a new one is created and queued.
										// This way one file is loaded once for any number of
										// waiting displays.
										t = SearchMediaLoadingThumbnail( toDisplay.ThumbnailFileName);
										if( t == null)
										{
											t = new LoadingCachedPDF();
											t.fileName_ = toDisplay.ThumbnailFileName;
											t.bankAssign_ = bankIndex;
											loadReserveThumbnail_.Add(t);
										}
										LoadEndDisplayPDF data2 = new LoadEndDisplayPDF( toDisplay , page, isLocal, ViewerType.None );
										t.loadEndDisplayList_.Add( data2  );		


										return;
									}
								}
								else
								{
									ApplyTextureMesh( tex2d , toDisplay );
									((IW_PDFDisplayBase)toDisplay).SetCurrentDisplay( true ,  assign  , page , 1 );
									return;
								}
							}
							else
							{
								Debug.LogError("Thumbnail name not found :  gimmickname="+toDisplay.GimmickName);
							}
						}
						else
						{
							HidePDFMesh(toDisplay);
							((IW_PDFDisplayBase)toDisplay).SetCurrentDisplay( isDisp , assign , page , 1 );
						}
					}
					else//サムネイル以外
					{
						// The display maps assign to its own bank index, and a negative index
						// means nothing is done. When GetPDFListMember returns null, display state
						// is left unchanged here.
						PDFDocument doc;
						int maxPage = 0;
						var bankIndex = toDisplay.GetBankIndex(assign);
						if( bankIndex >= 0)
						{
							if(isDisp == true)
							{
								if( (doc = GetPDFListMember( bank, bankIndex , page, isLocal , toDisplay, ViewerType.None) ) != null)
								{
									maxPage = doc.GetPageCount();
									ApplyPDF( doc , toDisplay , bankIndex , page  );
									((IW_PDFDisplayBase)toDisplay).SetCurrentDisplay( isDisp ,  assign  , page , maxPage );
									return;
								}
							}
							else
							{
								HidePDFMesh(toDisplay);
								((IW_PDFDisplayBase)toDisplay).SetCurrentDisplay( isDisp ,  assign  , page , maxPage );
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Steps through two-page spreads with the cover shown alone. Going up, page 0 moves to 1
		/// and then by two (1 to 3, 3 to 5). Going down, 3 moves to 1 and 1 moves to 0. Bounds
		/// checks stop movement at 0 and maxPage - 1, and the viewer is rebuilt only when the page
		/// moves.
		/// </summary>
		private void NextAction(int assign , ref int page , bool isLocal, IW_PDFBank bank, int maxPage)
		{
			int prePage = page;

			if(leftDirection)
			{
				if(page < maxPage - 1 )
				{
					page++;
					if(page != 1 ) page++;

					MakeViewer(assign , page , isLocal , bank );
				}
			}
			else
			{
				if(page > 0 )
				{
					page--;
					if(page != 0 )page --;
					MakeViewer(assign , page , isLocal , bank  );
				}
			}
			Debug.LogFormat("PAGE {0} to {1}", prePage, page);
		}

		/// <summary>
		/// Mirror of NextAction: the leftDirection branches are swapped, so each direction uses the
		/// same two-step spread rule.
		/// </summary>
		private void PrevAction(int assign , ref int page , bool isLocal, IW_PDFBank bank, int maxPage)
		{
			int prePage = page;

			if(leftDirection)
			{
				if(page > 0 )
				{
					page--;
					if(page != 0 ) page--;
					MakeViewer(assign , page , isLocal , bank );
				}
			}
			else
			{
				if(page < maxPage - 1 )
				{
					page++;
					if(page != 1 ) page++;
					MakeViewer(assign , page , isLocal , bank );
				}
			}
			Debug.LogFormat("PAGE {0} to {1}", prePage, page);
		}

        /// <summary>
        /// Renders one page to a new texture, or returns null when the document is invalid. The
        /// page index wraps: with 5 pages, 7 becomes 2 and -1 becomes 4. The returned texture
        /// belongs to the caller, which must Destroy it, as getScale does.
        /// </summary>
        public static Texture2D MakePDFTexture(PDFDocument pdfDocument, int page)
        {
            Texture2D texture = null;

            if (pdfDocument.IsValid)
            {
                int pageCount = pdfDocument.GetPageCount();
                page %= pageCount;
                if (page < 0) page += pageCount;

                Vector2 pdfTexSize = pdfDocument.GetPageSize(page);
                Debug.Log("page texture size " + pdfDocument.GetPageSize(page));
                using (var renderer = new PDFRenderer())
                {
                    Vector2 texSize = new Vector2();

                    texSize = TextureResize(pdfTexSize);

                    texture = renderer.RenderPageToTexture(pdfDocument.GetPage(page), (int)(texSize.x), (int)(texSize.y));

                    texture.filterMode = FilterMode.Bilinear;
                    texture.anisoLevel = 8;
                }
            }

            return texture;
        }

		/// <summary>
		/// Shrinks a page size below 2048 on desktop or 512 on mobile while keeping its aspect
		/// ratio, by halving both sides until they fit. On mobile, 612x792 has a gcd of 36 (17x22),
		/// so one halving gives 306x396. On platforms not listed, no case matches and the result is
		/// (0,0).
		/// </summary>
		public static Vector2 TextureResize(Vector2 originalTexSize)
		{
			Vector2 texSize = new Vector2();

			int com = GetGcd((int)originalTexSize.x, (int)originalTexSize.y);

			float texSizeX = originalTexSize.x / com;
			float texSizeY = originalTexSize.y / com;
			switch (UnityEngine.Application.platform)
			{
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					if (originalTexSize.x < 2048 && originalTexSize.y < 2048)
					{
						texSize = new Vector2(originalTexSize.x, originalTexSize.y);
						break;
					}
					while (true)
					{
						float sizeX = com * texSizeX;
						float sizeY = com * texSizeY;
						if (sizeX < 2048 && sizeY < 2048)
						{
							texSize.x = sizeX;
							texSize.y = sizeY;
							break;
						}
						texSizeX /= 2;
						texSizeY /= 2;
					}
					break;
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					if (originalTexSize.x < 512 && originalTexSize.y < 512)
					{
						texSize = new Vector2(originalTexSize.x, originalTexSize.y);
						break;
					}
					while (true)
					{
						float sizeX = com * texSizeX;
						float sizeY = com * texSizeY;
						if (sizeX < 512 && sizeY < 512)
						{
							texSize.x = sizeX;
							texSize.y = sizeY;
							break;
						}
						texSizeX /= 2;
						texSizeY /= 2;
					}
					break;
			}
            Debug.Log("texture resize " + texSize );
			return texSize;
		}

		/// <summary>
		/// 最大公約数を求める
		/// </summary>
		public static int GetGcd(int numA, int numB)
		{
			int a;

			if (numA < numB)
			{
				return GetGcd(numB, numA);
			}

			while (numB != 0)
			{
				a = numA % numB;
				numA = numB;
				numB = a;
			}

			return numA;
		}



		/// <summary>
		/// Packs the display state for sync. Byte 0 is a valid flag, byte 1 is isDisp, bytes 2-5
		/// are assign as i32, bytes 6-9 are page as i32 and byte 10 is the viewer type as i8.
		/// RecievePDFDisplay reads the same offsets, so both must change together.
		/// </summary>
		public void SendPDFDisplay( GameObject obj , bool isDisp, int assign , int page , ViewerType isViewer , bool isBroad)
		{
			if( obj != null )
			{
				IW_GimmickSynchronize s = GetGimmickSynchronize( obj );
				if(s)
				{
					byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.PDFDisplay)];

					MrsGen.set_bool(data, 0 ,true);
					MrsGen.set_bool(data, 1 , isDisp);
					MrsGen.set_i32(data, 2 , assign);
					MrsGen.set_i32 (data, 6, page);
					MrsGen.set_i8(data, 10 ,(sbyte) isViewer);
					SendSynchronize( s , IW_GimmickActionType.PDFDisplay , data ,isBroad);
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_PDFDisplay : "+obj);
				}
			}
		}

		/// <summary>
		/// Buffers whose first flag is false are ignored. Received requests are applied with
		/// isLocal false, so they count as remote in MakeViewer.
		/// </summary>
		private void RecievePDFDisplay(IW_GimmickSynchronize obj, byte[] data)
		{
			if(MrsGen.get_bool(data , 0) == true)
			{
				bool isDisp = MrsGen.get_bool(data , 1);
				int assign = MrsGen.get_i32	(data, 2);
				int page = MrsGen.get_i32	(data , 6);
				sbyte isViewer = MrsGen.get_i8(data, 10);
				SetPDFDisplay(obj.gameObject , isDisp , assign , page ,  (ViewerType)isViewer , false);
			}
		}

		/// <summary>
		/// Creates, replaces or removes the overlay viewer. A negative dispAssign means close. The
		/// viewer pulls its bytes through GetPDFDataBytes, which reads previewViewerAssign_ as set
		/// at the end of this method.
		/// </summary>
		private void MakeViewer( int dispAssign , int page , bool isLocal, IW_PDFBank bank)
		{
            // A remote close request is ignored while a locally opened viewer is showing.
            if (isLocalViewer_ == true && isLocal == false && dispAssign < 0) return;

            // The old viewer is destroyed on a close or on a switch to a different document. The
            // reading animation parameter is reset only on a close.
            if (dispAssign < 0 || previewViewerAssign_ != dispAssign)//ビューア破棄
            {
                if (usingPDFViewer_ != null)
                {
                    Destroy(usingPDFViewer_);
                    usingPDFViewer_ = null;
                    if (dispAssign < 0) SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(SingletonMonoBehaviour<MoveManager>.Instance.ReadingParam, false);
                }
            }
			
            if (dispAssign >= 0)//ビューア作成
            {
                // A viewer is built only when the document changed or when neither a viewer nor a
                // popup exists. Repeating the same assign with a viewer open builds nothing.
                if (previewViewerAssign_ != dispAssign || (usingPDFViewer_ == null && popup == null))
                {
                    // Full-screen overlay canvas at sorting order 10. The transparent Image
                    // together with the GraphicRaycaster makes the canvas a raycast target over
                    // the screen.
                    usingPDFViewer_ = new GameObject("PDFCanvas");
                    var canvas = usingPDFViewer_.AddComponent<Canvas>();

                    canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    canvas.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
                    canvas.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);

                    canvas.sortingOrder = 10;
                    usingPDFViewer_.AddComponent<CanvasScaler>();
                    usingPDFViewer_.AddComponent<GraphicRaycaster>();
                    var image = usingPDFViewer_.AddComponent<Image>();
                    image.color = new Color(0, 0, 0, 0);

                    var child = GameObject.Instantiate(Resources.Load<GameObject>("PDFViewer"));
                    child.transform.SetParent(usingPDFViewer_.transform, true);
                    child.GetComponent<PDFViewer>().BytesSupplierComponent = this;
                    child.GetComponent<PDFViewer>().BytesSupplierFunctionName = "GetPDFDataBytes";
                    child.GetComponent<PDFViewer>().LoadAtPageIndex = page;
                    child.GetComponent<PDFViewer>().SetCloseCallback(ClosePFDButton);//閉じる
                    isLocalViewer_ = isLocal;
                }
                previewViewerAssign_ = dispAssign;
            }

		}

		/// <summary>
		/// Updates the arrow buttons for the given page and requires popup to be set. With maxPage
		/// 10, pages 8 and above count as last. With maxPage 2, page 0 is not last because the
		/// special case excludes it. leftDirection swaps which button each condition disables.
		/// </summary>
		private void reload(IW_PDFBank bank, int dispAssign , int page)
		{
			var doc = GetPDFListMember( bank, dispAssign , page, true , null, ViewerType.OldViewer);
			if(doc == null) return;

			int maxPage = doc.GetPageCount();

			bool isLast= (page >= ( maxPage  - 2) ) && ( page != 0 || maxPage != 2 ) ;
			bool isFirst = page == 0;
			popup.LeftPageCallbacker.GetComponent<Button>().interactable = leftDirection? !isLast : !isFirst;
			popup.RightPageCallbacker.GetComponent<Button>().interactable = leftDirection? ! isFirst : !isLast;

			previewViewerAssign_ = dispAssign;

		}

		/// <summary>
		/// Renders a temporary page texture only to read its aspect ratio, fits it into a 620x868
		/// box, and returns a scale with one axis left at 1. For example, 1000x500 gives y =
		/// 310/868 ≈ 0.357, and 500x1000 gives x = 434/620 = 0.7.
		/// </summary>
		private UnityEngine.Vector3 getScale( PDFDocument pdfDocument , int page )
		{
			Texture2D tex = MakePDFTexture(pdfDocument,page);

			Vector3 zero = Vector3.one;
			float texRate = (float)tex.width / (float)tex.height;
			bool unique = false;
			if (tex.width > tex.height)
			{
				if ((float)tex.height * 620 / (float)tex.width <= 868)
				{
					unique = true;
				}
			}
			else
			{
				if ((float)tex.width * 868 / (float)tex.height > 620)
				{
					unique = true;
				}
			}

			if (unique == true)
			{
				float pdfHeight = (1 / texRate) * 620;
				zero.y = pdfHeight / 868;
			}
			else
			{
				float pdfWidth = texRate * 868;
				zero.x = pdfWidth / 620;
			}

			Destroy(tex);
			return zero;
		}


		// PDFviewerが読み込む
		public byte[] GetPDFDataBytes() //PDFViewerから呼ばれる
		{
			return GetPDFDataBytesByAssign(previewViewerAssign_);
		}


		/// <summary>
		/// Checks assign against the bank's PDFList_ count and returns downloaded bytes first,
		/// falling back to the bank buffer. Unlike SetPDFDisplay, the bank is looked up on the
		/// static object itself, not in its children.
		/// </summary>
		public byte[] GetPDFDataBytesByAssign(int assign)
		{
			IW_PDFBank bank;
			GameObject staticObj = (GetStaticInWorld());

            if (null != staticObj && staticObj.TryGetComponent<IW_PDFBank>(out bank))
			{

				if (0 <= assign && assign < bank.PDFList_.Count)
				{
                    if (pdfEmbededList_[assign].bytes_ != null)
                    {
                        return pdfEmbededList_[assign].bytes_;
                    }
                    {
                        return bank.PDFList_[assign].buff_.bytes;
					}
				}
            }
			return null;
		}

		/// <summary>
		/// Only sets the flag; LateCheckPDFObject does the actual teardown.
		/// </summary>
		private void ClosePFDButton()
		{
             reserveViewerDestroy_ = true;
		}


		/// <summary>
		/// Ensures the PDF folder exists, then loads and decrypts the cache ID file synchronously
		/// and parses it as UTF-8 JSON. A missing or empty file, or a failed decrypt, leaves the
		/// dictionary empty. SynchroSaveLoadDate runs in every case, and the null checks make
		/// repeated calls harmless.
		/// </summary>
		private void AwakePDFObject()
		{
            string filePath = GetPDFFilePath();
            if (!Directory.Exists(filePath)) Directory.CreateDirectory(filePath);

			if(pdfCacheIdManager_ == null)
			{
                pdfCacheIdManager_ = new PDFCacheIDManager();
                byte[] dict = SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().BlockLoad(PDFCHACHE_BIN, GetPDFFilePath());
                if (dict != null && dict.Length != 0)
                {
                    byte[] bigByte = IW_CryptManager.Decrypt(dict, PDF_ID_IVVEC, CodeUV.ASCII.GetBytes(PDF_ID_KEY));
                    if (bigByte != null)
                    {
                        string IDList = CodeUV.UTF8.GetString(bigByte);
                        pdfCacheIdManager_.JsonToDicsionary(IDList);
                    }

                }
                pdfCacheIdManager_.SynchroSaveLoadDate();


            }

			if(pdfThumbnailCacheManager_ == null)
			{
				 pdfThumbnailCacheManager_ = gameObject.AddComponent<PDFThumbnailCacheManager>();
			}
			if(pdfTextureManager_ == null)
			{
				pdfTextureManager_ = gameObject.AddComponent<PDFTextureManager>();
			}
		}

		private void CheckPDFObject()
		{
	   		// Polls the queues in a fixed order each cycle: PDF downloads, PDF loads, thumbnail
	   		// downloads, thumbnail loads, then new-thumbnail downloads and loads.
	   		WatchPDFDownload();
			WatchPDFLoading();

	       	WatchPDFThumbnailDownload();
			WatchThumbnailLoading();

	   		WatchNewThumbnailDownload();
	   		WatchNewThumbnailLoading();
            // SaveFlag allows one encrypt-and-save in flight at a time. It is set right after the
            // encryption starts, and IDEncrypted clears it if encryption fails.
            if (pdfCacheIdManager_.SaveFlag == false)
            {
                if (pdfCacheIdManager_.IsModifiedData() == true)
                {
                    string saveIDList = pdfCacheIdManager_.DictionaryToJson();
                    byte[] bytekey = CodeUV.ASCII.GetBytes(PDF_ID_KEY);
                    SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetCryptManager().StartEncrypt(CodeUV.UTF8.GetBytes(saveIDList), bytekey, PDF_ID_IVVEC
                        , IDEncrypted, null, null);
                    pdfCacheIdManager_.SynchroSaveLoadDate();
                    pdfCacheIdManager_.SaveFlag = true;
                }
            }
        }
        /// <summary>
        /// On success, writes the encrypted bytes to the same file and folder that AwakePDFObject
        /// reads.
        /// </summary>
        public void IDEncrypted(byte[] result, CallbackContext contextt)
        {
            if (result != null && result.Length != 0 )
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave(PDFCHACHE_BIN, GetPDFFilePath(),result, IDSaveDelegate, null);
            }
            else
            {
                pdfCacheIdManager_.SaveFlag = false;
                Debug.LogError("ID符号化に失敗");
            }

        }
		/// <summary>
		/// Performs the teardown that the close button requested, including resetting the reading
		/// animation parameter.
		/// </summary>
		private void LateCheckPDFObject()
		{
			if(reserveViewerDestroy_)
			{
				reserveViewerDestroy_ = false;
				Destroy(usingPDFViewer_);
				usingPDFViewer_ = null;
				popup = null;
				SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(SingletonMonoBehaviour<MoveManager>.Instance.ReadingParam, false);
			}
			
		}

		/// <summary>
		/// Clears the texture and thumbnail caches and the download and load queues, and drops the
		/// references to the viewer and popup.
		/// </summary>
		private void ExitPDFObject()
		{
			pdfTextureManager_.Clear();
			pdfThumbnailCacheManager_.Clear();

			newDownloadReserveList_.Clear();
			pdfDownloadThumbnailReserveList_.Clear();
			loadReservePDF_.Clear();
			nowLoadingPDF_.Clear();

			reserveViewerDestroy_= false;
			usingPDFViewer_= null;
			popup = null;

		}

		/// <summary>
		/// Allows one active load per bank assign; a second request for the same assign is logged
		/// and ignored. The file name comes from the bank entry with its extension replaced, so
		/// "doc.bin" becomes "doc.pdf". The coroutine handle is kept in the context.
		/// </summary>
		private void StartPDFLoadCoroutine( IW_PDFBank bank , string fileName ,int bankassign, int page )
		{
			foreach ( PDFLoadContext i in pdfLoadingList_ )
			{
				if(i.loadBankAssign_ == bankassign)
				{
					Debug.Log("このバンクはロード中です" +bankassign);
					return;
				}
			}
			loadBankAssign_ = bankassign;
			loadPage = page;
			PDFLoadContext context = new PDFLoadContext() ; 
			context.loadBankAssign_= bankassign;
			context.loadPage = page;
			pdfLoadingList_.Add( context  );

			string toDeployFile = Path.GetFileNameWithoutExtension(bank.PDFList_[bankassign].fileName_);
			toDeployFile += ".pdf";
			context.pdfLoadCoroutine_ = this.StartCoroutine(PDFFileLoadCoroutine( toDeployFile  ));
		}


		/// <summary>
		/// Clears the shared flag and starts an asynchronous loader read. It yields a single frame
		/// when DoneDelegate has not fired yet.
		/// </summary>
		private IEnumerator PDFFileLoadCoroutine( string fileName )
		{
			loadsemaphore = false;

			IW_Bridge.Instance.GetLoader().StartLoad(fileName, IW_PDFBank.DeployPDFFilePath, DoneDelegate, null);

			if(! loadsemaphore ) yield return null;
		}

		/// <summary>
		/// Sets the flag whatever the reason code; the loaded bytes are not used here.
		/// </summary>
		public static void DoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
		{
			loadsemaphore = true;
		}
    }
}

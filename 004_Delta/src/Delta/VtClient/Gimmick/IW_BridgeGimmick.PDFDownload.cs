/*
 * Downloads PDFs and their thumbnails, caches them on disk, opens the full-screen PDF viewer, and
 * attaches pickup objects to hands, avatars or the camera. Thumbnail reserves queue in
 * pdfDownloadThumbnailReserveList_, and WatchPDFThumbnailDownload moves them one per call into
 * currentThumbnailDownloadingList_ and starts a coroutine for each. A PDF download goes from
 * coroutine to encryption (StartEncrypt then PDFEncrypted) and then to the loader's StartSave. A
 * thumbnail download is saved directly. Each save-done delegate records the timestamp in a cache
 * manager, shows any waiting pre-display request while in a room, and removes the reserve from its
 * in-flight list. The full-screen state in pdfFull_current is written by ExecuteFullScreen and
 * read by CheckPDFFullScreen and the save helpers. CheckPickup sets the state, parent node and
 * visibility of each pickup from its sync components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IwSdk.Common;
using UnityEngine;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using Paroxe.PdfRenderer;
using System.IO;
using System.Text;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.VtClient.Gimmick.PDF;
using Delta.Ui.GameMenu.ShareContent;
using IwSdk.Component.Gimmick.Avatar;
using static Delta.Ui.GameMenu.ShareContent.ShareContentManager;
using static Delta.Ui.GameMenu.ShareContent.PdfContentViewer.RayPointerParam;
using static Delta.Ui.GameMenu.ShareContent.PdfContentViewer.ScreenParam;
using PdfContentViewer = Delta.Ui.GameMenu.ShareContent.PdfContentViewer;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Returns the pickupList_ reference itself, so callers that add or remove entries change
        /// what CheckPickup and RecheckPickupOnLoadModel iterate.
        /// </summary>
        public List<IW_Pickup> PiclipList => pickupList_;

        /// <summary>
        /// 新しい、指定したターゲットに対してダウンロードを行うコルーチン関数
        /// </summary>
        /// <param name="downTarget"></param>
        private IEnumerator NewPDFDownloadCoroutine(PDFWebDownloadReserve downTarget)
        {
            // downTarget is removed from currentDownloadingList_ at whichever step ends this
            // chain: here on a failed download, in PDFEncrypted on failed encryption, or in
            // NewPDFSaveDoneDelegate after the save. The entry stays in that list for the whole
            // download-encrypt-save sequence.
            string url = downTarget.fullURL_;
            Debug.Log("Start Download document " + url);
            bool cancel = false;
            using (PDFWebRequest www = new PDFWebRequest(url))
            {
                www.SendWebRequest();
                Debug.Log("Downloading document... " + url);

                // yield return null resumes the coroutine on the next frame, so the request is
                // polled once per frame until it finishes.
                while (!www.isDone)
                {
                    yield return null;
                    if (cancel)
                    {
                        break;
                    }
                }

                // An error string, an unfinished request or a cancel all count as failure. In that
                // case the reserve is dropped from the in-flight list, nothing is encrypted or
                // saved, and no cache timestamp is written.
                if (www == null || !string.IsNullOrEmpty(www.error) || !www.isDone || cancel)
                {
                    currentDownloadingList_.Remove(downTarget);
                    yield break;
                }

                // The context carries the file identity and the original reserve through the
                // asynchronous encrypt and save steps. Both callbacks receive it back as a
                // CallbackContext and cast it to PDFSaveTaskContext.
                PDFSaveTaskContext context = new PDFSaveTaskContext();
                context.fileName_ = downTarget.fileName_;
                context.folderName_ = downTarget.folderName_;
                context.unixTime_ = downTarget.unixTime_;
                context.webDownloadReserve_ = downTarget;

                // 戻り値がバイト配列を返す
                context.savedByte_ = www.bytes;

                {
                    // ID情報を暗号化する必要がある
                    byte[] password = System.Text.Encoding.ASCII.GetBytes(PDF_ID_KEY);
                    // The crypt manager comes from the IW_Bridge singleton's loader. Encryption
                    // output reaches PDFEncrypted with the same context. Only the encrypted bytes
                    // are written to disk, while the plain downloaded bytes stay in
                    // context.savedByte_ so a document can be built after saving.
                    var crypt = Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetCryptManager();
                    crypt.StartEncrypt(www.bytes, password, PDF_ID_IVVEC, PDFEncrypted, null, context);
                }
            }
        }

        /// <summary>
        /// 暗号化したIDをファイルに保存する。
        /// </summary>
        /// <param name="result"></param>
        /// <param name="context"></param>
        public void PDFEncrypted(byte[] result, CallbackContext context)
        {
            // The cast expects the context built in NewPDFDownloadCoroutine. Any other
            // CallbackContext subtype would throw InvalidCastException here.
            PDFSaveTaskContext ctx = (PDFSaveTaskContext)context;

            // 暗号化に失敗した場合はダウンロードキャンセルして終了
            if (result == null || result.Length <= 0)
            {
                // List.Remove matches the first equal entry and does nothing if the reserve is no
                // longer present. Repeating the removal on another path is therefore harmless.
                currentDownloadingList_.Remove(ctx.webDownloadReserve_);

                Debug.LogError("ID符号化に失敗");
                return;
            }

            var loader = Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader();
            // The folder is built by plain string concatenation of GetPDFFilePath() and
            // folderName_, with no separator inserted. The original context object is forwarded,
            // so NewPDFSaveDoneDelegate receives the same reserve and plain bytes.
            loader.StartSave(ctx.fileName_, GetPDFFilePath() + ctx.folderName_, result, NewPDFSaveDoneDelegate, context);
        }

        /// <summary>
        /// 新しい、PDFファイルの保存後処理
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filePath"></param>
        /// <param name="result"></param>
        /// <param name="reason"></param>
        /// <param name="seqId"></param>
        /// <param name="context"></param>
        public void NewPDFSaveDoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            // The cast has the same requirement as in PDFEncrypted: the context must be the
            // PDFSaveTaskContext built by the download coroutine.
            PDFSaveTaskContext ctx = (PDFSaveTaskContext)context;
            if (reason == ThreadFileLoader.Reason.SUCCESS)
            {
                // 保存が成功した時にIDを格納
                pdfCacheIdManager_.SetFileName(ctx.folderName_ + ctx.fileName_, ctx.unixTime_);

                // The timestamp is recorded above only on a successful save, so a failed save
                // leaves the cache entry as it was. Display happens only while the client is in a
                // room; outside a room the file is just cached.
                if (IWClient.Instance.inRoom)
                {
                    // A non-empty preDisplayReserve_.fileName_ marks a display request that was
                    // waiting for this download. An empty name means the reserve was
                    // download-only, and nothing is shown.
                    if (!string.IsNullOrEmpty(ctx.webDownloadReserve_.preDisplayReserve_.fileName_))
                    {
                        // 事前表示勘定をここで消化する。
                        var docX = new PDFDocument(ctx.savedByte_, "");
                        // bankAssign_ indexes pdfEmbededList_, and an out-of-range value throws
                        // ArgumentOutOfRangeException. Bytes and document are stored in the bank
                        // before LoadAfterDisplayPDF, so the bank is already filled when that
                        // method shows it.
                        pdfEmbededList_[ctx.webDownloadReserve_.preDisplayReserve_.bankAssign_].bytes_ = ctx.savedByte_;
                        pdfEmbededList_[ctx.webDownloadReserve_.preDisplayReserve_.bankAssign_].document_ = docX;

                        LoadAfterDisplayPDF(ctx.webDownloadReserve_.preDisplayReserve_, docX);
                    }
                }
            }
            else
            {
                // A failed save only logs the reason. Nothing is displayed, and control falls
                // through to the same list removal and byte release as on success.
                Debug.LogError("PDF保存失敗 : " + reason);
            }

            // リストから消化
            currentDownloadingList_.Remove(ctx.webDownloadReserve_);

            // 保存が成功してもしなくても、バイト配列は破棄
            ctx.savedByte_ = null;
        }

        /// <summary>
        /// ダウンロード中のサムネイルの状態を見張る
        /// </summary>
        private void WatchPDFThumbnailDownload()
        {
            // Each call starts at most one thumbnail download, and no new one starts while two are
            // in currentThumbnailDownloadingList_. Example: with three reserves queued and none
            // active, the first call starts A, the second starts B, and the third returns until A
            // or B is removed by its coroutine or by NewThumbnailSaveDoneDelegate.
            if (pdfDownloadThumbnailReserveList_.Count == 0) { return; }
            if (currentThumbnailDownloadingList_.Count >= 2) { return; }

            // Reserves are taken first-in-first-out from index 0. SearchDownloadingThumbnail can
            // move a reserve to index 0 so that it is started next.
            var cat = pdfDownloadThumbnailReserveList_[0];
            // The reserve enters the in-flight list before the coroutine starts, so it counts
            // toward the limit of two at once.
            currentThumbnailDownloadingList_.Add(cat);
            pdfDownloadThumbnailReserveList_.RemoveAt(0);

            string dir = GetThumbnailFilePath();
            // The base thumbnail folder is created before any download. Directory.CreateDirectory
            // also creates missing parent folders.
            if (!Directory.Exists(dir))
            {
                // ファイルの保存先にディレクトリが無い場合作る。
                Directory.CreateDirectory(dir);
            }

            // The coroutine runs on this MonoBehaviour, so it stops if this object is destroyed or
            // its GameObject is deactivated.
            StartCoroutine(NewThumbnailDownloadCoroutine(cat));
        }

        /// <summary>
        /// 映像のサムネイルのダウンロードURLをgimmick動作時に取扱い要求。
        /// 基本的にはすでに問い合わせ終わっているURLのリストと付き合わせて、差分だけをゲームにダウンロードをさせる。
        /// </summary>
        /// <param name="url"></param>
        public void AddPDFThumbnailDownloadURL(string url, string filenameSection, uint utime)
        {
            // Exceptions from the cache lookup or from building the reserve are only logged, and
            // the request is dropped.
            try
            {
                var cacheData = thumbnailCacheIdManager_.SearchData(filenameSection);
                // A download is queued only when no cache entry exists or the cached timestamp is
                // older. Example: cached unixTime_ 1000 with utime 1000 is skipped, while utime
                // 1001 is queued.
                if (cacheData == null || cacheData.unixTime_ < utime)
                {
                    // There is no check against reserves already queued or in flight. Calling
                    // twice with the same filenameSection before the first download finishes
                    // queues two reserves.
                    var cache = new PDFWebDownloadReserve(url, filenameSection, utime, "", -1);
                    pdfDownloadThumbnailReserveList_.Add(cache);
                }

            }
            catch (Exception ex)
            {
                Debug.LogError("AddThumbnailDownloadURL : Error : " + ex);
            }
        }

        private PDFWebDownloadReserve SearchDownloadingThumbnail(string fileName)
        {
            // The queued list is searched first, then the in-flight list. The result is null only
            // when neither list holds the name, for example when the download already finished or
            // was never requested.
            PDFWebDownloadReserve retCache = null;
            foreach (var cache in pdfDownloadThumbnailReserveList_)
            {
                // The match is exact string equality on fileName_, and the scan stops at the first
                // hit.
                if (cache.fileName_ == fileName)
                {
                    retCache = cache;
                    // 見つけたら優先度を先頭に持ってくる。
                    break;
                }
            }

            if (retCache != null)
            {
                pdfDownloadThumbnailReserveList_.Remove(retCache);
                // Removing and reinserting at index 0 gives the match priority. Example: [A, B, C]
                // searched for C becomes [C, A, B], so the next WatchPDFThumbnailDownload call
                // starts C.
                pdfDownloadThumbnailReserveList_.Insert(0, retCache);
                return retCache;
            }

            // ロード予定から無いものは、すでに別の動画表示操作でロードに掛けられて、現在DLに向かっているか、DLに向かい終わっているかの可能性がある
            // このDL予定リストには無いけど、DL中リストや、DL完了リストを見れば今にDLや表示に向かうことが分かる。
            // ロード中リストにある
            foreach (var noDL in currentThumbnailDownloadingList_)
            {
                // An in-flight reserve is returned as it is, with nothing reordered, because it
                // has already left the queue.
                if (noDL.fileName_ == fileName)
                {
                    return noDL;
                }
            }

            return null;
        }


        private LoadingCachedPDF SearchMediaLoadingThumbnail(string fileName)
        {
            // Follows the same pattern as SearchDownloadingThumbnail, but for disk loads: the
            // queued list loadReserveThumbnail_ first, then the in-flight list
            // nowLoadingThumbnail_ used by WatchThumbnailLoading.
            LoadingCachedPDF retCache = null;
            foreach (var cache in loadReserveThumbnail_)
            {
                if (cache.fileName_ == fileName)
                {
                    retCache = cache;
                    // 見つけたら優先度を先頭に持ってくる。
                    break;
                }
            }

            if (retCache != null)
            {
                loadReserveThumbnail_.Remove(retCache);
                // Moving the match to index 0 makes it the next entry WatchThumbnailLoading takes.
                loadReserveThumbnail_.Insert(0, retCache);
                return retCache;
            }

            // ロード予定から無いものは、すでに別の動画表示操作でロードに掛けられて、現在Loadに向かっているか、Loadに向かい終わっているかの可能性がある
            // ロード予定リストには無いけど、ロード中リストや、ロード完了リストを見れば今にロードや表示に向かうことが分かる。
            foreach (var noLoad in nowLoadingThumbnail_)
            {
                if (noLoad.fileName_ == fileName)
                {
                    // An entry that is already loading is returned without reordering, and null
                    // means neither list holds it.
                    return noLoad;
                }
            }
            return null;
        }

        /// <summary>
        /// 新しい:サムネイルの読み込みを開始するコルーチン
        /// </summary>
        /// <param name="downTarget"></param>
        private IEnumerator NewThumbnailDownloadCoroutine(PDFWebDownloadReserve downTarget)
        {
            // Downloads in the same way as NewPDFDownloadCoroutine, but the thumbnail bytes are
            // saved directly without encryption.
            string url = downTarget.fullURL_;
            bool cancel = false;

            using (PDFWebRequest www = new PDFWebRequest(url))
            {
                www.SendWebRequest();
                Debug.Log("Downloading thumbnail... " + url);

                while (!www.isDone)
                {
                    yield return null;
                    if (cancel)
                    {
                        break;
                    }
                }

                // On failure the reserve leaves currentThumbnailDownloadingList_, which frees room
                // under the two-download limit in WatchPDFThumbnailDownload.
                if (www == null || !string.IsNullOrEmpty(www.error) || !www.isDone || cancel)
                {
                    Debug.Log("Thumbnail download Error:" + www.error);
                    currentThumbnailDownloadingList_.Remove(downTarget);
                    yield break;
                }

                // The context carries the reserve and the plain bytes to
                // NewThumbnailSaveDoneDelegate so that it can update the cache and display a
                // waiting request.
                PDFSaveTaskContext context = new PDFSaveTaskContext();
                context.fileName_ = downTarget.fileName_;
                context.folderName_ = downTarget.folderName_;
                context.unixTime_ = downTarget.unixTime_;
                context.webDownloadReserve_ = downTarget;

                // 戻り値がバイト配列を返す
                context.savedByte_ = www.bytes;

                var loader = Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader();
                // The file is written under GetThumbnailFilePath(), the folder
                // WatchPDFThumbnailDownload created, with folderName_ appended by concatenation.
                loader.StartSave(downTarget.fileName_, GetThumbnailFilePath() + downTarget.folderName_, www.bytes, NewThumbnailSaveDoneDelegate, context);
            }
        }

        /// <summary>
        /// 新しい:サムネイルの保存後の動作
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filePath"></param>
        /// <param name="result"></param>
        /// <param name="reason"></param>
        /// <param name="seqId"></param>
        /// <param name="context"></param>
        public void NewThumbnailSaveDoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {

            // The cast expects the PDFSaveTaskContext built by NewThumbnailDownloadCoroutine.
            PDFSaveTaskContext sctx = (PDFSaveTaskContext)context;
            if (reason == ThreadFileLoader.Reason.SUCCESS)
            {
                // 保存が成功した時にIDを格納
                thumbnailCacheIdManager_.SetFileName(sctx.folderName_ + sctx.fileName_, sctx.unixTime_);

                // The timestamp goes into thumbnailCacheIdManager_, the manager
                // AddPDFThumbnailDownloadURL checks before queueing. The texture is built only
                // while in a room.
                if (IWClient.Instance.inRoom)
                {
                    // A waiting pre-display request gets its texture from savedByte_ before the
                    // bytes are released below.
                    if (!string.IsNullOrEmpty(sctx.webDownloadReserve_.preDisplayReserve_.fileName_))
                    {
                        // 事前表示勘定をここで消化する。
                        MakeAndRegistThumbnailTexture(sctx.savedByte_, sctx.webDownloadReserve_.preDisplayReserve_);
                    }
                }
            }
            else
            {
                // Failure only logs, then falls through to the list removal and byte release.
                Debug.LogError("サムネイル保存失敗 : " + reason);
            }

            // リストから消化
            currentThumbnailDownloadingList_.Remove(sctx.webDownloadReserve_);

            // 保存が成功してもしなくても、バイト配列は破棄
            sctx.savedByte_ = null;
        }

        /// <summary>
        /// Each call starts at most one thumbnail load from disk, and no new one starts while four
        /// are in nowLoadingThumbnail_.
        /// </summary>
        private void WatchThumbnailLoading()
        {
            if (loadReserveThumbnail_.Count == 0) { return; }
            if (nowLoadingThumbnail_.Count >= 4) { return; }

            // Entries are taken first-in-first-out, and SearchMediaLoadingThumbnail can move one
            // to the front.
            var loat = loadReserveThumbnail_[0];
            nowLoadingThumbnail_.Add(loat);
            loadReserveThumbnail_.RemoveAt(0);

            // The task context carries the loading entry, so ThumbnailLoaded knows which request
            // finished.
            PDFLoadTaskContext task = new PDFLoadTaskContext();
            task.loading_ = loat;

            var loader = Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader();

            // 動画サムネイル場所
            string mediaThumbnail = Application.persistentDataPath + "/Thumbnail/";
            // The load reads fileName_ from a folder built directly from
            // Application.persistentDataPath plus "/Thumbnail/".
            loader.StartLoad(loat.fileName_, mediaThumbnail, ThumbnailLoaded, task);
        }

        private void CheckPDFFullScreen()
        {
            // pdfFull_current.display is non-null only after ExecuteFullScreen has run. When the
            // display has since switched PDF or page, the viewer is rebuilt. Example: recorded
            // page 3 while the display now shows page 4 calls SetPDFFullScreenView.
            if (pdfFull_current.display != null)
            {
                if (pdfFull_current.assign != pdfFull_current.display.CurrentPDF() || pdfFull_current.page != pdfFull_current.display.CurrentPage())
                {
                    SetPDFFullScreenView(pdfFull_current.display);
                }
            }
        }

        private void SetPDFFullScreenView(IW_PDFDisplay display)
        {
            int bankIndex = display.GetBankIndex(display.CurrentPDF());
            // A bank index of -1 or one at or past Count does nothing, so full screen is not
            // opened.
            if (pdfEmbededList_ != null && bankIndex >= 0 && pdfEmbededList_.Count > bankIndex)
            {
                // When the bank already holds a document, the viewer opens at once. Otherwise
                // GetPDFListMember is called with true, where ExecuteFullScreen passes false.
                if (pdfEmbededList_[bankIndex].document_ != null)
                {
                    ExecuteFullScreen(display, bankIndex);
                }
                else
                {
                    GetPDFListMember(null, bankIndex, display.CurrentPage(), true, display, ViewerType.FullScreen);
                }
            }
        }

        private void ExecuteFullScreen(IW_PDFDisplay display, int bankIndex)
        {
            // The document is fetched through GetPDFListMember with false for the bank and current
            // page that SetPDFFullScreenView has already checked.
            PDFDocument document = GetPDFListMember(null, bankIndex, display.CurrentPage(), false, display, ViewerType.FullScreen);
            //  サムネイルgimmickなら、初期ページを指定
            string mediaURL = string.Empty;
            // With these defaults, isSyncPlay stays 0 for non-thumbnail displays, so they always
            // take the non-sync branch below.
            int isFullScreenPlay = -1;
            int isHostForcePlay = 0;
            int isSyncPlay = 0;

            // サムネイルだったらして表示準備を元に戻す。
            bool isThumbnailDisplay = display.TryGetComponent<IW_Thumbnail>(out var nail);
            // Only thumbnail displays read the URL and play flags from their local notify data.
            // Other displays instead record themselves as the currently watched gimmick.
            if (isThumbnailDisplay)
            {
                if (nail != null)
                {
                    var targetData = GetTargetThumbnailLocalNotify(display.GimmickName);
                    targetData.GetPDFURL(out mediaURL, out isFullScreenPlay, out isHostForcePlay, out isSyncPlay);
                }
            }
            else
            {
                // サムネイルじゃない
                ShareContentManager.Instance.curWatchGimmickName = display.GimmickName;
            }

            StaffInfo.GradeId myGradeId = (StaffInfo.GradeId)ShareContentManager.Instance.GetMyGradeIdByMySelf();
            PdfContentViewer.uiType type = PdfContentViewer.uiType.None;
            PdfContentViewer.PdfParam pdfParam = new PdfContentViewer.PdfParam(document, bankIndex, display.CurrentPage());
            PdfContentViewer.ScreenParam screenParam = new PdfContentViewer.ScreenParam(SCREEN_DEFAULT_POSITION_, SCREEN_DEFAULT_SCALE_);
            PdfContentViewer.RayPointerParam rayPointerParam = new PdfContentViewer.RayPointerParam(POINTER_DEFAULT_POSITION_);
            // Convert.ToBoolean on an int is true for any non-zero value, so isSyncPlay 2 also
            // counts as sync.
            if (System.Convert.ToBoolean(isSyncPlay))
            {
                // In sync mode the four staff grades get the host UI, and so does anyone when
                // isHostForcePlay is non-zero. All other grades get the general sync UI.
                if (myGradeId == StaffInfo.GradeId.Master
                    || myGradeId == StaffInfo.GradeId.Owner
                    || myGradeId == StaffInfo.GradeId.Staff
                    || myGradeId == StaffInfo.GradeId.Exhibitor
                    || System.Convert.ToBoolean(isHostForcePlay))
                {
                    type = PdfContentViewer.uiType.HostBySync;
                }
                else
                {
                    type = PdfContentViewer.uiType.GeneralBySync;
                }

                // A found content setting replaces the default scale with its pageScale, while the
                // screen position stays at the default.
                var setting = GimmickContentListContainer.GetTargetPdfContentInfo(display.GimmickName);
                if (setting != null)
                {
                    screenParam.scale = setting.pageScale;
                }

                // The sync gimmick name is recorded only in sync mode.
                ShareContentManager.Instance.curSyncPdfGimmickName = display.GimmickName;
            }
            else
            {
                // Without sync, only grade decides host or general, and isHostForcePlay has no
                // effect.
                if (myGradeId == StaffInfo.GradeId.Master
                    || myGradeId == StaffInfo.GradeId.Owner
                    || myGradeId == StaffInfo.GradeId.Staff
                    || myGradeId == StaffInfo.GradeId.Exhibitor)
                {
                    type = PdfContentViewer.uiType.Host;
                }
                else
                {
                    type = PdfContentViewer.uiType.General;
                }
            }

            ContentParam param = new ContentParam(
                ContentType.Pdf,
                type,
                pdfParam,
                screenParam,
                rayPointerParam
            );

            // The viewer is opened with an empty completion callback.
            SetSharaContentsView(param, () => { });

            // The display, PDF and page are recorded after the viewer opens. CheckPDFFullScreen
            // compares against this record on later calls.
            pdfFull_current.display = display;
            pdfFull_current.assign = display.CurrentPDF();
            pdfFull_current.page = display.CurrentPage();
        }

        /// <summary>
        /// 現在の、フルスクリーン中のPDFを保存する
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveCurrentFullScreenPDF(string fileName, string filePath)
        {

            if (pdfFull_current.display != null)
            {
                // The bank index comes from the display's current PDF at call time, not from the
                // recorded pdfFull_current.assign.
                int bankIndex = pdfFull_current.display.GetBankIndex(pdfFull_current.display.CurrentPDF());

                SavePDFDocument(bankIndex, fileName, filePath);
            }
            else
            {
                Debug.LogError("PDFが現在最大化されていません");
            }
        }

        /// <summary>
        /// 現在の、フルスクリーン中のPDFを保存済みかどうかの確認
        /// </summary>
        /// <returns></returns>
        public bool IsSaveCurrentFullScreenPDFFOK()
        {

            if (pdfFull_current.display != null)
            {
                // The saved state is reported for the bank the full-screen display currently
                // shows. The method returns false with an error log when nothing is full screen.
                int bankIndex = pdfFull_current.display.GetBankIndex(pdfFull_current.display.CurrentPDF());

                return IsPDFSaveOK(bankIndex);
            }
            else
            {
                Debug.LogError("PDFが現在最大化されていません");
            }

            return false;
        }

        /// <summary>
        /// アバターロード後に、その人が拾っていた場合にGrabObjectをセット。
        /// </summary>
        /// <param name="entityId"></param>
        public void RecheckPickupOnLoadModel(ulong entityId, GameObject avatar)
        {
            // Only the first active pickup held by entityId is handled, because both branches
            // return right after it.
            foreach (var pick in pickupList_)
            {
                if (pick == null) { continue; }
                if (!pick.isActiveAndEnabled) { continue; }

                IW_GimmickSynchronize syncComponent = null;
                var syncs = pick.gameObject.GetComponents<IW_GimmickSynchronize>();
                // The type test is exact, so a subclass of IW_HolderSynchronize is treated as an
                // ordinary sync component. When there are several, the last ordinary sync
                // component wins.
                foreach (var gsync in syncs)
                {
                    if (gsync.GetType() == typeof(IW_HolderSynchronize))
                    {
                        var holderSyncComponent = (IW_HolderSynchronize)gsync;
                    }
                    else
                    {
                        syncComponent = gsync;
                    }
                }

                // entityId 0 never matches. CheckPickup treats HolderID 0 as a placed, unheld
                // pickup.
                if (entityId != 0 && syncComponent != null && syncComponent.HolderID == entityId)
                {
                    // 渡された分と比較
                    if (entityId == IWClient.Instance.PlayerEntityID)
                    {
                        // 自分のアバターがロードされた場合だけ特殊
                        var avatarCustom = avatar.GetComponentInChildren<IW_AvatarCustom>();
                        // The local player's pickup is reattached to the left hand: avatarCustom's
                        // hand if present, otherwise the humanoid bone of the avatar.
                        var trans = GetPickupTransform(HandControllerBase.HandType.L, DeviceTypeManager.Instance, avatarCustom, avatar);
                        pick.GrabObject = trans;
                        return;
                    }
                    else
                    {
                        // 他人の場合は非表示にしておく
                        pick.currentState = IW_Pickup.PickState.RIGOR;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 全部の状態を一回　確かめる必要がある。
        /// その過程で他のアイテムによってPickされた、自分のアイテムについては自動でノードの親子設定も行う。
        /// </summary>
        public void CheckPickup()
        {
            // The debug dump is rebuilt from an empty string on every call, one line per sync
            // component plus a visibility line per held pickup.
            dumpPickString = "";
            foreach (var pick in pickupList_)
            {
                if (pick == null) { continue; }
                if (!pick.isActiveAndEnabled) { continue; }

                IW_GimmickSynchronize syncComponent = null;
                IW_HolderSynchronize holderSyncComponent = null;
                var syncs = pick.gameObject.GetComponents<IW_GimmickSynchronize>();
                foreach (var gsync in syncs)
                {
                    if (gsync.GetType() == typeof(IW_HolderSynchronize))
                    {
                        dumpPickString += "hol=" + gsync.HolderID + " " + pick.currentState.ToString() + "\n";
                        holderSyncComponent = (IW_HolderSynchronize)gsync;
                    }
                    else
                    {
                        dumpPickString += "syn=" + gsync.HolderID + " " + pick.currentState.ToString() + "\n";
                        syncComponent = gsync;
                    }
                }

                // Pickups without both an ordinary sync component and a holder sync component are
                // skipped entirely.
                if (syncComponent != null && holderSyncComponent != null)
                {
                    if (syncComponent.HolderID == IWClient.Instance.PlayerEntityID) // 自分が持ってるか
                    {
                        // In camera view type 0 the pickup follows the head with FPS offsets
                        // rotated into head space. Example: offsetPositionFps (0, 0, 0.5) places
                        // it half a unit along the head's forward direction.
                        if (AppConfig.Instance.camViewType == 0)
                        {
                            MoveManager move = MoveManager.Instance;
                            if (move.HeadObj != null && DeviceTypeManager.Instance.Camera_ != null)
                            {
                                Quaternion rot = move.HeadObj.rotation * pick.offsetRotationFps;
                                Vector3 pos = move.HeadObj.position + move.HeadObj.rotation * pick.offsetPositionFps;
                                // カメラ視点平行移動ロックオプションが正しいか？
                                pick.SetDirect(true, pos, rot);
                            }
                        }
                        else
                        {
                            // Other view types call SetDirect with false and zero values.
                            pick.SetDirect(false, Vector3.zero, Quaternion.identity);
                        }

                        pick.MeshRendererDisplay(true);
                    }
                    else // 他人がPickしている動作を確認
                    {
                        // Pickups whose transform is synced are left unchanged for other holders.
                        if (pick.IsSyncTransform == false)
                        {
                            pick.SetDirect(false, Vector3.zero, Quaternion.identity);

                            if (syncComponent.HolderID != 0)
                            {
                                GameObject holderObj = null;
                                // The holder's avatar object counts as visible only when both the
                                // OtherPlayer entry and its avatar GameObject are present.
                                OtherPlayer holderObject = OtherAvatarManager.Instance.GetAvatarObjectByEntityId(syncComponent.HolderID);
                                if (holderObject != null)
                                {
                                    holderObj = holderObject.munObjavatarObj;
                                    if (holderObj != null)
                                    {
                                        dumpPickString = ("みえる\n") + dumpPickString;
                                    }
                                    else
                                    {
                                        dumpPickString = ("みえてない\n") + dumpPickString;
                                    }
                                }

                                if (holderObj != null)
                                {
                                    // GrabObject is reset only when the state first becomes
                                    // PICKUP_OTHER, so the hand is not searched again on every
                                    // call while the state holds.
                                    if (pick.currentState != IW_Pickup.PickState.PICKUP_OTHER)
                                    {
                                        // 他人のアバターがロードされている場合は他人用の手に付け替える
                                        // 切り替わる瞬間だけ　GrabObjectを再設定
                                        var avatarCustom = holderObj.GetComponentInChildren<IW_AvatarCustom>();
                                        var pickUpTransform = GetPickupTransform(HandControllerBase.HandType.L,
                                       DeviceTypeManager.Instance, avatarCustom, holderObj);
                                        // A missing left hand is logged, but GrabObject is still
                                        // set to null.
                                        if (pickUpTransform == null)
                                        {
                                            Debug.LogError("Pickup:Lefthand Not Found");
                                        }
                                        pick.GrabObject = pickUpTransform;
                                        pick.MeshRendererDisplay(true);
                                    }
                                    pick.currentState = IW_Pickup.PickState.PICKUP_OTHER;
                                }
                                else
                                {
                                    // 持っているが、持ち主がロードされていなくて表示できない
                                    if (pick.currentState != IW_Pickup.PickState.PICKUP_OTHER_NONRENDER)
                                    {
                                        // 切り替わる瞬間だけ表示切り替え
                                        pick.MeshRendererDisplay(false);
                                        pick.GrabObject = null; // 取得Nodeも外す
                                    }
                                    pick.currentState = IW_Pickup.PickState.PICKUP_OTHER_NONRENDER;
                                }
                                // SyncFlag is false while another player holds the pickup and true
                                // once it is placed.
                                holderSyncComponent.SyncFlag = false;
                            }
                            else
                            {
                                // HolderID 0 means nobody holds it, and GrabObject is cleared only
                                // when the state changes to PLACED.
                                if (pick.currentState != IW_Pickup.PickState.PLACED)
                                {
                                    // 切り替わる瞬間だけ　GrabObjectを削除
                                    pick.GrabObject = null;
                                }
                                pick.currentState = IW_Pickup.PickState.PLACED;
                                holderSyncComponent.SyncFlag = true;
                                pick.MeshRendererDisplay(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attach targets are tried in fallback order. Without an avatar object the camera anchor
        /// is used. VR devices go through AttachVR. Otherwise the avatarCustom hand is tried, then
        /// a humanoid Animator bone, then the camera anchor.
        /// </summary>
        private void AttachPlayer(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction)
        {
            GameObject avatarPos = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Device.MoveManager>.Instance.AvatarPosObject;
            // VRオブジェクトまたはアバターのオブジェクト取得
            // 子オブジェクトを見る必要があるので一番親のトランスフォームを探した
            if (avatarPos == null)
            {
                AttachCamera(gimmick, pickupAction);
                return;
            }

            DeviceTypeManager.Device device = DeviceTypeManager.Instance.device;
            IW_AvatarCustom avatarCustom = avatarPos.GetComponentInChildren<IW_AvatarCustom>();
            // Only VR_MODE and VR_CONTROLLER count as VR. Any other device uses the avatar-hand
            // path.
            if ((device == DeviceTypeManager.Device.VR_MODE) || (device == DeviceTypeManager.Device.VR_CONTROLLER))
            {
                AttachVR(avatarCustom, gimmick, pickupAction, avatarPos);
            }
            else
            {
                if (avatarCustom != null)
                {
                    AttachToHand(avatarCustom, gimmick, pickupAction, avatarPos);
                    return;
                }

                AttachNonSdk(gimmick, pickupAction, avatarPos);
            }
        }

        private void AttachToHand(IW_AvatarCustom avatarCustom, IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction, GameObject avatarPos)
        {
            // The HandType field selects the hand. GetPickupTransform gets no avatar object here,
            // so only avatarCustom's hand transforms can match. A missing hand, or a HandType
            // other than L or R, falls back to AttachNonSdk.
            Transform targetTransform = null;

            switch (HandType)
            {
                case HandControllerBase.HandType.L:
                    {
                        targetTransform = GetPickupTransform(HandControllerBase.HandType.L, DeviceTypeManager.Instance, avatarCustom);
                        if (targetTransform != null)
                        {
                            SetPickup(gimmick, targetTransform, pickupAction);
                            return;
                        }

                        break;
                    }

                case HandControllerBase.HandType.R:
                    {
                        targetTransform = GetPickupTransform(HandControllerBase.HandType.R, DeviceTypeManager.Instance, avatarCustom);
                        if (targetTransform != null)
                        {
                            SetPickup(gimmick, targetTransform, pickupAction);
                            return;
                        }
                        break;
                    }
            }
            AttachNonSdk(gimmick, pickupAction, avatarPos);
        }

        private void AttachNonSdk(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction, GameObject avatarPos)
        {
            if (avatarPos != null)
            {
                // The first humanoid Animator among the children is used. With none, or with no
                // avatarPos, the pickup goes to the camera anchor.
                Animator[] array = avatarPos.GetComponentsInChildren<Animator>();
                if (array != null)
                {
                    for (var i = 0; i < array.Length; i++)
                    {
                        if (array[i].isHuman)
                        {
                            AttachHumanoid(gimmick, pickupAction, array[i]);
                            return;
                        }
                    }
                }
            }
            AttachCamera(gimmick, pickupAction);
        }

        private void AttachCamera(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction)
        {
            var camera = DeviceTypeManager.Instance.TargetCamera.gameObject;
            GameObject go;
            // Transform.Find looks only at direct children by name, so the anchor is reused across
            // calls. When it is missing, a new one is created 2 units along the camera's local z
            // with identity rotation.
            var findObj = camera.transform.Find("Attach Pos");
            if (findObj != null)
            {
                go = findObj.gameObject;
            }
            else
            {
                go = new GameObject();
                go.name = "Attach Pos";
                go.transform.SetParent(camera.transform);
                go.transform.localPosition = new Vector3(0f, 0f, 2f);
                go.transform.localRotation = Quaternion.identity;
            }

            SetPickup(gimmick, go.transform, pickupAction);
        }

        private void AttachHumanoid(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction, Animator animator)
        {
            //手の取得
            HumanBodyBones humanBodyBones = HumanBodyBones.RightHand;
            // A HandType other than L or R, or a missing bone, returns without any attach.
            switch (HandType)
            {
                case HandControllerBase.HandType.L:
                    {
                        humanBodyBones = HumanBodyBones.LeftHand;
                        break;
                    }
                case HandControllerBase.HandType.R:
                    {
                        humanBodyBones = HumanBodyBones.RightHand;
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
            Transform boneTransform = animator.GetBoneTransform(humanBodyBones);
            if (boneTransform == null)
            {
                return;
            }

            SetPickup(gimmick, boneTransform, pickupAction);
        }

        private void AttachVR(IW_AvatarCustom avatarCustom, IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction, GameObject avatarPos)
        {
            // The controller attach does not return early, so AttachToHand runs after it in every
            // case and makes a further attach attempt for the same pickup.
            if (DeviceTypeManager.Instance != null)
            {
                HandControllerBase handControllerBase = DeviceTypeManager.Instance.GetHand(HandType);
                if (handControllerBase != null)
                {
                    SetPickup(gimmick, handControllerBase.transform, pickupAction);
                }
            }

            // VR のアバターの手に付ける
            AttachToHand(avatarCustom, gimmick, pickupAction, avatarPos);
        }

        /// <summary>
        /// アバターを使う時のpatch用Transformを取得する
        ///
        /// 武器などアバターのパーツ以外を生成した場合はnullを返す
        /// アバターを使わない場合もnullを返す
        /// </summary>
        /// <param name="handType">左右どっちか</param>
        /// <returns>手のTransform</returns>
        private Transform GetPickupTransform(HandControllerBase.HandType handType, DeviceTypeManager deviceTypeManager, IW_AvatarCustom avatarCustom, GameObject avatarObj = null)
        {
            // avatarCustom takes precedence. Example: with avatarCustom present but LHandTransform
            // null, null is returned without falling back to the Animator.
            if (avatarCustom != null)
            {
                switch (handType)
                {
                    case HandControllerBase.HandType.L:
                        if (null != avatarCustom.LHandTransform) { return avatarCustom.LHandTransform; }
                        break;

                    case HandControllerBase.HandType.R:
                        if (null != avatarCustom.RHandTransform) { return avatarCustom.RHandTransform; }
                        break;
                }
            }
            else if (avatarObj != null)
            {
                // The first Animator among the children is used. GetBoneTransform returns null
                // when that Animator is not humanoid.
                Animator animator = avatarObj.GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    switch (handType)
                    {
                        case HandControllerBase.HandType.L:
                            return animator.GetBoneTransform(HumanBodyBones.LeftHand);

                        case HandControllerBase.HandType.R:
                            return animator.GetBoneTransform(HumanBodyBones.RightHand);
                    }
                }
            }
            // 武器などのアバター以外モデルなら nullを返してViveController直付けにする
            // 条件式で手動でNULLを返しているので警告無視
            return null;
        }
    }
}

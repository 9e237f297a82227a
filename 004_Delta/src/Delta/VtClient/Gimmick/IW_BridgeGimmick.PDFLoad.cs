/*
 * Downloads, reads, decrypts and shows PDF pages and thumbnails on display targets, through queues
 * that are pumped by repeated calls. WatchPDFDownload moves reservations from
 * newDownloadReserveList_ to currentDownloadingList_ and starts a download coroutine.
 * WatchPDFLoading moves cached entries from loadReservePDF_ to nowLoadingPDF_ and starts a file
 * read; each pump starts nothing while two are already in flight. A finished read is decrypted,
 * stored in pdfEmbededList_ at the entry's bank slot and handed to every display waiting on it,
 * while a NotFound read becomes a new download reservation. Showing a page registers its texture
 * with pdfTextureManager_ and then unregisters the page the display showed before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Delta.Core.Utility;
using Delta.VtClient.Gimmick.PDF;
using IwSdk;
using IwSdk.Common;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.World;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.Networking;

namespace Delta.VtClient.Gimmick
{ 
    /// <summary>
    /// (うぇぶあくせす・すくりぷとん)
    /// PDFのキャッシュ・表示を担当
    /// </summary>
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Pdfの描画
        /// </summary>
        /// <param name="pdfDocument"></param>
        /// <param name="display"></param>
        /// <param name="bankPos"></param>
        /// <param name="page"></param>
        private void ApplyPDF(PDFDocument pdfDocument, IW_PDFDisplay display, int bankPos, int page)
        {
            // The displayed flag, PDF index and page are read before anything changes because they
            // describe the texture shown until now, which is released at the end of the method
            // after the new one is in place.
            bool isDisplayed = display.IsDisplayed();
            int registPdfIndex = display.CurrentPDF();
            int registPdfPage = display.CurrentPage();
            // Registers the page and gets its texture. Thumbnails use Countdown deletion and other
            // displays BankFree deletion. The same choice is made again when the previous page is
            // unregistered below, so each register and unregister pair uses one deletion type.
            Texture2D tex = pdfTextureManager_.Regist(pdfDocument, bankPos, page, display.IsThumbnail ? PDFTextureManager.TexturePosition.DeleteType.Countdown : PDFTextureManager.TexturePosition.DeleteType.BankFree);
            for (int i = 0; i < display.GetDisplayTargetList().Count; i++)
            {
                IwSdk.Component.Gimmick.Gadget.IW_PDFDisplayBase.PDFDisplayTargetData data = display.GetDisplayTargetList()[i];
                if (data.displayMesh_ != null)
                {      
                    var meshTextureName = data.displayMeshTextureName_;
                    // A named texture slot is written only when the name is non-empty and the
                    // target material really has that property; any other case falls back to
                    // replacing the material's mainTexture.
                    if (meshTextureName != "" && data.displayMesh_.GetComponent<MeshRenderer>().material.HasProperty(meshTextureName))
                    {
                        Texture oldTexture = data.displayMesh_.GetComponent<MeshRenderer>().material.GetTexture(meshTextureName);
                        data.displayMesh_.GetComponent<MeshRenderer>().material.SetTexture(meshTextureName, tex);
                    }
                    else
                    {
                        Texture oldTexture = data.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture;
                        data.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture = tex;
                    }
                    // For thumbnail displays the mesh is rescaled so its world size keeps its
                    // initial world scale but takes on the aspect ratio of the new page texture.
                    if (display.IsThumbnail)
                    {
                        // Dividing the wanted world scale by the parent's lossy scale turns it
                        // into a localScale. A root object counts as a parent of scale one. An
                        // axis with zero parent scale gets a reciprocal of 0 rather than a
                        // division by zero. For example, parent (2, 1, 0.5) gives reciprocal (0.5,
                        // 1, 2).
                        Vector3 initParentScale = data.displayMesh_.transform.parent == null ? Vector3.one : data.displayMesh_.transform.parent.lossyScale;
                        Vector3 parentScaleReciprocal = new Vector3(initParentScale.x == 0f ? 0f : 1f / initParentScale.x,
                        initParentScale.y == 0f ? 0f : 1f / initParentScale.y,
                        initParentScale.z == 0f ? 0f : 1f / initParentScale.z);
                        Vector3 initlossyScale = data.displayMesh_.transform.lossyScale;
                        // The stored initial lossy scale is preferred over the current one, so
                        // repeated applies start from the original size instead of compounding the
                        // previous page's shrink.
                        var initTargetData = display.GetInitTargetData(i);
                        if(initTargetData != null)
                        {
                            initlossyScale = initTargetData.initLossyScale_;
                        }
                        // rateScale is the short side over the long side, so it is never above 1.
                        // A 600x800 texture gives 0.75 on x, giving (0.75, 1, 1). An 800x600
                        // texture gives (1, 0.75, 1), and a square texture gives (1, 1, 1).
                        float rateScale = tex.height > tex.width ? (float)tex.width / tex.height : (float)tex.height / tex.width;
                        Vector3 currentRateScale = tex.height > tex.width ? new Vector3(rateScale, 1f, 1f) : new Vector3(1f, rateScale, 1f);
                        // Per axis, localScale is rate times initial lossy scale times parent
                        // reciprocal, so the resulting world scale is rate times initial lossy
                        // scale. With initial (2, 2, 1), parent (2, 2, 1) and rate (0.75, 1, 1),
                        // localScale becomes (0.75, 1, 1) and the world scale (1.5, 2, 1).
                        data.displayMesh_.transform.localScale = new Vector3(currentRateScale.x * initlossyScale.x * parentScaleReciprocal.x, 
                        currentRateScale.y * initlossyScale.y * parentScaleReciprocal.y,
                        currentRateScale.z * initlossyScale.z * parentScaleReciprocal.z);
                    }
                    else
                    {
                        //iW_ThumbnailはMeshとIW_PDFDisplayが別objectに分離しているため、この方式で計算
                        if (display.TryGetComponent<IW_Thumbnail>(out var thumbnail))
                        {
                            // The parent of the thumbnail's own mesh is used here, not the parent
                            // of the display target's mesh.
                            Vector3 initParentScale = thumbnail.DisplayMesh.transform.parent == null ? Vector3.one : thumbnail.DisplayMesh.transform.parent.lossyScale;
                            Vector3 parentScaleReciprocal = new Vector3(initParentScale.x == 0f ? 0f : 1f / initParentScale.x,
                            initParentScale.y == 0f ? 0f : 1f / initParentScale.y,
                            initParentScale.z == 0f ? 0f : 1f / initParentScale.z);
                            //前フレームで書き換えが起このどうか
                            if (!thumbnailLossyScales_.ContainsKey(thumbnail))
                            {
                                thumbnailLossyScales_.Add(thumbnail, new ThumbnailScale());
                                //一度だけ通過したならロードされたテクスチャの形状をそのまま拡大縮小変換値に使う
                                if (thumbnail.DisplayMesh.transform.lossyScale == thumbnail.InitLossyScale) //初期値から変更されているならそれは書き換えられているということ
                                {
                                    // The mesh still has its initial world scale, so it is fitted
                                    // to the page aspect against InitLossyScale and the parent, as
                                    // in the thumbnail branch above.
                                    float rateScale = tex.height > tex.width ? (float)tex.width / tex.height : (float)tex.height / tex.width;
                                    Vector3 currentRateScale = tex.height > tex.width ? new Vector3(rateScale, 1f, 1f) : new Vector3(1f, rateScale, 1f);
                                    thumbnail.DisplayMesh.transform.localScale = new Vector3(currentRateScale.x * thumbnail.InitLossyScale.x * parentScaleReciprocal.x,
                                        currentRateScale.y * thumbnail.InitLossyScale.y * parentScaleReciprocal.y,
                                        currentRateScale.z * thumbnail.InitLossyScale.z * parentScaleReciprocal.z);
                                    thumbnailLossyScales_[thumbnail].curRateScale = currentRateScale;
                                }
                                else
                                {
                                    // The world scale already differs from the initial one, so the
                                    // plain aspect vector becomes localScale, ignoring the initial
                                    // and parent scales.
                                    float rateScale = tex.height > tex.width ? (float)tex.width / tex.height : (float)tex.height / tex.width;
                                    thumbnail.DisplayMesh.transform.localScale = tex.height > tex.width ? new Vector3(rateScale, 1f, 1f) : new Vector3(1f, rateScale, 1f);
                                    thumbnailLossyScales_[thumbnail].curRateScale = thumbnail.DisplayMesh.transform.localScale;
                                }
                                // The parent's lossy scale is stored only on this first pass and
                                // is compared on every later call.
                                thumbnailLossyScales_[thumbnail].initParentLossy_ = initParentScale;
                            }
                            else
                            {
                                //一度通過していた
                                if (initParentScale == thumbnailLossyScales_[thumbnail].initParentLossy_) //前と同じなら前の情報を使う
                                {
                                    // The parent is unchanged since the first pass, so the page
                                    // aspect is applied against InitLossyScale and the current
                                    // parent reciprocal.
                                    float rateScale = tex.height > tex.width ? (float)tex.width / tex.height : (float)tex.height / tex.width;
                                    Vector3 currentRateScale = tex.height > tex.width ? new Vector3(rateScale, 1f, 1f) : new Vector3(1f, rateScale, 1f);
                                    thumbnail.DisplayMesh.transform.localScale = new Vector3(currentRateScale.x * thumbnail.InitLossyScale.x * parentScaleReciprocal.x,
                                        currentRateScale.y * thumbnail.InitLossyScale.y * parentScaleReciprocal.y,
                                        currentRateScale.z * thumbnail.InitLossyScale.z * parentScaleReciprocal.z);
                                    thumbnailLossyScales_[thumbnail].curRateScale = currentRateScale;
                                }
                                else //変わっているなら現在のLossyを無視して書き換え
                                {
                                    // The parent scale changed since the first pass, so only the
                                    // plain aspect vector is written as localScale and recorded.
                                    float rateScale = tex.height > tex.width ? (float)tex.width / tex.height : (float)tex.height / tex.width;
                                    thumbnail.DisplayMesh.transform.localScale = tex.height > tex.width ? new Vector3(rateScale, 1f, 1f) : new Vector3(1f, rateScale, 1f);
                                    thumbnailLossyScales_[thumbnail].curRateScale = thumbnail.DisplayMesh.transform.localScale;
                                }
                            }
                            // The thumbnail object is switched on once it has a texture and a
                            // fitted scale.
                            if (!thumbnail.gameObject.activeSelf)
                            {
                                thumbnail.gameObject.SetActive(true);
                            }
                        }
                    }
                }
                if (data.displaySprite_ != null)
                {
                    var spriteTex = data.displaySprite_.sprite;
                    Texture2D newTex = tex;
                    // This return leaves the whole method, not only the current target, so later
                    // targets and the unregister step after the loop are not reached.
                    if(newTex == null)
                    {
                        return;
                    }
                    // The new sprite spans the whole texture with its pivot at the centre.
                    data.displaySprite_.sprite = Sprite.Create(newTex, new Rect(0, 0, newTex.width, newTex.height), new Vector2(0.5f, 0.5f));
                    Vector2 size = Vector2.one;
                    // Sprite scale is chosen in order. A reference mesh gives a uniform scale from
                    // GetScaleByMesh and the texture size. Otherwise a direct size is used when
                    // either of its axes is non-zero. Otherwise the scale stays (1, 1).
                    if (data.spriteSizeReferenceMesh_ != null)
                    {
                        float sizeScale = GetScaleByMesh(new Vector2(newTex.width, newTex.height), data.spriteSizeReferenceMesh_.gameObject);
                        size.x = size.y = sizeScale;
                    }
                    else if (data.displaySpriteSizeDirect_.x != 0 || data.displaySpriteSizeDirect_.y != 0)
                    {
                        size = data.displaySpriteSizeDirect_;
                    }
                    data.displaySprite_.transform.localScale = new Vector3(size.x, size.y, 1);
                }
            }
            // The earlier page is released only if the display was showing one when the call
            // began. Its local PDF index is mapped back to a bank index first.
            if (isDisplayed)
            {
                pdfTextureManager_.Unegist(display.GetBankIndex(registPdfIndex), registPdfPage, display.IsThumbnail ? PDFTextureManager.TexturePosition.DeleteType.Countdown : PDFTextureManager.TexturePosition.DeleteType.BankFree);
            }
        }

        /// <summary>
        /// iW_Textureとの互換性が取れないため、サンプリング用テクスチャを指定して、対象のメッシュとテクスチャを描画
        /// </summary>
        /// <param name="newTex"></param>
        /// <param name="display"></param>
        public void ApplyTextureMesh(Texture2D newTex, IW_PDFDisplay display)
        {
            // This works like ApplyPDF with a texture that is already built. It registers nothing
            // itself and has no IW_Thumbnail branch, but it still releases the page the display
            // showed before the call.
            bool isDisplayed = display.IsDisplayed();
            int registPdfIndex = display.CurrentPDF();
            int registPdfPage = display.CurrentPage();
            for (int i = 0; i < display.GetDisplayTargetList().Count; i++)
            {
                IwSdk.Component.Gimmick.Gadget.IW_PDFDisplayBase.PDFDisplayTargetData data = display.GetDisplayTargetList()[i];
                if (data.displayMesh_ != null)
                {
                    var meshTextureName = data.displayMeshTextureName_;
                    if (meshTextureName != "" && data.displayMesh_.GetComponent<MeshRenderer>().material.HasProperty(meshTextureName))
                    {
                        Texture oldTexture = data.displayMesh_.GetComponent<MeshRenderer>().material.GetTexture(meshTextureName);
                        data.displayMesh_.GetComponent<MeshRenderer>().material.SetTexture(meshTextureName, newTex);
                    }
                    else
                    {
                        Texture oldTexture = data.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture;
                        data.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture = newTex;
                    }
                    if (display.IsThumbnail)
                    {
                        // Same thumbnail fitting as in ApplyPDF: the initial world scale is kept
                        // and the page aspect is applied. For example, a 1000x500 texture shrinks
                        // y by 0.5.
                        Vector3 initParentScale = data.displayMesh_.transform.parent == null ? Vector3.one : data.displayMesh_.transform.parent.lossyScale;
                        Vector3 parentScaleReciprocal = new Vector3(initParentScale.x == 0f ? 0f : 1f / initParentScale.x,
                        initParentScale.y == 0f ? 0f : 1f / initParentScale.y,
                        initParentScale.z == 0f ? 0f : 1f / initParentScale.z);
                        Vector3 initlossyScale = data.displayMesh_.transform.lossyScale;
                        var initTargetData = display.GetInitTargetData(i);
                        if(initTargetData != null)
                        {
                            initlossyScale = initTargetData.initLossyScale_;
                        }
                        float rateScale = newTex.height > newTex.width ? (float)newTex.width / newTex.height : (float)newTex.height / newTex.width;
                        Vector3 currentRateScale = newTex.height > newTex.width ? new Vector3(rateScale, 1f, 1f) : new Vector3(1f, rateScale, 1f);
                        data.displayMesh_.transform.localScale = new Vector3(currentRateScale.x * initlossyScale.x * parentScaleReciprocal.x,
                        currentRateScale.y * initlossyScale.y * parentScaleReciprocal.y,
                        currentRateScale.z * initlossyScale.z * parentScaleReciprocal.z);
                    }
                }
                if (data.displaySprite_ != null)
                {
                    var spriteTex = data.displaySprite_.sprite;
                    Texture2D spriteSourceTex = newTex;
                    // As in ApplyPDF, a null texture ends the whole method at the first sprite
                    // target.
                    if (spriteSourceTex == null)
                    {
                        return;
                    }
                    data.displaySprite_.sprite = Sprite.Create(spriteSourceTex, new Rect(0, 0, spriteSourceTex.width, spriteSourceTex.height), new Vector2(0.5f, 0.5f));
                    Vector2 size = Vector2.one;
                    if (data.spriteSizeReferenceMesh_ != null)
                    {
                        float sizeScale = GetScaleByMesh(new Vector2(spriteSourceTex.width, spriteSourceTex.height), data.spriteSizeReferenceMesh_.gameObject);
                        size.x = size.y = sizeScale;
                    }
                    else if (data.displaySpriteSizeDirect_.x != 0 || data.displaySpriteSizeDirect_.y != 0)
                    {
                        size = data.displaySpriteSizeDirect_;
                    }
                    data.displaySprite_.transform.localScale = new Vector3(size.x, size.y, 1);
                }
            }
            // The caller sets the new current display after this call, so the values read at the
            // top still name the page being replaced.
            if (isDisplayed)
            {
                pdfTextureManager_.Unegist(display.GetBankIndex(registPdfIndex), registPdfPage, display.IsThumbnail ? PDFTextureManager.TexturePosition.DeleteType.Countdown : PDFTextureManager.TexturePosition.DeleteType.BankFree);
            }
        }

        /// <summary>
        /// Puts each target back to the texture and sprite it had initially, taken from
        /// GetInitTargetData by the same index. If the display was showing a page, that page's
        /// registration is then released.
        /// </summary>
        private void HidePDFMesh(IW_PDFDisplay display)
        {
            bool isDisplayed = display.IsDisplayed();
            int registPdfIndex = display.CurrentPDF();
            int registPdfPage = display.CurrentPage();
            for (int i = 0; i < display.GetDisplayTargetList().Count; i++)
            {
                var data = display.GetInitTargetData(i);
                if (display.GetDisplayTargetList()[i].displayMesh_ != null)
                {
                    var meshTextureName = display.GetDisplayTargetList()[i].displayMeshTextureName_;
                    // The slot choice matches ApplyPDF, so the restored texture lands in the same
                    // property that was overwritten.
                    if (meshTextureName != "" && display.GetDisplayTargetList()[i].displayMesh_.GetComponent<MeshRenderer>().material.HasProperty(meshTextureName))
                    {
                        display.GetDisplayTargetList()[i].displayMesh_.GetComponent<MeshRenderer>().material.SetTexture(meshTextureName, data.initTexture_);
                    }
                    else
                    {
                        display.GetDisplayTargetList()[i].displayMesh_.GetComponent<MeshRenderer>().material.mainTexture = data.initTexture_;
                    }
                }
                if(display.GetDisplayTargetList()[i].displaySprite_ != null)
                {
                    display.GetDisplayTargetList()[i].displaySprite_.sprite = data.initSprite_;
                }
            }
            // The display's current-PDF values are not changed here.
            if (isDisplayed)
            {
                pdfTextureManager_.Unegist(display.GetBankIndex(registPdfIndex), registPdfPage, display.IsThumbnail ? PDFTextureManager.TexturePosition.DeleteType.Countdown : PDFTextureManager.TexturePosition.DeleteType.BankFree);
            }
        }

        
        /// <summary>
        /// (サムネイル読み込み終了後の処理)
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filePath"></param>
        /// <param name="result"></param>
        /// <param name="reason"></param>
        /// <param name="seqId"></param>
        /// <param name="context"></param>
        private void ThumbnailLoaded(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            // The entry leaves nowLoadingThumbnail_ whatever the outcome. A thumbnail is built
            // only on Success with a non-empty byte array. Other reasons are not logged.
            var taskContext = (PDFLoadTaskContext)context;
            if (nowLoadingThumbnail_.Contains(taskContext.loading_))
            {
                nowLoadingThumbnail_.Remove(taskContext.loading_);
            }
            if (reason == ThreadFileLoader.Reason.Success)
            {
                //サムネイルを作る
                if (result != null && result.Length > 0)
                {
                    MakeAndRegistThumbnailTexture(result, taskContext.loading_);
                }
                else
                {
                    Debug.LogError("サムネイルロードに失敗");
                }
            }

        }

        /// <summary>
        /// Decodes a thumbnail image and shows it on every display that waited for this entry,
        /// sharing one texture among them.
        /// </summary>
        private void MakeAndRegistThumbnailTexture(byte[] result, LoadingCachedPDF loading)
        {
            // The 1x1 texture is only a starting size; LoadImage replaces its size and pixels with
            // those of the decoded image.
            var pdfTex = new Texture2D(1, 1, TextureFormat.RGB24, false);
            pdfTex.LoadImage(result);
            pdfTex.filterMode = FilterMode.Bilinear;
            pdfTex.anisoLevel = 1;
            int bankPosition = loading.bankAssign_;
            foreach (LoadEndDisplayPDF toDisplay in loading.loadEndDisplayList_)
            {
                IW_PDFDisplay displayTarget = toDisplay.displayTarget_;
                int pageNo = toDisplay.page_;
                ApplyTextureMesh(pdfTex, displayTarget);
                // The last argument is 1 here, while the full PDF path passes the document's page
                // count.
                displayTarget.SetCurrentDisplay(true, displayTarget.BankIndexToLocalIndex(bankPosition), pageNo, 1);
                //表示の設定がなされた時点でTextureManagerに登録する
                pdfTextureManager_.RegistImmidiate(pdfTex, bankPosition, pageNo, PDFTextureManager.TexturePosition.DeleteType.Countdown);
            }
        }

        /// <summary>
        /// Builds a subfolder name that ends in a slash, so it can be appended straight to a path.
        /// It is the current event area id, or "NoEvent/" when RoomInfoManager has no instance or
        /// no current event area.
        /// </summary>
        private string GetEmbeddedFolderName()
        {
            string retName = "NoEvent/";
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
            {
                if (RoomInfoManager.Instance._nowEventAreaInfo != null)
                {
                    retName = RoomInfoManager.Instance._nowEventAreaInfo.id.ToString() + "/";
                }
            }
            return retName;
        }

        /// <summary>
        /// Finds a cached-file entry by file name. A hit in the reserve queue is moved to the front
        /// so WatchPDFLoading starts it next. Otherwise the in-flight list is searched without
        /// reordering, and null means neither list holds the name.
        /// </summary>
        private LoadingCachedPDF SearchMediaLoadingPDF(string fileName)
        {
            LoadingCachedPDF result = null;
            foreach (LoadingCachedPDF reserve in loadReservePDF_)
            {
                if (reserve.fileName_ == fileName)
                {
                    result = reserve;
                    break;
                }
            }
            if (result != null)
            {
                loadReservePDF_.Remove(result);
                loadReservePDF_.Insert(0, result);
                return result;
            }
            else
            {
                foreach (LoadingCachedPDF loading in nowLoadingPDF_)
                {
                    if (loading.fileName_ == fileName)
                    {
                        return loading;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Starts at most one read per call. The entry is moved to nowLoadingPDF_ before the read
        /// starts, so the completion callback can find and remove it there.
        /// </summary>
        private void WatchPDFLoading()
        {
            if(loadReservePDF_.Count == 0)
            {
                return;
            }
            if(nowLoadingPDF_.Count >= 2)
            {
                return;
            }
            var toLoad = loadReservePDF_[0];
            nowLoadingPDF_.Add(toLoad);
            loadReservePDF_.RemoveAt(0);
            PDFLoadTaskContext taskContext = new PDFLoadTaskContext();
            taskContext.loading_ = toLoad;
            // The read path is the PDF root plus the entry's folder name, and the context carries
            // the entry through to PDFMediaLoadDoneDelegate.
            SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartLoad(toLoad.fileName_, GetPDFFilePath() + toLoad.folderName_ , PDFMediaLoadDoneDelegate, taskContext);
        }

        private void PDFMediaLoadDoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            // The entry leaves the in-flight list whatever the result, which frees a slot for
            // WatchPDFLoading.
            var taskContext = (PDFLoadTaskContext)context;
            if (nowLoadingPDF_.Contains(taskContext.loading_))
            {
                nowLoadingPDF_.Remove(taskContext.loading_);
            }
            if (reason == ThreadFileLoader.Reason.Success)
            {
                //復号化待機リストに入れる
                Byte[] key = Encoding.ASCII.GetBytes(PDF_ID_KEY);
                // The same context is forwarded, so PDFDecrypted receives the loading entry and
                // its bank slot.
                SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetCryptManager().StartDecrypt(result, key, PDF_ID_IVVEC, PDFDecrypted, null, context);
            }
            else if(reason == ThreadFileLoader.Reason.NotFound)
            {
                //ファイルが無かったので再ダウンロードする
                PDFWebDownloadReserve reDownload = new PDFWebDownloadReserve(taskContext.loading_.url_, taskContext.loading_.fileName_, taskContext.loading_.unixTime_, taskContext.loading_.folderName_, taskContext.loading_.bankAssign_);
                reDownload.preDisplayReserve_ = taskContext.loading_;
                AddNewDownloadReserve(reDownload);
                Debug.LogWarning("NotFoundだったので再ダウンロード登録");
            }
        }




        /// <summary>
        /// (うぇぶあくせす・すくりぷとん)
        /// PDFが復号化完了）
        /// </summary>
        /// <param name="result"></param>
        /// <param name="context"></param>
        public void PDFDecrypted(byte[] result, CallbackContext context)
        {
            // On success the document and its decrypted bytes overwrite whatever was stored at the
            // entry's bank slot, and then every waiting display is notified. Empty or null output
            // is only logged.
            var taskContext = (PDFLoadTaskContext)context;
            if (result != null && result.Length > 0)
            {
                PDFDocument doc = new PDFDocument(result, "");               
                //メモリ上に作ったPDFドキュメントを格納
                int registryPosition = taskContext.loading_.bankAssign_;
                pdfEmbededList_[registryPosition].bytes_ = result;
                pdfEmbededList_[registryPosition].document_ = doc;
                LoadAfterDisplayPDF(taskContext.loading_, doc);
            }
            else
            {
                Debug.LogError("PDF復号に失敗 " + taskContext.loading_.fileName_);
            }
        }

        /// <summary>
        /// (うぇぶ・あくせす・すくりぷとん)
        /// PDFのダウンロード終わった後の処理
        /// </summary>
        /// <param name="loaded"></param>
        private void LoadAfterDisplayPDF(LoadingCachedPDF loaded, PDFDocument document)
        {
            if (document != null)
            {
                //Displayにロード終了を知らせる
                foreach (LoadEndDisplayPDF toDisplay in loaded.loadEndDisplayList_)
                {
                    ViewerType viewer = toDisplay.viewerType_;
                    switch (viewer)
                    {
                        //案内画面表示
                        case ViewerType.OldViewer:
                            // An OldViewer request needs an IW_PDFBank under the static in-world
                            // object and is skipped quietly if either is missing.
                            IW_PDFBank bank = null;
                            var staticInWorldObj = GetStaticInWorld();
                            if (staticInWorldObj != null)
                            {
                                bank = staticInWorldObj.GetComponentInChildren<IW_PDFBank>();
                                if (bank != null)
                                {
                                    //MakeViewerは事前ディレクトリチェックを行わないため、同じバンク・ページに対する呼び出しをまとめている
                                    MakeViewer(loaded.bankAssign_, toDisplay.page_, toDisplay.isLocal_, bank);
                                }
                            }
                            break;
                        case ViewerType.FullScreen:
                            ExecuteFullScreen(toDisplay.displayTarget_, loaded.bankAssign_);
                            break;
                        case ViewerType.None:
                            // ApplyPDF must run before SetCurrentDisplay: it reads the display's
                            // old index and page to release the previous texture. In the other
                            // order it would release the page that was just registered.
                            ApplyPDF(document, toDisplay.displayTarget_, loaded.bankAssign_, toDisplay.page_);
                            toDisplay.displayTarget_.SetCurrentDisplay(true, toDisplay.displayTarget_.BankIndexToLocalIndex(loaded.bankAssign_), toDisplay.page_, document.GetPageCount());
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// サムネイルをキャッシュするマネージャインスタンスを呼び出しているひとに渡す
        /// </summary>
        /// <returns></returns>
        public PDFThumbnailCacheManager GetPDFThumbnailCacheManager()
        {
            return pdfThumbnailCacheManager_;
        }

        public PDFTextureManager GetPDFTextureManager()
        {
            return pdfTextureManager_;
        }

        /// <summary>
        /// Load callback that clears the cache id manager's save flag whatever the reason reported,
        /// once a manager exists.
        /// </summary>
        public void IDSaveDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            if(pdfCacheIdManager_ != null)
            {
                pdfCacheIdManager_.SaveFlag = false;
            }
        }

        /// <summary>
        /// (うぇぶあくせす・すくりぷとん)
        /// 新規ダウンロード登録
        /// </summary>
        /// <param name="add"></param>
        private void AddNewDownloadReserve(PDFWebDownloadReserve add)
        {
            // A negative bank means no slot, so the reservation is ignored. Only one queued
            // reservation is kept per bank: an earlier one for the same bank is removed, and the
            // new one goes to the back. For example, bank 3 holding file A, then adding file B for
            // bank 3, leaves only B. Downloads already running are not checked.
            if(add.bankAssign_ < 0)
            {
                return;
            }
            var dupeReserve = newDownloadReserveList_.Find(reserve => reserve.bankAssign_ == add.bankAssign_);
            if (dupeReserve != null)
            {
                newDownloadReserveList_.Remove(dupeReserve);
            }
            newDownloadReserveList_.Add(add);
        }

        /// <summary>
        /// Same search and promotion rule as SearchMediaLoadingPDF, applied to the download queue
        /// and the running downloads.
        /// </summary>
        private PDFWebDownloadReserve SearchDownloadingPDF(string fileName)
        {
            PDFWebDownloadReserve result = null;
            foreach (PDFWebDownloadReserve reserve in newDownloadReserveList_)
            {
                if (reserve.fileName_ == fileName)
                {
                    result = reserve;
                    break;
                }
            }
            if (result != null)
            {
                newDownloadReserveList_.Remove(result);
                newDownloadReserveList_.Insert(0, result);
                return result;
            }
            else
            {
                foreach (PDFWebDownloadReserve loading in currentDownloadingList_)
                {
                    if (loading.fileName_ == fileName)
                    {
                        return loading;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every OldViewer request from the waiting lists of all four queues, leaving other
        /// viewer types. The entries stay queued, so their downloads and reads still finish. Each
        /// list is walked backwards so RemoveAt does not shift an unvisited item past the index.
        /// </summary>
        private void EraseAllBufferingPDFViewer()
        {
            foreach (PDFWebDownloadReserve reserve in newDownloadReserveList_)
            {
                for (int i = reserve.preDisplayReserve_.loadEndDisplayList_.Count - 1; i >= 0; i--)
                {
                    if (reserve.preDisplayReserve_.loadEndDisplayList_[i].viewerType_ == ViewerType.OldViewer)
                    {
                        reserve.preDisplayReserve_.loadEndDisplayList_.RemoveAt(i);
                    }
                }
            }

            foreach (PDFWebDownloadReserve loading in currentDownloadingList_)
            {
                for (int i = loading.preDisplayReserve_.loadEndDisplayList_.Count - 1; i >= 0; i--)
                {
                    if (loading.preDisplayReserve_.loadEndDisplayList_[i].viewerType_ == ViewerType.OldViewer)
                    {
                        loading.preDisplayReserve_.loadEndDisplayList_.RemoveAt(i);
                    }
                }
            }

            foreach (LoadingCachedPDF reserve in loadReservePDF_)
            {
                for (int i = reserve.loadEndDisplayList_.Count - 1; i >= 0; i--)
                {
                    if (reserve.loadEndDisplayList_[i].viewerType_ == ViewerType.OldViewer)
                    {
                        reserve.loadEndDisplayList_.RemoveAt(i);
                    }
                }
            }

            foreach (LoadingCachedPDF loading in nowLoadingPDF_)
            {
                for (int i = loading.loadEndDisplayList_.Count - 1; i >= 0; i--)
                {
                    if (loading.loadEndDisplayList_[i].viewerType_ == ViewerType.OldViewer)
                    {
                        loading.loadEndDisplayList_.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Root of the PDF cache. It ends in a slash because folder names and file paths are joined
        /// to it by plain concatenation.
        /// </summary>
        public static string GetPDFFilePath()
        {
            return Application.persistentDataPath + "/PDF/";
        }

        public static void DeletePDFCacheFolder()
        {
            ThreadFileLoaderManager.DeleteCacheFolder(GetPDFFilePath());
        }

        /// <summary>
        /// Downloads start only after IW_Bridge exists and reports that PDF info has been received.
        /// At most one download starts per call, and none while two are running.
        /// </summary>
        private void WatchPDFDownload()
        {
            if (!SingletonMonoBehaviour<IW_Bridge>.HasInstance || !SingletonMonoBehaviour<IW_Bridge>.Instance.EndReceivePDFInfo)
            {
                return;
            }
            if (newDownloadReserveList_.Count == 0)
            {
                return;
            }
            if (currentDownloadingList_.Count >= 2)
            {
                return;
            }
            var toLoad = newDownloadReserveList_[0];
            currentDownloadingList_.Add(toLoad);
            newDownloadReserveList_.RemoveAt(0);
            // The root and the reservation's subfolder are created before the coroutine starts, so
            // the download has somewhere to write. An empty folder name means the file goes in the
            // root.
            var dirPath = GetPDFFilePath();
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            if (!string.IsNullOrEmpty(toLoad.folderName_))
            {
                var dirPath2 = GetPDFFilePath() + toLoad.folderName_;
                if (!Directory.Exists(dirPath2))
                {
                    Directory.CreateDirectory(dirPath2);
                }
            }
            StartCoroutine(NewPDFDownloadCoroutine(toLoad));
        }
    }

}

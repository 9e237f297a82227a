/*
 * Loads a PDF document for a bank index and renders its pages into UI Images. MakePdfDocument
 * first reuses a document already cached in IW_Bridge's pdfEmbededList. Otherwise it builds one
 * from cached bytes or from IW_PDFBank data, or starts a web download whose result is written back
 * into that list so the next call hits the cache. Each loaded document goes into the shared
 * pdfData_, which the paging methods read, and each page render destroys the previous page's
 * texture and sprite first. While a download runs MakePdfDocument returns null, and
 * WaitDownloadEnd lets a caller run code once isDownload_ drops.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Paroxe.PdfRenderer;
using System;
using Delta.VtClient;

namespace Delta
{
    public class PDFController : MonoBehaviour
    {
        /// <summary>
        /// Most recently loaded document and, when known, the bytes it was built from. It is
        /// replaced in place by each load.
        /// </summary>
        public class PDFData
        {
            public PDFDocument document = null;
            public byte[] bytes = null;
        }
        public PDFData PdfData { get { return pdfData_; } }

        PDFData pdfData_ = new PDFData();
        /// <summary>
        /// Set when PDFDownload starts and cleared on each of its exit paths (request error, parse
        /// failure and normal end). WaitDownloadEnd polls it.
        /// </summary>
        private bool isDownload_ = false;
        public bool isDownload { get { return isDownload_; } }

        /// <summary>
        /// Banks with a download in flight. MakePdfDocument checks this list so a second call for
        /// the same bank does not start another request.
        /// </summary>
        List<WebDownloadInfo> downloadInfos_ = new List<WebDownloadInfo>();
        public class WebDownloadInfo
        {
            public int bankIdx;
        }

        /// <summary>
        /// 次ページへ
        /// </summary>
        /// <param name="bankIdx"></param>
        /// <param name="img"></param>
        /// <param name="page"></param>
        public void NextPage(int bankIdx, Image img, ref int page,float scaleValue,Vector3 positon)
        {
            // Paging does nothing until MakePdfDocument or PDFDownload has put a document into
            // pdfData_.
            if (pdfData_.document == null)
            {
                return;
            }

            // Advances only while page is below the last index, e.g. with 5 pages it stops at 4.
            // page is passed by ref, so the caller's counter moves with the shown page.
            if (page < pdfData_.document.GetPageCount() - 1)
            {
                page += 1;

                SetPDFImage(pdfData_.document, img, page,scaleValue,positon);
            }
        }

        /// <summary>
        /// 前ページへ
        /// </summary>
        /// <param name="bankIdx"></param>
        /// <param name="img"></param>
        /// <param name="page"></param>
        public void PrevPage(int bankIdx, Image img, ref int page,float scaleValue,Vector3 postion)
        {
            if (pdfData_.document == null)
            {
                return;
            }

            // Steps back only while page is above 0, re-rendering with the same scale and
            // position.
            if (0 < page)
            {
                page -= 1;

                SetPDFImage(pdfData_.document, img, page,scaleValue,postion);
            }
        }
        /// <summary>
        /// Textures and sprites made for the current page, kept so UnloadPdfResources can destroy
        /// them.
        /// </summary>
        List<Texture2D> createTex2DList_ = new List<Texture2D>();
        List<Sprite> createSpriteList_ = new List<Sprite>();

        /// <summary>
        /// ページめくるため使用中のテクスチャをハンドリング
        /// </summary>
        public void SetPDFImage(PDFDocument doc, Image img, int page, float scaleValue, Vector3 positon)
        {
            // Destroying the old page's objects first keeps at most one rendered page alive per
            // controller. If rendering returns null, nothing else changes.
            UnloadPdfResources();
            Texture2D texture = MakePDFTexture(doc, page);
            if (texture == null)
            {
                return;
            }
            // Pivot Vector2.zero puts the sprite origin at its bottom-left corner. The scale is
            // applied to x and y only.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            img.sprite = sprite;
            img.rectTransform.localScale = new Vector3(scaleValue, scaleValue, 1f);
            img.rectTransform.localPosition = positon;
            // Recorded so the next page turn or UnloadPdfResources destroys it.
            createSpriteList_.Add(sprite);
        }

        /// <summary>
        /// PDF用テクスチャ作成
        /// </summary>
        /// <param name="pdfDocument"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public Texture2D MakePDFTexture(PDFDocument pdfDocument, int page)
        {
            Texture2D tex2D = null;
            // An invalid document yields null and records nothing.
            if (pdfDocument.IsValid)
            {
                int max_page = pdfDocument.GetPageCount();
                // The page is wrapped into range: with 5 pages, 7 becomes 2, and -1 stays -1 after
                // % and then becomes 4.
                page %= max_page;
                if (page < 0)
                {
                    page += max_page;
                }
                Vector2 vec = pdfDocument.GetPageSize(page);
                Debug.Log("page texture size " + pdfDocument.GetPageSize(page).ToString());
                using (PDFRenderer renderer = new PDFRenderer())
                {
                    // Height is fixed at 1024 pixels and width keeps the page aspect, e.g. a
                    // 595×842 page gives (int)(595·1024/842) = 723.
                    int w = (int)(vec.x * 1024f / vec.y);
                    tex2D = renderer.RenderPageToTexture(pdfDocument.GetPage(page), w, 1024);
                    tex2D.filterMode = FilterMode.Bilinear;
                    tex2D.anisoLevel = 8;
                }
                // Tracked so it is destroyed on the next SetPDFImage or UnloadPdfResources.
                createTex2DList_.Add(tex2D);
            }
            return tex2D;
        }

        /// <summary>
        /// PDFドキュメントを作成し、返す
        /// </summary>
        /// <param name="bankIdx"></param>
        /// <returns></returns>
        public PDFDocument MakePdfDocument(int bankIdx)
        {
            // The embedded list on IW_Bridge's BridgeGimmick is both the cache read here and the
            // place PDFDownload stores finished downloads.
            List<Delta.VtClient.Gimmick.IW_BridgeGimmick.BuildedPDF> list = Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfEmbededList;
            // A negative or out-of-range bank index returns null without touching pdfData_.
            if (bankIdx < 0 || list.Count <= bankIdx)
            {
                return null;
            }

            // すでに作られていたらそれを返す
            if (list[bankIdx].document_ != null)
            {
                pdfData_.document = list[bankIdx].document_;
                pdfData_.bytes = list[bankIdx].bytes_;
                return pdfData_.document;
            }

            IwSdk.Component.Gimmick.World.IW_PDFBank pdfBank = null;
            GameObject staticObj = Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.GetStaticInWorld();
            // The IW_PDFBank is looked up in the children of the static world object. Every path
            // below except the cached one needs it, and without it the method logs and returns
            // null.
            if (staticObj != null && ((pdfBank = staticObj.GetComponentInChildren<IwSdk.Component.Gimmick.World.IW_PDFBank>()) != null))
            {
                // 接続先に記載されたwebアドレスを参照（embed.sdkで持っているものはそのまま取り出してobject化）
                if (list[bankIdx].bytes_ != null)
                {
                    // A parse failure is logged and not rethrown, and the method then returns
                    // pdfData_.document as it stands.
                    try
                    {
                        pdfData_.document = new PDFDocument(list[bankIdx].bytes_);
                        pdfData_.bytes = list[bankIdx].bytes_;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                    return pdfData_.document;
                }
                else if (list[bankIdx].url_.Contains("https://") || list[bankIdx].url_.Contains("http://"))
                {
                    // ダウンロード中なら終了
                    foreach (var info in downloadInfos_)
                    {
                        // This bank is already downloading, so the method returns null rather than
                        // queue a duplicate request.
                        if (info.bankIdx == bankIdx)
                        {
                            return null;
                        }
                    }

                    // ダウンロードリストに追加
                    var downloadInfo = new WebDownloadInfo();
                    // Registered before the coroutine starts so a call in the same frame sees it.
                    // The method then falls through to return null, and the document arrives later
                    // through pdfEmbededList and pdfData_.
                    downloadInfo.bankIdx = bankIdx;
                    downloadInfos_.Add(downloadInfo);
                    // webファイルダウンロード
                    StartCoroutine(PDFDownload(list[bankIdx].url_, bankIdx, downloadInfo));
                }
                else
                {
                    // IW_PDFBankのBuildedData直接読み込み
                    if (pdfBank.PDFList_[bankIdx].buff_ != null)
                    {
                        try
                        {
                            // Reads the bank's own data at the same index as pdfEmbededList, so
                            // the two lists are indexed alike. pdfData_.bytes is not set on this
                            // path.
                            pdfData_.document = new PDFDocument(pdfBank.PDFList_[bankIdx].buff_.bytes);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.ToString());
                        }
                        return pdfData_.document;
                    }
                }

            }
            else
            {
                Debug.LogError("Missing IW_PDFBank");
            }

            return null;
        }

        /// <summary>
        /// WEBサーバーからPDFのダウンロード
        /// ここで取得したデータをpdfドキュメントにし、接続先部品にbyte配列を付加させる
        /// </summary>
        /// <param name="url"></param>
        /// <param name="bank"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private IEnumerator PDFDownload(string url, int bank, WebDownloadInfo info)
        {
            Debug.Log("Start Download document " + url);
            isDownload_ = true;

            using (PDFWebRequest www = new PDFWebRequest(url))
            {
                www.SendWebRequest();

                // Polls once per frame until the request finishes, with no timeout.
                while (!www.isDone)
                {
                    yield return null;
                }
                // Removed before the result is checked, so a bank whose download failed can be
                // requested again by a later MakePdfDocument call.
                downloadInfos_.Remove(info);

                if (www == null)
                {
                    isDownload_ = false;
                    yield break;
                }

                // Any request error ends the download with nothing stored.
                if (!string.IsNullOrEmpty(www.error))
                {
                    isDownload_ = false;
                    yield break;
                }

                if (www.isDone)
                {
                    // Invalid bytes are logged and end the download with isDownload_ cleared.
                    PDFDocument document;
                    try
                    {
                        document = new PDFDocument(www.bytes, "");
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                        isDownload_ = false;
                        yield break;
                    }
                    pdfData_.document = document;
                    pdfData_.bytes = www.bytes;

                    // 終わったら引き渡し
                    if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.VtClient.IW_Bridge>.HasInstance)
                    {
                        // Written back into the shared list so the next MakePdfDocument for this
                        // bank takes the cached branch. This is skipped when IW_Bridge has no
                        // instance.
                        Delta.Core.Utility.SingletonMonoBehaviour<Delta.VtClient.IW_Bridge>.Instance.BridgeGimmick.pdfEmbededList[bank].bytes_ = www.bytes;
                        Delta.Core.Utility.SingletonMonoBehaviour<Delta.VtClient.IW_Bridge>.Instance.BridgeGimmick.pdfEmbededList[bank].document_ = document;
                    }
                }
            }

            isDownload_ = false;
        }

        /// <summary>
        /// ダウンロード処理が終われば関数実行させる
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public IEnumerator WaitDownloadEnd(UnityEngine.Events.UnityAction action)
        {
            // Runs action once isDownload_ is false. With no download running, it proceeds without
            // waiting for one.
            yield return new WaitWhile(() => isDownload_);
            action();
        }

        /// <summary>
        /// パフォーマンス向上のためPDFで使用したテクスチャ、スプライトの破棄。
        /// </summary>
        public void UnloadPdfResources()
        {
            // Destroy on Unity objects takes effect at the end of the frame. Both lists are then
            // emptied so nothing is destroyed twice.
            foreach (var texture2d in createTex2DList_)
            {
                Destroy(texture2d);
            }
            foreach (var sprite in createSpriteList_)
            {
                Destroy(sprite);
            }
            createTex2DList_.Clear();
            createSpriteList_.Clear();
        }

        /// <summary>
        /// Renders one page at the size IW_BridgeGimmick.TextureResize derives from the page size
        /// and returns it PNG-encoded. page is used as given, without the wrapping MakePDFTexture
        /// applies.
        /// </summary>
        public byte[] GetThumbnailImageBytes(PDFDocument pdfDocument, int page)
        {
            byte[] bytes = null;
            using (PDFRenderer renderer = new PDFRenderer())
            {
                Vector2 vec = Delta.VtClient.Gimmick.IW_BridgeGimmick.TextureResize(pdfDocument.GetPageSize(page));
                bytes = renderer.RenderPageToTexture(pdfDocument.GetPage(page), (int)vec.x, (int)vec.y).EncodeToPNG();
            }
            return bytes;
        }
    }
}

/*
 * Shows a PDF as a two-page spread by rendering pages to textures and replacing them each time the
 * reader turns a page. Initialize stores the PdfBookParam, binds the collider callbacks and draws
 * the first spread. The page handlers then move pageId in place and call SetPDFImage, which
 * destroys the previous spread's textures through UnloadResources before rendering again. Page 0
 * is shown alone, and later spreads pair 1 with 2, 3 with 4, and so on. The read direction decides
 * which image slot holds the lower page and which arrow moves forward.
 */
using Delta.Core.Utility;
using Paroxe.PdfRenderer;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.VtClient.Gimmick;
using Delta.Userdatas.ServerLib;
using Delta.Ui.Common;
using Delta.Avatar;
using Delta.Device;

namespace Delta.Ui.GameMenu.ShareContent
{
    /// <summary>
    /// PDF本閲覧の再現用
    /// </summary>
    public class PdfBookContentViewer : MonoBehaviour
    {
        //! 開いている方向
        public enum BookReadDirection
        {
            //! 右
            BOOKREADDIRECTION_RIGHT = 0,

            //! 左
            BOOKREADDIRECTION_LEFT,
        }

        /// <summary>
        /// The viewer keeps this same instance and changes pageId on it, so whoever holds the
        /// object can read the current page from it.
        /// </summary>
        public class PdfBookParam
        {
            public PDFDocument document;

            //! データベース用銀行ID
            public int bankId;

            //! データベース用ページ番号
            public int pageId;

            public PdfBookParam(PDFDocument doc, int bankIdx, int pageIdx)
            {
                document = doc;
                bankId = bankIdx;
                pageId = pageIdx;
            }
        }

        [SerializeField] UiColliderCallbacker callbackerClose_;

        [SerializeField] UiColliderCallbacker callbackerRightAllow_;
        [SerializeField] UiColliderCallbacker callbackerLeftAllow_;
        [SerializeField] UiColliderCallbacker callbackerRightArea_;
        [SerializeField] UiColliderCallbacker callbackerLeftArea_;

        [SerializeField] UiColliderCallbacker callbackerPageDirection_;

        [SerializeField] UiColliderCallbacker callbackerBoothBuy_;

        [SerializeField] Image leftImage_;
        [SerializeField] Image rightImage_;

        /// <summary>
        /// The default is LEFT, whose underlying value is 1; the Convert.ToBoolean checks below
        /// treat that value as true.
        /// </summary>
        [SerializeField]
        BookReadDirection bookReadDirection_ = BookReadDirection.BOOKREADDIRECTION_LEFT;

        Action parentCloseAction_;

        private PdfBookParam curWatchPdfBookParam_;

        // 生成して保持しているテクスチャ、スプライトのリスト
        private List<Sprite> createSpriteList_;
        private List<Texture2D> createTexture2DList_;

        /// <summary>
        /// 本閲覧初期化
        /// </summary>
        /// <param name="pdfBookParam"> 表示するPDF情報 </param>
        public void Initialize(PdfBookParam pdfBookParam, Action closeAction = null)
        {
            createSpriteList_ = new List<Sprite>();
            createTexture2DList_ = new List<Texture2D>();

            parentCloseAction_ = closeAction;
            curWatchPdfBookParam_ = pdfBookParam;

            callbackerClose_.Callback = OnClickedClose;
            // The right arrow and right area are bound to Prev and the left ones to Next; those
            // two handlers swap their stepping when the direction is RIGHT.
            callbackerRightAllow_.Callback = OnClickedPrev;
            callbackerRightArea_.Callback = OnClickedPrev;
            callbackerLeftAllow_.Callback = OnClickedNext;
            callbackerLeftArea_.Callback = OnClickedNext;

            callbackerPageDirection_.Callback = OnClickedBookDirection;

            callbackerBoothBuy_.Callback = OnClickedBoothBuy;

            // 開いている方向の表示設定
            SwitchActiveBookReadDirection(bookReadDirection_);

            // 最初は両方とも表示
            SetPDFImage(curWatchPdfBookParam_);

            // アナログ移動判定は、本を見ている間は、本を見る判定をにする
            UserInfoManager.Instance.SetAnimationParameterSync(MoveManager.Instance.ReadingParam, true);
        }

        public void OnClickedClose()
        {
            parentCloseAction_?.Invoke();
        }

        public void OnClickedNext()
        {
            int current_page = curWatchPdfBookParam_.pageId;
            if (bookReadDirection_ == BookReadDirection.BOOKREADDIRECTION_LEFT)
            {
                // Forward stepping goes from 0 to 1, then by two (1 to 3, 3 to 5), so pageId
                // always stays the first page of a spread. With 4 pages, 1 goes to 3 and page 3 is
                // shown alone; from 3 the guard stops any further step.
                if (curWatchPdfBookParam_.pageId < (curWatchPdfBookParam_.document.GetPageCount() - 1))
                {
                    curWatchPdfBookParam_.pageId++;
                    if (curWatchPdfBookParam_.pageId != 1)
                    {
                        curWatchPdfBookParam_.pageId++;
                    }
                    SetPDFImage(curWatchPdfBookParam_);

                }
            }
            else
            {
                // Backward stepping goes from 3 to 1, and from 1 to 0 in a single step, because
                // the second decrement is skipped once zero is reached.
                if (curWatchPdfBookParam_.pageId > 0)
                {
                    curWatchPdfBookParam_.pageId--;
                    if (curWatchPdfBookParam_.pageId != 0)
                    {
                        curWatchPdfBookParam_.pageId--;
                    }
                    SetPDFImage(curWatchPdfBookParam_);
                }
            }
            Debug.Log("PAGE " + current_page + " to " + curWatchPdfBookParam_.pageId);
        }

        public void OnClickedPrev()
        {
            int current_page = curWatchPdfBookParam_.pageId;
            // The stepping is the same as in OnClickedNext with the branches swapped, so Prev in
            // one direction acts like Next in the other.
            if (bookReadDirection_ == BookReadDirection.BOOKREADDIRECTION_LEFT)
            {
                if (curWatchPdfBookParam_.pageId > 0)
                {
                    curWatchPdfBookParam_.pageId--;
                    if (curWatchPdfBookParam_.pageId != 0)
                    {
                        curWatchPdfBookParam_.pageId--;
                    }
                    SetPDFImage(curWatchPdfBookParam_);
                }
            }
            else
            {
                if (curWatchPdfBookParam_.pageId < (curWatchPdfBookParam_.document.GetPageCount() - 1))
                {
                    curWatchPdfBookParam_.pageId++;
                    if (curWatchPdfBookParam_.pageId != 1)
                    {
                        curWatchPdfBookParam_.pageId++;
                    }
                    SetPDFImage(curWatchPdfBookParam_);
                }
            }
            Debug.Log("PAGE " + current_page + " to " + curWatchPdfBookParam_.pageId);
        }

        public void OnClickedBookDirection()
        {
            // 本の読む向きを切り替える
            if (bookReadDirection_ == BookReadDirection.BOOKREADDIRECTION_LEFT)
            {
                bookReadDirection_ = BookReadDirection.BOOKREADDIRECTION_RIGHT;
            }
            else
            {
                bookReadDirection_ = BookReadDirection.BOOKREADDIRECTION_LEFT;
            }

            SwitchActiveBookReadDirection(bookReadDirection_);

            // A redraw is needed because the direction decides which slot shows the lower page and
            // which arrow is enabled.
            SetPDFImage(curWatchPdfBookParam_);
        }

        public void OnClickedBoothBuy()
        {
            parentCloseAction_?.Invoke();

            IW_BridgeGimmick.instance.ExternalOpenWebviewExec.Invoke();
        }

        private void SwitchActiveBookReadDirection(BookReadDirection bookReadDirection)
        {
            // This reads the field, not the parameter; at both call sites the two are equal.
            // Converting the enum gives its underlying value as a bool, so the flag is true for
            // BOOKREADDIRECTION_LEFT (1) and false for RIGHT (0). The text key and the enabled
            // flag passed to the button follow from that.
            bool isRightReadDirection = Convert.ToBoolean(bookReadDirection_);

            string buttonText = isRightReadDirection ?
                Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupcommonpdf_1_1") :
                Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupcommonpdf_1_2");
            callbackerPageDirection_.SwitchButtonEnabled(!isRightReadDirection, buttonText);
        }

        /// <summary>
        /// 表示しているPDFの解放
        /// </summary>
        public void UnloadResources()
        {
            // 生成して保持しているものの解放
            foreach (var it in createSpriteList_)
            {
                Destroy(it);
            }
            foreach (var it in createTexture2DList_)
            {
                Destroy(it);
            }
            createSpriteList_.Clear();
            createTexture2DList_.Clear();
        }

        /// <summary>
        /// PDFをUIに出力
        /// </summary>
        /// <param name="pdfBookParam">表示情報</param>
        public void SetPDFImage(PdfBookParam pdfBookParam)
        {
            // With a null document, the sprites and textures already shown stay in place.
            if (pdfBookParam.document == null)
                return;

            // The previous spread's sprites and textures are destroyed before new ones are made,
            // so only the current spread is held.
            UnloadResources();

            int nowPageId = pdfBookParam.pageId;
            int allPageCount = pdfBookParam.document.GetPageCount();

            // これ以上右にいけない判定
            bool IsLimitRead = ((pdfBookParam.pageId >= allPageCount - 2) && !(pdfBookParam.pageId == 0 && allPageCount == 2));

            // これ以上左にいけない判定
            bool IsBeforeRead = (pdfBookParam.pageId == 0);

            // ボタンが押せるかどうかの判定とボタンモードを処理
            bool isRightReadActive = Convert.ToBoolean(bookReadDirection_);
            // IsLimitRead becomes true once pageId reaches count-2; for example, with 5 pages it
            // is true at pageId 3 (spread 3-4). With 2 pages it is false at pageId 0, so the
            // reader can still step to page 1. For LEFT (isRightReadActive true), the left arrow
            // moves forward and is disabled at the limit, while the right arrow moves back and is
            // disabled on page 0.
            callbackerLeftAllow_.GetComponent<Button>().interactable = isRightReadActive ? (!IsLimitRead) : (!IsBeforeRead);
            callbackerRightAllow_.GetComponent<Button>().interactable = isRightReadActive ? (!IsBeforeRead) : (!IsLimitRead);

            // show page image texture objects

            // 暫定的に読む方向によって右か左にどっちかをいったん隠す処理を入れる
            // 本が偶数冊の場合を除く
            Texture2D texture = MakePDFTexture(pdfBookParam.document, nowPageId);
            // This stays null and is assigned to the partner slot to blank it when there is no
            // partner page.
            Sprite sprite = null;
            // LEFT puts pageId on the right image and pageId+1 on the left, and RIGHT swaps the
            // slots.
            if (bookReadDirection_ == BookReadDirection.BOOKREADDIRECTION_LEFT)
            {
                // 開く方向が左の場合
                // 右に開く
                Vector3 scale = GetAdjustScale(pdfBookParam.document, nowPageId);
                // GetAdjustScale renders the page once more just to measure it, so each page shown
                // is rendered twice.
                Sprite new_right_sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                rightImage_.sprite = new_right_sprite;
                rightImage_.rectTransform.localScale = scale;

                // 左にも
                nowPageId++;
                // The partner slot is blanked for page 0 and when pageId is the last page, for
                // example pageId 3 of 4 pages. The blanked slot keeps its previous localScale.
                if (nowPageId == 1 || nowPageId > allPageCount - 1)
                {
                    leftImage_.sprite = sprite;
                }
                else
                {
                    // The first texture is recorded before the variable is reused, and the Add
                    // after the branches records whichever texture is current, so each texture
                    // made here ends up in the list.
                    createTexture2DList_.Add(texture);
                    scale = GetAdjustScale(pdfBookParam.document, nowPageId);
                    texture = MakePDFTexture(pdfBookParam.document, nowPageId);
                    Sprite new_left_sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    leftImage_.sprite = new_left_sprite;
                    leftImage_.rectTransform.localScale = scale;
                    createSpriteList_.Add(new_left_sprite);
                }
                createSpriteList_.Add(new_right_sprite);
            }
            else
            {
                // 開く方向が右の場合
                // 左に開く
                Vector3 scale = GetAdjustScale(pdfBookParam.document, nowPageId);
                Sprite new_left_sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                leftImage_.sprite = new_left_sprite;
                leftImage_.rectTransform.localScale = scale;

                // 右にも
                nowPageId++;
                // This follows the same rule as the LEFT branch, with the slots swapped.
                if (nowPageId == 1 || nowPageId > allPageCount - 1)
                {
                    rightImage_.sprite = sprite;
                }
                else
                {
                    createTexture2DList_.Add(texture);
                    scale = GetAdjustScale(pdfBookParam.document, nowPageId);
                    texture = MakePDFTexture(pdfBookParam.document, nowPageId);
                    Sprite new_right_sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    rightImage_.sprite = new_right_sprite;
                    rightImage_.rectTransform.localScale = scale;
                    createSpriteList_.Add(new_right_sprite);
                }
                createSpriteList_.Add(new_left_sprite);
            }

            // 生成して保持しているものに追加
            createTexture2DList_.Add(texture);
        }

        Texture2D MakePDFTexture(PDFDocument pdfDocument, int page)
        {
            Texture2D pdf_image_texture = null;

            Vector2 pdfSize = pdfDocument.GetPageSize(page);
            using (PDFRenderer renderer = new PDFRenderer())
            {
                // yを1024として、X軸は可能な限り大きくするが、xにも上限を設ける(・・・多分、Paredeというライブラリの仕様による制限。大きすぎると白テクスチャしか取れない。1400000がxの限界値だった。)
                // ただ、下限があるとyすら固定してしまう。なので下限はlayout_pdf_renderer_.cs側ですでに設置済み。
                int x = (int)(pdfSize.x * 1024 / pdfSize.y);

                // Height is fixed at 1024, and width follows the page's aspect, truncated to an
                // int; a 595x842 page renders at 723x1024.
                pdf_image_texture = renderer.RenderPageToTexture(pdfDocument.GetPage(page), x, 1024);
                //テクスチャのフィルタ設定
                pdf_image_texture.filterMode = FilterMode.Bilinear;
                pdf_image_texture.anisoLevel = 8;
            }
            return pdf_image_texture;
        }

        Vector3 GetAdjustScale(PDFDocument pdfDocument, int page)
        {
            // This render is used only for its pixel size and is destroyed before returning.
            var pdfImageTexture = MakePDFTexture(pdfDocument, page);

            Vector3 adjustScale = Vector3.one;

            // Only one axis of the scale is changed, and the other stays 1. The choice compares
            // the page against a 620x868 box.
            float aspect = (float)pdfImageTexture.width / (float)pdfImageTexture.height;
            bool IsTallImage = false;

            //pdfの向きを判定
            if (pdfImageTexture.width > pdfImageTexture.height)
            {
                //横長と判定
                if ((pdfImageTexture.height * 620f / pdfImageTexture.width) <= 868f)
                {
                    //縮小処理Yを先に
                    IsTallImage = true;
                }
            }
            else
            {
                //縦長と判定
                if ((pdfImageTexture.width * 868f / pdfImageTexture.height) > 620f)
                {
                    //縮小処理Xを先に
                    IsTallImage = true;
                }
            }

            //Y優先処理
            if (IsTallImage)
            {
                /*
                   Y = 1優先で縮小
                   x = 1 / Aspect;
                   yに変更
                */
                var adjustX = (1 / aspect) * 620;
                // A 1448x1024 page gives 1024*620/1448 ≈ 438, which is at most 868, so it lands
                // here: 620/1.414 ≈ 438 and scale.y ≈ 0.505. An 800x1024 page (800*868/1024 ≈ 678,
                // above 620) also lands here, with scale.y ≈ 0.914.
                adjustScale.y = adjustX / 868;
            }
            else
            {
                //X優先処理
                /*
                   X = 1 優先で縮小
                   y = 1 * aspect;
                   xに変更
                */
                var adjustY = aspect * 868;
                // A 724x1024 page gives 724*868/1024 ≈ 613.7, which is not above 620, so it lands
                // here: 0.707*868 ≈ 613.7 and scale.x ≈ 0.99.
                adjustScale.x = adjustY / 620;
            }

            Destroy(pdfImageTexture);

            return adjustScale;
        }
    }
}

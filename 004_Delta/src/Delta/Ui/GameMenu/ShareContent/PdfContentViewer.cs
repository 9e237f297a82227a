/*
 * Shows one page of a PDF as a zoomable, draggable image in a Unity UI and keeps it in step with a
 * shared session run through ShareContentManager. Initialize stores the page, view and pointer
 * parameter objects, sets up the buttons for the chosen uiType, and renders the page through
 * MakePDFTexture into a sprite on screen_. Paging, zooming, dragging and pointer clicks change
 * those parameter objects in place and arm a timer. Update sends the resulting state to the share
 * system once targetTimer_ seconds pass with no newer input. Initialize must run before any
 * handler, because it creates the lists and input state they read.
 */
using Delta.Ui.Common;
using IwSdk.Component.Gimmick.Gadget;
using Paroxe.PdfRenderer;
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Core.Utility;

using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.VtClient;

namespace Delta.Ui.GameMenu.ShareContent
{
    /// <summary>
    /// PDFファイルを拡大して表示し共有します。
    /// </summary>
    public class PdfContentViewer : MonoBehaviour
    {
        //---------------------------------------------------------------------
        // 使用クラス
        //---------------------------------------------------------------------
        #region 使用クラス

        /// <summary>
        /// PDFビューワーで扱うパラメータ
        /// </summary>
        public class PdfParam
        {
            /// <summary>
            /// The document that is rendered. Paging stops early when it is null.
            /// </summary>
            public PDFDocument document;
            /// <summary>
            /// Index into the bridge's pdfEmbededList, which SetupUI uses to decide whether
            /// downloading is allowed. OnClickedDownload also passes it to BankIndexToLocalIndex.
            /// </summary>
            public int bankId;
            /// <summary>
            /// Zero-based page index. The page label shows pageId + 1, so page 0 appears as "1".
            /// Paging and sync overrides change it in place on the instance that Initialize stored.
            /// </summary>
            public int pageId;
            /// <summary>
            /// Stores the three values as given, without range checks. A pageId outside the
            /// document's page count is only noticed when the page is rendered.
            /// </summary>
            public PdfParam(PDFDocument doc, int bankIdx, int pageIdx)
            {
                document = doc;
                bankId = bankIdx;
                pageId = pageIdx;
            }
        }

        /// <summary>
        /// PDFビューワー表示パラメータ
        /// </summary>
        public class ScreenParam
        {
            /// <summary>
            /// Offset of the page image as a fraction of the screen size. ScreenPosition multiplies
            /// x by Screen.width and y by Screen.height, so 0.1 on a 1920-pixel-wide screen means
            /// 192 pixels before canvas scaling.
            /// </summary>
            public Vector2 position;
            /// <summary>
            /// Uniform zoom factor applied to screen_'s localScale. The +/− buttons can only step
            /// from it when it exactly equals an entry of scaleValueList.
            /// </summary>
            public float scale;
            public ScreenParam(Vector2 posValue, float scaleValue)
            {
                position = posValue;
                scale = scaleValue;
            }
            /// <summary>
            /// Zoom and offset that ResetScreenParam restores on every page turn. The position is a
            /// Vector3 and drops to a Vector2 when assigned to position.
            /// </summary>
            public static readonly float SCREEN_DEFAULT_SCALE_ = 1.0f;
            public static readonly Vector3 SCREEN_DEFAULT_POSITION_ = new Vector3(0f, 0f, 0f);
        }

        /// <summary>
        /// マウスタッチ座標パラメータ
        /// </summary>
        public class MouseInputParam
        {
            /// <summary>
            /// Mouse positions in screen pixels. OnDrag takes the difference between the two to
            /// move the page, and OnPointerClick reuses lastPosition as the clicked point.
            /// </summary>
            public Vector2 lastPosition;
            public Vector2 curPosition;
        }

        /// <summary>
        /// レイポインターパラメータ
        /// </summary>
        public class RayPointerParam
        {
            /// <summary>
            /// Pointer location relative to the centre of screen_, divided by the displayed image
            /// width on both axes so that it holds across resolutions and zoom levels. See
            /// RayPointerPosUpdate for the inverse mapping.
            /// </summary>
            public Vector2 position;
            public RayPointerParam(Vector2 posValue)
            {
                position = posValue;
            }
            /// <summary>
            /// Off-screen placeholder used whenever the pointer is cleared. ResetRayPointerParam
            /// and the double-click branch of OnPointerClick also hide the pointer object at the
            /// same time.
            /// </summary>
            public static readonly Vector2 POINTER_DEFAULT_POSITION_ = new Vector2(-32f, -32f);
        }

        /// <summary>
        /// Only replaces the stored object. Nothing is redrawn until SetPDFImage or a handler next
        /// applies curScreenParam_.
        /// </summary>
        public ScreenParam curScreenParam
        {
            set { curScreenParam_ = value; }
        }

        /// <summary>
        /// Only replaces the stored object. The pointer on screen moves on the next
        /// RayPointerPosUpdate call.
        /// </summary>
        public RayPointerParam curRayPointerParam
        {
            set { curRayPointerParam_ = value; }
        }

        #endregion

        /// <summary>
        /// UI切り替え用のENUM
        /// </summary>
        public enum uiType
        {
            /// <summary>
            /// None, like any value without a case, leaves SetupUI's switch unchanged, so every
            /// button keeps its prefab default state.
            /// </summary>
            None,
            Host,                // 主催者
            General,          // 一般
            /// <summary>
            /// A viewer opened while a share is running. SetupUI splits this further into the
            /// sharing host, who keeps the controls, and everyone else, who gets a read-only view.
            /// </summary>
            Sharing,             //共有中
            HostBySync,     //同期共有時の主催者
            GeneralBySync   //同期共有時の一般
        }

        //====================================================================
        // フィールド
        //====================================================================
        #region ----フィールド----
        [SerializeField]
        private float targetTimer_;
        [SerializeField]
        private UiColliderCallbacker callbackerClose_;  //戻る
        [SerializeField]
        private UiColliderCallbacker callbackerPrev_;  //前ページ
        [SerializeField]
        private UiColliderCallbacker callbackerNext_;  //次ページ
        [SerializeField]
        private UiColliderCallbacker callbackerReset_;    //最初に戻る
        [SerializeField]
        private UiColliderCallbacker callbackerScalePlus_;   //拡大
        [SerializeField]
        private UiColliderCallbacker callbackerScaleMinus_;  //縮小
        [SerializeField]
        private UiColliderCallbacker callbackerShareStart_;   //共有開始
        [SerializeField]
        private UiColliderCallbacker callbackerShareStop_;   //共有終了
        [SerializeField]
        private UiColliderCallbacker callbackerDownload_;   //ダウンロード

        [SerializeField]
        private Text curPageText;  //現在ページ
        [SerializeField]
        private Text maxPageText; //最大ページ
        [SerializeField]
        private Text curScaleText;  //現在スケール
        [SerializeField]
        private Text shareTitleText_; //シェアが入ったらの表示文
        [SerializeField]
        private Image screen_; //画面
        [SerializeField]
        private Image eventTrriggerArea_; //イベントトリガー領域
        /// <summary>
        /// Ordered zoom steps used by the +/− buttons. The scale label shows scale × 100, so a step
        /// of 1.5 reads as "150".
        /// </summary>
        [SerializeField]
        private List<float> scaleValueList = null;
        /// <summary>
        /// The pointer graphic. It is positioned in the local space of the draw area below and is
        /// hidden whenever the pointer is reset or the screen size changes.
        /// </summary>
        [SerializeField]
        private RectTransform rayPointerRectTransform_;
        /// <summary>
        /// GetPointerPos converts screen points into this rect's local coordinates to place the
        /// pointer.
        /// </summary>
        [SerializeField]
        private RectTransform rayPointerDrawAreaRectTransform_; //レイポインタ描画エリア

        [SerializeField]
        private GameObject shareFrame_;
        [SerializeField]
        private GameObject shareTitle_;
        [SerializeField]
        private GameObject plauerMenu_;
        [SerializeField]
        private GameObject pagingButtonArea_;
        [SerializeField]
        private GameObject parentObj_;

        /// <summary>
        /// Shared with whoever passed it to Initialize or SetPDFImage. Drag and zoom change this
        /// object rather than replacing it, so the caller sees the edits too.
        /// </summary>
        private ScreenParam curScreenParam_;
        private MouseInputParam curMouseInputParam_;
        private RayPointerParam curRayPointerParam_;

        /// <summary>
        /// Holds the reference passed to Initialize or SetPDFImage. Page turns and sync overrides
        /// write pageId on that same instance.
        /// </summary>
        private PdfParam curWatchPdfParam_ = null;
        /// <summary>
        /// Runs when the viewer should close. Every close path checks it for null first, so a null
        /// value just skips closing.
        /// </summary>
        private Action parentCloseAction_;

        /// <summary>
        /// Sprites and textures created for the current page. UnloadResources destroys and clears
        /// them before each new page is rendered, so at most one of each is kept.
        /// </summary>
        private List<Sprite> createSpriteList_ = null;
        private List<Texture2D> createTexture2DList_ = null;

        /// <summary>
        /// Chosen at Initialize and switched to Sharing once a share start succeeds. Close, paging
        /// and the send logic in Update branch on it.
        /// </summary>
        private uiType curUiType_ = uiType.None;

        /// <summary>
        /// Seconds since the last user change. Every handler that changes the view resets it to 0
        /// and sets isOnClicked_, so a quick series of clicks produces a single send in Update.
        /// </summary>
        private float pressedTimer_ = 0f;
        /// <summary>
        /// True only between OnDrag and OnEndDrag. It keeps a drag release from also counting as a
        /// pointer click.
        /// </summary>
        private bool isDrag_ = false;
        private bool isOnClicked_ = false;
        private bool isOnPointerClicked_ = false;
        /// <summary>
        /// Set while a HostBySync page-registration coroutine runs, so Update never starts a second
        /// one before the callback clears it.
        /// </summary>
        private bool isWaitPageRegist_ = false;

        /// <summary>
        /// Assigned only in SetupUI's HostBySync case. The sync branches of paging and close
        /// dereference it, so those branches depend on that case having run.
        /// </summary>
        private  ShareContentPagingUI shareContentPagingUi_;

        /// <summary>
        /// Taken from the PopupManager object at Initialize. When it is null, GetScaleFactor falls
        /// back to 1.
        /// </summary>
        private CanvasScaler canvasScaler_;
        
        /// <summary>
        /// Screen size last seen by Update. A difference from the current size triggers pointer
        /// re-placement.
        /// </summary>
        private int prevScreenWidth_ = 0;
        private int prevScreenHeight_ = 0;
        /// <summary>
        /// Makes the next Update recompute the pointer position. It is set at the end of Initialize
        /// and one frame after any screen-size change.
        /// </summary>
        private bool screenSizeChangeUpdateFlag_ = false;
        #endregion //フィールド

        //====================================================================
        // メソッド
        //====================================================================
        #region ----パブリックメソッド----
        /// <summary>
        /// 初期化する
        /// ※ ui表示後に「一回」のみ呼び出します。
        /// ※ PDF表示後に毎回呼びだす場合、SetPDFImageを使ってください。
        /// </summary>
        /// <param name="pdfParam">PDFファイル情報</param>
        /// <param name="screenParam">PDF表示用パラメータ</param>
        /// <param name="closeAction">外部から追加する閉じる処理。nullのとき、外部影響なしに閉じます。</param>
        /// <returns></returns>
        public void Initialize(uiType uiType, PdfParam pdfParam, ScreenParam screenParam, RayPointerParam rayPointerParam, Action closeAction = null)
        {
            // The canvas scaler is read from the popup manager's object, on the assumption that
            // the viewer's canvas is scaled the same way.
            canvasScaler_ = PopupManager.Instance.GetComponent<CanvasScaler>();
            
            prevScreenWidth_ = Screen.width;
            prevScreenHeight_ = Screen.height;
            
            // Clears input and timer state left by an earlier session, so no pending send or click
            // fires against the new page.
            isDrag_ = false;
            isOnClicked_ = false;
            isOnPointerClicked_ = false;
            isWaitPageRegist_ = false;
            pressedTimer_ = 0.0f;
            createSpriteList_ = new List<Sprite>();
            createTexture2DList_ = new List<Texture2D>();
            curWatchPdfParam_ = pdfParam;
            curScreenParam_ = screenParam;
            curMouseInputParam_ = new MouseInputParam();
            curRayPointerParam_ = rayPointerParam;
            parentCloseAction_ = closeAction;
            curUiType_ = uiType;

            // SetupUI reads curWatchPdfParam_ and curScreenParam_, so both must be assigned above
            // before this call.
            SetupUI(curUiType_);
            // Places the pointer once now. The flag set at the end repeats this on the next
            // Update.
            RayPointerPosUpdate(curRayPointerParam_.position);

            SetPDFImage(curWatchPdfParam_, curScreenParam_);

            screenSizeChangeUpdateFlag_ = true;
        }

        /// <summary>
        /// UIの初期設定
        /// </summary>
        public void SetupUI(uiType uiType)
        {
            //コールバック初期化
            callbackerClose_.Callback = OnClickedClose;
            // Assigning (not adding) the callbacks means repeated SetupUI calls replace the
            // handlers rather than stacking them.
            callbackerPrev_.Callback = OnClickedPrev;
            callbackerNext_.Callback = OnClickedNext;
            callbackerReset_.Callback = OnClickReset;
            callbackerScalePlus_.Callback = OnClickedScalePlus;
            callbackerScaleMinus_.Callback = OnClickedScaleMinus;
            callbackerShareStart_.Callback = OnClickedShareStart;
            callbackerShareStop_.Callback = OnClickedShareStop;
            callbackerDownload_.Callback = OnClickedDownload;

            // The download button is shown only when this bank's PDF allows saving and the app is
            // not running under cloud gaming.
            if(SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfEmbededList[curWatchPdfParam_.bankId].isSaveOK_ && !AppConfig.IsCloudGaming)
            {
                this.callbackerDownload_.gameObject.SetActive(true);
            }
            else
            {
                this.callbackerDownload_.gameObject.SetActive(false);
            }

            string baseText;

            // Each case only activates or deactivates the objects it names. Nothing else is
            // restored, so calling this again with another type keeps earlier visibility changes.
            switch (uiType)
            {
                // The Host case keeps the share buttons and hides only reset. Every other listed
                // type except HostBySync also hides reset.
                case uiType.Host:
                    plauerMenu_.SetActive(true);
                    callbackerReset_.gameObject.SetActive(false);
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                    maxPageText.text = curWatchPdfParam_.document.GetPageCount().ToString();
                    eventTrriggerArea_.raycastTarget = true;
                    break;
                case uiType.General:
                    plauerMenu_.SetActive(true);
                    callbackerShareStart_.gameObject.SetActive(false);
                    callbackerShareStop_.gameObject.SetActive(false);
                    callbackerReset_.gameObject.SetActive(false);
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                    maxPageText.text = curWatchPdfParam_.document.GetPageCount().ToString();
                    eventTrriggerArea_.raycastTarget = true;
                    break;
                // Shows the shared frame and title first. Who sees the controls depends on whether
                // this client is the share host.
                case uiType.Sharing:
                    shareFrame_.SetActive(true);
                    shareTitle_.SetActive(true);
                    callbackerReset_.gameObject.SetActive(false);
                    if (SingletonMonoBehaviour<ShareContentManager>.Instance.IsShareHostByMySelf())
                    {
                        plauerMenu_.SetActive(true);
                        callbackerShareStart_.gameObject.SetActive(false);
                        callbackerShareStop_.gameObject.SetActive(false);
                        curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                        maxPageText.text = curWatchPdfParam_.document.GetPageCount().ToString();
                        eventTrriggerArea_.raycastTarget = true;
                    }
                    else
                    {
                        // Viewers of someone else's share get no menu and no touch area
                        // (raycastTarget false), so they cannot drag, zoom or click. The title is
                        // a localized format string filled with the host's name.
                        plauerMenu_.SetActive(false);
                        string hostName = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(SingletonMonoBehaviour<ShareContentManager>.Instance.hostUUID).name;
                        shareTitleText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_6");
                        shareTitleText_.text = string.Format(shareTitleText_.text, hostName);
                        eventTrriggerArea_.raycastTarget = false;
                    }
                    break;
                case uiType.HostBySync:
                    plauerMenu_.SetActive(true);
                    callbackerShareStart_.gameObject.SetActive(false);
                    callbackerShareStop_.gameObject.SetActive(false);
                    // The paging UI reference is cached here for the sync paging and close
                    // branches.
                    shareContentPagingUi_ = SingletonMonoBehaviour<ShareContentManager>.Instance.shareContentPagingUI;
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                    maxPageText.text = curWatchPdfParam_.document.GetPageCount().ToString();
                    eventTrriggerArea_.raycastTarget = true;
                    break;
                // Sync participants other than the host lose the paging buttons and the page
                // labels are left as they are, while zoom and drag stay available.
                case uiType.GeneralBySync:
                    plauerMenu_.SetActive(true);
                    callbackerShareStart_.gameObject.SetActive(false);
                    callbackerShareStop_.gameObject.SetActive(false);
                    callbackerReset_.gameObject.SetActive(false);
                    pagingButtonArea_.SetActive(false);
                    eventTrriggerArea_.raycastTarget = true;
                    break;
                default:
                    break;
            }
            // Scale is shown as a percentage through a localized format. For example, 1.0 becomes
            // "100".
            baseText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_7");
            curScaleText.text = string.Format(baseText, (curScreenParam_.scale * 100.0f).ToString());
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public void Update()
        {
            // Input debounce. Once targetTimer_ seconds pass after the most recent change, the
            // current state is sent exactly once.
            if (isOnClicked_)
            {
                pressedTimer_ += Time.deltaTime;
                if ((pressedTimer_ > targetTimer_) && isOnClicked_)
                {
                    isOnClicked_ = false;
                    pressedTimer_ = 0f;
                    // During a normal share, every participant type except HostBySync pushes its
                    // page, view and pointer through SendParamPDFContent.
                    if ((SingletonMonoBehaviour<ShareContentManager>.Instance.IsSharing()) && (curUiType_ != uiType.HostBySync))
                    {
                        SingletonMonoBehaviour<ShareContentManager>.Instance.SendParamPDFContent(curWatchPdfParam_, curScreenParam_, curRayPointerParam_, () =>
                        {
                        });
                    }
                    else if (curUiType_ == uiType.HostBySync && !isWaitPageRegist_)
                    {
                        // The sync host registers the page with a coroutine instead. While one is
                        // running, a timeout that comes due still clears isOnClicked_ but starts
                        // nothing, so that change is not registered.
                        isWaitPageRegist_ = true;
                        StartCoroutine(SingletonMonoBehaviour<ShareContentManager>.Instance.PdfSyncPageRegist(curWatchPdfParam_, curScreenParam_, (() =>
                        {
                            isWaitPageRegist_ = false;
                        })));
                    }
                }
            }

            // Runs one frame after a size change is detected. This gives layout a frame to update
            // before the pointer is mapped back from its normalized position.
            if (screenSizeChangeUpdateFlag_)
            {
                screenSizeChangeUpdateFlag_ = false;
                if (curRayPointerParam_ != null)
                {
                    // RayPointerPosUpdate also reactivates the pointer object hidden below. After
                    // a resize the pointer therefore reappears, even when it was at the cleared
                    // default position.
                    RayPointerPosUpdate(curRayPointerParam_.position);
                }
            }

            // The pointer is hidden on the frame the resize is detected and redrawn on the next
            // frame through the flag.
            if (prevScreenWidth_ != Screen.width || prevScreenHeight_ != Screen.height)
            {
                prevScreenWidth_ = Screen.width;
                prevScreenHeight_ = Screen.height;
                screenSizeChangeUpdateFlag_ = true;
                
                rayPointerRectTransform_.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 閉じるボタンを押したとき
        /// </summary>
        public void OnClickedClose()
        {
            // Only the host closing their own running share gets the three-way choice: stop
            // sharing, dismiss the popup, or close while leaving the share running.
            if ((SingletonMonoBehaviour<ShareContentManager>.Instance.IsSharing())
              && (SingletonMonoBehaviour<ShareContentManager>.Instance.IsShareHostByMySelf())
              && (curUiType_ == uiType.Sharing))
            {
                string shareCloseTitleText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_1");
                string shareCloseMessageText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_2");
                string yesText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_4");
                string noText = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel");
                string cancelText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_3");

                Common3ButtonPopup commonPopup = (Common3ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_3Button2", true);

                commonPopup.Initialize(shareCloseTitleText, shareCloseMessageText
                    , new Common3ButtonPopup.Param(yesText, new Action(() =>
                    {
                        commonPopup.Close(() =>
                        {
                            // Stopping goes through OnClickedShareStop, which opens its own
                            // confirmation and calls the close action only if confirmed.
                            OnClickedShareStop();
                        });
                    }), false)
                    , new Common3ButtonPopup.Param(noText, new Action(() =>
                    {
                    })
                    , true)
                    , new Common3ButtonPopup.Param(cancelText, new Action(() =>
                    {
                        commonPopup.Close(() =>
                        {
                            if (parentCloseAction_ != null)
                            {
                                parentCloseAction_();
                            }
                        });
                    }), false, "se_common_cancel"));
            }
            else if (curUiType_ == uiType.HostBySync)
            {
                // Closing from a sync-hosted view offers closing the viewer and hiding the paging
                // UI, cancelling, or returning to the paging UI.
                string pagingtitleText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_1");
                string pagingMessageText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_5");
                string closeText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_4");
                string cancelText = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel");
                string returnText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_22");

                Common3ButtonPopup commonPopup = (Common3ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_3Button2", true);

                commonPopup.Initialize(pagingtitleText, pagingMessageText
                    , new Common3ButtonPopup.Param(closeText, new Action(() =>
                    {
                      //commonPopup.Close()の後に処理で落ちるので待機させる
                      commonPopup.Close(() =>
                      {
                          // Hides the sync paging controls before closing, so they do not stay on
                          // screen after the viewer is gone.
                          shareContentPagingUi_.SetDispPagingUi(false);

                          if (parentCloseAction_ != null)
                          {
                              parentCloseAction_();
                          }
                      });
                    }), false)
                    , new Common3ButtonPopup.Param(cancelText, new Action(() =>
                    {
                    })
                    , true)
                    , new Common3ButtonPopup.Param(returnText, new Action(() =>
                    {
                      //commonPopup.Close()の後に処理で落ちるので待機させる
                      commonPopup.Close(() =>
                      {
                          // The paging UI is rebuilt from the manager's current content parameter
                          // before it is shown again. The null-conditional only covers a missing
                          // manager instance.
                          ShareContentManager.ContentParam curParam = SingletonMonoBehaviour<ShareContentManager>.Instance
                              ?.curContentParam;
                          shareContentPagingUi_.Initialize(curParam);
                          shareContentPagingUi_.SetDispPagingUi(true);

                          if (parentCloseAction_ != null)
                          {
                              parentCloseAction_();
                          }
                      });
                    }), false, "se_common_cancel"));
            }
            else
            {
                // Any other type, and sharing states where this client is not the host, close
                // immediately without confirmation.
                if (parentCloseAction_ != null)
                {
                    parentCloseAction_();
                }
            }
        }

        /// <summary>
        /// 前ページへ
        /// </summary>
        public void OnClickedPrev()
        {
            // Each page turn resets zoom, offset and pointer before rendering, so a new page
            // always opens at scale 1 and centred.
            if (curWatchPdfParam_.document == null) return;
            ResetScreenParam();
            ResetRayPointerParam();
            // Stepping back wraps from the first page to the last: at pageId 0, count − (0 + 1)
            // gives count − 1. Example: with 5 pages, page index 0 goes to 4.
            if (curWatchPdfParam_.pageId > 0)
            {
                curWatchPdfParam_.pageId -= 1;
                if (curUiType_ != uiType.HostBySync && curUiType_ != uiType.GeneralBySync)
                {
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                }
                else // 同期共有時ページ設定
                {
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                    // In sync modes the shared paging UI's page label is kept equal to this
                    // viewer's.
                    shareContentPagingUi_.SetCurPageText = (curWatchPdfParam_.pageId + 1).ToString();
                }

                SetPDFImage(curWatchPdfParam_, curScreenParam_);
            }
            else
            {
                // A one-page document fails this test, so the page is neither changed nor
                // re-rendered, although the view reset above still applies.
                if (curWatchPdfParam_.pageId < (curWatchPdfParam_.document.GetPageCount() - 1))
                {
                    curWatchPdfParam_.pageId = (curWatchPdfParam_.document.GetPageCount() - (curWatchPdfParam_.pageId + 1));
                    if (curUiType_ != uiType.HostBySync && curUiType_ != uiType.GeneralBySync)
                    {
                        curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                    }
                    else // 同期共有時ページ設定
                    {
                        curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                        shareContentPagingUi_.SetCurPageText = (curWatchPdfParam_.pageId + 1).ToString();
                    }
                    SetPDFImage(curWatchPdfParam_, curScreenParam_);
                }
            }
            
            // Arms Update's delayed send even when the page did not change, so the reset view is
            // still shared.
            isOnClicked_ = true;
            pressedTimer_ = 0f;
        }

        /// <summary>
        /// 次ページへボタンを押したとき
        /// </summary>
        public void OnClickedNext()
        {
            if (curWatchPdfParam_.document == null) return;
            ResetScreenParam();
            ResetRayPointerParam();
            // Stepping forward wraps from the last page to the first: pageId − (count − 1) is 0
            // when pageId is count − 1. Example: with 5 pages, index 4 goes to 0.
            if (curWatchPdfParam_.pageId < (curWatchPdfParam_.document.GetPageCount() - 1))
            {
                curWatchPdfParam_.pageId += 1;
                if (curUiType_ != uiType.HostBySync && curUiType_ != uiType.GeneralBySync)
                {
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                }
                else // 同期共有時ページ設定
                {
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                    shareContentPagingUi_.SetCurPageText = (curWatchPdfParam_.pageId + 1).ToString();
                }
                SetPDFImage(curWatchPdfParam_, curScreenParam_);
            }
            else if (curWatchPdfParam_.pageId >= (curWatchPdfParam_.document.GetPageCount() - 1))
            {
                // With a one-page document this keeps pageId at 0 and re-renders the same page.
                curWatchPdfParam_.pageId = (curWatchPdfParam_.pageId - (curWatchPdfParam_.document.GetPageCount() - 1));
                if (curUiType_ != uiType.HostBySync && curUiType_ != uiType.GeneralBySync)
                {
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                }
                else // 同期共有時ページ設定
                {
                    curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                    shareContentPagingUi_.SetCurPageText = (curWatchPdfParam_.pageId + 1).ToString();
                }
                SetPDFImage(curWatchPdfParam_, curScreenParam_);
            }
            isOnClicked_ = true;
            pressedTimer_ = 0f;
        }

        /// <summary>
        /// リセットボタンを押したとき
        /// </summary>
        public void OnClickReset()
        {
            // The coroutine runs on this component, so Unity stops it if the viewer is destroyed
            // or deactivated before it finishes.
            StartCoroutine(SingletonMonoBehaviour<ShareContentManager>.Instance.PdfSyncPageReset());
        }

        /// <summary>
        /// +ボタンを押したとき
        /// </summary>
        public void OnClickedScalePlus()
        {
            // IndexOf uses exact float equality. If the current scale is not in the list it
            // returns −1, and + then jumps to the first entry. Example: list [0.5, 1, 1.5] with
            // scale 1 gives index 1, and + makes it 1.5.
            var nowIndex = scaleValueList.IndexOf(curScreenParam_.scale);
            if (nowIndex < (scaleValueList.Count - 1))
            {
                curScreenParam_.scale = scaleValueList[(nowIndex + 1)];
                screen_.rectTransform.localScale = new Vector3(curScreenParam_.scale, curScreenParam_.scale, 1f);
                var baseText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_7");
                curScaleText.text = string.Format(baseText, (curScreenParam_.scale * 100.0f).ToString());
            }
            else
            {
                //何もしない
            }
            // The pointer is cleared on every zoom attempt, even at the top step where the scale
            // does not change, because its normalized position depends on the displayed image
            // width.
            ResetRayPointerParam();
            isOnClicked_ = true;
            pressedTimer_ = 0f;
        }

        /// <summary>
        /// －ボタンを押したとき。パラメータをSystemへ送信します。
        /// </summary>
        public void OnClickedScaleMinus()
        {
            // − only steps when the index is above 0. A scale missing from the list (index −1) or
            // already at the first entry stays unchanged.
            var nowIndex = scaleValueList.IndexOf(curScreenParam_.scale);
            if (nowIndex > 0)
            {
                curScreenParam_.scale = scaleValueList[(nowIndex - 1)];
                screen_.rectTransform.localScale = new Vector3(curScreenParam_.scale, curScreenParam_.scale, 1f);
                var baseText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_7");
                curScaleText.text = string.Format(baseText, (curScreenParam_.scale * 100.0f).ToString());
            }
            else
            {
                //何もしない
            }
            ResetRayPointerParam();
            isOnClicked_ = true;
            pressedTimer_ = 0f;
        }

        /// <summary>
        /// 共有ボタンを押したとき
        /// </summary>
        public void OnClickedShareStart()
        {
            // A first confirmation popup. Nothing is sent unless its confirm button is pressed.
            var commonParam = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button",
                true);
            commonParam.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_8"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_9"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_10"), new Action(() =>
                {
                    // Local user ID, current share host and shared content name, read when confirm
                    // is pressed rather than when the popup opens.
                    string myuUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                    string hostUuid = SingletonMonoBehaviour<ShareContentManager>.Instance.hostUUID;
                    string contentsName = SingletonMonoBehaviour<ShareContentManager>.Instance.curSharedPdfGimmickName;
                    ulong roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;

                    // The request body for the server-side share stop is built up front and reused
                    // in both branches that must end an existing share first.
                    BaseRequestData reqData = GimmickContentSharePdfStatusContainer.GetRequestData(System.Convert.ToInt32(roomId), contentsName);

                    // No host means no share is running, so sharing starts directly.
                    if (string.IsNullOrWhiteSpace(hostUuid))
                    {
                        SingletonMonoBehaviour<ShareContentManager>.Instance.SendStartSharePDFContent(myuUuid, curWatchPdfParam_, curScreenParam_, curRayPointerParam_, () =>
                        {
                            // On success the viewer switches to Sharing without rerunning SetupUI,
                            // so only these three objects change visibility.
                            curUiType_ = uiType.Sharing;
                            callbackerShareStart_.gameObject.SetActive(false);
                            shareFrame_.SetActive(true);
                            shareTitle_.SetActive(true);
                        });
                    }
                    else if(!string.IsNullOrWhiteSpace(hostUuid) && SingletonMonoBehaviour<ShareContentManager>.Instance.hostUUID == myuUuid) 
                    {
                        // If this user already hosts a share, that share is stopped on the server
                        // before a new one starts. The new share starts only if the response
                        // result is "OK"; any other result leaves the state unchanged.
                        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentSharePdfStopContainer.URL, WebRequestManager.ReceiveType.Json, (WWWForm)reqData,
                            () =>
                            {
                                GimmickContentSharePdfStopResponse res = GimmickContentSharePdfStopContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                if (res.__bas.result == "OK")
                                {
                                    if (SingletonMonoBehaviour<ShareContentManager>.Instance.shareRestartInfo)
                                    {
                                        // Closes the manager's restart-info object, if present,
                                        // before starting again.
                                        SingletonMonoBehaviour<ShareContentManager>.Instance.shareRestartInfo.Close();
                                    }
                                    SingletonMonoBehaviour<ShareContentManager>.Instance.SendStartSharePDFContent(myuUuid, curWatchPdfParam_, curScreenParam_, curRayPointerParam_, () =>
                                    {
                                        curUiType_ = uiType.Sharing;
                                        callbackerShareStart_.gameObject.SetActive(false);
                                        shareFrame_.SetActive(true);
                                        shareTitle_.SetActive(true);
                                    });

                                }
                            }
                            );
                    }
                    else if (!string.IsNullOrWhiteSpace(hostUuid) && SingletonMonoBehaviour<ShareContentManager>.Instance.hostUUID != myuUuid)
                    {
                        //主催者以外の人が共有しようとしたとき
                        var commonParamSub = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true);
                        // When another user hosts the share, a second confirmation is required
                        // before their share is stopped and replaced.
                        commonParamSub.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_11"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_12"),
                        new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_13"), new Action(() =>
                        {

                            // The same stop-then-start sequence as the self-hosted branch, behind
                            // the extra confirmation.
                            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentSharePdfStopContainer.URL, WebRequestManager.ReceiveType.Json, (WWWForm)reqData,
                              () =>
                              {
                                  GimmickContentSharePdfStopResponse res = GimmickContentSharePdfStopContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                  if (res.__bas.result == "OK")
                                  {
                                      if (SingletonMonoBehaviour<ShareContentManager>.Instance.shareRestartInfo)
                                      {
                                          SingletonMonoBehaviour<ShareContentManager>.Instance.shareRestartInfo.Close();
                                      }
                                      SingletonMonoBehaviour<ShareContentManager>.Instance.SendStartSharePDFContent(myuUuid, curWatchPdfParam_, curScreenParam_, curRayPointerParam_, () =>
                                      {
                                          curUiType_ = uiType.Sharing;
                                          callbackerShareStart_.gameObject.SetActive(false);
                                          shareFrame_.SetActive(true);
                                          shareTitle_.SetActive(true);
                                      });

                                  }
                              }
                              );
                        }), true, ""), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, ""), 2000);
                    }
                }), true, ""), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, ""), 2000);
        }

        /// <summary>
        /// 共有終了ボタンを押したとき
        /// </summary>
        public void OnClickedShareStop()
        {
            // Stopping always asks for confirmation. Cancel passes a null action, so it only
            // dismisses the popup.
            var commonParamSub = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true);
            commonParamSub.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_14"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_15"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_16"), new Action(() =>
                {
                    // The stop is sent before the close action runs. The viewer closes whether or
                    // not the stop has finished.
                    SingletonMonoBehaviour<ShareContentManager>.Instance.SendStopSharePDFContent();
                    if (parentCloseAction_ != null)
                    {
                        parentCloseAction_();
                    }
                }), true, ""), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, ""), 2000);
        }

        /// <summary>
        /// ダウンロードボタンを押したとき
        /// </summary>
        public void OnClickedDownload()
        {
            // Under cloud gaming the download is replaced by a call to the title UI's Disabled,
            // even though SetupUI already hides the button.
            if (AppConfig.IsCloudGaming)
            {
                Ui.Title.TitleUi.Disabled();
                return;
            }
            // The file name offered comes from the display's override name for this bank's local
            // index, so the saved name follows that override rather than the document object.
            string contentsName = SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName;
            IW_PDFDisplay  pdf =  SingletonMonoBehaviour<ShareContentManager>.Instance.GetTargetPDFDisplay(contentsName);

            int idx = pdf.BankIndexToLocalIndex(curWatchPdfParam_.bankId);
            string fileName = System.IO.Path.GetFileName(pdf.GetOverrideName(idx));
            // The save panel takes the extension without its dot. Example: "a.pdf" gives "pdf".
            string ex = System.IO.Path.GetExtension(pdf.GetOverrideName(idx))?.Replace(".", "");
            string selectPath = "";
            // ファイル選択
            if ((Application.platform == RuntimePlatform.WindowsEditor) || (Application.platform == RuntimePlatform.OSXEditor))
            {
                // The default folder is the project data folder in the editor and the user's
                // Downloads folder in standalone builds. On any other platform it stays empty.
                selectPath = Application.dataPath;
            }
            else if ((Application.platform == RuntimePlatform.WindowsPlayer) || (Application.platform == RuntimePlatform.OSXPlayer))
            {
                // Backslashes are converted so that Windows profile paths use forward slashes like
                // the rest of the path.
                selectPath = (System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "/Downloads").Replace("\\", "/");
            }
            SFB.StandaloneFileBrowser.SaveFilePanelAsync(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_17"), selectPath, fileName, ex,
                (string path) =>
                {
                    // The save runs as a coroutine on this component, started from the dialog
                    // callback.
                    StartCoroutine(PDFDownloadCol(path));
                });
        }

        /// <summary>
        /// ドラッグ開始時の処理
        /// </summary>
        public void OnBeginDrag()
        {
            // Records the starting point so the first OnDrag measures movement from where the
            // press began.
            curMouseInputParam_.lastPosition = Input.mousePosition;
        }

        /// <summary>
        /// ドラッグ中の処理
        /// </summary>
        public void OnDrag()
        {
            // With no rendered page there is nothing to move, so drags are ignored.
            if (screen_.sprite == null) return;

            curMouseInputParam_.curPosition = Input.mousePosition;
            float dragX = (curMouseInputParam_.curPosition.x - curMouseInputParam_.lastPosition.x);
            float dragY = (curMouseInputParam_.curPosition.y - curMouseInputParam_.lastPosition.y);
            // The pixel movement is divided by the screen size to keep position in screen
            // fractions. Example: 96 pixels on a 1920-pixel-wide screen adds 0.05 to x.
            dragX /= Screen.width;
            dragY /= Screen.height;
            curScreenParam_.position.x += dragX;
            curScreenParam_.position.y += dragY;

            // The last position moves forward on each call, so each OnDrag applies only the
            // movement since the previous frame.
            curMouseInputParam_.lastPosition = curMouseInputParam_.curPosition;
            screen_.rectTransform.localPosition = ScreenPosition(curScreenParam_.position);
            isDrag_ = true;
        }

        /// <summary>
        /// ドラッグ終了時の処理。ドラッグ中ブール
        /// </summary>
        public void OnEndDrag()
        {
            // Ending a drag counts as a change and arms Update's delayed send of the new offset.
            isDrag_ = false;
            isOnClicked_ = true;
            pressedTimer_ = 0f;
        }

        /// <summary>
        /// 押下終了時の処理
        /// </summary>
        public void OnPointerClick()
        {
            // Only the host of a running share can place a pointer, and a click that ends a drag
            // is ignored.
            if (isDrag_) return;
            if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsSharing()) return;
            if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsShareHostByMySelf()) return;
            curMouseInputParam_.lastPosition = Input.mousePosition;
            // The first click starts a wait of targetTimer_. A second click inside that window
            // takes the else branch, clears the flag the coroutine polls and so cancels it: a
            // single click places the pointer, a double click hides it.
            if (isOnPointerClicked_ == false)
            {
                isOnPointerClicked_ = true;
                
                StartCoroutine(ClickIntervalTime(() =>
                {
                    // Converts the clicked point into pointer space: the offset from the image
                    // centre divided by the displayed image width. Example: centre x 960, click x
                    // 1060, width 1000 gives x = −0.1.
                    Vector2 viewImagePos = new Vector2(
                        screen_.transform.position.x - curMouseInputParam_.lastPosition.x,
                        screen_.transform.position.y - curMouseInputParam_.lastPosition.y);
                    viewImagePos /= GetViewImageWidth();

                    RayPointerPosUpdate(viewImagePos);
                    isOnClicked_ = true;
                    pressedTimer_ = 0f;
                }));
            }
            else
            {
                // Clears the pointer to its off-screen default and arms a send, so other
                // participants also see it removed.
                curRayPointerParam_.position = RayPointerParam.POINTER_DEFAULT_POSITION_;
                rayPointerRectTransform_.anchoredPosition = new Vector3(curRayPointerParam_.position.x, curRayPointerParam_.position.y, 0);
                rayPointerRectTransform_.gameObject.SetActive(false);
                isOnClicked_ = true;
                pressedTimer_ = 0f;
                isOnPointerClicked_ = false;
            }
        }
        
        /// <summary>
        /// イベントが発生した座標をレイポインタ描画エリアの座標系に変換します
        /// </summary>
        public Vector2 GetPointerPos(Vector2 pos)
        {
            // Passing a null camera treats the point as a screen-space-overlay point, so the
            // result is correct only for an overlay canvas.
            Vector2 rayPointerDrawAreaPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rayPointerDrawAreaRectTransform_, 
                pos,
                null,
                out rayPointerDrawAreaPos
            );
            return rayPointerDrawAreaPos;
        }

        /// <summary>
        /// レイポインターの位置を更新
        /// pos ポインタを表示する座標。今回の計算では、PDF画面上の表示されたポインタ座標を「正規化（0.0〜1.0）」したものを指定する
        /// </summary>
        /// <param name="pos"></param>
        public void RayPointerPosUpdate(Vector2 pos)
        {
            // The normalized value is stored before conversion, so later resizes can re-place the
            // pointer from it.
            curRayPointerParam_.position = pos;
            rayPointerRectTransform_.gameObject.SetActive(true);

            // Inverse of OnPointerClick's mapping. Continuing its example, −0.1 × 1000 = −100, and
            // 960 − (−100) = 1060 gives back the clicked screen x.
            pos *= GetViewImageWidth();
            pos.x = screen_.transform.position.x - pos.x;
            pos.y = screen_.transform.position.y - pos.y;

            rayPointerRectTransform_.anchoredPosition = GetPointerPos(pos);
        }

        /// <summary>
        /// PDFを表示
        /// </summary>
        /// <param name="pdfParam"></param>
        /// <param name="screenParam">nullのとき、前回の表示パラメータを適用</param>
        public void SetPDFImage(PdfParam pdfParam, ScreenParam screenParam)
        {
            // A null screenParam keeps the current view parameters, so a page can be re-rendered
            // at the existing zoom and offset.
            if (screenParam != null)
            {
                curScreenParam_ = screenParam;
            }
            // The page shown is the viewer's page (a share's page sent to an open viewer moves it there).
            curWatchPdfParam_ = pdfParam;
            // Sets the label from the incoming page so that pages set from outside also update it.
            curPageText.text = (pdfParam.pageId + 1).ToString();
            // The previous page's sprite and texture are destroyed before the new ones are
            // created, so each page swap does not leave textures behind.
            UnloadResources();
            Texture2D tex = MakePDFTexture(pdfParam.document, pdfParam.pageId);
            // The sprite covers the whole texture with its pivot at the bottom-left corner
            // (Vector2.zero).
            var spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            screen_.sprite = spr;
            screen_.rectTransform.localScale = new Vector3(curScreenParam_.scale, curScreenParam_.scale, 1f);
            screen_.rectTransform.localPosition = ScreenPosition(curScreenParam_.position);
            // Tracked so the next UnloadResources call destroys them.
            createSpriteList_.Add(spr);
            createTexture2DList_.Add(tex);
        }

        /// <summary>
        /// PDFをテクスチャに変換
        /// </summary>
        /// <param name="pdfDocument"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        private Texture2D MakePDFTexture(PDFDocument pdfDocument, int page)
        {

            // Renders at a fixed height of 1024 pixels, with the width following the page's aspect
            // ratio.
            Texture2D tex = null;
            // GetPageSize and GetPage receive the page index as given, so range checking is left
            // to the PDF library.
            Vector2 pageSize = pdfDocument.GetPageSize(page);
            
            // The renderer is disposed when the block ends. The returned texture is separate and
            // is owned by the caller's resource lists.
            using (PDFRenderer pdfRenderer = new PDFRenderer())
            {
                // The width is truncated to an int. Example: a 595 × 842 page gives 595 × 1024 /
                // 842 ≈ 723.6, so 723.
                int width = (int)(pageSize.x * 1024f / pageSize.y);
            
                // Render the PDF page into a Unity texture
                tex = pdfRenderer.RenderPageToTexture(pdfDocument.GetPage(page), width, 1024);
                // Adjust some texture settings
                tex.filterMode = FilterMode.Bilinear; // Otherwise it is blurry
                // Anisotropic filtering helps the page stay sharp when the view is zoomed or
                // tilted.
                tex.anisoLevel = 8;
            }

            return tex;
        }

        /// <summary>
        /// リソースをアンロード
        /// </summary>
        public void UnloadResources()
        {
            // Depends on Initialize having created both lists, which are otherwise null.
            foreach (Sprite spr in createSpriteList_)
            {
                Destroy(spr);
            }
            foreach (Texture2D tex in createTexture2DList_)
            {
                Destroy(tex);
            }
            createSpriteList_.Clear();
            createTexture2DList_.Clear();
        }

        #endregion //パブリックメソッド

        #region ----プライベートメソッド----

        /// <summary>
        /// 画面パラメータをリセットします
        /// </summary>
        private void ResetScreenParam()
        {
            // Restores the page to centred at scale 1 and updates the zoom label to match.
            curScreenParam_.position = ScreenParam.SCREEN_DEFAULT_POSITION_;
            screen_.rectTransform.localPosition = ScreenPosition(curScreenParam_.position);
            curScreenParam_.scale = ScreenParam.SCREEN_DEFAULT_SCALE_;

            screen_.rectTransform.localScale = new Vector3(curScreenParam_.scale, curScreenParam_.scale, 1f);
            string baseText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_7");
            curScaleText.text = string.Format(baseText, (curScreenParam_.scale * 100.0f).ToString());
        }

        /// <summary>
        /// レイポインターパラメータをリセットします
        /// </summary>
        private void ResetRayPointerParam()
        {
            // Moves the pointer off-screen and hides it, without arming a send. Callers that need
            // the change shared set isOnClicked_ themselves.
            curRayPointerParam_.position = RayPointerParam.POINTER_DEFAULT_POSITION_;
            rayPointerRectTransform_.anchoredPosition = new Vector3(curRayPointerParam_.position.x, curRayPointerParam_.position.y, 0);
            rayPointerRectTransform_.gameObject.SetActive(false);
        }

        /// <summary>
        /// クリックをシチる
        /// </summary>
        /// <param name="singleAction">したい動き</param>
        /// <returns></returns>
        private IEnumerator ClickIntervalTime(UnityEngine.Events.UnityAction singleAction)
        {
            // Accumulates frame time while waiting for a possible second click. The loop ends
            // without acting as soon as OnPointerClick clears isOnPointerClicked_.
            float times = 0f;
            while(isOnPointerClicked_ == true)
            {
                times += Time.deltaTime;
                // The action runs once times reaches targetTimer_, after the flag is cleared so
                // that the next click starts a fresh wait.
                if (times < targetTimer_)
                {
                    yield return null;
                }
                else
                {
                    // Clearing the flag before invoking means a click landing during the action
                    // starts a new single-click wait.
                    isOnPointerClicked_ = false;
                    singleAction.Invoke();
                    yield break;
                }
            }
        }

        /// <summary>
        /// PDFのダウンロード
        /// 　当処理以外はすべてイベントトリガーをオフにすること
        /// </summary>
        /// <returns></returns>
        private IEnumerator PDFDownloadCol(string path)
        {
            // Waits one second after the save dialog returns before doing anything.
            yield return new WaitForSeconds(1);

            // ダウンロード先選択後に動く
            if (path == "") yield break;
            string fileName = System.IO.Path.GetFileName(path);
            string filePath = System.IO.Path.GetDirectoryName(path);

            // Saves the full-screen PDF when a full-screen display is active, and the current
            // viewer PDF otherwise.
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display != null)
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SaveCurrentFullScreenPDF(fileName, filePath);
            }
            else
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SaveCurrentViewerPDF(fileName, filePath);
            }

            // Waits until no popup is open or the topmost popup is the share content popup, so the
            // completion message is not shown over another popup.
            while (true)
            {
                PopupBase current = PopupManager.Instance.GetPopup();
                if (current == null || current.GetComponent<ShareContentPopup>() != null)
                {
                    break;
                }
                yield return null;
            }

            // ダウンロード完了のポップアップ呼び出し
            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true);
            PopupCommonOk ob = popup.GetComponentInChildren<PopupCommonOk>();
            ob.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_20"),Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_21"));
        }

        /// <summary>
        /// SyncPage通信時パラメータ上書き用メソッド
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <param name="pageScale"></param>
        public void OverridePdfParamToPdfTextureApply(int pageNumber, float pageScale)
        {
            // Applies a page and zoom received from sync. The position offset is kept, and
            // SetPDFImage re-renders the page on the same parameter objects.
            curPageText.text = (pageNumber + 1).ToString();
            curScaleText.text = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_7"), (pageScale * 100.0f).ToString());
            curWatchPdfParam_.pageId = pageNumber;
            curScreenParam_.scale = pageScale;
            SetPDFImage(curWatchPdfParam_, curScreenParam_);
        }

        /// <summary>
        /// 画面スケールを取得
        /// </summary>
        /// <returns></returns>
        private float GetScaleFactor()
        {
            // Without a canvas scaler, or for ConstantPhysicalSize, the factor stays 1.
            float scaleFactor = 1f;
            if (canvasScaler_ != null)
            {
                if (canvasScaler_.uiScaleMode == CanvasScaler.ScaleMode.ConstantPixelSize)
                {
                    scaleFactor = canvasScaler_.scaleFactor;
                }
                else if (canvasScaler_.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
                {
                    // For ScaleWithScreenSize the factor is taken from the screen width over the
                    // parent rect's width. Example: a 2560-pixel screen over a 1920-unit rect
                    // gives about 1.333.
                    RectTransform parentRect = screen_.transform.parent.GetComponent<RectTransform>();
                    scaleFactor = Screen.width / parentRect.rect.width;
                }
            }
            return scaleFactor;
        }
        
        /// <summary>
        /// 画面表示座標を算出
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private Vector2 ScreenPosition(Vector2 position)
        {
            // Turns the stored fractions into pixels, then into canvas units. Example: x 0.1 on a
            // 1920-pixel screen with factor 1.5 gives 192 / 1.5 = 128.
            position.x *= Screen.width;
            position.y *= Screen.height;
            
            // スケールが変更されている場合は値を補正する
            float scaleFactor = GetScaleFactor();
            return position / scaleFactor;
        }
        
        /// <summary>
        /// 表示し絵の座標算出に使用する画像サイズ
        /// </summary>
        /// <returns></returns>
        private float GetViewImageWidth()
        {
            // Estimates the on-screen pixel width of the page inside screen_, including zoom and
            // canvas scale. Both pointer mappings divide or multiply by this value.
            float scaleFactor = GetScaleFactor();
            RectTransform screenRect = screen_.transform.GetComponent<RectTransform>();
            float imageAspect = screen_.preferredWidth / screen_.preferredHeight;
            float screenAspect = screenRect.rect.width / screenRect.rect.height;
            
            float viewImageWidth = 0;
            // A page narrower in aspect than the rect is limited by height, so its width is height
            // × aspect. Example: rect 1600 × 900, A4 portrait aspect 0.707, scale 1 and factor 1
            // give about 636.
            if (imageAspect < screenAspect)
            {
                viewImageWidth = screenRect.rect.height * screen_.transform.localScale.y * scaleFactor * imageAspect;
            }
            else
            {
                // Otherwise the page fills the rect's width, scaled by zoom and the canvas factor.
                viewImageWidth = screenRect.rect.width * screen_.transform.localScale.x * scaleFactor;
            }
            return viewImageWidth;
        }
        
        #endregion //プライベートメソッド

    }
}

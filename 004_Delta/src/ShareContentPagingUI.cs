/*
 * Drives the page controls for a shared PDF view. The previous and next buttons change
 * pdfParam.pageId on the current content parameter, wrapping around at both ends, and update the
 * page label. Clicks are debounced in Update: once 0.3 seconds pass without another click, a host
 * in HostBySync mode registers the page through ShareContentManager.PdfSyncPageRegist, with at
 * most one registration running at a time. Initialize may be called again with new content, but
 * callbacks are wired only on the first call.
 */
using UnityEngine;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Core.Utility;
using Delta.Ui.Common;

public class ShareContentPagingUI : MonoBehaviour
{
    [SerializeField]
    private GameObject parentObj_ = null;
    [SerializeField]
    private UiColliderCallbacker callbackerPrev_ = null;
    [SerializeField]
    private UiColliderCallbacker callbackerNext_ = null;
    [SerializeField]
    private UiColliderCallbacker callbackerReturn_ = null;
    [SerializeField]
    private UnityEngine.UI.Text curPageText = null;
    [SerializeField]
    private UnityEngine.UI.Text maxPageText = null;

    /// <summary>
    /// Write-only shortcut for setting the current page label from outside.
    /// </summary>
    public string SetCurPageText
    {
        set
        {
            curPageText.text = value;
        }
    }

    /// <summary>
    /// Counts seconds since the last page click while isOnClicked_ is set.
    /// </summary>
    private float pressedTimer_ = 0f;
    private bool isOnClicked_ = false;

    private float targetTimer_ = 0.3f; // タイマー0.3秒
    /// <summary>
    /// True while a page registration coroutine is in flight; it is cleared by that coroutine's
    /// completion callback.
    /// </summary>
    private bool isWaitPageRegist_ = false;

    private bool isInitialized = false;

    private ShareContentManager.ContentParam curContentParam = null;

    public void Initialize(ShareContentManager.ContentParam contentParam)
    {
        // ContentParam is a reference type, so page changes made here are seen by anyone holding
        // the same object.
        curContentParam = contentParam;
        if(!isInitialized)
        {
            //前ページ・次ページボタンのシェア状態と、中止ボタンの対象を同期するためにボタンの情報を登録
            callbackerPrev_.Callback = OnClickPrevAction;
            callbackerNext_.Callback = OnClickNextAction;
            callbackerReturn_.Callback = OnClickReturnViewer;
            isInitialized = true;
        }

        //テキスト表示の更新
        curPageText.text = (curContentParam.pdfParam.pageId + 1).ToString();
        // pageId is zero-based, so the label shows pageId+1; the total comes from the document's
        // page count.
        maxPageText.text = curContentParam.pdfParam.document.GetPageCount().ToString();
    }

    public void Update()
    {
        if (isOnClicked_)
        {
            pressedTimer_ += Time.deltaTime;

            // Each click resets the timer, so clicks at 0 s and 0.2 s trigger one sync about 0.5 s
            // after the first.
            if (pressedTimer_ > targetTimer_ && isOnClicked_)
            {
                //シェア主が一定時間クリックイベントが発生しなかったら同期信号を送信する
                if((curContentParam.uiType == PdfContentViewer.uiType.HostBySync) && (!isWaitPageRegist_))
                {
                    // If a registration is still pending, this burst is not sent, but the flags
                    // below are cleared anyway. The coroutine runs on this component, so it stops
                    // if this object is destroyed or deactivated.
                    isWaitPageRegist_ = true;
                    StartCoroutine(SingletonMonoBehaviour<ShareContentManager>.Instance.PdfSyncPageRegist(curContentParam.pdfParam, curContentParam.screenParam, () => {
                        isWaitPageRegist_ = false;
                    }));
                }
                isOnClicked_ = false;
                pressedTimer_ = 0f;
            }
        }
    }

    public void OnClickPrevAction()
    {
        // At page 0 with more than one page, the else branch jumps to the last page: with 5 pages,
        // 5 - (0+1) gives 4. A single-page document keeps its page but still starts the sync
        // timer.
        if (curContentParam.pdfParam.pageId > 0)
        {
            //通常のページめくり
            curContentParam.pdfParam.pageId--;
            curPageText.text = (curContentParam.pdfParam.pageId + 1).ToString();
        }
        else if (curContentParam.pdfParam.pageId < curContentParam.pdfParam.document.GetPageCount() - 1)
        {
            //最後に表示していたページと最後のページまでの間は逆ページめくりする
            curContentParam.pdfParam.pageId = (curContentParam.pdfParam.document.GetPageCount() - (curContentParam.pdfParam.pageId + 1));
            curPageText.text = (curContentParam.pdfParam.pageId + 1).ToString();
        }


        isOnClicked_ = true;
        pressedTimer_ = 0;
    }

    public void OnClickNextAction()
    {
        // From the last page, the else branch returns to page 0: with 5 pages, 4 - (5-1) gives 0.
        // Its condition is the exact opposite of this one, so one of the two branches always runs.
        if (curContentParam.pdfParam.pageId < curContentParam.pdfParam.document.GetPageCount() - 1)
        {
            //通常のページめくり
            curContentParam.pdfParam.pageId++;
            curPageText.text = (curContentParam.pdfParam.pageId + 1).ToString();
        }
        else if (curContentParam.pdfParam.pageId >= curContentParam.pdfParam.document.GetPageCount() - 1)
        {
            //最初のページと、最後に表示していたページの間は正ページめくりする
            curContentParam.pdfParam.pageId = (curContentParam.pdfParam.pageId - (curContentParam.pdfParam.document.GetPageCount() - 1));
            curPageText.text = (curContentParam.pdfParam.pageId + 1).ToString();
        }
        

        isOnClicked_ = true;
        pressedTimer_ = 0;
    }

    /// <summary>
    /// シェアを止める
    /// </summary>
    public void OnClickReturnViewer()
    {
        // Reopens the share content popup with the current parameter and no callback.
        SingletonMonoBehaviour<ShareContentManager>.Instance.CreateShareContentPopup(curContentParam, null);
    }

    public void SetDispPagingUi(bool disp) {
        parentObj_.SetActive(disp);
    }

    public void OnDestroy()
    {
        //ゲームオブジェクト削除したときは非表示にする
        parentObj_.SetActive(false);
    }
}

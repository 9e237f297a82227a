/*
 * Shows one shared content item in a popup. It turns on that item's child object from contentList_
 * and initializes the matching viewer from a ShareContentManager.ContentParam. Initialize stores
 * the parameters and close callback, builds the UI, and registers ShareContentClose as an exit
 * process on HandControllerBase, so leaving also closes the popup. While the popup is up, the key
 * "ShareContentsPopup" sits in MoveController's EnableControlStacker; ShareContentClose and
 * OnDestroy both remove it. Closing runs a per-type cleanup through Close and then calls the
 * caller's callback.
 */
using System.Collections.Generic;
using UnityEngine;

using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Device;
using Delta.Core.Language;
using Delta.VtClient.Gimmick;
using Delta.Avatar;

namespace Delta.Ui.GameMenu.ShareContent
{
    public class ShareContentPopup : PopupBase
    {
        /// <summary>
        /// Indexed by content type value minus one: the type with value 1 uses entry 0, so the list
        /// must follow the enum order.
        /// </summary>
        [SerializeField] private List<GameObject> contentList_;
        private ShareContentManager.ContentParam curContentParam_;

        private PdfContentViewer pdfContentViewer_;
        private ImageContentViewer imageContentViewer_;
        private ShareCameraContentViewer shareCameraContentViewer_;
        private PdfBookContentViewer pdfBookContentViewer_;

        public PdfContentViewer PdfContentViewer => pdfContentViewer_;
        public ShareCameraContentViewer ShareCameraContentViewer => shareCameraContentViewer_;

        private System.Action closeActionCallback_;

        /// <summary>
        /// Both fields are set before SetupUI because SetupUI and every close path read them.
        /// </summary>
        public void Initialize(ShareContentManager.ContentParam contentParam, System.Action closeAction)
        {
            curContentParam_ = contentParam;
            closeActionCallback_ = closeAction;
            SetupUI();
            // 退室プロセスにポップアップを閉じるイベント追加
            HandControllerBase.AddExitProcess(ShareContentClose);
        }

        public void SetupUI()
        {
            // 読み込んだ情報からコンテンツを表示
            GameObject obj = contentList_[(int)curContentParam_.contentType -1];
            // Only obj stays active and every other entry is hidden. A content type of value 0, or
            // one past the list length, makes the index above throw before this loop.
            foreach (GameObject conObj in contentList_)
            {
                if (conObj == obj)
                {
                    conObj.SetActive(true);
                    continue;
                }
                conObj.SetActive(false);
            }

            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("ShareContentsPopup");

            // Each viewer gets ShareContentClose as its close action, so closing from inside a
            // viewer and closing on exit share one path. Only the viewer for the current type is
            // fetched; the others stay null.
            switch (curContentParam_.contentType)
            {
                case ShareContentManager.ContentType.Pdf:
                    pdfContentViewer_ = obj.GetComponent<PdfContentViewer>();
                    pdfContentViewer_.Initialize(
                        curContentParam_.uiType, curContentParam_.pdfParam, curContentParam_.screenParam, curContentParam_.rayPointerParam, 
                        ShareContentClose);
                    break;
                case ShareContentManager.ContentType.Image:
                    imageContentViewer_ = obj.GetComponent<ImageContentViewer>();
                    imageContentViewer_.Initialize(curContentParam_.imageParam.image, ShareContentClose);
                    break;
                case ShareContentManager.ContentType.ShareCamera:
                    shareCameraContentViewer_ = obj.GetComponent<ShareCameraContentViewer>();
                    // The watched gimmick name comes from ShareContentManager at setup time, not
                    // from the content parameters.
                    string gimmickName = SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName;
                    shareCameraContentViewer_.Initialize(gimmickName, ShareContentClose);
                    break;
                case ShareContentManager.ContentType.PdfBook:
                    pdfBookContentViewer_ = obj.GetComponent<PdfBookContentViewer>();
                    pdfBookContentViewer_.Initialize(
                        curContentParam_.PdfBookParam, ShareContentClose);
                    break;
            }
        }

        /// <summary>
        /// Removes the control key first, then passes Close a cleanup action chosen by type.
        /// closeActionCallback_ is invoked last for every type, including a type with no case,
        /// where Close is not called.
        /// </summary>
        private void ShareContentClose()
        {
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("ShareContentsPopup");

            switch (curContentParam_.contentType) {
                case ShareContentManager.ContentType.Pdf:
                    // While sharing is active, the shared view is restarted before closing. Both
                    // branches then unload the PDF and clear pdfFull_current.display.
                    if(SingletonMonoBehaviour<ShareContentManager>.Instance.IsSharing())
                    {
                        SingletonMonoBehaviour<ShareContentManager>.Instance.ShareRestartView();
                        Close(()=>
                        {
                            pdfContentViewer_.UnloadResources();

                            // ファイアベースのストレージ使用を切る
                            IW_BridgeGimmick.instance.pdfFull_current.display = null;
                        });
                    }
                    else
                    {
                        Close(() =>
                        {
                            pdfContentViewer_.UnloadResources();

                            // ファイアベースのストレージ使用を切る
                            IW_BridgeGimmick.instance.pdfFull_current.display = null;
                        });
                    }
                        
                    break;
                case ShareContentManager.ContentType.Image:
                    Close(()=>{imageContentViewer_.UnloadResources();});
                    break;
                case ShareContentManager.ContentType.ShareCamera:
                    Close(()=>{});
                    break;
                case ShareContentManager.ContentType.PdfBook:
                    Close(() =>
                    {
                        // The reading animation parameter from MoveManager is synced back to false
                        // before the book's resources are unloaded.
                        SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(SingletonMonoBehaviour<MoveManager>.Instance.ReadingParam, false);
                        pdfBookContentViewer_.UnloadResources();
                    });
                    break;
                default:
                    break;
            }

            closeActionCallback_?.Invoke();
        }

        /// <summary>
        /// Covers a popup destroyed without going through ShareContentClose, so the exit process no
        /// longer holds this popup's close method.
        /// </summary>
        private void OnDestroy()
        {
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("ShareContentsPopup");
            // 退室プロセスからポップアップを閉じるイベント削除
            HandControllerBase.RemoveExitEvent(ShareContentClose);
        }
    }
}

/*
 * Keeps the room's shared-PDF state in one scene-wide object: who started the share (hostUUID_),
 * whether it is private or broadcast, which gimmick is being watched, shared or synced, and the
 * content parameters shown locally. On the host side, SendStartSharePDFContent and
 * SendStopSharePDFContent call a REST endpoint first and only on an "OK" result send RPCs to each
 * listed participant or as one broadcast. SendParamPDFContent pushes later page changes without a
 * REST call. On the receiving side, RecvStart/RecvStop update the same fields and open the content
 * popup, the restart view or the stop view. The join/leave coroutines keep shareUserIdList_
 * current, and the static OnChangePdfPage handlers apply page-sync JSON. Initialize (run from
 * Start) must complete before any other member is used, because it creates the list and finds the
 * UI objects.
 */
namespace Delta.Ui.GameMenu.ShareContent
{
    using System.Collections;
    using System.Collections.Generic;
    using Delta.Avatar;
    using Delta.Core.Language;
    using Delta.Core.Utility;
    using Delta.Device;
    using Delta.Network.Container;
    using Delta.Network.RealTime;
    using Delta.Network.WebRequest;
    using Delta.Ui.Common;
    using Delta.VtClient;
    using Delta.VtClient.Gimmick;
    using IwSdk.Component.Gimmick.Gadget;
    using IwSdk.Utility;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary> 共有コンテンツ管理クラス </summary>
    public class ShareContentManager : SingletonMonoBehaviour<ShareContentManager>
    {
        /// <summary>
        /// Carries only the image source type for camera/screen sharing; it reaches the viewer
        /// through the ContentParam constructor that takes it.
        /// </summary>
        public class LiveCameraAndScreenParam
        {
            /// <summary> 取得画像タイプ </summary>
            public ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType imageSourceType_;

            /// <summary> コンストラクタ </summary>
            /// <param name="imageSourceType"></param>
            public LiveCameraAndScreenParam(ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType imageSourceType)
            {
                imageSourceType_ = imageSourceType;
            }
        }

        /// <summary> 共有コンテンツ管理クラス </summary>
        public class ContentParam
        {
            /// <summary> コンテンツタイプ </summary>
            public ContentType contentType;

            /// <summary> ユーザーインターフェースタイプ </summary>
            public PdfContentViewer.uiType uiType;

            /// <summary> PDFコンテンツ管理クラス </summary>
            public PdfContentViewer.PdfParam pdfParam;

            /// <summary> 共有コンテンツ管理クラス </summary>
            public PdfContentViewer.ScreenParam screenParam;

            /// <summary> 共有コンテンツ管理クラス </summary>
            public PdfContentViewer.RayPointerParam rayPointerParam;

            /// <summary> 画像コンテンツ管理クラス </summary>
            public ImageContentViewer.ImageParam imageParam;

            /// <summary> 共有コンテンツ管理クラス </summary>
            public PdfBookContentViewer.PdfBookParam PdfBookParam;

            /// <summary> ライブカメラコンテンツ管理クラス </summary>
            public ShareContentManager.LiveCameraAndScreenParam liveCameraAndScreenParam;

            /// <summary> イニシャライザー </summary>
            /// <param name="contentType"> コンテンツタイプ </param>
            /// <param name="liveCameraAndScreenParam"> ライブカメラコンテンツ管理クラス </param>
            public ContentParam(ContentType contentType, LiveCameraAndScreenParam liveCameraAndScreenParam)
            {
                // Only the type and the camera parameter are set, so every PDF, image and book
                // field keeps its default value on such an instance.
                this.contentType = contentType;
                this.liveCameraAndScreenParam = liveCameraAndScreenParam;
            }

            /// <summary> イニシャライザー </summary>
            /// <param name="contentType"> コンテンツタイプ </param>
            /// <param name="pdfParam"> PDFコンテンツタイプ </param>
            public ContentParam(ContentType contentType, PdfContentViewer.uiType uiType, PdfContentViewer.PdfParam pdfParam, PdfContentViewer.ScreenParam screenParam, PdfContentViewer.RayPointerParam rayPointerParam)
            {
                // Initialize uses this overload with ContentType.None and three nulls, so the PDF
                // parameter fields stay null until a share or popup supplies real objects.
                this.contentType = contentType;
                this.uiType = uiType;
                this.pdfParam = pdfParam;
                this.screenParam = screenParam;
                this.rayPointerParam = rayPointerParam;
            }

            /// <summary> コンストラクタ </summary>
            /// <param name="contentType"></param>
            /// <param name="imageParam"></param>
            public ContentParam(ContentType contentType, ImageContentViewer.ImageParam imageParam)
            {
                // Image content: only contentType and imageParam are assigned, and the PDF and
                // camera fields keep their defaults.
                this.contentType = contentType;
                this.imageParam = imageParam;
            }

            /// <summary> コンストラクタ </summary>
            /// <param name="contentType"></param>
            /// <param name="pdfBookParam"></param>
            public ContentParam(ContentType contentType, PdfBookContentViewer.PdfBookParam pdfBookParam)
            {
                // Book content: the capitalised PdfBookParam field is the one set here, and the
                // other parameter fields keep their defaults.
                this.contentType = contentType;
                this.PdfBookParam = pdfBookParam;
            }
        }

        /// <summary>
        /// JsonUtility fills this by exact field name, so the incoming JSON keys must be
        /// gimmickName, page_number and page_scale; missing keys leave 0 or null.
        /// </summary>
        public class PdfPageInfo
        {
            public string gimmickName;
            public int page_number;
            public float page_scale;
        }

        /// <summary>
        /// コンテンツタイプ
        /// </summary>
        public enum ContentType
        {
            /// <summary> なし </summary>
            None = 0,

            /// <summary> PDFコンテンツ </summary>
            Pdf,

            /// <summary> 画像コンテンツ </summary>
            Image,

            /// <summary> ライブカメラコンテンツ </summary>
            ShareCamera,

            /// <summary> 本棚 </summary>
            PdfBook,

            /// <summary>
            /// Comes after the last real type, so its value is 5, the count of the members before
            /// it including None.
            /// </summary>
            Max
        }

        /// <summary>
        /// 共有タイプ
        /// </summary>
        public enum ShareType
        {
            /// <summary> 共有なし </summary>
            None = 0,

            /// <summary> プライベート </summary>
            Private,

            /// <summary> ブロードキャスト </summary>
            Broad,
        }

        /// <summary> 共有コンテンツポップアップクラス </summary>
        ShareContentPopup shareContentPopup_;

        /// <summary> Getter：共有コンテンツクラス </summary>
        public ShareContentPopup GetShareContentPopup
        {
            // Null until CreateShareContentPopup opens a popup; RecvStopSharePDFContent and
            // ShareRestartView set it back to null.
            get
            {
                return shareContentPopup_;
            }
        }

        /// <summary> ギミック編集モード </summary>
        bool isGimmickEditMode_;

        /// <summary> Getter：ギミック編集モード </summary>
        public bool isGimmickEditMode
        {
            get
            {
                return isGimmickEditMode_;
            }

            set
            {
                isGimmickEditMode_ = value;
            }
        }

        /// <summary> ギミック情報再取得に利用する現在のギミック名リソース </summary>
        string curWatchGimmickName_;

        /// <summary> Getter：ギミック情報再取得に利用する現在のギミック名リソース </summary>
        public string curWatchGimmickName
        {
            // Gimmick the local user is looking at. A successful start copies it into
            // curSharedPdfGimmickName_, the broadcast loops match display names against it, and
            // RecvStartSharePDFContent overwrites it with the received gimmick.
            get
            {
                return curWatchGimmickName_;
            }
            set
            {
                curWatchGimmickName_ = value;
            }
        }

        /// <summary> 共有中の資料参照ギミック </summary>
        string curSharedPdfGimmickName_;

        /// <summary> Getter：共有中の資料参照ギミック </summary>
        public string curSharedPdfGimmickName
        {
            // Set when a start succeeds or is received, and emptied when a share stops;
            // SendStopSharePDFContent names this gimmick in its REST request.
            get
            {
                return curSharedPdfGimmickName_;
            }
        }

        /// <summary> 一緒に見る中の資料参照ギミック </summary>
        string curSyncPdfGimmickName_;

        /// <summary> Setter：一緒に見る中の資料参照ギミック </summary>
        public string curSyncPdfGimmickName
        {
            // PdfSyncPageRegist/Reset put this name in their requests, and the OnChangePdfPage
            // handlers update the paging UI and viewer only when the JSON gimmick equals it.
            get
            {
                return curSyncPdfGimmickName_;
            }
            set
            {
                curSyncPdfGimmickName_ = value;
            }
        }

        /// <summary> 共有中のライブカメラ参照ギミック </summary>
        string curSharedCameraAndScreenGimmickName_;

        /// <summary> 共有中のライブカメラ参照ギミック </summary>
        public string curSharedCameraAndScreenGimmickName
        {
            get
            {
                return curSharedCameraAndScreenGimmickName_;
            }

            set
            {
                curSharedCameraAndScreenGimmickName_ = value;
            }
        }

        /// <summary> 共有コンテンツ管理クラス </summary>
        ShareContentManager.ContentParam curContentParam_;

        /// <summary> Getter：共有コンテンツ管理クラス </summary>
        public ShareContentManager.ContentParam curContentParam
        {
            // Parameters the local popup shows. The send methods and the page handlers change its
            // fields in place instead of replacing the object.
            get
            {
                return curContentParam_;
            }

            set
            {
                curContentParam_ = value;
            }
        }

        /// <summary> 共有コンテンツ管理クラス </summary>
        ContentParam curShareContentParam_;

        /// <summary> Getter：参照中の共有コンテンツ管理クラス </summary>
        public ContentParam curShareContentParam
        {
            // Parameters of the active share; the restart action set in Initialize passes this
            // object to the restart view when the button is pressed.
            get
            {
                return curShareContentParam_;
            }

            set
            {
                curShareContentParam_ = value;
            }
        }

        /// <summary> 共有停止情報UI管理クラス </summary>
        ShareContentStopInfo shareStopInfo_;

        /// <summary> 共有再開状態UI管理クラス </summary>
        ShareContentRestart shareRestartInfo_;

        /// <summary> Getter：共有開始UI管理クラス </summary>
        public ShareContentRestart shareRestartInfo
        {
            get
            {
                return shareRestartInfo_;
            }
        }

        /// <summary> 共有PDF制御画面UI </summary>
        ShareContentPagingUI shareContentPagingUi_;

        /// <summary> Getter：共有PDF制御画面UI </summary>
        public ShareContentPagingUI shareContentPagingUI
        {
            get
            {
                return shareContentPagingUi_;
            }
        }

        /// <summary> 共有開始ホストUUID </summary>
        string hostUUID_;

        /// <summary> Getter：共有開始ホストUUID </summary>
        public string hostUUID
        {
            // Character UUID of whoever started the current share, or empty when none;
            // IsShareHostByMySelf compares it with the local login UUID.
            get
            {
                return hostUUID_;
            }
        }

        /// <summary> 共有タイプ </summary>
        ShareType curShareType_;

        /// <summary> Getter：共有タイプ </summary>
        public ShareType curShareType
        {
            // None means no share is active; IsSharing returns true for Private and Broad only.
            get
            {
                return curShareType_;
            }
        }

        /// <summary> 共有に参加しているユーザーのIDリスト </summary>
        List<int> shareUserIdList_;

        /// <summary>
        /// Set once by CreateGimmickSettingPopup. Because Unity's == treats a destroyed object as
        /// null, a destroyed popup lets a new one be opened.
        /// </summary>
        GimmickSettingPopup gimmickSettingPopup_;

        /// <summary> Getter：デバイス参照 PDF制御コンポーネント取得向け </summary>
        public PDFController pdfController
        {
            // Filled in Initialize from the PDFController component on this same GameObject, which
            // Initialize adds if it is missing.
            get
            {
                return pdfController_;
            }
        }

        /// <summary> デバイス参照 PDF制御コンポーネント取得向け </summary>
        PDFController pdfController_;

        /// <summary> ギミックのコンテンツが設定されているギミックマスターデータキャッシュ </summary>
        GimmickContentListResponse gimmickContentListResponseCache_;

        /// <summary> ギミックマスターデータキャッシュ設定Setter </summary>
        public GimmickContentListResponse gimmickContentListResponseCache
        {
            get
            {
                return gimmickContentListResponseCache_;
            }

            set
            {
                gimmickContentListResponseCache_ = value;
            }
        }

        /// <summary>
        /// GimmickSettingPopupが存在しているかBool確認
        /// </summary>
        public bool IsExistGimmickSettingPopup
        {
            get
            {
                // Unity's overloaded null check also reports false after the popup object has been
                // destroyed.
                if (gimmickSettingPopup_ == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// ShareCameraContentViewerを取得
        /// </summary>
        public ShareCameraContentViewer GetShareCameraContentViewer
        {
            get
            {
                // Null when no share popup is open; otherwise whatever viewer reference the popup
                // holds.
                if (shareContentPopup_ != null)
                {
                    return shareContentPopup_.ShareCameraContentViewer;
                }

                return null;
            }
        }

        /// <summary>
        /// ShareCameraScreenを取得
        /// </summary>
        public GameObject GetShareCameraScreen
        {
            get
            {
                if (shareContentPopup_ != null)
                {
                    return shareContentPopup_.ShareCameraContentViewer.GetShareCameraScreen();
                }

                return null;
            }
        }

        /// <summary>
        /// ShareCameraを全画面化しているかBool確認
        /// </summary>
        public bool IsShareCameraFullScreen
        {
            get
            {
                // Returns true as soon as a popup is open and it holds a camera viewer reference;
                // no other screen state is checked.
                if (shareContentPopup_ != null)
                {
                    if (shareContentPopup_.ShareCameraContentViewer != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary> 呼び出し禁止 </summary>
        public void Start()
        {
            // Unity calls this once before the first frame. Other members depend on the list and
            // UI references that Initialize sets up here.
            Initialize();
        }

        /// <summary>
        /// Returns every share field to empty/None, makes sure a PDFController exists, and finds
        /// the stop, restart and paging UIs under MainMenu. The existing popup is not closed; only
        /// the reference to it is dropped.
        /// </summary>
        public void Initialize()
        {
            isGimmickEditMode_ = false;
            curWatchGimmickName_ = string.Empty;
            curSharedPdfGimmickName_ = string.Empty;
            curSyncPdfGimmickName_ = string.Empty;
            curSharedCameraAndScreenGimmickName_ = string.Empty;
            hostUUID_ = string.Empty;
            curShareType_ = ShareType.None;
            shareUserIdList_ = new List<int>();
            // Only the reference is cleared, so a popup still on screen is no longer tracked by
            // this class.
            shareContentPopup_ = null;
            shareStopInfo_ = null;
            shareRestartInfo_ = null;
            // Two separate instances, so a change to one does not show in the other until
            // RecvStartSharePDFContent assigns the same object to both.
            curContentParam_ = new ContentParam(ContentType.None, PdfContentViewer.uiType.None, null, null, null);
            curShareContentParam_ = new ContentParam(ContentType.None, PdfContentViewer.uiType.None, null, null, null);
            // The component is added only when absent, so running Initialize again does not stack
            // controllers; the GetComponent below finds either the old one or the new one.
            if (gameObject.GetComponent<PDFController>() == null)
            {
                gameObject.AddComponent<PDFController>();
            }

            pdfController_ = gameObject.GetComponent<PDFController>();

            // 共有停止リスタートUI取得
            Transform mainMenuTransform = MainMenu.Instance.transform.Find("FullFrame");
            // MainMenu must already contain FullFrame/ShareContentStopInfo; Transform.Find returns
            // null otherwise, and the GetComponent call then throws.
            shareStopInfo_ = mainMenuTransform.transform.Find("ShareContentStopInfo").GetComponent<ShareContentStopInfo>();
            shareStopInfo_.Initialize();
            // GetComponentInChildren also accepts the component on the found object itself or on
            // any of its descendants.
            shareRestartInfo_ = mainMenuTransform.transform.Find("ShareContentRestartInfo").GetComponentInChildren<ShareContentRestart>();
            shareRestartInfo_.Initialize();
            // The lambda reads curShareContentParam_ when the restart button fires, not now, so it
            // uses the parameters of whichever share is current at that moment.
            shareRestartInfo_.SetRestartAction(() =>
            {
                // 共有再開開始アクション
                shareRestartInfo_.CloseToContentView(curShareContentParam_);
            });

            // A slash-separated path makes Find walk nested children: FullFrame, then SafeArea.
            Transform safeAreatransform = MainMenu.Instance.transform.Find("FullFrame/SafeArea");
            shareContentPagingUi_ = safeAreatransform.transform.Find("ShareContentPagingUI").GetComponent<ShareContentPagingUI>();
        }

        /// <summary>
        /// 共有に参加しているユーザーのIDリストに追加
        /// </summary>
        /// <param name="characterId"></param>
        public void AddShareUserIdList(int characterId)
        {
            // The null check covers calls made before Initialize. Contains makes duplicate ids
            // no-ops, so each character id appears at most once.
            if (shareUserIdList_ != null)
            {
                if (!shareUserIdList_.Contains(characterId))
                {
                    shareUserIdList_.Add(characterId);
                }
            }
        }

        /// <summary>
        /// Does nothing while a popup is already open. In that case curContentParam_ is not
        /// replaced either, so the new parameters are dropped.
        /// </summary>
        public void CreateShareContentPopup(ContentParam contentParam, System.Action closeAction = null)
        {
            if (shareContentPopup_ != null)
            {
                return;
            }

            // Stored only when this call actually opens a popup.
            curContentParam_ = contentParam;

            // 共有コンテンツ
            shareContentPopup_ = (ShareContentPopup)PopupManager.Instance.OpenPopup("Prefab/ShareContent/ShareContentsPopup");
            // The popup receives the parameters and the optional close action; a null closeAction
            // is passed through unchanged.
            shareContentPopup_.Initialize(contentParam, closeAction);
        }

        /// <summary>
        /// Opens the gimmick settings popup at most once while the previous one still exists.
        /// </summary>
        public void CreateGimmickSettingPopup()
        {
            if (gimmickSettingPopup_ != null)
            {
                return;
            }

            // The direct cast throws InvalidCastException if the loaded prefab's popup is not a
            // GimmickSettingPopup.
            gimmickSettingPopup_ = (GimmickSettingPopup)PopupManager.Instance.OpenPopup("Prefab/ShareContent/GimmickSettingPopup");
            gimmickSettingPopup_.Initialize();
        }

        /// <summary>
        /// ショートカットボタン押下時:PDFコンテンツ共有開始
        /// </summary>
        /// <param name="hostUuid"></param>
        /// <param name="pdfParam"></param>
        /// <param name="screenParam"></param>
        /// <param name="rayPointerParam"></param>
        /// <param name="callback"></param>
        public void SendStartSharePDFContent(string hostUuid, PdfContentViewer.PdfParam pdfParam, PdfContentViewer.ScreenParam screenParam, PdfContentViewer.RayPointerParam rayPointerParam, System.Action callback)
        {
            // 資料を表示したい共有方式
            ShareType targetShareType = ShareType.None;
            // Chooses the mode from the voice chat state: Connected gives Private, Disconnected
            // gives Broad, and any other state leaves None. It is sent as an int (None 0, Private
            // 1, Broad 2).
            if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected)
            {
                targetShareType = ShareType.Private;
            }
            else if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Disconnected)
            {
                targetShareType = ShareType.Broad;
            }

            string gimmickName = ShareContentManager.Instance.curWatchGimmickName;
            // roomId is converted with Convert.ToInt32, so a room id above int.MaxValue, for
            // example 2147483648, throws OverflowException.
            var requestData = GimmickContentSharePdfPlayContainer.GetRequestData(
                System.Convert.ToInt32(RoomInfoManager.Instance.roomInfo.roomId),
                gimmickName,
                (int)targetShareType);
            // The success lambda runs once the request returns, and the error lambda handles
            // failure codes; nothing inside either runs synchronously in this call.
            WebRequestManager.Instance.StartRequest(
                GimmickContentSharePdfPlayContainer.URL,
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    // A reply other than "OK" changes no state and never calls callback.
                    if (GimmickContentSharePdfPlayContainer.GetResponse(WebRequestManager.Instance.JsonText).__bas.result == "OK")
                    {
                        // 共有開始ホストUUID
                        hostUUID_ = hostUuid;

                        // The assignments change the existing objects. After
                        // RecvStartSharePDFContent both fields refer to one object, so these six
                        // lines then write to that one object.
                        curContentParam_.pdfParam = pdfParam;
                        curContentParam_.screenParam = screenParam;
                        curContentParam_.rayPointerParam = rayPointerParam;
                        curShareContentParam_.pdfParam = pdfParam;
                        curShareContentParam_.screenParam = screenParam;
                        curShareContentParam_.rayPointerParam = rayPointerParam;

                        // 共有ギミック名リソース保持
                        curSharedPdfGimmickName_ = curWatchGimmickName_;

                        // 共有タイプ
                        curShareType_ = targetShareType;
                        // Re-read when the reply arrives. If voice chat changed state while the
                        // request was pending, the stored mode follows the new state, not the one
                        // sent to the server.
                        if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected)
                        {
                            curShareType_ = ShareType.Private;
                        }
                        else if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Disconnected)
                        {
                            curShareType_ = ShareType.Broad;
                        }

                        // With None, neither case runs, no RPC goes out, and callback still fires.
                        switch (curShareType_)
                        {
                            case ShareType.Private:
                                {
                                    // プライベート共有
                                    foreach (var userId in shareUserIdList_)
                                    {
                                        // One RPC per listed character id, so an empty list
                                        // notifies nobody. The final false differs from the true
                                        // that OnOthereUserJoin passes for a late joiner.
                                        NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents(hostUUID_, curSharedPdfGimmickName_, userId, pdfParam.bankId, pdfParam.pageId, screenParam.scale, screenParam.position, rayPointerParam.position, false);
                                    }
                                }

                                break;

                            case ShareType.Broad:
                                {
                                    // ブロードキャスト共有
                                    var bridgeGimmick = IW_Bridge.Instance.BridgeGimmick;
                                    // Every display whose name matches the watched gimmick is
                                    // redrawn. Its bank is converted with BankIndexToLocalIndex,
                                    // while the RPC below carries the unconverted pdfParam.bankId.
                                    foreach (var pdfDisplay in bridgeGimmick.pdfDisplayList)
                                    {
                                        if (pdfDisplay.GimmickName == curWatchGimmickName_)
                                        {
                                            int bankId = pdfDisplay.BankIndexToLocalIndex(pdfParam.bankId);
                                            bridgeGimmick.SendPDFDisplay(pdfDisplay.gameObject, true, bankId, pdfParam.pageId, IW_BridgeGimmick.ViewerType.None, true);
                                        }
                                    }

                                    // Sent once, whether or not any display matched above.
                                    NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContentsByBroadCast(hostUUID_, curSharedPdfGimmickName_, pdfParam.bankId, pdfParam.pageId, screenParam.scale, screenParam.position, rayPointerParam.position, false);
                                }

                                break;
                        }

                        // Reached only on an "OK" reply.
                        if (callback != null)
                        {
                            callback();
                        }
                    }
                },
                (errCode, container) =>
                {
                    // Rejected because another user is already sharing: the pending request queue
                    // is cleared and an OK popup explains why. Every other error code goes to the
                    // default handler.
                    if (errCode == ErrorContainer.ErrorCode.Share_StartSharePdfContent_ShareOnlyOne)
                    {
                        // 他ユーザー共有中なので共有開始不可
                        WebRequestManager.Instance.ClearRequests();
                        var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                        popup.Initialize("エラー", "他のユーザーが資料共有中のため、\n資料共有を開始出来ませんでした。", null);
                    }
                    else
                    {
                        WebRequestManager.DefaultFailureHandling(errCode, container);
                    }
                });
        }

        /// <summary>
        /// Pdfの変更点を通知する処理
        /// </summary>
        /// <param name="pdfParam"></param>
        /// <param name="screenParam"></param>
        /// <param name="rayPointerParam"></param>
        public void SendParamPDFContent(PdfContentViewer.PdfParam pdfParam, PdfContentViewer.ScreenParam screenParam, PdfContentViewer.RayPointerParam rayPointerParam, System.Action callback)
        {
            // Only the user recorded as host continues; everyone else returns without touching
            // state. Unlike the start method, no REST call is made.
            string uuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            if (hostUUID_ != uuid)
            {
                return;
            }

            // While the restart view is shown, the change is dropped completely and callback is
            // not called.
            if (shareRestartInfo_.isView_)
            {
                // 共有リスタート中なので変更しない
                return;
            }

            // Same in-place update as the start method, so both parameter objects follow each page
            // or zoom change.
            curContentParam_.pdfParam = pdfParam;
            curContentParam_.screenParam = screenParam;
            curContentParam_.rayPointerParam = rayPointerParam;
            curShareContentParam_.pdfParam = pdfParam;
            curShareContentParam_.screenParam = screenParam;
            curShareContentParam_.rayPointerParam = rayPointerParam;

            // 共有ギミック名リソース保持
            curSharedPdfGimmickName_ = curWatchGimmickName_;

            // 共有タイプ
            if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected)
            {
                // Mode is recomputed from voice chat; in any state other than Connected or
                // Disconnected the previous mode is kept.
                curShareType_ = ShareType.Private;
            }
            else if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Disconnected)
            {
                curShareType_ = ShareType.Broad;
            }

            // Same dispatch as the start method: individual RPCs for Private, a display redraw
            // plus one broadcast for Broad.
            switch (curShareType_)
            {
                case ShareType.Private:
                    {
                        // プライベート共有中ユーザーにのみページ変更通知
                        foreach (int userId in shareUserIdList_)
                        {
                            // Re-sends the start RPC that the start method uses, carrying the new
                            // bank, page, scale and pointer to each listed user.
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents(hostUUID_, curSharedPdfGimmickName_, userId, pdfParam.bankId, pdfParam.pageId, screenParam.scale, screenParam.position, rayPointerParam.position, false);
                        }
                    }

                    break;

                case ShareType.Broad:
                    {
                        // ブロードキャスト共有中なので変更したPDFBankと変更したページで再表示
                        var bridgeGimmick = IW_Bridge.Instance.BridgeGimmick;
                        // Only displays named after the watched gimmick are redrawn, each with its
                        // own converted bank index.
                        foreach (var pdfDisplay in bridgeGimmick.pdfDisplayList)
                        {
                            if (pdfDisplay.GimmickName == curWatchGimmickName_)
                            {
                                int bankId = pdfDisplay.BankIndexToLocalIndex(pdfParam.bankId);
                                bridgeGimmick.SendPDFDisplay(pdfDisplay.gameObject, true, bankId, pdfParam.pageId, IW_BridgeGimmick.ViewerType.None, true);
                            }
                        }

                        NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContentsByBroadCast(hostUUID_, curSharedPdfGimmickName_, pdfParam.bankId, pdfParam.pageId, screenParam.scale, screenParam.position, rayPointerParam.position, false);
                    }

                    break;
            }

            // Runs on every path that gets past the two early returns, including when the mode is
            // None.
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// ショートカットボタン押下時:PDFコンテンツ共有停止
        /// </summary>
        public void SendStopSharePDFContent(System.Action callback = null)
        {
            // Stops the gimmick recorded when the share started, not the one currently being
            // watched.
            string gimmickName = ShareContentManager.Instance.curSharedPdfGimmickName_;
            var requestData = GimmickContentSharePdfStopContainer.GetRequestData(
                System.Convert.ToInt32(RoomInfoManager.Instance.roomInfo.roomId),
                gimmickName);
            // The lambda runs after the stop request returns; the RPCs depend on hostUUID_ and the
            // mode still holding their share-time values at that moment.
            WebRequestManager.Instance.StartRequest(
                GimmickContentSharePdfStopContainer.URL,
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    // Any reply other than "OK" leaves all share state as it was.
                    if (GimmickContentSharePdfStopContainer.GetResponse(WebRequestManager.Instance.JsonText).__bas.result == "OK")
                    {
                        // Uses the mode stored at start; with None, no stop RPC is sent but the
                        // state is still cleared below.
                        switch (curShareType_)
                        {
                            case ShareType.Private:
                                {
                                    // プライベート共有
                                    foreach (var userId in shareUserIdList_)
                                    {
                                        // One stop RPC per listed character id.
                                        NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StopSharePDFContents(hostUUID_, userId);
                                    }
                                }

                                break;

                            case ShareType.Broad:
                                {
                                    // ブロードキャスト共有
                                    NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StopSharePDFContentsByBroadcast(hostUUID_);
                                }

                                break;
                        }

                        // Unity's implicit bool is false both for null and for a destroyed object,
                        // so the close is skipped in either case.
                        if (shareRestartInfo_)
                        {
                            shareRestartInfo_.Close();
                        }

                        // Cleared only after the RPCs above, which still read hostUUID_.
                        hostUUID_ = string.Empty;
                        curShareType_ = ShareType.None;
                        curSharedPdfGimmickName_ = string.Empty;

                        if (callback != null)
                        {
                            callback();
                        }
                    }
                },
                null);
        }

        /// <summary>
        /// 他ユーザーからのPDF共有開始通知受け取り
        /// </summary>
        /// <param name="hostuuid"></param>
        /// <param name="gimmickName"></param>
        /// <param name="contentParam"></param>
        /// <param name="isOnTheWayJoin"></param>
        public void RecvStartSharePDFContent(string hostuuid, string gimmickName, ContentParam contentParam, bool isOnTheWayJoin = false)
        {
            // The same object goes into both fields, so later in-place edits to either one show in
            // both.
            curContentParam_ = contentParam;
            curSharedPdfGimmickName_ = gimmickName;
            curShareContentParam_ = contentParam;
            // Watching the shared gimmick makes the broadcast loops and later page updates match
            // this gimmick.
            ShareContentManager.Instance.curWatchGimmickName = gimmickName;

            // 共有タイプ
            if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected)
            {
                // Mode follows the local voice chat state, not a value sent by the host.
                curShareType_ = ShareType.Private;
            }
            else if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Disconnected)
            {
                curShareType_ = ShareType.Broad;
            }

            // すでに共有中で、他のユーザーが共有した
            if ((string.IsNullOrEmpty(hostUUID_) == false) && (hostUUID_ != hostuuid))
            {
                // Reached when a share by a different host was already recorded. For example,
                // stored "A" and received "B" open this popup, while "A" and "A" skip it; the new
                // host is stored before the user answers.
                hostUUID_ = hostuuid;
                var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true);
                // The popup texts come from localisation keys. The OK action brings the view up to
                // the new share.
                popup.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentmanager_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentmanager_1_2"),
                    () =>
                    {
                        // Hides the restart view before showing the new content.
                        if (shareRestartInfo_)
                        {
                            shareRestartInfo_.Close();
                        }

                        // An open popup is switched to the Sharing UI and redrawn; otherwise a new
                        // popup is opened with an empty close action.
                        if (shareContentPopup_)
                        {
                            // 共有コンテンツポップアップのコンテンツパラメーター値も更新
                            shareContentPopup_.PdfContentViewer.SetupUI(PdfContentViewer.uiType.Sharing);
                            // Reads curContentParam_ when the button is pressed, so any page
                            // change received in the meantime is shown.
                            shareContentPopup_.PdfContentViewer.SetPDFImage(curContentParam_.pdfParam, curContentParam_.screenParam);
                            shareContentPopup_.PdfContentViewer.RayPointerPosUpdate(curContentParam_.rayPointerParam.position);
                        }
                        else
                        {
                            // 共有コンテンツポップアップの開いていない場合は開く
                            CreateShareContentPopup(curContentParam_, () =>
                            {
                            });
                        }
                    }, null, true);
                // The popup's action handles the display, so the normal-case handling below must
                // not run as well.
                return;
            }
            else
            {
                // A user entering mid-share is sent to the restart waiting view instead of the
                // popup; ShareRestartView also drops the popup reference.
                if (isOnTheWayJoin == true)
                {
                    // 共有中に共有開始者は入室
                    hostUUID_ = hostuuid;
                    ShareRestartView();
                    return;
                }
            }

            // If the restart view is showing, neither branch runs, and hostUUID_ keeps its old
            // value even though the parameters above were already replaced.
            if (shareContentPopup_ == null && shareRestartInfo_.isView_ == false)
            {
                // 共有コンテンツポップアップの開いていない場合は開く
                hostUUID_ = hostuuid;

                CreateShareContentPopup(curContentParam_, () =>
                {
                });
            }
            else if (shareContentPopup_ != null && shareRestartInfo_.isView_ == false)
            {
                // 共有コンテンツポップアップのコンテンツパラメーター値も更新
                hostUUID_ = hostuuid;
                // Only the image and pointer are refreshed here; the popup's UI mode is left as it
                // is.
                shareContentPopup_.PdfContentViewer.SetPDFImage(curContentParam_.pdfParam, curContentParam_.screenParam);
                shareContentPopup_.PdfContentViewer.RayPointerPosUpdate(curContentParam_.rayPointerParam.position);
            }
        }

        /// <summary>
        /// 他ユーザーからのPDF共有終了通知受け取り
        /// </summary>
        /// <param name="hostuuid"></param>
        public void RecvStopSharePDFContent(string hostuuid)
        {
            // Recording the sender first lets IsShareHostByMySelf below tell whether the local
            // user started the share; the host does not get the stop view.
            hostUUID_ = hostuuid;

            if (shareContentPopup_)
            {
                // The reference is nulled after Close so that CreateShareContentPopup can open a
                // fresh popup later.
                shareContentPopup_.Close();
                shareContentPopup_ = null;
            }

            if (shareRestartInfo_)
            {
                shareRestartInfo_.Close();
            }

            if (IsShareHostByMySelf() == false)
            {
                // Viewers are shown the stop screen with the parameters that were on display.
                ShareStopView(curContentParam_);
            }

            // Share state is reset last, after the host check above has used hostUUID_.
            hostUUID_ = string.Empty;
            curShareType_ = ShareType.None;
            curSharedPdfGimmickName_ = string.Empty;
        }

        /// <summary>
        /// PDF再表示時にPDFのREST通信処理
        /// </summary>
        public IEnumerator PdfSyncPageRegist(PdfContentViewer.PdfParam pdfParam, PdfContentViewer.ScreenParam screenParam, System.Action callback = null)
        {
            // Starts a REST call that stores the sync gimmick's page and scale, then ends the
            // coroutine on the next frame without waiting for the reply; callback runs later, only
            // on success.
            ulong roomId = RoomInfoManager.Instance.roomInfo.roomId;
            string gimmickName = curSyncPdfGimmickName;
            // The page is sent as pageId unchanged, with no conversion.
            int pageNumber = pdfParam.pageId;
            // The scale is sent as a string made with the invariant culture, so the decimal
            // separator is always a period (for example 1.5).
            string pageScale = screenParam.scale.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Same int conversion of the room id as the share requests, so ids above int.MaxValue
            // throw here too.
            var requestData = GimmickContentPdfPageRegistContainer.GetRequestData(System.Convert.ToInt32(roomId), gimmickName, pageNumber, pageScale);
            WebRequestManager.Instance.StartRequest(
                GimmickContentPdfPageRegistContainer.URL,
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                },
                null);

            // The single yield only ends the coroutine; the request goes on independently.
            yield return null;
        }

        /// <summary>
        /// PDF再表示時にPDFのREST通信処理
        /// </summary>
        public IEnumerator PdfSyncPageReset(System.Action callback = null)
        {
            // Same pattern as PdfSyncPageRegist, but the request carries only the room id and the
            // sync gimmick name.
            ulong roomId = RoomInfoManager.Instance.roomInfo.roomId;
            string gimmickName = curSyncPdfGimmickName;
            var requestData = GimmickContentPdfPageResetContainer.GetRequestData(System.Convert.ToInt32(roomId), gimmickName);
            WebRequestManager.Instance.StartRequest(
                GimmickContentPdfPageResetContainer.URL,
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                },
                null);

            yield return null;
        }

        /// <summary>
        /// Applies a page change from JSON. The thumbnail is redrawn if the avatar is in range, the
        /// cached content info is updated, and when the gimmick is the synced one, the paging UI
        /// plus either the open viewer or the stored parameters are updated.
        /// </summary>
        public static void OnChangePdfPageRegist(string json)
        {
            // Keys missing from the JSON keep their defaults: page 0, scale 0 and a null name.
            PdfPageInfo pdfPageInfo = JsonUtility.FromJson<PdfPageInfo>(json);

            // The thumbnail is looked up by the name taken from the JSON.
            IW_Thumbnail thumbnail = IW_BridgeGimmick.instance.GetTargetThumbnail(pdfPageInfo.gimmickName);

            // 資料の参照範囲を取得
            Vector3 startRayPosition = MoveManager.Instance.AvatarPosTransform.position;

            // 資料の参照にさす距離（平面）を計算
            Vector3 endRayPosition = thumbnail.gameObject.transform.position - startRayPosition;
            // Zeroing y keeps only horizontal distance. For example, avatar (0,0,0) and thumbnail
            // (3,10,4) give (3,0,4), a squared length of 25 and a distance of 5.
            endRayPosition.y = 0f;

            float dummySqrMagnitude = endRayPosition.sqrMagnitude;
            // A negative DisplayDistance means unlimited (infinity); otherwise the larger of it
            // and the default operating distance applies. For example, 3 and 5 give 5.
            float dummyMaxDistance = Mathf.Max(thumbnail.DisplayDistance < 0.0f ? float.PositiveInfinity : thumbnail.DisplayDistance, IW_BridgeGimmick.instance.GetDefaultOperatingDistance);
            // Squared values are compared to avoid a square root. Continuing the example, 25 <=
            // 5*5 passes, and an infinite limit always passes.
            if (dummySqrMagnitude <= dummyMaxDistance * dummyMaxDistance)
            {
                // 取得したギミック名と同じギミック名の参照位置にさしているギミックの取得が必要
                IW_BridgeGimmick.instance.SetPDFDisplay(thumbnail.gameObject, true, 0, pdfPageInfo.page_number, IW_BridgeGimmick.ViewerType.None, true);
            }


            // 再取得できた情報でマスターデータキャッシュを更新
            GimmickPdfContentInfo info = GimmickContentListContainer.GetTargetPdfContentInfo(thumbnail.GimmickName);
            // The cache is updated whether or not the avatar was in range.
            info.pageNumber = pdfPageInfo.page_number;
            info.pageScale = pdfPageInfo.page_scale;
            // The changed copy is written back under the thumbnail's gimmick name.
            GimmickContentListContainer.OverrideTargetPdfContentInfo(info, thumbnail.GimmickName);

            // 一緒にみるギミック参照を確認する
            ShareContentManager shareContentManager = ShareContentManager.Instance;
            // The static handler can run when no manager instance exists; then only the display
            // and cache steps above take effect.
            if (shareContentManager != null)
            {
                string equalsGimmick = shareContentManager.curSyncPdfGimmickName;
                // Only the gimmick being viewed together with others updates the paging UI and the
                // viewer.
                if (equalsGimmick == pdfPageInfo.gimmickName)
                {
                    ShareContentPagingUI shareContentPagingUi = ShareContentManager.Instance.shareContentPagingUI;
                    // The text shows page_number plus one, so page 0 appears as "1".
                    if (shareContentPagingUi != null)
                    {
                        // UIの "ページ数/総ページ数" アップデートする
                        shareContentPagingUi.SetCurPageText = (pdfPageInfo.page_number + 1).ToString();
                    }

                    // 実行する直接ギミックのオーナーが開いている場合、画像表示、再取得通知
                    ShareContentPopup sharePopup = shareContentManager.GetShareContentPopup;
                    // With a viewer open, the page and scale are applied directly. Otherwise they
                    // are stored so a popup opened later starts there.
                    if (sharePopup != null && sharePopup.PdfContentViewer != null)
                    {
                        //  pdfビューアにも反映
                        sharePopup.PdfContentViewer.OverridePdfParamToPdfTextureApply(pdfPageInfo.page_number, pdfPageInfo.page_scale);
                    }
                    else
                    {
                        // ShareContentPopupが開いていない場合、進んでいる場合
                        shareContentManager.curContentParam.pdfParam.pageId = pdfPageInfo.page_number;
                        // These write into the existing pdfParam and screenParam objects, which
                        // are null after Initialize until a share or popup sets them.
                        shareContentManager.curContentParam.screenParam.scale = pdfPageInfo.page_scale;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same steps as OnChangePdfPageRegist on the parsed JSON: range check, display,
        /// cache and sync-gimmick updates.
        /// </summary>
        public static void OnChangePdfPageReset(string json)
        {
            PdfPageInfo pdfPageInfo = JsonUtility.FromJson<PdfPageInfo>(json);

            // The thumbnail is looked up by the name taken from the JSON.
            IW_Thumbnail thumbnail = IW_BridgeGimmick.instance.GetTargetThumbnail(pdfPageInfo.gimmickName);

            // 資料の参照範囲を取得
            Vector3 startRayPosition = MoveManager.Instance.AvatarPosTransform.position;

            // 資料の参照にさす距離（平面）を計算
            Vector3 endRayPosition = thumbnail.gameObject.transform.position - startRayPosition;
            // Only horizontal distance counts, as in the register handler.
            endRayPosition.y = 0f;

            float dummySqrMagnitude = endRayPosition.sqrMagnitude;
            // A negative DisplayDistance means no limit; otherwise the larger of it and the
            // default operating distance applies.
            float dummyMaxDistance = Mathf.Max(thumbnail.DisplayDistance < 0.0f ? float.PositiveInfinity : thumbnail.DisplayDistance, IW_BridgeGimmick.instance.GetDefaultOperatingDistance);
            // Squared values are compared, so no square root is taken.
            if (dummySqrMagnitude <= dummyMaxDistance * dummyMaxDistance)
            {
                // 取得したギミック名と同じギミック名の参照位置にさしているギミックの取得が必要
                IW_BridgeGimmick.instance.SetPDFDisplay(thumbnail.gameObject, true, 0, pdfPageInfo.page_number, IW_BridgeGimmick.ViewerType.None, true);
            }

            // 再取得できた情報でマスターデータキャッシュを更新
            GimmickPdfContentInfo info = GimmickContentListContainer.GetTargetPdfContentInfo(thumbnail.GimmickName);
            // The cache is updated whatever the distance check gave.
            info.pageNumber = pdfPageInfo.page_number;
            info.pageScale = pdfPageInfo.page_scale;
            // The changed copy is written back under the thumbnail's gimmick name.
            GimmickContentListContainer.OverrideTargetPdfContentInfo(info, thumbnail.GimmickName);

            // 一緒にみるギミック参照を確認する
            ShareContentManager shareContentManager = ShareContentManager.Instance;
            // Without a manager instance, only the steps above run.
            if (shareContentManager != null)
            {
                string equalsGimmick = shareContentManager.curSyncPdfGimmickName;
                // The UI and viewer react only for the synced gimmick.
                if (equalsGimmick == pdfPageInfo.gimmickName)
                {
                    // The paging UI shows the page plus one, as in the register handler.
                    ShareContentPagingUI shareContentPagingUi = ShareContentManager.Instance.shareContentPagingUI;
                    if (shareContentPagingUi != null)
                    {
                        // UIの "ページ数/総ページ数" アップデートする
                        shareContentPagingUi.SetCurPageText = (pdfPageInfo.page_number + 1).ToString();
                    }

                    // 実行する直接ギミックのオーナーが開いている場合
                    ShareContentPopup sharePopup = ShareContentManager.Instance.GetShareContentPopup;
                    // The viewer is updated directly so that turning its page does not itself send
                    // another page API call.
                    if (sharePopup != null && sharePopup.PdfContentViewer != null)
                    {
                        //  pdfビューアにも反映
                        // pdfビューワーのページ数直接操作 ページ変更によるapiは離さないように
                        sharePopup.PdfContentViewer.OverridePdfParamToPdfTextureApply(pdfPageInfo.page_number, pdfPageInfo.page_scale);
                    }
                    else
                    {
                        // ShareContentPopupが開いていない場合、進んでいる場合
                        shareContentManager.curContentParam.pdfParam.pageId = pdfPageInfo.page_number;
                        // Stored into the current parameters for a popup opened later; these
                        // objects must already exist.
                        shareContentManager.curContentParam.screenParam.scale = pdfPageInfo.page_scale;
                    }
                }
            }
        }

        /// <summary>
        /// 他ユーザーが入室したのを外部から検知した際の処理を呼ぶ
        /// </summary>
        /// <param name="targetShareType"></param>
        /// <param name="uuid"></param>
        /// <param name="waitTimer"></param>
        /// <returns></returns>
        public IEnumerator OnOthereUserJoin(ShareType targetShareType, string uuid, float waitTimer = 1.0f)
        {
            // Waits up to 5 seconds, independent of waitTimer, for the joining user to show up in
            // room info, and gives up silently if they don't.
            float timer = 5.0f;
            RoomUserinfo roomUser = null;
            while (true)
            {
                // Counts down by frame time; at 60 fps the loop runs about 300 frames before
                // giving up.
                timer -= Time.deltaTime;
                if (timer < 0.0f)
                {
                    yield break;
                }

                roomUser = RoomInfoManager.Instance.GetRoomUserinfo(uuid);
                if (roomUser != null)
                {
                    // Found: the loop ends with roomUser set, so characterId below can be read.
                    break;
                }

                yield return null;
            }

            // The character id is the RPC target and the list entry.
            int userId = roomUser.characterId;

            // ブロードキャスト共有の時はブロードキャストに参加している人、プライベートの時はプライベートに参加している人
            if (targetShareType == ShareType.Private)
            {
                // プライベート共有の参加リストに追加
                if (shareUserIdList_.Contains(userId) == false)
                {
                    // In private mode the joiner is added even when no share is active, so a later
                    // private share includes them.
                    shareUserIdList_.Add(userId);
                }
            }

            // Stops here if no share is active or the joiner's mode differs from the current one.
            if (curShareType_ != targetShareType)
            {
                yield break;
            }

            // ユーザーのゲームオブジェクト取得が遅延するため呼び出しディレイ
            yield return new WaitForSeconds(waitTimer);

            // 自分が共有開始者ならば入室したユーザーに共有を開始する
            if (IsShareHostByMySelf())
            {
                // Only the host re-sends the current state, after the delay above, to this one
                // user.
                switch (curShareType_)
                {
                    case ShareType.Private:
                        {
                            // プライベート共有
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents(hostUUID_, curSharedPdfGimmickName_, userId, curContentParam_.pdfParam.bankId, curContentParam_.pdfParam.pageId, curContentParam_.screenParam.scale, curContentParam_.screenParam.position, curContentParam_.rayPointerParam.position, true);
                        }

                        break;

                    case ShareType.Broad:
                        {
                            // ブロードキャスト共有
                            var bridgeGimmick = IW_Bridge.Instance.BridgeGimmick;
                            // The display redraw reads curShareContentParam_, while the RPC below
                            // reads curContentParam_.
                            foreach (var pdfDisplay in bridgeGimmick.pdfDisplayList)
                            {
                                if (pdfDisplay.GimmickName == curWatchGimmickName_)
                                {
                                    int bankId = pdfDisplay.BankIndexToLocalIndex(curShareContentParam_.pdfParam.bankId);
                                    bridgeGimmick.SendPDFDisplay(pdfDisplay.gameObject, true, bankId, curShareContentParam_.pdfParam.pageId, IW_BridgeGimmick.ViewerType.None, true);
                                }
                            }

                            // Sent only to the joiner, with the final flag true.
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents(hostUUID_, curSharedPdfGimmickName_, userId, curContentParam_.pdfParam.bankId, curContentParam_.pdfParam.pageId, curContentParam_.screenParam.scale, curContentParam_.screenParam.position, curContentParam_.rayPointerParam.position, true);
                        }

                        break;
                }
            }

            // The last yield just ends the coroutine.
            yield return null;
        }

        /// <summary>
        /// 同じ共有ユーザーが退室したのを外部から検知した際の処理を呼ぶ
        /// </summary>
        public IEnumerator OnOthereUserLeave(string uuid, float waitTimer = 1.0f)
        {
            // Nothing happens if the leaving user is already gone from room info.
            if (RoomInfoManager.Instance.GetRoomUserinfo(uuid) == null)
            {
                yield break;
            }

            // The same user is looked up again to get the character id.
            int userId = RoomInfoManager.Instance.GetRoomUserinfo(uuid).characterId;

            // ブロードキャスト共有の時はブロードキャストに参加している人、プライベートの時はプライベートに参加している人
            if (shareUserIdList_.Contains(userId))
            {
                // Removed from the private list whether or not a share is active.
                shareUserIdList_.Remove(userId);
            }

            // ホストが落ちた時、NetworkPlayerManagerから消えるまで一秒ぐらいかかるため呼び出しディレイ
            yield return new WaitForSeconds(waitTimer);

            // 所持している共有ユーザーのUUIDが退室した
            if (hostUUID_ == uuid)
            {
                // 共有終了にしたよりも誰かが先に共有終了にして、まだShareContentManager.Instance.RecvStopSharePDFContent(hostuuid) が
                // した場合はここは呼ばない
                if (IsSharing())
                {
                    // IsSharing guards against stopping twice when a stop already arrived and
                    // reset the mode to None.
                    RecvStopSharePDFContent(hostUUID_);
                }
            }
            else if (UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid == uuid)
            {
                // 退室したのがユーザー自身だった場合
                if (shareRestartInfo_.isView_)
                {
                    // 共有リスタートUIを消す処理
                    shareRestartInfo_.Close();
                }

                // The local user left: host and mode are reset and the participant list is
                // emptied.
                hostUUID_ = string.Empty;
                curShareType_ = ShareType.None;
                shareUserIdList_.Clear();
            }
        }

        /// <summary>
        /// 共有再開待機画面表示
        /// </summary>
        public void ShareRestartView()
        {
            // The popup is only forgotten, not closed. RecvStartSharePDFContent then sees isView_
            // set and leaves the popup alone.
            shareContentPopup_ = null;
            shareRestartInfo_.Open();
        }

        /// <summary>
        /// 共有停止画面表示
        /// </summary>
        public void ShareStopView(ContentParam contentParam)
        {
            // The stop view opens only if Initialize found it.
            if (shareStopInfo_)
            {
                shareStopInfo_.Open(contentParam);
            }
        }

        /// <summary>
        /// 指定した名前のPDF表示ギミックを取得
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public IW_PDFDisplay GetTargetPDFDisplay(string displayName)
        {
            // Returns the first display whose name matches, or null when none does.
            IW_PDFDisplay hitDisplay = null;
            var bridgeGimmick = IW_Bridge.Instance.BridgeGimmick;
            foreach (var pdfDisplay in bridgeGimmick.pdfDisplayList)
            {
                if (pdfDisplay.GimmickName == displayName)
                {
                    hitDisplay = pdfDisplay;
                    break;
                }
            }

            return hitDisplay;
        }

        /// <summary>
        /// 自分自身の役割を示すGradeIDを取得
        /// </summary>
        /// <returns></returns>
        public int GetMyGradeIdByMySelf()
        {
            // Returns -1 when the room has no staff entry for the local user.
            string uuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            StaffInfo staffInfo = RoomInfoManager.Instance.GetStaffInfo(uuid);
            if (staffInfo != null)
            {
                return (int)staffInfo.gradeId;
            }

            return -1;
        }

        /// <summary>
        /// 自分自身が共有を開始したかのBool確認
        /// </summary>
        /// <returns></returns>
        public bool IsShareHostByMySelf()
        {
            // An empty hostUUID_ always means not host; otherwise the result is a plain string
            // comparison with the login UUID.
            bool isHost = false;

            string uuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            if (string.IsNullOrEmpty(hostUUID_) == true)
            {
                isHost = false;
            }
            else
            {
                if (hostUUID_ == uuid)
                {
                    isHost = true;
                }
            }

            return isHost;
        }

        /// <summary>
        /// 共有中かのBool確認
        /// </summary>
        /// <returns></returns>
        public bool IsSharing()
        {
            // Derived only from curShareType_: None gives false, Private and Broad give true.
            bool isSharing = false;

            switch (curShareType_)
            {
                case ShareType.None:
                    isSharing = false;
                    break;
                case ShareType.Private:
                    isSharing = true;
                    break;
                case ShareType.Broad:
                    isSharing = true;
                    break;
            }

            return isSharing;
        }

        /// <summary>
        /// ShareContentParamが共有中かのBool確認
        /// </summary>
        /// <returns></returns>
        public bool IsSharingContentParam()
        {
            // Checks the UI mode of curContentParam_ rather than curShareType_, so it is false
            // after Initialize, where uiType is None.
            return curContentParam_.uiType == PdfContentViewer.uiType.Sharing;
        }

        /// <summary>
        /// Hides the restart view and the paging UI, then removes this object.
        /// </summary>
        public void Destroy()
        {
            // 共有リスタート中の場合は消す
            if (shareRestartInfo_)
            {
                shareRestartInfo_.Close();
            }

            // 共有PaingUI中の場合は消す
            if (shareContentPagingUi_)
            {
                shareContentPagingUi_.SetDispPagingUi(false);
            }

            // The one-argument call selects UnityEngine.Object.Destroy, not this parameterless
            // method, so it does not recurse; Unity removes the object after the current frame's
            // update.
            Destroy(gameObject);
        }
    }
}

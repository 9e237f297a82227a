/*
 * Switches the main camera into an isolated 3D inspection view of one object and back, dispatches
 * wildcard local-notify actions to web view, browser, PDF or image display, and converts a
 * wildcard thumbnail gimmick into a specific content type by attaching or removing video, PDF and
 * share-camera components. Entering stores the previous culling mask, camera mode, target objects
 * and UI canvas in fields that ExitViewMode later reads to undo the change, so exit depends on a
 * prior entry. Each ChangeWildcardTo method inspects only the first trigger that has a cluster and
 * proceeds only when that cluster's first LocalNotify action is a wildcard. It then deletes the
 * helpers the new content does not use and tells the action its new mode. Video menus, screens and
 * share-camera menus are tracked in instance lists and matched back to thumbnails by monitor name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Device;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using ImageDistribution;

namespace Delta.VtClient.Gimmick
{
    // 3DView
    public partial class IW_BridgeGimmick: MonoBehaviour
    {
        /// <summary>
        /// Coroutine that first blocks player control and waits until the avatar stands still. It
        /// then moves obj and its stands onto ViewLayer and renders only that layer. It switches to
        /// the ViewProduct camera mode aimed at obj, hides the menus and avatar, and spawns the 3D
        /// view UI, whose controls call back into ExitViewMode and setBG.
        /// </summary>
        IEnumerator EnterViewModeAsync( GameObject obj, GameObject[] dodai)
        {
            // ExitViewMode removes this same key from the stacker, so the two strings must match.
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("3DViewMode");
            // Yields one frame per check while the avatar is jumping, falling or moving, so the
            // layer and camera changes only start once all three are false.
            while (SingletonMonoBehaviour<MoveManager>.Instance.IsJumping || SingletonMonoBehaviour<MoveManager>.Instance.IsFalling || SingletonMonoBehaviour<MoveManager>.Instance.IsMoving())
            { 
                yield return null; 
            }

            // obj and every stand go onto ViewLayer so that the culling mask set below draws them
            // and nothing else.
            obj.layer = ViewLayer;
            foreach (var d in dodai)
            { 
                d.layer = ViewLayer;
            }
            // targetObjects_ is rebuilt on each entry as obj followed by the stands; ExitViewMode
            // walks this list to move each one back to the Default layer.
            targetObjects_.Clear();
            targetObjects_.Add(obj);
            targetObjects_.AddRange(dodai);
            
            // cullingMask setting
            lastCullingMask = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.cullingMask;
            // Shifting 1 left by the layer index leaves a single bit set, e.g. ViewLayer 8 gives
            // mask 256, so only that layer is drawn; the previous mask was saved just above for
            // ExitViewMode.
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.cullingMask = 1 << ViewLayer;
            // With Color clearing, the background is the solid colour that setBG writes instead of
            // the skybox.
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.clearFlags = CameraClearFlags.Color;
            
            // Saved so that ExitViewMode can return to whatever camera mode was active before this
            // view.
            lastCameraMode = CameraModeManager.CurrentCameraMode;
            // The hard cast requires the active MoveController to be a MoveControllerNonVR; any
            // other type throws InvalidCastException here.
            MoveControllerNonVR ctrl = (MoveControllerNonVR)SingletonMonoBehaviour<MoveController>.Instance;
            ctrl.ChangeCameraMode(CameraMode.ViewProduct);
            // Initialize must come after ChangeCameraMode because it is called on the mode
            // instance that the switch has just made current.
            ctrl.cameraModeMgr.CurrentCameraModeInstance.Initialize(obj);
            // The main menu, its pile-up panel and the avatar object are hidden here and shown
            // again in ExitViewMode.
            MainMenu.Instance.gameObject.SetActive(false);
            MainMenu.Instance.PileUp.gameObject.SetActive(false);
            SingletonMonoBehaviour<MoveController>.Instance.SetActiveObject(false);
            
            // create 
            canvas = Instantiate<GameObject>(tmp_canvas);
            // The instance kept in canvas is destroyed by ExitViewMode; its Ui3DView buttons and
            // toggles are wired below.
            var ui3d = canvas.GetComponent<Ui3DView>();
            // button1 leaves the view, while button2 runs Initialize again on the current mode
            // with obj, putting the camera back to its starting view of the object.
            ui3d.button1.AddAction(ExitViewMode);
            ui3d.button2.AddAction(() => ctrl.cameraModeMgr.CurrentCameraModeInstance.Initialize(obj));
            // Each of the three toggles sets one fixed background colour: white, black or gray.
            ui3d.toggle1.AddAction(() => setBG(Color.white));
            ui3d.toggle2.AddAction(() => setBG(Color.black));
            ui3d.toggle3.AddAction(() => setBG(Color.gray));
            // Turning toggle3 on and calling setBG with gray together make the UI state and the
            // camera background agree from the start.
            ui3d.toggle3.SetOn();
            setBG(Color.gray);
            // The zoom control starts at the middle value 0.5.
            ui3d.setZoomValue(0.5f);
        }

        /// <summary>
        /// Writes the main camera's background colour, which is only visible while clearFlags is
        /// Color, as set on entry.
        /// </summary>
        static void setBG(Color color)
        {
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.backgroundColor = color;
        }

        /// <summary>
        /// 3Dビューモードを終了する
        /// </summary>
        public void ExitViewMode()
        {
            // Returns at once unless ViewMode is true, and clears the flag before undoing
            // anything, so a second call does nothing.
            if (!ViewMode) { return; }
            ViewMode = false;
            
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("3DViewMode");
            
            // Every object recorded on entry goes to the Default layer, whatever layer it had
            // before the view started.
            var def_layer = LayerMask.NameToLayer("Default");
            foreach (var t in targetObjects_)
            {
                t.layer = def_layer;
            }
            // The culling mask is restored from the saved value, whereas clearFlags is set to
            // Skybox rather than restored.
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.cullingMask = lastCullingMask;
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.clearFlags = CameraClearFlags.Skybox;

            // GoBackGhost runs on the view-product mode instance before ChangeCameraMode replaces
            // it with the mode saved on entry.
            MoveControllerNonVR ctrl = (MoveControllerNonVR)SingletonMonoBehaviour<MoveController>.Instance;
            (ctrl.cameraModeMgr.CurrentCameraModeInstance as ViewProductCameraMode).GoBackGhost();
            ctrl.ChangeCameraMode(lastCameraMode);
            
            // Mirrors the hiding done on entry: the menus and the avatar object become active
            // again.
            MainMenu.Instance.gameObject.SetActive(true);
            MainMenu.Instance.PileUp.gameObject.SetActive(true);
            SingletonMonoBehaviour<MoveController>.Instance.SetActiveObject(true);
            // Destroys the UI instance spawned by EnterViewModeAsync, which also drops the button
            // and toggle callbacks wired to it.
            Destroy(canvas);
        }

        #region WildCard
        
        /// <summary>
        /// Opens the action's web-view URL in the in-app web view with true as the second argument;
        /// rBase is not used.
        /// </summary>
        private void LocalNotify_WildCard_OpenWebView(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            // webView
            OpenByWebView(rThis.GetWebViewURL(), true);                    
        }
        
        /// <summary>
        /// Hands the action's browser URL to DeltaUtility.OpenUrl; rBase is not used.
        /// </summary>
        private void LocalNotify_WildCard_OpenBrowser(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            // ブラウザ
            DeltaUtility.OpenUrl(rThis.GetBrowserURL());
        }
        
        /// <summary>
        /// Shows the PDF full-screen only when the gimmick object carries an IW_PDFDisplay;
        /// otherwise the notification has no effect.
        /// </summary>
        private void LocalNotify_WildCard_OpenPDF(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            // PDF
            if (rBase.TryGetComponent<IW_PDFDisplay>(out var pdfdisp))
            {
                SetPDFFullScreenView(pdfdisp);
            }
        }

        /// <summary>
        /// Starts loading the action's image URL. The URL is mapped to a unique file name and page
        /// number, and a download finish handler is registered for it.
        /// </summary>
        private void LocalNotify_WildCard_OpenImage(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            // 画像
            var imageDownloadFinish = new ImageDownloadFinish();
            var url = rThis.GetImageURL();
            var uniqueFilename = "";
            uint pageNumber = 0;
            // Fills uniqueFilename and pageNumber from the URL; the empty string and 0 above are
            // only initial values for these out arguments.
            PDFOverrideURLtoFileName(url, out uniqueFilename, out pageNumber);
            
            // When AddNewThumbnailDownloadURL returns false, the same ImageDownloadFinish object
            // is registered through AddLoadReserve under the unique file name instead.
            if (!AddNewThumbnailDownloadURL(url, uniqueFilename, pageNumber, false, imageDownloadFinish))
            {
                AddLoadReserve(uniqueFilename, imageDownloadFinish);
            }
        }
        #endregion

        #region disp change

        // Wild Card から初期化
        void ChangeWildcardDefault(IW_Thumbnail thumbnail)
        {
            // Resets a thumbnail to its wildcard default. Only the first trigger that has an
            // IW_GimmickTriggerCluster is examined, and the loop breaks after it whether or not a
            // LocalNotify action was found.
            foreach (var trigger in thumbnail.GetTriggerList())
            {
                if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out var tClu))
                {
                    // WildCard判定してWildCard用のアクションを削除
                    var webAction = (IW_GimmickAction_LocalNotify) tClu.FindActionFirst(IW_GimmickActionType.GimmickAction_LocalNotify);
                    if (webAction != null)
                    {
                        // The distance reset and component removal happen only for a wildcard
                        // action, but ChangeWildCardDefault below runs on any LocalNotify action
                        // found.
                        if (webAction.IsWildCardNotify())
                        {
                            // 20 is the operating distance every conversion in this file uses,
                            // except the video ones (which take distance or the rect diagonal) and
                            // share camera (which takes range).
                            thumbnail.OperatingDistance = 20f;
                            
                            // Removing all three helper kinds leaves the thumbnail with no video,
                            // PDF or share-camera state.
                            DeleteWebVideoPlayerComp(thumbnail);
                            DeletePDFDisplayComp(thumbnail);
                            DeleteShareCameraPlayerMenu(thumbnail);
                            
                        }
                        webAction.ChangeWildCardDefault();
                    }
                    break;
                }
            }   
        }
        
        /// <summary>
        /// ---Wild Card → WebView
        /// </summary>
        void ChangeWildcardToWebView(IW_Thumbnail thumbnail, string openURL)
        {
            // Turns a wildcard thumbnail into a web-view link. Like the other conversions, it
            // leaves the thumbnail unchanged when the first cluster's LocalNotify action is
            // missing or is not a wildcard.
            foreach (var trigger in thumbnail.GetTriggerList())
            {
                if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out var tClu))
                {
                    // WildCard判定してWildCard用のアクションを削除
                    var webAction = (IW_GimmickAction_LocalNotify) tClu.FindActionFirst(IW_GimmickActionType.GimmickAction_LocalNotify);
                    if (webAction == null || !webAction.IsWildCardNotify()) { break; }
                    
                    // 処理
                    thumbnail.OperatingDistance = 20f;
                    // The web-view mode keeps none of the helper components, so video, PDF and
                    // share camera are all removed before the action switches mode.
                    DeleteWebVideoPlayerComp(thumbnail);
                    DeletePDFDisplayComp(thumbnail);
                    DeleteShareCameraPlayerMenu(thumbnail);
                    
                    // WebView
                    webAction.ChangeWebView(openURL);
                    
                    break;
                }
            }   
        }
        
        /// <summary>
        /// ---Wild Card → Browser
        /// </summary>
        void ChangeWildcardToBrowser(IW_Thumbnail thumbnail, string openURL)
        {

            // Same sequence as the web-view conversion, ending in ChangeBrowser so the action
            // opens the URL in a browser instead.
            foreach (var trigger in thumbnail.GetTriggerList())
            {
                
                if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out var tClu))
                {
                    // WildCard判定してWildCard用のアクションを削除
                    var webAction = (IW_GimmickAction_LocalNotify) tClu.FindActionFirst(IW_GimmickActionType.GimmickAction_LocalNotify);
                    if (webAction == null || !webAction.IsWildCardNotify()) { break; }
                    
                    // 処理
                    thumbnail.OperatingDistance = 20f;
                    DeleteWebVideoPlayerComp(thumbnail);
                    DeletePDFDisplayComp(thumbnail);
                    DeleteShareCameraPlayerMenu(thumbnail);
                    
                    // Browser
                    webAction.ChangeBrowser(openURL);
                    
                    break;
                }
            }   
        }
        
        /// <summary>
        /// ---Wild Card → PDF
        /// </summary>
        void ChangeWildcardToPDF(IW_Thumbnail thumbnail, string pdfURL, bool isSave, bool isSync, bool isAvailableToAllUsers)
        {

            // Turns a wildcard thumbnail into a PDF display. The URL is registered to get an id,
            // an IW_PDFDisplay is created or reused and pointed at that id and the thumbnail's
            // mesh, and then the video and share-camera helpers are removed.
            foreach (var trigger in thumbnail.GetTriggerList())
            {
                if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out var tClu))
                {
                    // WildCard判定してWildCard用のアクションを削除
                    var webAction = (IW_GimmickAction_LocalNotify) tClu.FindActionFirst(IW_GimmickActionType.GimmickAction_LocalNotify);
                    if (webAction == null || !webAction.IsWildCardNotify()) { break; }
                    
                    // 処理
                    thumbnail.OperatingDistance = 20f;
                    // AppendPDFList returns the id that is later stored in the display's Index and
                    // passed to ChangePDF; isSave is forwarded to it.
                    int resultId = AppendPDFList(pdfURL, isSave);
                    
                    // IW_PDFDisplayの初期化
                    if(!thumbnail.TryGetComponent<IW_PDFDisplay>(out var pdfdisp))
                    {
                        // A new display is named after the gimmick and its file-name override list
                        // is adjusted with 1. It is also added to pdfDisplayList_ so that
                        // DeletePDFDisplayComp can remove it later.
                        pdfdisp = thumbnail.gameObject.AddComponent<IW_PDFDisplay>();
                        pdfdisp.ChangeGimmickName(thumbnail.GimmickName);
                        pdfdisp.AdjustPdfFileNameOverrideList(1);
                        pdfDisplayList_.Add(pdfdisp);
                    }
                    // Whether the display is new or reused, its Index becomes a one-element list
                    // holding resultId and its only display target is the thumbnail's own
                    // MeshRenderer, replacing any earlier settings.
                    List<int> lstInt = new List<int>();
                    IW_PDFDisplayBase.PDFDisplayTargetData data = new IW_PDFDisplayBase.PDFDisplayTargetData();
                    lstInt.Add(resultId);
                    pdfdisp.Index = lstInt;
                    List<IW_PDFDisplayBase.PDFDisplayTargetData> displayTargetDataList = new List<IW_PDFDisplayBase.PDFDisplayTargetData>();
                    data.displayMesh_ = thumbnail.GetComponent<MeshRenderer>();
                    displayTargetDataList.Add(data);
                    pdfdisp.SetDisplayTargetList(displayTargetDataList);
                    
                    // 他のものを削除
                    DeleteWebVideoPlayerComp(thumbnail);
                    DeleteShareCameraPlayerMenu(thumbnail);
                    
                    // Convert.ToInt32 turns each flag into 1 for true and 0 for false before it
                    // reaches the action.
                    webAction.ChangePDF(pdfURL, resultId, Convert.ToInt32(isSync), Convert.ToInt32(isAvailableToAllUsers));
                    
                    break;
                }
            }   
        }
        
        /// <summary>
        /// ---Wild Card → ADVPro
        /// </summary>
        void ChangeWildcardToADVPro(GimmickSettingPopup.GimmickType gimmickType, IW_Thumbnail thumbnail, string monitorName, float distance, bool isSync, bool isLoop, bool isAutoPlay, bool isWorldMessage = false)
        {

            // Turns a wildcard thumbnail into a video monitor with a spherical area of the given
            // distance. A missing IW_WebVideoPlayer is added and a player menu and screen are
            // created under the thumbnail; an existing player is stopped and reconfigured.
            foreach (var trigger in thumbnail.GetTriggerList())
            {
                if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out var tClu))
                {
                    // WildCard判定してWildCard用のアクションを削除
                    var webAction = (IW_GimmickAction_LocalNotify) tClu.FindActionFirst(IW_GimmickActionType.GimmickAction_LocalNotify);
                    if (webAction == null || !webAction.IsWildCardNotify()) { break; }
                    
                    // 処理
                    thumbnail.OperatingDistance = distance;
                    
                    // IW_WebVideoPlayerの初期化
                    IW_WebVideoPlayer videoComp = null; 
                    // First-time path: the player starts not playing, with AreaType 0 and
                    // SettedDistance. It is added to webVideoPlayerList_ so that
                    // DeleteWebVideoPlayerComp can later remove it.
                    if(!thumbnail.TryGetComponent<IW_WebVideoPlayer>(out videoComp))
                    {
                        videoComp = thumbnail.gameObject.AddComponent<IW_WebVideoPlayer>();
                        videoComp.TryPlay    = false;                  // 再生してるかどうか
                        videoComp.AreaType   = 0;                      // ThumbNailはSphere固定
                        videoComp.SettedDistance = distance;
                        
                        videoComp.SetMonitorName(monitorName);          // モニタ名設定
                        webVideoPlayerList_.Add(videoComp);             //次回用にリスト追加
                        // The loop setting is stored in VideoSelector under the monitor name, not
                        // on the component.
                        VideoSelector.SetVideoLoop(monitorName, isLoop);
                        videoComp.AutoPlay = isAutoPlay;              // 再生時のスタートからの再生を行うか
                        videoComp.MovieSync = isSync;                // 動画の同期再生対応する
                        
                        // Webビデオシステムの生成
                        var trans = thumbnail.GetComponent<Transform>();
                        // The menu and screen are parented to the thumbnail's transform and kept
                        // in their lists so that deletion can find them by monitor name; the third
                        // Initialize argument is true only for MovieLive.
                        var webPlayerMenu = WebVideoPlayerMenu.CreateWebPlayerMenu(trans);
                        webPlayerMenu.Initialize(monitorName, isSync,
                            gimmickType == GimmickSettingPopup.GimmickType.MovieLive);
                        webVideoPlayerMenuInsList.Add(webPlayerMenu);

                        var webVideoScreen = WebVideoScreen.CreateWebVideoScreen(trans);
                        webVideoScreen.Initialize(monitorName);
                        webVideoScreenInsList.Add(webVideoScreen);

                        // モニターMesh取得渡し
                        if (webVideoScreen.TryGetComponent<MeshRenderer>(out var mr)) 
                        {
                            // When the created screen has a MeshRenderer, it is handed to the
                            // player as its monitor mesh.
                            videoComp.SetMonitorMesh(mr);
                        }
                    }
                    else
                    {
                        // 再生停止処理
                        if(thumbnail.TryGetComponent<IW_WebVideoPlayer>(out videoComp)) 
                            StopPlayVideoSetup(videoComp);
                        
                        // IW_WebVideoPlayerの初期化
                        videoComp.TryPlay    = false;                  // 再生してるかどうか
                        // Reuse path: playback was stopped just above, and the same fields as in
                        // the first-time path are now rewritten.
                        videoComp.AreaType   = 0;                      // ThumbNailはSphere固定
                        videoComp.SettedDistance = distance;
                        
                        videoComp.SetMonitorName(monitorName);          // モニタ名設定
                        VideoSelector.SetVideoLoop(monitorName, isLoop);
                        videoComp.AutoPlay = isAutoPlay;              // 再生時のスタートからの再生を行うか
                        videoComp.MovieSync = isSync;                // 動画の同期再生対応する                 
                        // When any menus exist, only those whose monitorName equals monitorName
                        // are initialised again, and no menu or screen is created even if none
                        // match. Only an empty list leads to creating a new menu and screen.
                        if (webVideoPlayerMenuInsList.Count!=0) 
                        {
                            // 外部要因でWebビデオ済みシステムの生成は既に行われている場合の処理
                            foreach (var obj in webVideoPlayerMenuInsList) 
                            {
                                if (obj.monitorName == monitorName)
                                {
                                    obj.Initialize(monitorName, isSync,
                                        gimmickType == GimmickSettingPopup.GimmickType.MovieLive);
                                }
                            }
                        }
                        else 
                        {
                            // 外部要因入りではなくここでWebビデオ済みシステムの生成は行われている場合の処理
                            var trans = thumbnail.GetComponent<Transform>();
                            var webPlayerMenu = WebVideoPlayerMenu.CreateWebPlayerMenu(trans);
                            webPlayerMenu.Initialize(monitorName, isSync,
                                gimmickType == GimmickSettingPopup.GimmickType.MovieLive);
                            webVideoPlayerMenuInsList.Add(webPlayerMenu);

                            var webVideoScreen = WebVideoScreen.CreateWebVideoScreen(trans);
                            webVideoScreen.Initialize(monitorName);
                            webVideoScreenInsList.Add(webVideoScreen);
                            
                            // モニターMesh取得渡し
                            if (webVideoScreen.TryGetComponent<MeshRenderer>(out var mr)) 
                            {
                                videoComp.SetMonitorMesh(mr);
                            }
                        }
                    }
                    // The player component stays in this mode, so after setting its progress-bar
                    // rule only the PDF and share-camera helpers are removed.
                    SetDispMovieFullScreenUi(gimmickType, videoComp, isSync);
                    
                    // 他のものを削除
                    DeletePDFDisplayComp(thumbnail);
                    DeleteShareCameraPlayerMenu(thumbnail);
                    
                    // web画面表示用のオブジェクトにビデオ再生用のコンポーネントを初期化
                    if (thumbnail.VideoPlayerArea != null)
                    {
                        Debug.LogError("新しくhumbを追加");
                        // When the thumbnail has a VideoPlayerArea, that area is given this
                        // player; SetColliderArea below receives the same area value either way.
                        thumbnail.VideoPlayerArea.SetWebVideoPlayer(videoComp);
                    }

                    videoComp.SetColliderArea(thumbnail.VideoPlayerArea);
                    
                    // The action is switched to video mode under monitorName last, after the
                    // component setup is complete.
                    webAction.ChangeADVPro(monitorName);
                    
                    break;
                }
            }   
        }
        
        /// <summary>
        /// ---Wild Card → ADVPro PolygonArea
        /// </summary>
        void ChangeWildcardToADVPro(GimmickSettingPopup.GimmickType gimmickType, IW_Thumbnail thumbnail, string monitorName, float width, float depth, bool isSync, bool isLoop, bool isAutoPlay, bool isWorldMessage = false)
        {

            // Variant for a rectangular area: width and depth describe the area, and the operating
            // distance is its diagonal.
            foreach (var trigger in thumbnail.GetTriggerList())
            {
                if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out var tClu))
                {
                    // WildCard判定してWildCard用のアクションを削除
                    var webAction = (IW_GimmickAction_LocalNotify) tClu.FindActionFirst(IW_GimmickActionType.GimmickAction_LocalNotify);
                    if (webAction == null || !webAction.IsWildCardNotify()) { break; }
                    
                    // ADVProの設定
                    Vector2 setRect = new Vector2(width, depth);
                    // The distance is the length of the vector (width, depth), e.g. width 3 and
                    // depth 4 give 5.
                    float distance = setRect.magnitude;
                    
                    // 処理
                    thumbnail.OperatingDistance = distance;
                    
                    // IW_WebVideoPlayerの初期化
                    IW_WebVideoPlayer videoComp = null;
                    
                    // 完全新規の時はAddComponentして設定する
                    if(!thumbnail.TryGetComponent<IW_WebVideoPlayer>(out videoComp))
                    {
                        // First-time path as in the sphere variant, but with AreaType 1 and
                        // SettedRect holding width and depth.
                        videoComp = thumbnail.gameObject.AddComponent<IW_WebVideoPlayer>();
                        videoComp.TryPlay    = false;                  // 再生してるかどうか
                        videoComp.AreaType   = 1;                      // Squareに配置
                        videoComp.SettedRect = setRect;
                        
                        videoComp.SetMonitorName(monitorName);          // モニタ名設定
                        webVideoPlayerList_.Add(videoComp);             //次回用にリスト追加
                        VideoSelector.SetVideoLoop(monitorName, isLoop);
                        videoComp.AutoPlay = isAutoPlay;              // 再生時のスタートからの再生を行うか
                        videoComp.MovieSync = isSync;                // 動画の同期再生対応する

                        // Webビデオシステムの生成
                        var trans = thumbnail.GetComponent<Transform>();
                        var webPlayerMenu = WebVideoPlayerMenu.CreateWebPlayerMenu(trans);
                        webPlayerMenu.Initialize(monitorName, isSync,
                            gimmickType == GimmickSettingPopup.GimmickType.MovieLive);
                        webVideoPlayerMenuInsList.Add(webPlayerMenu);
                        
                        var webVideoScreen = WebVideoScreen.CreateWebVideoScreen(trans);
                        webVideoScreen.Initialize(monitorName);
                        webVideoScreenInsList.Add(webVideoScreen);

                        // モニターMesh取得渡し
                        if (webVideoScreen.TryGetComponent<MeshRenderer>(out var mr)) 
                        {
                            videoComp.SetMonitorMesh(mr);
                        }
                    }
                    else if(thumbnail.TryGetComponent<IW_WebVideoPlayer>(out videoComp))
                    {
                        // 再生停止処理
                        StopPlayVideoSetup(videoComp);
                        // 既存の場合はコンポーネントのみで行うため設定をADD
                        videoComp.TryPlay    = false;                  // 再生してるかどうか
                        // Existing player: playback was stopped above, and then area type, rect,
                        // monitor name, loop, autoplay and sync are rewritten.
                        videoComp.AreaType   = 1;                      // Squareに配置
                        videoComp.SettedRect = setRect;
                        
                        videoComp.SetMonitorName(monitorName);          // モニタ名設定
                        // 実行中の変更部分
                        VideoSelector.SetVideoLoop(monitorName, isLoop);
                        videoComp.AutoPlay = isAutoPlay;              // 再生時のスタートからの再生を行うか
                        videoComp.MovieSync = isSync;                // 動画の同期再生対応する
                        // Same rule as the sphere variant: if any menus exist, only those with a
                        // matching name are initialised again, and a new menu and screen are
                        // created only when the list is empty.
                        if (webVideoPlayerMenuInsList.Count!=0) 
                        {
                            // 外部要因でWebビデオ済みシステムの生成は既に行われている場合の処理
                            foreach (var obj in webVideoPlayerMenuInsList) 
                            {
                                if (obj.monitorName == monitorName)
                                {
                                    obj.Initialize(monitorName, isSync,
                                        gimmickType == GimmickSettingPopup.GimmickType.MovieLive);
                                        
                                }
                            }
                        }
                        else 
                        {
                            // 外部要因入りではなくここでWebビデオ済みシステムの生成は行われている場合の処理
                            var trans = thumbnail.GetComponent<Transform>();
                            var webPlayerMenu = WebVideoPlayerMenu.CreateWebPlayerMenu(trans);
                            webPlayerMenu.Initialize(monitorName, isSync,
                                gimmickType == GimmickSettingPopup.GimmickType.MovieLive);
                            webVideoPlayerMenuInsList.Add(webPlayerMenu);
                            
                            var webVideoScreen = WebVideoScreen.CreateWebVideoScreen(trans);
                            webVideoScreen.Initialize(monitorName);
                            webVideoScreenInsList.Add(webVideoScreen);
                            
                            // モニターMesh取得渡し
                            if (webVideoScreen.TryGetComponent<MeshRenderer>(out var mr)) 
                            {
                                videoComp.SetMonitorMesh(mr);
                            }
                        }
                    }
                    
                    // From here on, the steps match the sphere variant: progress-bar rule, removal
                    // of PDF and share camera, collider area, and the action switch.
                    SetDispMovieFullScreenUi(gimmickType, videoComp, isSync);
                    
                    // 他のものを削除
                    DeletePDFDisplayComp(thumbnail);
                    DeleteShareCameraPlayerMenu(thumbnail);
                    
                    // web画面表示用のオブジェクトにビデオ再生用のコンポーネントを初期化
                    if (thumbnail.VideoPlayerArea != null)
                    {
                        Debug.LogError("新しくhumbを追加");
                        thumbnail.VideoPlayerArea.SetWebVideoPlayer(videoComp);
                    }

                    videoComp.SetColliderArea(thumbnail.VideoPlayerArea);
                    
                    webAction.ChangeADVPro(monitorName);
                    
                    break;
                }
            }   
        }
        
        /// <summary>
        /// ---Wild Card → ImageView
        /// </summary>
        void ChangeWildcardToImage(IW_Thumbnail thumbnail, string imageURL)
        {

            // Turns a wildcard thumbnail into an image. All helper components are removed, and the
            // action gets the image URL with false and an empty string as its other arguments.
            foreach (var trigger in thumbnail.GetTriggerList())
            {
                if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out var tClu))
                {
                    // WildCard判定してWildCard用のアクションを削除
                    var webAction = (IW_GimmickAction_LocalNotify) tClu.FindActionFirst(IW_GimmickActionType.GimmickAction_LocalNotify);
                    if (webAction == null || !webAction.IsWildCardNotify()) { break; }
                    
                    // 処理
                    thumbnail.OperatingDistance = 20f;
                    
                    // 他のものを削除
                    DeleteWebVideoPlayerComp(thumbnail);
                    DeletePDFDisplayComp(thumbnail);
                    DeleteShareCameraPlayerMenu(thumbnail);
                    
                    webAction.ChangeImage(imageURL, false, "");
                    
                    break;
                }
            }
        }
        
        /// <summary>
        /// ---Wild Card → ShareCamera
        /// </summary>
        void ChangeWildcardToShareCamera(IW_Thumbnail thumbnail, float range, int bitrate, bool isAvailableToAllUsers)
        {
            
            // Any running webcam share on this thumbnail is stopped first, even when the trigger
            // check below ends without a change.
            SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.StopShareWebCam(thumbnail.gameObject, true);

            foreach (var trigger in thumbnail.GetTriggerList())
            {
                if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out var tClu))
                {
                    // WildCard判定してWildCard用のアクションを削除
                    var webAction = (IW_GimmickAction_LocalNotify)tClu.FindActionFirst(IW_GimmickActionType.GimmickAction_LocalNotify);
                    if (webAction == null || !webAction.IsWildCardNotify()) { break; }

                    //処理
                    thumbnail.OperatingDistance = range;

                    // 映像設定
                    AddShareCameraPlayerMenu(thumbnail);
                    
                    // 他のものを削除
                    DeleteWebVideoPlayerComp(thumbnail);
                    // Share camera keeps its own menu, registered just above, so only the video
                    // and PDF helpers are deleted.
                    DeletePDFDisplayComp(thumbnail);
                    
                    // The argument order differs from this method's parameters: range, then the 0
                    // or 1 availability flag, then bitrate.
                    webAction.ChangeShareCamera(range, Convert.ToInt32(isAvailableToAllUsers), bitrate);
                    
                    break;
                }
            }
        }
        
        #endregion
        
        #region facility 

        /// <summary>
        /// 動画ギミック説明画面の動画フルスクリーンボタン設定
        /// </summary>
        private void SetDispMovieFullScreenUi(GimmickSettingPopup.GimmickType gimmickType, IW_WebVideoPlayer webvideo, bool isSync)
        {
            // Sets only DisableProgressBar. MovieOnDemand with sync hides the bar unless the local
            // user is player-menu control staff, and without sync the bar is shown. MovieLive
            // always hides it, and other gimmick types leave the value unchanged.
            switch (gimmickType)
            {
                case GimmickSettingPopup.GimmickType.MovieOnDemand:
                {
                    // オンデマンド場合
                    if (isSync)
                    {
                        // 動画シンク
                        var myUuid = Delta.Avatar.UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
                        // The staff check uses the character uuid from the local user's login
                        // info.
                        if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsPlayerMenuControlStaff(myUuid))
                        {
                            // スタッフ以上か？
                            webvideo.DisableProgressBar = false;
                        }
                        else
                        {
                            webvideo.DisableProgressBar = true;
                        }
                    }
                    else
                    {
                        webvideo.DisableProgressBar = false;
                    }
                    break;
                }
                case GimmickSettingPopup.GimmickType.MovieLive:
                {
                    // Live場合
                    webvideo.DisableProgressBar = true;
                    break;
                }
            }
        }
        
        // Webビデオの削除
        private void DeleteWebVideoPlayerComp(IW_Thumbnail thumbnail)
        {
            // Does nothing when the thumbnail has no IW_WebVideoPlayer. Otherwise it stops
            // playback and destroys the menu and screen whose monitorName equals the gimmick name.
            // It then removes the player from webVideoPlayerList_ and destroys it together with
            // the ApplyToMesh component.
            if (thumbnail.GetComponent<IW_WebVideoPlayer>())
            {
                StopPlayVideoSetup( thumbnail.GetComponent<IW_WebVideoPlayer>());

                WebVideoPlayerMenu webVideoPlayerMenu = null;
                // When several menus share the name, the last match in the list is the one
                // removed.
                foreach (var obj in webVideoPlayerMenuInsList)
                {
                    if (obj.monitorName == thumbnail.GimmickName)
                    {
                        webVideoPlayerMenu = obj;
                    }
                }
                // Unity's bool conversion on the component skips the removal when no match was
                // found.
                if (webVideoPlayerMenu)
                {
                    webVideoPlayerMenuInsList.Remove(webVideoPlayerMenu);
                    webVideoPlayerMenu.Destroy();
                }

                WebVideoScreen webVideoScreen = null;
                foreach (var webScreen in webVideoScreenInsList)
                {
                    if (webScreen.monitorName == thumbnail.GimmickName)
                    {
                        webVideoScreen = webScreen;
                    }
                }

                if (webVideoScreen)
                {
                    webVideoScreenInsList.Remove(webVideoScreen);
                    webVideoScreen.Destroy();
                }
                
                
                // The player is removed from webVideoPlayerList_ before Destroy, so the list does
                // not keep a reference to the destroyed component.
                var webvideo = thumbnail.GetComponent<IW_WebVideoPlayer>();
                var atom = thumbnail.GetComponent<ApplyToMesh>();
                webVideoPlayerList_.Remove(webvideo);
                Destroy(webvideo);
                Destroy(atom);
            }
        }
        
        // PDFの削除
        private void DeletePDFDisplayComp(IW_Thumbnail thumbnail)
        {
            // Removes the PDF display from pdfDisplayList_ and destroys it; does nothing when the
            // thumbnail has none.
            if (thumbnail.GetComponent<IW_PDFDisplay>())
            {
                var pdfdisp = thumbnail.GetComponent<IW_PDFDisplay>();
                pdfDisplayList_.Remove(pdfdisp);
                Destroy(pdfdisp);
            }
        }
        
        // ShareCameraの登録
        private void AddShareCameraPlayerMenu(IW_Thumbnail thumbnail)
        {
            // shareCameraList_ guards against duplicates, so each thumbnail gets at most one menu
            // however often this is called.
            if (!shareCameraList_.Contains(thumbnail))
            {
                shareCameraList_.Add(thumbnail);

                // The menu is created under the thumbnail's transform, initialised with the
                // gimmick name, and tracked in shareCameraPlayerMenuInsList so that deletion can
                // find it.
                var result = ShareCameraPlayerMenu.CreateShareCameraPlayerMenu(thumbnail.GetComponent<Transform>());
                result.Initialize(thumbnail.GimmickName);
                shareCameraPlayerMenuInsList.Add(result);
            }
        }
        
        // ShareCameraの削除
        private void DeleteShareCameraPlayerMenu(IW_Thumbnail thumbnail)
        {
            // Only registered thumbnails are touched. Sharing is stopped and the thumbnail
            // unregistered, then the last menu whose monitorName equals the gimmick name is
            // removed and destroyed.
            if (shareCameraList_.Contains(thumbnail))
            {
                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.StopShareWebCam(thumbnail.gameObject, true);
                shareCameraList_.Remove(thumbnail);
                
                ShareCameraPlayerMenu shareCamera = null;
                foreach (var cam in shareCameraPlayerMenuInsList)
                {
                    if (cam.monitorName == thumbnail.GimmickName)
                    {
                        shareCamera = cam;
                    }
                }
                
                if (shareCamera)
                {
                    shareCameraPlayerMenuInsList.Remove(shareCamera);
                    shareCamera.Destroy();
                }
            }
        }

        #endregion

        #region other code

        /// <summary>
        /// Returns the gimmicks_ list itself rather than a copy, so callers see and can change the
        /// same list.
        /// </summary>
        public List<GameObject> Gimmicks => gimmicks_;
        
        #endregion
    }
}

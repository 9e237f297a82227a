/*
 * Reacts to avatar enter, stay and exit events for several kinds of area: authority chat, web
 * video player, no-speaking, loud speaker, private speaker and gimmick-selectable areas. Each
 * handler first checks that the area belongs to a registered list, such as loudSpeakerAreaList_.
 * It then records or removes the area in a matching "Entering" list, and exit handlers only act on
 * areas found there. Loud and private speaker handlers pass the area to CheckPlayShareCamera,
 * which asks the server for each covered share-camera monitor's status and starts receiving, or
 * stops it on exit. Video handlers route to StartPlayVideoSetup and StopPlayVideoSetup, which
 * resolve a monitor by name through VideoSelector and resume local or server-synced playback.
 */
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Torin.CollisionSensing;
using RenderHeads.Media.AVProVideo;
using Delta.EditMode;
using UnityEngine.Video;
using static RenderHeads.Media.AVProVideo.MediaPlayer;
using UniRx;
using ImageDistribution;
using Delta.Avatar;
using Delta.PrivateSpeakArea;

namespace Delta.VtClient.Gimmick
{
    // @note: IW_BridgeGimmick 共有メディアの配置処理があるためローカル処理から変更しないように管理してください
    public partial class IW_BridgeGimmick : MonoBehaviour
    { 
        /// <summary>
        /// 共有カメラ表示機能がオン: create-room or portal-cnanel
        /// </summary>
        private void CheckPlayShareCamera(IW_AreaBase area, AreaDelegateType type)
        {
            // Until the bridge has finished its first thumbnail on/off check, every event type
            // returns here, EXIT included. An exit that arrives that early therefore stops no
            // receiver and clears no bookkeeping.
            if (!IW_Bridge.Instance.isEndFirstTimeThumbnailOnOffCheck)
            {
                return;
            }

            //  再生
            string userUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            // Collects the monitors this event applies to. Each share camera whose object
            // IsHitOfShareCameraMonitor reports inside the area is added, and the Contains check
            // keeps one entry per monitor.
            List<IW_Thumbnail> shareCameraList = new List<IW_Thumbnail>();
            foreach (var shareCamera in shareCameraList_)
            {
                // 同じGameObjectはリストに登録しない
                if (IsHitOfShareCameraMonitor(shareCamera.gameObject, area) && !shareCameraList.Contains(shareCamera))
                {
                    // 拡声器エリアかつ個別圏エリアに入ってる時はshareCameraList_に入れない
                    bool isOk = true;
                    // A loud speaker area skips a monitor that also lies inside an active private
                    // speaker area. For example, monitor M inside loud area L and active private
                    // area P is not handled when L fires. It is handled when P fires, because P is
                    // not a loud speaker area and skips this filter.
                    if (area is IW_LoudSpeakerArea)
                    {
                        foreach (var privateSpeakerArea in privateSpeakerAreaList_)
                        {
                            // Inactive private speaker areas (activeInHierarchy false) do not
                            // exclude a monitor. The first matching private area is enough to drop
                            // it, so the loop breaks there.
                            if (privateSpeakerArea.gameObject.activeInHierarchy && IsHitOfShareCameraMonitor(shareCamera.gameObject, privateSpeakerArea))
                            {
                                isOk = false;
                                break;
                            }
                        }
                    }
                    if (isOk) { shareCameraList.Add(shareCamera); }
                }
            }
            foreach (var shareCamera in shareCameraList)
            {
                // All three branches key their bookkeeping by GimmickName, so two monitors sharing
                // a name share one entry in the checked list and in the uuid dictionary.
                switch (type)
                {
                    case AreaDelegateType.INTO:
                        {
                        // Only the first user recorded for a gimmick name is kept. A later INTO
                        // leaves the existing uuid in place, and EXIT removes the entry only when
                        // the stored uuid matches.
                        if (!shareCameraPlayAreaIntoUserUuidDict.ContainsKey(shareCamera.GimmickName) )
                        {
                            shareCameraPlayAreaIntoUserUuidDict.Add(shareCamera.GimmickName, userUuid);
                        }
                        // The room id is converted with System.Convert.ToInt32, which throws if
                        // the value cannot be converted or exceeds the int range. That exception
                        // would leave the remaining monitors in this loop unhandled.
                        int roomId = System.Convert.ToInt32(RoomInfoManager.Instance.roomInfo.roomId);
                        string gimmickName = shareCamera.GimmickName;
                        var requestData = GimmickContentShareCameraStatusContainer.GetRequestData(roomId, gimmickName);
                        // The request runs asynchronously, and the success callback parses the
                        // shared WebRequestManager.Instance.JsonText. The lambda captures
                        // shareCamera, so each callback acts on the monitor that issued its
                        // request.
                        WebRequestManager.Instance.StartRequest(GimmickContentShareCameraStatusContainer.URL, WebRequestManager.ReceiveType.Json, requestData,
                            () =>
                            {
                                var response = GimmickContentShareCameraStatusContainer.GetResponse(WebRequestManager.Instance.JsonText);
                                // Any result other than "OK" is ignored silently, and no receiver
                                // is started.
                                if (response.__bas.result == "OK")
                                {
                                    GameObject shareCameraObj = shareCamera.gameObject;
                                    int status = response.__dat.status;
                                    int width = response.__dat.resolutionWidth;
                                    int height = response.__dat.resolutionHeight;
                                    // Only a cameraFlip value of exactly 1 flips the image. Zero
                                    // or any other value leaves it unflipped.
                                    bool flipFlag = response.__dat.cameraFlip == 1;
                                    string charUuid = response.__dat.shareCharacterUuid;
                                    // The integer sourceType from the response is cast straight to
                                    // the enum. Values matching neither WebCameraForShare nor
                                    // MonitorScreen fall through both branches below and start
                                    // nothing.
                                    ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType sourceType = (ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType)response.__dat.sourceType;

                                    // Status 1 is the only value that starts reception. Any other
                                    // status leaves the monitor as it is and does not stop an
                                    // existing receiver.
                                    if (status == 1)
                                    {
                                        var ids = ImageDistributionServiceManager.Instance;
                                        // @note: 受信お知らせ。
                                        if (sourceType == ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                                        {
                                            // 受信処理未実施なら受信を開始する。
                                            if (!ids.IsShareWebCamReceiverEnabled(shareCameraObj))
                                            {
                                                // Reception starts only when no web-camera receiver
                                                // is already enabled on this monitor, so repeated
                                                // INTO events do not restart a running stream.
                                                ids.PlayShareWebCamReceiver(charUuid, shareCameraObj, width, height, flipFlag);
                                            }
                                        }
                                        // モニター画面の場合。
                                        else if (sourceType == ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                                        {
                                            // 受信処理未実施なら受信を開始する。
                                            if (!ids.IsShareMonitorScreenReceiverEnabled(shareCameraObj))
                                            {
                                                // The same guard applies to monitor-screen sources,
                                                // using the separate
                                                // IsShareMonitorScreenReceiverEnabled check.
                                                ids.PlayShareMonitorScreenReceiver(charUuid, shareCameraObj, width, height, flipFlag);
                                            }
                                        }
                                    }
                                }
                            },
                            (ExitCode, err) =>
                            {
                                // Failure only logs the exit code. The uuid entry added above
                                // stays, and nothing retries; a later STAY can issue a new request
                                // only if this monitor's name is not in the checked list.
                                Debug.Log($"GimmickContentShareCameraStatus　ErrCode: {ExitCode.ToString()}");
                            }
                        );
                        break;
                        }
                    // STAY sends at most one status request per gimmick name until EXIT removes
                    // the name from shareCameraPlayAreaIntoCheckedList. INTO does not add to that
                    // list, so the first STAY after an INTO issues a second request. The enabled
                    // checks below keep it from starting a duplicate receiver.
                    case AreaDelegateType.STAY:
                        if (!shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                        {
                            if (!shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                            {
                                shareCameraPlayAreaIntoCheckedList.Add(shareCamera.GimmickName); // @note: 今回の処理をしたモニターとして記録。
                            }
                            if (!shareCameraPlayAreaIntoUserUuidDict.ContainsKey(shareCamera.GimmickName))
                            {
                                // Same first-user rule as INTO: an existing uuid for this gimmick
                                // name is kept.
                                shareCameraPlayAreaIntoUserUuidDict.Add(shareCamera.GimmickName, userUuid);
                            }
                            int roomId = System.Convert.ToInt32(RoomInfoManager.Instance.roomInfo.roomId);
                            string gimmickName = shareCamera.GimmickName;
                            var requestData = GimmickContentShareCameraStatusContainer.GetRequestData(roomId, gimmickName);
                            // Identical request and response handling to the INTO branch. Only the
                            // checked-list gating above differs between the two.
                            WebRequestManager.Instance.StartRequest(GimmickContentShareCameraStatusContainer.URL, WebRequestManager.ReceiveType.Json, requestData,
                                () =>
                                {
                                    var response = GimmickContentShareCameraStatusContainer.GetResponse(WebRequestManager.Instance.JsonText);
                                    if (response.__bas.result == "OK")
                                    {
                                        GameObject shareCameraObj = shareCamera.gameObject;
                                        int status = response.__dat.status;
                                        int width = response.__dat.resolutionWidth;
                                        int height = response.__dat.resolutionHeight;
                                        bool flipFlag = response.__dat.cameraFlip == 1;
                                        string charUuid = response.__dat.shareCharacterUuid;
                                        ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType sourceType = (ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType)response.__dat.sourceType;

                                        if (status == 1)
                                        {
                                            var ids = ImageDistributionServiceManager.Instance;
                                            // @note: 受信お知らせ。
                                            if (sourceType == ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                                            {
                                                // 受信処理未実施なら受信を開始する。
                                                if (!ids.IsShareWebCamReceiverEnabled(shareCameraObj))
                                                {
                                                    ids.PlayShareWebCamReceiver(charUuid, shareCameraObj, width, height, flipFlag);
                                                }
                                            }
                                            // モニター画面の場合。
                                            else if (sourceType == ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                                            {
                                                // 受信処理未実施なら受信を開始する。
                                                if (!ids.IsShareMonitorScreenReceiverEnabled(shareCameraObj))
                                                {
                                                    ids.PlayShareMonitorScreenReceiver(charUuid, shareCameraObj, width, height, flipFlag);
                                                }
                                            }
                                        }
                                    }
                                },
                                (ExitCode, err) =>
                                {
                                    Debug.Log($"GimmickContentShareCameraStatus　ErrCode: {ExitCode.ToString()}");
                                }
                            );
                        }
                        break;
                    // Removing the name from the checked list lets the next STAY for this monitor
                    // query the server again.
                    case AreaDelegateType.EXIT:
                        if (shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                        {
                            shareCameraPlayAreaIntoCheckedList.Remove(shareCamera.GimmickName); // @note: 今回の処理をしたモニターの記録を消す。
                        }
                        // Matching pairs are collected first and removed afterwards, because
                        // removing from a Dictionary while enumerating it throws
                        // InvalidOperationException. An entry is removed only when both the
                        // gimmick name and the stored uuid match the current user.
                        List<KeyValuePair<string, string>> removeTarget = new List<KeyValuePair<string, string>>();
                        foreach (var playUserInfo in shareCameraPlayAreaIntoUserUuidDict)
                        {
                            if (playUserInfo.Key == shareCamera.GimmickName)
                            {
                                if (playUserInfo.Value == userUuid) { removeTarget.Add(playUserInfo); }
                            }
                        }
                        foreach (var remove in removeTarget)
                        {
                            shareCameraPlayAreaIntoUserUuidDict.Remove(remove.Key);
                        }
                        GameObject gimmickObj = shareCamera.gameObject;

                        // The receiver is stopped on every EXIT, whether or not the uuid entry
                        // matched and whatever the server status was.
                        ImageDistributionServiceManager.Instance.StopShareCommon(gimmickObj);
                        break;
                }
            }
        }

        /// <summary>
        /// A registered chat authority area is only recorded in chatAreaListEntering_, then a
        /// warning is logged that the feature is unavailable. No chat permission changes here. The
        /// cast requires every registered entry to be an IW_AuthorityChatArea.
        /// </summary>
        private void OnAvatarHitDelegateAuthorityArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // エリア:チャット所得権限.
            if (chatAreaList_.Contains(thisComponent))
            {
                IW_AuthorityChatArea authArea = (IW_AuthorityChatArea)thisComponent;
                
                // Enterリストに登録.
                chatAreaListEntering_.Add(authArea);

                // 処理.
                Debug.LogWarning("OnAvatarHitDelegateAuthorityArea(): この機能は使用できません。");
            }
        }

        private void OnAvatarStayDelegateAuthorityArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
        }

        /// <summary>
        /// The area is removed from the entering list only if the hit handler added it. Apart from
        /// that, this only logs the same unavailability warning.
        /// </summary>
        private void OnAvatarExitDelegateAuthorityArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // エリア:チャット所得権限.
            if (chatAreaListEntering_.Contains(thisComponent))
            {
                IW_AuthorityChatArea authArea = (IW_AuthorityChatArea)thisComponent;

                // Enterリストから削除.
                chatAreaListEntering_.Remove(authArea);

                // 処理.
                Debug.LogWarning("OnAvatarExitDelegateAuthorityArea(): この機能は使用できません。");
            }
        }
        
        // @note: 滞在時はユーザーが途中で入った場合の処理を追記しました。
        private void OnAvatarStayDelegateWebVideoPlayer(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // The cast runs before the membership check, so this handler requires an
            // IW_WebVideoPlayerArea even for areas not in webVideoAreaList_.
            IW_WebVideoPlayerArea webPlayerArea = (IW_WebVideoPlayerArea)thisComponent;
            // 映像放送エリア.
            if (webVideoAreaList_.Contains(thisComponent))
            {
                // TryPlay marks a setup as already attempted. This keeps STAY from restarting
                // playback on every call. StartPlayVideoSetup resets it when the monitor is
                // missing, so a later STAY retries.
                if (webPlayerArea.WebVideoPlayer != null && !webPlayerArea.WebVideoPlayer.TryPlay)
                {
                    webPlayerArea.WebVideoPlayer.TryPlay = true;
                    StartPlayVideoSetup(webPlayerArea.WebVideoPlayer);
                }
            }
        }
        
        /// <summary>
        /// Entry registers the area as entered before attempting playback. On failure,
        /// StartPlayVideoSetup takes the area back out of webVideoAreaListEntering_.
        /// </summary>
        private void OnAvatarHitDelegateWebVideoPlayer(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_WebVideoPlayerArea webPlayerArea = (IW_WebVideoPlayerArea)thisComponent;

            // 映像放送エリア.
            if (webVideoAreaList_.Contains(thisComponent))
            {
                // Enterリストに登録.
                webVideoAreaListEntering_.Add(webPlayerArea);

                // @note: 以下の処理で各ユーザーがカメラを操作できてしまうのでは無いでしょうか？
                if (webPlayerArea.WebVideoPlayer != null && !webPlayerArea.WebVideoPlayer.TryPlay)
                {
                    webPlayerArea.WebVideoPlayer.TryPlay = true;
                    StartPlayVideoSetup(webPlayerArea.WebVideoPlayer);
                }
            }
        }

        /// <summary>
        /// Only areas still in the entering list stop playback. If the setup failed and removed the
        /// area, exit does nothing.
        /// </summary>
        private void OnAvatarExitDelegateWebVideoPlayer(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_WebVideoPlayerArea webPlayerArea = (IW_WebVideoPlayerArea)thisComponent;

            // 映像放送エリア.
            if (webVideoAreaListEntering_.Contains(thisComponent))
            {
                // Enterリストから削除.
                webVideoAreaListEntering_.Remove(webPlayerArea);

                // @note: 以下の処理で各ユーザーがカメラを操作できてしまうのでは無いでしょうか？
                if (webPlayerArea.WebVideoPlayer != null && webPlayerArea.WebVideoPlayer.TryPlay)
                {
                    // StopPlayVideoSetup is called only when TryPlay is true, and it clears that
                    // flag, so a repeated exit does not stop the player twice.
                    StopPlayVideoSetup(webPlayerArea.WebVideoPlayer);
                }
            }
        }
        
        public void StartPlayVideoSetup(IW_WebVideoPlayer webVideoPlayer)
        {
            // The area is found among the player's children. It is needed only to remove it from
            // the entering list when the monitor cannot be resolved.
            IW_WebVideoPlayerArea webPlayerArea = webVideoPlayer.GetComponentInChildren<IW_WebVideoPlayerArea>();
            bool showLog = IsShowLog();
            string monitor = webVideoPlayer.MonitorName;
            var ump_ex = VideoSelector.GetUMP_EX(monitor);
            if (showLog)
            {
                Debug.Log("umpex=" + (ump_ex == null ? "null" : "ok"));
            }
            // A monitor name that VideoSelector cannot resolve undoes the entry. The area leaves
            // the entering list and TryPlay goes back to false, which lets a later STAY attempt
            // setup again.
            if (ump_ex == null)
            {
                if (showLog)
                {
                    Debug.LogError($"OnAvatarHitDelegateWebVideoPlayer(): Monitor does not exist. MonitorName={monitor}");
                }
                webVideoAreaListEntering_.Remove(webPlayerArea);
                webVideoPlayer.TryPlay = false;
            }
            else
            {
                // Enter is set before any playback decision. StopPlayVideoSetup clears it again.
                ump_ex.Enter = true;
                // For a local monitor, playback restarts only when movie sync is off and AutoPlay
                // is on. Otherwise nothing resumes.
                if (ump_ex.Local) {
                    if ((!webVideoPlayer.MovieSync) && (webVideoPlayer.AutoPlay))
                    {
                        StopCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                        // Local auto-play restarts PlayDelay with zero offsets and then shows the
                        // monitor's screen.
                        StartCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                        instance.SwitchDispWebVideoScreen(monitor, true);
                    }
                    else
                    {
                        // ローカル再生なので（ロード画面経由でのロード、もしくは全体同期オフなので）復活処理はしない
                        if (showLog)
                        {
                            Debug.Log("ローカル再生なので復活しない");
                        }
                    }
                }
                else
                {
                    if (showLog)
                    {
                        Debug.Log($"umpex.RemotePause={ump_ex.RemotePause.ToString()}");
                    }
                    // A remotely paused monitor is not resumed. Playback resumes only when
                    // RemotePause is false.
                    if (!ump_ex.RemotePause)
                    {
                        // @note: ダウンロード済みで再接続。
                        float position = 0;

                        // An on-demand monitor first fetches the server status and skips ahead by
                        // nowTime + 3 - startTime. For example, startTime 1000 and nowTime 5000
                        // give 4003, and PlayDelay receives position 0, skip 4003 and syncTime +
                        // 4003.
                        if (ump_ex.OnDemand)
                        {
                            Debug.Log("ステータス受信待ち");
                            VideoSelector.GetStatus(
                                monitor,
                                (rsp) =>
                                {
                                    RoomMvMonitorStatusResourceData d = rsp.__dat;
                                    // The status must be 1, otherwise the callback logs and
                                    // returns without playing or showing the screen.
                                    if (d.status != 1) { Debug.Log("プレイ中でないので復活しない"); return; }
                                    long miliSecSkip = d.nowTime + 3 - d.startTime;
                                    Debug.Log("再開時間：" + miliSecSkip);
                                    StopCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                                    StartCoroutine(VideoSelector.PlayDelay(ump_ex, position, miliSecSkip, d.syncTime + miliSecSkip));
                                    instance.SwitchDispWebVideoScreen(monitor, true);
                                }
                            );
                        }
                        else
                        {
                            Debug.Log("ステータス受信待ち");
                            // A non-on-demand monitor is gated on the same status value of 1, but
                            // it restarts from zero offsets without any skip.
                            VideoSelector.GetStatus(monitor, (rsp) =>
                            {
                                RoomMvMonitorStatusResourceData d = rsp.__dat;
                                if (d.status != 1) { Debug.Log("プレイ中でないので復活しない"); return; }
                                StopCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                                StartCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                                instance.SwitchDispWebVideoScreen(monitor, true);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// TryPlay is cleared first, even when the monitor is missing. This means a later STAY or
        /// hit will attempt setup again.
        /// </summary>
        public void StopPlayVideoSetup(IW_WebVideoPlayer webVideoPlayer)
        {
            webVideoPlayer.TryPlay = false;
            string monitor = webVideoPlayer.MonitorName;
            var ump_ex = VideoSelector.GetUMP_EX(monitor);
            if (ump_ex == null)
            {
                Debug.LogError($"OnAvatarExitDelegateWebVideoPlayer(): Monitor does not exist. WebVideoPlayer.name={(monitor)}");
            }
            else
            {
                // The monitor's state is reset in this order: the entered flag, the local
                // position, the screen's player reference, the player itself, and finally the
                // visible screen.
                ump_ex.Enter = false;
                ump_ex.LocalPosition = 0;
                ump_ex.screen.Player = null;
                ump_ex.removePlayer();
                instance.SwitchDispWebVideoScreen(monitor, false);
                Debug.Log("STOPしました");
            }
        }

        /// <summary>
        /// Returns a fresh array holding the WebVideoPlayer of each entered area, in entry order.
        /// The array can contain null where an area has no player.
        /// </summary>
        public IW_WebVideoPlayer[] GetEnteringWebVideoArea()
        {
            List<IW_WebVideoPlayer> webVideoAreaListEntering = new List<IW_WebVideoPlayer>();
            foreach (var webVideoArea in webVideoAreaListEntering_)
            {
                webVideoAreaListEntering.Add(webVideoArea.WebVideoPlayer);
            }
            return webVideoAreaListEntering.ToArray();
        }
        
        /// <summary>
        /// Entry into a no-speaking area is applied only when CheckRoomInfo accepts the area's
        /// AuthorityType. A rejected area is not recorded as entered, so each STAY retries this
        /// handler.
        /// </summary>
        private void OnAvatarHitDelegateNotSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // 発言禁止エリア.
            if (notSpeakerAreaList_.Contains(thisComponent))
            {
                IW_NotSpeakerArea notSpeakerArea = (IW_NotSpeakerArea)thisComponent;
                if ( !CheckRoomInfo(notSpeakerArea.AuthorityType) ) { return; }

                // Enterリストに登録.
                notSpeakerAreaListEntering_.Add(notSpeakerArea);
                // @note: 処理は検討中なので、ここには置かないでください。

                UnityEngine.Debug.Log($"mic off.");

                // The string key pushed onto the input volume stacker must match the key removed
                // on exit, or the adjustment would stay in effect.
                MMVVServiceManager.Instance.InputVolumeAdjustmentStacker.Add("NotSpeakerArea");

                // Adds the in-no-speaking-area notice, and notifies the area's toast component if
                // it has one. The null-conditional chain skips the call when the component is
                // absent.
                PrivateInfomationManager.Instance.AddInfo(PrivateInfomationManager.InfoType.InNotSpeakerArea);
                notSpeakerArea?.gameObject?.GetComponent<NotSpeakerAreaToastCheck>()?.HitNotSpeakerArea();
            }
        }

        private void OnAvatarStayDelegateNotSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // STAY applies the entry logic only if the area is not yet entered. This covers an
            // avatar that was already inside when the area began to qualify.
            if (notSpeakerAreaListEntering_.Contains((IW_NotSpeakerArea)thisComponent)) { return; }

            OnAvatarHitDelegateNotSpeakerArea(avatarObj, thisComponent);
        }

        private void OnAvatarExitDelegateNotSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // 発言禁止エリア.
            if (notSpeakerAreaListEntering_.Contains(thisComponent))
            {
                IW_NotSpeakerArea notSpeakerArea = (IW_NotSpeakerArea)thisComponent;
                // Exit is also gated by CheckRoomInfo. If the check fails at exit time, the area
                // stays in the entering list, and the volume adjustment and notice remain.
                if ( !CheckRoomInfo(notSpeakerArea.AuthorityType) )
                {
                    return;
                }

                // Enterリストから削除.
                notSpeakerAreaListEntering_.Remove(notSpeakerArea);

                // @note: 処理は検討中なので、ここには置かないでください。

                UnityEngine.Debug.Log($"mic on.");
                // Removes the same key added on entry, then clears the notice and notifies the
                // toast component.
                MMVVServiceManager.Instance.InputVolumeAdjustmentStacker.Remove("NotSpeakerArea");

                ResetInputVolumeAdjustment();

                PrivateInfomationManager.Instance.RemoveInfo(PrivateInfomationManager.InfoType.InNotSpeakerArea);
                notSpeakerArea?.gameObject?.GetComponent<NotSpeakerAreaToastCheck>()?.ExitNotSpeakerArea();
            }
        }

        private void ResetInputVolumeAdjustment ()
        {
        }


        /// <summary>
        /// A registered loud speaker area is recorded as entered, voice chat is told about the
        /// entry, and share-camera monitors in the area are handled as INTO.
        /// </summary>
        private void OnAvatarHitDelegateLoudSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // 音声放送エリア.
            if (loudSpeakerAreaList_.Contains(thisComponent))
            {
                IW_LoudSpeakerArea loudSpeakerArea = (IW_LoudSpeakerArea)thisComponent;

                // Enterリストに登録.
                loudSpeakerAreaListEntering_.Add(loudSpeakerArea);

                // VoiceChatをMute制御から外す
                if (!LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable)
                {
                    // OnEnterArea is called only while the shared flag is false. Entering a second
                    // overlapping loud area while the flag is set does not call it again.
                    LoudSpeakerVoiceChatManager.Instance.OnEnterArea(loudSpeakerArea);
                }
                // The flag is a single bool shared by all loud areas. Any loud area's exit clears
                // it, even while another loud area remains in the entering list.
                LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable = true;
                CheckPlayShareCamera(thisComponent, AreaDelegateType.INTO);
            }
        }

        private void OnAvatarStayDelegateLoudSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // 音声放送エリア.
            if (loudSpeakerAreaList_.Contains(thisComponent))
            {
                IW_LoudSpeakerArea loudSpeakerArea = (IW_LoudSpeakerArea)thisComponent;
                // STAY re-adds the area if it is missing, and calls OnEnterArea again whenever the
                // flag was cleared. For example, after leaving one of two overlapping areas, the
                // remaining area's next STAY re-enters voice chat.
                if (!loudSpeakerAreaListEntering_.Contains(loudSpeakerArea))
                {
                    // Enterリストに登録.
                    loudSpeakerAreaListEntering_.Add(loudSpeakerArea);
                }

                // VoiceChatをMute制御から外す
                if (!LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable)
                {
                    LoudSpeakerVoiceChatManager.Instance.OnEnterArea(loudSpeakerArea);
                }
                LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable = true;
                // Passes STAY so that CheckPlayShareCamera sends at most one status request per
                // monitor until exit.
                CheckPlayShareCamera(thisComponent, AreaDelegateType.STAY);
            }
        }

        /// <summary>
        /// Only an entered area is undone. Voice chat is told which area was left by its Id, the
        /// shared flag is cleared, and covered monitors are stopped.
        /// </summary>
        private void OnAvatarExitDelegateLoudSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // 音声放送エリア.
            if (loudSpeakerAreaListEntering_.Contains(thisComponent))
            {
                IW_LoudSpeakerArea loudSpeakerArea = (IW_LoudSpeakerArea)thisComponent;

                // Enterリストから削除.
                loudSpeakerAreaListEntering_.Remove(loudSpeakerArea);

                // VoiceChatをMute制御から外す
                LoudSpeakerVoiceChatManager.Instance.OnExitArea(loudSpeakerArea.Id);
                LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable = false;
                CheckPlayShareCamera(thisComponent, AreaDelegateType.EXIT);
            }
        }
        
        
       /// <summary>
       /// IW_LoudSpeakerAreaの配列を取得.
       /// </summary>
        public IW_LoudSpeakerArea[] GetEnteringLoudSpeakerArea()
        {
            // The list is copied into a new array, so callers cannot change the entering list
            // through the result.
            List<IW_LoudSpeakerArea> loudSpeakerAreaListEntering = new List<IW_LoudSpeakerArea>();
            foreach (var loudSpeakerArea in loudSpeakerAreaListEntering_)
            {
                loudSpeakerAreaListEntering.Add(loudSpeakerArea);
            }
            return loudSpeakerAreaListEntering.ToArray();
        }

        /// <summary>
        /// IW_LoudSpeakerAreaの配列を取得.
        /// </summary>
        public IW_LoudSpeakerArea[] GetLoudSpeakerArea()
        {
            // Returns every registered loud speaker area, whether or not the avatar is inside it.
            return loudSpeakerAreaList_.ToArray();
        }


        //===============以下、ローカル個別放送スピーカーのコピーコード===============
        private void OnAvatarHitDelegatePrivateSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // 個別放送エリア.
            if (privateSpeakerAreaList_.Contains(thisComponent))
            {
                // A registered private speaker area is recorded as entered, handed to
                // PrivateSpeakAreaManager by its GameObject, and its monitors are handled as INTO.
                var PrivateSpeakerArea = (IW_PrivateSpeakerArea)thisComponent;

                privateSpeakerAreaListEntering_.Add(PrivateSpeakerArea);

                PrivateSpeakAreaManager.Instance.AreaEnter(PrivateSpeakerArea.gameObject);
                CheckPlayShareCamera(thisComponent, AreaDelegateType.INTO);
            }
        }

        private void OnAvatarStayDelegatePrivateSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // 個別放送エリア.
            if (privateSpeakerAreaList_.Contains(thisComponent))
            {
                var PrivateSpeakerArea = (IW_PrivateSpeakerArea)thisComponent;

                // STAY adds the area only when it is missing, so it is not listed twice. AreaEnter
                // below still runs on every STAY call.
                if (!privateSpeakerAreaListEntering_.Contains(PrivateSpeakerArea))
                {
                    privateSpeakerAreaListEntering_.Add(PrivateSpeakerArea);
                }

                PrivateSpeakAreaManager.Instance.AreaEnter(PrivateSpeakerArea.gameObject);
                CheckPlayShareCamera(thisComponent, AreaDelegateType.STAY);
            }
        }


        private void OnAvatarExitDelegatePrivateSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // 個別放送エリア.
            if (privateSpeakerAreaListEntering_.Contains(thisComponent))
            {
                var PrivateSpeakerArea = (IW_PrivateSpeakerArea)thisComponent;

                // Only an entered area is removed here. Then the manager is told of the exit and
                // the area's monitors are stopped.
                privateSpeakerAreaListEntering_.Remove(PrivateSpeakerArea);

                PrivateSpeakAreaManager.Instance.AreaExit(PrivateSpeakerArea.gameObject);
                CheckPlayShareCamera(thisComponent, AreaDelegateType.EXIT);
            }
        }

        //===============ローカル個別放送スピーカーのコピーここまで===============


        private void OnAvatarHitDelegateGimmickSelectableArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // @note: gimmickGroup.
            var iwArea = (IW_GimmickSelectableArea)thisComponent;
            // On entry, the area is registered with each non-null target gimmick. Null entries in
            // TargetGimmicks are skipped.
            foreach (var relativeGimmicks in iwArea.TargetGimmicks)
            {
                if (relativeGimmicks != null)
                {
                    relativeGimmicks.RegistInSelectableArea(iwArea);
                }
            }
        }

        private void OnAvatarStayDelegateGimmickSelectableArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // @note: gimmickGroup.
            var iwArea = (IW_GimmickSelectableArea)thisComponent;
            // STAY registers the area with the targets again on every call, so whether repeated
            // registration adds duplicates depends on RegistInSelectableArea.
            foreach (var relativeGimmicks in iwArea.TargetGimmicks)
            {
                if (relativeGimmicks != null)
                {
                    relativeGimmicks.RegistInSelectableArea(iwArea);
                }
            }
        }
        
    } // @@@class.
} // @@@namespace.

/*
 * Shows one voice-chat participant, with webcam image, mic icon and name, in a small panel while
 * the player is in a room and IsEnabled allows it. AddUser and RemoveUser(s) keep a dictionary of
 * UserInfo entries keyed by character uuid, and each entry holds a VoiceChatInfo and an optional
 * webcam image. Every frame, Update re-reads the local player's record and runs three steps in
 * order: pick the user to show, sync the webcam and camera-off display, then set the icons. The
 * chosen entry is held in currentUserInfo_, and RemoveUser and UpdateVisible can clear it between
 * frames or partway through a frame.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using Delta.GraphQL;
using Delta.Avatar;
using Delta.Network.Card;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Network;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// 音声通話中の自分以外のユーザを表示する
    /// </summary>
    public class WipeVoiceChatUser : SingletonMonoBehaviour<WipeVoiceChatUser>
    {
        /// <summary>
        /// Scene objects the panel switches on and off. Awake sets their starting state, and the
        /// other methods only change them when their activeSelf differs from the wanted state.
        /// </summary>
        [System.Serializable]
        public class Info
        {
            // 通常UI
            [SerializeField]
            public GameObject root;                         // ViewingUserInfo
            [SerializeField]
            public UserBaseInfoDisplayController userBaseInfoDisplayController;     // 表示ユーザ情報
            [SerializeField]
            public GameObject userNameFrame;                // 表示ユーザ名背景

            [SerializeField]
            public GameObject[] icons;                      // マイクアイコン

            [SerializeField]
            public GameObject vocalization;                 // 発声中の時の表示

            // WebCam
            [SerializeField]
            public GameObject webCamera;                    // WebCam

            [SerializeField]
            public GameObject cameraInactive;               // カメラオン・オフ

            // 拡声
            [SerializeField]
            public GameObject noticeFrame;                  // 台の音声
        }
        [SerializeField]
        public Info info;        // 情報

        // アイコン画像
        public enum IconId
        {
            // 同じVCのアイコン
            mic_same,
            // 異なるVCのアイコン
            mic_other,
            // 拡声状態のアイコン
            mic_loudspeaker,
            // 同じVCのアイコンのミュート
            mic_same_mute,
            // 異なるVCのアイコンのミュート
            mic_other_mute,
            // 拡声状態のアイコンのミュート
            mic_loudspeaker_mute,
        };

        // ユーザ情報
        public class UserInfo
        {
            /// <summary>
            /// Replaced in place by a fresh lookup from VoiceChatInfoManager whenever its isDirty
            /// flag is set, so the dictionary key stays the same while the record behind it
            /// changes.
            /// </summary>
            public VoiceChatInfo voiceChatInfo;         // 音声通話情報
            /// <summary>
            /// Set by AddUser when the image service returns a webcam image for this user; it is
            /// hidden whenever the user stops being the displayed one.
            /// </summary>
            public ImageDistribution.WebCamImage webCamImage;    // WebカメラImage情報
            public UserInfo(VoiceChatInfo voiceChatInfo)
            {
                this.voiceChatInfo = voiceChatInfo;
            }
        };

        // ユーザ情報
        private Dictionary<string, UserInfo> userInfos_ = new Dictionary<string, UserInfo>();
        // ユーザ情報
        public Dictionary<string, UserInfo> userInfos { get { return userInfos_; } }
        // 現在表示中のユーザ情報
        UserInfo currentUserInfo_ = null;
        // 自分自身のユーザ情報
        UserInfo selfPlayerUserInfo_ = null;
        // 自分自身の音声通話情報
        VoiceChatInfo selfPlayerVoiceChatInfo_ = null;

        /// <summary>
        /// How long the local player's own entry must wait, counted from the last time another user
        /// was selected, before it may be shown while its own audio is silent.
        /// </summary>
        const float DelayTimeSec = 2.0f;
        /// <summary>
        /// Reset in UpdateCurrentUserInfo each time a user other than self is chosen;
        /// HasPassed(DelayTimeSec) gates the switch to self.
        /// </summary>
        TimeMeasurer delayTimeMeasurer_ = new TimeMeasurer(false);

        /// <summary>
        /// 有効かどうか
        /// </summary>
        public bool IsEnabled()
        {
            if (!AppConfig.WebCameraForChatEnabled)
            {
                return false;
            }

            // 招待チケット情報
            if (UserInfoManager.Instance.eventTicketInfo == null || !UserInfoManager.Instance.eventTicketInfo.isPicInPicSingle)
            {
                return false;
            }
            return true;
        }

        protected override void Awake()
        {
            var instance = WipeVoiceChatUser.Instance;

            // Puts the panel in its idle look: only mic_other is lit, the name frame and webcam
            // object are on, the speaking, camera-off and loudspeaker markers are off, and the
            // root stays hidden until a user is selected.
            foreach (var icon in info.icons)
            {
                icon.SetActive(false);
            }
            info.userNameFrame.SetActive(true);
            if (info.webCamera != null)
            {
                info.webCamera.SetActive(true);
            }
            info.vocalization.SetActive(false);
            info.icons[(int)IconId.mic_other].SetActive(true);
            if (info.webCamera != null)
            {
                // In Unity UI, later siblings draw on top, so the first sibling is drawn beneath
                // the other children of its parent.
                info.webCamera.transform.SetAsFirstSibling();
                info.webCamera.SetActive(true);
            }
            info.cameraInactive.SetActive(false);

            info.noticeFrame.SetActive(false);

            // UpdateCurrentUserInfo shows the root again once a user is current.
            info.root.SetActive(false);
        }

        void Start()
        {
        }

        void Update()
        {
            // No work is done until the room manager exists, the room has been entered and the
            // feature is enabled.
            if (false == RoomInfoManager.HasInstance)
            {
                return;
            }
            if (RoomInfoManager.Instance.IsEnteredRoom == false)
            {
                return;
            }
            if (IsEnabled() == false)
            {
                return;
            }
            // Re-read every frame because selection and UpdateVisible compare other users' voice
            // chat modes against the local player's current mode.
            selfPlayerVoiceChatInfo_ = VoiceChatInfoManager.Instance.selfPlayerVoiceChatInfo;

            // 表示情報更新
            UpdateCurrentUserInfo();
            // 表示可否更新
            UpdateVisible();
            // アイコン状態更新
            UpdateVoiceChatIcon();
        }

        /// <summary>
        /// ユーザ情報リストに追加
        /// </summary>
        /// <param name="character_uuid">キャラクターUUID</param>
        /// <param name="userInfo">ユーザ情報</param>
        void AddUserInfo(string character_uuid, UserInfo userInfo)
        {
            // Empty uuids are ignored. An existing key is removed first so that Add does not throw
            // on a duplicate, and the new entry replaces the old one.
            if (string.IsNullOrEmpty(character_uuid))
            {
                return;
            }
            if (userInfos_.ContainsKey(character_uuid))
            {
                userInfos_.Remove(character_uuid);
            }
            userInfos_.Add(character_uuid, userInfo);

            // WipeVoiceChatUserで表示中の設定
            userInfo.voiceChatInfo.isAddedWipeVoiceChatUser = true;
        }

        /// <summary>
        /// ユーザ情報リストから削除
        /// </summary>
        /// <param name="character_uuid">キャラクターUUID</param>
        void RemoveUserInfo(string character_uuid)
        {
            // Only drops the dictionary entry; hiding the webcam image and clearing
            // isAddedWipeVoiceChatUser are left to RemoveUser.
            if (string.IsNullOrEmpty(character_uuid))
            {
                return;
            }
            if (userInfos_.ContainsKey(character_uuid))
            {
                userInfos_.Remove(character_uuid);
            }
        }

        /// <summary>
        /// ユーザ情報リストから取得
        /// </summary>
        /// <param name="character_uuid">キャラクターUUID</param>
        /// <returns>ユーザ情報</returns>
        UserInfo GetUserInfo(string character_uuid)
        {
            // Returns null for an empty uuid or an unknown key, and never throws.
            UserInfo info = null;
            if (false == string.IsNullOrEmpty(character_uuid))
            {
                if (true == userInfos_.ContainsKey(character_uuid))
                {
                    info = userInfos_[character_uuid];
                }
            }

            return info;
        }

        /// <summary>
        /// 表示ユーザの情報更新
        /// </summary>
        void UpdateCurrentUserInfo()
        {
            if (userInfos_ is not null)
            {
                // The first pass refreshes dirty records and keeps the last Loudspeaker user met
                // in iteration order. Among Loudspeaker users with buffered audio, it picks the
                // one with the largest recvBufferStartTime. Example: A started at 10.0 and B at
                // 12.5 → B; on equal times the user met first stays because the comparison is
                // strict.
                UserInfo loudspeakerTolkUserInfo = null;
                UserInfo recvTolkUserInfo = null;

                foreach (UserInfo info in userInfos_.Values)
                {
                    if (info.voiceChatInfo != null && info.voiceChatInfo.isDirty == true)
                    {
                        info.voiceChatInfo = VoiceChatInfoManager.Instance.GetVoiceChatInfo(info.voiceChatInfo.userBaseInfoDisplayController.uuid);
                    }
                    // 拡声中のユーザ
                    if (info.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                    {
                        loudspeakerTolkUserInfo = info;
                        if (info.voiceChatInfo.isExistRecvBuffer)
                        {
                            if (recvTolkUserInfo == null
                                || ((recvTolkUserInfo != null) && (recvTolkUserInfo.voiceChatInfo.recvBufferStartTime < info.voiceChatInfo.recvBufferStartTime)))
                            {
                                recvTolkUserInfo = info;
                            }
                        }
                    }
                }

                // The second pass runs only in Small webcam mode while the chat webcam is in use
                // for the current type and no Loudspeaker user is talking. It also considers users
                // in the same mode as the local player, with the same latest-start rule. If nobody
                // is talking, it falls back to the silent Loudspeaker user, else to the self
                // entry, which may be null.
                if (this.selfPlayerVoiceChatInfo_ is not null
                    && ImageDistribution.ImageDistributionServiceManager.Instance.IsChatWebCamUse(VoiceChatInfoManager.Instance.currentType) == true
                    && recvTolkUserInfo == null
                    && VoiceChatInfoManager.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Small)
                {
                    foreach (UserInfo info in userInfos_.Values)
                    {
                        if ((info.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                            || this.selfPlayerVoiceChatInfo_.voiceChatMode == info.voiceChatInfo.voiceChatMode)
                        {
                            if (info.voiceChatInfo.isExistRecvBuffer)
                            {
                                if (recvTolkUserInfo == null
                                || ((recvTolkUserInfo != null) && (recvTolkUserInfo.voiceChatInfo.recvBufferStartTime < info.voiceChatInfo.recvBufferStartTime)))
                                {
                                    recvTolkUserInfo = info;
                                }
                            }
                        }
                    }

                    if (recvTolkUserInfo is null)
                    {
                        if (loudspeakerTolkUserInfo is null)
                        {
                            recvTolkUserInfo = this.selfPlayerUserInfo_;
                        }
                        else
                        {
                            recvTolkUserInfo = loudspeakerTolkUserInfo;
                        }
                    }
                }

                // Outside the Small-mode branch, a Loudspeaker user who is not talking is still
                // shown.
                if (recvTolkUserInfo == null && loudspeakerTolkUserInfo != null)
                {
                    recvTolkUserInfo = loudspeakerTolkUserInfo;
                }

                // チェック対象のユーザがいた
                if (recvTolkUserInfo is not null)
                {
                    // When self is chosen but its own audio is silent, the choice is dropped until
                    // the delay has passed. Dropping it skips the assignment below, so the
                    // previously shown user stays on screen instead of being cleared. Example: a
                    // remote speaker stops, and self appears only once 2 seconds have passed since
                    // the last reset.
                    if (recvTolkUserInfo == selfPlayerUserInfo_)
                    {
                        // 自分自身の音声が再生されていない場合
                        if (selfPlayerUserInfo_ is not null && !selfPlayerUserInfo_.voiceChatInfo.isExistRecvBuffer)
                        {
                            if (!delayTimeMeasurer_.HasPassed(DelayTimeSec))
                            {
                                // 経過時間が短いため表示しない
                                recvTolkUserInfo = null;
                            }
                        }
                    }
                    else
                    {
                        delayTimeMeasurer_.Reset();
                    }

                    if (recvTolkUserInfo is not null)
                    {
                        // ユーザ変更
                        if (currentUserInfo_ != recvTolkUserInfo)
                        {
                            // 前ユーザのWebカメラがあり表示中なら非表示にする
                            if (currentUserInfo_ != null)
                            {
                                if (currentUserInfo_.webCamImage != null)
                                {
                                    currentUserInfo_.webCamImage.gameObject.SetActive(false);
                                }
                            }
                        }

                        currentUserInfo_ = recvTolkUserInfo;
                        // The name and uuid of the displayed user are passed to the panel's
                        // display controller every frame, with an empty third argument.
                        info.userBaseInfoDisplayController.Setup(currentUserInfo_.voiceChatInfo.userBaseInfoDisplayController.name,
                                                                currentUserInfo_.voiceChatInfo.userBaseInfoDisplayController.uuid, "");
                    }
                }
                else
                {
                    // 前ユーザのWebカメラがあり表示中なら非表示にする
                    if (currentUserInfo_ != null)
                    {
                        if (currentUserInfo_.webCamImage != null)
                        {
                            currentUserInfo_.webCamImage.gameObject.SetActive(false);
                        }
                    }

                    currentUserInfo_ = null;
                }
            }

            // Root visibility follows whether a user is current; checking activeSelf first avoids
            // calling SetActive every frame.
            if (currentUserInfo_ != null)
            {
                if (info.root.activeSelf == false)
                {
                    info.root.SetActive(true);
                }
            }
            else
            {
                if (info.root.activeSelf == true)
                {
                    info.root.SetActive(false);
                }
            }

            // Refreshed once more after selection so that UpdateVisible and UpdateVoiceChatIcon
            // read the newest record for the displayed user.
            if (currentUserInfo_ != null && currentUserInfo_.voiceChatInfo != null && currentUserInfo_.voiceChatInfo.isDirty == true)
            {
                currentUserInfo_.voiceChatInfo = VoiceChatInfoManager.Instance.GetVoiceChatInfo(currentUserInfo_.voiceChatInfo.userBaseInfoDisplayController.uuid);
            }
        }

        void UpdateVisible()
        {
            // With the camera muted, a visible image is closed: buffered frames are cleared, the
            // image is hidden, and its texture is painted black so that an old frame does not
            // reappear when it is shown again. The camera-off overlay then appears. With the
            // camera on, the image is shown and the overlay hidden.
            if (currentUserInfo_ is not null)
            {
                if (currentUserInfo_.voiceChatInfo is not null)
                {
                    // カメラを有効にしていない
                    if (currentUserInfo_.voiceChatInfo.isCamMuted == true)
                    {
                        // Webカメラ表示中なら閉じる処理
                        if (currentUserInfo_.webCamImage != null
                                && currentUserInfo_.webCamImage.gameObject.activeSelf == true)
                        {
                            // 配信中の画像情報をクリア
                            ImageDistribution.ViewingController viewingController = ImageDistribution.ImageDistributionManager.Instance.GetForChatViewingController((uint)currentUserInfo_.voiceChatInfo.appUserIntId);
                            if (viewingController is not null)
                            {
                                // Clearing is done under ImageDistributionManager.locker so it
                                // cannot interleave with other code that takes the same lock.
                                lock (ImageDistribution.ImageDistributionManager.locker)
                                {
                                    viewingController.ClearImageInfos();
                                }
                            }

                            currentUserInfo_.webCamImage.gameObject.SetActive(false);
                            ImageDistribution.TextureUtils.SetPixelFull(currentUserInfo_.webCamImage.image.sprite.texture, Color.black, true);
                        }

                        if (info.cameraInactive.activeSelf == false)
                        {
                            info.cameraInactive.SetActive(true);
                        }
                    }
                    else
                    {
                        if (currentUserInfo_.webCamImage != null
                                    && currentUserInfo_.webCamImage.gameObject.activeSelf == false)
                        {
                            currentUserInfo_.webCamImage.gameObject.SetActive(true);
                        }
                        if (info.cameraInactive.activeSelf == true)
                        {
                            info.cameraInactive.SetActive(false);
                        }

                        // A connection for the user's primary connection type is required. A
                        // non-Loudspeaker user also needs Small webcam mode and the same voice
                        // chat mode as the local player. When either check fails, the user is
                        // removed from the list altogether.
                        ImageDistribution.ImageDistributionServiceManager.ConnectionInfo connectionInfo = ImageDistribution.ImageDistributionServiceManager.Instance.GetConnectionInfoFromConnectionType(currentUserInfo_.voiceChatInfo.primary_connectionType);
                        if (connectionInfo != null && currentUserInfo_.voiceChatInfo.voiceChatMode != UserInfoManager.VoiceChatMode.Loudspeaker)
                        {
                            if (VoiceChatInfoManager.Instance.webCameraSize != VoiceChatInfoManager.WebCameraSize.Small
                                || (selfPlayerVoiceChatInfo_ != null && selfPlayerVoiceChatInfo_.voiceChatMode != currentUserInfo_.voiceChatInfo.voiceChatMode))
                            {
                                connectionInfo = null;
                            }
                        }

                        if (connectionInfo == null)
                        {
                            if (currentUserInfo_.webCamImage != null)
                            {
                                currentUserInfo_.webCamImage.gameObject.SetActive(false);
                            }
                            // The uuid is read before the reference is cleared. Because
                            // currentUserInfo_ is already null, RemoveUser skips its own image
                            // handling and runs selection again, which may pick a replacement
                            // within the same frame.
                            var removeUserName = currentUserInfo_.voiceChatInfo.userBaseInfoDisplayController.uuid;
                            currentUserInfo_ = null;
                            RemoveUser(removeUserName);
                        }
                    }
                }
            }
        }

        void UpdateVoiceChatIcon()
        {
            if (currentUserInfo_ is not null)
            {
                if (currentUserInfo_.voiceChatInfo is not null)
                {
                    VoiceChatInfo currentVoiceChatInfo = currentUserInfo_.voiceChatInfo;
                    if (currentVoiceChatInfo is not null)
                    {
                        // Mapping: Loudspeaker gives mic_loudspeaker or mic_loudspeaker_mute, and
                        // every other mode gives mic_same or mic_same_mute. Example: a muted
                        // Loudspeaker user → mic_loudspeaker_mute.
                        IconId iconId = IconId.mic_other;
                        if (currentVoiceChatInfo.isMicMuted == true)
                        {
                            if (currentVoiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                            {
                                iconId = IconId.mic_loudspeaker_mute;
                            }
                            else
                            {
                                iconId = IconId.mic_same_mute;
                            }
                        }
                        else
                        {
                            if (currentVoiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                            {
                                iconId = IconId.mic_loudspeaker;
                            }
                            else
                            {
                                iconId = IconId.mic_same;
                            }
                        }

                        // 無効化時のIcon設定
                        if (currentVoiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Normal
                                && MMVVServiceManager.Instance.is3dVoiceDisabled == true)
                        {
                            if (currentVoiceChatInfo.isMicMuted == true)
                            {
                                iconId = IconId.mic_other_mute;
                            }
                            else
                            {
                                iconId = IconId.mic_other;
                            }
                        }

                        // Exactly one icon matching iconId is lit, the speaking marker mirrors
                        // whether received audio is buffered, and the loudspeaker frame follows
                        // the mode.
                        SetIcon(iconId);
                        // 受信データが発生
                        SetVocalization(currentVoiceChatInfo.isExistRecvBuffer);

                        bool isLoudspeaker = (currentVoiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker);
                        if (info.noticeFrame.activeSelf != isLoudspeaker)
                        {
                            info.noticeFrame.SetActive(isLoudspeaker);
                        }
                    }
                }
            }
        }

        public void AddUser(string character_uuid)
        {
            // A user is added only if a voice chat record exists and they are in Loudspeaker mode
            // or the webcam size is Small.
            if (false == IsEnabled())
            {
                return;
            }
            var voiceChatInfo = VoiceChatInfoManager.Instance.GetVoiceChatInfo(character_uuid);
            if (voiceChatInfo is null)
            {
                return;
            }

            // 拡声ではない場合、Webカメラ小以外の場合は処理しない
            if (voiceChatInfo.voiceChatMode != UserInfoManager.VoiceChatMode.Loudspeaker
                    && VoiceChatInfoManager.Instance.webCameraSize != VoiceChatInfoManager.WebCameraSize.Small)
            {
                return;
            }

            // An existing entry is reused rather than replaced, so its VoiceChatInfo stays the
            // same while its webcam image is set again below.
            var info = GetUserInfo(character_uuid);
            if (info is null)
            {
                info = new UserInfo(voiceChatInfo);
                AddUserInfo(character_uuid, info);
            }
            // The self entry is kept aside as the last fallback in UpdateCurrentUserInfo.
            if (voiceChatInfo.isSelfPlayer)
            {
                selfPlayerUserInfo_ = info;
            }

            // 紐づくWebカメラがあれば表示する
            ImageDistribution.WebCamImage webCamImage = ImageDistribution.ImageDistributionServiceManager.Instance.GetWebCamImage(voiceChatInfo.appUserIntId);
            if (webCamImage is not null)
            {
                // Other users' images start hidden until UpdateVisible shows the one for the
                // displayed user; the local player's own image is left as it is.
                if (!voiceChatInfo.isSelfPlayer)
                {
                    webCamImage.gameObject.SetActive(false);    // att. ユーザ情報
                }
                SetWebCamImage(webCamImage);
                info.webCamImage = webCamImage;
            }
        }

        public void AddUser(uint senderAppUserIntId)
        {
            // Maps the sender's app user id to a character uuid through the room manager; ids with
            // no room entry are ignored.
            RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(senderAppUserIntId);
            if (roomUserinfo is not null)
            {
                AddUser(roomUserinfo.characterUuid);
            }
        }

        public void RemoveUsers(List<uint> ignoreAppUserIntIds = null)
        {
            if (false == IsEnabled())
            {
                return;
            }

            // 除外ユーザを退避
            // ※残ったユーザでオブジェクト側で使われる可能性があるため、SetVCStateのAddUser, RemoveUserが走ってしまう。
            List<UserInfo> ignoreInfos = new List<UserInfo>();
            // Entries whose appUserIntId is in the list are kept, and every other entry loses its
            // isAddedWipeVoiceChatUser flag. A null list removes everyone.
            if (ignoreAppUserIntIds != null)
            {
                foreach (var info in userInfos_.Values)
                {
                    if (ignoreAppUserIntIds.Contains(info.voiceChatInfo.appUserIntId))
                    {
                        ignoreInfos.Add(info);
                    }
                    else
                    {
                        // すべてのフラグを解除
                        info.voiceChatInfo.isAddedWipeVoiceChatUser = false;
                    }
                }
            }
            else
            {
                foreach (var info in userInfos_.Values)
                {
                    // すべてのフラグを解除
                    info.voiceChatInfo.isAddedWipeVoiceChatUser = false;
                }
            }

            // The displayed user is cleared and its image hidden even when it is kept, so that
            // selection starts afresh.
            userInfos_.Clear();
            if (currentUserInfo_ != null && currentUserInfo_.webCamImage != null)
            {
                currentUserInfo_.webCamImage.gameObject.SetActive(false);
            }
            currentUserInfo_ = null;
            selfPlayerUserInfo_ = null;

            foreach (var info in ignoreInfos)
            {
                // Kept entries are re-added under their display controller uuid, the same value
                // RemoveUser checks against the key; the self reference is restored if the local
                // player is among them.
                userInfos_.Add(info.voiceChatInfo.userBaseInfoDisplayController.uuid, info);

                // 自分自身か調べる
                if (info.voiceChatInfo.isSelfPlayer)
                {
                    selfPlayerUserInfo_ = info;
                }
            }

            // 除外したユーザがまだ残っていた
            if (ignoreInfos.Count > 0)
            {
                UpdateCurrentUserInfo();
                UpdateVoiceChatIcon();
            }
            else
            {
                info.root.SetActive(false);
            }
        }

        public void RemoveUser(string character_uuid)
        {
            if (false == IsEnabled())
            {
                return;
            }

            UserInfo info = GetUserInfo(character_uuid);
            // Acts only when the stored entry's uuid matches the key it was looked up with.
            if (info != null && info.voiceChatInfo != null && info.voiceChatInfo.userBaseInfoDisplayController.uuid == character_uuid)
            {
                // The displayed user is cleared before removal, so the selection rerun below picks
                // a replacement only from the remaining entries.
                if (null != currentUserInfo_ && currentUserInfo_.voiceChatInfo.userBaseInfoDisplayController.uuid == character_uuid)
                {
                    if (currentUserInfo_.webCamImage != null)
                    {
                        currentUserInfo_.webCamImage.gameObject.SetActive(false);
                    }
                    currentUserInfo_ = null;
                }

                RemoveUserInfo(character_uuid);

                UpdateCurrentUserInfo();

                // When the list becomes empty the root is hidden directly, and the flag is cleared
                // last on the removed record.
                if (userInfos_.Count == 0)
                {
                    this.info.root.SetActive(false);
                }

                // すべてのフラグを解除
                info.voiceChatInfo.isAddedWipeVoiceChatUser = false;
            }
        }

        public void RemoveUser(uint senderAppUserIntId)
        {
            // Same id-to-uuid mapping as the matching AddUser overload; unknown ids are ignored.
            RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(senderAppUserIntId);
            if (roomUserinfo is not null)
            {
                RemoveUser(roomUserinfo.characterUuid);
            }
        }

        /// <summary>
        /// アイコンを設定
        /// </summary>
        /// <param name="iconId">アイコンID</param>
        void SetIcon(IconId iconId)
        {
            if (info is not null)
            {
                // Only icons whose state differs are changed. An id past the end of the array
                // leaves every icon off.
                for (int i = 0; i < info.icons.Length; ++i)
                {
                    var icon = info.icons[i];
                    if (i == (int)iconId)
                    {
                        if (icon.activeSelf == false)
                        {
                            icon.SetActive(true);
                        }
                    }
                    else
                    {
                        if (icon.activeSelf == true)
                        {
                            icon.SetActive(false);
                        }
                    }
                }
            }
        }

        void SetVocalization(bool active)
        {
            // SetActive is called only when the state actually changes.
            if (this.info is not null && info.vocalization.activeSelf != active)
            {
                info.vocalization.SetActive(active);
            }
        }

        void SetWebCamImage(ImageDistribution.WebCamImage webCamImage)
        {
            // Needs the root and the image component to be present; otherwise the image stays
            // where it is.
            if (this.info != null
                && this.info.root != null
                && webCamImage != null
                && webCamImage.image != null)
            {
                // worldPositionStays is false, so the image keeps its local layout under the root.
                // Sibling index 1 draws it above the root's first child and below the later ones.
                webCamImage.transform.SetParent(info.root.transform, false);
                webCamImage.transform.SetSiblingIndex(1);
            }
        }
    }
}

/*
 * Shows the members of the PrivateWorld voice chat in a grid scroll view with a footer showing the
 * participant count against UserListNum. Once a grid exists, Update polls on a timer.
 * UpdateUserList picks the row limit and the joined count from the camera window size, then
 * rebuilds through CreateUserList when forced or when compareUserList returns true. CreateUserList
 * refills the grid under ImageDistributionManager.locker, writes the footer, and fits the layout
 * to the content height. OnClickLeave hands leaving to PrivateVoiceChatManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Core.Utility;
using System;
using Delta.Avatar;

namespace Delta.Ui.GameMenu.VoiceChat
{
    public class PrivateVoiceChatUserList : VoiceChatUserListBase
    {
        [SerializeField] private LayoutElement layoutElement;
        /// <summary>
        /// Footer text that receives the joined count and the list limit.
        /// </summary>
        [SerializeField] private Text participationNum;

        public const int UserListNum = 10;
        public const int UserFaceNum = 6;
        private int userNum_ = 0;
        /// <summary>
        /// Participant count shown in the footer, at most UserListNum.
        /// </summary>
        private int joinNum_ = 0;

        private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);
        private const float UpdateTimeSec = 1f;

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
            if (isCreatedUserList_ && updateTimeMeasurer_.HasPassed(UpdateTimeSec))
            {
                updateTimeMeasurer_.Reset();
                UpdateUserList(false, false);
            }
        }

        public override void CreateUserList(bool cleanup = false)
        {
            CreateUserListBegin(cleanup);
            lock (ImageDistribution.ImageDistributionManager.locker)
            {
                ClearData();

                if (scrollRect_ != null)
                {
                    scrollRect_.vertical = true;
                    // スッキリした後に再設定すると正しくならないのを防ぐ
                    if (rectTransform_ != null)
                    {
                        rectTransform_.sizeDelta = new Vector2(sizeDelta_.x, 1000f);
                    }
                }

                List<VoiceChatUserGridScrollData> dataList = new List<VoiceChatUserGridScrollData>();
                if (voiceChatInfos_ == null)
                {
                    // Reached only when no list is stored yet; unlike the other paths, it passes
                    // no previous list.
                    voiceChatInfos_ = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateWorld, 0);
                }

                // At most userNum_ infos become cells marked PrivateVoiceChat; with userNum_ 6 and
                // 8 infos, 6 cells are made.
                for (int i = 0; i < userNum_; ++i)
                {
                    if (i < voiceChatInfos_.Count)
                    {
                        VoiceChatInfo info = voiceChatInfos_[i];

                        VoiceChatUserGridScrollData data = new VoiceChatUserGridScrollData();
                        data.uiInfo = new NodeVoiceChatUser.ProfileInfo();
                        data.uiInfo.voiceChatInfo = info;
                        data.uiInfo.voiceChatType = VoiceChatType.PrivateVoiceChat;
                        data.selectFunc = OnSelect;
                        dataList.Add(data);
                    }
                }

                // スクロールビューの追加
                if (gridScroll != null)
                {
                    gridScroll.UpdateSize();
                    gridScroll.Initialize(dataList, 0, NORMEREL.ReuseScroll.GridScrollView<VoiceChatUserGridScrollCell, VoiceChatUserGridScrollData>.SpecifiedPositionType.FIT);
                    isCreatedUserList_ = true;
                }

                if (participationNum != null)
                {
                    // The localized format gets joinNum_ and UserListNum as arguments 0 and 1, for
                    // example 4 and 10.
                    participationNum.text = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui__custom_mainmenu_voicechatinfomanager_privatevoicechat_footer_text"), joinNum_, UserListNum);
                }

                //スッキリした後に、スクロールさせない可能性が出てきたので変更
                if (layoutElement != null)
                {
                    layoutElement.minHeight = gridScroll.GetContentHeight();
                    if (rectTransform_ != null)
                    {
                        rectTransform_.sizeDelta = new Vector2(sizeDelta_.x, layoutElement.minHeight);
                    }
                }

                if (scrollRect_ != null)
                {
                    scrollRect_.vertical = false;
                }
            }
            CreateUserListEnd();
        }

        public override void UpdateUserList(bool force = false, bool cleanup = false)
        {
            // Stays null when the camera window is neither hidden nor normal, which skips the
            // comparison and rebuild below.
            List<VoiceChatInfo> tmpVoiceChatInfos = null;

            // カメラ勝手ウィンドウの表示サイズの取得
            if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Hiding)
            {
                userNum_ = UserListNum;
                tmpVoiceChatInfos = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateWorld, 0);
                // Counts the fetched infos, capped at 10: 3 infos give 3 and 12 give 10.
                joinNum_ = Math.Min(UserListNum, tmpVoiceChatInfos.Count);
            }
            else if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Normal)
            {
                userNum_ = UserFaceNum;
                tmpVoiceChatInfos = GetRawVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateWorld);
                // Counts the raw infos plus one, capped at 10: 3 raw infos give 4 and 9 give 10.
                joinNum_ = Math.Min(UserListNum, tmpVoiceChatInfos.Count + 1);
                // The raw list is passed on to GetVoiceChatInfos together with the limit and the
                // stored list, producing the list that is compared.
                tmpVoiceChatInfos = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateWorld, userNum_, voiceChatInfos_, tmpVoiceChatInfos);
            }
            else
            {
                // Both counts drop to 0, but the existing grid and footer stay as they are,
                // because nothing is rebuilt on this path.
                userNum_ = 0;
                joinNum_ = 0;
            }

            // The new list replaces the stored one before CreateUserList so the rebuild and footer
            // use the latest data.
            if (tmpVoiceChatInfos != null)
            {
                bool needUpdate = force;
                if (!needUpdate)
                {
                    needUpdate = compareUserList(tmpVoiceChatInfos, voiceChatInfos_);
                }

                if (needUpdate)
                {
                    voiceChatInfos_ = tmpVoiceChatInfos;
                    CreateUserList(cleanup);
                }
            }
        }

        /// <summary>
        /// Only asks PrivateVoiceChatManager to send the leave; the list is left unchanged here and
        /// updates on a later poll.
        /// </summary>
        public void OnClickLeave()
        {
            SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendLeave();
        }
    }
}

/*
 * Shows the voice chat users of the PrivateArea connection in a grid scroll view. Once a grid
 * exists, Update polls on a timer and calls UpdateUserList. That method picks the row count from
 * VoiceChatInfoManager's webCameraSize, fetches the infos, and rebuilds only when forced or when
 * compareUserList returns true. CreateUserList runs between CreateUserListBegin and
 * CreateUserListEnd. It holds ImageDistributionManager.locker while it replaces the grid data and
 * sizes the layout to the content height.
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
    public class AreaVoiceChatUserList : VoiceChatUserListBase
    {
        [SerializeField] private LayoutElement layoutElement;

        /// <summary>
        /// Rows shown when the camera window is hidden; UserFaceNum is the row count at normal
        /// size, and any other size shows none.
        /// </summary>
        public const int UserListNum = 10;
        public const int UserFaceNum = 6;
        private int userNum_ = 0;

        /// <summary>
        /// Reset each time it fires, so the list is checked at most once per UpdateTimeSec.
        /// </summary>
        private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);
        private const float UpdateTimeSec = 1f;

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
            // No polling happens until CreateUserList has built a grid once and set
            // isCreatedUserList_.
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
                        // The 1000 height is only temporary; after the rebuild the rect is resized
                        // to the content height.
                        rectTransform_.sizeDelta = new Vector2(sizeDelta_.x, 1000f);
                    }
                }



                List<VoiceChatUserGridScrollData> dataList = new List<VoiceChatUserGridScrollData>();
                // This fetch, with limit 0 and no previous list, runs only when nothing is stored
                // yet.
                if (voiceChatInfos_ == null)
                {
                    voiceChatInfos_ = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateArea, 0, null);
                }

                // Takes at most userNum_ infos. With userNum_ 6 and 4 infos, 4 cells are made;
                // while userNum_ is still 0, before the first UpdateUserList, the grid is empty.
                for (int i = 0; i < userNum_; ++i)
                {
                    if (i < voiceChatInfos_.Count)
                    {
                        VoiceChatInfo info = voiceChatInfos_[i];

                        VoiceChatUserGridScrollData data = new VoiceChatUserGridScrollData();
                        data.uiInfo = new NodeVoiceChatUser.ProfileInfo();
                        data.uiInfo.voiceChatInfo = info;
                        data.uiInfo.voiceChatType = VoiceChatType.AreaVoiceChat;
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


                //スッキリした後に、スクロールさせない可能性が出てきたので変更
                if (layoutElement != null)
                {
                    // The layout and rect are fitted to the grid's content height and scrolling is
                    // then switched off, so the whole list shows at once.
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
            // カメラ勝手ウィンドウの表示サイズの取得
            if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Hiding)
            {
                userNum_ = UserListNum;
            }
            else if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Normal)
            {
                userNum_ = UserFaceNum;
            }
            else
            {
                userNum_ = 0;
            }
            // The current list goes in as the previous one, together with the new limit.
            List<VoiceChatInfo> voiceChatInfos = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.PrivateArea, userNum_, voiceChatInfos_);

            bool needUpdate = force;
            if (!needUpdate)
            {
                needUpdate = compareUserList(voiceChatInfos, voiceChatInfos_);
            }

            if (needUpdate)
            {
                // Storing the new list first lets CreateUserList build from it and skip its own
                // fetch.
                voiceChatInfos_ = voiceChatInfos;
                CreateUserList(cleanup);
            }
        }

    }
}

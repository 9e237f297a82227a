/*
 * Shows the voice chat users of the Normal connection in a grid scroll view. After the first grid
 * is built, Update checks for changes on a timer or when VoiceChatInfoManager raises
 * forceUpdateUserList. UpdateUserList sets the row limit from the camera window size (10 hidden, 6
 * normal, 0 otherwise) and fetches the infos. It rebuilds only when forced or when compareUserList
 * returns true. CreateUserList refills the grid under ImageDistributionManager.locker and fits the
 * layout to the content height, with scrolling left off.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
    public class OpenVoiceChatUserList : VoiceChatUserListBase
    {
        [SerializeField] private LayoutElement layoutElement;

        /// <summary>
        /// Row limit while the camera window is hidden; UserFaceNum applies at normal size.
        /// </summary>
        public const int UserListNum = 10;
        public const int UserFaceNum = 6;
        private int userNum_ = 0;

        /// <summary>
        /// Reset whenever a check runs, including a check triggered by the flag, so the next timed
        /// check is a full UpdateTimeSec later.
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
            if (isCreatedUserList_)
            {
                // The manager's flag starts a check at once and is cleared, so it acts a single
                // time. It only forces a comparison, since UpdateUserList is still called with
                // force false.
                if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.forceUpdateUserList || updateTimeMeasurer_.HasPassed(UpdateTimeSec))
                {
                    SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.forceUpdateUserList = false;
                    updateTimeMeasurer_.Reset();
                    UpdateUserList(false, false);
                }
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
                        // A temporary height of 1000 before the rebuild; the content height
                        // replaces it once the grid is initialized.
                        rectTransform_.sizeDelta = new Vector2(sizeDelta_.x, 1000f);
                    }
                }

                List<VoiceChatUserGridScrollData> dataList = new List<VoiceChatUserGridScrollData>();
                // Reached only when no list is stored yet; it then fetches with limit 0 and no
                // previous list.
                if (voiceChatInfos_ == null)
                {
                    voiceChatInfos_ = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.Normal, 0, null);
                }
                // Copies at most userNum_ infos into cells marked OpenVoiceChat. For example, 10
                // rows with 3 infos gives 3 cells, and a limit of 0 leaves the grid empty.
                for (int i = 0; i < userNum_; ++i)
                {
                    if (i < voiceChatInfos_.Count)
                    {
                        VoiceChatInfo info = voiceChatInfos_[i];

                        VoiceChatUserGridScrollData data = new VoiceChatUserGridScrollData();
                        data.uiInfo = new NodeVoiceChatUser.ProfileInfo();
                        data.uiInfo.voiceChatInfo = info;
                        data.uiInfo.voiceChatType = VoiceChatType.OpenVoiceChat;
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
                    // The minimum height and rect height both take the grid's content height
                    // before vertical scrolling is turned off.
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

            // The stored list is handed in as the previous one along with the limit, and the
            // result is compared against it below.
            List<VoiceChatInfo> voiceChatInfos = GetVoiceChatInfos(MMVVServiceManager.ConnectionType.Normal, userNum_, voiceChatInfos_);

            bool needUpdate = force;
            if (!needUpdate)
            {
                needUpdate = compareUserList(voiceChatInfos, voiceChatInfos_);
            }

            if (needUpdate)
            {
                // The fetched list becomes the stored one before the rebuild, so CreateUserList
                // uses it directly.
                voiceChatInfos_ = voiceChatInfos;
                CreateUserList(cleanup);
            }
        }

    }
}

/*
 * Base MonoBehaviour for voice chat user lists. It gathers VoiceChatInfo entries for a connection
 * type, orders and caps them with the local player first, and keeps webcam display state in step
 * with the list. Subclasses override CreateUserList and UpdateUserList and use the protected
 * helpers. CreateUserListBegin and CreateUserListEnd act on the shared webcam singletons, and End
 * reads voiceChatInfos_, so it reflects whatever list was stored before it is called. Ordering
 * comes from GetVoiceChatInfos, which builds on GetRawVoiceChatInfos; compareUserList tells
 * whether a rebuilt list differs from the one shown.
 */
using Delta.Avatar;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using cyvevik;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using ImageDistribution;
using System.Linq;
using System;
using Delta.Ui.GameMenu.VoiceChat;

namespace Delta.Ui.GameMenu.VoiceChat
{
    public class VoiceChatUserListBase : MonoBehaviour
    {

        [SerializeField]
        public VoiceChatUserGridScrollView gridScroll;  /**< グリッドスクロールビュー管理 */
        protected ScrollRect scrollRect_;
        protected RectTransform rectTransform_;
        /// <summary>
        /// Copied in Awake; it stays zero when gridScroll is unassigned.
        /// </summary>
        protected Vector2 sizeDelta_ = Vector2.zero;    /**< rectTransform_のsizeDelta原本 */
        protected bool isCreatedUserList_ = false;      /**< 一度でもメンバーリストを作成したかどうか */

        /// <summary>
        /// Stays null until a subclass assigns it; ClearVoiceChatInfos and CreateUserListEnd check
        /// for null, and GetVoiceChatInfos() hands out this same list.
        /// </summary>
        protected List<VoiceChatInfo> voiceChatInfos_;

        public virtual void Awake()
        {
            // With no grid assigned, scrollRect_ and rectTransform_ stay null and sizeDelta_ stays
            // zero.
            if (gridScroll != null)
            {
                scrollRect_ = gridScroll.gameObject.GetComponent<ScrollRect>();
                rectTransform_ = gridScroll.gameObject.GetComponent<RectTransform>();
                sizeDelta_ = rectTransform_.sizeDelta;
            }
        }

        public virtual void Start()
        {

        }

        public virtual void Update()
        {
            // Forwards to the grid every frame so it can refresh the per-user voice chat icons.
            gridScroll.UpdateVoiceChatIcon();
        }

        /// <summary>
        /// ウェブカメラ描画リストの作成開始処理
        /// </summary>
        /// <param name="cleanup"></param>
        protected void CreateUserListBegin(bool cleanup = false)
        {
            // With cleanup, webcam drawing is torn down for loudspeaker-mode users and the local
            // player; without it, stacked webcam entries are promoted to drawing targets.
            if (cleanup)
            {
                // ウェブカメラ描画リストをボイスチャット描画先から削除する
                List<uint> wipeUseIds = new List<uint>();
                foreach (var item in SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.webCamImages.Values)
                {
                    if (item.voiceChatInfo != null && item.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                    {
                        wipeUseIds.Add(item.voiceChatInfo.appUserIntId);
                    }
                }

                // The local player's id is added even if that player is not in loudspeaker mode,
                // and is skipped if it was already collected.
                var self = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.selfPlayerVoiceChatInfo;
                if (self != null && !wipeUseIds.Contains(self.appUserIntId))
                {
                    wipeUseIds.Add(self.appUserIntId);
                }

                // ウェブカメラ送信と描画処理を削除する
                SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUsers(wipeUseIds);
                // The same id list is removed from the wipe users, the chat viewing controllers
                // and the webcam images, in that order.
                SingletonMonoBehaviour<ImageDistributionManager>.Instance.RemoveForChatViewingControllers(wipeUseIds);
                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.RemoveWebCamImages(wipeUseIds);
            }
            else
            {
                // スタックにあるウェブカメラ管理データを描画先にする
                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.MoveStackWebCamImages();
            }
        }

        protected void CreateUserListEnd()
        {
            // ウェブカメラ力のリストはボイスチャットの描画先
            var use = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamUse();
            // There are two checks. The first gates adding loudspeaker webcam users. The second,
            // made for the current list type, also adds every listed user not already added.
            if (use)
            {
                List<string> webcamUuids =  new List<string>();
                foreach (var item in SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.webCamImages.Values)
                {
                    if (item.voiceChatInfo != null && item.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                    {
                        SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(item.voiceChatInfo.userBaseInfoDisplayController.uuid);
                        // Added uuids are remembered so the loop below does not add the same user
                        // twice.
                        webcamUuids.Add(item.voiceChatInfo.userBaseInfoDisplayController.uuid);
                    }
                }
                use = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamUse(SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.currentType);
                if (use && voiceChatInfos_ != null)
                {
                    foreach (var item in voiceChatInfos_)
                    {
                        if (!webcamUuids.Contains(item.userBaseInfoDisplayController.uuid))
                        {
                            SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(item.userBaseInfoDisplayController.uuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty in the base class; derived lists override it.
        /// </summary>
        public virtual void CreateUserList(bool cleanup = false)
        {

        }

        public virtual void UpdateUserList(bool force = false, bool cleanup = false)
        {

        }

        /// <summary>
        /// Empties the list in place, so any reference obtained from GetVoiceChatInfos() also
        /// becomes empty.
        /// </summary>
        public void ClearVoiceChatInfos()
        {
            if (voiceChatInfos_ != null)
            {
                voiceChatInfos_.Clear();
            }
        }

        public List<VoiceChatInfo> GetVoiceChatInfos()
        {
            // Returns the live list, not a copy; the result may be null.
            return voiceChatInfos_;
        }

        public void ClearData()
        {
            if(gridScroll != null)
            {
                gridScroll.ClearListView();
            }
        }

        /// <summary>
        /// アイテムごとのクリック判定
        /// </summary>
        public void OnSelect(VoiceChatUserGridScrollData data)
        {

        }

        protected List<VoiceChatInfo> GetRawVoiceChatInfos(MMVVServiceManager.ConnectionType connectionType)
        {
            // This is 0 when there is no self avatar; a nonzero parallel id turns on the staff
            // filter below.
            int selfParallelId = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.GetParallelId() ?? 0;
            List<VoiceChatInfo> rawVoiceChatInfos = new List<VoiceChatInfo>();
            // プライベートワールド
            if (connectionType == MMVVServiceManager.ConnectionType.PrivateWorld)
            {
                var list = SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.participationInfos;
                foreach (var pi in list)
                {
                    // Prefers the info registered in VoiceChatInfoManager and falls back to the
                    // one stored on the participant. Either way, the local player and entries
                    // without a room member are dropped.
                    var info = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(pi.uuid);
                    if (info != null)
                    {
                        //セルフプレイヤー以外と自分と同じ世界にいるプレイヤーのみ
                        if (!info.isSelfPlayer && info.roomMember != null)
                        {
                            rawVoiceChatInfos.Add(info);
                        }
                    }
                    else
                    {
                        //セルフプレイヤー以外と自分と同じ世界にいるプレイヤーのみ
                        if (!pi.voiceChatInfo.isSelfPlayer && pi.voiceChatInfo.roomMember != null)
                        {
                            rawVoiceChatInfos.Add(pi.voiceChatInfo);
                        }
                    }
                }
                return rawVoiceChatInfos;
            }

            // プライベートワールド以外

            var dic = SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic;
            foreach (var item in dic.Values)
            {
                if (item != null)
                {
                    var pao = item.SyncObj;
                    if (pao != null)
                    {
                        // Avatars with this specific code are skipped; an empty or missing code
                        // passes.
                        if (string.IsNullOrEmpty(pao.AvatarCode) || pao.AvatarCode != "avt_99999999-9999-9999-9999-999999999999")
                        {
                            var info = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(pao.CharacterID);
                            //メンバーリスト表示タイプが一致
                            //roomMemberが取得出来てない
                            //roomMemberの削除マークが立ってる場合
                            if (info != null && info.base_connectionType == connectionType && info.roomMember != null && !info.roomMember.isDeletedRoomMember)
                            {
                                // Parallel staff are left out only when the local player has a
                                // parallel id; with selfParallelId 0, everyone passes.
                                if (selfParallelId == 0 || !pao.IsParallelStaff())
                                {
                                    rawVoiceChatInfos.Add(info);
                                }
                            }
                        }
                    }

                }
            }
            return rawVoiceChatInfos;
        }

        /// <summary>
        /// userListNum caps the result including the local player, and 0 means no cap.
        /// prevVoiceChatInfos is the list currently shown. When voiceChatInfos is given, it
        /// replaces the raw fetch and is sorted in place.
        /// </summary>
        protected List<VoiceChatInfo> GetVoiceChatInfos(MMVVServiceManager.ConnectionType connectionType, int userListNum = 0, List<VoiceChatInfo> prevVoiceChatInfos = null, List<VoiceChatInfo> voiceChatInfos = null)
        {
            //「自分」を先頭に追加するため、表示数を1つ減らす
            bool addSelfPlayer = true;
            int prevUserListNum = userListNum;
            if (addSelfPlayer)
            {
                // Reserves the first slot for the local player: a cap of 5 leaves 4 for others,
                // and a cap of 0 becomes -1.
                userListNum--;
            }
            //リスト取得
            if (voiceChatInfos == null)
            {
                voiceChatInfos = GetRawVoiceChatInfos(connectionType);
            }


            // Normal, PrivateArea, and PrivateWorld with a previous list use arrival order with
            // merging. Every other case, including a first private-world fetch, sorts by user id.
            switch (connectionType)
            {
                case MMVVServiceManager.ConnectionType.Normal:
                case MMVVServiceManager.ConnectionType.PrivateArea:
                case MMVVServiceManager.ConnectionType.PrivateWorld when prevVoiceChatInfos != null:
                    {
                        List<VoiceChatInfo> oldVoiceChatInfos = null;
                        // Working on a copy leaves the caller's previous list unchanged; without a
                        // previous list, the comparison below puts larger arrivalTime first.
                        if (prevVoiceChatInfos != null)
                        {
                            // prevVoiceChatInfosのコピー
                            oldVoiceChatInfos = new List<VoiceChatInfo>(prevVoiceChatInfos);
                        }

                        // ユーザーの入室順（=arrivalTimeの大きい順）にソートする
                        //  prevVoiceChatInfosがnullの場合は新規取得なので単純にソートして終了し、
                        //  prevVoiceChatInfosがnullじゃない場合は、prevVoiceChatInfosを新たなもの(=newVoiceChatInfos)に置き換える処理を行う

                        if (oldVoiceChatInfos == null)
                        {
                            // prevVoiceChatInfosがnullの場合は新規取得
                            // 入室順（=arrivalTimeの大きい順）にソートする
                            voiceChatInfos.Sort((VoiceChatInfo a, VoiceChatInfo b) => { return (int)(b.roomMember.arrivalTime - a.roomMember.arrivalTime); });
                        }
                        else
                        {
                            // Walks backwards so RemoveAt does not skip entries. Users who left,
                            // switched connection type, have not arrived or are marked deleted
                            // drop out, and the rest keep their previous positions.
                            for (int i = oldVoiceChatInfos.Count - 1; i >= 0; i--)
                            {
                                //現在のリストに存在しない場合、旧リストから削除
                                var info = oldVoiceChatInfos[i];
                                if (info == null || info.base_connectionType != connectionType || info.roomMember == null || !info.roomMember.hasArrived || info.roomMember.isDeletedRoomMember)
                                {
                                    oldVoiceChatInfos.RemoveAt(i);
                                }
                            }

                            // Larger arrivalTime comes first; walking this order from the end
                            // decides the order in which new users are appended.
                            voiceChatInfos.Sort((VoiceChatInfo a, VoiceChatInfo b) => { return (int)(b.roomMember.arrivalTime - a.roomMember.arrivalTime); });

                            //現在のリストから旧リストに存在しないものを追加
                            for (int i = voiceChatInfos.Count - 1; i >= 0; i--)
                            {
                                VoiceChatInfo voiceChatInfo = voiceChatInfos[i];
                                // Matching is by reference, so a user whose info object was
                                // replaced counts as new. The inner loop then drops old entries
                                // with the same appUserIntId before appending, leaving one entry
                                // per user, at the end.
                                if (voiceChatInfo.roomMember != null
                                && voiceChatInfo.roomMember.hasArrived
                                && !voiceChatInfo.roomMember.isDeletedRoomMember
                                && oldVoiceChatInfos.Find(a => (voiceChatInfo == a)) == null)
                                {
                                    //同名ユーザーを削除
                                    for (int j = oldVoiceChatInfos.Count - 1; j >= 0; j--)
                                    {
                                        if (oldVoiceChatInfos[j].appUserIntId == voiceChatInfo.appUserIntId)
                                        {
                                            oldVoiceChatInfos.RemoveAt(j);
                                        }
                                    }
                                    oldVoiceChatInfos.Add(voiceChatInfo);
                                }
                            }

                            //受信バッファが存在するユーザーを先頭に移動する
                            int sortindex = 0;
                            // Scans only positions at or beyond the cap for users with a receive
                            // buffer and moves them to the front. After a move, the element that
                            // was at index-1 shifts into index, so continue rechecks the same
                            // index. Example: with a cap of 4 after the self slot and 7 entries,
                            // indexes 6 down to 4 are scanned and at most 4 entries are moved.
                            int index = oldVoiceChatInfos.Count - 1;
                            while (index >= userListNum && index >= 0)
                            {
                                VoiceChatInfo voiceChatInfo = oldVoiceChatInfos[index];
                                if (voiceChatInfo.isExistRecvBuffer)
                                {
                                    oldVoiceChatInfos.RemoveAt(index);
                                    oldVoiceChatInfos.Insert(0, voiceChatInfo); //先頭から入れる

                                    sortindex++;
                                    if (sortindex >= userListNum)
                                    {
                                        break;
                                    }
                                    continue;
                                }
                                index--;
                            }

                            //更新分を入れる
                            voiceChatInfos = oldVoiceChatInfos;
                        }
                        break;
                    }
                default:
                    // ユーザーID順でソートする
                    try
                    {
                        // Sorts by ascending userId. An exception from the comparison is logged
                        // rather than thrown, and the list is returned in whatever order Sort left
                        // it.
                        voiceChatInfos.Sort((VoiceChatInfo a, VoiceChatInfo b) => { return b.roomMember.userId < a.roomMember.userId ? 1 : -1; });
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    break;
            }
            // 自分
            if (addSelfPlayer)
            {
                // The local player's info is looked up by the login character uuid and always goes
                // first, whatever the sort produced.
                string key = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                VoiceChatInfo voiceChatInfo = VoiceChatInfoManager.Instance.GetVoiceChatInfo(key);
                voiceChatInfos.Insert(0, voiceChatInfo);    //先頭から入れる
            }
            // Trims the tail to the original cap: 8 entries with a cap of 5 give total 3 and
            // RemoveRange(5, 3). With a cap of 0 there is no trim.
            if (prevUserListNum > 0)
            {
                if (voiceChatInfos.Count > prevUserListNum)
                {
                    int total = voiceChatInfos.Count - prevUserListNum;
                    voiceChatInfos.RemoveRange(voiceChatInfos.Count - total, total);
                }
            }
            return voiceChatInfos;
        }

        /// <summary>
        /// Returns true when the lists differ, comparing uuid hashes position by position. A
        /// missing or null entry counts as 0, and if either list is null the result is false.
        /// Example: [A, B] against [A] differs at index 1, comparing the hash of B against 0.
        /// </summary>
        public bool compareUserList(List<VoiceChatInfo> voiceChatInfos1, List<VoiceChatInfo> voiceChatInfos2)
        {
            bool modified = false;
            if (voiceChatInfos1 != null && voiceChatInfos2 != null)
            {
                int j = Mathf.Max(voiceChatInfos1.Count, voiceChatInfos2.Count);
                for (int i = 0; i < j; i++)
                {
                    int lhs = 0;
                    int rhs = 0;
                    if (i < voiceChatInfos1.Count)
                    {
                        lhs = voiceChatInfos1[i]?.userBaseInfoDisplayController?.uuid?.GetHashCode() ?? 0;
                    }

                    if (i < voiceChatInfos2.Count)
                    {
                        rhs = voiceChatInfos2[i]?.userBaseInfoDisplayController?.uuid?.GetHashCode() ?? 0;
                    }
                    if (lhs != rhs)
                    {
                        modified = true;
                        break;
                    }
                }
            }
            return modified;
        }

        public void SetWebCamImage(uint appUserIntId, WebCamImage webCamImage)
        {
            // Passes the image to the grid cell for that id; appUserIntId is the uuid-hash id from
            // VoiceChatInfo.
            gridScroll.SetWebCamImage(appUserIntId, webCamImage);
        }
    }
}

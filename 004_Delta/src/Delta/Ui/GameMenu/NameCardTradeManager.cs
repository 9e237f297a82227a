/*
 * Runs the name card exchange between the local player and other avatars, from asking, through
 * being asked, to the confirmation and result popups. SendProfileTradeApp asks for confirmation,
 * looks up the partner among the nearby avatars, and sends the request over RPC through the self
 * avatar. ReceiveProfileTradeApp turns an incoming request into a notification bar; the bar's
 * action goes through ProfileTradePop to ProfileTrade. ProfileTrade refreshes the cached exchange
 * text for the current event when it is stale, then shows an accept popup whose OK button posts
 * /profile/exchange and, on success, reports back with SendProfileTradeAppComp.
 * ReceiveProfileTradeAppComp shows the completion popup. Live bars are kept in nctiList, which the
 * spawn, duplicate-close and Clear methods all share.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 名刺交換クラス
    /// </summary>
    public class NameCardTradeManager : SingletonMonoBehaviour<NameCardTradeManager>
    {
        /// <summary>
        /// 名刺交換リクエスト送信
        /// </summary>
        /// <param name="to_uuid">Touuid.</param>
        /// <param name="to_name">Toname.</param>
        /// <param name="isStack">適正使用ポップのスタックフラグ.</param>
        public void SendProfileTradeApp(string to_uuid, string to_name, bool isStack = true)
        {
            // userQuestionnaire is read once here and goes into the popup as is. This method does
            // not refresh it; only ProfileTrade fetches it again.
            var getProfileText = UserInfoManager.Instance.userQuestionnaire;
            var language = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_2_3", new string[] {});

            var tradecompletinfotext = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_3_1", new string[] {});
            var tradecompletbodytext = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_4_1", new string[] {});
            var errornotareabodytext = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_5_1", new string[] {});
            var errornotlookbodytext = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_6_2", new string[] {});

            // The isStack argument is passed straight to OpenPopup. The cast yields null if the
            // prefab's popup is of another type, and the ?. below then skips Initialize, so no
            // popup content appears.
            CommonNameTradeButtonPopup trade_popup = PopupManager.Instance.OpenPopup(
                "Prefab/Menu/_Main/PopupCommon_NameTradeButton", isStack, false)
                    as CommonNameTradeButtonPopup;

            // Popup layout: title, two labelled text sections with the exchange text between them,
            // then an OK button carrying the whole send flow, a Cancel button with no action, and
            // no third button (null).
            trade_popup?.Initialize(
            ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] {}),
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_2_1", new string[] {}),  // {0}
            getProfileText,  // {1}
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_2_2", new string[] {}),
            language,  // {2}
            new CommonNameTradeButtonPopup.Param(
                ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok", new string[] {})
                , () =>
                {
                    // The result popup is opened before any checks, so every branch below fills
                    // this one popup, whether it reports success or an error.
                    var oklog = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;// >SendProfileTradeApp<

                    // A missing login or profile becomes an empty string here, so the check below
                    // catches it instead of throwing.
                    var uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                    var myname = UserInfoManager.Instance?.myProfileData?.accountName ?? "";
                    var otherarea = OtherAvatarManager.Instance?.OtherList?.transform;

                    // To send, all of these must hold: the network is reachable, the other-avatar
                    // list exists, and both the target uuid and the own uuid are non-empty. If any
                    // fails, the player gets the "cannot look" message instead of the "not in
                    // area" one.
                    if (Application.internetReachability != NetworkReachability.NotReachable && otherarea != null &&
                    to_uuid != null && to_uuid != "" && uuid != null && uuid != "" && myname != null)
                    {
                        // The partner must be a child of the other-avatar list, that is, currently
                        // present near the player. It is matched by comparing its MunObjSync
                        // CharacterID with to_uuid.
                        foreach (Transform child in otherarea)
                        {
                            var playersyncobj = child.GetComponent<MunObjSync>();
                            // Only the first child whose CharacterID equals to_uuid is used. The
                            // return below ends the scan.
                            if (playersyncobj.CharacterID == to_uuid)
                            {
                                //SelfAvatar側呼び出し
                                NetworkPlayerManager.Instance.SelfAvatar.RpcSend_ProfileTradeApp(to_uuid, uuid, myname);

                                // The log entry takes the name reported by the avatar's sync
                                // object, while the popup text below uses the to_name argument.
                                string player_name = playersyncobj?.GetPlayerName() ?? "";
                                NameCardTradeLogInfo logInfo = new NameCardTradeLogInfo();
                                logInfo.to_uuid = to_uuid;
                                logInfo.to_name = player_name;
                                logInfo.msg = tradecompletinfotext;
                                string json = JsonUtility.ToJson(logInfo);
                                // The log record carries the partner's entity ID and entity type,
                                // the sender's uuid and the send log type. The serialized log info
                                // is its payload.
                                var rtlogdata = new RTLogData(
                                    0,
                                    playersyncobj.EntityID,
                                    (int)playersyncobj.EntityType,
                                    0,
                                    uuid,
                                    string.Empty,
                                    (ushort)UiRTLogNode.SystemLogtype.UI_AVATAR_PROFILETRADE_SEND,
                                    null,
                                    json);

                                // tradecompletbodytext is a format string whose {0} is filled with
                                // to_name.
                                oklog.Initialize(
                                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] {}),
                                    string.Format(tradecompletbodytext, to_name),
                                    null,
                                    null
                                );
                                // The return keeps the "not in area" message below from
                                // overwriting the success text.
                                return;
                            }
                        }
                        // Reached only when the loop found no avatar with to_uuid, meaning the
                        // partner is not nearby.
                        oklog.Initialize(
                            ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] {}),
                            string.Format(errornotareabodytext, to_name),
                            null,
                            null
                        );
                    }
                    else
                    {
                        // This branch uses a different title key from the other two outcomes, as
                        // well as its own body text.
                        oklog.Initialize(
                            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_6_1", new string[] {}),
                            string.Format(errornotlookbodytext, to_name),
                            null,
                            null
                        );
                    }
                }
                , true
                , "se_common_ok")
            , new CommonNameTradeButtonPopup.Param(
                ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel", new string[] {})
                , null
                , true
                , "se_common_cancel")
            , null);
        }

        /// <summary>
        /// 名刺交換リクエスト受信
        /// </summary>
        /// <param name="touuid">Touuid.</param>
        public void ReceiveProfileTradeApp(string touuid,string receiveuuid, string receivename)
        {
            // This value is copied into the bar's node data as its waittime; NameCardTradeInvite
            // decides how it is used.
            const int waittime = 10;
            var uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            var text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_4_1", new string[]{});  // {0}

            // This log info describes the sender of the incoming request: to_uuid holds
            // receiveuuid and to_name holds receivename. The same object is passed to the bar's
            // action and to ProfileTradePop.
            NameCardTradeLogInfo logInfo = new NameCardTradeLogInfo();
            logInfo.to_uuid = receiveuuid;
            logInfo.to_name = receivename;
            logInfo.msg = text;

            string json = JsonUtility.ToJson(logInfo);

            // Entity fields are zero because no avatar lookup is done on the receiving side; only
            // the own uuid and the receive log type are set.
            var rtlogdata = new RTLogData(
                0,
                0,
                0,
                0,
                uuid,
                string.Empty,
                (ushort)UiRTLogNode.SystemLogtype.MUNOBJSYNC_AVATAR_PROFILETRADE_RECV,
                null,
                json);

            // NodeData bundles the log info, the close flag, the wait time and the click action
            // for the notification bar that Open receives below.
            NodeData NT_data = new NodeData();

            NT_data.NameCardTradeLogInfo = logInfo;
            NT_data.NameCardTradeLogInfo.closeFlag = false;  //通知欄に表示されている間は他の名刺交換申請受信は通知を表示させない
            NT_data.NameCardTradeLogInfo.waittime = waittime;
            // Clicking the bar does not exchange cards directly. It first goes through the
            // registration reminder in ProfileTradePop.
            NT_data.NameCardTradeLogInfo.action = delegate ()
            {
                ProfileTradePop(logInfo, receivename);
            };

            // receiveuuid is passed on so that older bars from the same sender are closed when
            // this one appears.
            NameCardTradeInstantiate(receiveuuid,NT_data);
        }

        /// <summary>
        /// 名刺交換成功情報送信
        /// </summary>
        /// <param name="touuid">Touuid.</param>
        /// <param name="myuuid">My uuid.</param>
        /// <param name="myname">My name.</param>
        public void SendProfileTradeAppComp(string touuid,string myuuid, string myname)
        {
            // Only forwards to the self avatar's RPC. The caller must supply the partner's uuid
            // together with its own uuid and name.
            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_ProfileTradeAppComp(touuid, myuuid, myname);
        }

        /// <summary>
        /// 名刺交換成功情報受信
        /// </summary>
        /// <param name="receiveuuid">Receive uuid.</param>
        /// <param name="receivename">Receive name.</param>
        public void ReceiveProfileTradeAppComp(string receiveuuid, string receivename)
        {
            // Builds the same log info and record shape as the request receive path, but with the
            // completion text and the send log type.
            string uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            var text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_5_1", new string[] { });  // {0}

            NameCardTradeLogInfo logInfo = new NameCardTradeLogInfo();
            logInfo.to_uuid = receiveuuid;
            logInfo.to_name = receivename;
            logInfo.msg = text;
            
            string json = JsonUtility.ToJson(logInfo);

            // The record's entity fields are all zero, as on the receive-request path.
            var rtlogdata = new RTLogData(
                0,
                0,
                0,
                0,
                uuid,
                string.Empty,
                (ushort)UiRTLogNode.SystemLogtype.UI_AVATAR_PROFILETRADE_SEND,
                null,
                json);

            string completebodytext = string.Empty;
            // The completion body uses receivename as {0}. It is the same key that ProfileTrade
            // uses for its own success popup.
            completebodytext = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_2_1", new string[] {}),  receivename);

            // The cast gives null if the prefab's popup is not a PopupCommonOk; Initialize is then
            // called without a null check.
            var ntOk = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;// >ReceiveProfileTradeAppComp<

            ntOk.Initialize(
                ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] {})
                , completebodytext
                , null
                , null 
            );
        }

        /// <summary>
        /// 名刺交換通知バー クリア処理
        /// </summary>
        public void Clear()
        {
            // Destroys every bar's GameObject first, then empties the list, so that no list entry
            // is left pointing at a destroyed object.
            foreach (var nct in nctiList)
            {
                Destroy(nct.gameObject);
            }
            // Clear empties nctiList, so NTAuuidTGClose and later spawns only see bars created
            // afterwards.
            nctiList.Clear();
        }

        /// <summary>
        /// 名刺交換通知バー 生成処理
        /// </summary>
        public void NameCardTradeInstantiate(string receiveuuid , NodeData data)
        {
            // nameCardTradeInvite is a template object set in the inspector. If it is not
            // assigned, no bar is created and the request stays silent.
            var inviteInstance = nameCardTradeInvite;

            if (inviteInstance == null)
            {
                return;
            }

            // Bars are placed under the main menu's receive-invite position when it exists.
            // Otherwise they go under the template's own parent, and if neither exists nothing is
            // spawned.
            var parent = MainMenu.Instance?.getReceiveInviteRequestPos;
            if (parent == null)
            {
                parent = inviteInstance?.transform?.parent;
                if (parent == null)
                {
                    return;
                }
            }

            // GetComponent can return null if the cloned object lacks NameCardTradeInvite; the
            // clone then stays in the scene but is not set up or tracked.
            var invite = Instantiate(inviteInstance.gameObject, parent)
                .GetComponent<NameCardTradeInvite>();

            if (invite != null)
            {
                if (invite.baseRectTransform != null)
                {
                    // Moves the pivot down by one unit on the y axis. For example, a pivot of
                    // (0.5, 1) becomes (0.5, 0).
                    invite.baseRectTransform.pivot -= new Vector2(0, 1);
                }

                // Initialize runs before Open, so the bar is set up before it receives the node
                // data.
                invite.Initialize(null);
                invite.Open(data);

                // This runs before the new bar is added to the list, so it closes only the older
                // bars with the same uuid. Swapping the order would close the bar just opened.
                NTAuuidTGClose(receiveuuid);

                // Only bars that spawned successfully are tracked, so Clear and NTAuuidTGClose
                // never see a null entry from here.
                nctiList.Add(invite);
            }
        }

        //通知バーのuuid重複削除
        public void NTAuuidTGClose(string tguuid)
        {
            // The first pass calls Close on every tracked bar whose stored to_uuid equals tguuid,
            // so duplicates from one sender are all closed.
            for (int i = 0; i < nctiList.Count; i++)
            {
                if (nctiList[i].getNodeData.NameCardTradeLogInfo.to_uuid == tguuid)
                {
                    nctiList[i].Close();
                }
            }

            // The second pass removes only the first entry whose closeFlag is true. The break is
            // needed because removing from nctiList while a foreach enumerates it would throw on
            // the next step.
            foreach (var ntc in nctiList)
            {
                if (ntc.getNodeData.NameCardTradeLogInfo.closeFlag == true)
                {
                    // Entries whose closeFlag is true but come after the first one stay in the
                    // list until a later call.
                    nctiList.Remove(ntc);
                    break;
                }
            }
        }

        /// <summary>
        /// Both callbacks lead to the same ProfileTrade call, so whichever path the registration
        /// reminder takes, the exchange flow continues unchanged.
        /// </summary>
        public void ProfileTradePop(NameCardTradeLogInfo logInfo,string to_name , UiRTLogNode.UIProfileTradeRecv ui_profileTradeRecv = null)
        {
            Action EditSetting = () =>
            {
                ProfileTrade(logInfo, to_name, ui_profileTradeRecv);
            };

            Action GoLoginMenu = () =>
            {
                ProfileTrade(logInfo, to_name, ui_profileTradeRecv);
            };

            // ReminderEditRegistration decides whether and when either callback runs. ProfileTrade
            // is not called from here directly.
            PopupEditRegistration.ReminderEditRegistration(EditSetting, GoLoginMenu);
        }



        /// <summary>
        /// 名刺交換関係処理
        /// </summary>
        public void ProfileTrade(NameCardTradeLogInfo logInfo,string to_name , UiRTLogNode.UIProfileTradeRecv ui_profileTradeRecv = null)
        {
            // Holds the whole accept-popup flow. It runs only after the exchange text is up to
            // date, either right away or from the request callbacks below.
            Action profiletradepopaction = () =>//名刺交換申請ポップアップ表示
            {
                var getProfileText = UserInfoManager.Instance.userQuestionnaire;
                var language = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_1_3", new string[] {});

                var tradecompletinfotext = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_4_1", new string[] {});
                var tradecompletbodytext = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_2_1", new string[] {});
                var errornotareabodytext = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_3_1", new string[] {});
                // Closes every notification bar from this partner. It runs on both OK and Cancel,
                // so answering one request also clears that sender's bar.
                Action hideaction = () =>
                { NTAuuidTGClose(logInfo.to_uuid); };

                // Unlike the send path, this popup is always opened without stacking.
                CommonNameTradeButtonPopup trade_popup = PopupManager.Instance.OpenPopup(
                "Prefab/Menu/_Main/PopupCommon_NameTradeButton", false, false)
                    as CommonNameTradeButtonPopup;

                trade_popup?.Initialize(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] { })
                    , ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_1_1", new string[] { })  // {0}
                    , getProfileText  // {1}
                    , ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_1_2", new string[] { })
                    , language  // {2}
                    , new CommonNameTradeButtonPopup.Param(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok", new string[] { })
                        , () =>
                        {
                            // The partner's bars are closed before the avatar lookup, so they go
                            // away even if the partner is no longer nearby.
                            hideaction?.Invoke();
                            var otherarea = OtherAvatarManager.Instance?.OtherList?.transform;
                            
                            // A missing avatar list or an empty to_uuid leads to the same "not in
                            // area" popup as when the avatar is not found, through the else below.
                            if (otherarea != null && logInfo.to_uuid != null && logInfo.to_uuid != "")
                            {
                                bool flag = false;
                                foreach (Transform child in otherarea)
                                {
                                    var playersyncobj = child.GetComponent<MunObjSync>();
                                    // The partner must be present among the other avatars. The web
                                    // request is started only for the first matching child.
                                    if (playersyncobj.CharacterID == logInfo.to_uuid)
                                    {
                                                // The own uuid and name are read here and captured
                                                // by the response callback, which sends them back to
                                                // the partner on success.
                                                string myuuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                                                string myname = UserInfoManager.Instance?.myProfileData?.accountName ?? "";

                                                //このタイムスタンプは相手先からもらった名刺交換リクエスト時に追加
                                                //自分に名刺申請がとんできて名刺交換リクエストが相手先に送信されていたら
                                                //すぐにここのRequest -> Respons から名刺交換が実行できる

                                                int eventId = UserInfoManager.Instance?.eventTicketInfo?.eventId ?? 0;
                                                // Posts the current event ID (0 when there is no
                                                // ticket) and the partner's uuid to
                                                // /profile/exchange.
                                                BaseRequestData request_data = new BaseRequestData();
                                                request_data.AddField("event_id", eventId.ToString());
                                                request_data.AddField("target_character_uuid", logInfo.to_uuid);

                                                // Only the success callback is given; the error
                                                // callback is null.
                                                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                                                    "/profile/exchange",
                                                    WebRequestManager.ReceiveType.Json,
                                                    (WWWForm)request_data,
                                                    () =>
                                                    {
                                                        // 受信データを取得
                                                        var receivedData = JsonUtility.FromJson<DefaultAvatarContainer.Load.LoadResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                                            bool registration_successful_flag = false;

                                                        // Activates the cover and turns off raycasts on the
                                                        // log node's profile image as soon as any response
                                                        // arrives, whether it is OK or not, so that node
                                                        // cannot start a second exchange.
                                                        if (ui_profileTradeRecv != null)
                                                        {
                                                            if (ui_profileTradeRecv.cover != null)
                                                            { ui_profileTradeRecv.cover.SetActive(true); }
                                                            if (ui_profileTradeRecv.nodeprofilesmall != null)
                                                            { ui_profileTradeRecv.nodeprofilesmall.raycastTarget = false; }
                                                        }

                                                        // Only the response's result and error parts are
                                                        // read, even though it is parsed into the avatar
                                                        // load container type.
                                                        if (receivedData.__bas.result == "OK")
                                                        {
                                                            // playersyncobj is declared inside the loop body, so
                                                            // this callback keeps the avatar matched in its own
                                                            // iteration. Its current ID and name replace the
                                                            // stored ones.
                                                            logInfo.to_uuid = playersyncobj.CharacterID;
                                                            logInfo.to_name = playersyncobj.GetPlayerName();
                                                            logInfo.msg = tradecompletinfotext;
                                                            string json = JsonUtility.ToJson(logInfo);
                                                            var rtlogdata = new RTLogData(
                                                                0,
                                                                0,
                                                                0,
                                                                0,
                                                                myuuid,
                                                                string.Empty,
                                                                (ushort)UiRTLogNode.SystemLogtype.UI_AVATAR_PROFILETRADE_SEND,
                                                                null,
                                                                json);

                                                            // Tells the partner the exchange succeeded, using
                                                            // the avatar's CharacterID as the target.
                                                            SendProfileTradeAppComp(logInfo.to_uuid, myuuid, myname);

                                                            registration_successful_flag = true;
                                                        }

                                                        // Any result other than "OK" shows the API error
                                                        // popup. The result popup below is still opened
                                                        // afterwards, with the "not in area" text.
                                                        if (receivedData.__bas.result != "OK")
                                                        {
                                                            Debug.Log("名刺交換に失敗");
                                                            ErrorPopup.CreateTypeAPI(receivedData.__err.errMsg, receivedData.__err.errCode);
                                                        }

                                                        // One result popup is opened for every response, in
                                                        // both the success and the failure case.
                                                        var ntOk = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;

                                                        // Both texts are formatted with the to_name
                                                        // argument, not with the name just read from the
                                                        // avatar. A null name becomes an empty string.
                                                        if (registration_successful_flag == true)
                                                        {
                                                            ntOk.Initialize(
                                                                ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] {})
                                                                , string.Format(tradecompletbodytext, to_name ?? "")
                                                                , null
                                                                , null
                                                            );
                                                        }
                                                        else
                                                        {
                                                            ntOk.Initialize(
                                                                ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] {})
                                                                , string.Format(errornotareabodytext, to_name ?? "")
                                                                , null
                                                                , null
                                                            );
                                                        }
                                                    },
                                                    null);

                                                // The flag marks that a request was started. The
                                                // break stops scanning after the first match; the
                                                // request is asynchronous and finishes later.
                                                flag = true;
                                            break;
                                    }
                                }
                                // No child matched logInfo.to_uuid, so the partner has left the
                                // area and no request is sent.
                                if (flag == false)
                                {
                                        var ntOk = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;

                                        ntOk.Initialize(
                                            ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] {}),
                                            string.Format(errornotareabodytext, to_name),
                                            null,
                                            null
                                        );
                                }
                            }
                            else
                            {
                                // Covers a missing avatar list or an empty to_uuid, and shows the
                                // same message as when the partner is not found.
                                var ntOk = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;

                                ntOk.Initialize(
                                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm", new string[] {}),
                                    string.Format(errornotareabodytext, to_name),
                                    null,
                                    null
                                );
                            }
                        }
                        , UserInfoManager.Instance.isRegistered
                        , "se_common_ok")
                    , new CommonNameTradeButtonPopup.Param(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel", new string[] {})
                        , () =>
                        {
                            // Cancelling still closes the partner's notification bars, so a
                            // declined request does not stay visible.
                            hideaction?.Invoke();
                            //名刺交換を行うかの確認キャンセル行動
                        }
                        , true
                        , "se_common_cancel")
                    , new CommonNameTradeButtonPopup.Param(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_1_5", new string[] {})
                        , () =>
                        {//プロフィール表示
                        (PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", true, false) as ProfilePopup)?.Initialize(logInfo.to_uuid, ProfilePopup.Mode.Normal);
                        }
                        , false
                        , "se_common_ok")
                    );
            };
    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    //ここからが最初に実行される処理
    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    if (SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID != SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId)
            {
                //ここをGETで最新に上書きして表示させる
                SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId ?? 0;

                // 送信データをセット
                    BaseRequestData request_data = new BaseRequestData();
                    // Reached only when the cached questionnaire event ID differs from the current
                    // event ID. The cache is updated before the request, so a second call made
                    // meanwhile takes the else branch and shows the old text.
                    request_data.AddField("character_uuid", SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
                    request_data.AddField("event_id", SingletonMonoBehaviour<UserInfoManager>.Instance?.getQuestionnaireEventID ?? 0);

                // Both callbacks end by showing the accept popup or an error, so the popup appears
                // only after the detail request finishes.
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "/profile/exchange/detail",
                    WebRequestManager.ReceiveType.Json,
                    (WWWForm)request_data,
                    () =>
                    {
                            // 受信データを取得
                            var receivedData = JsonUtility.FromJson<ProfileExchangeContainer.LoadResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                        // On success the fetched exchangeInfo replaces userQuestionnaire, which
                        // the popup action reads when it runs.
                        if (receivedData.__bas.result == "OK")
                        {
                            SingletonMonoBehaviour<UserInfoManager>.Instance.userQuestionnaire =
                                receivedData.__dat.exchangeInfo;
                        }
                        // On failure the cached ID is set to -1, so a later call sees a mismatch
                        // and fetches again, unless the current event ID is itself -1.
                        if (receivedData.__bas.result != "OK")
                        {
                            // Resetting here undoes the update made before the request, since the
                            // text was not refreshed.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = -1;
                            ErrorPopup.CreateTypeAPI(receivedData.__err.errMsg, receivedData.__err.errCode);
                        }
                        // The popup is shown even after a failed result, with whatever
                        // userQuestionnaire held before.
                        profiletradepopaction.Invoke();
                    },
                    (errorCode , container) => // エラーコード指定
                    {
                        // NOT_EXIST_NAMECARD is not treated as a failure. The accept popup still
                        // opens, and the cached event ID keeps the current value.
                        if (errorCode == NOT_EXIST_NAMECARD)
                        {
                            if (profiletradepopaction != null)
                            {
                                profiletradepopaction.Invoke();
                                // Setting the captured variable to null makes a second run of this
                                // branch skip the popup instead of opening it again.
                                profiletradepopaction = null;
                            }
                        }
                        else
                        {
                            // Any other error code resets the cache like a failed result. It shows
                            // the code as the title and the server message as the body, and does
                            // not open the accept popup.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = -1;
                            var ntOk = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk;

                            ntOk.Initialize(
                                $"{errorCode}",
                                $"{container?.errMsg ?? ""}",
                                null,
                                null
                            );
                        }

                        // Runs after both error branches and clears the request manager's queue of
                        // requests.
                        SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                    });

                //★ ここからRequestの処理が走る処理が起こる ★
            }
            else
            {
                // The cached text already belongs to the current event, so the popup opens at once
                // without a request.
                profiletradepopaction.Invoke();
            }
        }
        
        /// <summary>
        /// 名刺交換通知バー
        /// </summary>
        [Header("名刺交換申請受信時に使用するクラス格納用")]
        [SerializeField] NameCardTradeInvite nameCardTradeInvite;

        /// <summary>
        /// 名刺交換通知バーのリスト
        /// </summary>
        [Header("名刺交換申請受信時に使用するクラスのリスト")]
        [SerializeField] List<NameCardTradeInvite> nctiList = new List<NameCardTradeInvite>();
 
        /// <summary>
        /// Error code returned by the detail request for which ProfileTrade still opens the accept
        /// popup with the cached text.
        /// </summary>
        private const int NOT_EXIST_NAMECARD = -20013;

    }
}

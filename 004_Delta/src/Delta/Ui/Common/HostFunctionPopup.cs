/*
 * Builds the popup a room host opens on another user, offering cast appointment or dismissal,
 * granting or releasing the loudspeaker mic, kicking the user, and a set of voice-chat debug
 * actions. Initialize must run first: it wires every button callback, hides all buttons, and then
 * shows only those allowed by the project, the viewer's staff grade and whether the viewer is the
 * room owner. Later clicks rely on the target uuid, character data and display controller it
 * stores. The cast buttons and the mic label also serve as state: they are swapped after each
 * action, and the mic label's text decides which mic dialog opens next.
 */
using System;
using Delta.Avatar;
using Delta.Core;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu;
using IwSdk.Avatar;
using IwSdk.Common.Constant;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// Popup whose buttons act on one target user, identified by the uuid and character data passed
    /// to Initialize.
    /// </summary>
    public class HostFunctionPopup : PopupBase
    {
        /// <summary>
        /// Each value's int is an index into the buttons array, so the inspector array must follow
        /// this enum's order, or callbacks and visibility land on the wrong buttons.
        /// </summary>
        public enum HostFunctionId
        {
            CastAppointment,
            CastDismissal,
            LoudspeakerMic,
            Kick,
            /// <summary>
            /// Off, EchoCancel, NoiseCancel, GetInfo and the two *Other values are sent to the
            /// target by RPC. The two *Self values act only locally. Off does both, and ShowInfo
            /// only shows local data.
            /// </summary>
            VoiceChatDebug_Off,
            VoiceChatDebug_EchoCancel,
            VoiceChatDebug_NoiseCancel,
            VoiceChatDebug_SendThresSelf,
            VoiceChatDebug_SendThresOther,
            VoiceChatDebug_RecvThresSelf,
            VoiceChatDebug_RecvThresOther,
            VoiceChatDebug_GetInfo,
            VoiceChatDebug_ShowInfo,
        }
        [SerializeField, EnumNamedArray(typeof(HostFunctionId))]
        private UiColliderCallbacker[] buttons;
        [SerializeField]
        private UiColliderCallbacker button_close;
        [SerializeField]
        private Text loudSpeakerMicText;

        [SerializeField]
        private ScrollRect scrollRect;
        
        /// <summary>
        /// Picks which of the two cast buttons is visible. None is -1, so it matches neither button
        /// and SetCastButton hides both.
        /// </summary>
        private enum CastButtonId
        {
            None = -1,
            Appointment,
            Dismissal,
        }

        /// <summary>
        /// Labels indexed by TEXT_UI_HOSTFUNCTIONPOPUP, whose enum names Initialize passes to
        /// SetUITexts as the lookup keys.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_HOSTFUNCTIONPOPUP))]
        private Text[] localizeTexts;

        /// <summary>
        /// The mic, kick and debug handlers read this uuid, while the cast handlers read
        /// characterInfo_.characterUuid instead.
        /// </summary>
        private string character_uuid_ = "";
        private CharacterData characterInfo_ = null;
        private UserBaseInfoDisplayController userBaseInfoDisplayController_ = null;
        
        public void Initialize(string character_uuid, CharacterData characterInfo, UserBaseInfoDisplayController userBaseInfoDisplayController)
        {
            // Localizes the labels first, so the fixed developer label set further down overwrites
            // the localized text at index 5.
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_HOSTFUNCTIONPOPUP)));
            // Clears the voice-chat debug info each time the popup is initialized, so ShowInfo
            // only reflects data gathered after that reset.
            VoiceChatDebugger.ClearDebugInfo();
            character_uuid_ = character_uuid;
            characterInfo_ = characterInfo;
            userBaseInfoDisplayController_ = userBaseInfoDisplayController;
            buttons[(int)HostFunctionId.CastAppointment].Callback = OnClickCastAppointment;
            buttons[(int)HostFunctionId.CastDismissal].Callback = OnClickCastDismissal;
            buttons[(int)HostFunctionId.LoudspeakerMic].Callback = OnClickLoudspeakerMicGrant;
            buttons[(int)HostFunctionId.Kick].Callback = OnClickKick;
            buttons[(int)HostFunctionId.VoiceChatDebug_Off].Callback = OnClickVoiceChatDebug_Off;
            buttons[(int)HostFunctionId.VoiceChatDebug_EchoCancel].Callback = OnClickVoiceChatDebug_EchoCancel;
            buttons[(int)HostFunctionId.VoiceChatDebug_NoiseCancel].Callback = OnClickVoiceChatDebug_NoiseCancel;
            buttons[(int)HostFunctionId.VoiceChatDebug_SendThresSelf].Callback = OnClickVoiceChatDebug_SendThresSelf;
            buttons[(int)HostFunctionId.VoiceChatDebug_SendThresOther].Callback = OnClickVoiceChatDebug_SendThresOther;
            buttons[(int)HostFunctionId.VoiceChatDebug_RecvThresSelf].Callback = OnClickVoiceChatDebug_RecvThresSelf;
            buttons[(int)HostFunctionId.VoiceChatDebug_RecvThresOther].Callback = OnClickVoiceChatDebug_RecvThresOther;
            buttons[(int)HostFunctionId.VoiceChatDebug_GetInfo].Callback = OnClickVoiceChatDebug_GetInfo;
            buttons[(int)HostFunctionId.VoiceChatDebug_ShowInfo].Callback = OnClickVoiceChatDebug_ShowInfo;
            button_close.Callback = OnClickClose;

            // Hides every button after the callbacks are wired. Visibility is then rebuilt from
            // scratch, so a reused popup does not keep buttons from a previous target.
            foreach (var button in buttons)
            {
                button.gameObject.SetActive(false);
            }

            // Vertical scrolling starts off and is turned on only when the debug buttons are
            // shown.
            scrollRect.vertical = false;
            buttons[(int)HostFunctionId.Kick].gameObject.SetActive(true);
            // The staff-grade branches run only for the MyBac0 project. Elsewhere, Kick stays the
            // only button shown by this part.
            if (AppConfig.projectId == AppConfig.ProjectId.MyBac0)
            {
                // Falls back to an empty uuid when the user, login or uuid is missing, so the
                // staff lookup gets a string rather than null.
                var myselfCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                var myselfStaffInfo = RoomInfoManager.Instance.GetStaffInfo(myselfCharacterUuid);
                // Developers get the debug buttons in place of Kick. Master and Owner grades get
                // the same debug buttons and also keep Kick. Other grades, or no staff entry, get
                // neither.
                if (myselfStaffInfo != null && myselfStaffInfo.gradeId == StaffInfo.GradeId.Developer)
                {
                    // Sets the label at index 5 to a fixed string rather than a localized key.
                    localizeTexts[5].text = "デベロッパー機能";
                    buttons[(int)HostFunctionId.Kick].gameObject.SetActive(false);
                    buttons[(int)HostFunctionId.VoiceChatDebug_Off].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_EchoCancel].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_NoiseCancel].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_SendThresSelf].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_SendThresOther].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_RecvThresSelf].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_RecvThresOther].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_GetInfo].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_ShowInfo].gameObject.SetActive(true);
                    scrollRect.vertical = true;
                    // Disabling the content's LayoutElement lets the layout system ignore its size
                    // settings while the longer button list scrolls.
                    scrollRect.content.GetComponent<LayoutElement>().enabled = false;
                }
                else if (myselfStaffInfo != null && (myselfStaffInfo.gradeId == StaffInfo.GradeId.Master || myselfStaffInfo.gradeId == StaffInfo.GradeId.Owner))
                {
                    buttons[(int)HostFunctionId.VoiceChatDebug_Off].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_EchoCancel].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_NoiseCancel].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_SendThresSelf].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_SendThresOther].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_RecvThresSelf].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_RecvThresOther].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_GetInfo].gameObject.SetActive(true);
                    buttons[(int)HostFunctionId.VoiceChatDebug_ShowInfo].gameObject.SetActive(true);
                    scrollRect.vertical = true;
                    scrollRect.content.GetComponent<LayoutElement>().enabled = false;
                }
            }

            // Hides both cast buttons by default. Only the room-owner branch below can show one.
            SetCastButton(CastButtonId.None);
            // Cast and mic controls appear only when room info exists and the viewer holds
            // IW_ROOM_OWNER authority in this room.
            if (RoomInfoManager.Instance.roomInfo != null && SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority == IW_AuthorityType.IW_ROOM_OWNER)
            {
                // List lookup of the target's staff entry. If no entry matches, it is null and the
                // target counts as neither exhibitor nor developer.
                var other_character_staff_info = RoomInfoManager.Instance.staffInfos.Find(s => s.uuid == character_uuid_);
                var other_character_is_exhibitor_or_developer = false;
                if ( other_character_staff_info != null )
                {
                    if(other_character_staff_info.gradeId == StaffInfo.GradeId.Exhibitor || other_character_staff_info.gradeId == StaffInfo.GradeId.Developer)
                  {
                        other_character_is_exhibitor_or_developer = true;
                  }
                  
                }
                var grade = RoomInfoManager.Instance.GetSearchAuthority(character_uuid_);
                // Cast buttons are offered only for targets who are not room owners and not
                // Exhibitor or Developer grade. Example: a guest with a staff entry gets
                // Dismissal, and a guest without one gets Appointment.
                if (grade != IW_AuthorityType.IW_ROOM_OWNER && ! other_character_is_exhibitor_or_developer)
                {
                    if (RoomInfoManager.Instance.IsExistStaffInfos(character_uuid_))
                    {
                        SetCastButton(CastButtonId.Dismissal);
                    }
                    else
                    {
                        SetCastButton(CastButtonId.Appointment);
                    }
                }
                // Either HasMic flag (true or false) counts as holding a mic. The label then
                // switches to the text that OnClickLoudspeakerMicGrant treats as the release
                // state.
                if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.HasMic(character_uuid, true) || SingletonMonoBehaviour<MMVVServiceManager>.Instance.HasMic(character_uuid, false)) 
                {
                    loudSpeakerMicText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_1_2");
                }
                
                // The mic button is shown for any target who is not a room owner, whatever the
                // cast button state.
                buttons[(int)HostFunctionId.LoudspeakerMic].gameObject.SetActive(grade != IW_AuthorityType.IW_ROOM_OWNER);
            }
        }

        /// <summary>
        /// Shows the cast appointment request via SocialManager. The local room and icon updates
        /// run in the callback handed to it, not at once.
        /// </summary>
        public void OnClickCastAppointment()
        {
            SocialManager.CastAppointment(characterInfo_, () =>
            {
                // Records the target locally as a Cast role with Guest grade, so IsExistStaffInfos
                // finds them and the dismissal path applies next time.
                RoomInfoManager.Instance.AddStaffInfos(new StaffInfo(StaffInfo.RoleId.Cast, StaffInfo.GradeId.Guest, characterInfo_.characterUuid, characterInfo_.name));
                SetCastButton(CastButtonId.Dismissal);
                userBaseInfoDisplayController_.SetIcon(UserBaseInfoDisplayController.IconId.Cast);
                MainScene.Instance.UpdateUserBaseInfoDisplay(characterInfo_.characterUuid);
            });
        }
        
        /// <summary>
        /// Reverses OnClickCastAppointment: in the SocialManager callback it removes the staff
        /// entry, shows Appointment again and clears the icon.
        /// </summary>
        public void OnClickCastDismissal()
        {
            SocialManager.CastDismissal(characterInfo_, () =>
            {
                RoomInfoManager.Instance.DeleteStaffInfos(characterInfo_.characterUuid);
                SetCastButton(CastButtonId.Appointment);
                userBaseInfoDisplayController_.SetIcon(UserBaseInfoDisplayController.IconId.None);
                MainScene.Instance.UpdateUserBaseInfoDisplay(characterInfo_.characterUuid);
            });
        }

        /// <summary>
        /// Opens a two-button confirm whose text and OK action depend on the mic label's current
        /// text.
        /// </summary>
        public void OnClickLoudspeakerMicGrant() 
        {
            var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true);
            // The grant path runs only when the label still equals the button's default localized
            // text. Any other label text, including the one set after a release, leads to the
            // release dialog.
            if (loudSpeakerMicText.text == Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_hostfunctionpopup_bg_frame_scrollview_viewport_content_buttonloudspeakermicgrant_text")) {
                popup.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_2_2"),
                    string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_2_3"), characterInfo_.name),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                        // The label changes to the release state only if SendGrantMic returns
                        // true. On false the grant dialog stays the next choice.
                        if (SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.SendGrantMic(character_uuid_))
                        {
                            loudSpeakerMicText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_1_2");
                        }
                    }, true, "se_common_ok"),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                    1000);
            }
            else{
                popup.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_2_2"),
                    string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_2_4"), characterInfo_.name),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                        // Sends the release RPC with the target and the viewer's own uuid. The
                        // uuid is empty if the login info is missing.
                        string myself_character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                        SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatRelease(character_uuid_, myself_character_uuid);
                        // The label is updated without waiting for any reply to the RPC.
                        loudSpeakerMicText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_1_3");
                    }, true, "se_common_ok"),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                    1000);
            }
        }

        /// <summary>
        /// Asks for confirmation, then posts a kick report to the server. Only a successful result
        /// blocks and mutes the target locally.
        /// </summary>
        public void OnClickKick()
        {
            var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true);
            popup?.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_1_1"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                {
                    string myselfUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                    int deviceId = (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice;
                    // Uses event id 0 when there is no event ticket info.
                    int eventId = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId ?? 0;
                    string roomUuid = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid;
                    string characterUuid = character_uuid_;
                    var requestData = KickReportExecContainer.GetRequestData(myselfUuid, deviceId, eventId, roomUuid, characterUuid);
                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/kick_report/exec", WebRequestManager.ReceiveType.Json, requestData, () =>
                    {
                        // Parses the JSON that WebRequestManager holds once the request's
                        // completion callback runs.
                        var response = KickReportExecContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        // Success is detected by comparing the result string against "OK".
                        if (response.__bas.result == "OK")
                        {
                            // Adds the target to the block list and mutes them locally, then shows
                            // a plain OK notice.
                            SingletonMonoBehaviour<ReportManager>.Instance.AddBlockUser(character_uuid_);
                            SingletonMonoBehaviour<MMVVServiceManager>.Instance.LocalMute(character_uuid_, true);
                            ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false))?.Initialize(
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hostfunctionpopup_2_1")
                            );
                        }
                        else
                        {
                            // Shows the server's error message and code from the response's error
                            // section.
                            ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                        }
                    });
                }, true, "se_common_ok"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                1000);
        }
        /// <summary>
        /// Turns debugging off both locally (null target) and on the target via RPC. The RPC is
        /// skipped when there is no self avatar.
        /// </summary>
        public void OnClickVoiceChatDebug_Off()
        {
            VoiceChatDebugger.Request(null, VoiceChatDebugger.DebugId.Off);
            var selfAvator = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            if (selfAvator != null)
            {
                selfAvator.RpcSend_VoiceChatDebug_Request(character_uuid_, VoiceChatDebugger.DebugId.Off);
            }
        }
        /// <summary>
        /// Sends the echo-cancel debug request to the target only. Nothing runs locally, and
        /// nothing at all if SelfAvatar is null.
        /// </summary>
        public void OnClickVoiceChatDebug_EchoCancel()
        {
            var selfAvator = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            if (selfAvator != null)
            {
                selfAvator.RpcSend_VoiceChatDebug_Request(character_uuid_, VoiceChatDebugger.DebugId.EchoCancel);
            }
        }
        /// <summary>
        /// Same as EchoCancel, but sends the NoiseCancel id.
        /// </summary>
        public void OnClickVoiceChatDebug_NoiseCancel()
        {
            var selfAvator = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            if (selfAvator != null)
            {
                selfAvator.RpcSend_VoiceChatDebug_Request(character_uuid_, VoiceChatDebugger.DebugId.NoiseCancel);
            }
        }
        /// <summary>
        /// Applies the send-threshold debug locally only, with no RPC.
        /// </summary>
        public void OnClickVoiceChatDebug_SendThresSelf()
        {
            VoiceChatDebugger.Request(null, VoiceChatDebugger.DebugId.SendThres);
        }
        /// <summary>
        /// Sends the send-threshold debug to the target by RPC, and only when the self avatar
        /// exists.
        /// </summary>
        public void OnClickVoiceChatDebug_SendThresOther()
        {
            var selfAvator = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            if (selfAvator != null)
            {
                selfAvator.RpcSend_VoiceChatDebug_Request(character_uuid_, VoiceChatDebugger.DebugId.SendThres);
            }
        }
        /// <summary>
        /// Local-only counterpart for the receive threshold.
        /// </summary>
        public void OnClickVoiceChatDebug_RecvThresSelf()
        {
            VoiceChatDebugger.Request(null, VoiceChatDebugger.DebugId.RecvThres);
        }
        /// <summary>
        /// Sends the receive-threshold debug to the target by RPC when the self avatar exists.
        /// </summary>
        public void OnClickVoiceChatDebug_RecvThresOther()
        {
            var selfAvator = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            if (selfAvator != null)
            {
                selfAvator.RpcSend_VoiceChatDebug_Request(character_uuid_, VoiceChatDebugger.DebugId.RecvThres);
            }
        }
        /// <summary>
        /// Asks the target for its debug info. ShowInfo displays the local debugger data, which
        /// Initialize reset.
        /// </summary>
        public void OnClickVoiceChatDebug_GetInfo()
        {
            var selfAvator = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            if (selfAvator != null)
            {
                selfAvator.RpcSend_VoiceChatDebug_Request(character_uuid_, VoiceChatDebugger.DebugId.GetInfo);
            }
        }
        /// <summary>
        /// Displays local debug data only and sends nothing over the network.
        /// </summary>
        public void OnClickVoiceChatDebug_ShowInfo()
        {
            VoiceChatDebugger.ShowDebugInfo();
        }
        /// <summary>
        /// Closes the popup through PopupBase.
        /// </summary>
        public void OnClickClose()
        {
            Close();
        }

        /// <summary>
        /// At most one cast button is visible. Appointment and Dismissal each show their own
        /// button, and None hides both.
        /// </summary>
        private void SetCastButton(CastButtonId castButtonId)
        {
            buttons[(int)HostFunctionId.CastAppointment].gameObject.SetActive(castButtonId == CastButtonId.Appointment);
            buttons[(int)HostFunctionId.CastDismissal].gameObject.SetActive(castButtonId == CastButtonId.Dismissal);
        }
    }
}

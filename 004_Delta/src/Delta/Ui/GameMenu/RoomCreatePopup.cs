/*
 * Drives the room-creation popup. It fills the form from a preset and lets the user pick a world,
 * guests, categories, start time and ticket options, then posts the result to the room/create
 * endpoint. Initialize must run first. It loads pairs of preset id and world binary code from
 * room/preset, then the default preset's thumbnail and world info, and wires the input checks that
 * switch the create buttons on and off. The three create entry points all go through CreateRoom.
 * For the detailed form, CreateRoom shows a confirmation popup before CreateRoomForAPI sends the
 * request. On success the popup closes, and once the start time has passed the user is moved into
 * the new room.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Delta.Avatar;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.SubScene;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.VtClient;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class RoomCreatePopup: RoomCreatePopupBase
	{
		/// <summary>
		/// Chosen guests as data. selectedGuestUserObj holds the matching row objects built by
		/// SetGuestUserInfo, and a row's delete button removes the entry from both lists.
		/// </summary>
		public List<CharacterData>  selectedGuestUserInfo           = new List<CharacterData>();
		public List<CategoryInfo>   selectedCategoryInfo            = new List<CategoryInfo>();
		public List<SelectGuestUser> selectedGuestUserObj           = new List<SelectGuestUser>();

        [SerializeField] InputField			roomName;				
        [SerializeField] Image			    selectWorldThumbnail;	
        [SerializeField] InputField			roomProfile;			
        [SerializeField] InputField         joinMaxNum;
        [SerializeField] TimeSelect         publicStartTime;
        [SerializeField] TimeSelect         ticketLotteryResultTime;
        [SerializeField] InputField			roomPassword;
        [SerializeField] Dropdown           publicGrade;
        [SerializeField] Text               useTicketOnOff;
        [SerializeField] Text               useTicketLotteryOnOff;
        [SerializeField] InputField         ticketNum;
        [SerializeField] InputField         ticketPrice;
        [SerializeField] GameObject         detailContents;
        [SerializeField] GameObject         detailTicketSettings;
        [SerializeField] GameObject         lotterySettings;
        [SerializeField] GameObject         guestUserInfoObj;
        [SerializeField] Transform          guestUserInfoObjParent;
        [SerializeField] Button[]           createButton;

        /// <summary>
        /// Gets or sets the sprite shown in the world thumbnail image.
        /// </summary>
        public Sprite selectWorldThumbnailSpeite {
            get { return this.selectWorldThumbnail.sprite; }
            set { this.selectWorldThumbnail.sprite = value; }
        }

        /// <summary>
        /// Preset id to world binary code, filled by GetWorldBinaryCodeForAPI and searched by
        /// preset id in Initialize, ShowDetail and SetFixedPhraseInfo.
        /// </summary>
        Dictionary<int, string>             worldBinaryCodeDict = new Dictionary<int, string>();

        public WorldInfo                    selectWorldInfo;
        public FixedPhraseInfo              fixedPhraseInfo;

        /// <summary>
        /// Limits assigned in Initialize. MIN_TICKET_NUM later moves between 0 and 1 as tickets are
        /// switched off and on.
        /// </summary>
        int                                 MAX_TICKET_NUM;
        int                                 MIN_TICKET_NUM;
        int                                 MAX_TICKET_PRICE;
        int                                 MAX_GUEST_NUM;

        /// <summary>
        /// Minute offsets counted back from the public start time, used by
        /// CheckTicketLotteryResultTime. With 10080 and 30, the lottery result time must fall
        /// between seven days and thirty minutes before the start.
        /// </summary>
        int                                 MIN_LOTTERY_TICKET_MINUTE;
        int                                 MAX_LOTTERY_TICKET_MINUTE;

        bool                                isCreatingRoom;

        /// <summary>
        /// Binary code of the world whose thumbnail is currently requested for
        /// selectWorldThumbnail. GetWorldThumbnailForAPI compares against it to skip repeat
        /// downloads.
        /// </summary>
        public string       thumbnailBinaryCode = "";
        public string       avatarBinaryCode    = "";

        bool                isUseTicket = false;
        bool                isUseTicketLottery = false;

        /// <summary>
        /// Set by EventCreateCheckNGWords. The create buttons are enabled only while both are true.
        /// </summary>
        bool                canChangeName = false;
        bool                canChangeProfile = false;

        public void Initialize()
        {
            FixedPhraseInfo defaultInfo = new FixedPhraseInfo();
            // The default form content comes from the preset at list index 1, and its label, title
            // and profile are resolved through the index tables of FixedPhraseData.
            FixedPhrase defautFixedPhrase = FixedPhraseData.Instance.fixedPhraseList[1];
            defaultInfo.id = defautFixedPhrase.id;
            defaultInfo.label = FixedPhraseData.Instance.labelList[defautFixedPhrase.labelIndex];
            defaultInfo.title = FixedPhraseData.Instance.titleList[defautFixedPhrase.titleIndex];
            defaultInfo.profile = FixedPhraseData.Instance.profileList[defautFixedPhrase.profileIndex];
            defaultInfo.maxJoin = defautFixedPhrase.maxJoin;
            defaultInfo.minJoin = defautFixedPhrase.minJoin;
            this.fixedPhraseInfo = defaultInfo;

            this.roomName.text = defaultInfo.title;

            this.roomProfile.text = defaultInfo.profile;

            this.joinMaxNum.text = defaultInfo.maxJoin.ToString();


            // The thumbnail and world info requests need a binary code from the preset dictionary,
            // so they run inside the preset callback. If the presets lack the default id, the
            // dictionary indexer throws.
            this.GetWorldBinaryCodeForAPI(this.worldBinaryCodeDict, () =>
            {
                this.GetWorldThumbnailForAPI(
                    ref this.selectWorldThumbnail,
                    ref this.thumbnailBinaryCode,
                    this.worldBinaryCodeDict[defaultInfo.id]);

                GetWorldInfoForAPI(this.worldBinaryCodeDict[defaultInfo.id], (WorldInfo worldInfo) =>
                {
                    this.selectWorldInfo = worldInfo;
                });
            });

            // Clears the double-submit guard, so a reopened popup can create again.
            this.isCreatingRoom = false;

            this.isUseTicket = false;
            this.isUseTicketLottery = false;

            this.ticketNum.text = 0.ToString();
            
            this.ticketPrice.text = 0.ToString();

            // The ticket count cap follows the default preset's maxJoin.
            this.MAX_TICKET_NUM = defaultInfo.maxJoin;
            this.MIN_TICKET_NUM = 0;
            this.MAX_TICKET_PRICE = 1000000;
            this.MAX_GUEST_NUM = 100;

            this.MIN_LOTTERY_TICKET_MINUTE = 10080;
            this.MAX_LOTTERY_TICKET_MINUTE = 30;

            this.publicStartTime.Initialize(null, 1);
            // CheckTicketLotteryResultTime is passed to the lottery picker, which also sets up
            // each picker with its own number.
            this.ticketLotteryResultTime.Initialize(CheckTicketLotteryResultTime, 5);

            // Selects the last option of the public grade dropdown.
            this.publicGrade.value = this.publicGrade.options.Count - 1;
            this.detailContents?.SetActive(false);
            this.detailTicketSettings?.SetActive(false);
            this.lotterySettings?.SetActive(false);

            // Undisplayable characters are dropped while typing, and each text change re-runs the
            // word check for its field.
            this.roomName.onValidateInput = this.ValidateInput;
            this.roomName.onValueChanged.AddListener((text) => {
                EventCreateCheckNGWords(text, true, ref this.canChangeName);
            });
            this.roomProfile.onValidateInput = this.ValidateInput;
            this.roomProfile.onValueChanged.AddListener((text) => {
                EventCreateCheckNGWords(text, false, ref this.canChangeProfile);
            });
            // Both fields are checked once here. The first call can run while canChangeProfile is
            // still false and leave the buttons off, so the button state is set again below from
            // the two final flags.
            this.EventCreateCheckNGWords(this.roomName.text, true, ref this.canChangeName);
            this.EventCreateCheckNGWords(this.roomProfile.text, false, ref this.canChangeProfile);
            if (this.canChangeName && this.canChangeProfile)
                foreach (Button b in createButton)
                    b.interactable = true;
            else
                foreach (Button b in createButton)
                    b.interactable = false;

        }
		
        public override void EasyCreatePrivateRoom()
        {
            // The first argument is the public grade: 0 here and 30 in EasyCreatePublicRoom. The
            // simple path sends no start time, ticket or lottery fields.
            this.CreateRoom(
                0,
                int.Parse(this.joinMaxNum.text),
                true);
        }

        public override void EasyCreatePublicRoom()
        {
            this.CreateRoom(
                30,
                int.Parse(this.joinMaxNum.text),
                true);
        }

        public override void NormalCreateRoom()
        {
            // Maps the dropdown index to the enum value at that position. Enum.GetValues returns
            // values sorted by their unsigned magnitude, so the dropdown options must be in that
            // same order and no more numerous than the values.
            int[] values = (int[])Enum.GetValues(typeof(RoomCreateContainer.PublicGrade));

            this.CreateRoom(
                values[this.publicGrade.value],
                int.Parse(this.joinMaxNum.text));
        }

        void CreateRoom(
            int public_grade,
            int join_num,
            bool isSimple = false)
        {
            int binaryId;
            string roomName;
            string roomProfile;
            string roomPassword;
            int joinNumber;

            // A missing world gives binaryId 0, and the check below then stops the request.
            binaryId = this.selectWorldInfo != null ? int.Parse(this.selectWorldInfo.binaryId) : 0;
            roomName = this.roomName.text;
            roomProfile = this.roomProfile.text;
            // An empty password is sent as "-1".
            roomPassword = String.IsNullOrEmpty(this.roomPassword.text) ? "-1" : this.roomPassword.text;
            joinNumber = join_num;

            int publicGrade;
            long publicStartTime;
            int ticketFlag;
            int ticketPrice;
            int ticketNum;
            int lotteryFlag;
            int lotteryTime;

            publicGrade = public_grade;
            // Start and lottery times are converted to Unix seconds. The lottery time, and the
            // start time on the detailed path, are cast to int.
            publicStartTime = GameTimeManager.GetUnixTimeByDataTime(this.publicStartTime.dateTime);
            ticketFlag = Convert.ToInt32(this.isUseTicket);
            // int.Parse throws a FormatException on empty or non-digit text. The OnEndEdit
            // handlers keep these fields numeric.
            ticketPrice = int.Parse(this.ticketPrice.text);
            ticketNum = int.Parse(this.ticketNum.text);
            lotteryFlag = Convert.ToInt32(this.isUseTicketLottery);
            lotteryTime = (int)GameTimeManager.GetUnixTimeByDataTime(this.ticketLotteryResultTime.dateTime);

            // A request needs a room name and a loaded world with a binary id; otherwise an OK
            // popup is shown and nothing is sent.
            if (String.IsNullOrEmpty(this.roomName.text) || this.selectWorldInfo == null || String.IsNullOrEmpty(this.selectWorldInfo.binaryId))
            {
				PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
				popupCommonOk.Initialize(
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roomcreatepopup_1_1"),
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roomcreatepopup_1_2"),
					null, null, true);
				
                return;
            }

            // The simple path sends right away. publicStartTime is still passed, so
            // CreateRoomForAPI can decide whether to join after creation.
            if (isSimple)
            {
                BaseRequestData requestData = RoomCreateContainer.GetRequestData(
                    binaryId,
                    roomName,
                    roomProfile,
                    joinNumber,
                    publicGrade,
                    roomPassword);

                this.CreateRoomForAPI(requestData, publicStartTime);
            }
            else
            {
				// The lottery time is validated only when the lottery is on. A failed check has
				// already shown its own popup.
				if ( this.isUseTicketLottery ) {
					if ( !this.CheckTicketLotteryResultTime(this.ticketLotteryResultTime.dateTime) ) {
						return;
					}
				}

				BaseRequestData requestData = RoomCreateContainer.GetRequestData(
                    binaryId,
                    roomName,
                    roomProfile,
                    joinNumber,
                    publicGrade,
                    roomPassword,
                    (int)publicStartTime,
                    ticketFlag,
                    ticketPrice,
                    ticketNum,
                    lotteryFlag,
                    lotteryTime);

                // Nothing is sent until the user confirms in the detail popup, whose callback
                // calls CreateRoomForAPI with the request built above.
                RoomCreateCheckDetail popup = (RoomCreateCheckDetail)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/RoomCreateCheckDetail", true, false);
                popup.Initialize(
                    roomName,
                    roomProfile,
                    joinNumber,
                    this.selectWorldInfo.binaryName,
                    this.publicStartTime.dateTime,
                    roomPassword,
                    this.publicGrade,
                    this.selectedGuestUserInfo,
                    this.selectedCategoryInfo,
                    this.selectWorldThumbnail,
                    "",
                    this.isUseTicket,
                    this.isUseTicketLottery,
                    this.ticketLotteryResultTime.dateTime,
                    ticketNum,
                    ticketPrice,
                    () => {
                        this.CreateRoomForAPI(requestData, publicStartTime);    
                    },
                    null);
            }
        }

        public void CreateRoomForAPI(BaseRequestData requestData, long publicTime)
        {
            // Guards against double submission. The flag is cleared when the server returns an
            // error, so this popup can send another create.
            if (this.isCreatingRoom)
            {
                return;
            }

            this.isCreatingRoom = true;

            WebRequestManager.Instance.StartRequest(
                "room/create",
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    // The response is read from the manager's shared JsonText, as the other
                    // callbacks in this class do.
                    RoomCreateResponse response = RoomCreateContainer.GetResponse(WebRequestManager.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        // The join runs after the close animation, and only if game time has
                        // already passed the public start. A room scheduled for later is created
                        // but not entered.
                        this.afterCloseAnimationCallback = () => {
                            if (GameTimeManager.Instance.GetGameUnixTime () > publicTime ) {
                                StartJoinRoom (response.__dat.room);
                            }
                        };
                        this.Close();

                        // If the game menu is open and its room menu is visible, it is switched to
                        // the Event state.
                        if (MainMenu.HasInstance && MainMenu.Instance.GameMenu.gameObject.activeSelf)
                        {
                            MenuWorlds menu = (MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Room) as MenuWorlds);
                            if (menu.gameObject.activeSelf)
                            {
                                menu.PressButton(MenuWorlds.MenuState.Event);
                            }
                        }
                    }
                    else
                    {
                        this.isCreatingRoom = false;
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                });
        }
        public override void SwitchSettingUseTicket()
        {
			// The panel is toggled from its own active state, not from the flag. The flag and the
			// panel stay in step only because Initialize starts both as off and hidden.
			this.isUseTicket = !this.isUseTicket;
			this.useTicketOnOff.text = this.isUseTicket ? "ON" : "OFF";
			this.detailTicketSettings?.SetActive(!this.detailTicketSettings.activeSelf);
			if (this.isUseTicket)
			{
				this.MIN_TICKET_NUM = 1;
			}
			else
			{
				this.MIN_TICKET_NUM = 0;
				// Turning tickets off also turns the lottery off, since
				// SwitchSettingUseTicketLottery toggles an active flag to false.
				if (this.isUseTicketLottery)
				{
					this.SwitchSettingUseTicketLottery();
				}
			}
			// Re-clamps the ticket count to the new minimum. For example, "0" becomes "1" when
			// tickets are switched on.
			this.OnEndEdit_CheckTicketNum(this.ticketNum);
		}

		public override void SwitchSettingUseTicketLottery()
		{
			this.isUseTicketLottery = !this.isUseTicketLottery;
			this.useTicketLotteryOnOff.text = this.isUseTicketLottery ? "ON" : "OFF";
			this.lotterySettings?.SetActive(!this.lotterySettings.activeSelf);
		}

		public override void SelectPublicStartTime()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            this.publicStartTime.OpenCalendar();
            this.publicStartTime.SelectCalendarFunc();
        }

        public override void SelectTicketLotteryResultTime () {
            IWAudioManager.Instance.PlaySound ("se_common_ok");
            this.ticketLotteryResultTime.OpenCalendar ();
            this.ticketLotteryResultTime.SelectCalendarFunc ();
        }

        public bool CheckTicketLotteryResultTime (DateTime dateTime) {
            bool ret = true;
            // The window runs from start minus MIN_LOTTERY_TICKET_MINUTE to start minus
            // MAX_LOTTERY_TICKET_MINUTE. For a start at 20:00 on day 8, that is day 1 at 20:00 to
            // day 8 at 19:30, and the time must also not be earlier than DateTime.Now.
            DateTime minDateTime = publicStartTime.dateTime.AddMinutes(-MIN_LOTTERY_TICKET_MINUTE);
            DateTime maxDateTime = publicStartTime.dateTime.AddMinutes(-MAX_LOTTERY_TICKET_MINUTE);
            if ( dateTime.CompareTo ( minDateTime ) < 0 || dateTime.CompareTo(maxDateTime) > 0 || dateTime.CompareTo(DateTime.Now) < 0 ) {
                // When the window's lower edge has already passed, the message shows the current
                // time as the earliest allowed value.
                if (minDateTime.CompareTo(DateTime.Now) < 0) {
                    minDateTime = DateTime.Now;
                }
                
                string msg = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roomcreatepopup_2_1"),
					minDateTime.ToString(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roomcreatepopup_2_2")),
					maxDateTime.ToString(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roomcreatepopup_2_3")));
				PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
				popupCommonOk.Initialize(
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roomcreatepopup_3_1"),
					msg,
					null, null, true);

                ret = false;
            }
            return ret;
        }

        public override void SelectCategory()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");

            SelectCategoryPopup popup = (SelectCategoryPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/SelectCategoryPopup", true, false);
            popup.Initialize(
                this.selectedCategoryInfo, 
                (CategoryInfo[] selectedCategories) => {
                    // The picker's array replaces the list, and the new list is what the next
                    // picker opening and the confirmation popup receive.
                    this.selectedCategoryInfo = new List<CategoryInfo>(selectedCategories);
                });
        }

        /// <summary>
        /// 詳細設定画面の表示
        /// </summary>
        public override void ShowDetail() {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            // Fetches the world info for the current preset again only when the panel is about to
            // open, then toggles the panel.
            if (!this.detailContents.activeSelf) {
                foreach (KeyValuePair<int, string> item in this.worldBinaryCodeDict) {
                    if (item.Key == this.fixedPhraseInfo.id) {
                        this.GetWorldInfoForAPI(item.Value, (Delta.Network.Container.WorldInfo worldInfo) => {
                            this.selectWorldInfo = worldInfo;
                        });
                    }
                }
            }
            detailContents?.SetActive(!this.detailContents.activeSelf);
        }

        public override void SelectWorld()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");

            SelectMyWorldPopup popup = (SelectMyWorldPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/SelectMyWorldPopup", true, false);
            // The picker gets this popup as popupParent after its Initialize call.
            popup.Initialize();
            popup.popupParent = this;
        }

        public override void SelectAvatar () {
		}


        /// <summary>
        /// よく使う設定画面の表示
        /// </summary>
        public override void OpenFixedPhraseList()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            SelectFixedPhrasePopup popup = (SelectFixedPhrasePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/SelectFixedPhrasePopup", true, false);
            popup.Initialize();
            popup.popupParent = this;
        }

        // テキストの末尾を表示
        IEnumerator ReleaseSelectTextAll()
        {
            // MoveTextEnd(false) puts the caret at the end without extending a selection. Waiting
            // a fixed step lets the ActivateInputField call in SetFixedPhraseInfo take effect
            // first.
            yield return new WaitForFixedUpdate();
            this.roomName.MoveTextEnd(false);
        }

        public override void AddGuest()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");

            // Stacked, as the other pickers: a plain first open closed this popup, which the picked guests are shown on.
            SelectGuestUserPopup popup = (SelectGuestUserPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/SelectGuestUserPopup", true, false);
            popup.Initialize(
                this.selectedGuestUserInfo,
                this.MAX_GUEST_NUM,
                (List<CharacterData> selectedUsers) => {
                    // The picker's list becomes the held list, so row delete buttons later remove
                    // entries from that same list.
                    this.selectedGuestUserInfo = selectedUsers;
                    SetGuestUserInfo(selectedUsers);
                });
        }

        public void GetWorldInfoForAPI(string binaryCode, Action<WorldInfo> success = null)
        {
            BaseRequestData requestData = BinaryInfoWorldContainer.GetRequestData(binaryCode);

            WebRequestManager.Instance.StartRequest(
                BinaryInfoWorldContainer.URL,
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    WorldResponse response = BinaryInfoWorldContainer.GetResponse(WebRequestManager.Instance.JsonText);
                    if (response.__bas.result == "OK")
                    {
                        // success runs only for an OK result with non-null binaryInfo. A server
                        // error shows the API error popup, and a failed request goes to
                        // GetWorldInfoError.
                        if (response.__dat.binaryInfo != null)
                        {
                            success?.Invoke(response.__dat.binaryInfo);
                        }
                    }
                    else
                    {
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                }, 
                this.GetWorldInfoError);
        }

        private void GetWorldBinaryCodeForAPI(
            Dictionary<int, string> dict,
            Action success = null)
        {
            BaseRequestData requestData = RoomPresetContainer.GetRequestData((int)DeviceTypeManager.Instance.RequestDevice);

            WebRequestManager.Instance.StartRequest(
                "room/preset",
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    RoomPresetResponse response = RoomPresetContainer.GetResponse(WebRequestManager.Instance.JsonText);
                    if (response.__bas.result == "OK")
                    {
                        // Dictionary.Add throws on a key that is already present, so dict must not
                        // already hold any of the returned preset ids.
                        foreach (Preset item in response.__dat.presets)
                        {
                            dict.Add(item.presetId, item.binaryCode);
                        }
                        success?.Invoke();
                    }
                    else
                    {
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                }, 
                this.GetWorldBinaryCodeError);
        }

        /// <summary>
        /// 設定情報を反映させる
        /// </summary>
        /// <param name="info"></param>
        public void SetFixedPhraseInfo(FixedPhraseInfo info)
        {
            // A null preset leaves the form unchanged.
            if (info == null)
                return;

            this.fixedPhraseInfo = info;
            this.roomName.text = this.fixedPhraseInfo.title;
            this.roomProfile.text = this.fixedPhraseInfo.profile;
            this.joinMaxNum.text = this.fixedPhraseInfo.maxJoin.ToString();

            // Looks up the preset's world code. When it is found, the thumbnail and world info
            // both follow the new world.
            foreach (KeyValuePair<int, string> item in this.worldBinaryCodeDict) {
                if (item.Key == info.id) {
                    GetWorldThumbnailForAPI(
                        ref this.selectWorldThumbnail,
                        ref this.thumbnailBinaryCode,
                        item.Value);

                    GetWorldInfoForAPI(item.Value, (WorldInfo worldInfo) =>
                    {
                        this.selectWorldInfo = worldInfo;
                    });
                }
            }

            this.roomName.ActivateInputField();
            StartCoroutine(ReleaseSelectTextAll());
        }

        /// <summary>
        /// ゲストユーザー情報を反映させる
        /// </summary>
        public void SetGuestUserInfo(List<CharacterData> selectUsers)
        {
            if (selectUsers == null)
                return;

            // All existing rows are destroyed and rebuilt from selectUsers, so the shown rows
            // always match the latest list.
            if (this.selectedGuestUserObj.Count > 0)
            {
                foreach (SelectGuestUser item in this.selectedGuestUserObj)
                    GameObject.Destroy(item.gameObject);

                this.selectedGuestUserObj.Clear();
            }

            foreach (CharacterData data in selectUsers)
            {
                SelectGuestUser newUserObj = GameObject.Instantiate(this.guestUserInfoObj, Vector3.zero, Quaternion.identity).GetComponent<SelectGuestUser>();
                if (newUserObj != null)
                {
                    newUserObj.transform.SetParent(this.guestUserInfoObjParent, false);
                    // Each new row is moved to the front, so the rows appear in reverse list
                    // order.
                    newUserObj.transform.SetAsFirstSibling();
                    newUserObj.gameObject.SetActive(true);
                    newUserObj.SetInfo(data);
                    newUserObj.onClickDeleteButton = () =>
                    {
                        // The delete button removes the entry whose characterUuid matches the row,
                        // then the row itself, then rebuilds the layout so the gap closes at once.
                        this.selectedGuestUserInfo.Remove(this.selectedGuestUserInfo.Find((CharacterData obj) =>
                        {
                            return obj.characterUuid == newUserObj.characterUuid;
                        }));
                        this.selectedGuestUserObj.Remove(newUserObj);
                        GameObject.Destroy(newUserObj.gameObject);

                        LayoutRebuilder.ForceRebuildLayoutImmediate(this.guestUserInfoObjParent.parent as RectTransform);
                    };
                    this.selectedGuestUserObj.Add(newUserObj);
                }
            }

            // Rebuilds the layout on the container's parent right away, so its size reflects the
            // new row count in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.guestUserInfoObjParent.parent as RectTransform);
        }

        public void StartJoinRoom(RoomInfo roomInfo)
        {
            // Joining happens only while IW_Bridge.Instance is present. If the user is already in
            // a room, all sub-scenes are unloaded before the join.
            if (IW_Bridge.Instance)
            {
                if (UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomName != null)
                {
                    this.LeaveRoom(UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomName, roomInfo);
                }
                else
                {
                    this.JoinRoom(roomInfo);
                }
            }
        }

        void LeaveRoom(string leaveRoomName, RoomInfo joinRoomInfo)
        {
            SubSceneManager.Instance.UnloadAll();
            this.JoinRoom(joinRoomInfo);
        }

        void JoinRoom(RoomInfo joinRoomInfo)
        {
            // Gravity updates are switched off before RoomManager.Join.
            MoveManager.Instance.SetGravityUpdate(false);
            RoomManager.Join(joinRoomInfo);
        }

        public bool ClampStringValue(string text, out uint param, uint min, uint max)
        {
            // uint.TryParse rejects empty text, signs, non-digits and values above 4294967295, and
            // the method then returns false. Otherwise the value is clamped, for example "150"
            // with min 1 and max 100 gives 100 and true.
            if (uint.TryParse(text, out param))
            {
                param = System.Math.Min(System.Math.Max(param, min), max);
                return true;
            }
            return false;
        }

        // パスワードの入力チェック
        public void OnEndEdit_CheckPassword(InputField inputField)
        {
            // max is 999999, so the password is kept to at most six digits.
            uint max = (uint)(1 * Math.Pow(10, 6) - 1);
            uint min = 0;
            uint param = 0;

            if (this.ClampStringValue(inputField.text, out param, min, max))
            {
                // D4 pads short values with leading zeros, so "42" becomes "0042". Invalid input
                // empties the field, and CreateRoom then sends "-1".
                inputField.text = param.ToString("D4");
                return;
            }
            inputField.text = "";
        }

        // 人数の入力チェック
        public void OnEndEdit_CheckJoinNum(InputField inputField)
        {
            // The range comes from the current preset. With min 2 and max 10, "abc" becomes "2"
            // and "50" becomes "10".
            uint max = (uint)this.fixedPhraseInfo.maxJoin;
            uint min = (uint)this.fixedPhraseInfo.minJoin;
            uint param = 0;

            if (!this.ClampStringValue(inputField.text, out param, min, max))
                param = min;

            inputField.text = param.ToString();
        }

        // チケットの入力チェック
        public void OnEndEdit_CheckTicketNum(InputField inputField)
        {
            uint param = 0;
            // Unparsable input falls back to MIN_TICKET_NUM: 0 with tickets off and 1 with tickets
            // on.
            if (!this.ClampStringValue(inputField.text, out param, (uint)this.MIN_TICKET_NUM, (uint)this.MAX_TICKET_NUM))
                param = (uint)this.MIN_TICKET_NUM;
            inputField.text = param.ToString();
        }

        // チケットの値段の入力チェック
        public void OnEndEdit_CheckTicketPrice (InputField inputField)
        {
            uint param = 0;
            // The return value is ignored. A failed parse leaves param at 0, so "abc" becomes "0",
            // while "2000000" is clamped to "1000000".
            this.ClampStringValue(inputField.text, out param, 0, (uint)this.MAX_TICKET_PRICE);
            inputField.text = param.ToString();
        }

        // ワールドバイナリコード取得処理_失敗処理
        private void GetWorldBinaryCodeError(int errorCode, ErrorContainer container)
        {
            // A 422 shows a popup and clears every queued request. Other codes get the manager's
            // default handling.
            if (errorCode == 422) // HTTP 422 Unprocessable Entity
            {
                ErrorPopup.CreateTypeAPI(
                    "DBの読み込みに失敗。",
                    errorCode).ContinueButtonSetting(null);
                WebRequestManager.Instance.ClearRequests();
            }
            else
            {
                WebRequestManager.DefaultFailureHandling(errorCode, container);
            }
        }

        // ワールド情報取得処理_失敗処理
        private void GetWorldInfoError(int errorCode, ErrorContainer container)
        {
            ErrorPopup.CreateTypeAPI("ワールド情報が取得できません。", errorCode).ContinueButtonSetting(null);
        }

        // ワールドのサムネイル画像取得処理
        public void GetWorldThumbnailForAPI(
            ref Image thumbnail,
            ref string defBinaryCode,
            string srcBinaryCode)
        {
            if (!String.IsNullOrEmpty(srcBinaryCode))
            {
                // An Image that is missing or destroyed counts as false, and then nothing is
                // requested.
                if (thumbnail)
                {
                    bool enableRequest = true;

                    // The same code as the one already requested means no new download. A
                    // different code first releases this image's reference to the old thumbnail,
                    // then records and requests the new one.
                    if (!String.IsNullOrEmpty(defBinaryCode))
                    {
                        if (defBinaryCode != srcBinaryCode)
                        {
                            ThumbnailManager.Instance.RemoveReference(defBinaryCode, thumbnail);
                        }
                        else
                        {
                            enableRequest = false;
                        }
                    }

                    if (enableRequest)
                    {
                        defBinaryCode = srcBinaryCode;
                        ThumbnailManager.Instance.StartRequest(
                            ThumbnailManager.DownloadType.World,
                            srcBinaryCode,
                            thumbnail);
                    }
                }
            }
        }

        char ValidateInput(string text, int index, char addedChar)
        {
            if (WordChecker.IsDisplayable(addedChar) == false)
            {
                // Returning '\0' from onValidateInput makes the InputField drop the typed
                // character.
                return '\0';
            }
            return addedChar;
        }

        void EventCreateCheckNGWords(string text, bool isCheckEmpty, ref bool flgOne)
        {
            // Only the room name (isCheckEmpty true) must be non-empty. The profile is checked for
            // banned words alone.
            if (isCheckEmpty && String.IsNullOrEmpty(text))
            {
                flgOne = false;
                foreach (Button b in createButton)
                    b.interactable = false;
                return;
            }
            // Any failed check clears this field's flag and turns every create button off.
            if (WordChecker.Verify(text) == false)
            {
                flgOne = false;
                foreach (Button b in createButton)
                    b.interactable = false;
                return;
            }
            else if (WordChecker.Verify(text) == true)
            {
                // The flag is written through ref before the test below, so the buttons come back
                // only once both fields pass. For example, the name passes but the buttons stay
                // off until the profile passes too.
                flgOne = true;
                if (this.canChangeName && this.canChangeProfile)
                    foreach (Button b in createButton)
                        b.interactable = true;
            }
        }
    }
}

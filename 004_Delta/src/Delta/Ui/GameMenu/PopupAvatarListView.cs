/*
 * Shows a popup that lists avatars in a grid and reports the user's pick through a callback.
 * Initialize or Initialize2 must run before the popup opens: each resets the grid, OK button and
 * labels, and registers the handler that builds the list once the open animation ends. Initialize
 * builds it from the my/avatar_list request in the Text_Only flow, or from the current event area
 * in the Ticket flow for the FORUM project. Initialize2 builds it from the event area it is given.
 * A clicked cell is stored in mSelectData: Decision hands it to UserInfoManager and the callback,
 * while Cancel reports null and closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Popup state is the grid, the current selection and the callback. The list itself is rebuilt
    /// in the after-open handler on every opening.
    /// </summary>
    public class PopupAvatarListView : PopupBase
    {
        #region インナークラス

        /// <summary>
        /// The look of one tab button: its sprite and text colour. sprInfo is indexed by
        /// SPRITE_TYPE, so entry 0 is the selected look and entry 1 the unselected look.
        /// </summary>
        [System.Serializable]
        public class SPRITE_INFO
        {
            public Sprite image = null;
            public string id = string.Empty;

            public Color textColor = Color.gray;
        }

        #endregion
        [SerializeField] private AvatarGridScrollView mGridScroll = null;
        /// <summary>
        /// Passed to the grid as the start index whenever a list is built.
        /// </summary>
        [SerializeField] private int mSelectIndex = 0;
        [SerializeField] private GridScrollView<NodeAvatar, NodeAvatarGridScrollData>.SpecifiedPositionType mSpecifiedType;
        [SerializeField] private GameObject mNodeParent = null;
        /// <summary>
        /// Both Initialize methods deactivate every object here.
        /// </summary>
        [SerializeField] private GameObject[] avatarTabs = null;
        /// <summary>
        /// Indexed by AvatarTab, so element 0 is the Preset tab button and element 1 the Area tab
        /// button.
        /// </summary>
        [SerializeField] private Button[] avatarButtons = null;
        /// <summary>
        /// EnableButtonImage needs at least two entries, one per SPRITE_TYPE value before MAX_.
        /// </summary>
        [SerializeField] private SPRITE_INFO[] sprInfo = null;
        [SerializeField] private Button OkButton;
        [SerializeField] private Text OkButtonText;
        [SerializeField] private Text EmptyAvatarText;

        /// <summary>
        /// The callback from Initialize or Initialize2. It may be null, so every call goes through
        /// ?.Invoke.
        /// </summary>
        private OnSelectAvatar mEndCallback;
        /// <summary>
        /// Set by OnClickNode and read by Decision. Cancel sets it to null before reporting it.
        /// </summary>
        public NodeAvatarGridScrollData mSelectData;
		/// <summary>
		/// Set only by Initialize2 and read only by OnAfterOpenAnimation2.
		/// </summary>
		private EventAreaInfo eventAreaInfo_ = null;

		/// <summary>
		/// アバターのリストの型
		/// </summary>
		public enum AvatarType
        {
            None = 0,
            Preset,
            Area,
			DefaultAvatarCustom,    // 見た目のデフォルトアバター
            InvisibleAvatar,    // エリアアバターから選ばれた透明化アバターを表示する
        }
        /// <summary>
        /// Indexes avatarButtons, so the values must match the order of that array.
        /// </summary>
        private enum AvatarTab
        {
            Preset = 0,
            Area,
        }

        /// <summary>
        /// Indexes sprInfo; MAX_ equals 2, the number of looks.
        /// </summary>
        [System.Serializable]
        public enum SPRITE_TYPE
        {
            BTN_ENABLE = 0,
            BTN_DISABLE = 1,

            MAX_
        }

        /// <summary>
        /// Receives the chosen entry from Decision, or null from Cancel.
        /// </summary>
        public delegate void OnSelectAvatar(NodeAvatarGridScrollData data);

        /// <summary>
        /// One Text per label in the enum; SetUITexts is given the enum's names to fill them.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_AVATARLISTVIEWPOPUP))]
        private Text[] localizeTexts = null;

        // ポリゴン数
        private const int MaxPolygonCount = 70000;
        // バウンディングボックス
        private const float MaxBoundingBoxSize = 2.5f;
        // メッシュの数
        private const int MaxMeshCount = 16;
        // プリミティブの数
        private const int MaxPrimitiveCount = 32;
        // マテリアルの数
        private const int MaxMaterialCount = 16;
        // テクスチャの数
        private const int MaxTextureCount = 16;
        // ジョイントの数
        private const int MaxJointCount = 200;
        // morph数
        private const int MaxMeshPrimitiveMorphCount = 128;

        /// <summary>
        /// Call before opening the popup. It stores the callback, empties the grid, disables OK,
        /// sets the OK label, caps thumbnail requests at three, hides all tabs and registers
        /// OnAfterOpenAnimation as the list builder.
        /// </summary>
        public void Initialize(OnSelectAvatar endFunc = null)
        {
            Singleton<LocalizeTextManager>.Instance
                .SetUITexts(transform, localizeTexts,
                    System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_AVATARLISTVIEWPOPUP)));

            mEndCallback = endFunc;
            mGridScroll.Clear();
            DisableOkButton();
            OkButtonText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_1_1");
            EmptyAvatarText.text = "";
            ThumbnailManager.Instance.SetRequestMax(3);

            afterOpenAnimationCallback = OnAfterOpenAnimation;

            foreach (GameObject obj in avatarTabs)
            {
                obj.SetActive(false);
            }
        }
		/// <summary>
		/// Does the same setup as Initialize, but stores the event area, uses a different OK label
		/// and registers OnAfterOpenAnimation2. eventAreaInfo must not be null, because its id is
		/// read straight away for the log.
		/// </summary>
		public void Initialize2(EventAreaInfo eventAreaInfo, OnSelectAvatar endFunc = null)
		{
			Singleton<LocalizeTextManager>.Instance
				.SetUITexts(transform, localizeTexts,
					System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_AVATARLISTVIEWPOPUP)));

			eventAreaInfo_ = eventAreaInfo;
			Debug.Log(eventAreaInfo_.id.ToString());
            mEndCallback = endFunc;
            mGridScroll.Clear();
            DisableOkButton();
            OkButtonText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupavatarlistview_2_1");
            EmptyAvatarText.text = "";
            ThumbnailManager.Instance.SetRequestMax(3);

            afterOpenAnimationCallback = OnAfterOpenAnimation2;

            foreach (GameObject obj in avatarTabs)
            {
                obj.SetActive(false);
            }
        }

        /// <summary>
        /// 開くアニメーションが終わった後に実行
        /// </summary>
        private void OnAfterOpenAnimation()
        {

            // The list source depends on the flow type; any flow other than Text_Only or Ticket
            // leaves the grid empty.
            if (AppConfig.flowType == AppConfig.FlowType.Text_Only)
            {
                // マイページにアバターをリクエストする
                var requestData = MyAvatarListContainer.GetRequestData();

                // The loading flag is raised for the request and lowered once the list is shown.
                SingletonMonoBehaviour<WebRequestManager>.Instance.NowLoading = true;
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                        "my/avatar_list", WebRequestManager.ReceiveType.Json, requestData,
                        () =>
                        {
                            // データを整形
                            var list = new List<NodeAvatarGridScrollData>();
                            // Ids run across all three sections in order: uploaded, then bought,
                            // then public. For example, 2 uploads, 1 bought and 3 public avatars
                            // (one of them with the excluded code) get ids 0–1, 2 and 3–4.
                            uint id = 0;

                            AvatarResponse avatarData = MyAvatarListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                            if (avatarData.__bas.result == "OK")
                            {
                                // アップロードアバター
                                foreach (var _avatarInfo in avatarData.__dat.uploadAvatars)
                                {
                                    var data = new NodeAvatarGridScrollData();
                                    data.avatarInfo = _avatarInfo;
                                    data.id = id++;
                                    data.mSelectCellDlg = OnClickNode;
                                    list.Add(data);
                                }

                                // 所持アバター
                                foreach (var _avatarInfo in avatarData.__dat.boughtAvatars)
                                {
                                    var data = new NodeAvatarGridScrollData();
                                    data.avatarInfo = _avatarInfo;
                                    data.id = id++;
                                    data.mSelectCellDlg = OnClickNode;
                                    list.Add(data);
                                }

                                // プリセットアバター
                                foreach (var _avatarInfo in avatarData.__dat.publicAvatars)
                                {
                                    // Public avatars with this exact binaryCode are left out. Only
                                    // public entries are tagged Preset; uploaded and bought
                                    // entries keep whatever avatarType the data object starts
                                    // with.
                                    if (_avatarInfo.binaryCode != "avt_99999999-9999-9999-9999-999999999999")
                                    {
                                        var data = new NodeAvatarGridScrollData();
                                        data.avatarInfo = _avatarInfo;
                                        data.id = id++;
                                        data.avatarType = AvatarType.Preset;
                                        data.mSelectCellDlg = OnClickNode;
                                        list.Add(data);
                                    }
                                }
                                mGridScroll.Initialize(list, mSelectIndex, mSpecifiedType);
                                mNodeParent.SetActive(true);
                                SingletonMonoBehaviour<WebRequestManager>.Instance.NowLoading = false;
                            }
                            else
                            {
                                // On any result other than "OK", an error popup shows the server's
                                // message and code, and the grid stays empty.
                                ErrorPopup.CreateTypeAPI(avatarData.__err.errMsg, avatarData.__err.errCode);
                            }
                        }
                    );
            }
            else if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
            
                // Uses the area that RoomInfoManager holds as current. If there is none, or no
                // manager, nothing is built. Only the FORUM project builds a list below.
                var eventAreaInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance?._nowEventAreaInfo;
                if (eventAreaInfo == null) return;
                //フォーラム
                if (AppConfig.projectId == AppConfig.ProjectId.FORUM)
                {
                        // データを整形
                        var list = new List<NodeAvatarGridScrollData>();
                        // Collects the entries that are hidden from guests so they can be appended
                        // after all the others.
                        var downList = new List<NodeAvatarGridScrollData>();
                        uint id = 0;

                        // When enabled, the default avatar comes first with id 0. It has no binary
                        // code and is tagged DefaultAvatarCustom, so TypeReset can tell it apart
                        // from Area entries.
                        if (AppConfig.DefaultAvatarEnabled)
                        {
                            var data = new NodeAvatarGridScrollData();
                            var _avatarInfo = new AvatarInfo();
                            _avatarInfo.binaryName = "デフォルトアバター";
                            _avatarInfo.binaryCode = "";
                            _avatarInfo.avatarType = 3;
                            data.avatarInfo = _avatarInfo;
                            data.id = id++;
                            data.avatarType = AvatarType.DefaultAvatarCustom;
                            data.mSelectCellDlg = OnClickNode;
                            list.Add(data);
                        }

                        foreach (var _eventAvatarInfo in eventAreaInfo.eventAvatarInfos)
                        {
                            // The first pass copies every event avatar except those with this code
                            // into an AvatarInfo tagged Area, including the movement and guest
                            // flags.
                            if (_eventAvatarInfo.binaryCode != "avt_99999999-9999-9999-9999-999999999999")
                            {
                                var data = new NodeAvatarGridScrollData();
                                var _avatarInfo = new AvatarInfo();
                                _avatarInfo.binaryName = _eventAvatarInfo.name;
                                _avatarInfo.binaryCode = _eventAvatarInfo.binaryCode;
                                _avatarInfo.binaryPath = _eventAvatarInfo.binaryPath;
                                _avatarInfo.binaryVersion = _eventAvatarInfo.binaryVersion;
                                _avatarInfo.characterId = _eventAvatarInfo.characterId.ToString();
                                _avatarInfo.created = _eventAvatarInfo.created;
                                _avatarInfo.modified = _eventAvatarInfo.modified;
                                _avatarInfo.publicEnded = _eventAvatarInfo.publicEnded;
                                _avatarInfo.publicGrade = _eventAvatarInfo.publicGrade;
                                _avatarInfo.publicStarted = _eventAvatarInfo.publicStarted;
                                _avatarInfo.isOfficialAvatar = _eventAvatarInfo.isOfficialAvatar;
                                _avatarInfo.isCanMove = _eventAvatarInfo.isCanMove;
                                _avatarInfo.isCanJump = _eventAvatarInfo.isCanJump;
                                _avatarInfo.isCanRotate = _eventAvatarInfo.isCanRotate;
                                _avatarInfo.guestDisabled = _eventAvatarInfo.guestDisabled;
                                data.avatarInfo = _avatarInfo;
                                data.id = id++;
                                data.avatarType = AvatarType.Area;
                                data.mSelectCellDlg = OnClickNode;
                                // Only when auto-login is enabled are guest-disabled entries
                                // marked and moved to downList. Ids follow iteration order, not
                                // the final position: with A, B (guest-disabled) and C, the grid
                                // order is A, C, B with ids 0, 2, 1.
                                if (AppConfig.AutoLoginEnabled && _avatarInfo.guestDisabled)
                                {
                                    data.guestDisabled = true;
                                    downList.Add(data);
                                }
                                else
                                {
                                    list.Add(data);
                                }
                            }
                        }

                        if (AppConfig.projectId == AppConfig.ProjectId.FORUM)
                        {
                            // The second pass runs only for maintenance accounts. It adds the
                            // entries with the excluded code, tagged InvisibleAvatar, after the
                            // Area entries.
                            if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.isMaintenanceAccount)
                            {
                                foreach (var _eventAvatarInfo in eventAreaInfo.eventAvatarInfos)
                                {
                                    if (_eventAvatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999")
                                    {

                                        var data = new NodeAvatarGridScrollData();
                                        var _avatarInfo = new AvatarInfo();
                                        _avatarInfo.binaryName = _eventAvatarInfo.name;
                                        _avatarInfo.binaryCode = _eventAvatarInfo.binaryCode;
                                        _avatarInfo.binaryPath = _eventAvatarInfo.binaryPath;
                                        _avatarInfo.binaryVersion = _eventAvatarInfo.binaryVersion;
                                        _avatarInfo.characterId = _eventAvatarInfo.characterId.ToString();
                                        _avatarInfo.created = _eventAvatarInfo.created;
                                        _avatarInfo.modified = _eventAvatarInfo.modified;
                                        _avatarInfo.publicEnded = _eventAvatarInfo.publicEnded;
                                        _avatarInfo.publicGrade = _eventAvatarInfo.publicGrade;
                                        _avatarInfo.publicStarted = _eventAvatarInfo.publicStarted;
                                        _avatarInfo.isOfficialAvatar = _eventAvatarInfo.isOfficialAvatar;
                                        data.avatarInfo = _avatarInfo;
                                        data.id = id++;
                                        data.avatarType = AvatarType.InvisibleAvatar;
                                        data.mSelectCellDlg = OnClickNode;
                                        if (AppConfig.AutoLoginEnabled && _avatarInfo.guestDisabled)
                                        {
                                            data.guestDisabled = true;
                                            downList.Add(data);
                                        }
                                        else
                                        {
                                            list.Add(data);
                                        }
                                    }
                                }
                            }
                        }
                        // Guest-disabled entries from both passes go to the end of the grid.
                        list.AddRange(downList);

                        // The grid starts at mSelectIndex. The node parent is shown only after the
                        // grid has its data.
                        mGridScroll.Initialize(list, mSelectIndex, mSpecifiedType);
                        mNodeParent.SetActive(true);
                }
            }
        }
        /// <summary>
        /// Builds the same list as the Ticket branch of OnAfterOpenAnimation, but from the area
        /// given to Initialize2 and regardless of flow type. Projects other than FORUM get an empty
        /// grid.
        /// </summary>
        private void OnAfterOpenAnimation2()
		{
            //フォーラム
            if (AppConfig.projectId == AppConfig.ProjectId.FORUM)
            {
                    // データを整形
                    var list = new List<NodeAvatarGridScrollData>();
                    var downList = new List<NodeAvatarGridScrollData>();
                    uint id = 0;

                    //デフォルトアバター
                    if (AppConfig.DefaultAvatarEnabled)
                    {

                        // Default avatar entry, built exactly as in OnAfterOpenAnimation, so it
                        // takes id 0 when enabled.
                        var data = new NodeAvatarGridScrollData();
                        var _avatarInfo = new AvatarInfo();
                        _avatarInfo.binaryName = "デフォルトアバター";
                        _avatarInfo.binaryCode = "";
                        _avatarInfo.avatarType = 3;
                        data.avatarInfo = _avatarInfo;
                        data.id = id++;
                        data.avatarType = AvatarType.DefaultAvatarCustom;
                        data.mSelectCellDlg = OnClickNode;
                        list.Add(data);
                    }

                    // アバター情報をグリッドに反映する
                    foreach (var _eventAvatarInfo in eventAreaInfo_.eventAvatarInfos)
                    {
                        // Same Area copy and guest-disabled split as the first pass in
                        // OnAfterOpenAnimation.
                        if (_eventAvatarInfo.binaryCode != "avt_99999999-9999-9999-9999-999999999999")
                        {
                            var data = new NodeAvatarGridScrollData();
                            var _avatarInfo = new AvatarInfo();
                            _avatarInfo.binaryName = _eventAvatarInfo.name;
                            _avatarInfo.binaryCode = _eventAvatarInfo.binaryCode;
                            _avatarInfo.binaryPath = _eventAvatarInfo.binaryPath;
                            _avatarInfo.binaryVersion = _eventAvatarInfo.binaryVersion;
                            _avatarInfo.characterId = _eventAvatarInfo.characterId.ToString();
                            _avatarInfo.created = _eventAvatarInfo.created;
                            _avatarInfo.modified = _eventAvatarInfo.modified;
                            _avatarInfo.publicEnded = _eventAvatarInfo.publicEnded;
                            _avatarInfo.publicGrade = _eventAvatarInfo.publicGrade;
                            _avatarInfo.publicStarted = _eventAvatarInfo.publicStarted;
                            _avatarInfo.isOfficialAvatar = _eventAvatarInfo.isOfficialAvatar;
                            _avatarInfo.isCanMove = _eventAvatarInfo.isCanMove;
                            _avatarInfo.isCanJump = _eventAvatarInfo.isCanJump;
                            _avatarInfo.isCanRotate = _eventAvatarInfo.isCanRotate;
                            _avatarInfo.guestDisabled = _eventAvatarInfo.guestDisabled;
                            data.avatarInfo = _avatarInfo;
                            data.id = id++;
                            data.avatarType = AvatarType.Area;
                            data.mSelectCellDlg = OnClickNode;
                            if (AppConfig.AutoLoginEnabled && _avatarInfo.guestDisabled)
                            {
                                data.guestDisabled = true;
                                downList.Add(data);
                            }
                            else
                            {
                                list.Add(data);
                            }
                        }
                    }

                    if (AppConfig.projectId == AppConfig.ProjectId.FORUM)
                    {
                        // Maintenance accounts also get the excluded-code entries, tagged
                        // InvisibleAvatar.
                        if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.isMaintenanceAccount)
                        {
                            foreach (var _eventAvatarInfo in eventAreaInfo_.eventAvatarInfos)
                            {
                                if (_eventAvatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999")
                                {

                                    var data = new NodeAvatarGridScrollData();
                                    var _avatarInfo = new AvatarInfo();
                                    _avatarInfo.binaryName = _eventAvatarInfo.name;
                                    _avatarInfo.binaryCode = _eventAvatarInfo.binaryCode;
                                    _avatarInfo.binaryPath = _eventAvatarInfo.binaryPath;
                                    _avatarInfo.binaryVersion = _eventAvatarInfo.binaryVersion;
                                    _avatarInfo.characterId = _eventAvatarInfo.characterId.ToString();
                                    _avatarInfo.created = _eventAvatarInfo.created;
                                    _avatarInfo.modified = _eventAvatarInfo.modified;
                                    _avatarInfo.publicEnded = _eventAvatarInfo.publicEnded;
                                    _avatarInfo.publicGrade = _eventAvatarInfo.publicGrade;
                                    _avatarInfo.publicStarted = _eventAvatarInfo.publicStarted;
                                    _avatarInfo.isOfficialAvatar = _eventAvatarInfo.isOfficialAvatar;
                                    data.avatarInfo = _avatarInfo;
                                    data.id = id++;
                                    data.avatarType = AvatarType.InvisibleAvatar;
                                    data.mSelectCellDlg = OnClickNode;
                                    if (AppConfig.AutoLoginEnabled && _avatarInfo.guestDisabled)
                                    {
                                        data.guestDisabled = true;
                                        downList.Add(data);
                                    }
                                    else
                                    {
                                        list.Add(data);
                                    }
                                }
                            }
                        }
                    }

                    // Keeps guest-disabled entries last, as in OnAfterOpenAnimation.
                    list.AddRange(downList);

                    mGridScroll.Initialize(list, mSelectIndex, mSpecifiedType);
                    mNodeParent.SetActive(true);
            }
        }
        /// <summary>
        /// Shows the Preset tab. In the FORUM project, it first has the grid reset to Preset
        /// entries; unlike AreaList, it leaves the OK button as it is.
        /// </summary>
        public void PresetList()
        {
            if (AppConfig.projectId == AppConfig.ProjectId.FORUM)
            {
                mGridScroll.TypeReset(AvatarType.Preset);
            }

            EmptyAvatarText.text = "";
            EnableButtonImage(avatarButtons[(int)AvatarTab.Preset]);
        }

        /// <summary>
        /// Shows the Area tab after disabling the OK button. In the FORUM project, the grid is
        /// reset to Area entries.
        /// </summary>
        public void AreaList()
        {
            DisableOkButton();

            if (AppConfig.projectId == AppConfig.ProjectId.FORUM)
            {
                mGridScroll.TypeReset(AvatarType.Area);
            }

            EmptyAvatarText.text = "";
            EnableButtonImage(avatarButtons[(int)AvatarTab.Area]);
        }

        /// <summary>
        /// Stores the chosen avatar as the user's area avatar, then calls the callback. mSelectData
        /// must be set by a click first, because its avatarInfo is read directly. The popup is not
        /// closed here.
        /// </summary>
        public void Decision()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo = mSelectData.avatarInfo;

            mEndCallback?.Invoke(mSelectData);
        }

        /// <summary>
        /// Clears the selection and reports null through the callback before closing, so callers
        /// can tell a cancel from a choice.
        /// </summary>
        public void Cancel()
        {
            IWAudioManager.Instance.PlaySound("se_common_cancel");
            mSelectData = null;
            mEndCallback?.Invoke(mSelectData);

            Close();
        }

        public void NowSelectReset()
        {
            mGridScroll.NowSelectReset();
        }

        public void EnableOkButton()
        {
            OkButton.interactable = true;
        }

        public void DisableOkButton()
        {
            OkButton.interactable = false;
        }

        /// <summary>
        /// Every grid entry built here routes its cell selection to this method, which records the
        /// clicked data as the current choice.
        /// </summary>
        public void OnClickNode(int _index, NodeAvatarGridScrollData data)
        {
            mSelectData = data;
        }

        /// <summary>
        /// Empties the grid whenever the popup is disabled, so each opening rebuilds it from
        /// scratch.
        /// </summary>
        private void OnDisable()
        {
            mGridScroll.Clear();
        }

        /// <summary>
        /// Gives every tab button the unselected look, then gives btnCompo the selected look. If
        /// sprInfo has fewer than two entries, it logs a warning and changes nothing.
        /// </summary>
        private void EnableButtonImage(Button btnCompo)
        {
            if (sprInfo == null || sprInfo.Length < 2)
            {
                Debug.LogWarning("UiColliderOption.EnableButtonImage> Not found sprite info.");
                return;
            }

            foreach (var btn in avatarButtons)
            {
                var img = btn?.GetComponent<Image>();
                // Unity's object-to-bool conversion is false for a missing or destroyed Image, so
                // buttons without one keep their sprite.
                if (img)
                {
                    img.sprite = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].image;
                }
                // Expects each button to have a child named Text. Colour and trigger changes apply
                // only when that child carries a Text component.
                var text = btn?.transform.Find("Text").gameObject?.GetComponent<Text>();
                if (text != null)
                {
                    text.color = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].textColor;
                    btn.animationTriggers.normalTrigger = "Normal";
                    //非選択表示の反映
                    btn.interactable = false;
                    // Switching interactable off and back on makes the button redraw its state, so
                    // the restored Normal trigger shows at once.
                    btn.interactable = true;
                }
            }
            {
                var img = btnCompo?.GetComponent<Image>();
                if (img)
                {
                    img.sprite = sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].image;
                }

                var text = btnCompo?.transform.Find("Text").gameObject?.GetComponent<Text>();
                if (text != null)
                {
                    text.color = sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].textColor;
                    // Clearing the normal trigger and selecting the button through the event
                    // system keeps the chosen tab drawn as selected.
                    btnCompo.animationTriggers.normalTrigger = "";
                    //選択表示の反映
                    btnCompo.Select();
                }
            }
        }
    }
}

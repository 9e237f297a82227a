/*
 * A Unity panel that shows another player's profile, tracks that player's synced avatar object and
 * runs a one-to-one voice chat with them. SetTargetObj stores the target and its name plate, Open
 * shows the panel and Close hides it and clears the shown uuid. LateUpdate watches for the target
 * vanishing while the panel is open; if it does, the panel closes and any voice chat with that
 * player ends with a popup. Update mirrors the target name plate's mic icon onto the panel's mic
 * objects.
 */
using UnityEngine;
using Delta.Ui.Common;
using Delta.Core;
using Delta.Core.Language;
using Delta.Ui.World;

namespace Delta.Ui.GameMenu
{
    public class SimpleOtherPlayerController : MonoBehaviour
    {
        #region "Inspector"
        [SerializeField] public UserBaseInfoDisplayController userBaseInfoDisplayController;
        [SerializeField]    Animator         animator;
        [SerializeField]    UiColliderBase[] setUpUis;
        [SerializeField] NodeProfileSmall contactUserSimple;
        #endregion

        #region "Unity Events"
        void Start()
        {
            if (null == this.animator)
            {
                this.animator = this.GetComponentInChildren<Animator>();
            }
        }
        #endregion

        #region "Public Fuctions"

        public void Initialize()
        {
            for (int i = 0; i < this.setUpUis.Length; i++)
            {
                this.setUpUis[i].Initialize();
            }
        }

        /// <summary>
        /// Turns off the old target's name plate frame before replacing it; passing null clears the
        /// target, its user ID and its name plate.
        /// </summary>
        public void SetTargetObj(Network.RealTime.MunObjSync target)
        {
            if (viewObj)
                viewObj.SetNamePlateFrameActive(false);

            viewObj = target;
            // The ID is kept apart from viewObj so it can still be compared after the object is
            // destroyed.
            viewUserID = target ? target.UserID : (ulong?)null;
            _avatarNamePlate = viewObj?.transform?.Find("NamePlate")?.GetComponent<NamePlate>();
        }

        public bool IsOpend() { return gameObject.activeSelf; }

        /// <summary>
        /// When uuid equals the one already set on the display controller, the panel is closed
        /// instead of opened.
        /// </summary>
        public void Open(string name, string uuid) {
            
            // 自分は表示しない
            if ( uuid == userBaseInfoDisplayController.uuid )
            {
                Close();
                return;
            }

            if ( this.animator )
            {
                this.animator.SetTrigger("in");
            }

            if (viewObj)
                viewObj.SetNamePlateFrameActive(true);

           userBaseInfoDisplayController.Setup( name, uuid, "" );
            
            // With isEnd false, LateUpdate watches for loss of the target rather than for the end
            // of the closing animation.
            this.isEnd = false;

            this.gameObject.SetActive( true );
        }
        /// <summary>
        /// Clearing the uuid means a later Open with any non-empty uuid is not treated as a match.
        /// </summary>
        public void Close() 
        {
            if ( viewObj  && null != viewObj.gameObject)
                viewObj.SetNamePlateFrameActive(false);

            this.gameObject.SetActive( false );
            viewObj = null;

            userBaseInfoDisplayController.uuid = "";
            this.isEnd = true;
        }

        public string GetCharcterUUID() { return userBaseInfoDisplayController.uuid; }
        /// <summary>
        /// Reads viewObj directly, so a target must be set before calling.
        /// </summary>
        public ulong? GetRealTimeUserID()
        {
            return viewObj.UserID;
        }

        /// <summary>
        /// Does nothing without a target; otherwise starts the chat, fills the contact card from
        /// the displayed profile, then closes the panel.
        /// </summary>
        public void SetConnectPVC()
        {
            if (!viewObj)
                return;

            IWClient.Instance.PersonalVoiceChat(viewObj.UserID);


            contactUserSimple.gameObject.SetActive(true);
           NodeProfileSmall.ProfileInfo info = new NodeProfileSmall.ProfileInfo();
            info.name = userBaseInfoDisplayController.name;
            info.uuId = userBaseInfoDisplayController.uuid;
            contactUserSimple.SetInfo(info);

            // Must follow SetInfo, because Close clears the uuid that the card copies.
            Close();
        }

        /// <summary>
        /// Stops the chat and resets the contact card to an empty ProfileInfo.
        /// </summary>
        public void SetDisConnectPVC()
        {
            IWClient.Instance.StopPersonalVoiceChat();

           contactUserSimple.gameObject.SetActive(false);
            contactUserSimple.SetInfo(new NodeProfileSmall.ProfileInfo());

        }

        /// <summary>
        /// Uses viewUserID because viewObj is already null when LateUpdate calls this; a null
        /// viewUserID never matches.
        /// </summary>
        private void UnexpectedDisConnectPVC()
        {
            // A nonzero chat user ID matching the panel's target means a call with that player is
            // still active; otherwise there is nothing to end and no popup is shown.
            if (IWClient.Instance.CurrentChatUserID != 0 && IWClient.Instance.CurrentChatUserID == viewUserID)
            {
                SetDisConnectPVC();

                PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok");

                popup.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_simpleotherplayercontroller_1_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_simpleotherplayercontroller_1_2"));
            }
        }
        #endregion

        #region "Unity Events"
        /// <summary>
        /// Runs only when the name plate and both mic objects are set; an active mic icon on the
        /// plate shows the mute object, otherwise the mic-on object.
        /// </summary>
        private void Update()
        {
            if (_avatarNamePlate != null && _micOn != null && _micMute != null)
            {
                if (_avatarNamePlate.GetMicIconActive())
                {
                    _micOn.SetActive(false);
                    _micMute.SetActive(true);
                }
                else
                {
                    _micOn.SetActive(true);
                    _micMute.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Layer 0 normalizedTime reaching 1.0 means the current animator state has played through
        /// once.
        /// </summary>
        void LateUpdate()
        {
            // 終了演出
            if ( this.isEnd )
            {
                // アニメーションで遷移してきたパネルを最終的に非表示に切り替えている
                if(1.0f  <= this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime )
                {
                    this.gameObject.SetActive( false );
                }


            }
            else
            {
                // 仲の良い関係者、の表示が残りっぱなしになるので消す
                if (!viewObj)
                {
                    // Close sets isEnd, so this branch runs once; viewUserID is not cleared, which
                    // lets the next call still find the chat partner.
                    Close();
                    UnexpectedDisConnectPVC();

                    return;
                }
            }
        }

        /// <summary>
        /// An empty or null uuid refreshes whatever is shown; any other uuid refreshes only if it
        /// matches the displayed one.
        /// </summary>
        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            if (this.IsOpend())
            {
                if (string.IsNullOrEmpty(uuid) || uuid == this.userBaseInfoDisplayController.uuid)
                {
                    this.userBaseInfoDisplayController.Update();
                }
            }
        }

        #endregion
        #region "Private Member Varilable"
        [HeaderAttribute("マイクオンの時の表示オブジェクト")]
        [SerializeField] private GameObject _micOn;
        [HeaderAttribute("マイクミュートの時の表示オブジェクト")]
        [SerializeField] private GameObject _micMute;
        #endregion

        #region "Private Member Varilable"
        private NamePlate _avatarNamePlate;
        #endregion

        #region "Private Member Varilable"
        private Network.RealTime.MunObjSync viewObj;
        private ulong? viewUserID;
        private bool   isEnd;
        #endregion

    }
}

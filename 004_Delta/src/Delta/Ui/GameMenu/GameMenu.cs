/*
 * Builds and runs the in-game menu: a list of buttons, each paired by menu type with a page
 * instantiated under the world object, plus a header and a close button. Initialize runs Once a
 * single time, which loads the pages, shows or hides buttons by flow type, guest, debug and cloud
 * gaming settings, wires every button to OnSelectMenu, and ends closed. Open and Close show and
 * hide the whole menu and adjust frame rate, movement control, lighting and the bottom bar.
 * OnSelectMenu either opens a popup (logout, support, mail, ticket code link) or switches the
 * shown page through ChangeSelectMenu, which calls InitializeMenu for the page being shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Delta.Sound;

using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Core.Language;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Webview;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Menu component that owns the menu pages, their buttons, and the open, close and selection
    /// flow described above.
    /// </summary>
    public class GameMenu : MonoBehaviour
    {
        // ヘッダー(Avatar/アバター変更など)
        [SerializeField] Delta.Ui.Common.Header header;
        /// <summary>
        /// Read-only access to the serialized header so other components can reach it.
        /// </summary>
        public Header HeaderObj => this.header;

        // メニュー鑑賞を終了するボタン
        [SerializeField] private Delta.Ui.Common.UiColliderCallbacker menuClose;
        /// <summary>
        /// Second close button; Once gives it the same Close callback and hides it, but nothing
        /// else here shows it.
        /// </summary>
        [SerializeField] private Delta.Ui.Common.UiColliderCallbacker menuClose2;
        /// <summary>
        /// Close button whose visibility Once and Open switch by room state; Once sets it to
        /// menuClose.
        /// </summary>
        private Delta.Ui.Common.UiColliderCallbacker currentMenuClose;

        // メニューリスト
        [SerializeField] private GameObject menuList;

        // 各メニュー系データ
        [SerializeField][Delta.Core.Utility.EnumNamedArray(typeof(UiColliderMenu.MenuObjectType))] private Menu[] Menus;
        /// <summary>
        /// One menu entry pairing a page with the button that selects it; the array is indexed by
        /// MenuObjectType, but lookups in ChangeSelectMenu and GetMenuObj match on btn.type
        /// instead.
        /// </summary>
        [Serializable]
        public struct Menu
        {
            /// <summary>
            /// Page shown for this entry; Once clears it and fills it only for pages it
            /// instantiates, so entries such as Logout or Contact keep null here.
            /// </summary>
            public PageBase obj;
            /// <summary>
            /// Button for this entry; its type decides which page a selection activates.
            /// </summary>
            public UiColliderMenu btn;
        }

        // アバター選択画面などの時に、世界が見えなくなる問題のoffset用
        [SerializeField] private GameObject inGameObject;


        /// <summary>
        /// Optional label that InitializeMenu sets to the selected button's text.
        /// </summary>
        [SerializeField] private Text menuText;

        public bool simultaneouslyPressFlag;
        /// <summary>
        /// Set at the end of Once so Initialize does the setup a single time.
        /// </summary>
        private bool isInitialize = false;
        /// <summary>
        /// Last selected menu type; stored in a field because the SaveViewSetting callback in
        /// OnSelectMenu reads it when the callback runs, not when the button was pressed.
        /// </summary>
        private UiColliderMenu.MenuObjectType tempSelectMenuType;



        /// <summary>
        /// Entry point for setup; calls after the first complete run of Once do nothing.
        /// </summary>
        public void Initialize()
        {
            if (this.isInitialize == false)
            {
                // Once sets isInitialize itself as its last step.
                this.Once();
            }
        }
        /// <summary>
        /// Creates the pages, sets button visibility for the current flow, wires callbacks, resets
        /// movement control and closes the menu; the Menus array must already hold a button for
        /// every type indexed below.
        /// </summary>
        private void Once()
        {
            // Refresh the header display before the menu is first used.
            this.header.ViewUpdate();

            // Both close buttons start hidden with Close as their callback; only currentMenuClose
            // is shown again below and in Open.
            this.menuClose.Callback = this.Close;
            this.menuClose2.Callback = this.Close;
            this.menuClose.gameObject.SetActive(false);
            this.menuClose2.gameObject.SetActive(false);
            this.currentMenuClose = this.menuClose;


            // ゲスト入場できる場合のみゲストメニューを表示
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom == false)
                {
                    // In the ticket flow the close button is hidden until the player has entered a
                    // room.
                    this.currentMenuClose.gameObject.SetActive(false);
                }
                else
                {
                    this.currentMenuClose.gameObject.SetActive(true);
                }
            }
            else
            {
                this.currentMenuClose.gameObject.SetActive(true);
            }

            // Reused for every page instantiated below; each Instantiate result overwrites it.
            var subMenuModel = (GameObject)null;
            


            // 1つだけ出したいのでnullにしておく
            for (int i = 0; i < this.Menus.Length; i++)
            {
                // Drop any pages assigned in the inspector so each type has at most the single
                // page instantiated here; types that are not instantiated stay null and are
                // skipped by ChangeSelectMenu and OnDisable.
                this.Menus[i].obj = null;
            }

            // =========================================================
            // チケットと場面切り替えを有効にする
            // =========================================================
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // チケット
                var subMenuModelPrefab = Resources.Load ("Prefab/Menu/MenuObj/Ticket") as GameObject;
                // Ticket page is parented under inGameObject like every page here, and its
                // MenuTicket is also kept in menuTicketIns.
                subMenuModel = Instantiate (subMenuModelPrefab
                    , this.inGameObject.transform
                    );
                if (subMenuModel)
                {
                    this.menuTicketIns = subMenuModel.GetComponent<MenuTicket>();
                    // The link ticket code success handler later casts this entry to MenuTicket to
                    // refresh it.
                    this.Menus[(int)UiColliderMenu.MenuObjectType.Ticket].obj = subMenuModel.GetComponent<MenuTicket>();
                }


                // The ticket button is shown only in the ticket flow; the else branch hides it.
                this.Menus[(int)UiColliderMenu.MenuObjectType.Ticket].btn.gameObject.SetActive(true);
                // In debug mode a second instance of the same ticket prefab backs the TicketDebug
                // entry, which InitializeMenu starts with Initialize(true) instead of false.
                if(AppConfig.debugModeEnabled)
                {
                    // デバッグ時はチケット確認メニューを二つ表示
                    subMenuModel = Instantiate (subMenuModelPrefab
                        , this.inGameObject.transform
                    );
                    if (subMenuModel)
                    {
                        this.Menus[(int)UiColliderMenu.MenuObjectType.TicketDebug].obj = subMenuModel.GetComponent<MenuTicket>();
                    }
                    
                    this.Menus[(int)UiColliderMenu.MenuObjectType.TicketDebug].btn.gameObject.SetActive(true);
                    // Move the debug ticket button to the end of its parent so it appears last in
                    // the list.
                    this.Menus[(int)UiColliderMenu.MenuObjectType.TicketDebug].btn.gameObject.transform.SetAsLastSibling();
                }
                else
                {
                    this.Menus[(int)UiColliderMenu.MenuObjectType.TicketDebug].btn.gameObject.SetActive(false);
                }
            }
            else
            {
                // Outside the ticket flow neither ticket button is shown and neither page is
                // created.
                this.Menus[(int)UiColliderMenu.MenuObjectType.Ticket].btn.gameObject.SetActive(false);
                this.Menus[(int)UiColliderMenu.MenuObjectType.TicketDebug].btn.gameObject.SetActive(false);
            }

            // プロフィール
            subMenuModel = Instantiate (Resources.Load ("Prefab/Menu/PopUp/Profile_user") as GameObject
                , this.inGameObject.transform
                );
            // The profile page is created in every flow.
            if (subMenuModel)
            {
                this.Menus[(int)UiColliderMenu.MenuObjectType.Profile].obj = subMenuModel.GetComponent<ProfilePopup>();
                // Tell the profile popup it is being used inside the game menu.
                this.Menus[(int)UiColliderMenu.MenuObjectType.Profile].obj.GetComponent<ProfilePopup>().SetGameMenu();
            }


            // ワールド切替
            if (AppConfig.flowType == AppConfig.FlowType.Ticket
                || AppConfig.IsJoinGuest)
            {
                // World switching is hidden in the ticket flow and for guests, so the Room entry
                // keeps a null page there.
                this.Menus[(int)UiColliderMenu.MenuObjectType.Room].btn.gameObject.SetActive(false);
            }
            else
            {
                subMenuModel = Instantiate (Resources.Load ("Prefab/Menu/MenuObj/Worlds") as GameObject
                    , this.inGameObject.transform
                    );
                if (subMenuModel)
                {
                    // The world list page exists only when the Room button can be used.
                    this.Menus[(int)UiColliderMenu.MenuObjectType.Room].obj = subMenuModel.GetComponent<MenuWorlds>();
                }
            }

            // オプション
            subMenuModel = Instantiate (Resources.Load ("Prefab/Menu/PileUp/Option") as GameObject
                , this.inGameObject.transform
                );
            if (subMenuModel)
            {
                // The option page is created in every flow; OpenMenu and TutorialMenu rely on it.
                this.Menus[(int)UiColliderMenu.MenuObjectType.Option].obj = subMenuModel.GetComponent<MenuOption>();
            }



            // =========================================================
            // チケット認証とログアウトボタンを有効にする
            // =========================================================
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // In the ticket flow the logout button is hidden only for a guest when easy login
                // is off; every other ticket flow case shows it.
                if (AppConfig.EasyLoginEnabled == false && AppConfig.IsJoinGuest)
                {
                    this.Menus[(int)UiColliderMenu.MenuObjectType.Logout].btn.gameObject.SetActive(false);
                }
                else
                {
                    this.Menus[(int)UiColliderMenu.MenuObjectType.Logout].btn.gameObject.SetActive(true);
                }
            }
            else
            {
                // Logout is hidden outside the ticket flow.
                this.Menus[(int)UiColliderMenu.MenuObjectType.Logout].btn.gameObject.SetActive(false);
            }
            // メール変更（無効化）
            this.Menus[(int)UiColliderMenu.MenuObjectType.MailLink].btn.gameObject.SetActive(false);
            // チケットコード紐付け
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // Linking a ticket code is offered only in the ticket flow.
                this.Menus[(int)UiColliderMenu.MenuObjectType.LinkTicketCode].btn.gameObject.SetActive(true);
            }
            else
            {
                this.Menus[(int)UiColliderMenu.MenuObjectType.LinkTicketCode].btn.gameObject.SetActive(false);
            }

            // クラウドゲーミングの場合
            if (AppConfig.IsCloudGaming)
            {
                // Cloud gaming hides ticket linking, logout and support after the choices above,
                // overriding them.
                this.Menus[(int)UiColliderMenu.MenuObjectType.LinkTicketCode].btn.gameObject.SetActive(false);
                this.Menus[(int)UiColliderMenu.MenuObjectType.Logout].btn.gameObject.SetActive(false);
                this.Menus[(int)UiColliderMenu.MenuObjectType.Contact].btn.gameObject.SetActive(false);
            }

            // Every button routes its press to OnSelectMenu, whatever its type.
            foreach (Menu menu in this.Menus)
            {
                menu.btn?.Initialize();
                menu.btn.ButtonAction = this.OnSelectMenu;
            }

            // Reset movement control: enable it and clear the stack of pending enable requests.
            MoveController.Instance.EnableControl = true;
            MoveController.Instance.EnableControlStacker.Clear();
            // This check depends on enum order; device types ordered before PC, or 3D UI, also
            // clear the bridge gimmick stacker.
            if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.PC
                || DeviceTypeManager.Instance.ui3D)
            {
                MoveController.Instance.EnableBridgeGimmickStacker.Clear();
            }

            // End setup with the menu closed; the pages were created active and are hidden by the
            // deactivation that CloseAsync performs.
            this.Close();
            this.isInitialize = true;
        }
        // runtimeから
        public void OpenMenu(UiColliderMenu.MenuObjectType selectedType, bool force = true)
        {
            // Opens the menu at a given entry with the option page set to start on its system tab;
            // nothing happens when the Option entry has no MenuOption component.
            MenuOption option = this.Menus[(int)UiColliderMenu.MenuObjectType.Option].obj.GetComponent<MenuOption>();
            if (option)
            {
                option.InitTab = MenuOption.InitializeTab.SYSTEM;
                // Open runs before ChangeSelectMenu so the menu object is active when the page is
                // switched; force true re-initializes the page even if it is already shown.
                Open();
                this.ChangeSelectMenu(selectedType, force);
            }
        }
        // runtimeから
        public void TutorialMenu(UiColliderMenu.MenuObjectType selectedType, bool force = true)
        {
            // Same as OpenMenu, but the option page starts on its tutorial tab.
            MenuOption option = this.Menus[(int)UiColliderMenu.MenuObjectType.Option].obj.GetComponent<MenuOption>();
            if (option)
            {
                option.InitTab = MenuOption.InitializeTab.TUTORIAL;
                Open();
                this.ChangeSelectMenu(selectedType, force);
            }
        }
        /// <summary>
        /// Handles a press on any menu button: four types open popups and leave the shown page as
        /// it is; every other type switches the shown page.
        /// </summary>
        void OnSelectMenu(UiColliderBase ui)
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");

            //System操作を行わないように
            UiColliderMenu menu = ui as UiColliderMenu;
            // A sender that is not a UiColliderMenu is treated as the close type, which falls to
            // the final else branch.
            this.tempSelectMenuType = (menu != null ? menu.type : UiColliderMenu.MenuObjectType.close);
            // Message key used for the in-room logout dialog; the logged-out branch without easy
            // login assigns its own key inline.
            string dialogStr = "text_ui_custom_gamemenu_1_1";
            
            
            /***********************************
            *【ログアウトボタン】
            ************************************/
            if (this.tempSelectMenuType == UiColliderMenu.MenuObjectType.Logout)
            {
                //ルーム入館中の場合
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    // Inside a room, logout only asks for confirmation and returns to the ticket
                    // menu; it does not call AppConfig.LogOut.
                    var popupIns = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
                    popupIns.Initialize(
                         ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                         ApplicationLanguage.Instance.Localiz.GetUIText(dialogStr),
                         new Common2ButtonPopup.Param(
                             ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                             () =>
                             {
                                 // Runs only when the OK button is pressed.
                                 SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();
                             }
                         ),
                         null                                                // defaultInfo
                    );
                }
                // ログアウトした状態でここにくる場合
                else
                {
                    // リダイレクト時
                    if (AppConfig.EasyLoginEnabled)
                    {
                        // With easy login enabled, confirming returns to the title without
                        // clearing the login state.
                        var popupIns = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
                        popupIns.Initialize(
                             ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                             ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_4_2"),     // 再度そのチケットコードからログインできます
                             new Common2ButtonPopup.Param(
                                 ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                 () =>
                                 {
                                     // Redirect links are disallowed before returning to the
                                     // title; the flag is only cleared here, never set.
                                     if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow)
                                     {
                                         SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow = false;
                                     }
                                     SingletonMonoBehaviour<MainScene>.Instance.BackToTitle();
                                 }
                             ),
                             null                                            // defaultInfo
                        );
                    }
                    else
                    {
                        // Without easy login, confirming clears the redirect flag, logs out
                        // through AppConfig, and then returns to the title.
                        var popupIns = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
                        popupIns.Initialize(
                             ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                             ApplicationLanguage.Instance.Localiz.GetUIText(dialogStr = "text_ui_custom_gamemenu_2_1"),
                             new Common2ButtonPopup.Param(
                                 ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                 () =>
                                 {
                                     if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow)
                                     {
                                         SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow = false;
                                     }
                                     AppConfig.LogOut();
                                     SingletonMonoBehaviour<MainScene>.Instance.BackToTitle();
                                 }
                             ),
                             null                                            // defaultInfo
                        );
                    }
                }
            }
            /***********************************
            *【サポートボタン】
            ************************************/
            else if (this.tempSelectMenuType == UiColliderMenu.MenuObjectType.Contact)
            {
                // The support form opens with the Support report type and empty user, image,
                // channel and message fields, since it is not tied to another user or message.
                var popupIns = (ReportTextEdit)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Report", true);
                popupIns.Initialize(
                    ReportTextEdit.ReportType.Support,
                    "",                                                         //	user_id
                    "",                                                         //	user_name
                    null,                                                       //	保存された画像データ
                    "",                                                         //	チャンネル名
                    ""                                                          //	メッセージID
                );
            }
            /***********************************
            *【メール変更】
            ************************************/
            else if (this.tempSelectMenuType == UiColliderMenu.MenuObjectType.MailLink)
            {
                // Mail linkage is handed to AccountLinkageManager; Once always hides this button.
                SingletonMonoBehaviour<AccountLinkageManager>.Instance.Open();
            }
            /***********************************
            *【チケットコード紐付け】
            ************************************/
            else if (this.tempSelectMenuType == UiColliderMenu.MenuObjectType.LinkTicketCode)
            {
                // easy_login=on/off
                if (AppConfig.AutoLoginEnabled)
                {
                    // When auto login is enabled, ticket linking goes through the reminder mail
                    // flow instead of the code input popup.
                    PopupEditRegistration.ReminderMailLink(
                        null
                    );
                }
                else
                {
                    // Popup for entering a ticket code; its OK action sends the code to the
                    // server, and both buttons close the popup.
                    var popupIns = (PopupInputTicketCode)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/InputTicketCodePopup");
                    popupIns.Initialize(
                        title      : ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_1"),  //"チケットコードを入力してください",
                        body       : ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_2"), //"イベントごとに配布される文字列のことです。",
                        btn1      : new Common2ButtonPopup.Param(
                            _title: ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                            _action:() =>
                            {
                                // The typed code is read when OK is pressed, not when the popup
                                // opens.
                                BaseRequestData reqContainer = LinkTicketCodeContainer.GetRequestData(popupIns.input.text);

                                // Posts the code to /ticket/code/link and expects a JSON reply;
                                // failures go to LinkTicketCodeContainer.ErrorHandling.
                                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest (
                                        "/ticket/code/link",
                                        WebRequestManager.ReceiveType.Json,
                                        reqContainer,                                          // container
                                        () =>   // on success
                                        {
                                            // The reply is parsed from the request manager's
                                            // shared JsonText.
                                            LinkTicketCodeContainer.LinkTicketCodeResponse res = LinkTicketCodeContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                            // Only a result of "OK" updates state; any other
                                            // result does nothing here.
                                            if (res.__bas.result == "OK")
                                            {
                                                //ユーザー情報に保持
                                                SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo = res.__dat.eventTicketInfo;

                                                //場面情報の更新
                                                ((MenuTicket)this.Menus[(int)UiColliderMenu.MenuObjectType.Ticket].obj).Initialize(false);

                                                // Local current time, compared below with the
                                                // event's start and end.
                                                DateTime getDatetimeNow = DateTime.Now;
                                                //イベント開始日時と終了日時を変換
                                                var eventstartDate = res.__dat.eventTicketInfo.startDate;
                                                // Start and end come back as strings and may be
                                                // blank.
                                                var eventEndDate = res.__dat.eventTicketInfo.endDate;

                                                // A blank start gives an empty string; otherwise the
                                                // string is parsed with the current culture and
                                                // reformatted as year/month/day, abbreviated weekday
                                                // in brackets, and hour:minute for the popup text.
                                                var startDate = string.IsNullOrWhiteSpace(eventstartDate)
                                                        ? ""
                                                        : DateTime.Parse(eventstartDate).ToString("yyyy/MM/dd(ddd) HH:mm");

                                                // Same formatting for the end time.
                                                var endDate = string.IsNullOrWhiteSpace(eventEndDate)
                                                        ? ""
                                                        : DateTime.Parse(eventEndDate).ToString("yyyy/MM/dd(ddd) HH:mm");

                                                //現在時刻がイベント開始日時と終了日時に該当しない場合、自動遷移（自動スタートイベントが動く場合もあるので）
                                                if (string.IsNullOrWhiteSpace(startDate) && string.IsNullOrWhiteSpace(endDate))
                                                {
                                                    // With no start and no end, the auto transition
                                                    // starts at once as a coroutine on this component.
                                                    base.StartCoroutine(SingletonMonoBehaviour<MainScene>.Instance.TicketCodeAutoTransition(res));
                                                }
                                                else
                                                {
                                                    //現在時刻がイベント開始日時と終了日時に該当するか
                                                    if (getDatetimeNow > Convert.ToDateTime(eventstartDate) && getDatetimeNow < Convert.ToDateTime(eventEndDate))
                                                    {
                                                        // Transition only when now is strictly after the
                                                        // start and strictly before the end.
                                                        base.StartCoroutine(SingletonMonoBehaviour<MainScene>.Instance.TicketCodeAutoTransition(res));
                                                    }
                                                    //現在時刻が指定のイベント開始日時と終了日時のどちらにも該当しない場合、エラー
                                                    else if (getDatetimeNow < Convert.ToDateTime(eventstartDate) && getDatetimeNow < Convert.ToDateTime(eventEndDate))
                                                    {
                                                        // Before the event has started, tell the player its
                                                        // window instead of transitioning; the message key
                                                        // is a format string that receives the start as {0}
                                                        // and the end as {1}.
                                                        var header = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm");
                                                        string message = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_4"), startDate, endDate);
                                                        ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(header, message, null, null, true);
                                                    }
                                                }

                                            }
                                        },                                          // on success
                                        (code, err) =>
                                        {
                                            // Any request failure is handled by the container's
                                            // shared error handling.
                                            LinkTicketCodeContainer.ErrorHandling(code, err);
                                        }
                                );
                            },
                            close               : true,
                            _se                 : "se_common_ok"
                        ),
                        btn2:new Common2ButtonPopup.Param(
                            _title: ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                            _action:null,
                            close               : true,
                            _se                 : "se_common_cancel"
                        )
                    );
                }
            }
            else
            {
                // For the remaining types, the option view settings are saved first, and the page
                // switches only in the save callback.
                MenuOption.SaveViewSetting(() =>
                {
                    // Close any stacked popup before showing the new page.
                    MainMenu.Instance.PileUp.Close();
                    // force is false, so a page that is already shown is not re-initialized; a
                    // hidden page still is.
                    this.ChangeSelectMenu(this.tempSelectMenuType, false);

                    // Same voice cleanup as in CloseAsync: drop the Echo connection, clear receive
                    // buffers and restore the saved mute state.
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();
                    // ルームに入室していない場合はログアウトする
                    if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom == false)
                    {
                        // Outside a room the voice service session is also logged out.
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
                    }
                });
            }

            return;
        }
        public GameObject FileBrowser { get; set; }
        /// <summary>
        /// Ticket page created in Once; null outside the ticket flow.
        /// </summary>
        public MenuTicket menuTicketIns { get; set;}


        /// <summary>
        /// どのメニュー項目かを選択する
        /// </summary>
        /// <param name="selectedType"></param>
        private void ChangeSelectMenu(UiColliderMenu.MenuObjectType selectedType, bool force)
        {
            // Selecting Option while its page is hidden turns off automatic world volume control,
            // so the option page's volume settings are not overridden.
            if(selectedType == UiColliderMenu.MenuObjectType.Option)
            {
                if(!Menus[(int)UiColliderMenu.MenuObjectType.Option].obj.gameObject.activeSelf)
                {
                    SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>.Instance.SetActive(false);
                }
            }
            else
            {
                // Leaving a shown option page turns automatic volume control back on.
                if (Menus[(int)UiColliderMenu.MenuObjectType.Option].obj.gameObject.activeSelf)
                {
                    SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>.Instance.SetActive(true);
                }
            }

            // Shows only the pages whose button type matches and hides the others; entries with no
            // page are skipped.
            foreach (Menu menu in this.Menus)
            {
                try
                {
                    // True for the entry whose button type matches the selection.
                    bool flag = false;
                    if (menu.btn.type == selectedType)
                    {
                        flag = true;
                    }
                    if (menu.obj != null)
                    {
                        // Whether this page was already visible before this call.
                        bool flag2 = menu.obj.gameObject.activeSelf;
                        menu.obj.gameObject.SetActive(flag);
                        if (flag)
                        {
                            // A page is initialized when forced or when it was hidden; for
                            // example, pressing Option again with force false while its page is
                            // shown keeps its current state.
                            if (force || flag2 == false)
                            {
                                this.InitializeMenu(menu.obj, selectedType);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error in one entry is logged and the loop continues with the next entry.
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// メニューの初期化
        /// </summary>
        /// <param name="gObj"></param>
        /// <param name="selectedType"></param>
        private void InitializeMenu(PageBase gObj, UiColliderMenu.MenuObjectType selectedType)
        {
            // Returns early only when LoadListCheck fails and a page object is given.
            if (this.LoadListCheck() == false && gObj)
            {
                return;
            }

            if (this.menuText != null)
            {
                try
                {
                    // The title label copies the text of the child named "Text" under the selected
                    // button, which is found by array index.
                    this.menuText.text = this.Menus[(int)selectedType].btn.transform.Find("Text").GetComponent<Text>().text;
                }
                catch (Exception)
                {
                    // A missing child or Text component leaves the label empty instead of failing.
                    menuText.text = "";
                }
            }

            switch (selectedType)
            {
                // Each page type has its own start call; the cast assumes the entry holds the
                // matching component type.
                case UiColliderMenu.MenuObjectType.Profile:
                    ((ProfilePopup)gObj).Initialize(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, ProfilePopup.Mode.Normal);
                    break;
                case UiColliderMenu.MenuObjectType.Room:
                    ((MenuWorlds)gObj).Initialize();
                    break;
                case UiColliderMenu.MenuObjectType.Option:
                    MenuOption mo = (MenuOption)gObj;
                    mo.Initialize();
                    // The option page also applies its view settings after initializing.
                    mo.ViewSetting();
                    break;
                case UiColliderMenu.MenuObjectType.Ticket:
                    ((MenuTicket)gObj).Initialize(false);
                    break;
                case UiColliderMenu.MenuObjectType.TicketDebug:
                    ((MenuTicket)gObj).Initialize(true);
                    break;
                // Logout has no page, so nothing is initialized.
                case UiColliderMenu.MenuObjectType.Logout:
                    break;
                default:
                    break;
            }



            // Webview状態でメニューを使用する場合にオフ
            if (SingletonMonoBehaviour<WebviewControl>.Instance.IndicateAreaObj != null)
            {
                // Close any open webview so it does not stay over the menu page.
                SingletonMonoBehaviour<WebviewControl>.Instance.Close();
            }
        }


        /// <summary>
        /// メニューウィンドウを閉じる
        /// </summary>
        public void Close()
        {
            // Lower the frame rate setting now that the menu is closing; Open raises it.
            AppConfig.Instance.UpdateFrameRate(false);
            // The coroutine runs on MainMenu so it keeps running after CloseAsync deactivates this
            // object.
            MainMenu.Instance.StartCoroutine(this.CloseAsync());

            // ワールド音量の自動制御を有効にする
            SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>.Instance.SetActive(true);
        }

        
        /// <summary>
        /// Finishes closing once movement control has been enabled for a frame; in the ticket flow
        /// it stops early, leaving the menu open, while the profile popup is changing the player's
        /// avatar.
        /// </summary>
        private IEnumerator CloseAsync()
        {
            // 一瞬だけenableをtureにしたい
            if (!SingletonMonoBehaviour<MoveController>.Instance.EnableControl)
            {
                // Briefly enable movement control and wait one frame before the menu is hidden.
                SingletonMonoBehaviour<MoveController>.Instance.EnableControl = true;
                yield return null;
            }

            //メニューを閉じた際に各種表示物をデフォルトへ
            Action action = () =>
            {
                // Deactivating this object triggers OnDisable, which hides every page.
                this.gameObject.SetActive(false);

                // The list and header play their "out" animation, or are hidden when they have no
                // Animator.
                this.SetAnimClose(this.menuList);
                this.SetAnimClose(this.header.gameObject);

                // Turn off the light that Open turns on when the player is not in a room.
                MainScene.Instance.defaultLight.SetActive(false);
                //プロフィールメニューを選択している状態で閉じると、avatarが消えてしまうバグを、一旦防止する
                MenuOption.SaveViewSetting(null);
                // The profile preview avatar is destroyed and default avatar assets are released
                // only when a profile page exists.
                if (this.Menus[(int)UiColliderMenu.MenuObjectType.Profile].obj != null)
                {
                    ((ProfilePopup)this.Menus[(int)UiColliderMenu.MenuObjectType.Profile].obj).DestroyPreviewAvatar();
                    DefaultAvatarWrapper.CallUnuseAsset();
                }

                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBufferAll();
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.PopMuteState();
                // ルームに入室していない場合はログアウトする
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom == false)
                {
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
                }



            };

            // チケット制で、プレビューアバターの変更中はメニューを閉じられないようにする
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // The cast of a null entry gives null, which the next check handles.
                var profilePopup = ((ProfilePopup)this.Menus[(int)UiColliderMenu.MenuObjectType.Profile].obj);
                if (profilePopup != null)
                {

                    if (profilePopup.isChangingSelfAvatar == true)
                    {
                        // Frame rate and world volume were already changed by Close and stay
                        // changed although the menu stays open.
                        yield break;
                    }
                }
            }

            // Runs the close steps defined above.
            action?.Invoke();
        }

        /// <summary>
        /// メニューウィンドウを開く
        /// オプション以外は毎回初期化する
        /// </summary>
        public void Open()
        {
            // Raise the frame rate setting while the menu is open; Close lowers it again.
            AppConfig.Instance.UpdateFrameRate(true);

            if (MainMenu.Instance.PileUp != null)
            {
                // Closes any stacked popup, text chat input, emote panel and purchase history so
                // they do not overlap the menu.
                MainMenu.Instance.PileUp.Close();
            }
            MainMenu.Instance.Bottom.CloseTextChatInput();
            if (MainMenu.Instance.Emote.isActiveAndEnabled)
            {
                MainMenu.Instance.Bottom.OnSelectEmote();
            }
            if (MainMenu.Instance.purchaseHistory.isActiveAndEnabled)
            {
                MainMenu.Instance.Bottom.OnSelectPurchaseHistory();
            }

            // Open中は下部のボタンが被ることがあるので表示しない
            MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.TextChat, false);
            // Hide the text chat and log footer buttons while the menu is open.
            MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.Log, false);

            
            this.gameObject.SetActive(true);
            // Movement is blocked while the menu is open, except on devices ordered before PC or
            // with 3D UI, where the next line enables it again.
            MoveController.Instance.EnableControl = false;
            if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.PC
                || DeviceTypeManager.Instance.ui3D)
            {
                MoveController.Instance.EnableControl = true;
            }

            // フロー切替処理
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // In the ticket flow outside a room, the default light is turned on and the close
                // button is hidden, so the menu cannot be dismissed there.
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom == false)
                {
                    MainScene.Instance.defaultLight.SetActive(true);

                    this.currentMenuClose.gameObject.SetActive(false);

                    // DeviceType = VR OCULUSのみ有効
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.VR_OCULUS)
                    {
                        // On VR_OCULUS devices the avatar position marker is hidden while outside
                        // a room.
                        SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosObject?.SetActive(false);
                    }
                }
                else
                {
                    this.currentMenuClose.gameObject.SetActive(true);
                }

                // チケットボタンの表示を切り替える
                Text btnText = null;
                // The loop below keeps the last child named "Text" under the ticket button, or
                // null if there is none.
                var ticketBtnTransform = this.Menus[(int)UiColliderMenu.MenuObjectType.Ticket].btn?.transform;

                if (ticketBtnTransform != null)
                {
                    for (int i = 0; i < ticketBtnTransform.childCount; i++)
                    {
                        // "Text"という名称の子オブジェクトを探す
                        if (ticketBtnTransform.GetChild(i).gameObject.name == "Text")
                        {
                            btnText = ticketBtnTransform?.GetChild(i)?.GetComponent<Text>();
                        }
                    }
                }


                // The ticket button reads as the area label inside a room and the ticket label
                // outside it.
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    if (btnText != null)
                    {
                        btnText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_area");
                    }
                }
                else
                {
                    if (btnText != null)
                    {
                        btnText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_ticket");
                    }
                }


                // ゲスト専用ボタンの表示を切り替える
                var guestBtnTransform = this.Menus[(int)UiColliderMenu.MenuObjectType.Logout].btn?.transform;
                // Reset so the logout label search below starts fresh.
                btnText = null;

                if (guestBtnTransform != null)
                {
                    for (int i = 0; i < guestBtnTransform.childCount; i++)
                    {
                        // "Text"という名称の子オブジェクトを探す
                        if (guestBtnTransform.GetChild(i).gameObject.name == "Text")
                        {
                            btnText = guestBtnTransform?.GetChild(i)?.GetComponent<Text>();
                        }
                    }
                }

                // ログアウトボタンの表示を切り替える
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    if (btnText != null)
                    {
                        btnText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_3_1");
                    }
                }
                else
                {
                    if (btnText != null)
                    {
                        if (AppConfig.EasyLoginEnabled)
                        {
                            btnText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_3_3");
                        }
                        else
                        {
                            btnText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_gamemenu_3_2");
                        }
                    }
                }

                // The mail link button stays hidden each time the menu opens.
                this.Menus[(int)UiColliderMenu.MenuObjectType.MailLink].btn?.gameObject.SetActive(false);

                // サポートボタンはルーム入室中は表示しない
                if (AppConfig.IsCloudGaming == false)
                {
                    // Outside cloud gaming, the support button is shown only when the player is
                    // not in a room; under cloud gaming it stays as Once left it.
                    if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                    {
                        this.Menus[(int)UiColliderMenu.MenuObjectType.Contact].btn.gameObject.SetActive(false);
                    }
                    else
                    {
                        this.Menus[(int)UiColliderMenu.MenuObjectType.Contact].btn.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// リストから持ってきた時間経過で変わるものが
        /// ちゃんと持ってこれているかチェックする
        /// </summary>
        /// <returns>true:持ってこれてる・false:持ってこれてない</returns>
        private bool LoadListCheck()
        {
            return true;
        }


        /// <summary>
        /// 生成したメニュースクリプトを取得する
        /// プロフィールメニューからしか呼び出さないこと！
        /// </summary>
        /// <param name="type"></param>
        public PageBase GetMenuObj(UiColliderMenu.MenuObjectType type)
        {
            // Returns the page of the first entry whose button type matches, or null when none
            // matches or that entry has no page.
            foreach (var menu in this.Menus)
            {
                if (menu.btn.type == type)
                {
                    return menu.obj;
                }
            }
            return null;
        }


        /// <summary>
        /// オブジェクトの閉じるアニメーションを再生する
        /// <br></br>Animatorが無い場合は非表示にする
        /// </summary>
        /// <param name="obj">閉じるアニメーションをするゲームオブジェクト</param>
        private void SetAnimClose(GameObject obj)
        {
            // Null objects are ignored; objects without an Animator are simply hidden.
            if (!obj) return;
            if (!obj.GetComponent<Animator>())
            {
                obj.SetActive(false);
                return;
            }
            // With an Animator, the "out" trigger is set and the object is left active.
            obj.GetComponent<Animator>().SetTrigger("out");
        }


        /// <summary>
        /// 無効になったら無効にする
        /// </summary>
        private void OnDisable()
        {
            // Hides every page that exists whenever the menu object is disabled, so the next
            // selection initializes its page even with force false.
            foreach (Menu menu in this.Menus)
            {
                if(menu.obj)
                    menu.obj.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// メニューが表示されているかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsMenuActive()
        {

            // Uses activeInHierarchy, so this is false when a parent is inactive even if this
            // object is active.
            return this.gameObject.activeInHierarchy;
        }
    }
}

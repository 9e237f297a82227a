/*
 * Runs the top HUD bar. Its buttons are a serialized array of collider callbackers indexed by
 * HUDTopType, and their callbacks open menus, popups or the notice webview. Initialize refreshes
 * the localized menu and lobby labels on every call. On the first call it runs Once to wire the
 * callbacks and set each button's starting visibility. Afterwards it hides the Lobby button for
 * guests when easy login is off. Once shows Loudspeaker and hides Loudspeaker2.
 * ChangeColliderLoudspeakerButton then swaps which of the two is visible, tracked in
 * currentTypeLoudspeaker_, and carries over the interactable state.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Webview;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Core.Appearance.Interface;
using Delta.Core.Encode;
using Delta.Massege;
using Delta.Core.Language.Source;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// HUD上部に表示されている部分のUI処理
    /// </summary>
    public class HUDTop : MenuBase
    {
        /// <summary>
        // ボタンタイプ名エンムア変数
        /// </summary>
        public enum HUDTopType
        {
            /// <summary>
            /// Each member's integer value is an index into uis. Reordering or inserting members
            /// changes which serialized button every later member refers to.
            /// </summary>
            Open,
            Notice,
            Present,
            Tracking,
            Facial,
            Housing,
            UI,
            Lobby,
            MicMute,
            MicON_Area,
            MicON_2D,
            MicON_3D,
            MicON_Circle,
            Support,
            TextChat,
            Tutorial,
            Loudspeaker,
            Loudspeaker2,
            Lobby2,
        }

        /// <summary>
        /// 部屋名表示
        /// </summary>
        [SerializeField]
        Text roomName = null;

        /// <summary>
        /// 新着情報
        /// </summary>
        [SerializeField]
        Text newsText = null;

        /// <summary>
        /// メニューテキスト
        /// </summary>
        [SerializeField]
        TMPro.TextMeshProUGUI menuText = null;

        /// <summary>
        /// ロビーテキスト
        /// </summary>
        [SerializeField]
        TMPro.TextMeshProUGUI lobbyText = null;

        /// <summary>
        /// ロビーテキスト２（ロビー／ロビーの下にあるロビーボタンが押されたら切り替わるテキスト）
        /// </summary>
        [SerializeField]
        TMPro.TextMeshProUGUI lobbyText2 = null;

        /// <summary>
        /// Top兼Botton配列
        /// </summary>
        [SerializeField]
        [Delta.Core.Utility.EnumNamedArray(typeof(HUDTopType))]
        UiColliderCallbacker[] uis = null;

        /// <summary>
        /// ボイスチャット中に表示するUI
        /// </summary>
        [SerializeField]
        GameObject noticeVoiceChat = null;


        /// <summary>
        /// ボイスチャット中に表示するUIのアクティブ状態取得
        /// </summary>
        public GameObject NoticeVoiceChat { get { return noticeVoiceChat; } }


        /// <summary>
        /// 現在のスピーカータイプの取得と設定
        /// </summary>
        private HUDTopType currentTypeLoudspeaker_ = HUDTopType.Loudspeaker; // 初回起動時時はHUDTopType.Loudspeaker
        /// <summary>
        /// 最初のスピーカータイプの取得と設定
        /// </summary>
        private HUDTopType typeLoudspeaker1_ = HUDTopType.Loudspeaker; // 初回起動時時はHUDTopType.Loudspeaker
        /// <summary>
        /// 現在ログイン中のエリアによって登場する場合があるスピーカータイプの取得と設定
        /// </summary>
        private HUDTopType typeLoudspeaker2_ = HUDTopType.Loudspeaker2; // 初回起動時時はHUDTopType.Loudspeaker2

        // 初回ならFLASE
        bool isInitialize = false;


        /// <summary>
        /// ボイスチャット中５Ｍ以内に表示するUIのコルーチン格納用の変数
        /// </summary>
        IEnumerator moveBoothOff;


        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="option"></param>
        public override void Initialize(string option = null)
        {
            // テキストのセットアップ
            lobbyText.text = Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mzinmenu_area_1_1");
            // These labels are set before the first-time check, so any later Initialize call
            // reloads the current localized strings.
            lobbyText2.text = Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mzinmenu_area_2_1");
            menuText.text = Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mzinmenu_menu_1_1"); 

            if (!isInitialize)
            {
                Once();// 初回のみ処理
            }

            // This runs after Once, which had made Lobby visible, so on the first call the guest
            // hide wins. No code here shows the button again on a later call when the condition no
            // longer holds.
            if (!AppConfig.EasyLoginEnabled && AppConfig.IsJoinGuest) // イージーログインがOFFかつ、ゲストフラグがTRUEの時は、ロビーボタンを非表示にする
            {
                // ロビーボタンを非表示にする
                uis[(int)HUDTopType.Lobby].gameObject.SetActive(false);

            }
        }

        /// <summary>
        /// 初回のみ実施
        /// </summary>
        protected override void Once()
        {
            // Topボタンのコールバック関数情報登録
            uis[(int)HUDTopType.Open].Callback = OnSelectOpenMenu;
            // Every entry used here must be assigned in the Inspector. Unlike TextChat and Support
            // below, these are accessed without a null check.
            uis[(int)HUDTopType.Notice].Callback = OnSelectNotice;
            uis[(int)HUDTopType.Present].Callback = OnSelectPresent;
            uis[(int)HUDTopType.Tracking].Callback = OnSelectTracking;
            uis[(int)HUDTopType.Facial].Callback = OnSelectFacial;
            uis[(int)HUDTopType.Housing].Callback = OnSelectHousing;
            uis[(int)HUDTopType.UI].Callback = OnSelectHUD;
            uis[(int)HUDTopType.Lobby].Callback = OnSelectLobby;
            // Lobby2 shares OnSelectLobby, so both lobby buttons open the same Ticket menu.
            uis[(int)HUDTopType.Lobby2].Callback = OnSelectLobby;
            uis[(int)HUDTopType.Support].Callback = OnSupport;
            uis[(int)HUDTopType.TextChat].Callback = OnSelectTextChatInput;
            uis[(int)HUDTopType.Tutorial].Callback = OnSelectOpenTutorial;
            uis[(int)HUDTopType.Loudspeaker].Callback = OnLoudspeaker;
            // Both speaker buttons open the same popup, so swapping between them changes only
            // which one is visible.
            uis[(int)HUDTopType.Loudspeaker2].Callback = OnLoudspeaker;

            // ボタンのアクティブを初期化
            uis[(int)HUDTopType.Tutorial].gameObject.SetActive(true);
            uis[(int)HUDTopType.Loudspeaker].gameObject.SetActive(true);
            uis[(int)HUDTopType.Loudspeaker2].gameObject.SetActive(false);
            uis[(int)HUDTopType.Lobby].gameObject.SetActive(true);
            uis[(int)HUDTopType.Lobby2].gameObject.SetActive(false);

            // スピーカータイプの初期設定を行う。
            this.currentTypeLoudspeaker_ = HUDTopType.Loudspeaker;
            // The shown code assigns these two fields no other values.
            // ChangeColliderLoudspeakerButton therefore only ever moves between Loudspeaker and
            // Loudspeaker2.
            this.typeLoudspeaker1_ = HUDTopType.Loudspeaker;
            this.typeLoudspeaker2_ = HUDTopType.Loudspeaker2;

            // テキストチャットボタンを非アクティブ化
            if (uis[(int)HUDTopType.TextChat] != null)
            {
                // TextChat and Support start hidden. Other code can bring them back through
                // SetButtonActive.
                uis[(int)HUDTopType.TextChat].gameObject.SetActive(false);
            }

            // サポートボタンを非アクティブ化
            if (uis[(int)HUDTopType.Support] != null)
            {
                uis[(int)HUDTopType.Support].gameObject.SetActive(false);
            }

            // 初回済
            this.isInitialize = true;
        }

        /// <summary>
        /// ボタンコライダーをゲットする
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Button GetColliderButton(HUDTopType type)
        {
            // The type is cast directly to an index, so uis must hold a non-null entry at that
            // position.
            return uis[(int)type].ColliderButton;
        }

        /// <summary>
        /// Loudspeaker設置ボタンコライダーを取得する
        /// </summary>
        /// <returns>設置スピーカータイプ該当コライダーボタン</returns>
        public Button GetColliderLoudspeakerButton()
        {
            // This returns whichever speaker button ChangeColliderLoudspeakerButton last made
            // current, Loudspeaker by default.
            return uis[(int)this.currentTypeLoudspeaker_].ColliderButton;
        }

        /// <summary>
        /// Loudspeaker設置ボタンのアイコン画像とコールバック切り替え
        /// </summary>
        /// <param name="added">false:スピーカー1, true:スピーカー2</param>
        public void ChangeColliderLoudspeakerButton(bool added)
        {
            // added true selects the second speaker button, and false the first.
            HUDTopType toType = added ? this.typeLoudspeaker2_ : this.typeLoudspeaker1_;
            // When the wanted button is already current, nothing changes, so repeat calls leave
            // visibility and interactable state alone.
            if (this.currentTypeLoudspeaker_ == toType) return;

            HUDTopType fromType = this.currentTypeLoudspeaker_;
            this.currentTypeLoudspeaker_ = toType;

            // The old button's interactable state is read before it is reset, so it can be carried
            // over to the new one.
            var fromInteractable = uis[(int)fromType].ColliderButton.interactable;

            // 現在インタラクティブ制御中でも一旦解除
            uis[(int)fromType].ColliderButton.interactable = true;
            // The hidden button is left interactable, so no disabled state stays on an invisible
            // button.
            uis[(int)fromType].gameObject.SetActive(false);

            uis[(int)this.currentTypeLoudspeaker_].gameObject.SetActive(true);
            // For example, if Loudspeaker is current and not interactable and added is true,
            // Loudspeaker becomes interactable and hidden. Loudspeaker2 is then shown and becomes
            // current, with interactable false.
            uis[(int)this.currentTypeLoudspeaker_].ColliderButton.interactable = fromInteractable;
        }


        /// <summary>
        /// メニューボタンタップ
        /// </summary>
        public void OnSelectOpenMenu()
        {
            // The second argument is true here and in the other menu and tutorial calls of this
            // class.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile, true);
        }

        /// <summary>
        /// 行動（機能）チュートリアルを開く
        /// </summary>
        public void OnSelectOpenTutorial()
        {
            // The tutorial is opened with the Option menu type.
            MainMenu.Instance.GameMenu.TutorialMenu(UiColliderMenu.MenuObjectType.Option, true);
        }

        /// <summary>
        /// お知らせボタン
        /// </summary>
        private void OnSelectNotice()
        {
            // お知らせのURL/型を指定してWebブラウザを起動する
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(WebviewControl.Instance.NoticeURL, null, null, null, false);
        }

        /// <summary>
        /// プレゼントボタン
        /// </summary>
        private void OnSelectPresent()
        {
        }

        /// <summary>
        /// トラッキングボタン
        /// </summary>
        private void OnSelectTracking()
        {
        }

        /// <summary>
        /// フェイシャルボタン
        /// </summary>
        private void OnSelectFacial()
        {
        }

        /// <summary>
        /// ハウジングボタン
        /// </summary>
        private void OnSelectHousing()
        {
        }

        /// <summary>
        /// UIボタン
        /// </summary>
        private void OnSelectHUD()
        {
        }

        /// <summary>
        /// ロビーボタン
        /// </summary>
        private void OnSelectLobby()
        {
            // The lobby buttons open the Ticket menu type, not a lobby-specific one.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
        }

        /// <summary>
        /// スピーカーボタン
        /// </summary>
        public void OnLoudspeaker()
        {
            // The popup is loaded by resource path and cast directly, so the prefab must carry a
            // PopupLoudspeakerMicrophoneAdded. Initialize is called only after it has been opened.
            PopupLoudspeakerMicrophoneAdded popup = (PopupLoudspeakerMicrophoneAdded)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/LoudspeakerMicrophoneAdded", false, false);
            popup.Initialize();
        }

        /// <summary>
        /// サポートボタン
        /// </summary>
        public void OnSupport()
        {
            // The support report opens with the Support type and empty strings for its text
            // fields.
            ReportTextEdit popup = (ReportTextEdit)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Report", true, false);
            popup.Initialize(ReportTextEdit.ReportType.Support, "", "", null, "", "");
        }

        /// <summary>
        /// 空間上部の吹き出しテキストボタン。押されたら、基本的にはやり取りが見れて自分でテキスト打てる画面に遷移する。
        /// </summary>
        public void OnSelectTextChatInput()
        {
            // The text-chat button hands off to the Bottom menu's handler instead of opening
            // anything itself.
            MainMenu.Instance.Bottom.OnSelectTextChatInput();
        }

        /// <summary>
        /// 指定のボタンを状態を設定する
        /// </summary>
        /// <param name="type">ボタンのタイプ</param>
        /// <param name="enabled">ボタンの状態</param>
        public void SetButtonActive(HUDTopType type, bool enabled)
        {
            // This changes only the GameObject's visibility. SetButtonEnabled and
            // SwitchButtonEnabled instead pass the flag to the UiColliderCallbacker.
            uis[(int)type].gameObject.SetActive(enabled);

        }

        /// <summary>
        /// 指定のボタンを状態を設定する
        /// </summary>
        /// <param name="type">ボタンのタイプ</param>
        /// <param name="enabled">ボタンの状態</param>
        public void SetButtonEnabled(HUDTopType type, bool enabled)
        {
            uis[(int)type].SetButtonEnabled(enabled);
        }

        /// <summary>
        /// 指定のボタンが有効な状態になっているかどうかを判定し切り替える
        /// </summary>
        /// <param name="type">ボタンのタイプ</param>
        /// <param name="enabled">ボタンの状態</param>
        public void SwitchButtonEnabled(HUDTopType type, bool enabled)
        {
            // The second argument is always null from this call.
            uis[(int)type].SwitchButtonEnabled(enabled, null);
        }



        /// <summary>
        /// ルーム名を設定する
        /// </summary>
        /// <param name="name"></param>
        public void SetRoomName(string name)
        {
            // When no room name Text is assigned, the call does nothing.
            if (roomName != null)
            {
                roomName.text = name;
            }
        }

        /// <summary>
        /// ボイスチャット中に表示するUIが押下された時の処理
        /// (今は何もしません）
        /// </summary>
        public void OnClickNoticeVoiceChat()
        {
        }
    }
}

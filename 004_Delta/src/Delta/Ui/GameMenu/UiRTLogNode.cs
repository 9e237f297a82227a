/*
 * Renders one entry of the real-time log list as a Unity node with several alternative layouts,
 * and only the layout matching the entry's node type is left active. Initialize takes a log data
 * struct and passes it to each configured layout's Update method, each of which returns at once
 * for other types. It then stores the struct and hides the cover. The stored struct drives the
 * button handlers, which reparse its text as JSON for voice chat and name card trade entries and
 * open profile, report or chat screens through shared singleton managers. Raised-hand system
 * messages register the node in a per-character list on the animation event manager, and later
 * nodes for the same character read that list to pick which loudspeaker button to show.
 */
using System;
using System.Collections.Generic;
using Delta;
using Delta.Avatar;
using Delta.Avatar.Animation;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Widgets are grouped per node type in serializable classes assigned in the inspector.
    /// Initialize skips any group left null, so a prefab only needs the groups it actually uses.
    /// </summary>
    public class UiRTLogNode : UiColliderNode
    {
        /**
		 * @brief Log node data struct
		 */
        public struct UiRTLogNodeData
        {
            /// <summary>
            /// The struct is passed and stored by value, so edits an Update method makes to its
            /// parameter never reach the copy kept in logNodeData. One example is UpdateUIComment
            /// replacing account_name for the viewer's own comments.
            /// </summary>
            public uint log_id;                 // ログID
            public ushort log_data_type;        // ログデータタイプ
            public LogNodeType log_node_type;   // ログノードタイプ
            /// <summary>
            /// Used as an index into colorImage: Normal picks element 0 and Contact picks element
            /// 3.
            /// </summary>
            public LogNodeColorType color_typ;
            public string msg_uuid;             // メッセージUUID
            public string character_uuid;       // キャラクターUUID
            public string account_name;         // アカウント名称
            public string text;                 // 本文
            public string thumbnail_1;          // サムネイル1
            public string thumbnail_2;          // サムネイル2
            public long recvGameUnixTime;       // ゲーム受信日時
            public bool isSystemMessage;        // システムメッセージ
            public SystemLogtype systemLogtype; // システムログ種別
            /// <summary>
            /// When set, a comment's name comes from RTLogManager instead of account_name, the
            /// reply button is offered, and nameoffflag can hide the name of a system message.
            /// </summary>
            public RTLogData dat_;              // rtlogdata
        }

        [Serializable]
        private class UIComment_Player
        {
            public Transform NodeParent = null;
            public Text BodyOf = null;
        }

        /**
		 * @brief log node type enum
		 */
        public enum LogNodeType : byte
        {
            Comment,            // コメント
            Tip,                // チップ(投げ銭)イベント
            Evolution,          // アイテム進化イベント
            SysLog,             // システムログ
            Sysmsg,             // システムメッセージ
            PrivateVoiceChat,   // プライベートボイスチャット
            ProfileTradeSend,   // プロフィール交換申請 (送信側)
            ProfileTradeRecv,   // プロフィール交換申請 (受信側)
            /// <summary>
            /// Explicitly 255, outside the 0 to 7 range of the other members. No layout panel
            /// matches it in Initialize, so all panels are switched off unless isSystemMessage
            /// turns the entry into Sysmsg.
            /// </summary>
            Dummy = 0xff,       // Dummy
        }

        /// <summary>
        /// UserNameText here is a plain string, not a Text widget; it holds the resolved display
        /// name that is later passed to the report popup.
        /// </summary>
        [Serializable]
        public class UIComment
        {
            public Transform NodeParent = null;
            public Image ColorImage = null;
            public Text BodyOf = null;
            public Text time = null;
            public GameObject buttonFrame = null;
            public Button button_request = null;
            public Button button_reply = null;
            public Button button_profile = null;
            public Button button_report = null;
            public Button button_alltextcopy = null;
            public string UserNameText = "";
            /// <summary>
            /// FrameImage1 and FrameImage2 only serve as sprite sources: their sprites are copied
            /// onto ColorImage for the closed and open states of buttonFrame.
            /// </summary>
            public Image FrameImage1 = null;
            public Image FrameImage2 = null;
            public GameObject ArrowOpen = null;
            public GameObject ArrowClose = null;
        }
        [Serializable]
        public class UITip
        {
            public Transform NodeParent = null;
            public Text UserNameText = null;
            public Image ColorImage = null;
            public Text BodyOf = null;
        }
        [Serializable]
        public class UIEvolution
        {
            public Transform NodeParent = null;
            public Text FstText = null;
            public Text SndText = null;
        }
        [Serializable]
        public class UISystem
        {
            public Transform NodeParent = null;
            public Text BodyOf = null;
        }
        [Serializable]
        public class UISystemMessage
        {
            public Transform NodeParent = null;
            public Text BodyOf = null;
            public Text time = null;
        }
        [Serializable]
        public class UIPrivateVoiceChat
        {
            public Transform NodeParent = null;
            public Text BodyOf = null;
            public Text UserNameText = null;
        }
        [Serializable]
        public class UIProfileTradeSend
        {
            public Transform NodeParent = null;
            public Text BodyOf = null;
            public Text UserNameText = null;
        }
        [Serializable]
        public class UIProfileTradeRecv
        {
            public Transform NodeParent = null;
            public Text BodyOf = null;
            public Text UserNameText = null;
            /// <summary>
            /// Hidden when the entry is filled; the whole group is handed to
            /// NameCardTradeManager.ProfileTradePop when the entry is tapped.
            /// </summary>
            public GameObject cover = null;
            public Image nodeprofilesmall = null;
        }
        /// <summary>
        /// Only image is read; entries are chosen by their position in colorImage, not by id.
        /// </summary>
        [Serializable]
        public class ColorImageSwitch
        {
            public string id = "";
            public Sprite image;
        }

        /**
         * @brief カラータイプ
         */
        public enum LogNodeColorType
        {
            Normal = 0,     // 通常
            Cast = 1,       // 発信
            Culb = 2,       // 事務局
            Contact = 3,    // お問い合わせ
        }

        /// <summary>
        /// Behavior marks raised-hand messages, which are tracked per character and get the
        /// loudspeaker buttons. Every other value gets the long-name line break in the system
        /// message body instead.
        /// </summary>
        public enum SystemLogtype
        {
            None,
            Behavior,   // ビヘイビア
            ItemEffect, // アイテム能力
            // Name card trade logs, numbered as their nearcast types, which the log reads them by.
            UI_AVATAR_PROFILETRADE_SEND = MunObjSync.NearcastType.PROFILE_TRADE_APP_SEND,
            MUNOBJSYNC_AVATAR_PROFILETRADE_RECV = MunObjSync.NearcastType.PROFILE_TRADE_APP_RECV,
        }

        // コメント欄から送られて居る名前(Twitterからの名前？)とuuidとで引っ張って帰ってきた名前
        // が違う場合に使用する
        [SerializeField]
        private UIComment_Player ui_comment_player = null;

        /**
         * @brief カスタムログUI
         */
        [SerializeField]
        private UIComment ui_comment = null;
        [SerializeField]
        private UITip ui_tip = null;
        [SerializeField]
        private UIEvolution ui_evo = null;
        [SerializeField]
        private UISystem ui_sys = null;
        [SerializeField]
        private UISystemMessage ui_sysmeg = null;
        [SerializeField]
        private UIPrivateVoiceChat ui_privateVoiceChat = null;
        [SerializeField]
        private UIProfileTradeSend ui_profileTradeSend = null;
        [SerializeField]
        private UIProfileTradeRecv ui_profileTradeRecv = null;

        /**
		 * @brief Variable
		 */
        [SerializeField]
        private Transform coverNode = null;
        /// <summary>
        /// Ordered to match the LogNodeColorType values. If the array is too short for a color
        /// type, the sprite is left unchanged for that type.
        /// </summary>
        [SerializeField]
        private ColorImageSwitch[] colorImage = null;

        /// <summary>
        /// Filled with localized strings by LocalizeTextManager in Initialize, matched by the label
        /// names of TEXT_UI_RTLOGNODE.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_RTLOGNODE))]
        private Text[] localizeTexts = null;

        // 挙手対応用
        [SerializeField]
        public GameObject loudSpeakerButton = null;
        /// <summary>
        /// Second raised-hand button. It is shown instead of loudSpeakerButton when a node already
        /// registered for the same character has its own second button active.
        /// </summary>
        [SerializeField]
        public GameObject loudSpeakerButton2 = null;

        /// <summary>
        /// Holds default values until Initialize succeeds. Every click handler reads this field, so
        /// handlers called earlier act on empty data.
        /// </summary>
        private UiRTLogNodeData logNodeData;
        /// <summary>
        /// Copied into the received trade entry's waittime in UpdateUIProfileTradeRecv; no other
        /// shown code reads it.
        /// </summary>
        private static readonly float PROFILE_TRADE_WAIT_TIME = 10.0f;  // プロフィール交換申請の待ち時間

        private static readonly Color32 LOG_COLOR_NORMAL = new Color32(255, 255, 255, 255);    // 通常
        private static readonly Color32 LOG_COLOR_CAST = new Color32(255, 217, 102, 255);      // 発信
        private static readonly Color32 LOG_COLOR_CULB = new Color32(226, 240, 217, 255);       // 事務局
        private static readonly Color32 LOG_COLOR_CONTACT = new Color32(255, 204, 255, 255);    // お問い合わせ

        // コピー系のやつ
        private bool catchFlag;
        /// <summary>
        /// Filtered comment body without the name prefix. It is set only when a comment body is
        /// rendered, and OnClickAllTextCopy reads it.
        /// </summary>
        private string messageText;

        /// <summary>
        /// Signature for callbacks that receive the node they concern, so one handler can serve
        /// many log nodes.
        /// </summary>
        public delegate void LogNodeDelegate(UiRTLogNode _logNode);

        public LogNodeDelegate catchDelegate_ = null;
        /// <summary>
        /// Invoked from OnEnable with this node each time the node becomes active.
        /// </summary>
        public LogNodeDelegate enableDelegate_ = null;

        /// <summary>
        /// These getters expose the layout groups so other code can reach a node's widgets
        /// directly.
        /// </summary>
        public UIComment GetUIComment()
        {
            return ui_comment;
        }
        public UITip GetUITip()
        {
            return ui_tip;
        }
        public UIEvolution GetUIevo()
        {
            return ui_evo;
        }
        public UISystem GetUISys()
        {
            return ui_sys;
        }
        public UIPrivateVoiceChat GetUIPrivateVoiceChat()
        {
            return ui_privateVoiceChat;
        }
        public UIProfileTradeSend GetUIProfileTradeSend()
        {
            return ui_profileTradeSend;
        }
        public UIProfileTradeRecv GetUIProfileTradeRecv()
        {
            return ui_profileTradeRecv;
        }

        /**
		 * @brief Awake
		 */
        void Awake()
        {

        }

        /// <summary>
        /// Returns false without touching any layout when the parameterless base Initialize fails.
        /// Otherwise it fills every configured layout and returns true.
        /// </summary>
        public bool Initialize(UiRTLogNodeData _logNodeData)
        {

            if (!Initialize())
            {
                return false;
            }

            // インスペクタで言語設定
            Singleton<LocalizeTextManager>.Instance.SetUITexts(
                transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_RTLOGNODE)));

            // System MessageのみLog Node Data と Log Node Typeで初期化してあげる
            if (_logNodeData.isSystemMessage)
            {
                // Set before the layouts are filled, so the system message layout is chosen and
                // shown whatever type the data named.
                _logNodeData.log_node_type = LogNodeType.Sysmsg;
            }
            // 挙手したplayerのログを保持しておく
            if (_logNodeData.systemLogtype == UiRTLogNode.SystemLogtype.Behavior)
            {
                // Registered before UpdateUISystemMessage runs, so the scan over this list there
                // includes this node itself. Contains keeps a repeated Initialize from adding the
                // node twice.
                List<UiRTLogNode> _logNode = SingletonMonoBehaviour<AnimationEventManager>.Instance.raisedHandsLog[_logNodeData.character_uuid];
                if (!_logNode.Contains(this))
                {
                    _logNode.Add(this);
                }
            }

            // カスタムログ_コメント
            if (ui_comment != null)
            {
                UpdateUIComment(_logNodeData);
                // Runs after UpdateUIComment. When colorImage has an entry for the color type, its
                // sprite replaces the frame sprite that UpdateUIComment put on ColorImage.
                SetLogColorImage(ui_comment.ColorImage, _logNodeData.color_typ);
                // Each panel is switched on only for its own type and off otherwise, so a node
                // initialized again with another type hides the previous layout.
                ui_comment.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.Comment);
            }

            // カスタムログ_チップ
            if (ui_tip != null)
            {
                UpdateUITip(_logNodeData);
                SetLogColorImage(ui_tip.ColorImage, _logNodeData.color_typ);
                ui_tip.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.Tip);
            }

            // カスタムログ_イベント
            if (ui_evo != null)
            {
                UpdateUIEvolution(_logNodeData);
                ui_evo.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.Evolution);
            }

            // カスタムログ_システム
            if (ui_sys != null)
            {
                UpdateUISystem(_logNodeData);
                ui_sys.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.SysLog);
            }

            // カスタムログ_システムメッセージ
            if (ui_sysmeg != null)
            {
                UpdateUISystemMessage(_logNodeData);
                ui_sysmeg.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.Sysmsg);
            }

            // カスタムログ_プライベートボイスチャット
            if (ui_privateVoiceChat != null)
            {
                UpdateUIPrivateVoiceChat(_logNodeData);
                ui_privateVoiceChat.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.PrivateVoiceChat);
            }

            // カスタムログ プロフィール交換申請(送信側)
            if (ui_profileTradeSend != null)
            {
                UpdateUIProfileTradeSend(_logNodeData);
                ui_profileTradeSend.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.ProfileTradeSend);
            }

            // カスタムログ プロフィール交換申請(受信側)
            if (ui_profileTradeRecv != null)
            {
                UpdateUIProfileTradeRecv(_logNodeData);
                ui_profileTradeRecv.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.ProfileTradeRecv);
            }

            // ログ欄カバー
            GetCoverNode()?.SetActive(false);

            // ログノードデータ
            logNodeData = _logNodeData;

            return true;
        }

        /**
		 * @brief ログ欄カバーを返却
		 */
        private GameObject GetCoverNode()
        {
            // Returns null when coverNode is unassigned; both callers check for that before using
            // the result.
            GameObject obj = null;
            if (coverNode != null && coverNode.gameObject != null)
            {
                obj = coverNode.gameObject;
            }
            return obj;
        }

        /**
		 * @brief LogNodeの背景色を変更
		 */
        private void SetLogColorImage(
            Image color_img,
            LogNodeColorType color_type)
        {
            if(color_img == null)
            {
                return;
            }

            // Example: Cast is 1, so element 1 is used, which needs at least two entries in
            // colorImage; with fewer, the current sprite stays.
            int color_num = (int)color_type;
            if(colorImage == null || colorImage.Length <= color_num)
            {
                return;
            }

            color_img.sprite = colorImage[color_num].image;
        }

        /**
		 * @brief ログ欄カバーの表示、非表示
		 */
        public void ShowCoverNode(bool is_show)
        {
            GameObject obj = GetCoverNode();
            if (obj)
            {
                obj.SetActive(is_show);
            }
        }

        /// <summary>
        /// ログ情報を返却
        /// </summary>
        /// <returns></returns>
        public UiRTLogNodeData GetLogNodeData()
        {
            return logNodeData;
        }

        /**
		 * @brief カスタムログ_コメントを更新
		 */
        private void UpdateUICommentPlayer(UiRTLogNodeData _logNodeData)
        {

            if (_logNodeData.log_node_type != LogNodeType.Comment)
            {
                return;
            }

            if (ui_comment_player.BodyOf != null)
            {
                // Writes only the body, passed through WordChecker.Replace like the main comment
                // body; it returns early for every type except Comment.
                ui_comment_player.BodyOf.text = WordChecker.Replace(_logNodeData.text);
            }
        }

        /// <summary>
        /// Fills the comment layout in order: it resolves the display name, builds the colored
        /// body, sets up text selection per platform, writes the time, and starts with the button
        /// frame closed.
        /// </summary>
        private void UpdateUIComment(UiRTLogNodeData _logNodeData)
        {

            if (_logNodeData.log_node_type != LogNodeType.Comment)
            {
                return;
            }

            if (ui_comment.UserNameText != null)
            {
                // RTLogデータからコメント表示名(仮)を検索
                if (_logNodeData.dat_ != null)
                {
                    // With RTLog data the name comes from RTLogManager. An empty result clears the
                    // name instead of falling back to account_name.
                    string name = RTLogManager.Instance.GetLogCommentName(_logNodeData);
                    if (!string.IsNullOrEmpty(name))
                    {
                        ui_comment.UserNameText = name;
                    }
                    else
                    {
                        ui_comment.UserNameText = "";
                    }
                }
                else
                {
                    ui_comment.UserNameText = _logNodeData.account_name;
                }
            }

            if (ui_comment.BodyOf != null)
            {
                // Falls back to an empty string when no login info is available, in which case a
                // comment counts as the viewer's own only if its character_uuid is empty too.
                string myUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                // TwitterアカウントとUserProfileの表示名が入れ替わる対応
                string textColor = AppConfig.OtherNameTextColor; // 他人の場合の文字色は外部オプション
                if (_logNodeData.character_uuid == myUUID)
                {
                    // For the viewer's own comments, the name in the body comes from their profile
                    // instead of the sent account name.
                    _logNodeData.account_name = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountName ?? "";
                    textColor = AppConfig.SelfNameTextColor;// 自分の場合の文字色は外部オプション
                }
                messageText = WordChecker.Replace(_logNodeData.text);
                // The body is the bracketed name wrapped in a color tag, a space, then the
                // filtered text. For example, account Ann with text hi reads [Ann] hi, with the
                // bracket part colored from AppConfig.
                ui_comment.BodyOf.text = $"<color={textColor}>[{_logNodeData.account_name}]</color> {messageText}";

                var regexText = ui_comment.BodyOf.GetComponent<Hypertext.RegexHypertext>();
                var inputfield = ui_comment.BodyOf.GetComponentInChildren<InputField>();

                if (AppConfig.IsCloudGaming)
                {
                    // CloudGamingでは動作がおかしくなるためテキスト選択機能は非表示
                    inputfield.gameObject.SetActive(false);
                    ui_comment.button_alltextcopy.gameObject.SetActive(false);
                }
                else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
                {
                    // PC時にテキスト選択可能にする
                    // CloudGamingの影響で強制的に16で初期化される
                    if (regexText != null)
                    {
                        regexText.Initialized();
                    }
                    if (inputfield != null)
                    {
                        // The selectable copy carries no color markup, so a selection yields plain
                        // text such as [Ann] hi.
                        inputfield.text = $"[{_logNodeData.account_name}] {messageText}";
                    }
                }
                else
                {
                    // それ以外は非表示
                    inputfield.gameObject.SetActive(false);
                }
            }
            if (ui_comment.time != null)
            {
                // HH:mm gives a 24-hour clock, so a message received at 9:05 pm game time shows
                // 21:05.
                ui_comment.time.text =
                    GameTimeManager.GetDateTimeByUnixTime(_logNodeData.recvGameUnixTime).ToString("HH:mm");
            }
            if (ui_comment.buttonFrame != null)
            {
                // ボタンウィンドウ
                ui_comment.buttonFrame.SetActive(false);
                // Because the frame was just closed, this always picks FrameImage1 and shows
                // ArrowClose. The same three lines in OnClickCommentMessage cover both the open
                // and closed states.
                ui_comment.ColorImage.sprite = !ui_comment.buttonFrame.activeSelf ?
                    ui_comment.FrameImage1.sprite :
                    ui_comment.FrameImage2.sprite;
                ui_comment.ArrowOpen.SetActive(ui_comment.buttonFrame.activeSelf);
                ui_comment.ArrowClose.SetActive(!ui_comment.buttonFrame.activeSelf);
            }
        }

        /**
		 * @brief カスタムログ_チップを更新
		 */
        private void UpdateUITip(UiRTLogNodeData _logNodeData)
        {

            if (_logNodeData.log_node_type != LogNodeType.Tip)
            {
                return;
            }

            if (ui_tip.UserNameText != null)
            {
                // Name and body are copied as sent, without the WordChecker filtering applied to
                // comment text.
                ui_tip.UserNameText.text = _logNodeData.account_name;
            }

            if (ui_tip.BodyOf != null)
            {
                ui_tip.BodyOf.text = _logNodeData.text;
            }
        }

        /**
		 * @brief カスタムログ_イベントを更新
		 */
        private void UpdateUIEvolution(UiRTLogNodeData _logNodeData)
        {

            if (_logNodeData.log_node_type != LogNodeType.Evolution)
            {
                return;
            }

            // Example: text Item A, newline, Item B, newline, more shows Item A and Item B and
            // drops the third line. Text without a newline leaves the second field empty.
            string[] content =
                _logNodeData.text.Split('\n');

            if (ui_evo.FstText != null)
            {
                ui_evo.FstText.text = content.Length >= 1 ? content[0] : string.Empty;
            }
            if (ui_evo.SndText != null)
            {
                ui_evo.SndText.text = content.Length >= 2 ? content[1] : string.Empty;
            }
        }

        /**
		 * @brief カスタムログ_システムを更新
		 */
        private void UpdateUISystem(UiRTLogNodeData _logNodeData)
        {

            if (_logNodeData.log_node_type != LogNodeType.SysLog)
            {
                return;
            }

            if (ui_sys.BodyOf != null)
            {
                // Shown as sent, with no name, color or time.
                ui_sys.BodyOf.text = _logNodeData.text;
            }
        }

        /**
		 * @brief カスタムログ_システムメッセージを更新
		 */
        private void UpdateUISystemMessage(UiRTLogNodeData _logNodeData)
        {

            if (_logNodeData.log_node_type != LogNodeType.Sysmsg)
            {
                return;
            }
            // 挙手ボタンの文言設定
            Localizer TextData = Singleton<ApplicationLanguage>.Instance.Localiz;
            // Both labels are refreshed from the current language every time a system message is
            // filled, whether or not the buttons end up visible.
            loudSpeakerButton.GetComponentInChildren<TextMeshProUGUI>().text = TextData.GetUIText("text_ui_custom_raised_hand_2");
            loudSpeakerButton2.GetComponentInChildren<TextMeshProUGUI>().text = TextData.GetUIText("text_ui_custom_raised_hand_3");

            string myUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            string name = _logNodeData.account_name ?? "";
            string textColor = AppConfig.SelfNameTextColor;   // 自分の場合の文字色は外部オプション
            AnimationEventManager aniManager = SingletonMonoBehaviour<AnimationEventManager>.Instance;

            // Another player's message uses the other-name color and the sent name. The viewer's
            // own message keeps the self color and falls back to their profile name when none was
            // sent.
            if (myUUID != _logNodeData.character_uuid)
            {
                textColor = AppConfig.OtherNameTextColor; // 他人の場合の文字色は外部オプション
            }
            else if (string.IsNullOrEmpty(name))
            {
                name = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountName ?? "";
            }
            // サーバ→名前が設定してある場合は名前非表示なら
            if (!string.IsNullOrEmpty(name) && _logNodeData.dat_ != null && _logNodeData.dat_.nameoffflag)
            {
                // A name hidden by the server flag leaves only the colored empty prefix and a
                // space before the text.
                name = "";
            }

            if (ui_sys.BodyOf != null)
            {
                ui_sysmeg.BodyOf.text = _logNodeData.text;
            }
            // Default layout: colored name, one space, then the text. For non-raised-hand messages
            // with names of 10 or more characters it is rebuilt below.
            ui_sysmeg.BodyOf.text = $"<color={textColor}>{name}</color> {_logNodeData.text}";

            // 名前が10文字以上の場合は本文の先頭3文字の後で改行する
            if (_logNodeData.systemLogtype != SystemLogtype.Behavior)
            {
                // For names of 10 or more characters, a line break is placed after the first 3
                // characters of the body. For example, with body "abcdef" the line becomes "name
                // abc\ndef". A body shorter than 3 characters is left on one line.
                if (name.Length >= 10 && _logNodeData.text != null && _logNodeData.text.Length >= 3)
                {
                    string firstStr = _logNodeData.text.Substring(0, 3);
                    string secondStr = _logNodeData.text.Substring(3);
                    ui_sysmeg.BodyOf.text = $"<color={textColor}>{name}</color> {firstStr}\n{secondStr}";
                }
            }

            // 挙手UIの表示切り替え
            if (_logNodeData.systemLogtype == SystemLogtype.Behavior)
            {
                // Starts with the first button, then scans this character's registered nodes from
                // the end of the list. If any of them already shows its second button, this node
                // hides the first and shows the second as well.
                loudSpeakerButton.SetActive(true);
                List<UiRTLogNode> _logNode = aniManager.raisedHandsLog[_logNodeData.character_uuid];

                for (int i = _logNode.Count - 1; i >= 0; i--)
                {
                    if (_logNode[i].loudSpeakerButton2 && _logNode[i].loudSpeakerButton2.activeSelf)
                    {
                        loudSpeakerButton.SetActive(false);
                        loudSpeakerButton2.SetActive(true);
                        break;
                    }
                }
            }

            if (ui_sysmeg.time != null)
            {
                // Same 24-hour HH:mm format as comment entries, taken from the game receive time.
                ui_sysmeg.time.text =
                    GameTimeManager.GetDateTimeByUnixTime(_logNodeData.recvGameUnixTime).ToString("HH:mm");
            }
        }

        /**
		 * @brief カスタムログ_プライベートボイスチャット
		 */
        private void UpdateUIPrivateVoiceChat(UiRTLogNodeData _logNodeData)
        {
            if (_logNodeData.log_node_type != LogNodeType.PrivateVoiceChat)
            {
                return;
            }

            // json->js
            PrivateVoiceChatLogInfo logInfo = JsonUtility.FromJson<PrivateVoiceChatLogInfo>(_logNodeData.text);

            if (ui_privateVoiceChat.BodyOf != null)
            {
                ui_privateVoiceChat.BodyOf.text = logInfo.msg;
            }

            if (ui_privateVoiceChat.UserNameText != null)
            {
                // When name is empty, the name label's parent is hidden so the whole name area
                // disappears, not just its text.
                if (!string.IsNullOrEmpty(logInfo.name))
                {
                    // UIごと表示を切り替え
                    ui_privateVoiceChat.UserNameText.transform.parent.gameObject.SetActive(true);

                    ui_privateVoiceChat.UserNameText.text = logInfo.name;
                }
                else
                {
                    // UIごと表示を切り替え
                    ui_privateVoiceChat.UserNameText.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        /**
		 * @brief カスタムログ_プロフィール交換申請(送信側)を更新
		 */
        private void UpdateUIProfileTradeSend(UiRTLogNodeData _logNodeData)
        {
            if (_logNodeData.log_node_type != LogNodeType.ProfileTradeSend)
            {
                return;
            }

            // json->js
            NameCardTradeLogInfo logInfo = JsonUtility.FromJson<NameCardTradeLogInfo>(_logNodeData.text);

            if (ui_profileTradeSend.BodyOf != null)
            {
                ui_profileTradeSend.BodyOf.text = logInfo.msg;
            }

            if (ui_profileTradeSend.UserNameText != null)
            {
                if (!string.IsNullOrEmpty(logInfo.to_name))
                {
                    // UIごと表示を切り替え
                    ui_profileTradeSend.UserNameText.transform.parent.gameObject.SetActive(true);

                    ui_profileTradeSend.UserNameText.text = logInfo.to_name;
                }
                else
                {
                    // UIごと表示を切り替え
                    ui_profileTradeSend.UserNameText.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        /**
		 * @brief カスタムログ_プロフィール交換申請(受信側)を更新
		 */
        private void UpdateUIProfileTradeRecv(UiRTLogNodeData _logNodeData)
        {
            if (_logNodeData.log_node_type != LogNodeType.ProfileTradeRecv)
            {
                return;
            }

            float waitTime = PROFILE_TRADE_WAIT_TIME;

            // json->js
            var obj = new NodeData();
            // NodeData wraps the parsed entry for NameCardTradeManager. closeFlag, waittime and
            // the tap action are set before the hand-off at the end of this method.
            obj.NameCardTradeLogInfo = JsonUtility.FromJson<NameCardTradeLogInfo>(_logNodeData.text);

            obj.NameCardTradeLogInfo.closeFlag = false;
            obj.NameCardTradeLogInfo.waittime = waitTime;
            // タップ時に OnClickProfileTradePop() を呼ぶ設定
            obj.NameCardTradeLogInfo.action = () => OnClickProfileTradePop();

            if (ui_profileTradeRecv.BodyOf != null)
            {
                ui_profileTradeRecv.BodyOf.text = obj.NameCardTradeLogInfo.msg;
            }

            if (ui_profileTradeRecv.UserNameText != null)
            {
                if (!string.IsNullOrEmpty(obj.NameCardTradeLogInfo.to_name))
                {
                    // UIごと表示を切り替え
                    ui_profileTradeRecv.UserNameText.transform.parent.gameObject.SetActive(true);

                    ui_profileTradeRecv.UserNameText.text = obj.NameCardTradeLogInfo.to_name;
                }
                else
                {
                    // UIごと表示を切り替え
                    ui_profileTradeRecv.UserNameText.transform.parent.gameObject.SetActive(false);
                }
            }

            if (ui_profileTradeRecv.cover != null)
            {
                ui_profileTradeRecv.cover.SetActive(false);
            }

            if (ui_profileTradeRecv.nodeprofilesmall != null)
            {
                // Lets the small profile image receive raycasts, so taps on it reach the UI event
                // system.
                ui_profileTradeRecv.nodeprofilesmall.raycastTarget = true;
            }

            var obj2 = SingletonMonoBehaviour<NameCardTradeManager>.Instance;
            // Runs after the layout is filled and passes the entry, including the tap callback set
            // above, keyed by its to_uuid.
            obj2.NameCardTradeInstantiate(obj.NameCardTradeLogInfo.to_uuid, obj);
        }

        /**
		 * @brief Raises the enable event
		 */
        void OnEnable()
        {

            // Unity calls this each time the node becomes active, and it passes this node to
            // whichever handler is assigned to enableDelegate_.
            if (enableDelegate_ != null)
            {
                enableDelegate_(this);
            }
        }

        /**
		 * @brief コメントメッセージボタン押下処理
		 */
        public void OnClickCommentMessage()
        {
            // A usage level of zero or less ignores the tap and leaves the button frame as it is.
            if (MainMenu.Instance.PileUp.GetOpenMessageUsageEnabledLevel() <= 0)
            {
                return;
            }

            if (ui_comment.buttonFrame != null)
            {
                // ボタンウィンドウ
                ui_comment.buttonFrame.SetActive(!ui_comment.buttonFrame.activeSelf);
                ui_comment.ColorImage.sprite = !ui_comment.buttonFrame.activeSelf ?
                    ui_comment.FrameImage1.sprite :
                    ui_comment.FrameImage2.sprite;
                ui_comment.ArrowOpen.SetActive(ui_comment.buttonFrame.activeSelf);
                ui_comment.ArrowClose.SetActive(!ui_comment.buttonFrame.activeSelf);

                // Rearranges the buttons for the new frame state; it returns without changes when
                // the frame has just been closed.
                UpdateCommentMessage();

                // ボタン押すと下にスクロール
                MainMenu.Instance.PileUp.SetRequestScrollTargetObject(transform.parent.gameObject);
            }
        }

        public void UpdateCommentMessage()
        {
            // Only arranges buttons while the frame is open. It reads the stored logNodeData, so
            // Initialize must have run first.
            if (ui_comment.buttonFrame != null && ui_comment.buttonFrame.activeSelf)
            {
                // プロフィールボタン押下処理
                string myUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                // On the viewer's own comment only the profile button shows. On others, reply
                // shows when RTLog data exists, request never shows, and profile and report are
                // shown.
                if (logNodeData.character_uuid == myUUID)
                {
                    ui_comment.button_request.gameObject.SetActive(false);
                    ui_comment.button_reply.gameObject.SetActive(false);
                    ui_comment.button_profile.gameObject.SetActive(true);
                    ui_comment.button_report.gameObject.SetActive(false);
                }
                else
                {
                    if (logNodeData.dat_ != null)
                    {
                        SingletonMonoBehaviour<PrivateTextChatManager>.Instance.GetParticipationInfo(logNodeData.character_uuid);
                        ui_comment.button_reply.gameObject.SetActive(true);
                        ui_comment.button_request.gameObject.SetActive(false);
                        // 現在は全員にボタン表示されます
                    }
                    else
                    {
                        ui_comment.button_request.gameObject.SetActive(false);
                        ui_comment.button_reply.gameObject.SetActive(false);
                    }

                    ui_comment.button_profile.gameObject.SetActive(true);
                    ui_comment.button_report.gameObject.SetActive(true);
                }

                // 通報ボタン非表示設定（とりあえずスタッフは局員と支配人へのみにしておく）
                StaffInfo staff = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(myUUID);
                StaffInfo target = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(logNodeData.character_uuid);
                if (target != null)
                {
                    switch (target.gradeId)
                    {
                        case StaffInfo.GradeId.Owner:
                        case StaffInfo.GradeId.Master:
                        case StaffInfo.GradeId.Exhibitor:
                        case StaffInfo.GradeId.Staff:
                            if (staff == null)
                            {
                                ui_comment.button_report.gameObject.SetActive(false);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /**
		 * @brief プライベートボイスチャット botton n 参加ボタンを押した際の挙動
		 */
        public void OnClickPrivateVoiceChatName()
        {
            // The text is parsed again from JSON on each tap. SendApply opens the profile of
            // to_uuid, RecvApply forwards the sender and room details to the voice chat manager,
            // and any other id does nothing.
            PrivateVoiceChatLogInfo logInfo = JsonUtility.FromJson<PrivateVoiceChatLogInfo>(logNodeData.text);

            if (logInfo.id == PrivateVoiceChatLogId.SendApply)
            {
                var popupProfile = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user", false);
                popupProfile.Initialize(
                    logInfo.to_uuid,
                    ProfilePopup.Mode.Normal);
            }
            else if (logInfo.id == PrivateVoiceChatLogId.RecvApply)
            {
                SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.RecvApply(
                    logInfo.from_uuid, logInfo.roomId, logInfo.roomUUID, logInfo.channelId);
            }
        }

        /**
		 * @brief ユーザープロフィールボタン押下
		 */
        public void OnClickUserProfile()
        {
            // Only comment entries that carry a character UUID open a profile.
            if (logNodeData.log_node_type == LogNodeType.Comment &&
                !string.IsNullOrEmpty(logNodeData.character_uuid))
            {
                var popupProfile = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user", false);
                popupProfile.Initialize(
                    logNodeData.character_uuid,
                    ProfilePopup.Mode.Normal);
            }
        }

        /**
		 * @brief プロフィール交換申請受信ログ -> ユーザープロフィールボタン押下
		 */
        public void OnClickProfileTradePopUserProfile()
        {
            // json->js
            NameCardTradeLogInfo logInfo = JsonUtility.FromJson<NameCardTradeLogInfo>(logNodeData.text);

            // Needs a parsed entry with a non-empty to_uuid; otherwise no popup opens.
            if (logInfo != null && !string.IsNullOrEmpty(logInfo.to_uuid))
            {
                var popupProfile = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user", false);
                popupProfile.Initialize(
                    logInfo.to_uuid,
                    ProfilePopup.Mode.Normal);
            }
        }

        /**
		 * @brief プロフィール交換申請のログ(受信)をタップした際の挙動
		 */
        public void OnClickProfileTradePop()
        {
            // json->js
            NameCardTradeLogInfo logInfo = JsonUtility.FromJson<NameCardTradeLogInfo>(logNodeData.text);

            var obj = SingletonMonoBehaviour<NameCardTradeManager>.Instance;
            // Reached through the tap action set in UpdateUIProfileTradeRecv. The received layout
            // group is passed along with the parsed entry, and an empty string stands in when the
            // name is missing.
            obj.ProfileTradePop(logInfo, logInfo?.to_name ?? "", ui_profileTradeRecv);
        }

        /**
		 * @brief メッセージリクエストボタン押下
		 */
        public void OnClickMessageRequest()
        {
            // マルチポップアップ機能で開く
            var popupProfile = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user", true);

            // DirectRequestPrivateTextChat opens the profile for a text chat request, unlike the
            // Normal mode used by the other profile buttons here.
            popupProfile.Initialize(
                logNodeData.character_uuid,
                ProfilePopup.Mode.DirectRequestPrivateTextChat);                     // プロフィール利用用途
        }

        /**
		 * @brief メッセージ返信ボタン押下
		 */
        public void OnClickMessageRepy()
        {
            // 自分のキーを取得
            string myUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            // 申請を出す
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar
                .RpcSend_PrivateTextChat_Request(myUUID, logNodeData.character_uuid);

            // プライベートチャットログだけを表示する処理
            UiPileupTab privateTab = null;
            UiPileupTab privateListTab = null;
            PileupTabMenu menu = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.None).GetComponent<PileupTabMenu>();
            // If several tabs share a flag, the last one found is the one used.
            foreach (UiPileupTab tab in menu.pileupTabs)
            {
                if (tab.pileupTabFlag == PileupTabFlag.Private)
                {
                    privateTab = tab;
                }
                else if (tab.pileupTabFlag == PileupTabFlag.PrivateUserList)
                {
                    privateListTab = tab;
                }
            }
            if (privateTab != null && privateListTab != null)
            {
                // ① 対象のプレイヤーのユーザーUUIDと名前を設定
                SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.SetUserUUID(logNodeData.character_uuid, logNodeData.account_name);
                // ② プライベートチャットのタブを押した感じになる処理を挟む
                menu.OnPressTab(privateTab, privateListTab);
            }
        }

        /**
		 * @brief 通報ボタン押下
		 */
        public void OnClickReport()
        {
            // 切断などで nullになる可能性がある
            if (ui_comment.UserNameText != null &&
                ui_comment.BodyOf != null &&
                !string.IsNullOrEmpty(logNodeData.msg_uuid))
            {
                // マルチポップアップ機能で開く
                var popupReport = PopupManager.Instance.OpenPopup<ReportTextEdit>("Prefab/Menu/PopUp/Report", true);
                // The transform two levels above the comment layout is passed to the popup,
                // together with the resolved name and the full body text including the name
                // prefix.
                popupReport.Initialize(
                    ReportTextEdit.ReportType.Chat,
                    logNodeData.character_uuid, // コメント者AccountUUID
                    logNodeData.msg_uuid,       // コメントしたメッセージUUID
                    ui_comment.NodeParent.parent.parent,
                    ui_comment.UserNameText,
                    ui_comment.BodyOf.text);
            }
        }

        /**
		 * @brief テキスト全選択&コピー押下
		 */
        public void OnClickAllTextCopy()
        {
            if(messageText != null)
            {
                // Copies only the filtered message without the name prefix, then shows a toast
                // with 1f as its duration argument.
                GUIUtility.systemCopyBuffer = messageText;
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show("メッセージテキストをコピーしました", 1f);
            }
        }
    }
}

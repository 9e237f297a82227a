/*
 * Runs a chat input panel. Awake wires its buttons and text field, and the user can pick a world,
 * guild or personal channel. On send, the text passes flood limits, connection, length, command
 * and mail-address checks before a JSON message goes to IWClient. OnSend picks a private or normal
 * recipient, SendChatMessage validates the text and handles moderator slash commands in the ticket
 * flow, SendChatShowText filters and tags the JSON, and SendChat dispatches it, counts the send
 * and clears the field. Update decays the flood counters and holds a MoveController
 * control-stacker key while the field has focus. SendPrivateTextChat and SystemMessage push text
 * through the same pipeline.
 */
using Delta.Avatar;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.World;
using IwSdk.Common.Constant;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// A scene component. Its serialized references are assigned in the inspector, and most of them
    /// are null-checked before use, so the panel can run with some buttons missing.
    /// </summary>
    public class NodeTextChatInput : NodeBase
    {
        /// <summary>
        /// SendChatShowText turns these names into the command prefixes "/all ", "/eventall " and
        /// "/areamove " by swapping each underscore for a space. Non-moderators are refused any
        /// message that starts with one of them.
        /// </summary>
        enum COMMAND
        {
            all_,
            eventall_,
            areamove_
        }

        // ---------------------------------------------------
        // 変数
        // ---------------------------------------------------
        [System.Serializable]
        public class TCInputUIRef {
            /// <summary>
            /// Awake hooks this field to ValidateInput and fills its placeholder, which is cast to
            /// Text.
            /// </summary>
            public InputField ifMessage = null;     // チャット入力欄
            public UiColliderBase btnClose = null;  // 閉じるボタン
            public UiColliderBase btnLog = null;    // ログ表示ボタン
            public UiColliderBase btnSend = null;   // チャット送信ボタン
            public UiColliderBase btnAddress = null; // チャット送信先ボタン
            public Image addressIcon = null; // チャット送信先アイコン
        }
        [UnityEngine.SerializeField]
        TCInputUIRef textChatInput = null;
        /// <summary>フレーバー用チャットバルーン</summary>
        public bool withChatBox = false;

        /// <summary>行動制限関係</summary>
        // 連続チャットで送信した回数
        uint inputCount = 0;
        // 連続送信回数
        int continuousNum = 0;
        // 連続送信回数の上限
        private const int TC_SAME_CONTINUOUS_MAX = 5;
        /// <summary>
        /// Starts at the same value as the same-text cap, and SetTextChatContinuousRate can change
        /// it. IsRestriction blocks once continuousNum reaches it.
        /// </summary>
        private int tc_Continuous_Max = TC_SAME_CONTINUOUS_MAX;
        // 連続送信回数をクリアする間隔
        float continuousTimer = 0;
        /// <summary>
        /// Length in seconds of the window in Update that clears continuousNum. It defaults to 3,
        /// so by default five sends within about three seconds of the first one block the next.
        /// </summary>
        private float tc_Continuous_Time = 3;
        /// <summary>
        /// Lets callers tune the general flood window and cap. It does not touch the same-text
        /// limit, which stays fixed at TC_SAME_CONTINUOUS_MAX sends and TC_SAME_CONTINUOUS_TIME
        /// seconds.
        /// </summary>
        public void SetTextChatContinuousRate(float time = 3f, int count = TC_SAME_CONTINUOUS_MAX)
        {
            tc_Continuous_Time = time;
            tc_Continuous_Max = count;
        }
        /// <summary>
        /// Update clears the same-text counter and the remembered text once the same-text timer
        /// reaches this many seconds, counted from the first counted repeat.
        /// </summary>
        private const float TC_SAME_CONTINUOUS_TIME = 10f;
        // 同じ文での連続送信回数
        int sameContinuousNum = 0;
        // 同じ文での連続送信をクリアする間隔
        float sameContinuousTimer = 0;
        // 過去と同じ文
        string sameOldChatText = "";

        // 行動制限時間
        private const float TC_RESTRICTIONTIME = 30f;
        // 行動制限フラグ
        bool isRestriction = false;

        // 文字数制限
        private const int TC_CHARACTER_LIMIT_LIVE = 100;
        private const int TC_CHARACTER_LIMIT_TALK = 100;

        // 書き込みフラグ
        bool writing = false;

        // 送信先ユーザーID
        ulong? userId = null;
        // 未接続フラグ
        bool _isNotConect = false;
        // チャットタイプ
        // The world channel until OpenTextChatInput sets one: the main menu's chat box is never opened with a type,
        // and a personal type with no user id set cannot be sent (SendChat whispers to userId).
        ClientReceiver.ChannelType textChatType = ClientReceiver.ChannelType.C_WORLD;
        // 閉じる時のアクション
        System.Action closeAction = null;

        /// <summary>
        /// The visible panel that is shown and hidden. Update only manages the control-stacker key
        /// while this object is active, or when none is assigned.
        /// </summary>
        [SerializeField]
        GameObject viewObject = null;
        /// <summary>入力UIオブジェクト</summary>
        public GameObject ViewObject
        {
            get { return viewObject; }
        }

        /// <summary>
        /// Clicking this only hides the recipient name plate, which is the parent of toNameText.
        /// With the plate hidden, OnSend falls back to a normal send.
        /// </summary>
        [Header("宛名解除ボタン")]
        [SerializeField]
        private UiColliderNode toClose;
        [Header("返信先名前入力個所Text")]
        public Text toNameText;

        /// <summary>入力タイプ選択UI</summary>
        [SerializeField]
        NodeTextChat.TCInputTypeSwitch[] typeSwitch = null;
        /// <summary>タイプ切り替え時に呼び出されるアクション</summary>
        public System.Action<ClientReceiver.ChannelType> ChangeInputTypeNode { get; set; }

        public bool setNotConect
        {
            set { _isNotConect = value; }
        }

        /// <summary>
        /// Recipient used by OnSend when the name plate is visible. It is embedded in the message,
        /// and the channel still comes from textChatType.
        /// </summary>
        [Header("返信先UUID")]
        public string toUUID = "";

        /// <summary>
        /// Speech balloon for the local player's own messages. Update hides it when its showTimer
        /// runs out, unless _otherFlag is set.
        /// </summary>
        [Header("自分のテキストチャットの吹き出し")]
        [SerializeField]
        private TextChatText _localLog = null;

        // ---------------------------------------------------
        // 初期化
        // ---------------------------------------------------
        private void Awake()
        {
            // UIColliderの設定
            if (textChatInput != null)
            {
                // Each button is initialized before its ButtonAction is assigned, and each is
                // optional.
                if (textChatInput.btnClose != null)
                {
                    textChatInput.btnClose.Initialize();
                    textChatInput.btnClose.ButtonAction = OnClose;
                }

                if (textChatInput.btnSend != null)
                {
                    textChatInput.btnSend.Initialize();
                    textChatInput.btnSend.ButtonAction = OnSend;
                }

                if (textChatInput.btnAddress != null)
                {
                    textChatInput.btnAddress.Initialize();
                    textChatInput.btnAddress.ButtonAction = OnAddress;
                }

                if (textChatInput.btnLog != null)
                {
                    textChatInput.btnLog.Initialize();
                    textChatInput.btnLog.ButtonAction = OnLog;
                }

                if (textChatInput.ifMessage != null)
                {
                    // Every typed character passes through ValidateInput before Unity inserts it.
                    // OnDestroy removes this handler again.
                    textChatInput.ifMessage.onValidateInput += ValidateInput;
                    Text placeholder_text = (Text)textChatInput.ifMessage.placeholder;
                    if (placeholder_text != null)
                    {
                        // The placeholder text is localized by key, so it tracks the application
                        // language as of Awake.
                        placeholder_text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_7_1");
                    }
                }
                if (toClose != null)
                {
                    toClose.ButtonAction = ToChatClose;
                }
                // The null-conditional chain tolerates a missing Text or parent. The name plate
                // starts hidden, so the first send is a normal one.
                if (toNameText?.transform?.parent?.gameObject != null)
                {
                    toNameText.transform.parent.gameObject.SetActive(false);
                }
            }

            // The panel starts hidden until OpenTextChatInput shows it.
            if (ViewObject != null)
            {
                ViewObject.SetActive(false);
            }
        }

        void Update()
        {
            // Only counts down while the balloon is shown for the local player. When showTimer
            // reaches zero or below, HideText is called once, on the assumption that it clears
            // showFlag.
            if(_localLog != null && _localLog.showFlag && !_localLog._otherFlag)
            {
                _localLog.showTimer -= Time.deltaTime;
                if(_localLog.showTimer <= 0)
                {
                    _localLog.HideText();
                }
            }

            // 行動制限判定
            if (!isRestriction && inputCount > 0)
            {
                // カウンターを加算して、一定時間チャット入力がなければ数をリセットする
                if (continuousNum > 0)
                {
                    // The timer keeps counting from when continuousNum first became non-zero;
                    // sends do not reset it. With the defaults, sends at 0s, 1s and 2s build
                    // continuousNum to 3, and at 3s both the count and the timer drop back to 0.
                    continuousTimer += Time.deltaTime;
                    if (continuousTimer >= tc_Continuous_Time)
                    {
                        continuousNum = 0;
                        continuousTimer = 0;
                    }
                }

                // カウンターを加算して、一定時間チャット入力がなければ数と過去の文をリセットする
                if (sameContinuousNum > 0)
                {
                    // Works the same way for repeated text, but over 10 seconds. When the window
                    // ends, sameOldChatText is also forgotten, so the next message becomes the new
                    // reference text.
                    sameContinuousTimer += Time.deltaTime;
                    if (sameContinuousTimer >= TC_SAME_CONTINUOUS_TIME)
                    {
                        sameContinuousTimer = 0;
                        sameContinuousNum = 0;
                        sameOldChatText = "";
                    }
                }
            }
            // This block runs while the panel is visible, or when no panel object is assigned.
            if (viewObject == null || (viewObject != null && viewObject.activeSelf))
            {
                InputField input_field = textChatInput?.ifMessage;
                if (input_field != null && gameObject.activeSelf)
                {
                    // The key "NodeTextChatInput" is added while the field has focus and removed
                    // otherwise, every frame. CloseTextChatInputAsync removes the same key, so
                    // closing mid-typing does not leave it registered.
                    if (!input_field.isFocused)
                    {
                        MoveController.Instance.EnableControlStacker.Remove("NodeTextChatInput");
                    }
                    else
                    {
                        MoveController.Instance.EnableControlStacker.Add("NodeTextChatInput");
                    }
                }
            }
        }

        // ---------------------------------------------------
        // イベント
        // ---------------------------------------------------
        private void OnDestroy()
        {
            // Mirrors the subscription made in Awake so the InputField holds no handler into a
            // destroyed component.
            if (textChatInput?.ifMessage != null)
            {
                textChatInput.ifMessage.onValidateInput -= ValidateInput;
            }
        }

        /// <summary>
        /// 入力文字チェックイベント
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        /// <param name="addedChar"></param>
        /// <returns></returns>
        private char ValidateInput(string text, int index, char addedChar)
        {
            // Unity's InputField drops a character when this returns '\0', so any character
            // WordChecker.IsDisplayable rejects is never inserted.
            return (WordChecker.IsDisplayable(addedChar)) ? addedChar : '\0';
        }

        /// <summary>
        /// TEXT CHAT入力ウィンドウを開く。
        /// </summary>
        public void OpenTextChatInput(ClientReceiver.ChannelType _type, ulong? _id = null, System.Action _closeAction = null)
        {
            // The enum's integer value indexes typeSwitch. If the array is shorter than that, the
            // switch buttons are left as they were, but the type is still stored.
            int set_type = (int)_type;
            if (typeSwitch != null && typeSwitch.Length > set_type)
            {
                // 切り替えUI初期化
                for (int i = 0; i < typeSwitch.Length; ++i)
                {
                    // Every switch button is hidden first, then only the one for the chosen
                    // channel is shown.
                    typeSwitch[i].btn?.SetActive(false);
                }
                typeSwitch[set_type].btn?.SetActive(true);
            };
            // A null _id leaves userId empty. SendChat then refuses a personal-channel send with a
            // warning, and SendChatShowText only passes userId on for the personal type.
            userId = _id;
            textChatType = _type;
            // Replaces any earlier callback. OnClose runs it before the panel closes, but
            // CloseTextChatInput called directly does not.
            closeAction = _closeAction;
            // Reopening an already visible panel only updates type, recipient and callback. It
            // does not replay activation.
            if (!viewObject.activeSelf)
            {
                viewObject.SetActive(true);
            }
        }

        /// <summary>
        /// The name plate is hidden at once; the field clearing, close animation and deactivation
        /// happen in the coroutine over the following frames.
        /// </summary>
        public void CloseTextChatInput()
        {
            if (toNameText?.transform?.parent?.gameObject != null)
            {
                toNameText.transform.parent.gameObject.SetActive(false);
            }
            StartCoroutine(CloseTextChatInputAsync());
        }
        /// <summary>
        /// Hides the recipient name plate only. The panel stays open, and later sends become normal
        /// ones.
        /// </summary>
        public void ToChatClose(UiColliderBase uicol)
        {
            if (toNameText?.transform?.parent?.gameObject != null)
            {
                toNameText.transform.parent.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Clears the input field immediately, before any animation, so pending text is lost even
        /// if the panel stays visible for a few frames.
        /// </summary>
        IEnumerator CloseTextChatInputAsync()
        {
            if (textChatInput != null && textChatInput.ifMessage != null)
            {
                textChatInput.ifMessage.text = string.Empty;
            }
			
            // If the panel is already hidden, no animation is played, but the control key is still
            // removed below.
            if (viewObject.activeSelf)
            {
                Animator animator = viewObject.GetComponent<Animator>();
                if (animator != null)
                {
                    // The loop yields a frame at a time until layer 0 reports a normalizedTime of
                    // 1 or more, which means the "TextChat_Close" state has played through once.
                    // Only then is the panel deactivated.
                    animator.Play("TextChat_Close");
                    // 閉じるアニメーション終了を待つ
                    do
                    {
                        yield return null;
                    } while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
                }

                viewObject.SetActive(false);
            }
            // スマホ操作こそま表示非表示を切り替える
            MoveController.Instance.EnableControlStacker.Remove("NodeTextChatInput");

            yield return null;
        }

        /// <summary>
        /// The caller's close callback runs first, then the shared close path, which clears the
        /// field and animates the panel out.
        /// </summary>
        public void OnClose(UiColliderBase uicol)
        {
            if (closeAction != null)
            {
                closeAction();
            }
            CloseTextChatInput();
        }

        /// <summary>
        /// Entry point for the send button. It checks the flood limits, then picks a private or
        /// normal send; all other validation happens in SendChatMessage.
        /// </summary>
        public void OnSend(UiColliderBase uicol)
        {
            if (textChatInput == null || textChatInput.ifMessage == null)
            {
                Debug.Log("Not found chat input field.");
                return;
            }

            // 連投中は送信できなくする
            if (writing) return;

            // The first blocked attempt starts the 30-second RestrictionTime coroutine and sets
            // isRestriction. Later attempts see the flag and only show the error, so only one
            // coroutine runs at a time.
            if (IsRestriction())
            {
                NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.Restriction, "");
				if (!isRestriction)
				{
					// 行動制限時間処理開始し、制限中フラグをたてる
					StartCoroutine(RestrictionTime());
					isRestriction = true;
				}
               return;
            }
            // In chat-box mode, the private target is the UUID held by UiRTDirectTextChatLog when
            // the ChatLog pile-up menu's current tab is flagged Private. Otherwise every message
            // is a normal send.
            string l_chatMessage = textChatInput.ifMessage.text;
            //宛先からサブチャットログを探し、処理変更
            if (withChatBox)
            {
                // GetPileupTabMenu may return null, and currentTab is checked too, so a missing
                // menu or tab gives a normal send.
                PileupTabMenu selectMenu = 
                    MainMenu.Instance.PileUp.GetPileupTabMenu(PileUpArea.Type.ChatLog, PileUpArea.SubType.None);
                if (selectMenu != null && selectMenu.currentTab != null && selectMenu.currentTab.pileupTabFlag == PileupTabFlag.Private)
                {
                    //Privateチャット
                    SendChatMessage(l_chatMessage, UiRTDirectTextChatLog.Instance.userUUID);
                }
                else
                {
                    //通常送信
                    SendChatMessage(l_chatMessage);
                }
            }
            else
            {
                // Outside chat-box mode, a visible name plate means a private send to toUUID
                // carrying the shown name. The name falls back to "" when the Text is missing.
                if (toNameText?.transform?.parent?.gameObject?.activeInHierarchy == true)
                {
                    //Privateチャット
                    SendChatMessage(l_chatMessage, toUUID, toNameText?.text??"");
                }
                else
                {
                    //通常送信
                    SendChatMessage(l_chatMessage);
                }
            }
        }

        /// <summary>
        /// ChangeInputTypeNode receives the type in effect before the switch. The cycle is PERSONAL
        /// to GUILD to WORLD, and WORLD or any other type stays unchanged, so repeated presses end
        /// on WORLD.
        /// </summary>
        public void OnAddress(UiColliderBase uicol)
        {
            Debug.Log(textChatType);
            ChangeInputTypeNode?.Invoke(textChatType);
            if (textChatType == ClientReceiver.ChannelType.C_PERSONAL)
            {
                textChatType = ClientReceiver.ChannelType.C_GUILD;
            }
            else if (textChatType == ClientReceiver.ChannelType.C_GUILD)
            {
                textChatType = ClientReceiver.ChannelType.C_WORLD;
            }
            Debug.Log(textChatType);
            // Refreshes the switch buttons in the same way as OpenTextChatInput, so only the new
            // type's button is visible.
            int set_type = (int)textChatType;
            if (typeSwitch != null && typeSwitch.Length > set_type)
            {
                // 切り替えUI初期化
                for (int i = 0; i < typeSwitch.Length; ++i)
                {
                    typeSwitch[i].btn?.SetActive(false);
                }
                typeSwitch[set_type].btn?.SetActive(true);
            };
        }

        public void OnLog(UiColliderBase uicol)
        {
        }

        /// <summary>
        /// テキストの入力回数にカウントを加算する
        /// </summary>
        /// <param name="text">subject</param>
        void AddInputCount(string text)
        {
            // Clears the in-flight flag set by SendChat. This runs right after dispatch, in the
            // same call.
            writing = false;

            // 入力回数
            inputCount++;
            // 連続送信カウンター増加
            continuousNum++;

            // 前と同じ文が送信されていたら行動制限カウンターを増やす
            if (text.Equals(sameOldChatText))
            {
                // 文字回数カウンター増加
                sameContinuousNum++;
            }
            else
            {
                // 文字回数カウンター増加
                if (string.IsNullOrEmpty(sameOldChatText))
                {
                    sameOldChatText = text;
                    sameContinuousNum++;
                }
            }
        }

        /// <summary>
        /// Checked by OnSend before each send. It is true while the restriction is active, when
        /// general sends in the current window reach tc_Continuous_Max, or when identical sends
        /// reach TC_SAME_CONTINUOUS_MAX (5).
        /// </summary>
        bool IsRestriction()
        {
            if (isRestriction) return true;

            // ３秒に５回文字を変えて送信しないかを判定する
            if (continuousNum >= tc_Continuous_Max) return true;

            // もし同じ文字を数回送信していたらはじく
            if (sameContinuousNum >= TC_SAME_CONTINUOUS_MAX) return true;

            return false;
        }

        /// <summary>
        /// 行動制限を実行する時間
        /// </summary>
        IEnumerator RestrictionTime()
        {
            // Update does not decay the counters while isRestriction is set, so after the
            // 30-second wait every counter, timer and the remembered text is cleared here in one
            // place.
            yield return new WaitForSeconds(TC_RESTRICTIONTIME);
            // 制限時間が終わったら、各種カウンターをリセットする
            isRestriction = false;
            inputCount = 0;
            continuousNum = 0;
            continuousTimer = 0;
            sameContinuousTimer = 0;
            sameContinuousNum = 0;
            sameOldChatText = "";
        }

        /// <summary>
        /// 文字チェック
        /// </summary>
        /// <param name="_str">チェック対象になる文字列</param>
        private bool CheckCharactersLimit(string _str)
        {
            // Compares the string's Length, which counts UTF-16 code units, against the 100 limit,
            // so a 100-character message passes and a 101-character one is rejected.
            return (_str.Length <= TC_CHARACTER_LIMIT_LIVE) ? true : false;
        }

        /// <summary>
        /// Normalizes a bare command. If removing every occurrence of one listed command leaves an
        /// empty string, the message becomes that command plus a trailing space, so later
        /// StartsWith("/all ") style checks match. "/all" becomes "/all ", "/all notoast" becomes
        /// "/all notoast ", and any other text is returned unchanged.
        /// </summary>
        string CommandMessageCheck(string _msg)
        {
            string commandMsg = _msg;
            if (string.IsNullOrEmpty(commandMsg))
            {
                return _msg;
            }
            string[] commands = { "/all", "/eventall", "/all notoast", "/eventall notoast" };
            for (int i = 0; i < commands.Length; ++i)
            {
                // The entries are tried in array order. "/eventall" survives the "/all" removal as
                // "/event", so it only matches its own entry.
                string temp_str = commandMsg.Replace(commands[i], "");
                if (string.IsNullOrEmpty(temp_str))
                {
                    commandMsg = commands[i] + " ";
                    break;
                }
            }

            return commandMsg;
        }

        //メールアドレスかどうかを判定するメソッド
        bool IsMailAddress(string input)
        {
            //入力されていなければ、falseを返して終了
            if (string.IsNullOrEmpty(input))
            {
                // Null or empty input is never treated as an address.
                return false;
            }

            //正規表現で@ドメイン以上をマッチさせて結果を返す
            return Regex.IsMatch(
                input,
                @"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,4}$",
                RegexOptions.IgnoreCase);
        }

        //メンバーリストにUUIDユーザーが見つかるかの処理
        bool GetUUIDUserActive(string tgtouuid)
        {
            // Looks for an avatar among the children of OtherAvatarManager's OtherList whose
            // MunObjSync CharacterID equals the UUID. It returns false for an empty UUID.
            Transform otherListTransform = OtherAvatarManager.Instance.OtherList.transform;
            if (otherListTransform != null && !string.IsNullOrEmpty(tgtouuid))
            {
                bool flag = false;
                foreach (Transform child in otherListTransform)
                {
                    if(child.GetComponent<MunObjSync>().CharacterID == tgtouuid)
                    {
                        flag = true;
                        break;
                    }
                }
                return flag;
            }

            return false;
        }

        /// <summary>
        /// Scans the event ticket's area list by name without stopping at the first hit, so the
        /// last matching entry is returned. It returns null when the manager, ticket, list or match
        /// is absent.
        /// </summary>
        public static EventAreaInfo GetEventAreaInfo(string tgareaname)
        {
            EventAreaInfo[] areainfos = UserInfoManager.Instance?.eventTicketInfo?.eventAreaInfos;
            EventAreaInfo[] array = areainfos;
            EventAreaInfo eventAreaInfo = null;
            if (array != null)
            {
                for (int j = 0; j < array.Length; j++)
                {
                    if (array[j].name == tgareaname)
                    {
                        EventAreaInfo obj = array[j];
                        if (obj == null)
                        {
                            obj = null;
                        }
                        eventAreaInfo = obj;
                    }
                }
            }
            return eventAreaInfo;
        }

        /// <summary>
        /// 文章送信
        /// </summary>
        /// <param name="_msg">送信文字列</param>
        void SendChatMessage(string _msg, string touuid = "", string toname = "", bool isSystemMessage = false, UiRTLogNode.SystemLogtype systemLogtype = UiRTLogNode.SystemLogtype.None)
        {
            // Cleared only by a successful moderator /areamove. It is then passed to
            // SendChatShowText as localchatactive, which suppresses the local balloon.
            bool camflag = true;
            // ネット未接続か判定
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.NetworkError, _msg);
                _isNotConect = true;
                return;
            }
            else
            {
                if (_isNotConect)
                {
                    NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.NawConecting, _msg);
                    return;
                }
            }
			#region ネットワーク接続は成功した処理
            // 文字が空だったら処理しない
            if (_msg != string.Empty)
            {
                // 文字数制限のチェック
                if (CheckCharactersLimit(_msg))
                {
                    // 無効なURL文字列を置き換えた文字列に変換する
                    _msg = WordChecker.ReplaceUnavailableURL(_msg, WordChecker.REPLACEMENT_STRING);

                    // The account name falls back to "" when the profile is missing, but the
                    // character UUID is read without null checks.
                    string my_name = UserInfoManager.Instance?.myProfileData?.accountName ?? "";
                    string my_guid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;

                    // The message id is the string hash of "<character uuid>-<game unix time>",
                    // formatted as decimal text.
                    string id = string.Format("{0}-{1}", my_guid,
                        GameTimeManager.Instance.GetGameUnixTime()).GetHashCode().ToString();
                    // Bare commands gain their trailing space before the message object is built,
                    // so the JSON and the command checks below see the same text.
                    _msg = CommandMessageCheck(_msg);
                    IWClient.TextChatMessage textChatMessage = new IWClient.TextChatMessage(
                        id,
                        _msg,
                        touuid,
                        my_guid,
                        toname,
                        my_name,
                        isSystemMessage,
                        systemLogtype);
                    // The JSON is built before any command handling. Later edits to
                    // textChatMessage.text only change the local balloon, not what is sent.
                    string json = JsonUtility.ToJson(textChatMessage);

                    // 文字列を送る前にこちらの処理・各NodeTextChatInput
                    byte isSendAllParallelWorld = 0;
                    bool eventallflag = false;
                    // 許可制チケットの場合
                    if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                    {
                        IW_AuthorityType authorityType = UserInfoManager.Instance?.userRoomAuthority ?? IW_AuthorityType.GENERAL;
                        EventTicketInfo eventticketinfo = UserInfoManager.Instance?.eventTicketInfo;
                        // 並行移動
                        if (_msg.StartsWith("/parallelmove ") && authorityType == IW_AuthorityType.MODERATOR)
                        {
                            if (!RoomInfoManager.Instance._nowEventAreaInfo.isParallel)
                            {
                                ((PopupCommonOk)PopupManager.Instance.OpenPopup(
                            "Prefab/Menu/_Main/PopupCommon_ok", false)).Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_1_1"));
                                return;
                            }
                            string[] parallelusers = RoomInfoManager.Instance?.roomInfo?.parallelCharacters;

                            foreach (var parallelclient in parallelusers)
                            {
                                if (parallelclient == my_guid)
                                {
                                    ((PopupCommonOk)PopupManager.Instance.OpenPopup(
                                    "Prefab/Menu/_Main/PopupCommon_ok", false)).Initialize(
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_2_1"));
                                    return;
                                }
                            }

                            // The prefix is removed everywhere it occurs and the rest must parse
                            // as an int. "/parallelmove 3" gives 3, while "/parallelmove x" or
                            // "-1" is rejected.
                            string movingid = _msg.Replace("/parallelmove ", "");
                            int number = 0;
                            bool result = int.TryParse(movingid, out number);
                            if (number < 0)
                            {
                                result = false;
                            }
                            if (!result)
                            {
                                ((PopupCommonOk)PopupManager.Instance.OpenPopup(
                            "Prefab/Menu/_Main/PopupCommon_ok", false)).Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_3_1"));
                                return;
                            }
                            // The target id and move flag go into RoomInfoManager first. Then an
                            // AreaDetail popup, scaled to zero so it stays invisible, is
                            // initialized for the current area and channel and told to GoWorld.
                            RoomInfoManager.Instance.nextParallelID = number;
                            RoomInfoManager.Instance.parallelAreaMoveFlag = true;
                            EventAreaInfo temparea = RoomInfoManager.Instance._nowEventAreaInfo;

                            AreaDetail arearoomdata = (AreaDetail)PopupManager.Instance.OpenPopup(
                                "Prefab/Menu/PopUp/AreaDetail", false);
                            arearoomdata.transform.localScale = Vector3.zero;
                            arearoomdata.isFocusClose = true;
                            arearoomdata.InitializeEventAreaInfo(temparea, null, number, null, null);
                            arearoomdata.GoWorld();

                            return;
                            
                        }
                        //別チャンネルに移動
                        if (touuid != "" && RoomInfoManager.Instance._nowEventAreaInfo.isParallel)
                        {
                            string[] parallelusers = RoomInfoManager.Instance?.roomInfo?.parallelCharacters;
                            if (parallelusers != null)
                            {
                                foreach (var parallelclient in parallelusers)
                                {
                                    if (touuid == parallelclient)
                                    {
                                        isSendAllParallelWorld = 1;
                                        break;
                                    }
                                }
                            }
                        }

                        // 指定ユーザーへのエリア移動チケット
                        if (touuid != "" && _msg.StartsWith("/areamove")  && authorityType == IW_AuthorityType.MODERATOR)
                        {
                            // 可視範囲内にユーザーがいなかった場合失敗させる
                            Transform otherListTransform = OtherAvatarManager.Instance.OtherList.transform;
                            if (otherListTransform != null)
                            {
                                bool flag = false;
                                foreach (Transform child in otherListTransform)
                                {
                                    if (child.GetComponent<MunObjSync>().CharacterID == touuid)
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                                if (!flag)
                                {
                                    ((PopupCommonOk)PopupManager.Instance.OpenPopup(
                            "Prefab/Menu/_Main/PopupCommon_ok", false)).Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_4_1"));
                                    return;
                                }
                            }
                            // Takes the first word after the command, skipping one leading space.
                            // "/areamove abc def" leaves " abc def" and yields "abc".
                            string areamovestr = _msg.Replace("/areamove", "");
                            string areamovestrwork = "";
                            for (int amc=0; amc < areamovestr.Length; amc++)
                            {
                                string amcstring = areamovestr.Substring(amc, 1);
                                if(amcstring == " ")
                                {
                                    if (amc == 0)
                                    {
                                        continue;
                                    }
                                    break;
                                }
                                areamovestrwork += amcstring;
                            }
							
							if(eventticketinfo == null)
							{
								((PopupCommonOk)PopupManager.Instance.OpenPopup(
								"Prefab/Menu/_Main/PopupCommon_ok", false)).Initialize(
								Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
								Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_5_1"));
								return;
							}

                            bool isFindArea = false;
                            for (int areainfolength = 0; areainfolength < eventticketinfo.eventAreaInfos.Length; areainfolength++)
                            {
                                string tailstring = eventticketinfo.eventAreaInfos[areainfolength]?.roomUuid ?? "";
                                if (areamovestrwork == tailstring)
                                {
                                    isFindArea = true;
                                    break;
                                }
                            }
                            if (!isFindArea)
                            {
                                ((PopupCommonOk)PopupManager.Instance.OpenPopup(
                            "Prefab/Menu/_Main/PopupCommon_ok", false)).Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_6_1"));
                                return;
                            }

                            // A successful /areamove is sent to every parallel world and shows no
                            // local balloon. It also skips the mail-address check in
                            // SendChatShowText.
                            camflag = false;
                            isSendAllParallelWorld = 1;
                        }
                        // 全体メッセージチケット
                        if (_msg.StartsWith("/all ") || _msg.StartsWith("/all notoast"))
                        {
                            if (authorityType == IW_AuthorityType.MODERATOR)
                            {
                                isSendAllParallelWorld = 1;
                                SendAttentionSet(_msg);
                            }
                        }
                        // イベントメッセージチケット(Localoff)
                        if (_msg.StartsWith("/eventall ") || _msg.StartsWith("/eventall notoast"))
                        {
                            if (authorityType == IW_AuthorityType.MODERATOR)
                            {
                                eventallflag = true;
                                SendAttentionSet(_msg);
                            }
                        }
                    }
                    // 後処理
                    SendChatShowText(_msg, isSystemMessage, textChatMessage, json, isSendAllParallelWorld, eventallflag, camflag);
                }
                else
                {
                    // Over-long text is reported with the text itself and is neither sent nor
                    // counted toward the flood limits.
                    NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.CharactersLimit, _msg);
                    return; // 文字数制限を超えたので送信しない
                }
            }
            else
            {
                NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.EmptyMessage, _msg);
                return; // _msgが空文字列なので送信しない
            }
			#endregion ネットワーク接続は成功した処理
        }

        private void SendAttentionSet(string message)
        {
            // Posts the message with the current room's event id and room id as a JSON request to
            // "/attention/set". The response is not handled here.
            BaseRequestData req = AttentionSetContainer.GetRequestData(
                RoomInfoManager.Instance.roomInfo.eventId,
                (int)RoomInfoManager.Instance.roomInfo.roomId,
                message
            );
            WebRequestManager.Instance.StartRequest("/attention/set",
                WebRequestManager.ReceiveType.Json, req);
        }

        /// <summary>
        /// Last stage before dispatch. It rejects command prefixes for non-moderators and text
        /// containing a mail address, tags the JSON with the channel, sends it, and shows the local
        /// balloon.
        /// </summary>
        private void SendChatShowText(string _msg, bool isSystemMessage, IWClient.TextChatMessage textChatMessage, string json,
            byte isSendAllParallelWorld, bool eventallflag, bool localchatactive)
        {
            IW_AuthorityType authorityType = UserInfoManager.Instance?.userRoomAuthority ?? IW_AuthorityType.GENERAL;

            // コマンド送信は禁止
            if (authorityType != IW_AuthorityType.MODERATOR)
            {
                string commands = "";
                string inputs = "";
                string[] names = System.Enum.GetNames(typeof(COMMAND));
                foreach (string str in names)
                {
                    // Each enum name becomes a command such as "/eventall ". The message's prefix
                    // of the same length is lower-cased, so "/ALL hi" from a general user is also
                    // refused with a five-second toast.
                    commands = "/" + str.ToString().Replace("_", " ");
                    if (!string.IsNullOrEmpty(_msg) && commands.Length <= _msg.Length)
                    {
                        inputs = _msg.Substring(0, commands.Length).ToLower();
                    }
                    if (inputs == commands)
                    {
                        string log_text = "このメッセージは送ることができません";
                        ToastMessageManager.Instance.Show(log_text, 5);
                        return;
                    }
                }
            }

            // The check is skipped only for a moderator's "/areamove " message.
            if (!((_msg.StartsWith("/areamove ")) && (authorityType == IW_AuthorityType.MODERATOR)))
            {
                bool MailaddressFlag = false;
                string inputWord = _msg.Replace(" ", "");
                inputWord = inputWord.Replace("/", "");
                if (IsMailAddress(inputWord))
                {
                    MailaddressFlag = true;
                }
                if (MailaddressFlag == false)
                {
                    string[] word = _msg.Split(new char[] { ' ', '　', '\t', '\r', '\n', '/', '／', '＼' });
                    for (int i = 0; i < word.Length; i++)
                    {
                        if (IsMailAddress(word[i]))
                        {
                            MailaddressFlag = true;
                            break;
                        }
                    }
                }
                if (MailaddressFlag)
                {
                    ((PopupCommonOk)PopupManager.Instance.OpenPopup(
                            "Prefab/Menu/_Main/PopupCommon_ok", false)).Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("入力内容にメールアドレスが含まれているため、\n送信できませんでした。"));
                    return;
                }
            }

            // A user id goes along only for a personal send with a stored id. SendChat refuses a
            // personal send without one.
            ulong? senduuid = null;
            if (textChatType == ClientReceiver.ChannelType.C_PERSONAL && userId.HasValue)
            {
                senduuid = userId;
            }
            bool is_display = AppConfig.Instance.camViewType == (int)CameraViewType.Tps;
            // WordChecker.AddFieldString receives the JSON by reference together with the channel
            // number as a string, so the sent JSON carries the channel type.
            WordChecker.AddFieldString(ref json, ((int)(textChatType)).ToString());

            SendChat(senduuid, textChatType, _msg, json, is_display, isSendAllParallelWorld, eventallflag);
            // Only Behavior-type system messages are written to the action log, with sender name,
            // sender UUID and text.
            if (textChatMessage.systemLogtype == UiRTLogNode.SystemLogtype.Behavior)
            {
                ActionLogger.MessageFormat(
                    "Send RiseHand SystemText : send user name : {0} / send user id : {1} / send text msg : {2}",
                    textChatMessage.my_name,
                    textChatMessage.send_uuid,
                    textChatMessage.text);
            }

            // 自分のログをチャット画面に出す処理
            if (_localLog && localchatactive)
            {
                // For the balloon, every "/all " or "/eventall " is removed from the text. A
                // whisper to a parallel-world user also has the cross-world flag, so the "/all "
                // removal runs for it too.
                if (isSendAllParallelWorld == 1)
                {
                    textChatMessage.text = _msg.Replace("/all ", "");
                }
                if (eventallflag)
                {
                    textChatMessage.text = _msg.Replace("/eventall ", "");
                }
                // System messages are sent but never shown in the local balloon.
                if (!isSystemMessage)
                {
                    _localLog.ShowText(textChatMessage.text);
                }
            }
        }

        /// <summary>
        /// チャット送信処理
        /// </summary>
        /// <param name="_type">送信チャンネル</param>
        /// <param name="chat_text">送信文字列</param>
        void SendChat(ulong? userID, ClientReceiver.ChannelType _type, string chat_text, string send_json, bool is_display = false,
            byte isSendAllParallelWorld = 0, bool eventallflag = false)
        {
            // Without the local avatar nothing is sent and the send is not counted.
            if (NetworkPlayerManager.Instance.SelfAvatar == null)
            {
                Debug.LogWarning("NodeTextChat.SendChat Not found mun sync object. ");
                return;
            }
            writing = true;
            // The branch follows the textChatType field. Callers pass that same field as _type, so
            // whispers go through Whisper and every other channel through TextChat with the
            // cross-world and event flags.
            if (textChatType == ClientReceiver.ChannelType.C_PERSONAL)
            {
                if (!userID.HasValue)
                {
                    writing = false;
                    Debug.LogWarning("NodeTextChat.SendChat Not found whisper target user id. ");
                    return;
                }
                IWClient.Instance.Whisper((ulong)userID, send_json);
            }
            else
            {
                IWClient.Instance.TextChat(_type, send_json, isSendAllParallelWorld, eventallflag);
            }
            // After dispatch, the avatar is notified, the send is counted for flood limits (which
            // also clears writing), and the field is cleared. A refused personal send skips all
            // three steps.
            NetworkPlayerManager.Instance?.SelfAvatar?.OnShowChatScrenn(textChatType, chat_text);
            AddInputCount(chat_text);

            if (textChatInput != null && textChatInput.ifMessage != null)
            {
                // テキストフィールドへの入力テキストをリセットする
                textChatInput.ifMessage.text = string.Empty;
            }

        }

        /// <summary>
        /// Both the text and the recipient must be non-empty. The send uses the full
        /// SendChatMessage checks with an empty recipient name and the current channel type.
        /// </summary>
        public void SendPrivateTextChat(string _chatMessage, string _senduuid, bool systemflag = false)
        {
            if (string.IsNullOrEmpty(_chatMessage) || string.IsNullOrEmpty(_senduuid))
            {
                return;
            }
            SendChatMessage(_chatMessage, _senduuid, "", systemflag);
        }

        /// <summary>
        /// Sends with no recipient and isSystemMessage set. The text still passes the connection,
        /// length, command and mail checks and counts toward flood limits, but never appears in the
        /// local balloon.
        /// </summary>
        public void SystemMessage(string message, UiRTLogNode.SystemLogtype systemLogtype = UiRTLogNode.SystemLogtype.None)
        {
            SendChatMessage(message, "", "", true, systemLogtype);
        }
    }
}

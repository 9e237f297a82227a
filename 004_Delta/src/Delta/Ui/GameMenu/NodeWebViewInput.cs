/*
 * Collects text and key input for an embedded web view and hands it to callbacks that the caller
 * supplies. OpenWebViewInput stores those callbacks, shows the frame and buttons that suit the
 * device type, clears and focuses the input field, and on PC may start OpenStart to fill the field
 * from the web view's selected text. On PC with direct input, Update polls the keyboard each frame
 * and sends edits through the callbacks. It uses a repeat-key table, a toggle-key table and the
 * IME composition string for this, while ValidateInput forwards each typed character. Elsewhere,
 * text is sent when Send or an unshifted Enter is pressed. CloseTextChatInput runs the close
 * callback, clears the field, hides the view and re-enables MoveController. Awake has to run
 * first, because it builds the key tables and wires the buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Device;
using Delta.Webview;

using ZenFulcrum.EmbeddedBrowser;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Each OpenWebViewInput call replaces every stored callback, so a second open drops the
    /// handlers of the first caller without calling them.
    /// </summary>
    public class NodeWebViewInput: NodeBase
    {
        /// <summary>
        /// Unity InputFieldとそれにまつわるボタン参照　ツリー構造はNodeMessageInputとおなじ
        /// 但し、inputの種類が違う
        /// </summary>
        [Serializable]
        public class TCInputUIRef
        {
            /// <summary>
            /// OpenWebViewInput and OpenStart use this field without a null check, so it must be
            /// assigned for those paths.
            /// </summary>
            public UnityEngine.UI.InputField ifMessage;
            public UiColliderBase btnClose;
            public UiColliderBase btnMinimum;
            public UiColliderBase btnSend;
            public UiColliderBase btnBackspace;
            public UiColliderBase btnDelete;
        }
        [SerializeField]
        private TCInputUIRef textChatInput;

        /// <summary>
        /// テキストチャット入力のUI参照取得
        /// </summary>
        public TCInputUIRef getTextChatInput
        {
            get { return textChatInput; }
        }

        /// <summary>
        /// Ordered to match the names of TEXT_UI_WEBVIEWINPUT. Awake registers them with
        /// LocalizeTextManager under this object's grandparent transform.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_WEBVIEWINPUT))]
        private Text[] localizeTexts = null;

        /// <summary>
        /// All seven callbacks come from OpenWebViewInput and may be null. Every place that calls
        /// one uses ?. or an explicit null check.
        /// </summary>
        private Action closeAction_;
        private Action<string> inputAction_;
        private Action<BrowserNative.FrameCommand> sendFrameCommandAction_;
        private Action<KeyCode, KeyAction> pressKeyAction_;
        private Action backspaceAction_;
        private Action deleteAction_;
        private Action<string> nativeAction_;

        private string lastInput = null;
        /// <summary>
        /// Set to true only while CloseTextChatInput clears the field text.
        /// </summary>
        private bool ignore = false;
        private PointerEventData pointer_;

        [SerializeField]
        private GameObject viewObject;
        public GameObject ViewObject
        {
            get { return viewObject; }
        }

        [SerializeField]
        private GameObject viewFrame;

        [SerializeField]
        private GameObject buttons;

        /// <summary>
        /// Switches the layout through SetMode and SwitchMode. Awake looks it up among the children
        /// and initialises it.
        /// </summary>
        private NodeWebViewInputSub nodeWebViewInputSub_;

#region "Lifecycle"
        private void Awake()
        {
            //LocalizeTextLabelのUI文字列登録
            LocalizeTextManager.Instance.SetUITexts(transform.parent.parent, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_WEBVIEWINPUT)));

            // Both key tables have to exist before Update polls them. Until then, UpdateRepeatKey
            // and UpdateSwitchKey iterate empty dictionaries and IsRepeatKey always returns false.
            InitRepeatKey();
            InitSwitchKey();

            // Each assigned button is initialised before its handler is attached. Missing buttons
            // are skipped, so any of them can be left unset.
            if (textChatInput != null)
            {
                if (textChatInput.btnClose != null)
                {
                    textChatInput.btnClose.Initialize();
                    textChatInput.btnClose.ButtonAction = OnClose;
                }
                if (textChatInput.btnMinimum != null)
                {
                    textChatInput.btnMinimum.Initialize();
                    textChatInput.btnMinimum.ButtonAction = OnMinimum;
                }
                if (textChatInput.btnSend != null)
                {
                    textChatInput.btnSend.Initialize();
                    textChatInput.btnSend.ButtonAction = OnSend;
                }
                if (textChatInput.btnBackspace != null)
                {
                    textChatInput.btnBackspace.Initialize();
                    textChatInput.btnBackspace.ButtonAction = OnBackSpace;
                }
                if (textChatInput.btnDelete != null)
                {
                    textChatInput.btnDelete.Initialize();
                    textChatInput.btnDelete.ButtonAction = OnDelete;
                }
                if (textChatInput.ifMessage != null)
                {
                    // Every character typed into the field goes through ValidateInput. OnDestroy
                    // removes this handler again.
                    textChatInput.ifMessage.onValidateInput += ValidateInput;
                }
            }

            // Initialize is called without a null check, so a NodeWebViewInputSub must exist under
            // this object.
            nodeWebViewInputSub_ = GetComponentInChildren<NodeWebViewInputSub>();
            nodeWebViewInputSub_.Initialize();

            pointer_ = new PointerEventData(EventSystem.current);
        }

        private void Update()
        {
            // Direct PC input reads keys from Input every frame and forwards them to the web view
            // callbacks, instead of relying on the input field alone.
            if (AppConfig.WebViewDirectInputMethod
                && SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
            {
                //サロゲートペア未確定文字列取得
                var currCompositionString = Input.compositionString;

                //キーリピート
                UpdateRepeatKey();
                // Runs before the PRESS events below, so a Shift or Control DOWN or UP reaches
                // pressKeyAction_ earlier in the same frame.
                UpdateSwitchKey();
                // Backspace and Delete repeat whether or not a composition is in progress. End and
                // Home are tracked by the repeat table but are not forwarded by this method.
                if (IsRepeatKey(KeyCode.Backspace))
                {
                    pressKeyAction_?.Invoke(KeyCode.Backspace, KeyAction.PRESS);
                }
                if (IsRepeatKey(KeyCode.Delete))
                {
                    pressKeyAction_?.Invoke(KeyCode.Delete, KeyAction.PRESS);
                }

                //未確定文字列がない場合のみ方向キーを入力対象にする
                if (string.IsNullOrEmpty(currCompositionString))
                {
                    if (IsRepeatKey(KeyCode.UpArrow))
                    {
                        pressKeyAction_?.Invoke(KeyCode.UpArrow, KeyAction.PRESS);
                    }
                    if (IsRepeatKey(KeyCode.DownArrow))
                    {
                        pressKeyAction_?.Invoke(KeyCode.DownArrow, KeyAction.PRESS);
                    }
                    if (IsRepeatKey(KeyCode.LeftArrow))
                    {
                        pressKeyAction_?.Invoke(KeyCode.LeftArrow, KeyAction.PRESS);
                    }
                    if (IsRepeatKey(KeyCode.RightArrow))
                    {
                        pressKeyAction_?.Invoke(KeyCode.RightArrow, KeyAction.PRESS);
                    }
                }

                //Ctrl/Commandキー(WindowsとMacでCtrlとCommandを入れ替えている)
                var commandForWindows = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                // Either Control or Command triggers the commands here on any platform, unlike
                // ControllSystemKey, which chooses one of them by RequestDevice.
                var commandForMac = Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
                if (commandForWindows || commandForMac)
                {
                    // GetKeyDown fires once per press, so these commands do not auto-repeat while
                    // the keys are held.
                    if (Input.GetKeyDown(KeyCode.X))
                    {
                        //選択テキスト切り取り
                        sendFrameCommandAction_?.Invoke(BrowserNative.FrameCommand.Cut);
                    }
                    if (Input.GetKeyDown(KeyCode.C))
                    {
                        //選択テキストコピー
                        sendFrameCommandAction_?.Invoke(BrowserNative.FrameCommand.Copy);
                    }
                    if (Input.GetKeyDown(KeyCode.A))
                    {
                        //全てのテキスト選択
                        sendFrameCommandAction_?.Invoke(BrowserNative.FrameCommand.SelectAll);
                    }
                }

                //Tabキー
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    // ValidateInput drops '\t' in this mode, so Tab reaches the web view only
                    // through this key event and never lands in the field.
                    pressKeyAction_?.Invoke(KeyCode.Tab, KeyAction.PRESS);
                }

                //未確定文字列の入力と削除
                if (prevCompositionString_ != currCompositionString)
                {
                    //未確定文字列削除
                    if (!string.IsNullOrEmpty(prevCompositionString_))
                    {
                        // The old composition is erased with one backspace callback per char
                        // (String.Length counts UTF-16 code units), then the new one is sent
                        // whole. Example: "ab" becoming "abc" gives two backspaces, then an input
                        // of "abc".
                        int removeLength = prevCompositionString_.Length;
                        for (var i = 0; i < removeLength; ++i)
                        {
                            backspaceAction_?.Invoke();
                        }
                    }

                    //未確定文字列入力
                    if (!string.IsNullOrEmpty(currCompositionString))
                    {
                        inputAction_?.Invoke(currCompositionString);
                    }

                    // Remembered so the next frame forwards only changes. When the composition
                    // turns empty, the old text is erased and nothing new is sent here.
                    prevCompositionString_ = currCompositionString;
                }
            }

            //Webviewの入力エリア無効化(タブ移動できなくする)
            if (viewObject.activeInHierarchy)
            {
                // Runs on every device. MoveController.EnableControl is turned off while the field
                // has focus and back on once focus leaves.
                var inputField = textChatInput?.ifMessage;
                if (inputField != null && gameObject.activeInHierarchy)
                {
                    var isEnableTabMove = !inputField.isFocused;
                    // The singleton is written only when the wanted value differs, not every
                    // frame.
                    if (SingletonMonoBehaviour<MoveController>.Instance.EnableControl != isEnableTabMove)
                    {
                        SingletonMonoBehaviour<MoveController>.Instance.EnableControl = isEnableTabMove;
                    }
                }
            }
        }

        /// <summary>
        /// Sends keys straight to the web view object instead of through the callbacks. It builds a
        /// modifier mask, sends repeating control keys by key name, and maps Ctrl or Command,
        /// chosen by RequestDevice, to SelectAll, Copy and Cut.
        /// </summary>
        private void ControllSystemKey()
        {
            //修飾キーの取得
            var isShiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            var isControlDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            var isAltDown = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            var isDommandDown = Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
            // Flags combine: with Shift and Control held, the mask is Shift|Control.
            var keyModifier = Vuplex.WebView.KeyModifier.None;
            if (isShiftDown) keyModifier |= Vuplex.WebView.KeyModifier.Shift;
            if (isControlDown) keyModifier |= Vuplex.WebView.KeyModifier.Control;
            if (isAltDown) keyModifier |= Vuplex.WebView.KeyModifier.Alt;
            if (isDommandDown) keyModifier |= Vuplex.WebView.KeyModifier.Meta;

            var webview = SingletonMonoBehaviour<WebviewControl>.Instance.Webview;
            // If the web view supports separate key down and up, KeyDown carries the modifier
            // mask. Otherwise HandleKeyboardInput receives only the key name, and the modifiers
            // are not passed.
            var webkeyInput = webview as Vuplex.WebView.IWithKeyDownAndUp;

            //キーリピート
            UpdateRepeatKey();

            //制御文字
            foreach (var d in inputDatas)
            {
                //Backspaceは未確定文字列がある場合はIMEの処理に任せる
                if (d.keyCode == KeyCode.Backspace && !string.IsNullOrEmpty(Input.compositionString)) continue;

                // IsRepeatKey looks keys up by keyCode, so every inputDatas entry also has to
                // appear in repeatKeyCodes. Both lists currently hold the same eight keys.
                if (IsRepeatKey(d.keyCode))
                {
                    if (webkeyInput != null)
                    {
                        webkeyInput.KeyDown(d.key, keyModifier);
                    }
                    else
                    {
                        webview.HandleKeyboardInput(d.key);
                    }
                }
            }

            //Ctrl系
            bool isCommandDown = false;
            // On Mac the Command key stands for Ctrl. On any other RequestDevice the Control key
            // is used.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice == DeviceTypeManager.RequestDeviceType.Mac)
            {
                //MacはCommandキーを押したかどうか
                isCommandDown = isDommandDown;
            }
            else
            {
                //WindowsはControlキーを押したかどうか
                isCommandDown = isControlDown;
            }
            if (isCommandDown)
            {
                if (Input.GetKeyDown(KeyCode.A))
                {
                    webview.SelectAll();
                }
                if (Input.GetKeyDown(KeyCode.C))
                {
                    webview.Copy();
                }
                if (Input.GetKeyDown(KeyCode.X))
                {
                    webview.Cut();
                }
            }
        }

        /// <summary>
        /// Unhooks the field so it stops calling back into this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (textChatInput?.ifMessage != null)
            {
                textChatInput.ifMessage.onValidateInput -= ValidateInput;
            }
        }
#endregion

        /// <summary>
        /// InputField calls this for each added character and inserts the returned char; '\0' means
        /// the character is dropped. With direct PC input, every kept character is also forwarded
        /// to inputAction_, with tab excluded. Elsewhere an unshifted newline sends the text typed
        /// so far, which excludes the newline itself, and closes the view.
        /// </summary>
        private char ValidateInput(string text, int index, char addedChar)
        {
            //表示可能でない文字は入力しない
            if (!WordChecker.IsDisplayable(addedChar))
            {
                addedChar = '\0';
            }

            //PC版
            if (AppConfig.WebViewDirectInputMethod
                && SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
            {
                // Tab is discarded here because Update already sends it as a key event.
                if (addedChar == '\t')
                {
                    addedChar = '\0';
                }
                else
                {
                    //入力の送信
                    text = addedChar.ToString() ?? "";
                    if (!string.IsNullOrEmpty(text))
                    {
                        inputAction_?.Invoke(text);
                    }
                }
            }
            //スマーフォン版
            else
            {
                //改行を押した場合は入力送信
                if (addedChar == '\n' && !(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                {
                    //Chat操作の終了
                    SendWebviewInput(text);
                }
            }            

            return addedChar;
        }

        /// <summary>
        /// Started by name from OpenWebViewInput, so renaming it breaks that StartCoroutine call.
        /// It saves the clipboard, asks the web view to SelectAll and Copy, waits one frame, puts
        /// whatever the clipboard holds into the field, and restores the saved clipboard.
        /// </summary>
        IEnumerator OpenStart()
        {
            //カーソルを当てて、ctrl+aの処理結果をカット、ペーストするまでの時間を少しかせぐ。たまにペーストできないことがある。
            var tmp = GUIUtility.systemCopyBuffer;
            // Clearing first means that if the copy has not landed after one frame, the field gets
            // an empty string rather than older clipboard contents.
            GUIUtility.systemCopyBuffer = "";
            var webview = SingletonMonoBehaviour<WebviewControl>.Instance;
            if (webview.Webview != null)
            {
                webview.Webview.SelectAll();
                webview.Webview.Copy();
            }
            // The web view's copy is read only on the next frame, after this yield.
            yield return null;
            var tmp2 = GUIUtility.systemCopyBuffer;
            textChatInput.ifMessage.text = tmp2;
            textChatInput.ifMessage.ActivateInputField();
            // Restored last, so the user's own clipboard survives the borrowed copy.
            GUIUtility.systemCopyBuffer = tmp;

        }

        /// <summary>
        /// Reports open as long as viewObject is active in the hierarchy, which CloseTextChatInput
        /// ends by deactivating it.
        /// </summary>
        public bool IsOpendInput()
        {
            return viewObject.activeInHierarchy;
        }

        /// <summary>
        /// Does anything only on smartphones, where it ends by opening the software keyboard preset
        /// with the copied text. On other devices it ends at once without yielding. It uses the
        /// same clipboard borrowing as OpenStart, with extra frame waits.
        /// </summary>
        IEnumerator CopyClipboard()
        {
            //svで使用した場合はクリップボードのコピー時にメッセージウィンドウが動いてしまうことがあるので制御
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                //カーソルを当てて、ctrl+aの処理結果をカット、ペーストするまでの時間を少しかせぐ。たまにペーストできないことがある。
                var tmp = GUIUtility.systemCopyBuffer;
                GUIUtility.systemCopyBuffer = "";
                yield return null;

                //webviewからクリップボードWebVIew操作
                var webview = SingletonMonoBehaviour<WebviewControl>.Instance;
                webview.Webview.SelectAll();
                webview.Webview.Copy();

                yield return null;
                var tmp2 = GUIUtility.systemCopyBuffer;
                textChatInput.ifMessage.text = tmp2;

                GUIUtility.systemCopyBuffer = tmp;

                yield return null;
                SoftwareKeyboard.Open(tmp2, TouchScreenKeyboardType.Default);
            }
        }

        /// <summary>
        /// forWebView hides the Send, Backspace and Delete children. With noscanfield true, the PC
        /// prefill through OpenStart is skipped.
        /// </summary>
        public void OpenWebViewInput(
            Action<string> input = null, 
            Action<BrowserNative.FrameCommand> sendFrameCommand = null, 
            Action<KeyCode, KeyAction> pressKey = null, 
            Action backspace = null, 
            Action deleteAction = null,
            Action _closeAction = null, 
            Action<string> nativeAction = null, 
            bool forWebView = false, 
            bool noscanfield = false
        )
        {
            closeAction_ = _closeAction;
            inputAction_ = input;
            sendFrameCommandAction_ = sendFrameCommand;
            pressKeyAction_ = pressKey;
            backspaceAction_ = backspace;
            deleteAction_ = deleteAction;
            nativeAction_ = nativeAction;
            // The touch keyboard phase goes back to None on every open.
            touchScreenKeyboardPhase_ = TouchScreenKeyboardPhase.None;

            // On smartphones the field is disabled here, and nothing in this method turns it back
            // on.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                if (textChatInput.ifMessage != null)
                    textChatInput.ifMessage.enabled = false;  //入力欄が操作を奪って動作が重くなるので、入力欄を暫く殺しておこう。
            }

            // The view must be active before On, Off and ActivateInputField work on it.
            viewObject.SetActive(true);

            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                viewFrame.SetActive(false); //最小化の場合は枠がいらない
                buttons.SetActive(false); //ボタンもいらない
            }
            else
            {
                // Direct-input PC mode keeps the frame object active but hides its Image, hides
                // the buttons and makes text selection transparent.
                if (AppConfig.WebViewDirectInputMethod)
                {
                    viewFrame.SetActive(true);
                    viewFrame.GetComponent<Image>().enabled = false;
                    buttons.SetActive(false);
                    textChatInput.ifMessage.selectionColor = new Color(0, 0, 0, 0);
                }
                else
                {
                    viewFrame.SetActive(true);
                    buttons.SetActive(true);
                }
            }

            // Resets the sub layout and sets the minimise button back to 0°, the rotation
            // OnMinimum uses when IsOneLineMode is false.
            if (nodeWebViewInputSub_)
            {
                nodeWebViewInputSub_.SetMode(false);
                if (textChatInput.btnMinimum != null)
                {
                    textChatInput.btnMinimum.transform.localRotation = Quaternion.Euler(0, 0, 0);  //回転初期化
                }
            }
            // Cleared and focused right away. OpenStart may replace the text one frame later.
            textChatInput.ifMessage.text = "";
            textChatInput.ifMessage.ActivateInputField();


            if (forWebView)
            {
                //japanRefがあるとvrcameraのguiで使ってるクリップボードのapiと、webviewのクリップボードのapiが混ざり、正しい動作がなされないので、
                //使わないボタンは
                Off("Send");
                Off("Backspace");
                Off("Delete");
            }
            else
            {
                On("Send");
                On("Backspace");
                On("Delete");
            }
            // Only PC opens that allow scanning start the prefill coroutine.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc && noscanfield == false)
            {
                StartCoroutine("OpenStart");
            }
        }
        /// <summary>
        /// Looks only at direct children of viewObject by name. If the child is missing, Find
        /// returns null and .gameObject throws.
        /// </summary>
        private void On(string name)
        {
            viewObject.transform.Find(name).gameObject.SetActive(true);
        }
        void Off(string name)
        {
            viewObject.transform.Find(name).gameObject.SetActive(false);
        }
        /// <summary>
        /// テキストチャット入力を閉じる
        /// </summary>
        public void CloseTextChatInput()
        {
            // Called first, while the field still holds its text and the view is still active.
            closeAction_?.Invoke();

            ignore = true;
            if (textChatInput != null && textChatInput.ifMessage != null)
            {
                textChatInput.ifMessage.text = string.Empty;
            }
            ignore = false;
            //カーソルロックもここで解除する場合
            if (viewObject.activeInHierarchy)
            {
                viewObject.SetActive(false);
            }

            // Always re-enabled, even when the view was already hidden, so closing twice is
            // harmless here.
            SingletonMonoBehaviour<MoveController>.Instance.EnableControl = true;
        }
        private void OnClose(UiColliderBase uicol)
        {
            CloseTextChatInput();
        }

        /// <summary>
        /// Flips the layout, then turns the button 180° in one-line mode and back to 0° otherwise,
        /// so the icon shows the current state.
        /// </summary>
        private void OnMinimum(UiColliderBase uicol)
        {
            if (nodeWebViewInputSub_)
            {
                nodeWebViewInputSub_.SwitchMode();

                if (nodeWebViewInputSub_.IsOneLineMode)
                {
                    uicol.transform.localRotation = Quaternion.Euler(0, 0, 180);
                }
                else
                {
                    uicol.transform.localRotation = Quaternion.Euler(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// バックスペース処理
        /// </summary>
        /// <param name="uicol"></param>
        private void OnBackSpace(UiColliderBase uicol)
        {
            // When the field has text, the button does nothing, and neither the field nor the web
            // view is edited.
            if (textChatInput == null || textChatInput.ifMessage == null)
            {
                Debug.Log("Not found chat input field.");
                return;
            }

            //文章入力中ならWebViewのbackspace実行しない
            var _msg = textChatInput.ifMessage.text;
            if (_msg == null || _msg == "")
            {
                backspaceAction_?.Invoke();
            }
        }

        /// <summary>
        /// DELETE処理
        /// </summary>
        /// <param name="uicol"></param>
        private void OnDelete(UiColliderBase uicol)
        {
            // Follows the same rule as OnBackSpace: deleteAction_ runs only when the field is
            // empty.
            if (textChatInput == null || textChatInput.ifMessage == null)
            {
                Debug.Log("Not found chat input field.");
                return;
            }

            //文章入力中ならWebViewのdelete実行しない
            var _msg = textChatInput.ifMessage.text;
            if (_msg == null || _msg == "")
            {
                deleteAction_?.Invoke();
            }
        }

        /// <summary>
        /// Public, so the same send-then-close path can be triggered from outside. The button
        /// argument is not used.
        /// </summary>
        public void OnSend(UiColliderBase uicol)
        {
            if (textChatInput == null || textChatInput.ifMessage == null)
            {
                Debug.Log("Not found chat input field.");
                return;
            }
            string _msg = textChatInput.ifMessage.text;

            SendWebviewInput(_msg);
        }

        /// <summary>
        /// When inputAction_ is set, the caller is always notified, receiving "" for null or empty
        /// text. The view then closes through OnClose, which ignores its null argument.
        /// </summary>
        private void SendWebviewInput(string _msg)
        {
            if (inputAction_ != null)
            {
                if (_msg != null && _msg != "")
                {
                    inputAction_(_msg);
                }
                else
                {
                    inputAction_("");
                }
            }

            OnClose(null);
        }

#region "キーリピート関連"
        /// <summary>
        /// Time1 is the 0.5 s delay before the first repeat. Time2 is the 0.025 s gap between
        /// repeats after that.
        /// </summary>
        private class RepeatInfo
        {
            public KeyCode keyCode;

            public const float Time1 = 0.5f;
            public const float Time2 = 0.025f;

            public float time;
            public int counter = 0;

            public bool enabled = false;

            public RepeatInfo(KeyCode keyCode)
            {
                this.keyCode = keyCode;
            }
        }

        /// <summary>
        /// The keys whose held state is turned into repeated presses. InitRepeatKey adds each one,
        /// so a duplicate here would make Add throw.
        /// </summary>
        private KeyCode[] repeatKeyCodes = new KeyCode[]{
            KeyCode.Backspace,
            KeyCode.Delete,
            KeyCode.DownArrow,
            KeyCode.LeftArrow,
            KeyCode.RightArrow,
            KeyCode.UpArrow,
            KeyCode.End,
            KeyCode.Home,
        };
        private Dictionary<KeyCode, RepeatInfo> repeatInfos = new Dictionary<KeyCode, RepeatInfo>();

        private void InitRepeatKey()
        {
            repeatInfos.Clear();
            foreach (var d in repeatKeyCodes)
            {
                repeatInfos.Add(d, new RepeatInfo(d));
            }
        }

        /// <summary>
        /// Has to run once per frame before IsRepeatKey, because enabled is true only on frames
        /// where the key fires. Example: a key held at 60 fps fires on the first frame, again after
        /// more than 0.5 s, and then about every second frame (0.0167 + 0.0167 &gt; 0.025).
        /// Releasing the key sets counter to 0.
        /// </summary>
        private void UpdateRepeatKey()
        {
            foreach (var d in repeatInfos.Values)
            {
                if (Input.GetKey(d.keyCode))
                {
                    d.time += Time.deltaTime;
                    //最初に押されたとき
                    if (d.counter == 0
                        //Repeat開始時間を超えたとき
                        || d.time > (d.counter == 1 ? RepeatInfo.Time1 : RepeatInfo.Time2))
                    {
                        d.counter += 1;
                        // The timer restarts at each firing, so each interval is measured from the
                        // previous press.
                        d.time = 0;

                        d.enabled = true;
                    }
                    else
                    {
                        d.enabled = false;
                    }
                }
                else
                {
                    d.counter = 0;
                    d.enabled = false;
                }
            }
        }

        /// <summary>
        /// Keys that are not in the repeat table always return false.
        /// </summary>
        private bool IsRepeatKey(KeyCode keyCode)
        {
            if (repeatInfos.ContainsKey(keyCode))
            {
                var d = repeatInfos[keyCode];
                if (d != null)
                {
                    return d.enabled;
                }
            }
            return false;
        }

        /// <summary>
        /// Pairs a Unity KeyCode with the key-name string that ControllSystemKey sends to the web
        /// view.
        /// </summary>
        struct InputData
        {
            public KeyCode keyCode;
            public string key;

            public InputData(KeyCode keyCode, string key)
            {
                this.keyCode = keyCode;
                this.key = key;
            }
        }
        InputData[] inputDatas = new InputData[]{
                new InputData(KeyCode.Backspace, "Backspace"),
                new InputData(KeyCode.Delete, "Delete"),

                new InputData(KeyCode.UpArrow, "ArrowUp"),
                new InputData(KeyCode.DownArrow, "ArrowDown"),
                new InputData(KeyCode.LeftArrow, "ArrowLeft"),
                new InputData(KeyCode.RightArrow, "ArrowRight"),
                new InputData(KeyCode.End, "End"),
                new InputData(KeyCode.Home, "Home"),
            };
#endregion

#region "トグルキー関連"
        /// <summary>
        /// OpenWebViewInput resets this to None on every open.
        /// </summary>
        private enum TouchScreenKeyboardPhase
        {
            None,
            Visible,
        }

        /// <summary>
        /// Left and right keys are tracked separately, so each side sends its own DOWN and UP.
        /// </summary>
        private KeyCode[] switchKeyCodes = new KeyCode[]{
            KeyCode.LeftShift,
            KeyCode.RightShift,
            KeyCode.LeftControl,
            KeyCode.RightControl,
        };

        private class SwitchKeyInfo
        {
            public KeyCode keyCode;
            public bool enabled = false;
            
            public SwitchKeyInfo(KeyCode keyCode)
            {
                this.keyCode = keyCode;
            }
        }
        /// <summary>
        /// Filled by InitSwitchKey with one entry per switchKeyCodes item, with duplicates causing
        /// Add to throw.
        /// </summary>
        private Dictionary<KeyCode, SwitchKeyInfo> switchKeyInfos = new Dictionary<KeyCode, SwitchKeyInfo>();

        /// <summary>
        /// Holds the composition seen in the previous Update, so only changes are forwarded.
        /// </summary>
        private string prevCompositionString_ = "";
        private TouchScreenKeyboardPhase touchScreenKeyboardPhase_ = TouchScreenKeyboardPhase.None;

        /// <summary>
        /// トグルキー初期化
        /// </summary>
        private void InitSwitchKey()
        {
            switchKeyInfos.Clear();
            foreach (var d in switchKeyCodes)
            {
                switchKeyInfos.Add(d, new SwitchKeyInfo(d));
            }
        }

        /// <summary>
        /// Edge detection: DOWN is sent once when a key goes down and UP once when it is released.
        /// A key already held when polling starts sends DOWN on the first call.
        /// </summary>
        private void UpdateSwitchKey()
        {
            foreach (var d in switchKeyInfos.Values)
            {
                if (Input.GetKey(d.keyCode))
                {
                    if (d.enabled == false)
                    {
                        d.enabled = true;
                        pressKeyAction_?.Invoke(d.keyCode, KeyAction.DOWN);
                    }
                }
                else
                {
                    if (d.enabled == true)
                    {
                        d.enabled = false;
                        pressKeyAction_?.Invoke(d.keyCode, KeyAction.UP);
                    }
                }
            }
        }
#endregion
    }
}

/*
 * Turns the embedded browser's caret signal into a game-side text-input form and sends typed text
 * and keys back into the page. Update watches whether caretCheckUI is enabled. While it stays on,
 * Update opens the form through OpenInputUI. Once it goes off, Update closes both the form and the
 * chat input. OpenInputUI passes NodeWebViewInput a set of callbacks, and each one drives the
 * Browser. CloseInputUI undoes what OpenInputUI did, and both are gated by deltaInputUIFlag so
 * they only act when the open state changes.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

namespace Delta.Webview {

    /// <summary>
    /// ZFブラウザのインスタンスに付けて使用（WebViewInput系 ※UGUI前提）
    /// </summary>
    public class ZFBrowserDeltaSetting : MonoBehaviour {

        /// <summary>
        /// Its enabled state is the only trigger Update reads, and this component also switches it
        /// off to end an input session.
        /// </summary>
        [Header("キャレット発生チェックが可能なUI格納用")]
        [SerializeField] private RawImage caretCheckUI = null;

        [Header("ZFBrowserWebviewの入力キャンセルボタン格納用")]
        [SerializeField] private UiColliderNode textInputUIClose_Button = null;

        //入力UI発生用の固有キー
        private static readonly string ZFBROWSER_WEBVIEW_INPUT = "TextInputUIClose_Button";

        [Header("ZFBrowser自身の格納用")]
        [SerializeField] private Browser zfBrowser = null;

        [Header("入力機構の格納用 ※設定不要")]
        [SerializeField] private NodeWebViewInput nodeWebViewInput = null;

        /// <summary>
        /// True between OpenInputUI and CloseInputUI, so the per-frame open call and repeated close
        /// calls do nothing after the first.
        /// </summary>
        [Header("Delta固有入力UI表示フラグ ※設定不要")]
        [SerializeField] private bool deltaInputUIFlag = false;

        /// <summary>
        /// Set on the first frame caretCheckUI is enabled, so the click check only runs from the
        /// second enabled frame on; cleared when caretCheckUI turns off.
        /// </summary>
        [Header("ZFキャレットチェック用フラグ ※設定不要")]
        [SerializeField] private bool zfCheckingFlag = false;

        private void Awake() {
            //各種オブジェクト格納
            if (nodeWebViewInput == null) {
                // Taken from the WebviewControl singleton's input object, which must already exist
                // when Awake runs.
                nodeWebViewInput = WebviewControl.Instance.inputObject.GetComponentInChildren<NodeWebViewInput>();
            }

            if (textInputUIClose_Button == null) {
                textInputUIClose_Button = transform?.Find(ZFBROWSER_WEBVIEW_INPUT)?.GetComponent<UiColliderNode>();
            }

            if (textInputUIClose_Button != null) {
                //初期設定
                textInputUIClose_Button.Initialize();
                //ボタン動作追加
                textInputUIClose_Button.ButtonAction = (ui) => {
                    CloseInputUI();
                    nodeWebViewInput.CloseTextChatInput();
                };
            }

            if (zfBrowser == null) {
                zfBrowser = GetComponent<Browser>();
            }

            //閉じておく
            CloseInputUI();
        }

        private void Update() {

            //1回フレーム待ってから検出する
            if (caretCheckUI == null || nodeWebViewInput == null || zfBrowser == null) {
                return;
            }

            //web上で入力可能枠を押した（ハズ）
            if (caretCheckUI.enabled) {
                // The first enabled frame only arms the flag, so the click that enabled the caret
                // UI does not also refocus the input field.
                if(!zfCheckingFlag) {
                    //フラグの初期化
                    zfCheckingFlag = true;
                }
                //クリック確認
                else if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)) {
                    // Each link may be null, so the chain is checked before the field is
                    // activated.
                    if(nodeWebViewInput != null && nodeWebViewInput.getTextChatInput != null && nodeWebViewInput.getTextChatInput.ifMessage != null) {
                        nodeWebViewInput.getTextChatInput.ifMessage.ActivateInputField();
                    }
                }

                //入力UIを開く
                if (!AppConfig.IsCloudGaming) {
                    // Runs every frame while enabled; deltaInputUIFlag makes it act only once per
                    // session, and cloud gaming never opens the form.
                    OpenInputUI();
                }
            }
            // Reached once caretCheckUI is disabled, whether by other code or by CloseInputUI, and
            // only if a session had been armed.
            if(!caretCheckUI.enabled && zfCheckingFlag) {
                zfCheckingFlag = false;
                CloseInputUI();
                nodeWebViewInput.CloseTextChatInput();
            }
        }


        //入力UIを開く
        private void OpenInputUI() {

            if (nodeWebViewInput == null || zfBrowser == null) {
                return;
            }

            //UGUIでのキャレット発生を検出して開く
            if (!deltaInputUIFlag) {
                //開いたフラグを立てる
                deltaInputUIFlag = true;

                //テキスト入力閉じるボタンを出す
                if (textInputUIClose_Button != null) {
                    textInputUIClose_Button.gameObject.SetActive(true);
                }

                //ZFBrowserにキーボードフォーカスを持たせる
                zfBrowser.ForceKeyboardHasFocus(true);

                //WebViewInput(Delta固有入力フォーム)作成
                nodeWebViewInput.OpenWebViewInput(
                    (sendtext) => {

                        // In direct mode, text is typed as-is and the form stays open. Otherwise
                        // DeleteInputNum runs before the text is typed, and the session is then
                        // ended.
                        if (AppConfig.WebViewDirectInputMethod) {
                            //入力文字を送信
                            if (zfBrowser != null) {
                                zfBrowser.TypeText(sendtext);
                            }
                        }
                        else {
                            //入力文字を送信
                            if (zfBrowser != null) {
                                zfBrowser.DeleteInputNum();
                                zfBrowser.TypeText(sendtext);
                            }

                            //強制的にスクリプト側のキャレットチェックを無効
                            if (caretCheckUI != null) {
                                // Disabling the caret UI makes the next Update close the chat
                                // input as well.
                                caretCheckUI.enabled = false;
                            }

                            //入力UIを閉じる
                            CloseInputUI();
                        }
                    },
                    (frameCommand) => {
                        if (zfBrowser != null) {
                            zfBrowser.SendFrameCommand(frameCommand);
                        }
                    },
                    (keyCode, action) => {
                        if (zfBrowser != null) {
                            zfBrowser.PressKey(keyCode, action);
                        }
                    },
                    () => {
                        if (zfBrowser != null) {
                            // Backspace is followed by UpdateHandleInput, which the Delete key
                            // callback below does not call.
                            zfBrowser.PressKey(KeyCode.Backspace, KeyAction.PressAndRelease);
                            zfBrowser.UpdateHandleInput();
                        }
                    },
                    () => {
                        if (zfBrowser != null) {
                            zfBrowser.PressKey(KeyCode.Delete, KeyAction.PressAndRelease);
                        }
                    },
                    CloseInputUI
                );

            }
        }

        //入力UIを閉じる
        private void CloseInputUI() {

            // Without the input node or the browser there is nothing to undo, and the flag stays
            // as it is.
            if (nodeWebViewInput == null || zfBrowser == null) {
                return;
            }

            if (deltaInputUIFlag) {
                //開いたフラグを折る
                deltaInputUIFlag = false;

                //テキスト入力閉じるボタンを隠す
                if (textInputUIClose_Button != null) {
                    textInputUIClose_Button.gameObject.SetActive(false);
                }

                //ZFBrowserのキーボードフォーカスを外す
                zfBrowser.ForceKeyboardHasFocus(false);

                //強制的にスクリプト側のキャレットチェックを無効
                if (caretCheckUI != null) {
                    // With zfCheckingFlag still set, the next Update sees this and also calls
                    // CloseTextChatInput.
                    caretCheckUI.enabled = false;
                }
            }
        }
    }
}

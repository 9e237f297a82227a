/*
 * Error-popup button that is set up at runtime with a State and an optional callback, then acts on
 * a press according to that State. SetButtonState must run first: it records the state, hides the
 * button for None, picks the localized label and stores the callback. On a press, BtAction
 * releases the "ErrorPopupCreate" input locks and closes the current popup or all popups. It then
 * invokes the stored callback and, for some states, resets scene-wide modes such as fullscreen
 * video and camera mode, or returns to the start scene or the ticket menu.
 */
using UnityEngine;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.EditMode;
using Delta.Ui.Common;
using Delta.Network.Thumbnail;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Delta.VtClient;
using DeltaTools;

namespace Delta.Ui.Login
{
    public class UiColliderErrorPopup : UiColliderButton
    {
        #region Unity Editor シリアライズ変数定義

        /// <summary>ボタンの状態</summary>
        [SerializeField]
        private State ErrorState;

        /// <summary>エラーポップアップ</summary>
        [SerializeField]
        private ErrorPopup errorPopup;

        /// <summary>エラーボタンのラベル</summary>
        private readonly string[] ERROR_BTN_LABEL = new string[]
        {
            "text_system_error_common_button_continue",
            "text_system_error_common_button_backtotitle",
            "text_system_error_common_button_retry"
        };
        #endregion

        /// <summary>
        /// Members start at -1, so Continue, BackToTitle and Retry take the values 0, 1 and 2, the
        /// positions of their keys in the label array used by the default branch of SetButtonState.
        /// </summary>
        public enum State
        {
            None = -1,
            Continue,
            BackToTitle,
            Retry,
            BackToTicketMenu,
            Cancel,
            EndApp
        }

        public void SetButtonState(State state, BtnActionDelegate buttonAction = null)
        {
            ErrorState = state;
            // A None state hides the whole button; every other state shows it.
            this.gameObject.SetActive(state != State.None);
            if (state != State.None)
            {
                switch (state)
                {
                    case State.BackToTitle:
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uicollidererrorpopup_1_1");
                        break;
                    case State.Continue:
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uicollidererrorpopup_1_2");
                        break;
                    case State.Retry:
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uicollidererrorpopup_1_3");
                        break;
                    case State.BackToTicketMenu:
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uicollidererrorpopup_1_4");
                        break;

                    case State.Cancel:
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel");
                        break;

                    case State.EndApp:
                        text.text = "アプリを終了する";
                        break;

                    // Reached only for a value that no named case covers; the numeric state
                    // indexes the label key array, so 2 would pick the retry key.
                    default:
                        text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(ERROR_BTN_LABEL[(int)ErrorState]);
                        break;
                }
            }
            else
            {
                // Clears the label so a hidden button keeps no stale text.
                text.text = "";
            }

            // Replaced on every call, so calling without a callback clears any earlier one;
            // BtAction invokes it through null checks.
            ButtonAction = buttonAction;
        }

        /// <summary>
        /// ボタンタイプごとの動作
        /// </summary>
        protected override void BtAction()
        {
            // A press does nothing when the popup manager reports no open popup.
            PopupBase currentPopup = PopupManager.Instance.GetPopup();
            if (currentPopup == null) return;
            // Releases the input locks registered under this key; the bridge-gimmick lock is
            // released only on devices ranked below Desktop_Standard or when the 3D UI is active.
            Delta.Core.Utility.SingletonMonoBehaviour<Delta.Device.MoveController>.Instance.EnableControlStacker.Remove("ErrorPopupCreate");
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Desktop_Standard ||
                    SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableBridgeGimmickStacker.Remove("ErrorPopupCreate");
            }

            switch (ErrorState)
            {
                // The callback runs right after Close is requested, not in a close callback as in
                // Retry and Cancel.
                case State.Continue:

                    currentPopup.Close();
                    ButtonAction?.Invoke(this);

                    // In the main scene this also leaves fullscreen video, bridge view mode and
                    // camera mode, each only when its singleton exists.
                    if (SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.CurrentScene == Core.Utility.SceneManager.SceneName.Normerel_Main)
                    {
                        VideoSelector.ExitFullScreen();
                        if (SingletonMonoBehaviour<IW_Bridge>.HasInstance)
                        {
                            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ExitViewMode();
                        }

                        if (SingletonMonoBehaviour<CameraModeManager>.HasInstance)
                        {
                            SingletonMonoBehaviour<CameraModeManager>.Instance.ExitCameraMode();
                        }
                    }

                    break;

                case State.BackToTitle:
                    // Every step runs in the callback after all popups have closed, and the change
                    // to the start scene comes last.
                    PopupManager.Instance.CloseAllPopup(() =>
                    {
                        //アバター情報破棄
                        SingletonMonoBehaviour<IW_Bridge>.Instance.ClearCachedAvatar("");

                        //編集モードの時は、編集モードUI破棄
                        if (SingletonMonoBehaviour<EditModeManager>.HasInstance)
                        {
                            SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.HideEditMenuCanvas();
                        }

                        ButtonAction?.Invoke(this);

                        if (SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.CurrentScene == Core.Utility.SceneManager.SceneName.Normerel_Main)
                        {
                            //サムネイル棚位置初期化
                            ThumbnailManager.Instance.ThumbnailManageClean();
                            VideoSelector.ExitFullScreen();
                            // Unlike the Continue branch, this also checks BridgeGimmick for null
                            // before leaving view mode.
                            if (SingletonMonoBehaviour<IW_Bridge>.HasInstance && SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null)
                            {
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ExitViewMode();
                            }

                            if (SingletonMonoBehaviour<CameraModeManager>.HasInstance)
                            {
                                SingletonMonoBehaviour<CameraModeManager>.Instance.ExitCameraMode();
                            }
                        }

                        SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.ChangeStartScene();
                    });
                    break;
                // Both states close only the current popup and run the callback once it has
                // closed.
                case State.Retry:
                case State.Cancel:
                    currentPopup.Close(() =>
                    {
                        ButtonAction?.Invoke(this);
                    });
                    break;

                //チケット選択画面に戻る
                case State.BackToTicketMenu:
                    // Leaves camera mode after the callback, then hands control to the main
                    // scene's ticket menu.
                    PopupManager.Instance.CloseAllPopup(() =>
                    {
                        ButtonAction?.Invoke(this);

                        if (SingletonMonoBehaviour<CameraModeManager>.HasInstance)
                        {
                            SingletonMonoBehaviour<CameraModeManager>.Instance.ExitCameraMode();
                        }
                        SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();
                    });

                    break;

                case State.EndApp:
                    // Only closes every popup and runs the callback; no scene reset happens here.
                    PopupManager.Instance.CloseAllPopup(() =>
                    {
                        ButtonAction?.Invoke(this);
                    });
                    break;

                default:
                    // Reached for None or for any state without a branch; the press then only logs
                    // a warning.
                    Debug.LogWarning("Not set button state : " + this.name);
                    break;
            }
        }
    }
}

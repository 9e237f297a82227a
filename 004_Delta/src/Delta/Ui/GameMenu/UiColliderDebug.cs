/*
 * Runs one debug or menu action, chosen per button in the Inspector, as the action of a
 * UiColliderButton. BtAction plays the pressed animation when the button uses animation
 * transitions, looks up a MenuOption in the scene and switches on buttonState. Several states
 * forward to MenuOption handlers. Others call managers directly to respawn, toggle the debug
 * display, clear caches or open a web view.
 */
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;
using Delta.Ui.Common;
using IwSdk.Common;
using Delta.Network.UpDown;
using Delta.Core.Asset_Bundle;
using Delta.Network.Master;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.Webview;

namespace Delta.Ui.GameMenu
{
    public class UiColliderDebug : UiColliderButton
    {
        /// <summary>
        /// Defaults to None, which logs a warning on each press until a state is chosen.
        /// </summary>
        [SerializeField]
        private State buttonState = State.None;

        /// <summary>
        /// Unity stores serialized enum fields by their integer value, so inserting or reordering
        /// members changes which action existing buttons perform.
        /// </summary>
        private enum State
        {
            Respwan,            // リスポーン
            DebugFPS,           // デバッグモードをオン
            ChangeFPSTPS,       // カメラ視点変更
            AppQuit,            // 戻る
            GoToLogin,          // ログイン画面に戻る
            World0300,          // 最初のスポーン場所に戻る
            DebugLobby,         // Lobbyに入室
            DebugCacheClear,    // キャッシュクリア
            TwoEyes,            // 両眼視を決定
            None,
            BlockWI,            // WIとの通信をブロック
            DebugMirror,        // ミラーでリワインド・オリジナル映像の確認
            AccountLink,        // アカウント連携
            Webview,            // Webview
        }

        /// <summary>
        /// アクション部分.
        /// </summary>
        protected override void BtAction()
        {
            // Expects a Button on this object. The pressed trigger is played only for animation
            // transitions.
            var button = GetComponent<UnityEngine.UI.Button>();

            if (button.transition == UnityEngine.UI.Selectable.Transition.Animation)
            {
                button.animator.Play(button.animationTriggers.pressedTrigger);
            }

            // Branches that need menuOption do nothing when no MenuOption is present in the scene.
            MenuOption menuOption = UnityEngine.Object.FindObjectOfType<MenuOption>();

            switch (buttonState)
            {
                case State.Respwan:
                    SingletonMonoBehaviour<MoveManager>.Instance.ResSpwan();
                    break;
                case State.DebugFPS:
                    // Flips the active state of the device camera's first child. The new state is
                    // reported to the bundle loader only when the bridge and its loader component
                    // both exist.
                    DeviceTypeManager.Instance.Camera_.transform.GetChild(0).gameObject.SetActive(!DeviceTypeManager.Instance.Camera_.transform.GetChild(0).gameObject.activeSelf);
                    if (IW_Bridge.Instance != null && IW_Bridge.Instance.GetComponent<IW_AsyncBundleLoader>() != null)
                    {
                        IW_Bridge.Instance.GetComponent<IW_AsyncBundleLoader>().DevelopDisplay(DeviceTypeManager.Instance.Camera_.transform.GetChild(0).gameObject.activeSelf);
                    }
                    break;
                case State.ChangeFPSTPS:
                    if (menuOption)
                    {
                        menuOption.OnClickCahangeFPSTPS();
                    }
                    break;
                case State.AppQuit:
                    if (menuOption)
                    {
                        menuOption.OnClikcExit();
                    }
                    break;
                case State.GoToLogin:
                    if (menuOption)
                    {
                        menuOption.OnClickComeBackLogin();
                    }
                    break;
                case State.World0300:
                    if (menuOption)
                    {
                        menuOption.OnClickRespawn();
                    }
                    break;
                case State.DebugCacheClear:
                    // Clears the file-loader, PDF and thumbnail cache folders, then the asset
                    // bundle and master data caches.
                    ThreadFileLoaderManager.DeleteCacheFolder();
                    IW_BridgeGimmick.DeletePDFCacheFolder();
                    IW_BridgeGimmick.DeleteThumbnailCacheFolder();

                    AssetBundleManager.Instance.ClearAllAssetBundleCaches();
                    MasterDataManager.Instance.DeleteAllCache();
                    break;
                case State.TwoEyes:
                    if (menuOption)
                    {
                        menuOption.OnClickChangeTwoEyes();
                    }
                    break;
                case State.Webview:
                    // Opens a full web view at a fixed path under the configured server URL.
                    WebviewControl.Instance.WebviewIndicate_Full(WebviewControl.Instance.ServerURL + "web_view/news/list?language=1");
                    break;
                    
                default:
                    // DebugLobby, BlockWI, DebugMirror and AccountLink have no action and stay
                    // silent. Among the current members, only None reaches the warning, which
                    // names the object.
                    if (buttonState != State.DebugLobby &&
                        buttonState != State.BlockWI &&
                        buttonState != State.DebugMirror &&
                        buttonState != State.AccountLink)
                    {
                        UnityEngine.Debug.LogWarning("Not Set Button State : " + name);
                    }
                    break;
            }
        }
    }
}

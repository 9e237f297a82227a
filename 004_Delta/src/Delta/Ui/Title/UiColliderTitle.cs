/*
 * Decides what a title-screen press does: enter the main scene directly, check the saved account
 * token with the server first, or open the account login popup. In the default flow with automatic
 * account registration, it enables auto-login and changes scene without any request. Otherwise it
 * sends an account/token_check request. The returned enable flag is stored in
 * AppConfig.AccountTokenCheck and chooses the next step inside the request callback. The avatar
 * benchmark is stopped on every path. AutoStart runs the same logic without a press.
 */
using Delta.Avatar;
using Delta.Avatar.Benchmark;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using UnityEngine;

namespace Delta.Ui.Title
{
    public class UiColliderTitle : UiColliderButton
    {
        protected override void BtAction()
        {
            // Only the Default flow type has a special case; every other type goes straight to the
            // event-code check.
            switch (AppConfig.flowType)
            {
                case (AppConfig.FlowType.Default):
                    // In automatic registration mode, the auto-login flag is saved and the scene
                    // changes inside the fade-out callback, with no token check.
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode ==
                        DeviceTypeManager.AccountRegistrationMode.Auto)
                    {
                        SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
                        {
                            SaveDataManager.SetBool_Environment("AutoLoginEnabled", true);
                            SaveDataManager.Save_Environment();
                            SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
                        });
                        // Called here because the return skips the StopBenchmark call at the end
                        // of the method.
                        SingletonMonoBehaviour<BenchmarkAvatar>.Instance.StopBenchmark();
                        return;
                    }

                    // Default flow without automatic registration continues to the event-code or
                    // token-check paths below.
                    break;
            }

            if (UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                if (UniversalDeepLinkManager.IsGuestDirectLink)
                {
                    /* ゲストイベントモードを有効にする */
                    string accountToken = SaveDataManager.GetString_Environment("AccountToken", "");
                    // Missing values are read as empty strings and sent as they are.
                    string characterUuid = SaveDataManager.GetString_Environment("CharacterUuid", "");
                    // The save key includes the registration mode's name, so each mode keeps its
                    // own device UUID, for example Delta_DeviceUUID_Auto for Auto.
                    string deviceUUID =
                        SaveDataManager.GetString_Environment($"Delta_DeviceUUID_{SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode}",
                            "");

                    BaseRequestData data = AccountTokenCheckContainer.GetRequestData(Application.version,
                        (int)SingletonMonoBehaviour<DeviceTypeManager>.getInstance.RequestDevice,
                        deviceUUID, characterUuid, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo
                            .GetData().location, accountToken);

                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("account/token_check",
                        WebRequestManager.ReceiveType.Json, data, () =>
                        {
                            // The callback reads the response from WebRequestManager.JsonText
                            // instead of receiving it as an argument.
                            var accountTokenCheckResponse =
                                AccountTokenCheckContainer.GetResponse(
                                    SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                            AppConfig.AccountTokenCheck =
                                accountTokenCheckResponse.__dat.enable;

                            SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
                            {
                                // On the guest path, both results enter the main scene. A disabled
                                // token only saves auto-login and forced account-name entry first.
                                if (!accountTokenCheckResponse.__dat.enable)
                                {
                                    SaveDataManager.SetBool_Environment("AutoLoginEnabled", true);
                                    SaveDataManager.SetBool_Environment("ForceInputAccountName", true);
                                    SaveDataManager.Save_Environment();
                                }

                                SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName
                                    .Normerel_Main);
                            });
                        });
                }
                else
                {
                    /* ゲストイベント後に紐付いていた場合、そのままワールドに入る */
                    SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
                }
            }
            else
            {
                {
                    // Builds the same token_check request as the guest branch, but handles the
                    // result differently.
                    string accountToken = SaveDataManager.GetString_Environment("AccountToken", "");
                    string characterUuid = SaveDataManager.GetString_Environment("CharacterUuid", "");
                    string deviceUUID =
                        SaveDataManager.GetString_Environment($"Delta_DeviceUUID_{SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode}",
                            "");

                    BaseRequestData data = AccountTokenCheckContainer.GetRequestData(Application.version,
                        (int)SingletonMonoBehaviour<DeviceTypeManager>.getInstance.RequestDevice,
                        deviceUUID, characterUuid, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo
                            .GetData().location, accountToken);

                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("account/token_check",
                        WebRequestManager.ReceiveType.Json, data, () =>
                        {
                            var accountTokenCheckResponse =
                                AccountTokenCheckContainer.GetResponse(
                                    SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                            AppConfig.AccountTokenCheck =
                                accountTokenCheckResponse.__dat.enable;

                            if (accountTokenCheckResponse.__dat.enable)
                            {
                                // A valid token closes all popups before fading out, so no popup
                                // stays open while the scene changes.
                                PopupManager.Instance.CloseAllPopup(() =>
                                {
                                    SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
                                    {
                                        SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
                                    });
                                });
                                return;
                            }
                            else
                            {
                                /* ログイン済みでトークン/キャラが使えない/存在しないと判定された場合 */
                                if (AppConfig.AutoLoginEnabled)
                                {
                                    // An invalid token with auto-login already enabled still
                                    // enters the main scene.
                                    SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(() =>
                                    {
                                        SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName
                                            .Normerel_Main);
                                    });
                                }
                                else
                                {
                                    //アカウント情報のみあって落ちてるかもしれないので、ログインを促す
                                    if (AppConfig.EasyLoginEnabled)
                                    {
                                        // Both EasyLoginEnabled branches open the same login popup
                                        // prefab, and the title scene stays loaded.
                                        var popupAc = (PopupLoginAccount)PopupManager.Instance.OpenPopup(
                                            "Prefab/Menu/PopUp/AccountLoginPopup");
                                    }
                                    else
                                    {
                                        var popupAc = (PopupLoginAccount)PopupManager.Instance.OpenPopup(
                                            "Prefab/Menu/PopUp/AccountLoginPopup");
                                    }
                                }
                            }
                        });
                }
            }

            // Runs as soon as a request has been started, without waiting for its callback, on
            // every path except the early return in automatic registration mode.
            SingletonMonoBehaviour<BenchmarkAvatar>.Instance.StopBenchmark();
        }

        public void AutoStart()
        {
            // Lets other code trigger exactly the same branching and scene or popup outcome as a
            // press.
            BtAction();
        }
    }
}

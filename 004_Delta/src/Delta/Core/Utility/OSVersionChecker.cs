/*
 * Runs a one-time check of the operating system at startup and then hands control back through a
 * callback. The constructor does all the work. It goes straight to the callback when the check
 * already ran or the app runs as cloud gaming. Otherwise it tests SystemInfo.operatingSystem with
 * CheckOSVersionForWindows and, if that fails, shows a three-button warning popup whose OK button
 * continues. Because versionChecked is static and shared by every instance, later constructions
 * only invoke the callback.
 */
using Delta.Core.Language;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Core.Utility
{
    /// <summary>
    /// OS versionチェック
    /// </summary>
    public class OSVersionChecker
    {
        /// <summary>すでにチェック済みの情報を保持しておく</summary>
        public static bool versionChecked = false;

        public OSVersionChecker(UnityAction callback)
        {
            ActionLogger.Message("OSVersionChecker() : Start");
            ActionLogger.Message("OSVersionChecker() : 1");
            if(versionChecked || AppConfig.IsCloudGaming)
            {
                ActionLogger.Message("OSVersionChecker() : 1-1-1");
                callback?.Invoke();
                ActionLogger.Message("OSVersionChecker() : 1-1-2");
                return;
            }
            versionChecked = true;
            // Any string that does not pass the Windows test counts as old here, including one
            // reported by a non-Windows system.
            bool isOSVersionOld = !CheckOSVersionForWindows();
            ActionLogger.Message("OSVersionChecker() : 2");
            if (isOSVersionOld)
            {
                ActionLogger.Message("OSVersionChecker() : 2-1-1");
                string openURL = "";
                string linkButtonText = "";
                if (AppConfig.projectId == AppConfig.ProjectId.WORK)
                {
                    linkButtonText = "推奨スペックはこちら";
                    openURL = "https://support.example/help/28";
                }
                else
                {
                    linkButtonText = "推奨スペックはこちら";
                    openURL = "https://support.example/help/28";
                }

                string titleStr = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_warning");
                string messageStr = string.Format("この端末のOSは {0} です。\n\n必要動作環境を満たしていないスペックの可能性があります。\n動作の保証やサポートの適用外となる場合がありますのでご了承ください。", SystemInfo.operatingSystem);

                // Continuing is left to the popup: the callback runs only when OK is pressed. If
                // OpenPopup returns null, nothing on this path invokes the callback.
                Common3ButtonPopup popup = PopupManager.Instance.OpenPopup<Common3ButtonPopup>("Prefab/Menu/_Main/PopupCommon_3Button", false, false);
                popup?.Initialize
                (
                    titleStr,
                    messageStr,
                    btn1: new Common3ButtonPopup.Param
                    (
                        _title: ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        _action: () =>
                        {
                            callback?.Invoke();
                        },
                        close: true,
                        _se: "se_common_ok",
                        _width: -1.0f
                    ),
                    btn3: new Common3ButtonPopup.Param
                    (
                        _title: linkButtonText,
                        _action: () =>
                        {
                            // The link button is created with close set to false, so opening the
                            // page leaves the popup up and OK must still be pressed to continue.
                            if(!string.IsNullOrEmpty(openURL))
                            {
                                Application.OpenURL(openURL);
                            }
                        },
                        close: false,
                        _se: "se_common_ok",
                        _width: 460.0f
                    )
                );
                ActionLogger.Message("OSVersionChecker() : 2-1-2");
            }
            else
            {
                ActionLogger.Message("OSVersionChecker() : 2-2-1");
                callback?.Invoke();
                ActionLogger.Message("OSVersionChecker() : 2-2-2");
            }
            ActionLogger.Message("OSVersionChecker() : End");
        }

        private bool CheckOSVersionForWindows()
        {
            // Lower-cases the string and splits it on spaces. It then needs "windows" as the first
            // token, "10" or "11" as the second, and a "64bit" token anywhere. For example
            // "Windows 11 (10.0.22631) 64bit" gives true, while a Windows 8 or 32bit string gives
            // false.
            string[] ary = SystemInfo.operatingSystem.ToLower().Split(' ');
            bool check = false;
            if (2 <= ary.Length)
            {
                if (ary[0] == "windows")
                {
                    if (ary[1] == "10" || ary[1] == "11")
                    {
                        foreach (var item in ary)
                        {
                            if (item == "64bit")
                            {
                                check = true;
                                break;
                            }
                        }
                    }
                }
            }
            return check;
        }

        private bool CheckOSVersionForMac()
        {
            // Passes when the string reads "mac os x <version>" and that version compares at or
            // above 10.13; for example "Mac OS X 10.15.7" gives true. System.Version throws when
            // the fourth token is not a dotted number.
            System.Version verMax = new System.Version("10.13");
            string[] ary = SystemInfo.operatingSystem.ToLower().Split(' ');
            bool check = false;
            if (4 <= ary.Length)
            {
                if (ary[0] == "mac" && ary[1] == "os" && ary[2] == "x")
                {
                    System.Version ver = new System.Version(ary[3]);
                    if (0 <= ver.CompareTo(verMax))
                    {
                        check = true;
                    }
                }
            }
            return check;
        }
    }

    
}

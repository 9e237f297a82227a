/*
 * Checks keyboard shortcuts each frame and picks one handler by modifier: left Shift first, then
 * left Control or left Command, then no modifier. Only the Shift handler acts, on Shift+C.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.XR;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using Frontier.VtClient;
using Delta.VtClient;
using Delta.Ui.GameMenu;
using Delta.Webview;

namespace Delta.Device
{
    public class KeybordShortCut : MonoBehaviour
    {
        void Update()
        {
            //キーボード判定

            //Shift + 何か
            if (Input.GetKey(KeyCode.LeftShift))
            {
                CheckShiftShortCut();
            }
            //Ctrl + 何か
            else
            if (Input.GetKey(KeyCode.LeftControl) ||
                Input.GetKey(KeyCode.LeftCommand)
                )
            {
                CheckCtrlShortCut();
            }
            else
            //なにもせず
            {
                CheckShortCut();
            }
        }

        // ここから下はLeft,Right OSX,WindowsのKey入力がされているのかどうか

        private void CheckShiftShortCut()
        {
            if (Input.GetKeyDown(KeyCode.C))
            {
                // Shift+C leaves camera mode when a CameraModeManager exists. It turns focus mode
                // off, exits camera mode, disables the footer's camera button and switches the
                // camera UI off.
                if (!SingletonMonoBehaviour<CameraModeManager>.HasInstance) return;
                SingletonMonoBehaviour<CameraUIManager>.Instance.DisableFocusMode();
                SingletonMonoBehaviour<CameraModeManager>.Instance.ExitCameraMode();
                MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.Camera, false);
                SingletonMonoBehaviour<CameraUIManager>.Instance.SetUISwitch(false);
            }
        }

        private void CheckCtrlShortCut()
        {
        }

        private void CheckShortCut()
        {
        }
    }

}

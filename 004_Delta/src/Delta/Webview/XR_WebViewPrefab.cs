/*
 * Decides on each pointer press whether the web view accepts clicks and scrolling. A ray from the
 * device camera through the mouse position, reaching 30 units, turns both off when it hits a
 * UiColliderOtherPlayer and on for any other hit. A miss keeps the last setting.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.GameMenu;
using UnityEngine;
using Vuplex.WebView;

namespace Delta.Webview
{
    public class XR_WebViewPrefab : WebViewPrefab
    {
        protected override void InputDetector_PointerDown(object sender, PointerEventArgs eventArgs)
        {
            if (Physics.Raycast(SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 30f))
            {
                UiColliderOtherPlayer uiColliderSelf = hit.collider.gameObject.GetComponent<UiColliderOtherPlayer>();
                if (uiColliderSelf != null)
                {
                    ClickingEnabled = false;
                    ScrollingEnabled = false;
                }
                else
                {
                    Debug.Log("Ray HIT");
                    ClickingEnabled = true;
                    ScrollingEnabled = true;
                }
            }
            // The base handler runs after the flags are set, so it sees this press's decision.
            base.InputDetector_PointerDown(sender, eventArgs);
        }

    }
}

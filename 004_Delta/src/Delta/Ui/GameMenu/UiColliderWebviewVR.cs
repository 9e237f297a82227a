/*
 * Forwards pointer input on a 3D webview surface to a Vuplex WebViewPrefab: while pointing, the
 * hit texture coordinate is stored, and on press a click is sent at that point.
 */
using UnityEngine;
using Delta.Ui.Common;
using Vuplex.WebView;
using Delta.Device;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// VR状態でのウェブビューボタン制御.
    /// </summary>
    public class UiColliderWebviewVR : UiColliderBase
    {
        /// <summary>ウェブビュープレファブ.</summary>
        [SerializeField]
        private WebViewPrefab _webViewPrefab;

        /// <summary>押下座標.</summary>
        public Vector2 HitPos;

        private void Start()
        {
            // Switches itself off on devices at or after ONESTOREvr in the Device enum order when
            // ui3D is false.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.ONESTOREvr
                && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                this.enabled = false;
            }
        }

        /// <summary>動作継続処理.</summary>
        public override void ButtonAction_stay()
        {
            HitPos = Hit.textureCoord;
        }

        /// <summary>ボタンアクション実行.</summary>
        /// <param name="t">親トランスフォーム.</param>
        public override void ButtonAction_play(Transform t = null)
        {
            // Uses 1 - y so the stored coordinate's vertical axis is reversed; a hit at (0.3, 0.8)
            // clicks at (0.3, 0.2).
            _webViewPrefab.WebView.Click(new Vector2(HitPos.x, 1f - HitPos.y));
        }

        /// <summary>スクロール実行.</summary>
        /// <param name="scrollDelta">スクロールの増減量.</param>
        public void Scroll(Vector2 scrollDelta)
        {
            _webViewPrefab.WebView.Scroll(scrollDelta);
        }
    }
}

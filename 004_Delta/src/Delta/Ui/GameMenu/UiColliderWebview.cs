/*
 * Webview toolbar button that sends one navigation command to the WebviewControl singleton
 * according to its ActionType: forward, back, reload or close. It initializes itself in Start
 * instead of waiting to be called.
 */
using UnityEngine;
using Delta.Ui.Common;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Webviewで使用するボタン制御のクラス.
    /// </summary>
    public class UiColliderWebview : UiColliderButton
    {
        /// <summary>クリック時の処理を登録.</summary>
        [SerializeField]
        private ActionType type_;

        /// <summary>初期化実行.</summary>
        /// <returns>成功時True.</returns>
        public override bool Initialize()
        {
            // Initializes a NodeBase on the same object with null rather than running
            // base.Initialize, and always returns true.
            NodeBase nodeBase = this.GetComponent<NodeBase>();
            if (nodeBase)
            {
                nodeBase.Initialize(null);
            }

            return true;
        }

        private void Start()
        {
            Initialize();
        }

        /// <summary>クリック時アクション.</summary>
        protected override void BtAction()
        {
            switch (type_)
            {
                case ActionType.Forward:
                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.GoForward();
                    break;
                case ActionType.Back:
                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.GoBack();
                    break;
                case ActionType.Reload:
                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.Reload();
                    break;
                case ActionType.Close:
                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.Close();
                    break;
                // None, or any value outside the enum, closes the webview just like Close.
                default:
                    SingletonMonoBehaviour<Webview.WebviewControl>.Instance.Close();
                    break;
            }
        }

        /// <summary>実行するタイプ.</summary>
        public enum ActionType
        {
            None,
            Close,
            Back,
            Forward,
            Reload,
        }
    }
}

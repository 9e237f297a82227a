/*
 * Wires the attached Button's click to MoveManager.Jump. The listener is added on enable and
 * removed on disable, so repeated enable cycles don't stack duplicate listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;

namespace Delta.Device
{
    // ジャンプボタン用コンポーネント
    [RequireComponent(typeof(Button))]
    public class SmartphoneJumpButton : MonoBehaviour
    {
        private Button jumpButton = null;
        private MoveManager moveManager = null;

        private void OnEnable()
        {
            this.jumpButton = base.GetComponent<Button>();
            this.jumpButton?.onClick.AddListener(OnClick);

            // Looked up on each enable, so OnClick uses the instance current at that time.
            moveManager = SingletonMonoBehaviour<MoveManager>.Instance;
        }

        private void OnDisable()
        {
            this.jumpButton?.onClick.RemoveListener(OnClick);
        }

        // ボタン押下イベント
        private void OnClick()
        {
            moveManager.Jump();
        }
    }
}

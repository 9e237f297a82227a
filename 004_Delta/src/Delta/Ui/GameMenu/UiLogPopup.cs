using System;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// A chat log line taken out of the log: it holds a copy of the line, and when it goes away it
    /// hands the original back through destroyAction_.
    /// </summary>
    public class UiLogPopup : MonoBehaviour
    {
        public Action<UiRTLogNode> destroyAction_;

        private UiRTLogNode original_;

        public void CreateLogNodeClone(GameObject node)
        {
            original_ = node.GetComponent<UiRTLogNode>();
            Instantiate(node, transform, false);
        }

        private void OnDestroy()
        {
            destroyAction_?.Invoke(original_);
        }
    }
}

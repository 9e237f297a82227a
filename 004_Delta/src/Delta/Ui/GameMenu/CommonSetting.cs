/*
 * Builds a popup with up to MAX_NUM labeled buttons, one per dictionary entry. The key becomes the
 * label and the Action becomes the click callback.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 共通設定系ポップアップ（最大4件）
    /// </summary>
    public class CommonSetting : PopupBase
    {
        [SerializeField]
        GameObject nodeButton;

        [SerializeField]
        Transform nodeParent;

        public const int MAX_NUM = 4;

        public void Initialize(Dictionary<string, Action> dic)
        {
            // With more than four entries the method returns at once and no buttons are created.
            if (dic.Count > MAX_NUM) return;

            foreach (var p in dic)
            {
                // Buttons appear in the dictionary's enumeration order.
                var obj = Instantiate(nodeButton, nodeParent);
                var but = obj.GetComponent<Common.UiColliderButton>();
                but.Callback = new UnityAction(p.Value);
                but.SetText = p.Key;
            }
        }

        public void Cancel()
        {
            Close();
        }
    }
}

/*
 * Shows one day in a calendar grid. SetInfo puts the day number in place, keeps the selection
 * callback and highlights today in large red text. A click plays a sound and hands the day's text,
 * such as "14", to the callback.
 */
using System;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Sound;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class NodeCalendar : NodeBase
    {
        [SerializeField]
        private Text day;
        [SerializeField]
        private UiColliderNode uiCollider;
        private Action<string> selectFunc;

        public void SetInfo(int day, Action<string> selectFunc, bool isToday = false)
        {
            this.selectFunc = selectFunc;
            this.day.text = day.ToString();
            uiCollider.Initialize();
            if (isToday)
            {
                // The today highlight is applied only when isToday is true, and this method never
                // resets it.
                this.day.fontSize = 35;
                this.day.color = Color.red;
            }

        }

        public override void OnClickNode()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            if (selectFunc != null)
            {
                // The callback receives the label's text rather than the integer, so day 7 arrives
                // as "7".
                selectFunc(day.text);
            }
        }
    }
}

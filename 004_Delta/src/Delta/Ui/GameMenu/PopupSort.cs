/*
 * Lets the user pick a sort type from toggle buttons and reports it on confirm. Initialize numbers
 * each button by its index and records the pressed index in selectNo. Decision passes selectNo to
 * the callback and closes.
 */
using System;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class PopupSort : PopupBase
    {
        [SerializeField] private UiColliderSortEvent[] sortButton;

        private int selectNo;

        private Action<int> sortFunc;

        public void Initialize(int selectType, Action<int> sortFunc)
        {
            this.sortFunc = sortFunc;

            var length = sortButton.Length;
            for (int i = 0; i < length; i++)
            {
                if (i >= sortButton.Length)
                {
                    break;
                }
                sortButton[i].isNo = i;
                sortButton[i].customAction = (no) =>
                {
                    selectNo = no;
                };
            }
            
            // The incoming type is kept even when it is not below the button count. In that case
            // no button is toggled, and Decision returns that value unless a button is pressed.
            selectNo = selectType;
            if (selectNo < length)
            {
                sortButton[selectNo].isToggleOn = true;
            }
        }

        public void Decision()
        {
            //選択したタイプをソート
            if (sortFunc != null)
            {
                sortFunc(selectNo);
            }
            Close();
        }
    }
}

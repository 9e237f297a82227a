/*
 * Wires each tab button to open the page keyed by the name of the MyInfoType at that button's
 * array index.
 */
using System;
using UnityEngine;

using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class MyInfoGroup : PageGroup
	{
		public enum MyInfoType
		{
			Profile,
			Community,
			MyItem,
			Gacha,
			Shop
		}

        [SerializeField, EnumNamedArray(typeof(MyInfoType))]
        private UiColliderCallbacker[] btns;
        
		public void Initialize()
		{
            for (var i = 0; i < btns.Length; ++i)
            {
                // The value is copied into a local declared inside the loop, so each closure keeps
                // its own value. For example, btns[2] maps to MyItem and opens "MyItem".
                var type = (MyInfoType)Enum.ToObject(typeof(MyInfoType), i);
                btns[i].Callback = () => Open(type.ToString(), false);
            }
		}
	}
}

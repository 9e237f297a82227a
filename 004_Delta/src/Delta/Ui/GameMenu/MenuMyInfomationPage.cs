/*
 * Runs the player's info menu page. Init runs once: it prepares the MyInfoGroup tabs and the
 * avatar preview and wires the close and back buttons. EnterAction runs on each entry: it opens
 * the tab named by menuType, turns the avatar preview on and reapplies the stored display mode.
 * The display mode shows funcGroup only for Other and is passed on to OnDisplayChanged listeners.
 */
using System.Collections;
using UnityEngine;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class MenuMyInfomationPage : PageBase
	{
		public enum DisplayType
		{
			Self,
			Other
		}

		public delegate void DisplayDelegate(DisplayType display);

		public MyInfoGroup.MyInfoType menuType { get; set; }

        [SerializeField]
        private MyInfoGroup myInfoGroup;

        [SerializeField]
        private UiPreviewMenu preview;

        [SerializeField]
        private UiColliderCallbacker closeBtn;

        [SerializeField]
        private UiColliderCallbacker backBtn;

        [SerializeField]
        private GameObject funcGroup;

        public DisplayType Display { get; private set; }

		public DisplayDelegate OnDisplayChanged;

		public void SetDisplayType(DisplayType type)
		{
			Display = type;
			funcGroup.SetActive(Display == DisplayType.Other);
			if (OnDisplayChanged != null)
			{
				OnDisplayChanged(type);
			}
		}

		protected override IEnumerator Init()
		{
			myInfoGroup.Initialize();
			preview.Init();
			closeBtn.Callback = delegate
			{
				MenuInstance.Instance.CloseMenu();
			};
			backBtn.Callback = delegate
			{
				PageGroup.Back(null);
			};
			yield return null;
		}

		protected override IEnumerator EnterAction()
		{
			// menuType.ToString() gives the enum name, so Gacha opens the page keyed "Gacha", the
			// same key MyInfoGroup's buttons use.
			myInfoGroup.Open(menuType.ToString(), false);
			preview.ActivateAvatarPreview();
			// Passing the stored value back in syncs funcGroup again and notifies listeners again
			// each time the page is entered.
			SetDisplayType(Display);
			yield return null;
		}
    }
}

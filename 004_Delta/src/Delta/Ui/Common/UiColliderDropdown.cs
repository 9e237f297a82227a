/*
 * Extends UiColliderButton so that its click action opens the Dropdown on the same object and adds
 * a UiColliderToggleCallbacker to each active Toggle in the list that opens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	public class UiColliderDropdown : UiColliderButton
	{
		public Dropdown ColliderDropdown { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			ColliderDropdown = GetComponent<Dropdown>();
		}

		protected override void BtAction()
		{
			ColliderDropdown.Show();

			// Show runs first so that the option toggles exist when they are collected, and the
			// false argument leaves out inactive toggles.
			var toggles = GetComponentsInChildren<Toggle>(false);
			foreach (var toggle in toggles)
			{
				toggle.gameObject.AddComponent<UiColliderToggleCallbacker>();
			}
		}
	}
}

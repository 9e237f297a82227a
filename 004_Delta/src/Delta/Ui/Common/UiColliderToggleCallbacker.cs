/*
 * Toggle variant in which a press flips the Toggle, and the Toggle's onValueChanged listener then
 * calls ButtonClickAction. By default only a change to on triggers the callback. SetOn and any
 * other change to isOn go through the same listener.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Delta.Ui.Common
{
    [RequireComponent(typeof(Toggle))]
	public class UiColliderToggleCallbacker : UiColliderButton
	{
		public bool IsCallCallbackWhenToggleOnOnly { get; set; } = true;

		private Toggle toggle;
		public Toggle GetToggle => toggle;
		
		protected override void Awake()
		{
			toggle = GetComponent<Toggle>();
			if (toggle)
				toggle.onValueChanged.AddListener(OnToggleValueChanged);
		}

		public override void ButtonAction_play(Transform t = null)
		{
			base.ButtonAction_play(null);
			// The base play runs first, then the flip, which triggers OnToggleValueChanged.
			toggle.isOn = !toggle.isOn;
		}
		
		void OnToggleValueChanged(bool isOn)
		{
			if (!isOn && IsCallCallbackWhenToggleOnOnly)
				return;
			ButtonClickAction();
		}

		public void SetOn()
		{
			toggle.isOn = true;
		}

	}
}

using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Sound;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui;
using Delta.Core.Analytics;

namespace Delta.Ui.Common
{
	/// <summary>
	/// ボタン.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class UiColliderTutrial : UiColliderButton
	{
	}
}

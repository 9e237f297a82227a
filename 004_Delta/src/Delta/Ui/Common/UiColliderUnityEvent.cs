using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	/// <summary>
	/// Button or Toggle用の、OnClickなどの仕組みを分解したViveの判定に沿ったコンポーネント。
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class UiColliderUnityEvent : UiColliderButton
	{
	}
}

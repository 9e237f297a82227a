/*
 * A collider button which, when pressed, gives its own InputField to the UI_Keyboard singleton and
 * brings the VR keyboard in front. The serialized buttonState must be InputField for this to
 * happen.
 */
using UnityEngine;
using UnityEngine.UI;
using VRUIParts;
using Delta.Core.Utility;

namespace Delta.Ui.Common
{
	/// <summary>
	/// インプットフィールド用のクラスです。
	/// </summary>
	public class UiColliderInputField : UiColliderButton
	{

        #region Enum

		public enum State
		{
			InputField,
			None,
		}
		#endregion

		#region Member

		[SerializeField]
		private State buttonState = State.None;
		#endregion
		#region Method

		protected override void BtAction()
		{
			switch ( this.buttonState)
			{
								
				case State.InputField:
					InputField field =  base.GetComponent<InputField>();
					SingletonMonoBehaviour<UI_Keyboard>.Instance.Activate(field, false);
					SingletonMonoBehaviour<UI_Keyboard>.Instance.SetVRKeyboardFront();
					break;
				case State.None:
				default:
					// The serialized default is None, so an unconfigured instance ends up here;
					// its name is logged so it can be found.
					Debug.LogWarning("Not Set Button State : "+this.name);
					break;
			}
		}
		#endregion
	}
}

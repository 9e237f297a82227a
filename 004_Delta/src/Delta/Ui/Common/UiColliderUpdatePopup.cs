/*
 * Update-popup button: when pressed with state UpdateURL, it calls SendUpdateURL on the
 * UpdatePopup singleton.
 */
using UnityEngine;
using Delta.Core.Utility;

namespace Delta.Ui.Common
{
	/// <summary>
	/// アップデートポップアップに置き換えるクラス
	/// </summary>
	public class UiColliderUpdatePopup : UiColliderButton
	{
		/// <summary>
		/// The only member has value 0, so an unset serialized field already selects it.
		/// </summary>
		enum State
		{
			UpdateURL,
		}
		
		#region Member

		[SerializeField]
		private State buttonState;
		#endregion

		#region Method
		protected override void BtAction()
		{
			switch ( this.buttonState)
			{
				case State.UpdateURL:
					SingletonMonoBehaviour<UpdatePopup>.Instance.SendUpdateURL();
					break;
			}
		}
		#endregion
	}
}

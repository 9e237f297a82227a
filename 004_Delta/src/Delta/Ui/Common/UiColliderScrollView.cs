/*
 * Collider component for scroll views. Pressing it runs BtAction, which does nothing for either
 * scroll orientation and logs a warning for None; the on, stay and release hooks are empty. Its
 * only extra effect is CheckCollider, which removes a BoxCollider2D on devices whose enum value is
 * at most RIFT.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.Ui.Common
{
	/// <summary>
	/// ScrollView用
	/// </summary>
	public class UiColliderScrollView : UiColliderBase
	{

        #region Enum

		public enum State
		{
			ScrollViewVertical,
			ScrollViewHorizontal,
			None,
		}
		#endregion

		#region Member

		[SerializeField]
		private State buttonState = State.None;
		#endregion

		#region PublicMethod

		/// <summary>
		/// Allows the orientation to be changed at run time, replacing the value serialized in the
		/// inspector.
		/// </summary>
		public State ScrollState
		{
			set
			{
				this.buttonState = value;
			}
            get
            {
                return this.buttonState;
            }
		}
		#endregion

		#region Method

		public override bool Initialize()
		{
			if (!base.Initialize())
				return false;
            
			return true;
		}

		/// <summary>
		/// IActionハンドラが押下(プレス)されたときに発行されます。
		/// </summary> 
		public override void ButtonAction_play( Transform t = null )
		{
			BtAction();
		}

		/// <summary>
		/// IActionハンドラがホバーまたはオンボタン状態で使用できるようになったとき発行されます。 
		/// </summary> 
		public override void ButtonAction_on()
		{
		}

		/// <summary>
		/// IActionハンドラがホバーまたはオンボタン状態で使用できなくなったとき発行されます。 
		/// </summary> 
		public override void ButtonAction_stay()
		{
		}

		/// <summary>
		/// IActionハンドラが離されたとき発行されます。 
		/// </summary> 
		public override void ButtonAction_release()
		{
		}
        void OnCollisionEnter(Collision collision)
        {

        }

		private void BtAction()
		{
			switch ( this.buttonState)
			{
				// Both orientations fall through to a single break, so pressing a configured
				// scroll view has no effect.
				case State.ScrollViewVertical:	// ボタン未使用
				case State.ScrollViewHorizontal:	// ボタン未使用
					break;
				case State.None:
				default:
					Debug.LogWarning("Not Set Button State : "+this.name);
					break;
			}
		}

		/// <summary>
		/// DestroyImmediate removes the collider within this call rather than at the end of the
		/// frame, so later GetComponent calls in the same frame no longer find it.
		/// </summary>
		public override void CheckCollider()	
		{
			// 2D Boxコライダーを削除する
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device <= DeviceTypeManager.Device.RIFT && (bool)base.GetComponent<BoxCollider2D>())
				DestroyImmediate(base.GetComponent<BoxCollider2D>());
		}
		#endregion
	}
}

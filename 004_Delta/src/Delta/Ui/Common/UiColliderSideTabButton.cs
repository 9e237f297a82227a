/*
 * Side-tab button with a serialized tab Type and icon. Pressing it passes the component itself to
 * callback_, so a single handler can read type to tell the tabs apart. Mask turns an optional
 * overlay object on or off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	[RequireComponent(typeof(Button))]
	public class UiColliderSideTabButton : UiColliderButton
	{
		public enum Type
		{
			User,
			Friend,
			Favorite,
			Block,
			Guild,
		}

		[SerializeField]
		private Image icon;
		public Image imgIcon { get { return this.icon; } }

		[SerializeField]
		private GameObject mask;
		
		[SerializeField]
		private Type _type;
		public Type type { get { return this._type; } }

		protected override void BtAction()
		{
			if (this.callback_ != null)
				this.callback_.Invoke( this );
		}

		public void Mask( bool isActive )
		{
			if (this.mask != null)
 				this.mask.SetActive( isActive );
		}
	}
}

/*
 * A selectable category entry. SetInfo stores the data and its callback, shows the name and
 * initializes the collider, and ChangeStyle switches the name color between the selected and
 * normal colors. A click plays a sound and hands the data and this node to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Delta.Ui.Common;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
	public class NodeSelectCategory : NodeBase
	{
		private SelectCategoryGridScrollData data ;

		[SerializeField]
		private Text name ;

		[SerializeField]
		private UiColliderNode uiCollider ;

		private Action<SelectCategoryGridScrollData, NodeSelectCategory> selectFunc ;

		[SerializeField]
		private Color selectedStyle ;

		[SerializeField]
		private Color normalStyle ;

		public void SetInfo( SelectCategoryGridScrollData _data )
		{
			data = _data ;
			selectFunc = _data.selectFunc ;
			name.text = _data.info.name ;
			uiCollider.Initialize();
		}

		/// <summary>
		/// 選択時に表示を切り替える
		/// </summary>
		public void ChangeStyle( bool isChangeToSelected )
		{
			if ( isChangeToSelected )
			{
				name.color = selectedStyle ;
			}
			else
			{
				name.color = normalStyle ;
			}
		}

		public override void OnClickNode()
		{
			IWAudioManager.Instance.PlaySound( "se_common_ok" );

			if ( selectFunc != null )
			{
				// Passing this node gives the callback a handle on which it can call ChangeStyle.
				selectFunc( data, this ) ;
			}
		}
	}
}

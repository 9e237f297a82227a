/*
 * One guest-list row. SetInfo copies a character's name and uuid into the row and ignores null,
 * and the delete button forwards to whatever onClickDeleteButton holds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Network.Container;

namespace Delta.Ui.GameMenu
{
	public class SelectGuestUser : NodeBase
	{
		[SerializeField]
		private Text name;

		public string characterUuid;

		public Action onClickDeleteButton;

		public string Name
		{
			get
			{
				return name.text;
			}
		}

		public void OnClickDeleteButton()
		{
			onClickDeleteButton?.Invoke();
		}

		public void SetInfo(CharacterData info)
		{
			if (info == null)
			{
				return;
			}
			name.text = info.name;
			characterUuid = info.characterUuid;
		}
	}
}

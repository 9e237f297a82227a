/*
 * Popup that waits while a ProfilePopup changes the local avatar. Initialize localizes its labels,
 * keeps the profile popup to watch and sets the after-close callback. Each frame, Update calls
 * Decision to close the popup once isChangingSelfAvatar is false. EnterAction wires the collider
 * callback to Decision, which gives a manual path to the same close.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Api;
using Delta.Network.Container;
using Delta.Ui.Common;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class WaitingForAvatarLoadingPopup : PopupBase
	{
		[SerializeField]
		private Text titleText = null;

		[SerializeField]
		private Text bodyText = null;

		[SerializeField]
		private UiColliderCallbacker callbacker = null;

		private Action onOkFunc;

		private ProfilePopup profilePopup_;

		[SerializeField]
		[EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_WAITINGFORAVATARLOADINGPOPUP))]
		private Text[] localizeTexts = null;

		public void Initialize(ProfilePopup profilePopup, Action afterClose = null)
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_WAITINGFORAVATARLOADINGPOPUP)));
			profilePopup_ = profilePopup;
			afterCloseAnimationCallback = afterClose;
		}

		private void Update()
		{
			// With a null profile popup, Update never closes the popup, and only the collider
			// callback can.
			if (!(profilePopup_ == null) && !profilePopup_.isChangingSelfAvatar)
			{
				Decision();
			}
		}

		public void Decision()
		{
			if (onOkFunc != null)
			{
				onOkFunc();
			}
			Close();
		}

		protected override IEnumerator EnterAction()
		{
			// The callback is set before the base enter animation runs, so a tap during that
			// animation already closes the popup.
			callbacker.Callback = Decision;
			yield return base.EnterAction();
		}

		protected override IEnumerator LeaveAction()
		{
			yield return base.LeaveAction();
		}
	}
}

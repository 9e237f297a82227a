/*
 * Shows a popup with a localized frame and a title and body set by the caller, and closes it
 * through Decision. The afterClose callback is stored in the base class's
 * afterCloseAnimationCallback. leaveAction is invoked only after the base LeaveAction coroutine
 * has finished.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui;

namespace Delta.Ui.Common
{
	public class Common0ButtonPopup : PopupBase
    {
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Text bodyText;

        [SerializeField]	//!< UIテキスト
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK))]
        private Text[] localizeTexts;

        private System.Action leaveAction_ = null;
        public void Initialize(string title, string body, System.Action afterClose = null, 
                                System.Action leaveAction = null)
        {
			// Applies localized strings to localizeTexts, passing the enum names in declaration
			// order so each array slot gets its label.
			Singleton<LocalizeTextManager>.
				Instance.SetUITexts(transform, localizeTexts, 
									Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK)));
			
            titleText.text = title;
            bodyText.text = body;
            // This is a PopupBase field, so the base class decides when the after-close callback
            // runs.
            afterCloseAnimationCallback = afterClose;
            leaveAction_ = leaveAction;
        }

        public void Decision()
        {
            Close();
        }

		protected override IEnumerator EnterAction()
		{
			yield return base.EnterAction();
		}

		protected override IEnumerator LeaveAction()
		{
			yield return base.LeaveAction();
			// 最後に渡されたコールバックを全部叩く
			leaveAction_?.Invoke();
		}
	}
}

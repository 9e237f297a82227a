/*
 * Shows an age confirmation popup whose OK button stays disabled until the toggle is checked. OK
 * and Cancel each close the popup, passing their own action to Close.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Core.Utility;
using static Delta.Core.Language.LocalizeTextLabel;

namespace Delta.Ui.Common
{
    public class PopupAgeLimit : PopupBase
    { 
        [SerializeField] protected UiColliderCallbacker okButton;
        [SerializeField] protected UiColliderCallbacker cancelButton;
        [SerializeField] private Toggle mAgeToggle;
        [SerializeField, EnumNamedArray(typeof(TEXT_UI_AGELIMITPOPUP))]
        private Text[] localizeTexts;

        public void Initialize(System.Action okAction = null, System.Action cancelAction = null)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(TEXT_UI_AGELIMITPOPUP)));

            // OK starts disabled; the toggle listener below enables it when checked and disables
            // it again when unchecked.
            okButton.GetComponent<Button>().interactable = false;
            mAgeToggle.onValueChanged.AddListener((bool isOn) =>
            {
                okButton.GetComponent<Button>().interactable = isOn;
                Debug.Log(okButton.enabled);
            });

            // Unlike the other popups, the button callbacks are set in Initialize, not on entry.
            okButton.Callback = () => {
                Close(okAction);
            };
            cancelButton.Callback = () => {
                Close(cancelAction);
            };
        }
    }
}

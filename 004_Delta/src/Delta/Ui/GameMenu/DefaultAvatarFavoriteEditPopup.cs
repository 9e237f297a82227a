/*
 * Edits a default-avatar slot name. Movement input is disabled while the popup is open and
 * re-enabled by Decision or Cancel.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;
using Delta.Device;
using Delta.Network.Container;

namespace Delta.Ui.GameMenu
{
    public class DefaultAvatarFavoriteEditPopup : PopupBase
    {
        public delegate void EditFinishPopupDelegate(string name);
        public EditFinishPopupDelegate onClose;

        [SerializeField]
        InputField uiInput;

        private int slotNum;

        public void Initialize(int slotNum, string initSlotName, EditFinishPopupDelegate onClose)
        {
            MoveController.Instance.EnableControl = false;

            // A null or empty initial name leaves whatever text the field already holds.
            if(!string.IsNullOrEmpty(initSlotName))
            {
                uiInput.text = initSlotName;
            }

            this.slotNum = slotNum;
            this.onClose = onClose;
        }

        public void Decision()
        {
            // The request is sent without callbacks. The popup does not wait for a reply and
            // reports the typed name to onClose right away.
            DefaultAvatarContainer.UpdateSlotName.Request(this.slotNum, uiInput.text, null, null);

            MoveController.Instance.EnableControl = true;
            this.onClose?.Invoke(uiInput.text);
            Close();
        }

        public void Cancel()
        {
            MoveController.Instance.EnableControl = true;
            Close();
        }
    }
}

/*
 * Two-button popup that also exposes a public InputField for callers to read.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class PopupInputTicketCode : Common2ButtonPopup
    {
        public InputField input;
    }
}

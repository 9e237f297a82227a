using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// The pull-down handle of the chat log panel.
    /// </summary>
    public class UiLogTab : MonoBehaviour
    {
    }
}

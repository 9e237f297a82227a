/*
 * Drives a progress display. Open and Close fire animator triggers, SetProgress writes the value
 * to the scrollbar size, and SetProgressText sets the label; these two setters skip when their
 * target is unassigned.
 */
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui
{
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField] private Text outText = null;
        [SerializeField] private Scrollbar gage = null;
        [SerializeField] private Animator anim = null;
        public void Open() => anim?.SetTrigger("open");
        public void Close() => anim?.SetTrigger("close");

        public void SetProgress(float progress) {
            if(null == gage) { return; }

            gage.size = progress;
        }

        public void SetProgressText(string str) {
            if(!outText) { return; }
            outText.text = str;
        }
    }
}

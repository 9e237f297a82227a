namespace Delta.Ui.GameMenu
{
    using UnityEngine;
    using UnityEngine.UI;
    using Delta.Core.Utility;
    using Delta.Core.Language;

    public class UnreadLog : MonoBehaviour
    {
        [SerializeField] public Text message;

        private void Start()
        {
            // The label is set once when the component starts. If no Text is assigned, nothing is
            // shown and no error is raised.
            if (this.message != null) this.message.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_unreadLog"));
        }

        private void Update()
        {

        }
    }
}

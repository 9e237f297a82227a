/*
 * Keeps an update URL supplied by the caller and opens it through Application.OpenURL when
 * SendUpdateURL is called; the serialized UI collider is initialized on start.
 */
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Ui.Common
{
    public class UpdatePopup : Delta.Core.Utility.SingletonMonoBehaviour<UpdatePopup>
    {
        [SerializeField]
        private UiColliderBase ui;

        private string updateURL;

        void Start()
        {
            if (ui != null)
            {
                ui.Initialize();
            }
        }

        public void SendUpdateURL()
        {
            // Opens whatever URL was last set; SetUpdateURL must be called first.
            Application.OpenURL(updateURL);
        }

        public void SetUpdateURL(string url)
        {
            updateURL = url;
        }
    }
}

/*
 * Keeps the identifier and display name of one private voice chat participant and shows that name
 * in the textName label.
 */
using DG.Tweening;
using Delta.Core.Language;
using Delta.Core.Subtitle;
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.PrivateVoiceChat
{
    public class PrivateVoiceChatNode : MonoBehaviour
    {
        [SerializeField]
        private Text textHead;
        [SerializeField]
        private Text textName;

        public string uuid = "";
        public string name = "";

        void Start()
        {
        }

        void Update()
        {
        }

        /// <summary>
        /// Overwrites both public fields and the label, so textName must be assigned in the
        /// inspector before this runs.
        /// </summary>
        public void Setup(string uuid, string name)
        {
            this.uuid = uuid;
            this.name = name;
            this.textName.text = name;
        }
    }
}

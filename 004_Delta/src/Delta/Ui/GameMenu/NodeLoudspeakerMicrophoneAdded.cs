/*
 * Shows one slot in the loudspeaker microphone list. SetFrame records the slot index and speaker,
 * then shows the one text panel whose index matches the frame type. An empty slot hides the
 * release button, and a slot held by someone else or by the user shows it. Start localizes the
 * fixed labels and wires the release button to OnClickRelease, which hands the slot index back to
 * LoudSpeakerVoiceChatManager.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.MenuMV;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class NodeLoudspeakerMicrophoneAdded : MonoBehaviour
    {
        /// <summary>
        /// The enum order fixes the indexes into texts: None is 0, Other is 1 and Self is 2.
        /// </summary>
        public enum FrameType
        {
            None,
            Other,
            Self,
        }

        [SerializeField, EnumNamedArray(typeof(FrameType))]
        private Text[] texts;
        [SerializeField]
        private UiColliderCallbacker callbacker;
        [SerializeField]
        private TextMeshProUGUI releaseText;

        private FrameType frameType_ = FrameType.None;
        public FrameType frameType
        {
            get { return frameType_; }
        }

        /// <summary>
        /// Stays -1 until SetFrame is given a real slot index.
        /// </summary>
        private int micIndex_ = -1;
        public int micIndex
        {
            get { return micIndex_; }
        }

        private string character_uuid_ = "";
        public string character_uuid
        {
            get { return character_uuid_; }
        }

        private string character_name_ = "";
        public string character_name
        {
            get { return character_name_; }
        }

        void Awake()
        {

        }

        private void Start()
        {
            Localizer localizer = ApplicationLanguage.Instance.Localiz;
            // Only the None and Self texts get fixed labels here. The Other text is filled with
            // the speaker's name in SetFrame.
            texts[0].text = localizer.GetUIText("text_ui_custom_nodeloudspeaker_microphone_added_1");
            texts[2].text = localizer.GetUIText("text_ui_custom_nodeloudspeaker_microphone_added_2");
            releaseText.text = localizer.GetUIText("text_ui_custom_nodeloudspeaker_microphone_added_3");

            // The release button is wired once here, and SetFrame later only shows or hides it.
            callbacker.Callback = OnClickRelease;
        }

        private void Update()
        {
        }

        /// <summary>
        /// For example, SetFrame(FrameType.Other, 2, uuid, name) shows only the panel at index 1
        /// with that name, shows the release button and stores slot 2 for OnClickRelease.
        /// </summary>
        public void SetFrame(FrameType frameType, int micIndex = -1, string character_uuid = "", string character_name = "")
        {
            frameType_ = frameType;
            micIndex_ = micIndex;
            character_uuid_ = character_uuid;
            character_name_= character_name;

            for (int i = 0; i < texts.Length; ++i)
            {
                // A panel is shown when its index equals the frame type, so at most one of the
                // three panels is active.
                texts[i].transform.parent.gameObject.SetActive(i == (int)frameType_);
            }

            // 空き枠
            if (frameType_ == FrameType.None)
            {
                // An empty slot offers no release button, so OnClickRelease cannot run for it.
                callbacker.gameObject.SetActive(false);
                return;
            }

            // 話者名表示
            if (frameType_ == FrameType.Other)
            {
                texts[(int)frameType_].text = string.Format("{0}", character_name);
                callbacker.gameObject.SetActive(true);
                return;
            }

            // 自分がマイク枠に入っていた場合
            if (frameType_ == FrameType.Self)
            {
                callbacker.gameObject.SetActive(true);
                return;
            }
        }

        void OnClickRelease()
        {
            bool isStay = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
            // PutMic receives the slot from the last SetFrame, along with the negation of the
            // current IsEnabledLoudspeakerArea value.
            SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.PutMic(micIndex_, !isStay);
        }
    }
}

/*
 * Presents one entry in the fixed-phrase picker. SetInfo shows the phrase and keeps the entry and
 * its callback. Id 0 shows the input frame instead of the default frame. A click plays a sound and
 * passes the whole entry back to the callback.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Sound;
using Delta.Ui.Common;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class NodeFixedPhrase : NodeBase
    {
        private SelectFixedPhraseGridScrollData data;
        [SerializeField]
        private Text phrase;
        [SerializeField]
        private Image defaultFrame;
        [SerializeField]
        private Image inputFrame;
        [SerializeField]
        private UiColliderNode uiCollider;
        private Action<SelectFixedPhraseGridScrollData> selectFunc;

        public void SetInfo(SelectFixedPhraseGridScrollData _data)
        {
            data = _data;
            // The callback is copied from the entry at bind time, so later changes to the entry's
            // selectFunc are not picked up.
            selectFunc = _data.selectFunc;
            phrase.text = _data.info.label;
            // Exactly one frame is enabled: the input frame for id 0 and the default frame for
            // every other id.
            defaultFrame.enabled = (_data.info.id != 0);
            inputFrame.enabled = (_data.info.id == 0);
            uiCollider.Initialize();
        }

        public override void OnClickNode()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            if (selectFunc != null)
            {
                selectFunc(data);
            }
        }
    }
}

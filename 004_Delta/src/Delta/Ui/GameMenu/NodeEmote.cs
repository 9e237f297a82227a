/*
 * Acts as one button in the emote menu. A click plays a sound effect and asks the local user's
 * EmoteManager to play emoteID with DEAD_TIME. SetInfo appends a count to the label, and
 * SetIconImageSprite swaps the icon when one is assigned.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Sound;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class NodeEmote : NodeBase
    {
        /// <summary>
        /// Passed as the second argument to PlayEmote on every click.
        /// </summary>
        private const float DEAD_TIME = 2;

        [SerializeField]
        private Text emoteText;
        [SerializeField]
        private string emoteName;
        /// <summary>
        /// Public and set from outside, for example in the inspector. It defaults to 0.
        /// </summary>
        public int emoteID = 0;
        [SerializeField]
        private Image iconImage;

        public override void OnClickNode()
        {
            IWAudioManager.Instance.PlaySound("se_emote_001");
            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(emoteID, DEAD_TIME);
        }

        public void SetInfo( int cnt )
        {
            if ( emoteText )
            {
                // The count is appended to the existing text, so a label reading "Wave" with cnt 3
                // becomes "Wave3".
                emoteText.text += cnt.ToString();
            }
        }

        /// <summary>
        /// アイコン画像を変更
        /// </summary>
        /// <param name="sprite">新規アイコン画像</param>
        public void SetIconImageSprite(Sprite sprite)
        {
            // A node without an icon Image ignores the new sprite.
            if(iconImage == null)
            {
                return;
            }

            iconImage.sprite = sprite;
        }
    }
}

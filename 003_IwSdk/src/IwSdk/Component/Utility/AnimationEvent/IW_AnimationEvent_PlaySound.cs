/*
 * Plays one of several audio clips, chosen by index, on every listed AudioSource at once.
 */
using UnityEngine;
using IwSdk.Component.Character.Event;
using IwSdk.Component.SpeakTextBubble;

namespace IwSdk.Component.Utility.AnimationEvent
{
    public class IW_AnimationEvent_PlaySound : MonoBehaviour
    {
        public AudioSource[] audioSource_;       // 出力先
        public AudioClip[] playSound_;              // クリップ
        /// <summary>
        /// Unity animation events can call a private method like this by name with an int argument;
        /// an index outside playSound_ plays nothing.
        /// </summary>
        private void PlaySound(int clipAssign)
        {
            if (0 <= clipAssign && clipAssign< playSound_.Length)
            {
                foreach (var d in audioSource_)
                {
                    d.PlayOneShot(playSound_[clipAssign]);
                }
            }
        }
    }
}

/*
 * Audio player marked as app audio; the type is set after base Awake, so it wins over any value
 * Awake assigns.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Delta.Sound
{
    /// <summary>
    /// アプリ音声用のプレイヤー
    /// </summary>
    public class IWAppPlayer : IWAudioPlayer
    {
        protected override void Awake()
        {
            base.Awake();

            audioType = AudioType.APP;
        }
    }
}

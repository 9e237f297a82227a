/*
 * Audio player that, after the base Awake, treats itself as SE and returns itself to the pool once
 * playback ends.
 */
namespace Delta.Sound
{
    using UnityEngine;

    /// <summary>
    /// AudioSource再生クラス
    /// Awake時にSEとして扱うタイプ
    ///</summary>
    [RequireComponent(typeof(AudioSource))]
    public class IWSePlayer : IWAudioPlayer
    {
        protected override void Awake()
        {
            base.Awake();
            audioType = AudioType.SE;
            PlayEndDestroy = true;
        }
    }
}

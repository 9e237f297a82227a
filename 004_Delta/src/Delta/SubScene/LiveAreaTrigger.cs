/*
 * Crossfades the live show's audio against a local BGM source when the local player's avatar
 * enters or leaves this trigger. Enter and exit only flip mute and restart a timer. Update turns
 * the timer into a one-second linear ramp, and SetVolume applies it to the AudioSource above the
 * playing track's director, scaled by the world and master mixer levels.
 */
using Delta.Sound;
using UnityEngine;
using AudioType = Delta.Sound.AudioType;

namespace Delta.SubScene
{
    /// <summary>
    /// Volume is set only while the assigned LiveManager reports a track in the Playing phase.
    /// </summary>
    public class LiveAreaTrigger : MonoBehaviour
    {
        /// <summary> ライブマネージャー </summary>
        [SerializeField] private LiveManager liveManager;

        /// <summary> ソフトランディングに使用する bgmソース </summary>
        [SerializeField] private AudioSource bgmSource;

        /// <summary>
        /// mute starts true with time at 0, so the first second after Start ramps the live audio
        /// from 1 down to 0.
        /// </summary>
        private bool mute = true;
        private float time = 0;

        private void Start()
        {
            SetVolume(0);
        }

        private void Update()
        {
            // For one second after a toggle, volume follows elapsed time: 0.25 s after entering
            // gives 0.25, and 0.25 s after leaving gives 0.75.
            if (time < 1f)
            {
                float t = Mathf.Clamp(time, 0f, 1f);
                SetVolume(mute ? 1f - t : t);
            }
            else
            {
                SetVolume(mute ? 0 : 1);
            }

            time += Time.deltaTime;
        }

        /// <summary> 上記エリア入場の判定 </summary>
        /// <param name="other"></param>
        private void OnTriggerEnter(Collider other)
        {
            bool isContact = false;

            var myAvatar = Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance.Avatar;

            // Without a known local avatar, or for a childless collider, the local player is
            // recognised by the collider's object name. Otherwise the collider's first child must
            // be the local avatar object.
            if (myAvatar == null || other.transform.childCount == 0)
            {
                isContact = other.name == "AvatarPos(Clone)";
            }
            else
            {
                isContact = other.transform.GetChild(0)?.gameObject == myAvatar;
            }

            if (isContact)
            {
                SoundOn();
            }
        }

        /// <summary> 上記エリア退場の判定 </summary>
        /// <param name="other"></param>
        private void OnTriggerExit(Collider other)
        {
            // For childless colliders, as in Enter, the collider's own name decides whether it is
            // the local player.
            if (other.transform.childCount == 0)
            {
                if (other.name == "AvatarPos(Clone)")
                {
                    SoundOff();
                }
                return;
            }

            bool isContact = false;

            var myAvatar = Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance.Avatar;

            if (myAvatar == null || other.transform.childCount == 0)
            {
                isContact = other.name == "AvatarPos(Clone)";
            }
            else
            {
                isContact = other.transform.GetChild(0)?.gameObject == myAvatar;
            }

            if (isContact)
            {
                SoundOff();
            }
        }

        private void SetVolume(float vol)
        {
            var director = liveManager.GetPlayingTrack()?.Director;
            if (director != null)
            {
                // 0 ~ 1 へ変換さらに指定値をかける
                float worldBgmVolume = (IWSound.GetMixerVolume(AudioType.WORLD) - (-80f)) / 100;
                float masterVolume = (IWSound.GetMixerVolume(AudioType.Master) - (-80f)) / 100;

                var audio = director.gameObject.GetComponentInParent<AudioSource>();
                if (audio != null)
                {
                    audio.volume = vol * worldBgmVolume * masterVolume;

                    if (bgmSource != null)
                    {
                        // The BGM gets the complement of the unscaled ramp value and ignores the
                        // mixer factors. It changes only when the live AudioSource was found.
                        bgmSource.volume = 1 - vol;
                    }
                }
            }
        }

        //イベントエリア入場
        private void SoundOn()
        {
            mute = false;
            // Resetting time restarts the ramp from its end value, so a fade-in starts at 0 even
            // if the previous fade-out was only half done.
            time = 0;
        }

        //イベントエリア退場
        private void SoundOff()
        {
            mute = true;
            time = 0;
        }
    }
}

/*
 * Static entry points that send sound requests to the shared manager instance, creating it on
 * first use. Playing BGM stops the current track before starting a new one, while crossfading lets
 * the manager fade the old track out as the new one fades in. Setting the master volume also
 * passes a 0–1 level to the video player, which is not routed through the mixer.
 */
namespace Delta.Sound
{
    using Delta.Ui.World;
    using UnityEngine;

    /// <summary>
    /// 外部から呼び出すクラス
    /// </summary>
    public class IWSound
    {
        /// <summary>
        /// SEを鳴らす
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="audioBeforePlaying"></param>
        public static void PlaySe(string filename, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null)
        {
            // 今のsE設定のままPlayするので、明示的にPlaySe
            IWAudioManager.Instance.PlaySound(filename, audioBeforePlaying, audioPlayEnd);
        }

        /// <summary>
        /// BGMを鳴らす
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="fadeTime"></param>
        /// <param name="fadeWaitTime"></param>
        /// <param name="audioBeforePlaying"></param>
        public static void PlayBgm(string filename, float fadeTime, float fadeWaitTime = 0, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null)
        {
            // Stopping first clears CurrentBGM, so PlaySound's overwrite does not leave the old
            // track playing.
            IWAudioManager.Instance.StopPlayingBgm();
            IWAudioManager.Instance.PlaySound(filename, fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
        }

        /// <summary>
        /// BGMをクロスフェードして鳴らす
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="fadeTime"></param>
        /// <param name="fadeWaitTime"></param>
        /// <param name="audioBeforePlaying"></param>
        public static void PlayBgmWithCrossfade(string filename, float fadeTime, float fadeWaitTime = 0, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null)
        {
            // The old track fades out over the same fadeTime that the new one uses to fade in.
            IWAudioManager.Instance.ChangePlayingBGM(filename, fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
        }

        /// <summary>
        /// BGMを停止
        /// </summary>
        public static void StopBgm(float fadeTime=0)
        {
            // With the default fadeTime of 0 the fade loop is skipped and the track stops on its
            // next frame.
            IWAudioManager.Instance.StopPlayingBgmWithFadeOut(fadeTime);
        }

        /// <summary>ミキサーのパラメータのPitchをセット</summary>
        /// <param name="paramName"></param>
        /// <param name="fv"></param>
        public static void SetMixerPitch(AudioType type, float fv)
        {
            // The value is clamped by the manager to 0.01–10.
            IWAudioManager.Instance.SetMixerPitch(type, fv);
        }

        /// <summary>ミキサーのパラメータのVolumeをセット</summary>
        /// <param name="paramName"></param>
        /// <param name="fv"></param>
        public static void SetMixerVolume(AudioType type, float fv)
        {
            IWAudioManager.Instance.SetMixerVolume(type, fv);

            // The dB value maps linearly from -80..20 to 0..1 for the video player; for example 0
            // dB gives 0.8 and -80 dB gives 0. This value is not clamped, so -100 gives -0.2.
            if (type == AudioType.Master)
            {
                // OVRManagerの使っている IVideoPlayerはAudioMixerを通さないので、masterVloumeに直接指定
                VideoSelector.MasterVolume = (fv + 80f) / 100f;//（fv-(-80f)）/（20f-（-80f））
            }
        }

        /// <summary>ミキサーのゲインをゲット</summary>
        /// <param name="paramName"></param>
        /// <param name="fv"></param>
        public static float GetMixerPitch(AudioType type)
        {
            return IWAudioManager.Instance.GetMixerPitch(type);
        }

        /// <summary>ミキサーの音量をゲットdb</summary>
        /// <param name="paramName"></param>
        /// <param name="fv"></param>
        public static float GetMixerVolume(AudioType type)
        {
            // Returns dB, or 0 when the type has no mixer group.
            return IWAudioManager.Instance.GetMixerVolume(type);
        }
    }
}

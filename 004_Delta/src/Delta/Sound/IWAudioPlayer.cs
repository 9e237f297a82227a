/*
 * Wraps one AudioSource so the manager and callers can play, fade, pause and stop it, and get a
 * callback once playback ends. While enabled, the player is registered in the manager's run list.
 * Each Play or PlayOneShot starts a CheckPlaying coroutine that polls until the source stops and
 * is not paused, then runs the end callback and, when PlayEndDestroy is set, returns the object to
 * the SE pool or destroys it. Fades change audioSource.volume frame by frame toward or away from
 * DefaultVolume. The isFadeOutStopCancel flag connects them: a play after StopWithFadeOut ends the
 * pending fade-out without stopping the source.
 */
namespace Delta.Sound
{
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// AudioSource再生クラス
    ///</summary>
    [RequireComponent(typeof(AudioSource))]
    public class IWAudioPlayer : MonoBehaviour
    {
        /// <summary>MixerGroup</summary>
        public AudioSource audioSource;
        /// <summary>再生後に対象のAudioSourceを破棄するかどうか</summary>
        public bool PlayEndDestroy { get; set; }

        /// <summary>AudioClip</summary>
        protected string audioClipName;

        /// <summary>デフォルトのボリューム</summary>
        protected float DefaultVolume { get; set; }
        /// <summary>
        /// Resolved in Awake from the source's mixer group; RemoveAudio uses it to choose between
        /// returning the object to the pool and destroying it.
        /// </summary>
        protected AudioType audioType = AudioType.Unknown;
        protected RefClipType refClipType;
        /// <summary>
        /// Shared by FadeIn and FadeOut, so running both at once on one player makes them overwrite
        /// each other's timer.
        /// </summary>
        private float fadeTimer;
        private bool isFadeOutStopCancel = false;
        /// <summary>
        /// Kept so that CheckPlaying does not treat a paused source, which reports isPlaying false,
        /// as finished.
        /// </summary>
        private bool isPaused = false;

        /// <summary>再生・終了時呼び出しコールバック</summary>
        public delegate void AudioCallback(AudioSource audioSource);

        #region function

        protected virtual void Awake()
        {
            if (audioSource == null)
            {
                audioSource = gameObject.GetComponent<AudioSource>();
            }

            // The volume set in the prefab is the target for fade-ins and the value restored after
            // a fade-out stop.
            DefaultVolume = audioSource.volume;
            PlayEndDestroy = false;
            // Reading Instance here creates the manager if none exists yet.
            audioType = IWAudioManager.Instance.GetAudioType(audioSource);

            if (isAudioClip && refClipType == RefClipType.FromAudioManager && playOnAwake)
            {
                Play();
            }
        }

        /// <summary>
        /// Each enable adds the player once; OnDisable removes it.
        /// </summary>
        protected virtual void OnEnable()
        {
            IWAudioManager.Instance.Regist(this);
        }

        protected virtual void OnDisable()
        {
            // The source is stopped first, so a pending CheckPlaying sees it as ended.
            Stop();
            // The manager is only looked up when it still exists, so that disabling during
            // teardown does not create a new one.
            if (!Sound.IWAudioManager.isNull)
            {
                IWAudioManager.Instance.Unregist(this);
            }
        }

        //Inspector上でスクリプトのコンポーネントボタンを「リセット」するとリセットメソッドも全く同じ挙動で動作するのでそれ防止のためRESETとInitを共通化する
        private void Reset()
        {
            // Reset is called by the Unity editor when the component is added or reset, so the
            // source is linked and its play-on-awake turned off right away.
            initSource();
        }

        private void initSource()
        {
            if (audioSource == null)
            {
                AudioSource source = gameObject.GetComponent<AudioSource>();
                if (source != null)
                {
                    audioSource = source;
                    audioSource.playOnAwake = false;
                }
            }
        }

        /// <summary>再生済みか判定</summary>
        /// <returns></returns>
        private IEnumerator CheckPlaying(AudioCallback audioEnd = null)
        {
            // Waits at least one fixed step before the first check, then keeps waiting while the
            // source plays or is paused.
            if (audioSource == null)
            {
                yield break;
            }

            do
            {
                yield return new WaitForFixedUpdate();
            } while (audioSource.isPlaying || isPaused);

            if (audioEnd != null)
            {
                audioEnd.Invoke(audioSource);
            }

            if (PlayEndDestroy)
            {
                RemoveAudio();
            }
        }

        /// <summary>フェードイン</summary>
        /// <param name="fadeTime"></param>
        /// <param name="fadeWaitTime"></param>
        /// <param name="endFadeIn"></param>
        /// <returns></returns>
        private IEnumerator FadeIn(float fadeTime, float fadeWaitTime = 0, AudioCallback endFadeIn = null)
        {
            // Volume rises linearly; for example DefaultVolume 0.8 and fadeTime 2 give 0.4 once
            // fadeTimer reaches 1. A fadeTime of 0 or less skips the loop and sets the full volume
            // at once.
            if (audioSource != null)
            {
                if (fadeWaitTime > 0)
                {
                    yield return new WaitForSeconds(fadeWaitTime);
                }

                fadeTimer = 0;
                while (fadeTimer < fadeTime)
                {
                    audioSource.volume = DefaultVolume * (fadeTimer / fadeTime);
                    fadeTimer += Time.deltaTime;
                    if (audioSource.volume >= DefaultVolume)
                    {
                        audioSource.volume = DefaultVolume;
                        break;
                    }
                    yield return null;
                }
                audioSource.volume = DefaultVolume;
            }

            if (endFadeIn != null)
            {
                endFadeIn.Invoke(audioSource);
            }
        }

        /// <summary>フェードアウト</summary>
        /// <param name="fadeTime"></param>
        /// <param name="fadeWaitTime"></param>
        /// <param name="endFadeOut"></param>
        /// <returns></returns>
        private IEnumerator FadeOut(float fadeTime, float fadeWaitTime = 0, AudioCallback endFadeOut = null)
        {
            // Volume falls from whatever level it had at the start; for example baseVolume 0.6 and
            // fadeTime 3 give 0.3 once fadeTimer reaches 1.5.
            if (audioSource != null)
            {
                if (fadeWaitTime > 0)
                {
                    yield return new WaitForSeconds(fadeWaitTime);
                }

                fadeTimer = 0;
                float baseVolume = audioSource.volume;
                // A later Play sets the cancel flag, which ends this fade without stopping.
                while (fadeTimer < fadeTime && !isFadeOutStopCancel)
                {
                    audioSource.volume = baseVolume * (1f - fadeTimer / fadeTime);
                    fadeTimer += Time.deltaTime;
                    if (audioSource.volume <= 0)
                    {
                        audioSource.volume = 0f;
                        break;
                    }
                    yield return null;
                }
            }
            // A cancelled fade skips the callback, so the stop passed in by StopWithFadeOut does
            // not run.
            if (endFadeOut != null && isFadeOutStopCancel == false)
            {
                endFadeOut.Invoke(audioSource);
            }
        }

        /// <summary>再生</summary>
        /// <param name="audioBeforePlaying"></param>
        /// <param name="audioPlayEnd"></param>
        public void Play(AudioCallback audioBeforePlaying = null, AudioCallback audioPlayEnd = null)
        {
            // Only the FromAudioSource case plays; any other refClipType value leaves the source
            // silent and starts no end check.
            switch (refClipType)
            {
                case RefClipType.FromAudioSource:
                    if (audioBeforePlaying != null)
                    {
                        audioBeforePlaying.Invoke(audioSource);
                    }
                    audioSource.Play();
                    isPaused = false;
                    // A fade-out that is still running stops lowering the volume and does not stop
                    // the source.
                    isFadeOutStopCancel = true;
                    StartCoroutine(CheckPlaying(audioPlayEnd));
                    break;
            }
        }

        /// <summary>フェードインしながら再生</summary>
        /// <param name="fadeTime"></param>
        /// <param name="fadeWaitTime"></param>
        /// <param name="audioBeforePlaying"></param>
        /// <param name="audioPlayEnd"></param>
        public void PlayWithFadeIn(float fadeTime, float fadeWaitTime = 0, AudioCallback audioBeforePlaying = null, AudioCallback audioPlayEnd = null)
        {
            // Volume is zeroed before Play so the first frame is not heard at full level; FadeIn
            // then raises it, and audioPlayEnd goes to Play's end check rather than to the fade.
            audioSource.volume = 0;
            base.StartCoroutine(FadeIn(fadeTime, fadeWaitTime));
            Play(audioBeforePlaying, audioPlayEnd);
            isFadeOutStopCancel = true;
        }

        /// <summary>再生</summary>
        /// <param name="clip"></param>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1.0f, AudioCallback audioBeforePlaying = null, AudioCallback audioPlayEnd = null)
        {
            switch (refClipType)
            {
                case RefClipType.FromAudioSource:
                    if (audioBeforePlaying != null)
                    {
                        audioBeforePlaying.Invoke(audioSource);
                    }

                    // A null clip falls back to the source's own clip, scaled by volumeScale.
                    audioSource.PlayOneShot(clip != null ? clip : audioSource.clip, volumeScale);
                    StartCoroutine(CheckPlaying(audioPlayEnd));
                    break;
            }
        }

        /// <summary>ストップ</summary>
        public void Stop()
        {
            isPaused = false;
            audioSource.Stop();
        }

        /// <summary>フェードアウトしながらストップ</summary>
        /// <param name="fadeTime"></param>
        /// <param name="fadeWaitTime"></param>
        public void StopWithFadeOut(float fadeTime, float fadeWaitTime = 0)
        {
            // The cancel flag is cleared so this fade runs unless a later Play sets it again.
            isFadeOutStopCancel = false;
            base.StartCoroutine(FadeOut(fadeTime, fadeWaitTime, (AudioSource aS) =>
            {
                // After the fade the source is stopped and its volume reset, so a pooled or reused
                // object starts at its normal level.
                Stop();
                audioSource.volume = DefaultVolume;
                return;
            }));
        }

        /// <summary>ポーズ</summary>
        public void Pause()
        {
            // Pausing while already paused keeps the flag true, and pausing a stopped source
            // leaves it false.
            isPaused = audioSource.isPlaying || isPaused;
            audioSource.Pause();
        }

        /// <summary>ポーズ解除</summary>
        public void UnPause()
        {
            isPaused = false;
            audioSource.UnPause();
        }

        /// <summary>プールに戻す/オブジェクトを破棄する</summary>
        private void RemoveAudio()
        {
            // SE objects go back to the manager's pool and are destroyed when that fails; for SE,
            // nothing happens once the manager is gone. All other types are destroyed.
            if (audioType == AudioType.SE)
            {
                if (!Sound.IWAudioManager.isNull)
                {
                    // プールに戻せなかった場合
                    if (!IWAudioManager.Instance.ReleaseAudioPool(gameObject))
                    {
                        if (gameObject != null)
                        {
                            Destroy(gameObject);
                        }
                    }
                }
            }
            else
            {
                if (gameObject != null)
                {
                    Destroy(gameObject);
                }
            }
        }

        #endregion function

    
        /// <summary>起動時に再生するかどうか</summary>
        public bool playOnAwake
        {
            get { return audioSource.playOnAwake; }
            set { audioSource.playOnAwake = value; }
        }

        /// <summary>オーディオクリップが存在するか</summary>
        public bool isAudioClip
        {
            // Logs an error when the clip is missing; FromAudioManager looks up audioClipName in
            // the manager's clip dictionary.
            get
            {
                bool hasClip = false;
                switch (refClipType)
                {
                    case RefClipType.FromAudioSource:
                        hasClip = audioSource.clip != null;
                        break;
                    case RefClipType.FromAudioManager:
                        hasClip = IWAudioManager.Instance.IsClipByName(audioClipName);
                        break;
                }

                if (!hasClip)
                {
                    Debug.LogError("Not found audioClip. " + gameObject.name);
                }

                return hasClip;
            }
        }
    }
}

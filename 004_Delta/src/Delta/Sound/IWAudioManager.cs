/*
 * Keeps one persistent manager that loads audio clips, source prefabs and an AudioMixer from
 * Resources, maps each AudioType to a mixer group and starts sounds by prefab name. BGM requests
 * copy the named AudioSource prefab under the manager, so an old track can fade out while the new
 * one plays; CurrentBGM holds the track that later stop and crossfade calls act on. SE requests
 * are throttled by a per-name list that Update clears every few frames, and are played from an
 * object pool that players return to when they finish. Players register in OnEnable and unregister
 * in OnDisable. The manager also reads and writes exposed mixer parameters for volume and pitch.
 */
namespace Delta.Sound
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Audio;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// 管理クラス
    /// </summary>
    public class IWAudioManager : MonoBehaviour
    {
        #region 変数

        /// <summary>
        /// First AudioMixer found under Resources "Sound/"; stays null when none exists, in which
        /// case no mixer groups are mapped.
        /// </summary>
        private AudioMixer defaultAudioMixer = null;

        /// <summary>
        /// AudioType to mixer group, filled in Awake only for types whose name matches a group;
        /// GetAudioType and the mixer parameter methods use it.
        /// </summary>
        private Dictionary<AudioType, AudioMixerGroup> mixers = new Dictionary<AudioType, AudioMixerGroup>();

        /// <summary>
        /// Clips keyed by asset name; when two assets share a name, the first one loaded is kept.
        /// </summary>
        private Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();

        /// <summary>
        /// Source prefabs keyed by name; the filename passed to PlaySound must be one of these
        /// keys.
        /// </summary>
        private Dictionary<string, AudioSource> audioSources = new Dictionary<string, AudioSource>();

        private List<AudioSource> voiceChatSources = new List<AudioSource>();

        /// <summary>
        /// Players that are currently enabled; IWAudioPlayer adds itself in OnEnable and removes
        /// itself in OnDisable.
        /// </summary>
        private List<IWAudioPlayer> runPlayer = new List<IWAudioPlayer>();

        /// <summary>
        /// Pool that holds finished SE objects for reuse; it is created as a child object in Awake.
        /// </summary>
        private Core.Utility.ObjectPool audioPool;

        private static IWAudioManager _instance;

        /// <summary>再生されているBGM ※ クロスフェード再生の場合を想定</summary>
        public IWAudioPlayer CurrentBGM { get; private set; }

        /// <summary>同じプレハブを出すフレーム間隔</summary>
        private List<string> duplicateSEList = new List<string>();

        /// <summary>
        /// SE names that Update has collected are cleared every poolframe frames.
        /// </summary>
        private int poolframe = 2;
        /// <summary>
        /// Counts down in Update; it starts at 0, so the first Update clears the list at once.
        /// </summary>
        private int framecnt = 0;

        /// <summary>マスターボリューム</summary>
        public float MasterVolume { get; private set; }

        #endregion 変数

        /// <summary>AudioManagerインスタンス取得</summary>
        public static IWAudioManager Instance
        {
            // On first access this finds an existing manager in the scene or creates a new
            // GameObject with one; AddComponent runs Awake at once, so the assets are loaded
            // before the reference is returned.
            get
            {
                if (_instance == null)
                {
                    _instance = (IWAudioManager)FindObjectOfType(typeof(IWAudioManager));
                    if (_instance == null)
                    {
                        GameObject obj = new GameObject("__IWAudioManager");
                        _instance = obj.AddComponent<IWAudioManager>();
                    }
                }
                return _instance;
            }
        }

        //=========================================
        //		初期化処理
        //-----------------------------------------
        void Awake()
        {
            // クリップとプレハブのロード
            LoadAudioClips();
            // Both dictionaries must be filled before any PlaySound call, because lookups by name
            // only read them.
            LoadAudioSources();

            // AudioMixerのロード
            LoadAudioMixer();

            // シーン切り替え時に情報を引き継ぐ
            DontDestroyOnLoad(this);
            // The BGM that was playing is dropped here, so a stop call made before the first BGM
            // does nothing.
            CurrentBGM = null;

            if (defaultAudioMixer)
            {
                // Each enum name is matched against group names; for example AudioType.SE maps to
                // the first group that FindMatchingGroups returns for "SE". A type with no match
                // gets no entry, and the lookups later fall back to defaults for it.
                mixers.Clear();

                // Enum名、AudioMixerの対象グループ名を合わせておいてください。
                // 表示する領域の対象項目名を取得
                foreach (AudioType type in Enum.GetValues(typeof(AudioType)))
                {
                    // Only groups[0] is used, so when several groups match, the others are
                    // ignored.
                    AudioMixerGroup[] groups = defaultAudioMixer.FindMatchingGroups(type.ToString());
                    if (groups.Length > 0)
                    {
                        // 表示ゲージ領域とゲージ対象設定
                        mixers.Add(type, groups[0]);
                    }
                }
            }

            // オーディオオブジェクトプール作成
            if (audioPool == null)
            {
                // A new pool is only created when none exists, and it is parented to the manager
                // so it survives scene loads along with it.
                GameObject poolObj = new GameObject("AudioPool");
                if (poolObj)
                {
                    poolObj.transform.SetParent(transform, false);
                    audioPool = poolObj.AddComponent<Core.Utility.ObjectPool>();
                    // No fixed template object is set; each GetObjectByName call passes its own
                    // prefab instead.
                    audioPool.targetObject = null;
                    audioPool.poolObjectNumLimit = 10;
                    audioPool.AdjustPool();
                }
            }
        }

        /// <summary>
        /// Clearing the duplicate list every two frames means one SE name can start at most once
        /// per window. Trace with poolframe 2: frame 1 takes framecnt from 0 to -1 and clears the
        /// list, then resets framecnt to 2; frame 2 takes it to 1; frame 3 takes it to 0 and clears
        /// again.
        /// </summary>
        void Update()
        {
            if (duplicateSEList != null)
            {
                framecnt--;
                if (framecnt <= 0)
                {
                    duplicateSEList.Clear();
                    framecnt = poolframe;
                }
            }
        }

        /// <summary>
        /// iWAudioPlayerを登録
        /// </summary>
        /// <param name="aS"></param>
        public void Regist(IWAudioPlayer aS)
        {
            // Registration has no duplicate check; the enable and disable pairing of IWAudioPlayer
            // keeps each player in the list once.
            runPlayer.Add(aS);
        }

        /// <summary>
        /// iWAudioPlayerを登録解除
        /// </summary>
        /// <param name="aS"></param>
        public void Unregist(IWAudioPlayer aS)
        {
            runPlayer.Remove(aS);
        }

        //========================================
        //		外部呼び出しメソッド
        //----------------------------------------
        /// <summary>
        /// 音楽再生処理
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="audioBeforePlaying"></param>
        public void PlaySound(string filename, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null, bool audioTypeIsSE = false)
        {
            // A fadeTime of 0 makes the second overload play without a fade-in.
            PlaySound(filename, 0, 0, audioBeforePlaying, audioPlayEnd, audioTypeIsSE);
        }

        /// <summary>
        /// 音楽再生処理
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="fadeTime"></param>
        /// <param name="fadeWaitTime"></param>
        /// <param name="audioBeforePlaying"></param>
        public void PlaySound(string filename, float fadeTime, float fadeWaitTime = 0, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null, bool audioTypeIsSE = false)
        {
            // The prefab found by name decides the sound type, through its output mixer group.
            AudioSource source = FindSourceByName(filename);
            if (source == null)
            {
                Debug.LogWarning("Not found AudioSource. ");
                return;
            }

            // Unless audioTypeIsSE forces SE, the type comes from which mapped group the prefab
            // outputs to; a prefab routed to any other group falls into default and plays nothing.
            AudioType type = GetAudioType(source);
            if (audioTypeIsSE)
            {
                type = AudioType.SE;
            }

            switch (type)
            {
                case AudioType.APP:
                    // このままBGM再生だとBGMのクロスフェードが行えないので、AudioSourceを別オブジェクトにコピーを作成して再生します。
                    AudioSource clone = Instantiate(source, transform); /* 再生用にコピー */
                    if (clone)
                    {
                        IWAudioPlayer iwPlayer = clone.GetComponent<IWAudioPlayer>();
                        if (iwPlayer)
                        {
                            if (fadeTime > 0)
                            {
                                iwPlayer.PlayWithFadeIn(fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
                            }
                            else
                            {
                                iwPlayer.Play(audioBeforePlaying, audioPlayEnd);
                            }
                            // This overwrites CurrentBGM without stopping the old track, so
                            // callers that want a clean switch stop it first, as IWSound.PlayBgm
                            // does.
                            CurrentBGM = iwPlayer; /* クロスフェードさせる場合必要 */
                        }
                        else
                        {
                            Destroy(clone.gameObject);
                            Debug.LogWarning("Not found AudioPlayer. ");
                        }
                    }
                    break;
                // SE playback passes two filters, a per-project block list and the per-frame
                // duplicate list, before it takes a pooled object.
                case AudioType.SE:

                    // ※重複音アーティクル対策
                    if (Core.Utility.AppConfig.projectId == Core.Utility.AppConfig.ProjectId.HTC)
                    {
                        // For that project these three common UI sounds are dropped whenever they
                        // are requested through this path.
                        if (filename == "se_common_ok")
                        {
                            return;
                        }
                        else if (filename == "se_common_cancel")
                        {
                            return;
                        }
                        else if (filename == "se_common_focus")
                        {
                            return;
                        }
                    }

                    // If the name is already in the window it is skipped; otherwise it is added,
                    // so a second request in the same window returns early.
                    if (duplicateSEList != null)
                    {
                        for (int i = 0; i < duplicateSEList.Count; i++)
                        {
                            if (duplicateSEList[i] != null && filename != null)
                            {
                                if (filename == duplicateSEList[i])
                                {
                                    return;
                                }
                            }
                        }

                        duplicateSEList.Add(filename);
                    }

                    // プールオブジェクトから取得
                    GameObject obj = audioPool?.GetObjectByName(filename, true, transform, source?.gameObject);
                    if (obj)
                    {
                        IWAudioPlayer iwPlayer = obj.GetComponent<IWAudioPlayer>();
                        if (iwPlayer)
                        {
                            if (fadeTime > 0)
                            {
                                iwPlayer.PlayWithFadeIn(fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
                            }
                            else
                            {
                                // With no fade, the source's own clip is played at scale 1 as a
                                // one-shot.
                                iwPlayer.PlayOneShot(null, 1, audioBeforePlaying, audioPlayEnd);
                            }
                        }
                        else
                        {
                            // An object without a player cannot report that it finished, so it is
                            // destroyed instead of being kept.
                            Destroy(obj);
                            Debug.LogWarning("Not found AudioPlayer. ");
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// 音楽変更処理
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="fadeTime"></param>
        /// <param name="fadeWaitTime"></param>
        /// <param name="audioBeforePlaying"></param>
        public void ChangePlayingBGM(string filename, float fadeTime, float fadeWaitTime = 0, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null)
        {
            // Crossfading only applies to prefabs whose output group is the APP group.
            AudioSource source = FindSourceByName(filename);
            if (source == null)
            {
                Debug.LogWarning("Not found AudioSource. ");
                return;
            }

            AudioType type = GetAudioType(source);
            switch (type)
            {
                case AudioType.APP:
                    AudioSource clone = Instantiate(source, transform); /* 再生用にコピー */
                    if (clone)
                    {
                        IWAudioPlayer iwPlayer = clone.GetComponent<IWAudioPlayer>();
                        if (iwPlayer)
                        {
                            if (fadeTime > 0)
                            {
                                // The new track starts before the old one is stopped, and
                                // CurrentBGM still points to the old track at that moment; that
                                // order is what lets the stop call fade out the old player instead
                                // of the new one.
                                iwPlayer.PlayWithFadeIn(fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
                                StopPlayingBgmWithFadeOut(fadeTime);
                            }
                            else
                            {
                                iwPlayer.Play(audioBeforePlaying, audioPlayEnd);
                                StopPlayingBgm();
                            }
                            // This is assigned only after the stop call has cleared the old
                            // reference.
                            CurrentBGM = iwPlayer; /* クロスフェードさせる場合必要 */
                        }
                        else
                        {
                            Destroy(clone.gameObject);
                            Debug.LogWarning("Not found AudioPlayer. ");
                        }
                    }
                    break;
                case AudioType.SE:
                    Debug.LogWarning("[IWAudioManager.ChangePlayingBGM] Cannot be used for Sound Effect. ");
                    break;

                default:
                    break;
            }
        }

        /// <summary>音の種類を取得</summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public AudioType GetAudioType(AudioSource source)
        {
            // FirstOrDefault on the dictionary returns a pair with a null Value when no group
            // matches, which leads to Unknown.
            KeyValuePair<AudioType, AudioMixerGroup> group = mixers.FirstOrDefault(m => m.Value == source.outputAudioMixerGroup);
            if (group.Value != null)
            {
                return group.Key;
            }
            return AudioType.Unknown;
        }

        /// <summary>BGMをフェードアウトして停止</summary>
        /// <param name="fadeTime"></param>
        public void StopPlayingBgmWithFadeOut(float fadeTime)
        {
            // Setting PlayEndDestroy makes the player's CheckPlaying coroutine remove its object
            // once playback ends, so a faded-out BGM copy does not linger.
            if (CurrentBGM != null)
            {
                CurrentBGM.StopWithFadeOut(fadeTime);
                CurrentBGM.PlayEndDestroy = true;
                CurrentBGM = null;
            }
        }

        /// <summary>BGMを停止</summary>
        public void StopPlayingBgm()
        {
            if (CurrentBGM != null)
            {
                CurrentBGM.Stop();
                CurrentBGM.PlayEndDestroy = true;
                CurrentBGM = null;
            }
        }

        /// <summary>AudioClipを名前で検索</summary>
        /// <param name="clipName"></param>
        /// <returns></returns>
        public AudioClip FindClipByName(string clipName)
        {
            // A null or empty name gives null instead of a dictionary lookup.
            if (string.IsNullOrEmpty(clipName))
            {
                return null;
            }

            AudioClip foundClip = null;
            if (audioClips.ContainsKey(clipName))
            {
                foundClip = audioClips[clipName];
            }

            return foundClip;
        }

        /// <summary>AudioClipを名前で検索して存在するか</summary>
        /// <param name="clipName"></param>
        /// <returns></returns>
        public bool IsClipByName(string clipName)
        {
            // Just a presence check; IWAudioPlayer.isAudioClip uses it for the FromAudioManager
            // case.
            return FindClipByName(clipName) != null;
        }

        /// <summary>AudioSourceを名前で検索</summary>
        /// <param name="sourceName"></param>
        /// <returns></returns>
        public AudioSource FindSourceByName(string sourceName)
        {
            // Unknown names, null or empty give null, and PlaySound treats that as a warning and
            // returns.
            if (string.IsNullOrEmpty(sourceName))
            {
                return null;
            }

            AudioSource foundSource = null;
            if (audioSources.ContainsKey(sourceName))
            {
                foundSource = audioSources[sourceName];
            }

            return foundSource;
        }

        /// <summary>アプリのiWAudioPlayerリストを返す</summary>
        public List<IWAudioPlayer> appIWAudioPlayer
        {
            get
            {
                // Without an APP group mapped, an empty list is returned instead of looking up the
                // missing key.
                if (!mixers.ContainsKey(AudioType.APP))
                {
                    return new List<IWAudioPlayer>();
                }

                // Filters the registered players by output group on every call, so the list is a
                // fresh snapshot each time.
                return runPlayer.FindAll(ap => ap.audioSource.outputAudioMixerGroup == mixers[AudioType.APP]);
            }
        }

        /// <summary>SEのiWAudioPlayerリストを返す</summary>
        public List<IWAudioPlayer> seIWAudioPlayer
        {
            get
            {
                if (!mixers.ContainsKey(AudioType.SE))
                {
                    return new List<IWAudioPlayer>();
                }
                return runPlayer.FindAll(ap => ap.audioSource.outputAudioMixerGroup == mixers[AudioType.SE]);
            }
        }

        /// <summary>ミキサーのパラメータのPitchをセット</summary>
        /// <param name="paramName"></param>
        /// <param name="fv"></param>
        public void SetMixerPitch(AudioType type, float fv)
        {
            // The exposed parameter is named after the enum plus "Pitch", for example "SEPitch";
            // the value is clamped to 0.01–10, so 0 becomes 0.01.
            if (mixers.ContainsKey(type))
            {
                // キーのパラメーター名と同じ名前（＋Pitch）の exposedparamを利用している。
                // _Pitchのように単体の名前でもいいかも。

                mixers[type].audioMixer.SetFloat($"{type.ToString()}Pitch", Mathf.Clamp(fv, 0.01f, 10));
            }
        }

        /// <summary>ミキサーのパラメータのVolum(db)をセット</summary>
        /// <param name="paramName"></param>
        /// <param name="fv"></param>
        public void SetMixerVolume(AudioType type, float fv)
        {
            // MasterVolume keeps the raw value before clamping; for example -100 is stored as -100
            // while the mixer receives -80.
            if (type == AudioType.Master)
            {
                MasterVolume = fv;
            }

            if (mixers.ContainsKey(type))
            {
                // キーのパラメーター名と同じ名前（＋Volume）の exposedparamを利用している。
                // _Volumeのように単体の名前でもいいかも。

                mixers[type].audioMixer.SetFloat($"{type.ToString()}Volume", Mathf.Clamp(fv, -80, 20));
            }
        }

        /// <summary>ミキサーのゲインをセット</summary>
        /// <param name="paramName"></param>
        /// <param name="fv"></param>
        public float GetMixerPitch(AudioType type)
        {
            // 0 is returned when the type has no mixer group.
            float fv = 0;
            if (mixers.ContainsKey(type))
            {
                mixers[type].audioMixer.GetFloat($"{type.ToString()}Pitch", out fv);
            }

            return fv;
        }

        /// <summary>ミキサーの音量をゲットdb</summary>
        /// <param name="paramName"></param>
        /// <param name="fv"></param>
        public float GetMixerVolume(AudioType type)
        {
            // The value read is in dB, as written by SetMixerVolume; 0 is returned when the type
            // has no group.
            float fv = 0;
            if (mixers.ContainsKey(type))
            {
                mixers[type].audioMixer.GetFloat($"{type.ToString()}Volume", out fv);
            }

            return fv;
        }

        //=========================================
        //		プレイリスト内のファイルを読み込む
        //-----------------------------------------
        private void LoadAudioClips()
        {
            // Every AudioClip under Resources "Sound/Clips" is indexed by its asset name.
            UnityEngine.Object[] clips;
            // Clipsのフォルダを検索してリストに格納する。
            clips = Resources.LoadAll("Sound/Clips", typeof(AudioClip));
            foreach (AudioClip clip in clips)
            {
                if (!audioClips.ContainsKey(clip.name))
                {
                    audioClips.Add(clip.name, clip as AudioClip);
                }
            }
        }

        /// <summary>
        /// Prefabs are loaded as their AudioSource component, so each key is the prefab's name.
        /// </summary>
        private void LoadAudioSources()
        {
            UnityEngine.Object[] sources;
            // Prefabフォルダを検索してリストに格納する。
            sources = Resources.LoadAll("Sound/Prefab", typeof(AudioSource));
            foreach (AudioSource source in sources)
            {
                if (!audioSources.ContainsKey(source.name))
                {
                    audioSources.Add(source.name, source as AudioSource);
                }
            }
        }

        /// <summary>
        /// The local array hides the field with the same name; only the first mixer found becomes
        /// the default.
        /// </summary>
        private void LoadAudioMixer()
        {
            UnityEngine.Object[] mixers;
            // プレイリストフォルダを検索して１番目の再生リストを選択する。
            mixers = Resources.LoadAll("Sound/", typeof(AudioMixer));
            if (mixers.Length > 0)
            {
                // 基本＝0
                defaultAudioMixer = mixers[0] as AudioMixer;
            }
        }

        /// <summary>
        /// 対象（sceneRoot）以下のAudioSourceを検索して audioTypeで指定したミキサーグループに格納
        /// </summary>
        /// <param name="sceneRoot"></param>
        /// <param name="audioType"></param>
        public void LoadAudioSourcesInHierarchy(GameObject sceneRoot, AudioType audioType = AudioType.WORLD, bool force = false)
        {
            // Each AudioSource under the root is routed to the mixer group mapped for audioType.
            if (sceneRoot != null)
            {
                AudioSource[] audioSources = sceneRoot.GetComponentsInChildren<AudioSource>();

                // When audioType has no mapped group, group.Value is null, so the assignment below
                // sets a null output group.
                KeyValuePair<AudioType, AudioMixerGroup> group = mixers.FirstOrDefault(m => m.Key == audioType);

                foreach (AudioSource aS in audioSources)
                {
                    if (aS)
                    {
                        // Inactive or disabled sources are skipped, and sources that already have
                        // a group keep it unless force is true.
                        if (aS.isActiveAndEnabled && (aS.outputAudioMixerGroup == null || force))
                        {
                            aS.outputAudioMixerGroup = group.Value;
                            Debug.Log("Set AudioSource to AudioMixerGroup in the hierarchy. " + aS.name);
                        }
                    }
                }
            }
        }

        /// <summary>ボイスチャット用のAudioSourceを登録</summary>
        /// <param name="value"></param>
        public void AddVoiceChatAudioSource(AudioSource audioSource)
        {
            // The Contains check keeps each voice chat source in the list at most once.
            if (!voiceChatSources.Contains(audioSource))
            {
                voiceChatSources.Add(audioSource);
            }
        }

        /// <summary>ボイスチャット用のAudioSourceを登録解除</summary>
        /// <param name="value"></param>
        public void RemoveVoiceChatAudioSource(AudioSource audioSource)
        {
            if (voiceChatSources.Contains(audioSource))
            {
                voiceChatSources.Remove(audioSource);
            }
        }

        /// <summary>プールに格納</summary>
        /// <param name="value"></param>
        public bool ReleaseAudioPool(GameObject audioObject)
        {
            // False tells the caller to dispose of the object itself; IWAudioPlayer.RemoveAudio
            // destroys it in that case.
            if (audioPool == null || audioObject == null)
            {
                return false;
            }

            return audioPool.ReleasePool(audioObject);
        }

        /// <summary>プールのオブジェクトを破棄</summary>
        /// <param name="value"></param>
        public void DestroyAudioPoolObjects()
        {
            if (audioPool != null)
            {
                audioPool.DestroyPoolObjects();
            }
        }

        /// <summary>
        /// Lets callers check whether a manager exists without the Instance getter creating one,
        /// for example during OnDisable while things are torn down.
        /// </summary>
        public static bool isNull => _instance == null;
    }
}

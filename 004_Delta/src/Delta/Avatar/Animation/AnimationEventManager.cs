/*
 * Plays spatial clapping sounds for avatars doing the applause emote, and tracks the local
 * raised-hand emote inside a loudspeaker area. OnPlayApplauseEmote and OnEndApplauseEmote keep a
 * per-avatar list with a nested play count. Each Update prunes destroyed avatars and, when the
 * list size has changed, OnApplauseCountChange switches between three crowd sounds by headcount
 * and moves the active one to the group's centre. PlayOnePersonApplauseSe adds short
 * single-clapper sounds keyed by uuid. StopAllApplauseSe resets all of this state, and
 * RaisedHandCheck toggles the raised-hand flags and posts a rate-limited chat notice.
 */
using System;
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Sound;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Delta.Avatar.Animation {
    /// <summary>
    /// Start marks this singleton to survive scene loads. Other components reach it through
    /// SingletonMonoBehaviour&lt;AnimationEventManager&gt;.Instance, as RaisedHands does.
    /// </summary>
    public class AnimationEventManager : SingletonMonoBehaviour<AnimationEventManager> {
        /// <summary>
        /// Fixed world height given to every applause sound source, whether it sits at one avatar
        /// or at the group centre, so the sound never takes an avatar's own height.
        /// </summary>
        private const float ApplauseSePosY = 1.3f;

        /// <summary>
        /// Crowd-tier sources are assigned inside PlaySound callbacks. The matching isPlaying flags
        /// record that a tier was started, so OnApplauseCountChange starts each tier once and stops
        /// it with that tier's own fade-out.
        /// </summary>
        private AudioSource audioSourceMultipleApplause1;
        private AudioSource audioSourceMultipleApplause2;
        private AudioSource audioSourceMultipleApplause3;
        private bool isPlayingMultipleApplause1 = false;
        private bool isPlayingMultipleApplause2 = false;
        private bool isPlayingMultipleApplause3 = false;

        private const int ApplauseEmoteId = 1900006;

        /// <summary>
        /// Tiers cover the ranges [limit1, limit2), [limit2, limit3) and limit3 upward. With the
        /// defaults 4, 6 and 8, five clappers select the first crowd sound, seven the second, and
        /// eight or more the third, while three or fewer stop all of them.
        /// </summary>
        [Header("大人数用SE1種目の条件人数")]
        [SerializeField] private int applauseSeLimit1 = 4;
        [Header("大人数用SE2種目の条件人数")]
        [SerializeField] private int applauseSeLimit2 = 6;
        [Header("大人数用SE3種目の条件人数")]
        [SerializeField] private int applauseSeLimit3 = 8;
        /// <summary>
        /// PlayOnePersonApplauseSe compares with &gt;, so with the default 8 a single-clapper sound
        /// still starts when eight avatars are tracked and is skipped from nine on.
        /// </summary>
        [Header("1人用SEの上限")]
        [SerializeField] private int applauseSeMax = 8;

        /// <summary>
        /// Volumes are scaled by SetApplauseVolume before use. The fade-in values below are passed
        /// to PlaySound when one tier replaces another, and the fade-out values go to
        /// StopApplauseSe.
        /// </summary>
        [Header("1人用SEの音量")]
        [SerializeField] private float onePersonApplauseVolume = 0.4f;
        [Header("大人数用SE1種目の音量")]
        [SerializeField] private float multipleApplause1Volume = 0.4f;
        [Header("大人数用SE2種目の音量")]
        [SerializeField] private float multipleApplause2Volume = 0.8f;
        [Header("大人数用SE3種目の音量")]
        [SerializeField] private float multipleApplause3Volume = 1.0f;

        [Header("大人数用SE1種目フェードイン")]
        [SerializeField] private float multipleApplause1FadeIn = 0.3f;
        [Header("大人数用SE2種目フェードイン")]
        [SerializeField] private float multipleApplause2FadeIn = 0.3f;
        [Header("大人数用SE3種目フェードイン")]
        [SerializeField] private float multipleApplause3FadeIn = 0.2f;

        [Header("大人数用SE1種目フェードアウト")]
        [SerializeField] private float multipleApplause1FadeOut = 0.5f;
        [Header("大人数用SE2種目フェードアウト")]
        [SerializeField] private float multipleApplause2FadeOut = 0.6f;
        [Header("大人数用SE3種目のフェードアウト")]
        [SerializeField] private float multipleApplause3FadeOut = 0.6f;

        /// <summary>
        /// Keyed by avatar uuid while a one-person sound plays; StopAllApplauseSe stops the crowd
        /// sources directly.
        /// </summary>
        private readonly Dictionary<string, AudioSource> onePersonApplauseSe = new Dictionary<string, AudioSource>();

        /// <summary>
        /// Holds one entry per clapping avatar uuid. Its Count alone decides the crowd tier, and it
        /// is also the divisor in GetPositionsCenterPoint.
        /// </summary>
        private readonly List<ApplauseEmoteAvatarInfo> applauseEmoteAvatarInfo = new List<ApplauseEmoteAvatarInfo>();
        /// <summary>
        /// Scratch list reused every frame, so destroyed avatars can be removed after enumeration
        /// finishes instead of during it.
        /// </summary>
        private readonly List<ApplauseEmoteAvatarInfo> deleteInfoList = new List<ApplauseEmoteAvatarInfo>();

        /// <summary>
        /// List size seen on the previous frame. A difference triggers OnApplauseCountChange, so
        /// changes made by OnPlayApplauseEmote or OnEndApplauseEmote take effect on the next
        /// Update.
        /// </summary>
        private int lastApplauseEmoteCount = 0;

        /// <summary>
        /// 挙手してると切り替わるかどうか
        /// </summary>
        public bool isPlayRaisedHands {get; set;}
        /// <summary>
        /// Keyed by character uuid. RaisedHands looks up raiseHandUserUuid here and scans that list
        /// from its last entry.
        /// </summary>
        public Dictionary<string, List<UiRTLogNode>> raisedHandsLog = new Dictionary<string, List<UiRTLogNode>>();
        public string userName = "";
        public string userID = "";
        /// <summary>
        /// An empty string means no raiser is recorded. RaisedHands uses a non-empty value to
        /// release that user before granting the mic to another.
        /// </summary>
        public string raiseHandUserUuid = "";
        /// <summary>
        /// Cooldown in seconds between raised-hand chat notices. While raisedHandMessageEnable is
        /// false, Update adds Time.deltaTime to raisedHandMessageEnableTime and re-enables notices
        /// once 10 seconds have passed.
        /// </summary>
        private int messageEnableTime = 10;
        private float raisedHandMessageEnableTime = 0.0f;
        private bool raisedHandMessageEnable = true;
        public bool raisedHandsKeep = false;
        private NodeTextChatInput nodeTextChatInputCash;

        /// <summary>
        /// Looked up lazily with FindObjectOfType and then cached. The cache is tested with Unity's
        /// overloaded null check, so a destroyed input is searched for again on the next access.
        /// </summary>
        public NodeTextChatInput nodeTextChatInput
        {
            get
            {
                if (nodeTextChatInputCash == null)
                {
                    Type textChatInputType = typeof(NodeTextChatInput);
                    nodeTextChatInputCash = (NodeTextChatInput)FindObjectOfType(textChatInputType);
                }

                return nodeTextChatInputCash;
            }
        }

        void Start()
        {
            // Keeps the singleton and its tracked sounds alive across scene loads.
            DontDestroyOnLoad(this);
        }


        private void Update()
        {
            // Runs every frame, so the crowd tier follows avatar list changes within one frame of
            // them.
            CheckApplauseEmoteAvatar();


            if (!raisedHandMessageEnable)
            {
                raisedHandMessageEnableTime += Time.deltaTime;
                if (messageEnableTime <= raisedHandMessageEnableTime)
                {
                    // Reset to zero rather than reduced by 10, so any time beyond the cooldown is
                    // discarded.
                    raisedHandMessageEnableTime = 0.0f;
                    raisedHandMessageEnable = true;
                }
            }
        }

        /// <summary>
        /// マスター音量を反映した拍手SEの音量を返す
        /// </summary>
        /// <param name="applauseVolume"></param>
        /// <returns></returns>
        private float SetApplauseVolume(float applauseVolume)
        {
            // Lerp clamps its factor to 0..1, so a master volume of 80 gives 0.8 and anything
            // above 100 gives 1. That factor is halved and multiplied by the given volume, so 0.4
            // at master 80 ends as 0.4 × 0.4 = 0.16.
            float ApplauseAudioVolume = Mathf.Lerp(0.0f, 1.0f, (IWAudioManager.Instance.MasterVolume / 100f));
            float finalVolume = applauseVolume * (ApplauseAudioVolume * 0.5f);

            return finalVolume;
        }

        
        #region 拍手SE

        /// <summary>
        /// Stops through the IWAudioPlayer on the source's GameObject. A fadeTime of exactly zero
        /// stops at once, any other value fades out over that time, and a source without that
        /// component is left playing.
        /// </summary>
        private static void StopApplauseSe(AudioSource audioSourceApplause, float fadeTime = 0.0f)
        {
            if (audioSourceApplause == null)
            {
                Debug.LogError("AnimationEventManager.StopApplauseSe : audioSourceApplause is null");
                return;
            }
            IWAudioPlayer iwAudioSource = audioSourceApplause.GetComponent<IWAudioPlayer>();

            if (iwAudioSource == null)
            {
                return;
            }
            if (fadeTime == 0.0f)
            {
                iwAudioSource.Stop();
            }
            else
            {
                iwAudioSource.StopWithFadeOut(fadeTime, 0.0f);
            }
            Debug.Log($"AnimationEventManager.StopApplauseSe : {audioSourceApplause.name}");
        }

        /// <summary>
        /// 拍手を辞める用 複数の傍観者であったり、拡声器で演説してるやつを止める
        /// </summary>
        public void StopAllApplauseSe()
        {
            if (audioSourceMultipleApplause1 != null)
            {
                // Crowd sources are stopped directly, so two fields sharing a pooled source or name
                // need no unique key.
                StopApplauseSe(audioSourceMultipleApplause1);
            }

            if (audioSourceMultipleApplause2 != null)
            {
                StopApplauseSe(audioSourceMultipleApplause2);
            }

            if (audioSourceMultipleApplause3 != null)
            {
                StopApplauseSe(audioSourceMultipleApplause3);
            }

            // Only stops the single-clapper sources; the dictionary is cleared right after. If
            // their removal callbacks run later, the ContainsKey checks in those callbacks find
            // nothing to remove.
            foreach (var emoteKeyValue in onePersonApplauseSe.Values)
            {
                StopApplauseSe(emoteKeyValue);
            }

            onePersonApplauseSe.Clear();
            applauseEmoteAvatarInfo.Clear();
            deleteInfoList.Clear();
            // The flags and lastApplauseEmoteCount are reset here directly. The emptied list now
            // matches the zeroed count, so the next Update does not call OnApplauseCountChange to
            // do it.
            isPlayingMultipleApplause1 = false;
            isPlayingMultipleApplause2 = false;
            isPlayingMultipleApplause3 = false;
            lastApplauseEmoteCount = 0;
            raisedHandsKeep = false;
            isPlayRaisedHands = false;
            raiseHandUserUuid = "";
            raisedHandsLog.Clear();
            // Both managers are checked with HasInstance, so this reset also works without them.
            // The local avatar's EmoteSpeed goes back to 1, and the loudspeaker area gimmick is
            // switched off.
            if (SingletonMonoBehaviour<UserInfoManager>.HasInstance)
            {
                AnimationManager animationManager = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.AnimationManager;
                if (animationManager != null)
                {
                    animationManager.raisedHandOtherObj?.Clear();
                    animationManager.raisedHandsEnable = false;
                    animationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1.0f);
                }
            }

            if (SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.HasInstance)
            {
                SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.loudSpeakerAreaGimmickEnable = false;
            }

            Debug.Log("AnimationEventManager.StopAllApplauseSe");
        }

        /// <summary>
        /// 1人用SEにランダム性持たせるためにあった
        /// </summary>
        /// <returns></returns>
        private static string SelectOnePersonApplauseSe()
        {
            // Random.Range with int arguments excludes the maximum, so this yields 1, 2 or 3 and
            // the default branch only repeats case 1's name.
            int random = UnityEngine.Random.Range(1, 4); 
            string onePersonApplauseSeName;

            switch (random)
            {
                case 1:
                    onePersonApplauseSeName = "se_emote_applause_short_1";
                    break;
                case 2:
                    onePersonApplauseSeName = "se_emote_applause_short_2";
                    break;
                case 3:
                    onePersonApplauseSeName = "se_emote_applause_short_3";
                    break;
                default:
                    onePersonApplauseSeName = "se_emote_applause_short_1";
                    break;
            }
            return onePersonApplauseSeName;
        }

        /// <summary>
        /// 拍手SE再生
        /// 1人用
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="avatarPos"></param>
        public void PlayOnePersonApplauseSe(string uuid, Vector3 avatarPos)
        {
            if (applauseEmoteAvatarInfo.Count > applauseSeMax)
            {
                return;
            }

            string applauseSeName = SelectOnePersonApplauseSe();

            // The first callback receives the playing source, configures it and registers it under
            // uuid. The second removes that entry, guarded by ContainsKey.
            IWAudioManager.Instance.PlaySound(applauseSeName, audioSource =>
            {
                if (SingletonMonoBehaviour<UserInfoManager>.HasInstance)
                {
                    if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
                    {
                        // Reads the joined room's near-cast ranges. The source keeps its existing
                        // maxDistance when either manager or the ranges are missing.
                        var roomInfo = SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo;
                        if (roomInfo?.nearCastRanges != null)
                        {
                            var joinUserCount = SingletonMonoBehaviour<RoomInfoManager>.Instance.joinUserList.Count;
                            //NearCastRange
                            foreach (var range in roomInfo.nearCastRanges)
                            {
                                // Every range whose thresholdMin is at most the room's user count
                                // overwrites maxDistance, so the last matching range in list order
                                // wins. A nearCastRangeMiddle2 of 150 gives a distance of 15.
                                if (range.thresholdMin <= joinUserCount)
                                {
                                    audioSource.maxDistance = range.nearCastRangeMiddle2 / 10f;
                                }
                            }
                        }
                    }
                }

                //拍手SEの音量
                audioSource.volume = SetApplauseVolume(onePersonApplauseVolume);
                //拍手SEのY軸位置の固定
                avatarPos.y = ApplauseSePosY;

                // avatarPos is a Vector3 struct parameter, so overwriting its y above changes only
                // this copy, not the caller's vector.
                audioSource.gameObject.transform.position = avatarPos;
                
                onePersonApplauseSe.Add(uuid, audioSource);

                Debug.Log($"AnimationEventManager.PlayOnePersonApplauseSe - 1人用拍手開始時の回数 : {onePersonApplauseSe.Count}");
            }, audioSource =>
            {
                if (onePersonApplauseSe.ContainsKey(uuid))
                {
                    onePersonApplauseSe.Remove(uuid);
                }
                Debug.Log($"AnimationEventManager.PlayOnePersonApplauseSe - 1人用拍手終了時の回数 : {onePersonApplauseSe.Count}");
            }, true);
        }

        /// <summary>
        /// 大人数向けの複数人用対象のアバターの座標の平均位置を返す
        /// applauseEmoteAvatarInfoに名前ごと入ってくるので、それぞれの位置をだし、中央を出す
        /// </summary>
        /// <returns></returns>
        private Vector3 GetPositionsCenterPoint()
        {
            // Averages only x and z and pins y to ApplauseSePosY. With clappers at x 0, 2 and 4,
            // the centre x is 2.
            Vector3 resultPos = Vector3.zero;

            foreach (var applauseAvatarInfo in applauseEmoteAvatarInfo)
            {
                Vector3 avatarPos = applauseAvatarInfo.Avatar.transform.position;
                resultPos.x += avatarPos.x;
                resultPos.z += avatarPos.z;
            }

            //そのまんま平均出しただけ
            resultPos.x /= applauseEmoteAvatarInfo.Count;
            resultPos.y = ApplauseSePosY;
            // Only the crowd branches of OnApplauseCountChange call this, and they run with at
            // least applauseSeLimit1 entries, so with the default limits the divisor is nonzero.
            resultPos.z /= applauseEmoteAvatarInfo.Count;

            return resultPos;
        }

        /// <summary>
        /// A repeat play from an avatar already in the list only raises its EmoteCount. The list
        /// therefore holds each uuid once, and the crowd headcount counts avatars, not plays; a new
        /// avatar starts at 0.
        /// </summary>
        public void OnPlayApplauseEmote(string uuid, GameObject avatar)
        {
            Debug.Log($"AnimationEventManager.OnPlayApplauseEmote - Emote Avatar : {uuid}, Emote Avatar Count : {applauseEmoteAvatarInfo.Count}");

            foreach (var applauseAvatarInfo in applauseEmoteAvatarInfo)
            {
                if (applauseAvatarInfo.CharacterUuid == uuid)
                {
                    applauseAvatarInfo.EmoteCount += 1;
                    Debug.Log($"AnimationEventManager.OnPlayApplauseEmote - Emote Avatar : {uuid}, EmoteCount : {applauseAvatarInfo.EmoteCount}");
                    return;
                }
            }

            applauseEmoteAvatarInfo.Add(new ApplauseEmoteAvatarInfo(uuid, avatar));
            Debug.Log($"AnimationEventManager.OnPlayApplauseEmote - Add Emote Avatar : {uuid}, Emote Avatar Count : {applauseEmoteAvatarInfo.Count}");
        }

        /// <summary>
        /// Undoes one OnPlayApplauseEmote: the count drops by one, and the entry is removed once it
        /// goes below zero. An avatar that played twice (count 1) leaves after its second end, and
        /// a loop-cancel request sets -1 to remove it at once.
        /// </summary>
        public void OnEndApplauseEmote(string uuid, bool isApplauseEmoteLoopCancelRequest = false)
        {
            Debug.Log($"AnimationEventManager.OnEndApplauseEmote - Emote Avatar : {uuid}, Emote Avatar Count : {applauseEmoteAvatarInfo.Count}");

            // Stops this avatar's single-clapper sound immediately, even when further plays from
            // it are still counted.
            if (onePersonApplauseSe.ContainsKey(uuid))
            {
                StopApplauseSe(onePersonApplauseSe[uuid]);
            }

            foreach (var applauseAvatarInfo in applauseEmoteAvatarInfo)
            {
                if (applauseAvatarInfo.CharacterUuid == uuid)
                {
                    if (isApplauseEmoteLoopCancelRequest)
                    {
                        applauseAvatarInfo.EmoteCount = -1;
                    }
                    else
                    {
                        applauseAvatarInfo.EmoteCount -= 1;
                    }
                    Debug.Log($"AnimationEventManager.OnEndApplauseEmote - Emote Avatar : {applauseAvatarInfo.CharacterUuid}, Emote Count : {applauseAvatarInfo.EmoteCount}");

                    if (applauseAvatarInfo.EmoteCount < 0)
                    {
                        // Removing while enumerating works here only because the method returns
                        // straight after, before the enumerator advances.
                        applauseEmoteAvatarInfo.Remove(applauseAvatarInfo);
                        Debug.Log($"AnimationEventManager.OnEndApplauseEmote - Remove Emote Avatar : {applauseAvatarInfo.CharacterUuid}, Emote Avatar Count : {applauseEmoteAvatarInfo.Count}");
                    }

                    return;
                }
            }
        }

        private void CheckApplauseEmoteAvatar()
        {
            foreach (var applauseAvatarInfo in applauseEmoteAvatarInfo)
            {
                // Unity's overloaded == reports destroyed GameObjects as null, so avatars that
                // left the scene without an end call are dropped here.
                if (applauseAvatarInfo.Avatar == null)
                {
                    deleteInfoList.Add(applauseAvatarInfo);
                }
            }

            // Removed in a second pass, because changing the list inside the first foreach would
            // throw.
            foreach (var applauseAvatarInfo in deleteInfoList)
            {
                applauseEmoteAvatarInfo.Remove(applauseAvatarInfo);
                Debug.Log($"AnimationEventManager.CheckApplauseEmoteAvatar - Remove Emote Avatar : {applauseAvatarInfo.CharacterUuid}");
            }

            deleteInfoList.Clear();

            if (lastApplauseEmoteCount != applauseEmoteAvatarInfo.Count)
            {
                lastApplauseEmoteCount = applauseEmoteAvatarInfo.Count;
                OnApplauseCountChange();
            }
        }


        /// <summary>
        /// 大人数での拍手音の調整
        /// 人数に応じて再生する拍手SEを切り替える
        /// </summary>
        private void OnApplauseCountChange()
        {
            // Stays 0 when no other tier was playing. Otherwise it takes the fade-in setting of
            // the tier being stopped and is passed to PlaySound; if two tiers were stopped, the
            // later assignment wins.
            float volumeMultiplier = 0.0f;

            // Below the first threshold every crowd sound fades out with its own fade-out time.
            // Single-clapper sounds are not touched here.
            if (applauseEmoteAvatarInfo.Count < applauseSeLimit1)
            {
                if (isPlayingMultipleApplause1)
                {
                    isPlayingMultipleApplause1 = false;
                    StopApplauseSe(audioSourceMultipleApplause1, multipleApplause1FadeOut);
                }

                if (isPlayingMultipleApplause2)
                {
                    isPlayingMultipleApplause2 = false;
                    StopApplauseSe(audioSourceMultipleApplause2, multipleApplause2FadeOut);
                }

                if (isPlayingMultipleApplause3)
                {
                    isPlayingMultipleApplause3 = false;
                    StopApplauseSe(audioSourceMultipleApplause3, multipleApplause3FadeOut);
                }
            }
            else if (applauseEmoteAvatarInfo.Count >= applauseSeLimit1 && applauseEmoteAvatarInfo.Count < applauseSeLimit2)
            {
                if (isPlayingMultipleApplause2)
                {
                    isPlayingMultipleApplause2 = false;
                    StopApplauseSe(audioSourceMultipleApplause2, multipleApplause2FadeOut);

                    volumeMultiplier = multipleApplause2FadeIn;
                }

                if (isPlayingMultipleApplause3)
                {
                    isPlayingMultipleApplause3 = false;
                    StopApplauseSe(audioSourceMultipleApplause3, multipleApplause3FadeOut);

                    volumeMultiplier = multipleApplause3FadeIn;
                }

                // Started only when the headcount moves into this tier. Later changes within the
                // same tier just move the existing source.
                if (isPlayingMultipleApplause1 == false)
                {
                    isPlayingMultipleApplause1 = true;

                    IWAudioManager.Instance.PlaySound("se_applause_8_people", volumeMultiplier, 0.0f, audioSource =>
                    {
                        audioSource.volume = SetApplauseVolume(multipleApplause1Volume);
                        audioSourceMultipleApplause1 = audioSource;
                    }, null, true);
                }

                // Repositioned on every call that lands in this tier, to the x-z centre of all
                // tracked clappers at ApplauseSePosY.
                audioSourceMultipleApplause1.gameObject.transform.position = GetPositionsCenterPoint();
            }
            else if (applauseEmoteAvatarInfo.Count >= applauseSeLimit2 && applauseEmoteAvatarInfo.Count < applauseSeLimit3)
            {
                if (isPlayingMultipleApplause1)
                {
                    isPlayingMultipleApplause1 = false;
                    StopApplauseSe(audioSourceMultipleApplause1, multipleApplause1FadeOut);

                    volumeMultiplier = multipleApplause1FadeIn;
                }

                if (isPlayingMultipleApplause3)
                {
                    isPlayingMultipleApplause3 = false;
                    StopApplauseSe(audioSourceMultipleApplause3, multipleApplause3FadeOut);

                    volumeMultiplier = multipleApplause3FadeIn;
                }

                if (isPlayingMultipleApplause2 == false)
                {
                    isPlayingMultipleApplause2 = true;

                    IWAudioManager.Instance.PlaySound("se_applause_16_people", volumeMultiplier, 0.0f, audioSource =>
                    {
                        audioSource.volume = SetApplauseVolume(multipleApplause2Volume);
                        audioSourceMultipleApplause2 = audioSource;
                    }, null, true);
                }

                audioSourceMultipleApplause2.gameObject.transform.position = GetPositionsCenterPoint();
            }
            else if (applauseEmoteAvatarInfo.Count >= applauseSeLimit3)
            {
                if (isPlayingMultipleApplause1)
                {
                    isPlayingMultipleApplause1 = false;
                    StopApplauseSe(audioSourceMultipleApplause1, multipleApplause1FadeOut);

                    volumeMultiplier = multipleApplause1FadeIn;
                }

                if (isPlayingMultipleApplause2)
                {
                    isPlayingMultipleApplause2 = false;
                    StopApplauseSe(audioSourceMultipleApplause2, multipleApplause2FadeOut);

                    volumeMultiplier = multipleApplause2FadeIn;
                }

                if (isPlayingMultipleApplause3 == false)
                {
                    isPlayingMultipleApplause3 = true;

                    IWAudioManager.Instance.PlaySound("se_applause_32_people", volumeMultiplier, 0.0f, audioSource =>
                    {
                        audioSource.volume = SetApplauseVolume(multipleApplause3Volume);
                        audioSourceMultipleApplause3 = audioSource;                        
                    }, null, true);
                }

                audioSourceMultipleApplause3.gameObject.transform.position = GetPositionsCenterPoint();
            }
            Debug.Log($"AnimationEventManager.OnApplauseCountChange : 現在の拍手人数 : {applauseEmoteAvatarInfo.Count}");
        }

        #endregion

        /// <summary>
        /// 挙手エモートだった場合
        /// </summary>
        /// <param name="animationName"></param>
        public void RaisedHandCheck(string animationName)
        {
            // The emote is matched by its localized display name, so the comparison depends on the
            // text the current language returns for this key. Both branches also require
            // loudSpeakerAreaGimmickEnable; outside that area the call does nothing.
            Localizer localiz = ApplicationLanguage.Instance.Localiz;
            //拡声エリア内で、プレイ中じゃなければ
            if (SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.loudSpeakerAreaGimmickEnable && !isPlayRaisedHands && animationName == localiz.GetSystemText(("text_mst_emote_name_007_U")))
            {
                // The first matching call turns the raised hand on. The next matching call while
                // it is on takes the else branch and turns it off, leaving raisedHandsKeep set.
                isPlayRaisedHands = true;
                raisedHandsKeep = true;
                UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager.currentEmoteName = animationName;
                UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager.raisedHandsEnable = true;
                // Cooldown gate: after one notice, raisedHandMessageEnable stays false until
                // Update has counted messageEnableTime seconds, so repeated raises in that window
                // post no chat message.
                if (raisedHandMessageEnable)
                {
                    // These locals shadow the public userName and userID fields, which stay
                    // unchanged. They are used only for the action log.
                    var userID = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                    var userName = RoomInfoManager.Instance?.GetRoomUserinfo(userID).name ?? "";

                    ActionLogger.MessageFormat("RiseHand Emote Exec in the available area : user name : {0} / user id : {1}", userName, userID);
                    raisedHandMessageEnable = false;
                    nodeTextChatInput.SystemMessage(localiz.GetUIText("text_ui_custom_raised_hand_1"),UiRTLogNode.SystemLogtype.Behavior);
                }
            }
            //プレイ中
            else if (SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.loudSpeakerAreaGimmickEnable && isPlayRaisedHands && animationName == localiz.GetSystemText(("text_mst_emote_name_007_U")))
            {
                isPlayRaisedHands = false;
                UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager.raisedHandsEnable = false;
            }
        }
    }

    /// <summary>
    /// Tracking entry for one clapping avatar. Avatar supplies its position and the destroyed
    /// check. EmoteCount counts overlapping plays beyond the first, so 0 means one active play, and
    /// a negative value makes OnEndApplauseEmote remove the entry.
    /// </summary>
    class ApplauseEmoteAvatarInfo
    {
        public readonly string CharacterUuid;
        public readonly GameObject Avatar;
        public int EmoteCount;

        public ApplauseEmoteAvatarInfo(string characterUuid, GameObject avatar)
        {
            this.CharacterUuid = characterUuid;
            this.Avatar = avatar;
            this.EmoteCount = 0;
        }
    }
}

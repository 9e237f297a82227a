/*
 * Plays emotes on one avatar. It looks each emote up in EmoteMasterData and checks the Animator
 * state. It then starts a coroutine that leaves any running emote through the EmoteWait trigger,
 * schedules a face reset, and plays the motion and effect. Motion clips are loaded once per asset
 * bundle name into emoteAnimationClips; isLoadingBundle serves as a single in-flight load flag
 * that LoadToPlayEmoteMotion polls every frame. Applause requests pass through a small queue that
 * CheckApplauseEmotePlayRequest drains one entry per call. Init must run after animationManager is
 * assigned, since it sets up the particle manager and the character id used for networking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Avatar.Animation;
using Delta.Core.Asset_Bundle;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using Delta.Ui.GameMenu;
using UnityEngine;

namespace Delta.Avatar.Emote
{
    /// <summary>
    /// EmoteManager.cs
    /// エモート管理
    /// </summary>
    public class EmoteManager : MonoBehaviour
    {
        /// <summary>
        /// エモートのアセットバンドルのパス
        /// </summary>
        public const string EmoteBundlePath = "emote/";

        /// <summary>
        /// パーティクル処理するクラス
        /// </summary>
        public ParticleManager particleManager { get; set; }

        /// <summary>
        /// Stays -1 until PlayEmoteMotion(EmoteData) records an ID; it is set when playback is
        /// requested, before any asynchronous load has finished.
        /// </summary>
        private int lastPlayMotionByEmoteID = -1;

        /// <summary>
        /// ロード中のエモートモーションID (アセットバンドルの本体ファイルのみアセットパッケージから使ったかどうかは判定ができないため）
        /// </summary>
        HashSet<int> loadingEmoteMotionID = new HashSet<int>();

        /// <summary>
        /// エモートに使用するアニメーションクリップ
        /// </summary>
        private Dictionary<string, AnimationClip> emoteAnimationClips = new Dictionary<string, AnimationClip>();

        /// <summary>
        /// 再生したエモートのID.
        /// 未再生時は-1.
        /// </summary>
        public int LastPlayMotionByEmoteID
        {
            get { return lastPlayMotionByEmoteID; }
        }

        /// <summary>
        /// エモートエフェクト一覧
        /// </summary>
        private Dictionary<int, object> emoteEffects = new Dictionary<int, object>();

        /// <summary>
        /// エモートエフェクト一覧
        /// </summary>
        public Dictionary<int, object> EmoteEffects
        {
            get { return emoteEffects; }
        }

        /// <summary>
        /// データ管理クラス
        /// </summary>
        public EmoteUserData emoteUserData;

        /// <summary>
        /// アニメーション管理
        /// </summary>
        public AnimationManager animationManager;

        /// <summary>
        /// 他プレイヤーかどうか
        /// </summary>
        bool isOtherPlayer;

        /// <summary>
        /// モーションタイプ 男性、女性
        /// </summary>
        IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType genderType = 0;

        /// <summary>
        /// 一時停止用コルーチン
        /// </summary>
        IEnumerator     delayTimeMethod;

        /// <summary>
        /// エモート待機時間
        /// </summary>
        private const float EMOTE_WAIT_TIME = 0.18f;

        /// <summary>
        /// Set by Init: the synced character ID for a remote avatar, the login character UUID for
        /// the local one; either lookup can give null.
        /// </summary>
        string characterUuid;

        /// <summary>
        /// Pending applause requests; the entry at index 0 stands for the one currently playing,
        /// and at most three entries are held.
        /// </summary>
        private readonly List<EmotePlayRequest> emotePlayRequest = new List<EmotePlayRequest>();

        /// <summary>
        /// アセットバンドルを読み込み中か
        /// </summary>
        public bool isLoadingBundle { get; private set; } = false;

        /// <summary>
        /// 初期化を行う
        /// </summary>
        public void Init()
        {
            if (animationManager == null)
            {
                // Without an AnimationManager nothing is set up, and particleManager and
                // characterUuid stay null.
                return;
            }

            var avatarParam = GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter>();
            if (avatarParam)
            {
                genderType = avatarParam.MotionGender;
            }
            else
            {
                genderType = IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.Male;
            }

            // パーティクル取得
            particleManager = gameObject.AddComponent<ParticleManager>();
            // Each Init call adds another ParticleManager component to this GameObject.
            particleManager.Initialize();

            // An OtherPlayer in the parent chain marks this avatar as remote; that decides where
            // characterUuid comes from and whether played motions are sent to
            // NetworkPlayerManager.
            isOtherPlayer = GetComponentInParent<OtherPlayer>() != null;
            characterUuid = (isOtherPlayer ?
                GetComponentInParent<MunObjSync>()?.CharacterID
                : SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid);
            isLoadingBundle = false;
        }

        /// <summary>
        /// 表情の一時停止解除用コルーチン
        /// </summary>
        public void    ResetFace(float delayTime)
        {
            // 表情の停止を解除
            if (delayTimeMethod != null)
            {
                // Stopping the pending reset means only the latest call's delay counts:
                // ResetFace(3) followed a second later by ResetFace(0) resets the face at once and
                // drops the first reset.
                StopCoroutine(delayTimeMethod);
                delayTimeMethod = null;
            }
            delayTimeMethod = DelayTimeMethod(delayTime, () => 
            {
                // Runs after the delay: removes the VoiceEmote override and zeroes every positive
                // blend-shape weight on the child named Face, if that child has a
                // SkinnedMeshRenderer.
                SkinnedMeshRenderer face = transform.Find("Face")?.GetComponent<SkinnedMeshRenderer>();
                animationManager.ClearAnimatorOverrideController(AnimationManager.AnimationType.VoiceEmote);
                if (face != null)
                {
                    for(int idx = 0; idx < face.sharedMesh.blendShapeCount; idx++)
                    {
                        if (face.GetBlendShapeWeight(idx) > 0.0f)
                        {
                            face.SetBlendShapeWeight(idx, 0.0f);
                        }
                    }
                }
            });

            // With a delay of zero or less, DelayTimeMethod never yields, so StartCoroutine runs
            // the reset before returning.
            StartCoroutine(delayTimeMethod);

        }

        /// <summary>
        /// 指定時間後にデリゲート実行
        /// </summary>
        /// <param name="time"></param>
        /// <param name="action"></param>
        IEnumerator DelayTimeMethod(float time, Action action)
        {
            if (time > 0.0f)
            {
                yield return new WaitForSeconds(time);
            }

            action();
        }

        /// <summary>
        /// エモートを再生する
        /// </summary>
        public void PlayEmote(int emoteID, float effectDeadTime = 2.0f)
        {
            // emote id が不正
            if (emoteID < 0)
            {
                return;
            }

            //IDからエモートデータを取得
            EmoteData data = null;

            EmoteMasterData.Get(emoteID, out data);
            if(data == null)
            {
                return;
            }

            // モデルの再生判定
            bool isCheck = (SingletonMonoBehaviour<MoveManager>.Instance.LatsMoveDir != 0);
            // Player movement is switched off when a move direction is recorded and movement is
            // enabled; this runs before the checks below, so it also applies when the emote is
            // then refused.
            bool isStop = SingletonMonoBehaviour<MoveManager>.Instance.playerMoveEnabled;
            if (isCheck && isStop == true){
                SingletonMonoBehaviour<MoveManager>.Instance.playerMoveEnabled = false;
            }

            // 再生不可状態
            if (animationManager.IsCurrentState(AnimationManager.AnimationType._idle_breath) == false &&
                animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) == false &&
                animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote) == false &&
                animationManager.IsCurrentState(AnimationManager.AnimationType.VoiceEmote) == false &&
                animationManager.IsCurrentState(AnimationManager.AnimationType.EmoteWait) == false &&
                animationManager.IsCurrentState(AnimationManager.AnimationType._on_chair_Loop) == false &&
                animationManager.IsCurrentState(AnimationManager.AnimationType._move_walk_front) == false &&
                animationManager.IsCurrentState(AnimationManager.AnimationType._move_walk_back) == false)
            {
                // The emote is refused unless the Animator is in one of the eight states listed
                // above.
                return;
            }

            // Requesting the emote that is currently looping cancels it: the LoopEmote trigger is
            // cleared, the avatar returns to idle, and -1 is sent so remote copies stop as well.
            if (lastPlayMotionByEmoteID == data.ID &&
                animationManager.isPlayEmoteAnimation &&
                animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote))
            {
                animationManager.AvatarAnimator.ResetTrigger("LoopEmote");
                animationManager.PlayIdelAnimation();
                
                //エモーションキャンセル時にotherplayerのemoteIDを-1(都度送らないとキャンセル出来ない)
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetEmoteMotion(-1);
                return;
            }
            // Playback speed is reset before any path below starts an emote.
            animationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1.0f);

            // 拍手エモートの再生予約あった場合はreturn
            if (AddApplauseEmotePlayRequest(emoteID, 0f, data))
            {
                // Applause is either played or queued by AddApplauseEmotePlayRequest, so nothing
                // more happens here.
                return;
            }


            // 前回のエモートと同じエモートか再生中か(連続再生不可)
            if (lastPlayMotionByEmoteID == data.ID &&
                animationManager.isPlayEmoteAnimation &&
                animationManager.IsCurrentState(AnimationManager.AnimationType.EmoteWait) == false)
            {
                // The same emote is not restarted while it is still playing, unless the Animator
                // is already in EmoteWait on its way out.
                return;
            }

            if (SingletonMonoBehaviour<MoveManager>.Instance.IsSpeak)
            {
                particleManager.ResetEffect();
            }

            // 待ち状態の解除と、エモートのアニメーションの再生
            var coroutine = EmoteCoroutine(data, data.EffectEndTime);
            // The effect lifetime passed on comes from the master data's EffectEndTime.
            StartCoroutine(coroutine);
        }

        /// <summary>
        /// エモートがオブジェクトに影響する待ち状態を解除する
        /// また、エモートを再生する 
        /// </summary>
        IEnumerator EmoteCoroutine(EmoteData data, float effectDeadTime)
        {
            // To leave a running emote, EmoteWait is triggered only outside a transition. After
            // EMOTE_WAIT_TIME (0.18 s), the trigger is cleared if the state has finished
            // (normalizedTime at or above 1) or reached idle, so it cannot fire later.
            if (animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) ||
                animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote))
            {
                if (animationManager.AvatarAnimator.IsInTransition(0) == false)
                {
                    animationManager.AvatarAnimator.SetTrigger("EmoteWait");
                    yield return new WaitForSeconds(EMOTE_WAIT_TIME);
                    var currentStateInfo = animationManager.AvatarAnimator.GetCurrentAnimatorStateInfo(0);
                    if (currentStateInfo.normalizedTime >= 1.0f ||
                        currentStateInfo.IsName(AnimationManager.AnimationType._idle_breath.ToString()))
                    {
                        animationManager.AvatarAnimator.ResetTrigger("EmoteWait");
                    }
                }
            }
            else
            {
                // Outside an emote state, a stale EmoteWait trigger is cleared before the new
                // motion starts.
                animationManager.AvatarAnimator.ResetTrigger("EmoteWait");
            }

            // The face is reset three seconds from now, replacing any reset already pending.
            ResetFace(3.0f);

            // PlayVoiceEmote reads this flag and refuses voice emotes while it is set.
            SingletonMonoBehaviour<MoveManager>.Instance.IsEmote = true;

            // モーションの再生
            PlayEmoteMotion(data);

            // 依姫はエフェクト無し
            if (animationManager.isOrihime == false)
            {
                // エフェクトの再生
                PlayEmoteEffect(data, effectDeadTime);
            }
        }

        /// <summary>
        /// 音声で発動するエモートを再生する
        /// 立って・座って両方再生可能
        /// </summary>
        public void PlayVoiceEmote(int emoteID, float effectDeadTime = 2.0f)
        {
            // emote id が不正
            if (emoteID < 0)
            {
                return;
            }

            //IDからエモートデータを取得
            EmoteData data = null;
            EmoteMasterData.Get(emoteID, out data);
            if (data == null)
            {
                return;
            }
            
            // Voice emotes are refused while an emote runs, as seen by the move manager's flag or
            // by the Animator, unless the raised-hands flag is set.
            if (SingletonMonoBehaviour<MoveManager>.Instance.IsEmote &&
                SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands == false)
            {
                return;
            }
            
            // 再生不可状態
            if (animationManager.isPlayEmoteAnimation &&
                SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands == false)
            {
                return;
            }
            // The raised-hands flag lets one voice emote through and is used up here; the face
            // then resets at once, and the effect starts before the motion.
            SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands = false;

            // 待ち状態の解除と、エモートのアニメーションの再生
            ResetFace(0.0f);
            // エフェクトの再生
            PlayEmoteEffect(data, effectDeadTime);
            // モーションの再生
            PlayEmoteMotion(data);
        }

        /// <summary>
        /// Motion-only entry point: no Animator-state or repeat checks and no effect, but applause
        /// still goes through the queue.
        /// </summary>
        public void PlayEmoteMotion(int emoteID)
        {
            // emote id が不正
            if (emoteID < 0)
            {
                return;
            }

            //IDからエモートデータを取得
            EmoteData data = null;
            EmoteMasterData.Get(emoteID, out data);
            if(data == null)
            {
                return;
            }

            // 拍手エモートの再生予約あった場合はreturn
            if (AddApplauseEmotePlayRequest(emoteID, 0f, data))
            {
                return;
            }
           
            // 待ち状態の解除と、エモートのアニメーションの再生
            var coroutine = EmoteCoroutine(data);
            StartCoroutine(coroutine);
        }

        /// <summary>
        /// エモート待ち状態の解除とモーションの再生を行う
        /// </summary>
        IEnumerator EmoteCoroutine(EmoteData data)
        {
            // Unlike the two-argument coroutine, this one triggers EmoteWait only when a different
            // emote from the last one is still playing; the same 0.18 s wait and trigger clean-up
            // follow.
            if (animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) ||
                animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote))
            {
                // 前回再生のエモートとは異なるIDのエモートが再生中かどうか
                if (lastPlayMotionByEmoteID != data.ID &&
                    animationManager.isPlayEmoteAnimation &&
                    animationManager.AvatarAnimator.IsInTransition(0) == false)
                {
                    // 立ち上がり中状態にする
                    animationManager.AvatarAnimator.SetTrigger("EmoteWait");
                    yield return new WaitForSeconds(EMOTE_WAIT_TIME);
                    var currentStateInfo = animationManager.AvatarAnimator.GetCurrentAnimatorStateInfo(0);
                    if (currentStateInfo.normalizedTime >= 1.0f ||
                        currentStateInfo.IsName(AnimationManager.AnimationType._idle_breath.ToString()))
                    {
                        animationManager.AvatarAnimator.ResetTrigger("EmoteWait");
                    }
                }
            }
            else
            {
                animationManager.AvatarAnimator.ResetTrigger("EmoteWait");
            }

            // ボイスエモートの場合は表情の一時停止を即時解除
            if (MunObjSync.VoiceEmoteCheck(data.ID))
            {
                // Voice emotes get an immediate face reset; all others get a three-second delay.
                ResetFace(0.0f);
            }
            else
            {
                // 表情の一時停止を解除
                ResetFace(3.0f);
            }

            // モーションの再生
            PlayEmoteMotion(data);
        }

        /// <summary>
        /// エモートを再生する
        /// </summary>
        private void PlayEmoteMotion(EmoteData data)
        {
            // An empty motion name plays nothing and leaves the last-played ID unchanged.
            if (data.MotionName == string.Empty)
            {
                return;
            }
            // Clips are cached per asset bundle name, so emotes sharing a bundle share one clip.
            // An ID still in loadingEmoteMotionID without a clip means an earlier load ended
            // without one. In that case, clearing isLoadingBundle lets LoadAsyncEmoteAsset start a
            // fresh load instead of returning early.
            bool hasLoaded = HasLoadedMotion(data.AssetBundleName);

            // まだ生成する前に連続で読んでしまう場合があるのでそのためのチェック
            if (hasLoaded == false && loadingEmoteMotionID.Contains(data.ID) == false)
            {
                // アニメーションを読み込んで再生
                StartCoroutine(LoadToPlayEmoteMotion(data));
            }
            else if (hasLoaded == false && loadingEmoteMotionID.Contains(data.ID))
            {
                // 読み込み中フラグを戻して再度読み込む
                isLoadingBundle = false;

                // アニメーションを読み込んで再生
                StartCoroutine(LoadToPlayEmoteMotion(data));
            }
            else
            {
                // モーションを再生
                PlayEmoteMotion(emoteAnimationClips[data.AssetBundleName], data.ID);
            }

            // 最後に再生したエモートIDを控える
            lastPlayMotionByEmoteID = data.ID;
        }

        /// <summary>
        /// エモートアニメーションを再生する
        /// </summary>
        /// <param name="motionClip"></param>
        private void PlayEmoteMotion(AnimationClip motionClip, int motionID)
        {
            //エモートがApplauseだったら
            if (motionClip.name == "EMOTE_06_anim")
            {
                // The applause clip is reported to AnimationEventManager with this character's ID
                // before it plays.
                SingletonMonoBehaviour<AnimationEventManager>.Instance.OnPlayApplauseEmote(characterUuid, gameObject);
            }
            //エモーションを再生するときはSpeedを常に1に戻す
            gameObject.GetComponent<AnimationManager>().AvatarAnimator.SetFloat("EmoteSpeed", 1.0f);

            // For a remote avatar with an entry in the raised-hands log, this GameObject is
            // registered once in raisedHandOtherObj under its character ID.
            if (isOtherPlayer)
            {
                if (SingletonMonoBehaviour<AnimationEventManager>.Instance.raisedHandsLog.ContainsKey(characterUuid))
                {
                    if (!animationManager.raisedHandOtherObj.ContainsKey(characterUuid))
                    {
                        animationManager.raisedHandOtherObj.Add(characterUuid,gameObject);
                    }
                }
            }

            // エモーションを設定
            animationManager.PlayEmoteMotion(motionClip, motionID);

            // Only the local avatar passes its motion ID to NetworkPlayerManager.
            if (isOtherPlayer == false)
            {
                // 自分がemote再生した起動があるのでリモートプレイヤーに現在の
                // emote のＩＤを渡す
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetEmoteMotion(motionID);
            }
        }

        /// <summary>
        /// 既にロードしたことがあるかどうかを返す
        /// </summary>
        private bool HasLoadedMotion(string BundleName)
        {
            return emoteAnimationClips.ContainsKey(BundleName);
        }
        
        /// <summary>
        /// アセットバンドルでモーションを読み込みちゃんと終わるまで保持する
        /// </summary>
        public IEnumerator LoadAsyncEmoteAsset(EmoteData emoteData)
        {
            if (emoteData == null)
            {
                yield break;
            }
            if (emoteData.MotionName == string.Empty)
            {
                yield break;
            }

            if (emoteAnimationClips == null)
            {
                emoteAnimationClips = new Dictionary<string, AnimationClip>();
            }
            // isLoadingBundle is one flag shared by all emotes: while any load is in flight, this
            // call returns at once without loading, and a caller waiting for a different bundle
            // then finds no clip.
            if (isLoadingBundle)
            {
                yield break;
            }
            isLoadingBundle = true;
            // Bundle names are lowercased: EmoteBundlePath plus "Foo_Bundle" gives
            // "emote/foo_bundle".
            string assetBundleName = (EmoteBundlePath + emoteData.AssetBundleName).ToLower();
            SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundlePackage(assetBundleName, objDic =>
            {

                // Keys containing MotionName supply the clip, which is kept only if none is cached
                // yet for that bundle name. Keys containing EffectName supply the effect object,
                // which is stored by emote ID and overwritten on each load.
                foreach (var obj in objDic)
                {
                    var key = obj.Key;
                    var value = obj.Value;
                    if (key.Contains(emoteData.MotionName))
                    {
                        // モーションの設定
                        if (!emoteAnimationClips.ContainsKey(emoteData.AssetBundleName))
                        {
                            emoteAnimationClips[emoteData.AssetBundleName] = (AnimationClip)value;
                        }
                    }
                    else if (key.Contains(emoteData.EffectName))
                    {
                        // エフェクトの設定
                        emoteEffects[emoteData.ID] = value;
                    }
                }
                // The flag is cleared only in this callback, so completion is signalled through
                // isLoadingBundle rather than through this coroutine, which ends right after
                // starting the load.
                isLoadingBundle = false;
            }, true, false);
            yield break;
        }
        
        /// <summary>
        /// アセットバンドルからエモートモーションを読み込み再生する
        /// </summary>
        IEnumerator LoadToPlayEmoteMotion(EmoteData data)
        {
            // The ID stays in this set when the load gives no clip, which sends the next request
            // for it down the reload branch of PlayEmoteMotion.
            loadingEmoteMotionID.Add(data.ID);

            // モーションアセットを読み込む
            StartCoroutine(LoadAsyncEmoteAsset(data));

            // モーションの読み込みが終わるまで
            while (isLoadingBundle)
            {
                // Polls once per frame until the bundle callback clears the flag.
                yield return null;
            }

            // A load that produced no clip for this bundle name plays nothing.
            if (false == emoteAnimationClips.ContainsKey(data.AssetBundleName))
            {
                yield break;
            }

            AnimationClip emoteClip = emoteAnimationClips[data.AssetBundleName];

            // モーションを再生
            PlayEmoteMotion(emoteClip, data.ID);

            // 再生が終わったらモーションの再生判定用リストから削除
            loadingEmoteMotionID.Remove(data.ID);
        }

        /// <summary>
        /// エモートのエフェクトを再生する
        /// </summary>
        private void PlayEmoteEffect(EmoteData data, float effectDeadTime)
        {
            // エフェクトがなければ再生しない
            if (string.IsNullOrEmpty(data.EffectName))
            {
                return;
            }

            // ParticleManager is asked for the effect by emote ID; effectDeadTime is passed
            // through unchanged.
            particleManager.PlayParticle(data.ID, effectDeadTime);
        }

        /// <summary>
        /// 拍手エモートの再生をキューに積む
        /// 予約時は true を返す
        /// </summary>
        bool AddApplauseEmotePlayRequest(int emoteID, float effectDeadTime, EmoteData data)
        {
            // Only the applause motion is queued; anything else returns false so the caller plays
            // it normally.
            if (data.MotionName != "EMOTE_06_anim")
            {
                return false;
            }

            // Three requests at most: a fourth is dropped but still reported as handled, so the
            // caller does not play it either.
            if (emotePlayRequest.Count > 2)
            {
                return true;
            }

            emotePlayRequest.Add(new EmotePlayRequest(emoteID, effectDeadTime));

            UnityEngine.Debug.Log($"EmoteManager.PlayEmote - Applause Emote Request count {emotePlayRequest.Count}");

            // 最初の予約時のみ即時再生
            if (emotePlayRequest.Count == 1)
            {
                // パーティクル処理
                if (SingletonMonoBehaviour<MoveManager>.Instance.IsSpeak)
                {
                    particleManager.ResetEffect();
                }

                // Only the first request plays at once; later ones wait for
                // CheckApplauseEmotePlayRequest.
                StartCoroutine(EmoteCoroutine(data, effectDeadTime));
                UnityEngine.Debug.Log($"EmoteManager.PlayEmote - Play Applause First");
            }
            return true;
        }

        public void ClearApplauseEmotePlayRequest()
        {
            UnityEngine.Debug.Log($"エモートリセット：" + emotePlayRequest.Count);
            emotePlayRequest.Clear();
            // Also clears the loop-cancel request flag on the AnimationManager.
            animationManager.isApplauseEmoteLoopCancelRequest = false;
        }

        public void CheckApplauseEmotePlayRequest()
        {
            // The head entry represents the applause already playing. With [r1, r2, r3], each call
            // plays the head's emote and removes it, leaving [r2, r3] and then [r3]. The next call
            // finds one entry and empties the queue, so three requests produce three plays.
            if (emotePlayRequest.Count <= 1)
            {
                emotePlayRequest.Clear();
                return;
            }

            EmoteData data = null;

            EmoteMasterData.Get(emotePlayRequest[0].EmoteId, out data);
            // If the ID is no longer in the master data, the head entry stays and nothing plays.
            if (data == null)
            {
                return;
            }

            StartCoroutine(EmoteCoroutine(data, emotePlayRequest[0].EffectDeadTime));
            UnityEngine.Debug.Log($"EmoteManager.CheckEmotePlayRequest - Play Emote ID : {emotePlayRequest[0].EmoteId}");
            emotePlayRequest.RemoveAt(0);
        }
        

        /// <summary>
        /// One queued applause request: the emote ID and the effect lifetime to play it with.
        /// </summary>
        class EmotePlayRequest
        {
            public int EmoteId;
            public float EffectDeadTime;
            public EmotePlayRequest(int emoteID, float effectDeadTime)
            {
                EmoteId = emoteID;
                EffectDeadTime = effectDeadTime;
            }

        }

        public void CorrectEmoteClip(IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter avatarParam)
        {
            try
            {
                // Works only when the avatar parameter holds an OldAnimator to read override pairs
                // from.
                if (avatarParam == null || avatarParam.OldAnimator == null)
                {
                    return;
                }

                var animator = avatarParam.OldAnimator;

                List<KeyValuePair<AnimationClip, AnimationClip>> animset = new List<KeyValuePair<AnimationClip, AnimationClip>>();
                // Fills animset with pairs of original clip and override clip; pairs without an
                // override are skipped.
                animator.GetOverrides(animset);

                foreach (var i in animset)
                {
                    if (i.Value == null)
                    {
                        continue;
                    }

                    var name = i.Key.name;
                    // Original clips named Emote_<number> map to an emote ID, so Emote_12 gives
                    // 12; a suffix that fails to parse leaves -1.
                    if (name.StartsWith("Emote_"))
                    {
                        int id = -1;
                        try
                        {
                            id = int.Parse(name.Substring(6));
                        }
                        catch { }

                        if (EmoteMasterData.GetEmoteDataById(id, out EmoteData emoteData))
                        {
                            // A match stores the override clip under the emote's bundle name, so
                            // HasLoadedMotion reports it as loaded and that bundle is not loaded
                            // for the motion.
                            emoteAnimationClips[emoteData.AssetBundleName] = i.Value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during the scan is logged, and the remaining pairs are skipped.
                UnityEngine.Debug.LogError("エラー EmoteManager.CorrectEmoteClip " + e);
            }

        }
    }
}

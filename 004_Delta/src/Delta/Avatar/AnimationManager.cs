/*
 * Drives one avatar's Unity Animator: it tracks which state is playing, plays emotes by swapping
 * clips into an AnimatorOverrideController, and attaches or removes hand props. Init runs once,
 * from Start or from another caller. It resolves the Animator, parameter manager and player
 * identity, and builds the name-hash maps. Update then reads the layer-0 state each frame.
 * Psyllium props follow the current clip through DoIf, and when the state hash changes, emote
 * playback is worked out from where the state's enum member is declared. When an emote ends on the
 * local player, Update clears the network emote state and finishes or re-queues applause.
 * PlayEmoteMotion picks a dummy override slot, puts the clip in it and sets the matching
 * parameter.
 */
using Delta.Avatar.Animation;
using Delta.Avatar.Emote;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using Delta.VtClient.Gimmick;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Avatar;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar
{
    /// <summary>
    /// Hold one per avatar GameObject; Update reads the Animator found in Init and the LookupParam
    /// fields made there.
    /// </summary>
    public class AnimationManager : MonoBehaviour
    {
        #region AnimationParameter
        /// <summary>
        /// アニメーションパラメーターの種類を定義する列挙型
        /// </summary>
        public enum AnimationParameterType
        {
            IsOnChair,
            Reading,
            Emote,
            LoopEmote,
            VoiceEmote,
            BuyItem,
            Run,
            MoveDir,
            Jump,
            Fall,
        }

        /// <summary>
        /// AnimationManager で利用するアニメーションの種類を定義する列挙型
        /// </summary>
        public enum AnimationType
        {
            /// <summary>
            /// Each member name is hashed with Animator.StringToHash, so it must equal an Animator
            /// state name. Declaration order matters: Update counts every member after _jump as
            /// emote playback, so _fall (8) and later are emote states, while _jump (7) and earlier
            /// are not.
            /// </summary>
            _idle_breath,
            _on_chair,
            _on_chair_Loop,
            _stand_chair,
            _move_walk_front,
            _move_walk_back,
            _move_run_front,
            _jump,
            _fall,
            _landing,
            loop_get1,
            loop_get2,
            loop_read,
            Emote,
            LoopEmote,
            VoiceEmote,
            EmoteWait,
            BuyItem,
            Reading,
        }

        /// <summary>
        /// 現在のデバイスタイプを格納
        /// </summary>
        private DeviceTypeManager.Device device_ = DeviceTypeManager.Device.None;

        // AnimationType をキーに、初期化されて Animator がロードしたハッシュ値を格納する Dictionary
        public Dictionary<AnimationType, int> animationHashes = new Dictionary<AnimationType, int>();
        // 初期化されて Animator にロードされたハッシュ値から、AnimationType へ変換するための Dictionary
        public Dictionary<int, AnimationType> animationHashToAnimTypes = new Dictionary<int, AnimationType>();

        public Dictionary<string, GameObject> raisedHandOtherObj = new Dictionary<string, GameObject>();

        /// <summary>
        /// 現在再生中のアニメーションのハッシュ値が現在何のアニメーションかを特定するための変数。
        /// </summary>
        int currentState = -1;
        #endregion

        private float lastPlayAnimationHashTime; //前フレームで再生したアニメーションのハッシュ値を再生した、Unity 起動時からの時間を取得。
        public Animator AvatarAnimator { get; set; }// Animationを流すための Animatorインスタンス変数
        public AnimationParameterManager AnimationParamMgr { get; set; } // パラメーターを操作するクラス

        const float ANIME_DEFAULT_TRANSITION_DURATION = 0.1f; // AvatarAnimatorアニメーション変更モーション用定数

        public const float MOVE_ANIMATION_RESTRICTION = 0.005f; // この値以上動かないとアニメーションを変更しない

        /// <summary>
        /// エモートの管理クラス
        /// </summary>
        private EmoteManager emoteManager;

        #region state animatior controller
        /// <summary>
        /// 読書開始位置フラグ
        /// </summary>
        private bool readingFlag;

        /// <summary>
        /// 読書アニメーションの実行中の場合はTRUE、待機アニメーションの実行中はFALSE
        /// </summary>
        public bool IsReading
        {
            // Mirrors the edge flag that DoIf would keep for Reading; it is false when Init has
            // not run yet and Reading is null.
            get => Reading?.flag ?? false;
        }

        /// <summary>
        /// 現在再生中のエモートの名前
        /// </summary>
        public string currentEmoteClipName;
        /// <summary>
        /// 現在再生中のエモートのステートの名前
        /// </summary>
        public string currentEmoteName;
        /// <summary>
        /// 動いて自分自身を静止させる段階で静止するまでの間true
        /// </summary>
        public bool animStop;

        /// <summary>
        /// アバターがエモートを再生中かどうか
        /// </summary>
        public bool isPlayEmoteAnimation { get; private set; }
        /// <summary>
        /// 拍手エモートのループキャンセルリクエスト中やリクエストなしのときはtrue
        /// 拍手エモートのループ再生中はfalse
        /// </summary>
        public bool isApplauseEmoteLoopCancelRequest;

        /// <summary>
        /// アバターを操作するプレイヤー自身のアバターのインスタンスかどうか
        /// </summary>
        public bool isSelfPlayer { get; private set; }

        /// <summary>
        /// ドキュメンタリアバターが挙手中であることを示すフラグ
        /// </summary>
        public bool raisedHandsEnable;
        /// <summary>
        /// Set on a state change while the first layer-0 clip is EMOTE_07_anim, copied from
        /// raisedHandsEnable; Update clears it after freezing the emote.
        /// </summary>
        bool isRaisedHandEmote;

        /// <summary>
        /// Set by Init when the GameObject name contains "orihime" in any case;
        /// SetAnimatorUpdateMode then leaves the update mode alone by default.
        /// </summary>
        public bool isOrihime;//orihime アバターのフラグ

        /// <summary>
        /// 現在再生されているアニメーションのステートのハッシュ値
        /// </summary>
        int currentPlayAnimState;

        /// <summary>
        /// アバターの装着されているキャラクターのUUID
        /// </summary>
        string characterUuid;

        /// <summary>
        /// The AnimationManager component found on this GameObject in Init; Update reads the
        /// raised-hand flags and Animator through it.
        /// </summary>
        AnimationManager animationManager;

        /// <summary>
        /// Base name of the override slots; the slot name is this plus the emote type's name, such
        /// as "DummyLoopEmote".
        /// </summary>
        const string DummyEmoteClipName = "Dummy";
        const string WaitEmoteClipName = "WaitEmote";
        /// <summary>
        /// Null when the Animator's runtime controller is not an AnimatorOverrideController.
        /// </summary>
        AnimatorOverrideController animatorOverrideController;

        IW_AvatarParameter.MotionGenderType genderType;
        bool isInitialized;

        /// <summary>
        /// Index of the next psyllium color (0 white, 1 red, 2 blue, 3 yellow); TakePsyllium moves
        /// it forward and wraps it.
        /// </summary>
        public int psylliumColor;// プシリウム色用
        const int psylliumColorMax = 4;// プシリウム色数
        #endregion


        /// <summary>
        /// 読書状態かつ椅子に座っている状態のためのパラメーター
        /// </summary>
        private LookupParam Reading;


        /// <summary>
        /// 商品購入用のパラメーター
        /// </summary>
        private LookupParam BuyItem;

        /// <summary>
        /// エンドラインの合図
        /// </summary>
        private LookupParam Endline;

        /// <summary>
        /// プシリウム
        /// </summary>
        private LookupParam Psyllium;


        /// <summary>
        /// 効果音で使うIDの定義列挙型
        /// </summary>
        public enum EmoteSeID
        {
            Applause,
        }

        /// <summary>
        /// Animator のパラメーター、またはクリップ名で状態を監視するためのパラメーター
        /// </summary>
        private class LookupParam
        {
            public string clip;
            public int hash;
            public bool flag;

            /// <summary>
            /// With a nonzero hash, DoIf reads the Animator bool parameter with that hash.
            /// </summary>
            public LookupParam(int _hash)
            {
                hash = _hash;
                flag = false;
            }

            /// <summary>
            /// Hash is 0 here, so DoIf instead compares clip with the first clip currently playing
            /// on layer 0.
            /// </summary>
            public LookupParam(string _clip)
            {
                clip = _clip;
                hash = 0;
                flag = false;
            }
        }

        #region -=OddMethod=-
        private void Start()
        {
            Init();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Init()
        {
            // Init returns at once on a second call. InitAnimationHashMaps also sets
            // isInitialized, so calling it first makes Init skip all the component lookups below.
            if (isInitialized) {
                return;
            }

            // デバイス情報を取得
            device_ = SingletonMonoBehaviour<DeviceTypeManager>.Instance.device;

            if (AvatarAnimator == null)
            {
                AvatarAnimator = GetComponentInChildren<Animator>();
            }

            if (emoteManager == null)
            {
                emoteManager = GetComponent<EmoteManager>();
            }
            var avatarParam = GetComponent<IW_AvatarParameter>();
            if(avatarParam)
            {
                genderType = avatarParam.MotionGender;
            }
            else
            {
                // Female is the fallback when no IW_AvatarParameter is on this GameObject.
                genderType = IW_AvatarParameter.MotionGenderType.Female;
            }

            if (AvatarAnimator != null) {
                animatorOverrideController = AvatarAnimator.runtimeAnimatorController as AnimatorOverrideController;
            }

            if (AnimationParamMgr == null)
            {
                AnimationParamMgr = GetComponent<AnimationParameterManager>();

                if (AnimationParamMgr == null)
                {
                    // A parameter manager is added when none is on the GameObject, so
                    // AnimationParamMgr is never null after this.
                    AnimationParamMgr = gameObject.AddComponent<AnimationParameterManager>();
                }
            }
            AnimationParamMgr.Init();

            InitAnimationHashMaps();

            // The current state starts as the idle hash, matching a newly loaded avatar.
            currentState = TypeToHash(AnimationType._idle_breath);

            currentPlayAnimState = currentState;

            Reading = new LookupParam(SingletonMonoBehaviour<MoveManager>.Instance.ReadingParam.Index);
            BuyItem = new LookupParam(MoveManager.Instance.BuyItemParam.Index);
            Endline = new LookupParam("pose_endline");
            Psyllium = new LookupParam("EMOTE_19_anim");
            // A remote avatar, with an OtherPlayer above it, takes its ID from MunObjSync; the
            // local avatar uses the login character UUID. If both sides come out null, the string
            // comparison on the next line gives true.
            characterUuid = GetComponentInParent<OtherPlayer>() != null ?
                GetComponentInParent<MunObjSync>()?.CharacterID : SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid;
            isSelfPlayer = characterUuid == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid;
            animationManager = gameObject.GetComponent<AnimationManager>();
            // This avatar uses root motion and physics-rate updates; SetAnimatorUpdateMode keeps
            // that mode unless the check is turned off.
            if (gameObject.name.ToLower().IndexOf("orihime") >= 0 && AvatarAnimator != null) {
                isOrihime = true;
                AvatarAnimator.applyRootMotion = true;
                AvatarAnimator.updateMode = AnimatorUpdateMode.AnimatePhysics;
            }
            isInitialized = true;

			// 初期化時、購入履歴で商品が選択されていれば商品を持っているように見せる演出を行う
			if (Ui.GameMenu.MainMenu.Instance.purchaseHistory.selectItem != -1) {
                // Syncs the hand parameter as true, so an item chosen in purchase history appears
                // held when the avatar spawns.
                SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(
                    MoveManager.Instance.HandParam,
                    true
                );
            }
        }
        #endregion

        /// <summary>
        /// AnimationType とアニメーションのHash値の対応表を作成する
        /// </summary>
        public void InitAnimationHashMaps()
        {
            // The maps are cleared, or made again if null, so calling this again rebuilds them
            // without duplicate keys.
            if (animationHashes != null)
            {
                animationHashes.Clear();
            }
            else {
                animationHashes = new Dictionary<AnimationType, int>();
            }

            if (animationHashToAnimTypes != null)
            {
                animationHashToAnimTypes.Clear();
            }
            else {
                animationHashToAnimTypes = new Dictionary<int, AnimationType>();
            }

            // Every AnimationType member adds its hash in both directions. For example, Emote maps
            // to StringToHash("Emote") and that hash maps back to Emote. Add throws if two names
            // produce the same hash.
            foreach (var type in Enum.GetValues(typeof(AnimationType)))
            {
                var hash = TypeToHash((Enum)type);
                animationHashes.Add((AnimationType)type, hash);
                animationHashToAnimTypes.Add(hash, (AnimationType)type);
            }
            isInitialized = true;
        }

        // Update is called once per frame
        void Update()
        {
            if (AvatarAnimator == null)
            {
                return;
            }
            UpdateClipName();
            // Psyllium handling runs before the map check, so props follow the clip even before
            // the hash maps are built.
            DoIf(Psyllium, TakePsyllium, ReleasePsyllium);

            // AnimationType の対応表が空の場合はなにもしない
            if (animationHashToAnimTypes.Count == 0) { return; }
            var currentAnimatorState = AvatarAnimator.GetCurrentAnimatorStateInfo(0);
            var hash = currentAnimatorState.shortNameHash;//現在アニメーターが再生中のステートのHash値取得
            bool isSameExecutionFrame = hash == currentPlayAnimState;
            var currentEmoteAnimatorState = animationManager.AvatarAnimator.GetCurrentAnimatorStateInfo(0);
            // Freezes the raised-hand emote once it passes 70% of its normalized time by setting
            // EmoteSpeed to 0. The flags are cleared so this runs only once per raise.
            if (animationManager.raisedHandsEnable && isPlayEmoteAnimation && isRaisedHandEmote && currentEmoteAnimatorState.normalizedTime > 0.7f) {
                animationManager.AvatarAnimator.SetFloat("EmoteSpeed", 0);
                animationManager.raisedHandsEnable = false;
                isRaisedHandEmote = false;
                Debug.Log("エモート一時停止");
            }

            // The rest of Update runs only on frames where the layer-0 state hash differs from the
            // last frame.
            if (isSameExecutionFrame) {
                return; 
            }
            try {
                // The first layer-0 clip decides whether the new state is the raised-hand emote;
                // any error in this lookup is logged and does not stop the frame.
                AnimatorClipInfo[] clipInfos = animationManager.AvatarAnimator.GetCurrentAnimatorClipInfo(0);
                // 挙手エモートのみの有効
                if (clipInfos != null && clipInfos.Length > 0) {
                    if (clipInfos[0].clip.name == "EMOTE_07_anim") {
                        isRaisedHandEmote = animationManager.raisedHandsEnable;
                    } else {
                        isRaisedHandEmote = false;
                    }
                }
            } catch (Exception ex) { Debug.LogException(ex); }

            currentPlayAnimState = hash;
            if (currentState != currentPlayAnimState)
            {
                currentState = currentPlayAnimState;
            }
            // 再生状態を動的に得る
            if (animationHashToAnimTypes.ContainsKey (hash)) {
                var currentType = animationHashToAnimTypes [hash];
                var prevPlayEmoteAnimState = isPlayEmoteAnimation;
                // For example, going from Emote (13) to _idle_breath (0) turns true into false,
                // which runs the emote-end branch below.
                isPlayEmoteAnimation = (int)currentType > (int)AnimationType._jump;
                if (prevPlayEmoteAnimState && !isPlayEmoteAnimation) {
                    if (isSelfPlayer) {
						// Only the local player clears the emote flag and sends motion -1 over the
						// network; remote avatars just reset their local state.
						MoveManager.Instance.IsEmote = false;
                        SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetEmoteMotion(-1);
                        // サーバーのアニメーションフラグは挙手エモートの最後で解除するため、再生中のエモートが挙手であった場合は解除しない
                        if (currentEmoteClipName == "EMOTE_07_anim") {
                            AnimationEventManager.Instance.isPlayRaisedHands = false;
                        }
                    }
                    animationManager.animStop = false;

                    // エモート終了時の拍手音停止の処理
                    if (currentEmoteClipName == "EMOTE_06_anim") {
                        AnimationEventManager.Instance.OnEndApplauseEmote(characterUuid, isApplauseEmoteLoopCancelRequest);
                        if (isApplauseEmoteLoopCancelRequest) {
                            // 拍手エモートのループキャンセルリクエスト付きで拍手が再生終了した場合はリクエストを解除
                            emoteManager.ClearApplauseEmotePlayRequest();
                        }
                        else {
                            // 次の拍手エモート再生のためのチェック
                            emoteManager.CheckApplauseEmotePlayRequest();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 現在拍手エモートをループ再生中であり、かつ拍手エモートのキャンセルリクエスト中でないならリクエスト中にする
        /// </summary>
        public void CheckSetApplauseEmoteLoopCancelRequest() {
            // Only takes effect while applause (EMOTE_06_anim) is playing, and never sets the flag
            // back to false.
            if (isPlayEmoteAnimation && currentEmoteClipName == "EMOTE_06_anim" && !isApplauseEmoteLoopCancelRequest) {
                isApplauseEmoteLoopCancelRequest = true;
            }
        }

        #region -=AnimatorState=-
        /// <summary>
        /// エモートを再生する
        /// </summary>
        /// <param name="playClip">再生するエモートのクリップ</param>
        /// <param name="motionID">再生するエモートのmotionID</param>
        public void PlayEmoteMotion (AnimationClip playClip, int motionID) {
            // Emote is the default slot. A looping clip uses LoopEmote, and VoiceEmoteCheck
            // overrides both, so a looping voice emote goes to the VoiceEmote slot.
            var animType = AnimationType.Emote;
            var dummyEmoteClipName = DummyEmoteClipName;

            // Recorded before the checks below, so they compare against the new clip and Update
            // later sees the clip of the emote that is ending.
            currentEmoteClipName = playClip.name;
            
            if(playClip.isLooping)
            {
                animType = AnimationType.LoopEmote;
            }

            if(MunObjSync.VoiceEmoteCheck(motionID))
            {
                animType = AnimationType.VoiceEmote;
            }
            switch (animType)
            {
                case AnimationType.Emote:
                    dummyEmoteClipName += AnimationType.Emote.ToString();
                    break;
                case AnimationType.LoopEmote:
                    dummyEmoteClipName += AnimationType.LoopEmote.ToString();
                    break;
                case AnimationType.VoiceEmote:
                    dummyEmoteClipName += AnimationType.VoiceEmote.ToString();
                    break;
                // animType is always one of the three cases above here, so this branch maps
                // anything else to the Emote slot.
                default:
                    dummyEmoteClipName += AnimationType.Emote.ToString();
                    break;
            }

            // 挙手エモート再生中に他のエモートを使用する場合、挙手フラグをリセット
            if (isSelfPlayer && AnimationEventManager.Instance.isPlayRaisedHands && currentEmoteClipName != "EMOTE_07_anim") {
                AnimationEventManager.Instance.isPlayRaisedHands = false;
            }

            // 拍手エモートの連続再生が途切れたとき用のエモート終了のSE停止
            if (currentEmoteClipName != "EMOTE_06_anim"){
                AnimationEventManager.Instance.OnEndApplauseEmote(characterUuid, false);
                emoteManager.ClearApplauseEmotePlayRequest();
            }

            // The override is keyed by the dummy clip name, so the state that uses that dummy clip
            // plays playClip.
            animatorOverrideController[dummyEmoteClipName] = playClip;

            // Evaluates the Animator with zero delta time right after the clip swap, before the
            // parameter that starts the emote state is set.
            AvatarAnimator.Update (0);
            AnimationParamMgr.SetAnimationParameter(animType, null);
        }
        #endregion

        #region -=PublicMethod=-
        /// <summary>
        /// enum型をハッシュ値に変換するキャスト関数
        /// </summary>
        /// <param name="type">enum型の引数</param>
        /// <returns>引数に対応するハッシュ値を返す</returns>
        public static int TypeToHash(Enum type) { return Animator.StringToHash(type.ToString()); }

        /// <summary>
        /// Hash値が現在再生中のステートと一致するか
        /// </summary>
        /// <param name="stateHash">Hash値</param>
        /// <returns>一致した場合は true, 異なる場合は false</returns>
        public bool IsCurrentState(int stateHash) { return currentPlayAnimState == stateHash; }


        /// <summary>
        /// 引数に指定された enum に対応するアニメーションが現在再生中のアニメーションならば true
        /// </summary>
        /// <param name="type">AnimationType</param>
        /// <returns>一致した場合は true, 異なる場合は false</returns>
        public bool IsCurrentState(AnimationType type) {
            // Returns false before InitAnimationHashMaps has filled the map.
            if (!animationHashes.ContainsKey(type)) { return false; }
            return currentPlayAnimState == animationHashes[type];
        }

        /// <summary>
        /// アイドル状態のアニメーションを再生する。
        /// </summary>
        public void PlayIdelAnimation()
        {
			// Asks EmoteManager, if there is one, to reset the face with the value 3.0 before
			// crossfading.
			emoteManager?.ResetFace(3.0f);
			if(animationHashes.ContainsKey(AnimationType._idle_breath))
            {
                // Animator.CrossFade takes 0.05 as a normalized transition duration; nothing
                // happens if the idle hash is not in the map.
                AvatarAnimator.CrossFade(animationHashes[AnimationType._idle_breath], 0.05f);
            }
        }

		/// <summary>
		/// 現在トランジション中かどうかを取得
		/// </summary>
		/// <param name="layer"></param>
		/// <returns>トランジション中ならtrue</returns>
		public bool IsInTransition(int layer = 0)
        {
            return AvatarAnimator.IsInTransition(layer);
        }

        /// <summary>
        /// First layer-0 clip name, refreshed each Update by UpdateClipName; null when no clip is
        /// playing.
        /// </summary>
        string clipName_ = null;

        void UpdateClipName()
        {
            var clips = AvatarAnimator.GetCurrentAnimatorClipInfo(0);
            clipName_ = (clips.Length > 0) ?  clips[0].clip.name : null;
        }

        void DoIf(LookupParam p, Action start, Action end)
        {
            // A nonzero hash reads the Animator bool; a zero hash compares the cached clip name.
            // For example, Psyllium turns true while "EMOTE_19_anim" is the first clip, so
            // TakePsyllium runs once, and ReleasePsyllium runs once when another clip replaces it.
            var g = (p.hash != 0)
                ? AvatarAnimator.GetBool(p.hash)
                : ((clipName_ != null) && clipName_ == p.clip);
            if (g)
            {
                if (!p.flag)
                {
                    p.flag = true;
                    start();
                }
            }
            else
            {
                if (p.flag)
                {
                    p.flag = false;
                    end();
                }
            }
        }



        /// <summary>
        /// Shows or hides each gimmick object in PiclipList whose GrabObject is this avatar's
        /// left-hand transform.
        /// </summary>
        void SetHandBook(bool f)
        {
            var h = GetComponent<IW_AvatarCustom>().LHandTransform;
            foreach (var o in IW_BridgeGimmick.instance.PiclipList)
            {
                if (o != null && o.GrabObject == h)
                {
                    o.gameObject.SetActive(f);
                }
            }
        }

        /// <summary>
        /// tmpPlate caches the loaded prefab and plate holds the spawned instance; ReleasePlate
        /// destroys the instance.
        /// </summary>
        GameObject tmpPlate = null, plate = null;

        /// <summary>
        /// Resources.Load runs only while the cached prefab is null, and a new instance is made on
        /// every call. With parent true, the instance goes under the left hand with its local
        /// transform kept.
        /// </summary>
        void TakeProcess(ref GameObject tmp, ref GameObject obj, string path, bool parent = true)
        {
            if (tmp == null)
            {
                tmp = Resources.Load<GameObject>(path);
            }
            obj = Instantiate(tmp);
            if (parent)
            {
                obj.transform.SetParent(GetComponent<IW_AvatarCustom>().LHandTransform, false);
            }
        }


        GameObject tmpPsyllium_w = null, tmpPsyllium_r = null, tmpPsyllium_b = null, tmpPsyllium_y = null, psyllium = null;
        void TakePsyllium()
        {
            // Colors outside 0–3 spawn nothing but still move the index; for example, 3 spawns
            // yellow and then wraps to 0, and 7 becomes 8 and then wraps to 0.
            switch(psylliumColor)
            {
                case 0:
                    TakeProcess(ref tmpPsyllium_w, ref psyllium, "Delta/Prop/O_Psyllium_W");
                    break;
                case 1:
                    TakeProcess(ref tmpPsyllium_r, ref psyllium, "Delta/Prop/O_Psyllium_R Variant");
                    break;
                case 2:
                    TakeProcess(ref tmpPsyllium_b, ref psyllium, "Delta/Prop/O_Psyllium_B Variant");
                    break;
                case 3:
                    TakeProcess(ref tmpPsyllium_y, ref psyllium, "Delta/Prop/O_Psyllium_Y Variant");
                    break;
            }
            psylliumColor++;
            if (psylliumColor >= psylliumColorMax) psylliumColor = 0;
        }

        void ReleasePlate()
        {
            Destroy(plate);
            plate = null;
        }

        void ReleasePsyllium()
        {
            // The field is cleared after destruction so the next TakePsyllium starts without an
            // old instance.
            Destroy(psyllium);
            psyllium = null;
        }


        void PlayEmoteSe(int seID)
        {
            // Only 0, the value of EmoteSeID.Applause, maps to a sound: applause for this
            // character at the avatar's position.
            if (seID == 0)
            {
                AnimationEventManager.Instance.PlayOnePersonApplauseSe(characterUuid, transform.position);
            }
            else
            {
                Debug.Log("該当するSEタイプがない");
            }
        }

        /// <summary>
        /// このAnimatorのアップデート設定を変更する関数
        /// </summary>
        /// <param name="mode">AnimatorUpdateMode</param>
        public void SetAnimatorUpdateMode(AnimatorUpdateMode mode, bool isCheckOrihime = true)
        {
            // An orihime avatar keeps the AnimatePhysics mode set in Init unless isCheckOrihime is
            // false; without an Animator the call does nothing.
            if(isCheckOrihime && isOrihime)
            {
                return;
            }
            if (AvatarAnimator != null)
            {
                AvatarAnimator.updateMode = mode;
            }
        }

        /// <summary>
        /// AnimatorOverrideControllerをクリア
        /// </summary>
        /// <param name="animationType"></param>
        public void ClearAnimatorOverrideController(AnimationManager.AnimationType animationType)
        {
            try
            {
                // Builds the slot name the same way as PlayEmoteMotion, so the slot emptied here
                // is the one filled for that type.
                var dummyEmoteClipName = DummyEmoteClipName;
                switch (animationType)
                {
                    case AnimationType.Emote:
                        dummyEmoteClipName += AnimationType.Emote.ToString();
                        break;
                    case AnimationType.LoopEmote:
                        dummyEmoteClipName += AnimationType.LoopEmote.ToString();
                        break;
                    case AnimationType.VoiceEmote:
                        dummyEmoteClipName += AnimationType.VoiceEmote.ToString();
                        break;
                    default:
                        dummyEmoteClipName += AnimationType.Emote.ToString();
                        break;
                }

                // Sets the slot back to whatever clip currently overrides "Idle"; if that is null
                // the slot is left as it is, and any exception, such as a missing override
                // controller, is logged.
                var defaultState = animatorOverrideController["Idle"];
                if (defaultState != null)
                {
                    animatorOverrideController[dummyEmoteClipName] = defaultState;
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
        #endregion
    }
}

using UnityEngine;
using Delta.Sound;
using Delta.Ui;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Avatar;
using Delta.Avatar.Animation;
using Delta.Network.RealTime;
using Delta.Network.Container;
using Delta.PrivateSpeakArea;
using Delta.OtherThan;

namespace Delta.Avatar
{
    /// <summary>
    /// ユーザーリストで表示しているプレイヤー
    /// </summary>
    public class OtherPlayer : MonoBehaviour
    {
        /// <summary>アバターのオブジェクト(munオブジェクト)</summary>
        public GameObject munObjavatarObj { get; private set; }
        /// <summary>
        /// Cache key of the avatar in use. While it is non-empty, releasing the avatar decrements
        /// the loader's avatar cache for it. Both release paths reset it to empty, so the decrement
        /// happens once per assignment.
        /// </summary>
        public string AvatarObjCode { get; set; } = "";

        /// <summary>
        /// Backing field for requestCancelCreateAvatar. CreateAvatar clears it on entry and checks
        /// it again once the avatar instance exists.
        /// </summary>
        private bool requestCancelCreateAvatar_ = false;

        // MEMO:プロビジョナルアバターを非同期で生成するため、MUNオブジェクトが検出されるタイミングで
        //      プロビジョナルアバターとの参照関係が失われる場合があるので
        //      Awake()の時点で遅延削除しない限りはコードから削除しない
        //      （Ex : CreateAvatarが呼ばれる前ににMUNObjAvatarObjが生成される）
        private ProvisionalAvatar dummyObj;

        /// <summary>アバターのオブジェクト</summary>
        public GameObject AvatarObj { get; set; }

        /// <summary>アバターを一度でも生成したかどうか</summary>
        public bool IsOnceCreated { get; set; }

        /// <summary>使用しているアバターオブジェクトの参照数</summary>
        public int AvatarObjStack { get; set; } = 0;

        /// <summary>
        /// Marked volatile so that a read sees the latest written value without a lock.
        /// </summary>
        public volatile bool isUpdate = false;
        public volatile bool inDisplayRange = false;

        public IWClient.NearcastPosition nearcastPosition = IWClient.NearcastPosition.OutsideFar;
        public float distance = 0.0f;
        public Vector3 Position { get; set; } = Vector3.zero;

        /// <summary>
        /// Chooses the path in CreateAvatar. When true, the avatar comes from the default-avatar
        /// loader coroutine, and OnDestroy may also destroy AvatarObj itself.
        /// </summary>
        public bool isDefaultAvatar = false;
        private AudioSource voiceAudio = null;
        /// <summary>
        /// True from the start of CreateAvatar until the instance is in place. On the default path
        /// it stays true until the coroutine callback runs.
        /// </summary>
        public bool IsCreatingAvatar { get; private set; } = false;

        public bool requestCancelCreateAvatar { get { return requestCancelCreateAvatar_; } set { requestCancelCreateAvatar_ = value; } }

        /// <summary>
        /// Taken in Awake from the component on the same GameObject. Every other member still
        /// treats it as possibly missing.
        /// </summary>
        public MunObjSync SyncObj { get; private set; } = null;

        private void Awake()
        {
            SyncObj = GetComponent<MunObjSync>();

            // もし残ったままの場合は削除する
            var trans = SyncObj.transform.Find("ProvisionalAvatar");
            // Removes a provisional avatar child that was left under the sync object, then clears
            // any distance symbol already registered for this entity, so a freshly woken player
            // starts with neither.
            if (trans != null)
            {
                Destroy(trans.gameObject);
            }

            DestroyDistantSymbol();
        }


        // Start is called before the first frame update
        private void Start()
        {
        }

        private void SetupSyncObj()
        {
            if (SyncObj)
            {
                bool isShow = false;
                // In photo camera mode the name plate and voice icon are left unchanged. Otherwise
                // both are shown only for a non-default entity type and only when the config
                // enables other players' name plates.
                if (Device.CameraModeManager.CurrentCameraMode != CameraMode.Photo)
                {
                    isShow = (default(MunObjSync.ENTITY_TYPE) != SyncObj.EntityType) && AppConfig.Instance.showOtherNamePlate;
                    SyncObj.SetNamePlateActive(isShow);
                    SyncObj.SetVoiceChatIconActive(isShow);
                }

                SyncObj.SetAvatarObj(munObjavatarObj);

                // 距離表示判定用シンボルが残っていたら消しておく
                DestroyDistantSymbol();

                // ダミープレイヤーを非表示
                SetDummyAvatarActive(false);

                // Points the provisional avatar at the real instance, because the provisional one
                // may have been created asynchronously without that reference.
                if (dummyObj != null)
                {
                    dummyObj.AvatarObject = munObjavatarObj;
                }
            }
        }


        /// <summary>
        /// setAvatarObjにアバターオブジェクトを設定した後、呼び出すことでアバターを生成する。
        /// </summary>
        /// <param name="parent">MUNオブジェクトをこの位置の子にする。</param>
        public void CreateAvatar(Transform parent, bool isLoadDefaultAvatar)
        {
            // Resetting the cancel flag here means a cancel requested for an earlier load does not
            // destroy this one.
            IsCreatingAvatar = true;
            requestCancelCreateAvatar = false;

            // デフォルトアバター時の処理
            if (isDefaultAvatar)
            {
                // Default avatar with loading not allowed: no instance is made, the reference is
                // cleared and the name plate is hidden.
                if (!isLoadDefaultAvatar)
                {
                    IsCreatingAvatar = false;
                    munObjavatarObj = null;
                    if (SyncObj)
                    {
                        SyncObj.SetNamePlateActive(false);
                    }

                    return;
                }

                // Loading is asynchronous and the callback runs later. parent must therefore still
                // be valid then, and callers see IsCreatingAvatar as true until the callback runs.
                StartCoroutine(
                    IW_Bridge.Instance.DefaultAvatarLoadCoroutine(
                    AvatarObj,
                    (avatar) =>
                    {
                        IsCreatingAvatar = false;

                        munObjavatarObj = avatar;
                        // munオブジェクトの位置設定
                        avatar.transform.parent = parent;
                        SetupSyncObj();

                        // A cancel requested while the coroutine was loading takes effect only
                        // here, after setup, by destroying the instance just created.
                        if (requestCancelCreateAvatar)
                        {
                            requestCancelCreateAvatar = false;
                            DestroyMUNAvatarObject();
                        }
                    },
                    // カスアバコードだけではDLCショップ利用アバターの取得ができないので
                    // ユニークIDも渡すことにした。
                    (SyncObj?.CharacterID ?? GetComponent<MunObjSync>()?.CharacterID)
                    ));
            }
            else
            {
                // Non-default path: AvatarObj serves as a template and is instantiated
                // synchronously.
                munObjavatarObj = Instantiate(AvatarObj);
                if (munObjavatarObj != null)
                {
                    // MEMO:自分のPCには観察用アバターを描画しないが、PC版でカスタムキャストを行うと
                    //      カスタムキャストで表示されるアバターが全く表示されなくなってしまう。
                    //      それを防ぐ為に、アバターオブジェクト内の全てのSkinnedMeshRendererを無効にしておく
                    if (AvatarObjCode == "avt_99999999-9999-9999-9999-999999999999")
                    {
                        // Passing true includes inactive children, so renderers on disabled parts
                        // are switched off too.
                        SkinnedMeshRenderer[] smrs = munObjavatarObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                        foreach (SkinnedMeshRenderer smr in smrs)
                        {
                            smr.enabled = false;
                        }
                    }

                    munObjavatarObj.transform.parent = parent;
                    // Assigning transform.parent keeps the world transform, so the local scale is
                    // reset to one to take on the parent's scale.
                    munObjavatarObj.transform.localScale = Vector3.one;
                    munObjavatarObj.SetActive(true);

                    IW_AvatarCustom.MakeAdjustNode(munObjavatarObj, true, false);

                    // Avatars flagged as billboards get an AvatarModelBillboard component added at
                    // runtime.
                    if (munObjavatarObj.TryGetComponent(out IW_AvatarCustom ac))
                    {
                        if (ac.IsBillboard)
                        {
                            munObjavatarObj.AddComponent<AvatarModelBillboard>();
                        }
                    }
                    var ap = munObjavatarObj.GetComponent<IW_AvatarParameter>();
                    // The base animation is replaced only when the project ID is the default one.
                    if (AppConfig.projectId == AppConfig.ProjectId.Default)
                    {
                        IW_Bridge.ReplaceBaseAnimation(IW_Bridge.GetAvatarAnimator(munObjavatarObj), ap);
                    }
                    SetupSyncObj();

                    //アバターを取得中に
                    //自分がロードを中断していた場合プレイヤーと一緒に削除する。
                    if (requestCancelCreateAvatar)
                    {
                        requestCancelCreateAvatar = false;
                        DestroyMUNAvatarObject();
                    }
                }

                // Cleared whether or not an instance was made.
                IsCreatingAvatar = false;
            }
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// Releases everything this player holds: the voice audio source, its entry in the
        /// delayed-destroy list, the dummy's reference to the avatar, the avatar instance and the
        /// cache reference.
        /// </summary>
        private void OnDestroy()
        {
            // ボイスチャットのAudioSourceを削除する
            if (voiceAudio != null)
            {
                IWAudioManager.Instance.RemoveVoiceChatAudioSource(voiceAudio);
            }

            OtherAvatarManager.Instance.RemoveDelayDestroyAvatar(this);

            // ダミーアバターのオブジェクトを削除
            if (dummyObj != null)
            {
                // Only the reference is cleared; the dummy's GameObject is not destroyed here.
                dummyObj.AvatarObject = null;
            }

            if (munObjavatarObj != null)
            {
                Destroy(munObjavatarObj);
                munObjavatarObj = null;
            }

            // When a cache code is set, the cache count and AvatarObjStack each drop by one and
            // AvatarObj is cleared. As a result, the default-avatar destroy below can find
            // AvatarObj set only when the code was empty.
            if (!string.IsNullOrEmpty(AvatarObjCode))
            {
                if (IW_Bridge.HasInstance && IW_Bridge.Instance.GetLoader() != null && IW_Bridge.Instance.GetLoader().AvatarChache != null)
                {
                    IW_Bridge.Instance.GetLoader().AvatarChache.DecrementCache(AvatarObjCode);
                }

                AvatarObj = null;

                AvatarObjStack--;
            }

            AvatarObjCode = "";

            if (isDefaultAvatar && AvatarObj != null)
            {
                UnityEngine.Object.Destroy(AvatarObj);
                AvatarObj = null;
            }
        }

        public void OtherPlayerUpdate()
        {
        }

        /// <summary>
        /// 他プレイヤーのアバターを削除する
        /// </summary>
        public void DestroyMUNAvatarObject(bool isCreateDistantSymbol = false)
        {
            // When isCreateDistantSymbol is true and a sync object exists, a distance symbol is
            // left at the sync object's position in place of the avatar before the avatar is
            // destroyed.
            if (munObjavatarObj != null)
            {
                // アバターのオブジェクトを削除
                if (isCreateDistantSymbol && SyncObj)
                {
                    CreateDistantSymbol(SyncObj.transform.position);
                }

                SyncObj?.SetNamePlateActive(false);

                Destroy(munObjavatarObj);
                munObjavatarObj = null;
            }

            // AvatarObjCode is emptied at the end, so a repeated call, or OnDestroy afterwards,
            // does not decrement the cache or AvatarObjStack a second time.
            if (!string.IsNullOrEmpty(AvatarObjCode))
            {
                if (IW_Bridge.HasInstance && (IW_Bridge.Instance.GetLoader() != null) &&
                    IW_Bridge.Instance.GetLoader().AvatarChache != null)
                {
                    IW_Bridge.Instance.GetLoader().AvatarChache.DecrementCache(AvatarObjCode);
                }

                AvatarObjStack--;
            }

            // AvatarObj is cleared even when no code was set. Unlike OnDestroy, this path never
            // destroys AvatarObj itself.
            AvatarObj = null;

            AvatarObjCode = "";
        }

        /// <summary>
        /// ダミーアバターの表示を切り替える
        /// </summary>
        public void SetDummyAvatarActive(bool isOn)
        {
            // Checks activeSelf first, so SetActive is called only when the state actually
            // changes.
            if (dummyObj != null && dummyObj.gameObject != null && dummyObj.gameObject.activeSelf != isOn)
            {
                dummyObj.gameObject.SetActive(isOn);
            }
        }

        public bool DummyAvatarActive()
        {
            // False when there is no dummy. It reports only the dummy's own active flag, not
            // whether its parents are active.
            return dummyObj != null && dummyObj.gameObject != null && dummyObj.gameObject.activeSelf == true;
        }

        /// <summary>
        /// This and the next two methods forward to the sync object and do nothing while SyncObj is
        /// missing.
        /// </summary>
        public void SetVoiceChatIconActive(bool _active)
        {
            SyncObj?.SetVoiceChatIconActive(_active);
        }

        public void SetNamePlateActiveAll(bool _active)
        {
            SyncObj?.SetNamePlateActive(_active);
        }

        public void SetChatHidden()
        {
            SyncObj?.HideChatText();
        }

        public void CreateDistantSymbol(Vector3 position)
        {
            // No symbol is made while SyncObj is missing, or for a user on the local block list.
            if (SyncObj != null)
            {
                //　ブロックリストに登録されているユーザーの場合は処理を行わない
                if (UserInfoManager.Instance.UserInfo.CheckBlockList(SyncObj.CharacterID))
                {
                    return;
                }

                // The symbol is lowered by the avatar height; for example, a position with y 1.7
                // and an avatarHeight of 1.7 gives y 0.
                position.y -= SyncObj.avatarHeight;
                DistantSymbolManager.Instance.CreateSymbol(this.SyncObj.EntityID, position, Quaternion.identity, null, DistantSymbolManager.VEC3ZERO);
            }
        }

        /// <summary>
        /// Uses the same entity-type test as the name plate. A symbol is removed only for a
        /// non-default entity type and only when the symbol manager exists.
        /// </summary>
        public void DestroyDistantSymbol()
        {
            // クライアント相手の場合のみシンボルを削除する
            if (SyncObj != null && default(MunObjSync.ENTITY_TYPE) != SyncObj.EntityType && DistantSymbolManager.HasInstance)
            {
                DistantSymbolManager.Instance.DestroySymbol(SyncObj.EntityID);
            }
        }

        /// <summary>
        /// アバターのづかみ状態を更新
        /// </summary>
        public void UpdatePickup(bool pickup)
        {
            // Does nothing when there is no avatar, no AnimationManager on it, or no parameter
            // manager. Otherwise it sets MoveManager's hand parameter to pickup.
            var controller = munObjavatarObj?.GetComponent<AnimationManager>();
            if (controller != null)
            {
                var paramManager = controller.AnimationParamMgr;

                if (paramManager != null)
                {
                    paramManager.SetAnimationParameter(MoveManager.Instance.HandParam, pickup);
                }
            }
        }
    }
}

/*
 * Keeps a gimmick's position and rotation in step between players. On the holder side, LateUpdate
 * raises the static OnSyncTransform every frame so that other code can send the pose. On other
 * sides, the Recieve methods store the received pose and velocities, and LateUpdate then snaps to
 * them, interpolates toward them, or feeds them into the Rigidbody. SetupSynchronize runs once,
 * from Awake or earlier, and hooks TryGetHolder to entity-ID changes and to loss of the holder. An
 * optional parent gimmick stops this object from taking or keeping the holder role while another
 * side holds the parent. Nothing received is applied until RecieveHolderInfo has been called.
 */
using IwSdk.Common.Constant;
using IwSdk.Provider;
using Unity.Collections;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{

    /// <summary>
    /// ギミック同期クラス
    /// 管理者として設定されているプレイヤー上で動作する
    /// ギミック同期クラスの基点
    /// </summary>
    public class IW_HolderSynchronize : IW_GimmickSynchronize
    {
        /// <summary>
        /// Shared signature of OnSyncTransform and OnHolderUpdate; the argument is the instance
        /// being synchronized.
        /// </summary>
        public delegate void HolderDelegate(IW_HolderSynchronize sync);

        // 位置ラープ倍率
        private const float POSITION_LERP_RATE = 10.0f;
        // 回転ラープ倍率
        private const float ROTATION_LERP_RATE = 5.0f;
        // 回転ラープ制限
        private const float ROTATION_LERP_LIMIT = 5.0f;

        //! 位置姿勢を更新
        public static HolderDelegate OnSyncTransform;

        //! Holder中に位置姿勢も速度も更新したくないときに利用
        //! 特にRigidBodyをもった子要素から親要素の同期クラスを操作するChildGimmickプログラムで利用
        public HolderDelegate OnHolderUpdate = null;

        // 情報が受信できているかどうか管理
        private bool infoInit = false;

        // 物理演算の有無
        private bool initGravity = false;


        // 送信遅延や移動先への補間ラープの計算に使用する前フレームの各値        
        private Vector3 lastUpdatePosition;
        /// <summary>
        /// Latest received target pose; the rotation is kept as Euler angles and turned into a
        /// quaternion with Quaternion.Euler each time it is applied.
        /// </summary>
        private Vector3 lastUpdateRotation;
        /// <summary>
        /// Written by RecieveTransformVelocity and written back to the Rigidbody in every
        /// LateUpdate on non-holders, so the last sent motion continues between packets.
        /// </summary>
        private Vector3 lastVelocity;
        private Vector3 lastAngularVelocity;
        private float lastMaxAngularVelocity;

        //! 父の有無によらず、ギミックの同期自体を停止すほうが良い場面がある。
        //! ローカルでの変化量 vs オブジェクトの移動だった場合
        [SerializeField]
        private bool sync = false;

        //! 通常は移動先姿勢にLerpするが、
        //! 子が親に依存する構造の場合にNotLerpをTrueにし瞬間的に変化するようにする
        //! (Triggerでの変化量とオブジェクトの移動が依存する場合に必要となる)
        [SerializeField]
        private bool notLerp = false;


        // 位置姿勢に関わるRigidBody
        private Rigidbody holderRigidBody;

        /// <summary>
        /// Captured once from Rigidbody.useGravity in SetupSynchronize and not refreshed
        /// afterwards.
        /// </summary>
        public bool InitGravity { get { return initGravity; } }
        public bool SyncFlag { get { return sync; } set { sync = value; } }
        /// <summary>
        /// Write-only; true makes non-holders jump straight to the received pose instead of
        /// interpolating.
        /// </summary>
        public bool NotLerp { set { notLerp = value; } }

        public Rigidbody HolderRigidBody
        {
            get
            {
                // Cached lazily; when the object has no Rigidbody, GetComponent runs again on
                // every access.
                if (holderRigidBody == null)
                {
                    holderRigidBody = this.GetComponent<Rigidbody>();
                }
                return holderRigidBody;
            }
        }


        public bool HolderInfoChanged { get; set; } = false;
        /// <summary>
        /// HolderID 0 means no holder; the handler in SetupSynchronize relies on the same meaning.
        /// </summary>
        public bool IsHolderEnable { get { return HolderID > 0; } }
        /// <summary>
        /// When true, TryGetHolder returns at once, so this object never asks to become holder by
        /// itself.
        /// </summary>
        public bool NoNeedTryHold { get; set; } = false;
        /// <summary>
        /// SyncSend gates OnSyncTransform on the holder; SyncReceive gates applying received data
        /// on the other sides.
        /// </summary>
        public bool SyncSend { get; set; } = true;
        public bool SyncReceive { get; set; } = true;


        [SerializeField, ReadOnly]
        private IW_GimmickSynchronize _parent = null;
        /// <summary>
        /// 親の設定n
        /// 親デリゲートへ自身のHolderChangedを登録解除、
        /// 親再設定時再登録を行う
        /// </summary>
        public IW_GimmickSynchronize Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                // Unsubscribing from the old parent first keeps ParentHolderChanged registered on
                // one parent at most; assigning the same parent again removes and re-adds it,
                // which leaves a single subscription.
                if (_parent != null)
                {
                    // 変更前の親から登録を解除
                    _parent.OnHolderChanged -= ParentHolderChanged;
                }

                _parent = value;

                if (_parent)
                {
                    // 新しい親の情報変更を受けられるように登録しておく
                    _parent.OnHolderChanged += ParentHolderChanged;
                }
            }
        }

        /// <summary>
        /// Creation goes through the base AddSynchronize helper.
        /// </summary>
        public static IW_HolderSynchronize AddHolderSynchronize(GameObject obj)
        {
            return AddSynchronize<IW_HolderSynchronize>(obj);
        }

        bool isSetup = false;
        public override void SetupSynchronize()
        {
            // The guard makes repeated calls harmless; without it, each extra run would add
            // another TryGetHolder subscription and another holder-lost handler.
            if (isSetup)
            {
                return;
            }

            isSetup = true;

            base.Awake();

            // 自身がHolderを持っていない場合
            // RigidBodyを参照し物理演算の有無を初期化する
            holderRigidBody = GetComponent<Rigidbody>();

            // A parent assigned in the Inspector sets _parent directly without passing through the
            // setter, so the subscription for it is made here.
            if (Parent)
            {
                _parent.OnHolderChanged += ParentHolderChanged;
            }

            if (holderRigidBody != null)
            {
                // 物理演算の有無
                initGravity = holderRigidBody.useGravity;
            }

            OnEntityIDChanged += TryGetHolder;
            // When the holder disappears (HolderID becomes 0), this instance asks for the role
            // again so the gimmick does not stay without a holder.
            OnHolderChanged += (sync) =>
            {
                //Holderが無くなったときは再度参照を試みる
                if (HolderID == 0)
                {
                    TryGetHolder(this);
                }
            };
        }

        // 自身以下のSynchronize要素を初期化
        protected override void Awake()
        {
            SetupSynchronize();
        }

        /// <summary>
        /// 同期モードを有効化し、必要なActionを登録
        /// </summary>
        public void EnableSyncTransform()
        {
            // LateUpdate does nothing while sync is false, so this call is what turns
            // synchronization on; the three actions are registered with the data sizes reported by
            // IW_GimmickActionCluster.
            sync = true;
            AddAction(IW_GimmickActionType.SyncHolderInfo, IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SyncHolderInfo));
            AddAction(IW_GimmickActionType.SyncTransform, IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SyncTransform));
            AddAction(IW_GimmickActionType.SyncTransformVelocity, IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SyncTransformVelocity));
        }
        /// <summary>
        /// 情報受信を有効化
        /// </summary>
        public void RecieveHolderInfo()
        {
            // Until this is called, received poses and velocities are ignored and non-holders are
            // not moved, so the default zero targets are never applied.
            infoInit = true;
        }

        /// <summary>
        /// 座標情報受信
        /// </summary>
        public void RecieveTransform(Vector3 pos, Vector3 rot)
        {
            // Received data is applied only where this side is not the holder.
            if (!IW_GimmickSynchronize.IsHolder(this) && infoInit)
            {
                // With a Rigidbody the pose is set at once and physics carries the object on from
                // there; without one, the pose only becomes the target that LateUpdate moves
                // toward.
                if (holderRigidBody)
                {
                    // 受信直接反映
                    transform.position = pos;
                    transform.rotation = Quaternion.Euler(rot);
                }
                else
                {
                    // Lerpで移動するため、移動先の座標を保持しておく
                    lastUpdatePosition = pos;
                    lastUpdateRotation = rot;
                }
            }
        }

        /// <summary>
        /// 速度情報受信
        /// </summary>
        /// <param name="v">線速度</param>
        /// <param name="a">角速度</param>
        /// <param name="maxAng">角速度制限値</param>
        public void RecieveTransformVelocity(Vector3 v, Vector3 a, float maxAng)
        {

            // Without a Rigidbody, received velocities are dropped.
            if (!IW_GimmickSynchronize.IsHolder(this) && infoInit)
            {
                if (holderRigidBody)
                {
                    // RiggidBodyがあれば速度でガクガクすることはないため、
                    // 速度情報を反映する
                    holderRigidBody.velocity = this.lastVelocity = v;
                    holderRigidBody.angularVelocity = this.lastAngularVelocity = a;
                    holderRigidBody.maxAngularVelocity = this.lastMaxAngularVelocity = maxAng;
                }
            }
        }

        // Update is called once per frame
        private void Update()
        {
            // IsHolder is a static delegate, so it is checked for null before being invoked.
            if (IW_GimmickSynchronize.IsHolder != null && IW_GimmickSynchronize.IsHolder(this))
            { 

                if (OnHolderUpdate != null)
                    OnHolderUpdate(this);
            }
        }

        /// <summary>
        /// Holderの場合、今フレームの情報を送信要求を通知する(主にスクリプトの流れで処理し送信する)
        /// Holderでないの場合、遅延保持しているHolder情報から補間処理を行う
        /// </summary>
        void LateUpdate()
        {
            // Stops early when the holder check is not assigned, when there is no entity ID yet (0
            // or less), or when synchronization is turned off.
            if (IW_GimmickSynchronize.IsHolder == null) return;
            if (EntityID <= 0) return;
            if (!sync) return; // 自身の同期を停止する

            if (IW_GimmickSynchronize.IsHolder(this))
            {
                // 送信可能フラグを立てる
                // Action処理側で参照し送信処理を行う
                if (SyncSend)
                    OnSyncTransform(this);
            }
            else
            {
                if (!infoInit)
                {
                    return;
                }

                // Holder以外の処理
                // 受信可能フラグが立っている場合、
                // 情報の受信を行う
                if (!SyncReceive)
                {
                    return;
                }

                // 即時移動
                if (notLerp)
                {
                    transform.position = lastUpdatePosition;
                    transform.rotation = Quaternion.Euler(lastUpdateRotation);
                }
                else
                {
                    // Example at 60 fps: deltaTime is about 0.0167, so the position t is about
                    // 0.167 (a sixth of the remaining gap each frame) and the rotation t is about
                    // 0.083; Lerp clamps t to 1, so at 10 fps or lower the position reaches the
                    // target in one frame.
                    if (holderRigidBody == null)
                    {
                        {
                            // 移動先へ補間移動
                            transform.position = Vector3.Lerp(
                                                transform.position,
                                                lastUpdatePosition,
                                                POSITION_LERP_RATE * Time.deltaTime
                                            );
                        }

                        {
                            // 回転補間移動
                            transform.rotation = Quaternion.Lerp(
                                                transform.rotation,
                                                Quaternion.Euler(lastUpdateRotation),
                                                ROTATION_LERP_RATE * Time.deltaTime
                                            );

                            // 角度リミット内に入ったら移動完了とする
                            if (Quaternion.Angle(transform.rotation, Quaternion.Euler(lastUpdateRotation)) < ROTATION_LERP_LIMIT)
                            {
                                // Once within ROTATION_LERP_LIMIT (5 degrees), the rotation jumps
                                // to the target so the slow tail of the interpolation ends.
                                transform.rotation = Quaternion.Euler(lastUpdateRotation);;
                            }
                        }
                    }
                    else
                    {
                        // 送信された移動速度を反映参考値とし、物理演算で移動する
                        holderRigidBody.velocity = lastVelocity;
                        // The last received velocities are written back every frame so that
                        // physics keeps moving the object between packets.
                        holderRigidBody.angularVelocity = lastAngularVelocity;
                        holderRigidBody.maxAngularVelocity = lastMaxAngularVelocity;
                    }
                }
            }
        }

        /// <summary>
        /// Holder参加と、親のHolderIdチェック
        /// 親のHolder情報がない間はHolderにならないこと
        /// </summary>
        /// <param name="sync"></param>
        public void TryGetHolder(IW_GimmickSynchronize sync)
        {
            if (NoNeedTryHold)
                return;

            // Example: if the parent has HolderID 5 and IsHolder(Parent) is false, the request is
            // skipped; if the parent has no holder (0) or IsHolder(Parent) is true, SetHolder is
            // called.
            if (Parent && Parent.HolderID > 0 && !IW_GimmickSynchronize.IsHolder(Parent))
            {
                Debug.Log("TryGetHolder Skip: " + this.gameObject);
                return; // 親情報がないとき、参加処理をしない
            }

            IW_GimmickSynchronize.SetHolder(this);
        }

        /// <summary>
        /// 親情報を監視し、親情報がなくなったら自身のHolder情報も解除する
        /// 親情報がある際、自身もHolderになっていたらHolder情報を解除する
        /// </summary>
        /// <param name="sync"></param>
        private void ParentHolderChanged(IW_GimmickSynchronize sync)
        {
            // Releases this object's holder role only when it holds it while the parent's holder
            // is on another side, which is the same condition TryGetHolder uses to refuse.
            if (Parent.HolderID > 0 && !IW_GimmickSynchronize.IsHolder(Parent) && IW_GimmickSynchronize.IsHolder(this))
            {
                Debug.Log("ParentHolderChanged Release: " + this.gameObject+" Entity: "+ EntityID);
                IW_GimmickSynchronize.ReleaseHolder(this);
            }
        }
    }

}



/* EOF */

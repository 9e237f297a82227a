/*
 * Carries a player avatar along with a moving gimmick. Each LateUpdate measures how far this
 * transform moved since the previous frame. While the velocity data's flag is on, it applies that
 * displacement to the local avatar through MoveManager and to the cached MunObjSync. Collision and
 * trigger callbacks from objects on the player layer switch the flag on or off, and SyncAvatarPos
 * reports the state by RPC while in a room. OnExitcheck splits the roles: when false, enter events
 * enable the flag and the per-frame move runs; when true, only exit events act, and they disable
 * the flag.
 */
using UnityEngine;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;

using Delta.Core.Utility;
using Delta.Device;
using Delta.Avatar;
using Delta.Network.RealTime;

public class IW_VelocityAvatarCollision : MonoBehaviour
{
    /// <summary>
    /// Layer name compared against the touching object's layer in OnAvatarCollision; only objects
    /// on this layer start or stop the carry.
    /// </summary>
    private const string PLAYER_LAYER = "Delta_Player";

    private Rigidbody objectRigidBody_;
    /// <summary>
    /// World position of this transform at the end of the previous LateUpdate; its difference to
    /// the current position is the frame's displacement.
    /// </summary>
    private Vector3 prevVelocityPos;

    private Vector3 velocityDir;
    /// <summary>
    /// Velocity data whose isVelocityEnable_ flag gates the per-frame move; while it is null, every
    /// contact callback returns early and LateUpdate applies nothing.
    /// </summary>
    private IW_GimmickAction_SetVelocity.CVelocityData avatarVelocityData_;
    /// <summary>
    /// Sets or reads the velocity data; it must be assigned before contacts have any effect.
    /// </summary>
    public IW_GimmickAction_SetVelocity.CVelocityData ExitCheck
    {
        set { avatarVelocityData_ = value; }
        get { return avatarVelocityData_; }
    }

    private bool isExitcheck;
    public bool OnExitcheck
    {
        set { isExitcheck = value; }
        get { return isExitcheck; }
    }

    /// <summary>
    /// Gimmick object whose EntityID and position go into the enable RPC; it must be set before an
    /// enable reaches SyncAvatarPos while in a room.
    /// </summary>
    private IW_GimmickSynchronize actionSynchronize;
    public IW_GimmickSynchronize SyncActionObject
    {
        set 
        {
            actionSynchronize = value;
        }
        get { return actionSynchronize; }
    }


    private IW_HolderSynchronize actionHolderSync;
    public IW_HolderSynchronize HolderSync
    {
        set { actionHolderSync = value; }
        get { return actionHolderSync; }
    }

    /// <summary>
    /// True only when a holder sync is assigned and its HolderID equals the local player's entity
    /// ID; false when none is assigned.
    /// </summary>
    public bool IsSyncObjectHolder()
    {
        if (actionHolderSync == null) return false;

        return actionHolderSync.HolderID == IWClient.Instance.PlayerEntityID;
    }


    public bool isKinematic
    {
        get { return objectRigidBody_.isKinematic; }
    }

    /// <summary>
    /// Takes the Rigidbody from the parent transform, so this component needs a parent; isKinematic
    /// reads this body.
    /// </summary>
    public void Awake()
    {
        objectRigidBody_ = transform.parent.GetComponent<Rigidbody>();

        avatarVelocityData_ = null;
        isExitcheck = false;

        velocityDir = Vector3.zero;
        targetPlayerObject = null;
    }
    public void LateUpdate()
    {
        SetPlayerAvatarVelocity();
    }

    private MunObjSync playerObjectSync;
    private GameObject targetPlayerObject;

    /// <summary>
    /// Example: if this object moved from (0,0,0) to (0,0,0.1) since the last frame, the avatar is
    /// shifted 0.1 along z and the synced position gets the same offset.
    /// </summary>
    private void SetPlayerAvatarVelocity()
    {
        Vector3 velocityMove = transform.position - prevVelocityPos;
        velocityDir = velocityMove;

        // Refreshed on every frame, even while the carry is off, so the next delta never spans
        // more than one frame.
        prevVelocityPos = transform.position;

        if (avatarVelocityData_ != null && !OnExitcheck && avatarVelocityData_.isVelocityEnable_)
        {
            // Hands the synced object's current position plus the displacement to
            // SetOtherPlayerPos, so it moves by the same amount as the local avatar.
            if(playerObjectSync != null)
            {
                playerObjectSync.SetOtherPlayerPos( playerObjectSync.transform.position + velocityDir);
            }

            MoveManager.Instance.SetAvatarPosMove(velocityDir);

            // Unity's null check is also true for a destroyed GameObject. In that case the
            // references are cleared and the flag turned off, after this frame's move has already
            // been applied.
            if (targetPlayerObject == null)
            {
                playerObjectSync = null;
                targetPlayerObject = null;
                avatarVelocityData_.isVelocityEnable_ = false;
            }
            else
            {
                // While the target remains, the enable RPC is sent again every frame with the
                // avatar's current offset.
                SyncAvatarPos(true, playerObjectSync);
            }
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        if (!isExitcheck)
        {
            OnAvatarCollision(collision.gameObject, true);
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (!isExitcheck)
        {
            OnAvatarCollision(other.gameObject, true);
        }
    }
    public void OnCollisionExit(Collision collision)
    {
        if (isExitcheck)
        {
            OnAvatarCollision(collision.gameObject, false);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (isExitcheck)
        {
            OnAvatarCollision(other.gameObject, false);
        }
    }

    /// <summary>
    /// Objects not on the player layer are ignored. The touching object's MunObjSync is cached,
    /// falling back to the local player's own from NetworkPlayerManager when it has none.
    /// </summary>
    private void OnAvatarCollision(GameObject target, bool isOn_)
    {
        if (avatarVelocityData_ == null) return;

        if (target.layer == LayerMask.NameToLayer(PLAYER_LAYER))
        {
            targetPlayerObject = target;
            playerObjectSync = targetPlayerObject.GetComponent<MunObjSync>();

            if (playerObjectSync == null)
            {
                playerObjectSync = Delta.Core.Utility.SingletonMonoBehaviour<NetworkPlayerManager>.Instance.GetMyMunObjSync();
            }

            if (isOn_)
            {

                // Enabling only when the flag is off keeps repeated enter events from resending
                // the RPC or resetting prevVelocityPos. Resetting it here makes the first carried
                // delta measure from the moment of contact.
                if (!avatarVelocityData_.isVelocityEnable_)
                {
                    avatarVelocityData_.isVelocityEnable_ = true;
                    SyncAvatarPos(true, playerObjectSync);
                    prevVelocityPos = this.gameObject.transform.position;
                }

            }
            else
            {
                // Exit always clears the flag and sends the off RPC, whether or not the carry was
                // on.
                avatarVelocityData_.isVelocityEnable_ = false;
                SyncAvatarPos(false, playerObjectSync);

            }
        }
    }

    /// <summary>
    /// Does nothing outside a room or while no MunObjSync is cached. The value named velocity is
    /// the avatar's position minus the synchronize object's position, an offset, sent along with
    /// the camera, hand and foot objects. The off branch sends zeros and nulls.
    /// </summary>
    private void SyncAvatarPos(bool isOn, Delta.Network.RealTime.MunObjSync sync)
    {
        if (!IWClient.Instance.inRoom || playerObjectSync == null) return;

        if (isOn)
        {
            var velocity = SingletonMonoBehaviour<MoveManager>.Instance.Avatar.transform.position - actionSynchronize.transform.position;

            sync.RpcSend_ObjectVelocitySync(actionSynchronize.EntityID, velocity, isOn,
                SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.CameraTransform,
                SingletonMonoBehaviour<MoveManager>.Instance.LHandObj,
                SingletonMonoBehaviour<MoveManager>.Instance.RHandObj,
                SingletonMonoBehaviour<MoveManager>.Instance.LFootObj,
                SingletonMonoBehaviour<MoveManager>.Instance.RFootObj,
                true);
        }
        else
        {
            sync.RpcSend_ObjectVelocitySync(0, Vector3.zero, false, null, null, null, null, null, false);
        }
    }
}

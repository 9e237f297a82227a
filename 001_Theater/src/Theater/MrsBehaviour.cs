/*
 * Base class for scripts that sit on a networked object beside its MrsIdentity and send or receive
 * remote calls through it. Awake binds the script to the identity so that its tagged methods can
 * be reached by incoming calls, and OnDestroy unbinds it. Each RPC and OperatableRPC overload
 * fills in reliable delivery without encryption and forwards to the matching Secure overload. That
 * overload checks the identity and hands the call to MrsNetworkCore, with a target kind chosen
 * from the argument type. The empty virtual methods are hooks that MrsIdentity calls on every
 * bound script when connection and room events arrive.
 */
using UnityEngine;
using mrs;
using System.Linq;

namespace Theater
{
/// <summary>
/// RequireComponent makes Unity add an MrsIdentity when this script is added, so the lookup in
/// Identity normally succeeds; the null checks in the send methods cover the case where it is still
/// missing.
/// </summary>
[RequireComponent(typeof(MrsIdentity))]
public class MrsBehaviour: MonoBehaviour
{
    /// <summary>
    /// Cached identity, filled on first use of the Identity property.
    /// </summary>
    private MrsIdentity m_identity;
    protected MrsIdentity Identity
    {
        get {
            // Unity's overloaded null test also treats a destroyed component as null, so a
            // destroyed identity is looked up again instead of being returned.
            if(m_identity == null)
            {
                m_identity = GetComponent<MrsIdentity>();
            }
            
            return m_identity;
        }
    }


    /// <summary>
    /// IdentityのIDを取得
    /// </summary>
    public uint GetIdentityID()
    {
        // The three getters read straight from the identity and keep no state of their own.
        return Identity.ID;
    }

    /// <summary>
    /// プレイヤーの制御下にあるか取得		
    /// </summary>
    public bool IsMine()
    {
        // True only when a local player exists and its ID equals the owner ID, as worked out in
        // MrsIdentity.IsMine.
        return Identity.IsMine;
    }

    /// <summary>
    /// オーナーのプレイヤーIDを取得		
    /// </summary>
    public uint GetOwnerID()
    {
        return Identity.OwnerID;
    }

    /// <summary>
    /// Registers this script's MrsRPC and MrsOperatableRPC methods with the identity; a subclass
    /// that overrides Awake must call base.Awake or incoming calls will not reach it.
    /// </summary>
    protected virtual void Awake()
    {
        Identity.Bind(this);
    }

    /// <summary>
    /// Removes the registration made in Awake so the identity stops invoking methods on a destroyed
    /// script; overrides must call base.OnDestroy.
    /// </summary>
    protected virtual void OnDestroy()
    {
        Identity.Unbind(this);
    }


    /// <summary>
    /// RPC経由でメソッドを呼び出し
    /// </summary>
    /// <param name="methodName">RPC経由で呼び出したいメソッド</param>
    /// <param name="target">RPC経由で通知する対象。</param>
    /// <param name="parameters">メソッドに渡す引数。</param>
    public void RPC(string methodName, RPCTarget target, params object[] parameters)
    {
        // Plain RPC always sends reliably and unencrypted; RPCSecure is the way to choose either
        // flag.
        RPCSecure(methodName, target, true, false, parameters);
    }

    public void RPC(string methodName, uint[] targetIds, params object[] parameters)
    {
        // An array of player IDs is sent as a LimitedPlayer call carrying those IDs.
        RPCSecure(methodName, targetIds, true, false, parameters);
    }

    public void RPC(string methodName, ulong[] targetRoomIds, params object[] parameters)
    {
        // Room IDs go in the separate room slot with target LimitedRoom, and the player ID list is
        // passed as null.
        RPCSecure(methodName, targetRoomIds, true, false, parameters);
    }

    /// <summary>
    /// RPC経由でメソッドを呼び出し
    /// </summary>
    /// <param name="methodName">RPC経由で呼び出したいメソッド</param>
    /// <param name="targetPlayer">RPC経由で通知するターゲットプレイヤー(ルームのプレイヤー情報). null不可</param>
    /// <param name="parameters">メソッドに渡す引数。</param>
    public void RPC(string methodName, MrsNetworkPlayer targetPlayer, params object[] parameters)
    {
        RPCSecure(methodName, targetPlayer, true, false, parameters);
    }

    public void RPC(string methodName, MrsNetworkPlayer[] targetPlayers, params object[] parameters)
    {
        RPCSecure(methodName, targetPlayers, true, false, parameters);
    }

    /// <summary>
    /// 高セキュリティでメソッドを呼び出し
    /// </summary>
    /// <param name="methodName">RPC経由で呼び出したいメソッド</param>
    /// <param name="target">RPC経由で通知する対象。</param>
    /// <param name="parameters">メソッドに渡す引数。</param>
    public void RPCSecure(string methodName, RPCTarget target, bool reliable, bool encrypt, params object[] parameters)
    {
        // A missing identity is logged and nothing is sent; the same guard opens every Secure
        // overload and SyncRPC.
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        // A broad target kind needs no ID lists, so both lists are passed as null.
        MrsNetworkCore.SendRPC(Identity, methodName, target, null, null, reliable, encrypt, parameters);
    }

    public void RPCSecure(string methodName, uint[] targetIds, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        MrsNetworkCore.SendRPC(Identity, methodName, RPCTarget.LimitedPlayer, targetIds, null, reliable, encrypt, parameters);
    }

    public void RPCSecure(string methodName, ulong[] targetRoomIds, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        MrsNetworkCore.SendRPC(Identity, methodName, RPCTarget.LimitedRoom, null, targetRoomIds, reliable, encrypt, parameters);
    }

    /// <summary>
    /// 高セキュリティでメソッドを呼び出し
    /// </summary>
    /// <param name="methodName">RPC経由で呼び出したいメソッド</param>
    /// <param name="targetPlayer">RPC経由で通知するターゲットプレイヤー(ルームのプレイヤー情報). null不可</param>
    /// <param name="parameters">メソッドに渡す引数。</param>
    public void RPCSecure(string methodName, MrsNetworkPlayer targetPlayer, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        // A null player is logged and dropped here rather than failing when its ID is read below.
        if(targetPlayer == null)
        {
            Debug.LogError("RPC Error. [targetPlayer] is null: " + this);
            return;
        }

        // One player becomes a one-element ID array; a player with ID 7 is sent as LimitedPlayer
        // with targets {7}.
        MrsNetworkCore.SendRPC(Identity, methodName, RPCTarget.LimitedPlayer, new uint[]{targetPlayer.ID}, null, reliable, encrypt, parameters);
    }

    public void RPCSecure(string methodName, MrsNetworkPlayer[] targetPlayers, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        // A null or empty array returns silently with no log, unlike the single-player overload,
        // which logs a null player.
        if(targetPlayers == null || targetPlayers.Length == 0) return;
        // Player IDs are collected in array order; players with IDs 2 and 5 give targets {2, 5}.
        MrsNetworkCore.SendRPC(Identity, methodName, RPCTarget.LimitedPlayer, targetPlayers.Select(p => p.ID).ToArray(), null, reliable, encrypt, parameters);
    }

    /// <summary>
    /// オペレータ権限で操作可能なRPC
    /// </summary>
    public void OperatableRPC(string methodName, RPCTarget target, params object[] parameters)
    {
        // Same defaults and routing as RPC, but sent through SendOperatorRPC; on the receiving
        // side only methods tagged MrsOperatableRPC are looked up for these calls.
        OperatableRPCSecure(methodName, target, true, false, parameters);
    }

    public void OperatableRPC(string methodName, uint[] targetIds, params object[] parameters)
    {
        OperatableRPCSecure(methodName, targetIds, true, false, parameters);
    }

    public void OperatableRPC(string methodName, ulong[] targetRoomIds, params object[] parameters)
    {
        OperatableRPCSecure(methodName, targetRoomIds, true, false, parameters);
    }

    public void OperatableRPC(string methodName, MrsNetworkPlayer targetPlayer, params object[] parameters)
    {
        OperatableRPCSecure(methodName, targetPlayer, true, false, parameters);
    }

    public void OperatableRPC(string methodName, MrsNetworkPlayer[] targetPlayers, params object[] parameters)
    {
        OperatableRPCSecure(methodName, targetPlayers, true, false, parameters);
    }

    /// <summary>
    /// オペレータ権限で操作可能なRPC(高セキュリティ)
    /// </summary>
    public void OperatableRPCSecure(string methodName, RPCTarget target, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        // Target mapping matches RPCSecure: broad kinds pass no lists, player arrays become
        // LimitedPlayer and room arrays LimitedRoom.
        MrsNetworkCore.SendOperatorRPC(Identity, methodName, target, null, null, reliable, encrypt, parameters);
    }

    public void OperatableRPCSecure(string methodName, uint[] targetIds, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        MrsNetworkCore.SendOperatorRPC(Identity, methodName, RPCTarget.LimitedPlayer, targetIds, null, reliable, encrypt, parameters);
    }

    public void OperatableRPCSecure(string methodName, ulong[] targetRoomIds, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        MrsNetworkCore.SendOperatorRPC(Identity, methodName, RPCTarget.LimitedRoom, null, targetRoomIds, reliable, encrypt, parameters);
    }

    public void OperatableRPCSecure(string methodName, MrsNetworkPlayer targetPlayer, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        if(targetPlayer == null)
        {
            Debug.LogError("RPC Error. [targetPlayer] is null: " + this);
            return;
        }

        // A player with ID 4 is sent as LimitedPlayer with targets {4}.
        MrsNetworkCore.SendOperatorRPC(Identity, methodName, RPCTarget.LimitedPlayer, new uint[]{targetPlayer.ID}, null, reliable, encrypt, parameters);
    }

    public void OperatableRPCSecure(string methodName, MrsNetworkPlayer[] targetPlayers, bool reliable, bool encrypt, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        // As in RPCSecure, an empty or null player array sends nothing and logs nothing.
        if(targetPlayers == null || targetPlayers.Length == 0) return;
        MrsNetworkCore.SendOperatorRPC(Identity, methodName, RPCTarget.LimitedPlayer, targetPlayers.Select(p => p.ID).ToArray(), null, reliable, encrypt, parameters);
    }


    /// <summary>
    /// The only sync variant; it is always reliable and unencrypted, and takes no target argument,
    /// only the syncCommand.
    /// </summary>
    public void SyncRPC(string methodName, mrs.STREAM.SyncCommandParameter syncCommand, params object[] parameters)
    {
        if(Identity == null)
        {
            Debug.LogError("No MrsIdentity: " + this);
            return;
        }

        MrsNetworkCore.SendSyncRPC(Identity, methodName, syncCommand, true, false, parameters);
    }

    /// <summary>
    /// The hooks below do nothing here; MrsIdentity calls them on each bound script, so a subclass
    /// overrides only the events it needs.
    /// </summary>
    public virtual void OnConnectServer() { }

    public virtual void OnDisconnectedFromServer()
    {
    }

    /// <summary>
    /// Receives the code passed to MrsIdentity.OnConnectError.
    /// </summary>
    public virtual void OnError(ConnectErrorCode code)
    {
    }

    public virtual void OnCreatedRoom()
    {
    }

    /// <summary>
    /// Called when the joining player is the local player; for anyone else OnOtherJoinRoom is
    /// called instead.
    /// </summary>
    public virtual void OnJoinedRoom()
    {
    }

    public virtual void OnOtherJoinRoom(MrsNetworkPlayer newPlayer)
    {
    }

    /// <summary>
    /// Called when the leaving player is the local player; for anyone else OnOtherLeaveRoom is
    /// called instead.
    /// </summary>
    public virtual void OnLeftRoom()
    {
    }

    public virtual void OnOtherLeaveRoom(MrsNetworkPlayer otherPlayer)
    {
    }

    public virtual void OnCreateRoomFailed(RoomErrorCode error)
    {
    }

    public virtual void OnJoinRoomFailed(RoomErrorCode error)
    {
    }

    public virtual void OnInstantiate()
    {
    }

    public virtual void OnRoomListUpdate()
    {
    }


    /// <summary>
    /// ルームパラメータが更新されたとき
    /// </summary>
    public virtual void OnRoomParametersChanged(RoomParameterData data)
    {
    }

    /// <summary>
    /// 他プレイヤーのパラメータが更新されたとき
    /// </summary>
    public virtual void OnPlayerParametersChanged(PlayerParameterData data)
    {
    }
}
}

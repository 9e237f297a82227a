/*
 * Gives a networked object its identity, an owner player ID plus an object ID, registers it with
 * MrsNetworkCore and routes incoming traffic to the MrsBehaviour scripts on it. Awake assigns or
 * generates the ID and adds the object to the core's managed list, and OnDestroy removes it. Each
 * MrsBehaviour binds itself, and Bind records by reflection which of its methods carry MrsRPC or
 * MrsOperatableRPC; OnRPC and OnOperatableRPC later look up names in that record and invoke the
 * matches. Connection and room notifications fan out to every bound script's hooks. Voice data is
 * sent through the core and received through a single stored callback.
 */
using mrs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Theater
{
/// <summary>
/// Holds a free-form key-value table per instance; each identity keeps one for sending and one for
/// receiving.
/// </summary>
public class Options
{
	public static byte TIME;

	public System.Collections.Hashtable data = new System.Collections.Hashtable();
}

public class MrsIdentity : MonoBehaviour, PelnoTia.VoiceChat.IRoomClient
{
    /// <summary>
    /// Object ID; zero in the Inspector means Awake generates one from the owner ID.
    /// </summary>
    [SerializeField]
    private uint customID;
    /// <summary>
    /// Player ID of the owner, compared with the local player's ID by IsMine and with the player
    /// list by Owner.
    /// </summary>
    [SerializeField]
    private uint ownerID;

    public uint ID
    {
        get { return customID; }
    }

    public uint OwnerID
    {
        get { return ownerID; }
    }

    /// <summary>
    /// Holds whatever SetInstantiateData stored; null until it is called.
    /// </summary>
    public object[] InstantiateData { get; private set; }

    /// <summary>
    /// One entry per bound MrsBehaviour; binding order is the order in which RPCs and events reach
    /// the scripts.
    /// </summary>
    private List<Method> methodMap = new List<Method>();

    public MrsNetworkPlayer Owner
    {
        get
        {
            // Searches the core's player list for the player whose ID equals OwnerID; it returns
            // null when the list is missing or the owner is not in it, which IsOwnerInRoom relies
            // on.
            if (MrsNetworkCore.PlayerList == null)
            {
                return null;
            }

            var list = MrsNetworkCore.PlayerList;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].ID == OwnerID)
                {
                    return list[i];
                }
            }
            return null;
        }
    }

    public bool IsOwnerInRoom
    {
        get { return (Owner != null); }
    }

    /// <summary>
    /// このオブジェクトが自分自身の操作	
    /// </summary>
    public bool IsMine
    {
        get
        {
            // Without a local player, no object counts as ours.
            if (MrsNetworkCore.Player == null)
            {
                return false;
            }

            return (MrsNetworkCore.Player.ID == this.OwnerID);
        }
    }

	void Awake()
    {
        // A non-zero Inspector ID is kept as it is; zero asks the core for a new ID based on the
        // owner, so owner 3 with customID 0 gets whatever GenerateMrsIdentityID(3) returns.
        var id = this.customID;
        // Identityは生成しているMrsPlayerのIDに依存
        if (id == 0)
        {
            id = MrsNetworkCore.GenerateMrsIdentityID(this.OwnerID);
        }

        // ChangeID also adds the object to the managed list; if the core rejects the pair, the
        // fields keep their serialized values and the object is not added.
        this.ChangeID(ownerID, id);
    }

    void OnDestroy()
    {
        // 管理リストから削除
        MrsNetworkCore.RemoveManageList(this);
    }

    /// <summary>
	/// 生成されたオブジェクトIDを再設定。指定したNetworkObjectIDがすでに存在する場合はfalse
	/// </summary>
	/// <returns><c>true</c>, ifNormerelIdentityID was changed, <c>false</c> otherwise.</returns>
    public bool ChangeID(uint owner, uint id)
    {
        // A false result from the core's check leaves the ID, the owner and the managed list
        // untouched.
        if (!MrsNetworkCore.CheckMrsIdentityInvalidID(owner, id))
        {
            return false;
        }

        // On the first call the fields are set before AddManageList, so the list entry already
        // carries the new IDs; later calls only overwrite the fields of the object that is already
        // listed.
        if(!MrsNetworkCore.IsManagedMrsIdentity(this))
        {
            this.ownerID = owner;
            this.customID = id;
            MrsNetworkCore.AddManageList(this);
        }
        else
        {
            Logger.MRSEXT_LOG_DEBUG("ChangeID. gameObject={0}, playerId : {1}=>{2}, ID : {3}=>{4}", this.gameObject, this.OwnerID, owner, this.ID, id);
            
            this.ownerID = owner;
            this.customID = id;
        }

        return true;
    }

    /// <summary>
	/// MrsBehaviourを登録
	/// </summary>
	/// <returns><c>true</c>, if register Behaviour, <c>false</c> otherwise.</returns>
	public bool Bind(MrsBehaviour behaviour)
    {
        Type type = behaviour.GetType();

        // Public and non-public instance methods are both scanned, so an RPC handler may be
        // private; private methods declared in a base class are not returned, and because the
        // attribute is read with inherit false, an override that lacks the attribute is not found.
        var methodSelectedByRpcAttribute = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(i =>
        {
            return i.GetCustomAttributes(typeof(MrsRPC), false).Length > 0;
        });
        var methodSelectedByOperatorRpcAttribute = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(i =>
        {
            return i.GetCustomAttributes(typeof(MrsOperatableRPC), false).Length > 0;
        });

        Method method = new Method()
        {
            mrsBehaviour = behaviour,
            methodInfos_RPC = new List<MethodInfo>(),
            methodInfos_OperatorRPC = new List<MethodInfo>()
        };

        // Bind does not look for an existing entry, so binding the same script twice adds a second
        // entry and each call then reaches it twice; it always returns true.
        this.methodMap.Add(method);

        methodSelectedByRpcAttribute.ToList().ForEach(i =>
        {
            method.methodInfos_RPC.Add(i);
        });
        methodSelectedByOperatorRpcAttribute.ToList().ForEach(i =>
        {
            method.methodInfos_OperatorRPC.Add(i);
        });

        return true;
    }

    public void Unbind(MrsBehaviour behaviour)
    {
        // The loop stops right after Remove because changing the list invalidates the enumerator
        // and the next step would throw; only the first entry for the script is removed.
        foreach (var i in this.methodMap)
        {
            if (i.mrsBehaviour == behaviour)
            {
                this.methodMap.Remove(i);
                break;
            }
        }
    }

    public void OnRPC(string methodName, params object[] parameters)
    {
        // Every bound script is tried, so a name found on several scripts runs on each of them.
        foreach (var i in this.methodMap)
        {
            MethodInfo info = null;
            // Matching uses the name alone; with overloads, the first one found in the list is
            // used.
            for (int index = 0; index < i.methodInfos_RPC.Count; index++)
            {
                if (i.methodInfos_RPC[index].Name == methodName)
                {
                    info = i.methodInfos_RPC[index];
                    break;
                }
            }

            if (info != null)
            {
                try
                {
                    // The parameters array becomes the argument list, so its count and types must
                    // fit the target method.
                    info.Invoke(i.mrsBehaviour, parameters);
                }
                catch (ArgumentException)
                {
                    // Arguments that do not fit raise ArgumentException; an exception thrown
                    // inside the handler arrives wrapped and goes to the general catch; either way
                    // the loop carries on with the next script.
                    Debug.LogError("RPC ArgumentException: " + methodName);
                }
                catch (Exception e)
                {
                    Mrs.MRS_LOG_ERR("OnRPC Error: {0}, {1}", methodName, e.ToString());
                }
            }
        }
    }

    public void OnOperatableRPC(string methodName, params object[] parameters)
    {
        // Same lookup and error handling as OnRPC, but only among methods tagged MrsOperatableRPC,
        // so a plain RPC handler cannot be reached this way.
        foreach (var i in this.methodMap)
        {
            MethodInfo info = null;
            for (int index = 0; index < i.methodInfos_OperatorRPC.Count; index++)
            {
                if (i.methodInfos_OperatorRPC[index].Name == methodName)
                {
                    info = i.methodInfos_OperatorRPC[index];
                    break;
                }
            }

            if (info != null)
            {
                try
                {
                    info.Invoke(i.mrsBehaviour, parameters);
                }
                catch (ArgumentException)
                {
                    Debug.LogError("OperatableRPC ArgumentException: " + methodName);
                }
                catch (Exception e)
                {
                    Mrs.MRS_LOG_ERR("OnOperatableRPC Error: {0}, {1}", methodName, e.ToString());
                }
            }
        }
    }

    public void SetInstantiateData(object[] _table)
    {
        // Keeps the array reference given, without copying it.
        this.InstantiateData = _table;
    }


    //------------------ for VoiceChat --------------------------------
    private Action<object[], Byte[], int> receivedVoiceEvent = null;

    /// <summary>
    /// 音声受信時に呼び出す処理を設定します
    /// </summary>
    public void SetReceiveVoiceEvent(PelnoTia.VoiceChat.NormerelPlayer player, Action<object[], Byte[], int> func)
    {
        // Only one callback is kept; a later call replaces the earlier one, and the player
        // argument does not affect what is stored.
        receivedVoiceEvent = func;
    }

    public void SendVoice(PelnoTia.VoiceChat.IVoiceTarget voiceTarget, PelnoTia.VoiceChat.NormerelTargets target, int[] targetIds, bool reliable, bool encrypt, object[] parameters, Byte[] voice, int voice_size)
    {
        // Voice chat gives signed IDs and the core takes unsigned ones, so each is cast; a null
        // array stays null.
        uint[] targetIds_mrs = null;
        if (targetIds != null)
        {
            targetIds_mrs = new uint[targetIds.Length];
            for (int i = 0; i < targetIds.Length; i++)
            {
                targetIds_mrs[i] = (uint)targetIds[i];
            }
        }

        // Any target not listed in the switch falls back to All.
        var rpcTarget = RPCTarget.All;
        switch (target)
        {
            case PelnoTia.VoiceChat.NormerelTargets.AllInSession:
                rpcTarget = RPCTarget.AllInSession; break;
            case PelnoTia.VoiceChat.NormerelTargets.OthersInSession:
                rpcTarget = RPCTarget.OthersInSession; break;
            case PelnoTia.VoiceChat.NormerelTargets.LimitedNormerelPlayer:
                rpcTarget = RPCTarget.LimitedPlayer; break;
        }

        // Player IDs are passed and the room ID list is left null.
        MrsNetworkCore.SendVoice(this, rpcTarget, targetIds_mrs, null, reliable, encrypt, parameters, voice, voice_size);
    }
    public void SendVoice(RPCTarget target, uint[] targetIds, ulong[] targetRoomIds, bool reliable, bool encrypt, object[] parameters, Byte[] voice, int voice_size)
    {
        // Passes every argument straight through to the core with no mapping.
        MrsNetworkCore.SendVoice(this, target, targetIds, targetRoomIds, reliable, encrypt, parameters, voice, voice_size);
    }
    public void SendVoice(PelnoTia.VoiceChat.IVoiceTarget voiceTarget, PelnoTia.VoiceChat.NormerelTargets target, ulong[] targetRoomIds, bool reliable, bool encrypt, object[] parameters, Byte[] voice, int voice_size)
    {
        ulong[] targetRoomIds_mrs = null;
        if (targetRoomIds != null)
        {
            targetRoomIds_mrs = new ulong[targetRoomIds.Length];
            for (int i = 0; i < targetRoomIds.Length; i++)
            {
                // The copy keeps the caller's array separate from the one handed to the core.
                targetRoomIds_mrs[i] = targetRoomIds[i];
            }
        }

        var rpcTarget = RPCTarget.All;
        switch (target)
        {
            case PelnoTia.VoiceChat.NormerelTargets.AllInSession:
                rpcTarget = RPCTarget.AllInSession; break;
            case PelnoTia.VoiceChat.NormerelTargets.OthersInSession:
                rpcTarget = RPCTarget.OthersInSession; break;
            case PelnoTia.VoiceChat.NormerelTargets.LimitedNormerelPlayer:
                rpcTarget = RPCTarget.LimitedPlayer; break;
        }

        // Here only room IDs are passed; the player ID list is null.
        MrsNetworkCore.SendVoice(this, rpcTarget, null, targetRoomIds_mrs, reliable, encrypt, parameters, voice, voice_size);
    }

    // 受信組み込みfunc
    public void OnSetVoice(object[] header, Byte[] voice, int voice_len)
    {
        // Received voice is dropped when no callback has been set.
        if (receivedVoiceEvent != null)
        {
            receivedVoiceEvent.Invoke(header, voice, voice_len);
        }
    }

    //------------------ for Mrsintyfy--------------------------------
    private List<System.IDisposable> disList = new List<IDisposable>();

    /// <summary>
    /// Options tables for each direction, created with the identity and never null unless
    /// reassigned.
    /// </summary>
    public Options sendOptions = new Options();
    public Options recvOptions = new Options();

    /// <summary>
    /// Each event hook below forwards to every bound script in binding order.
    /// </summary>
    public void OnConnectServer()
    {
        foreach (var i in this.methodMap)
        {
            i.mrsBehaviour.OnConnectServer();
        }
    }

    public void OnDisconnectedFromServer()
    {
        foreach (var i in this.methodMap)
        {
            i.mrsBehaviour.OnDisconnectedFromServer();
        }
    }

    public void OnConnectError(ConnectErrorCode code)
    {
        foreach (var i in this.methodMap)
        {
            i.mrsBehaviour.OnError(code);
        }
    }

    #region Rooms
    public void OnInRoom(MrsNetworkPlayer player)
    {
        foreach (var i in this.methodMap)
        {
            // Comparing with the core's local player decides whether the local player joined or
            // someone else did.
            if (MrsNetworkCore.Player == player)
            {
                i.mrsBehaviour.OnJoinedRoom();
            }
            else
            {
                i.mrsBehaviour.OnOtherJoinRoom(player);
            }
        }
    }

    public void OnInRoomFail(RoomErrorCode code)
    {
        foreach (var i in this.methodMap)
        {
            i.mrsBehaviour.OnJoinRoomFailed(code);
        }
    }

    public void OnLeaveRoom(MrsNetworkPlayer player)
    {
        foreach (var i in this.methodMap)
        {
            // The same comparison decides between the local player leaving and another player
            // leaving.
            if (MrsNetworkCore.Player == player)
            {
                i.mrsBehaviour.OnLeftRoom();
            }
            else
            {
                i.mrsBehaviour.OnOtherLeaveRoom(player);
            }
        }
    }

    public void OnUpdateRoomParameter(RoomParameterData data)
    {
        foreach (var i in this.methodMap)
        {
            i.mrsBehaviour.OnRoomParametersChanged(data);
        }
    }

    public void OnUpdatePlayerParameter(PlayerParameterData data)
    {
        foreach (var i in this.methodMap)
        {
            i.mrsBehaviour.OnPlayerParametersChanged(data);
        }
    }

    public void OnUpdateRoomList()
    {
        foreach (var i in this.methodMap)
        {
            i.mrsBehaviour.OnRoomListUpdate();
        }
    }
    #endregion

    #region Private Class
    /// <summary>
    /// Pairs a bound script with the methods found on it for each attribute; both lists are filled
    /// once, in Bind.
    /// </summary>
    private class Method
    {
        public MrsBehaviour mrsBehaviour;
        public List<MethodInfo> methodInfos_RPC;
        public List<MethodInfo> methodInfos_OperatorRPC;
    }
    #endregion
}
}

/*
 * Defines the binary messages for room, player, RPC and kick traffic. Each class's Pack writes its
 * fields to a Buffer in a fixed order, and its Unpack reads them back in the same order, so the
 * two methods must change together and the peer must use the same layout. Pack stops at the first
 * failed write and returns false, which leaves the buffer partly written. Lists travel as a count
 * followed by that many elements, and Unpack reuses the existing arrays and element objects.
 * Nested messages call their own Pack or Unpack on the same buffer, which moves through the whole
 * tree.
 */
using System;
using System.Collections.Generic;

namespace mrs.STREAM
{
    /// <summary>
    /// Wire layout: a uint32 id, then the nested player parameter block.
    /// </summary>
    public class SummaryPlayerParameter
    {
        public uint id;
        public PlayerParameter param = new PlayerParameter();

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt32(id))
            {
                return false;
            }
            if (!param.Pack(ref buffer)) { return false; }
            return true;
        }
        /// <summary>
        /// The id read is not checked; only the nested block's result can make this return false.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            id = buffer.ReadUInt32();
            if (!param.Unpack(ref buffer)) { return false; }
            return true;
        }
    }

    /// <summary>
    /// Fixed-size header of two int32, two uint64 and three bools, in field declaration order.
    /// </summary>
    public class SyncCommandParameter
    {
        public int cmdName;     //送信したい変数名か、メソッド名か、
        public ulong cmdTime;
        public ulong lifeTime;
        public int serialNum;   //メソッド名に対するシリアルナンバー
        public bool stop;
        public bool loop;
        public bool actionType;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteInt32(cmdName)) { return false; }
            if (!buffer.WriteUInt64(cmdTime)) { return false; }
            if (!buffer.WriteUInt64(lifeTime)) { return false; }
            if (!buffer.WriteInt32(serialNum)) { return false; }
            if (!buffer.WriteBool(stop)) { return false; }
            if (!buffer.WriteBool(loop)) { return false; }
            if (!buffer.WriteBool(actionType)) { return false; }
            return true;
        }
        /// <summary>
        /// Always returns true, because the primitive reads report no failure here; the sync
        /// wrappers below ignore its result for that reason.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            cmdName = (int)buffer.ReadInt32();
            cmdTime = buffer.ReadUInt64();
            lifeTime = buffer.ReadUInt64();
            serialNum = (int)buffer.ReadInt32();
            stop = buffer.ReadBool();
            loop = buffer.ReadBool();
            actionType = buffer.ReadBool();
            return true;
        }
    }

    #region RoomRPCRequest

    /// <summary>
    /// The count fields, not the array lengths, decide how many ids are sent and read. After Unpack
    /// the arrays can be longer than the counts, so consumers must loop to targetIdsLen and
    /// targetRoomIdsLen rather than to Length.
    /// </summary>
    public class RoomRPCRequest : IDisposable
    {
        public byte targets;
        public uint targetIdsLen, targetRoomIdsLen;
        public uint ownerID, ID;
        public Text methodName;
        public uint[] targetIds = { };
        public ulong[] targetRoomIds = { };
        public BinaryData data;
        public BinaryData options;

        public RoomRPCRequest() : base()
        {
            targets = 0;
            targetIds = new uint[0];
            targetIdsLen = 0;
            targetRoomIds = new ulong[0];
            targetRoomIdsLen = 0;
            methodName = new Text();
            data = new BinaryData();
            options = new BinaryData();
        }

        /// <summary>
        /// Order: targets byte, id count and ids, room id count and room ids, ownerID, ID, then
        /// methodName, data and options. targetIdsLen must not exceed targetIds.Length, or the loop
        /// indexes past the array and throws.
        /// </summary>
        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt8(targets)) { return false; }
            if (!buffer.WriteUInt32(targetIdsLen)) { return false; }
            for (uint i = 0; i < targetIdsLen; ++i)
            {
                if (!buffer.WriteUInt32(targetIds[i])) { return false; }
            }
            if (!buffer.WriteUInt32(targetRoomIdsLen)) { return false; }
            for (uint i = 0; i < targetRoomIdsLen; ++i)
            {
                if (!buffer.WriteUInt64(targetRoomIds[i])) { return false; }
            }
            if (!buffer.WriteUInt32(ownerID)) { return false; }
            if (!buffer.WriteUInt32(ID)) { return false; }
            if (!methodName.Pack(ref buffer)) { return false; }
            if (!data.Pack(ref buffer)) { return false; }
            if (!options.Pack(ref buffer)) { return false; }
            return true;
        }

        /// <summary>
        /// Arrays grow but never shrink. If one message carried 5 ids and the next carries 2,
        /// targetIds keeps length 5, targetIdsLen becomes 2, and entries 2 to 4 still hold the old
        /// values.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            targets = buffer.ReadUInt8();
            targetIdsLen = buffer.ReadUInt32();
            // The uint count is cast to int for Array.Resize. A count above int.MaxValue turns
            // negative and makes Resize throw ArgumentOutOfRangeException.
            if (targetIdsLen > targetIds.Length)
            {
                Array.Resize(ref targetIds, (int)targetIdsLen);
            }
            for (uint i = 0; i < targetIdsLen; ++i)
            {
                targetIds[i] = buffer.ReadUInt32();
            }
            targetRoomIdsLen = buffer.ReadUInt32();
            if (targetRoomIdsLen > targetRoomIds.Length)
            {
                Array.Resize(ref targetRoomIds, (int)targetRoomIdsLen);
            }
            for (uint i = 0; i < targetRoomIdsLen; ++i)
            {
                targetRoomIds[i] = buffer.ReadUInt64();
            }
            ownerID = buffer.ReadUInt32();
            ID = buffer.ReadUInt32();
            if (!methodName.Unpack(ref buffer)) { return false; }
            if (!data.Unpack(ref buffer)) { return false; }
            if (!options.Unpack(ref buffer)) { return false; }
            return true;
        }

        /// <summary>
        /// Sets targetIds and data to null, so the instance cannot be packed or unpacked again
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            targetIdsLen = 0;
            targetIds = null;
            data.Dispose();
            data = null;
            GC.SuppressFinalize(this);
        }
    }
    #endregion

    #region RoomSyncRPCRequest
    /// <summary>
    /// Prefixes an RPC request with a sync command header; the header is always written and read
    /// first.
    /// </summary>
    public class RoomSyncRPCRequest
    {
        public SyncCommandParameter sync;
        public RoomRPCRequest roomRPCRequest;

        public RoomSyncRPCRequest() : base()
        {
            sync = new SyncCommandParameter();
            roomRPCRequest = new RoomRPCRequest();
        }

        public bool Pack(ref Buffer buffer)
        {
            if (!sync.Pack(ref buffer)) { return false; }
            return (roomRPCRequest.Pack(ref buffer));
        }

        /// <summary>
        /// The header's result is ignored, because SyncCommandParameter.Unpack always returns true;
        /// success depends only on the inner request.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            sync.Unpack(ref buffer);
            return (roomRPCRequest.Unpack(ref buffer));
        }

        /// <summary>
        /// Disposes the inner request, which leaves this wrapper unusable as well.
        /// </summary>
        public void Dispose()
        {
            roomRPCRequest.Dispose();
            GC.SuppressFinalize(this);
        }
    }
    #endregion

    #region RoomRPCResultRequest
    /// <summary>
    /// Same body as RoomRPCRequest without the target lists: ownerID, ID, methodName, data, option.
    /// </summary>
    public class RoomRPCResultRequest
    {
        public uint ownerID, ID;
        public Text methodName = new Text();
        public BinaryData data = new BinaryData();
        public BinaryData option = new BinaryData();

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt32(ownerID)) { return false; }
            if (!buffer.WriteUInt32(ID)) { return false; }
            if (!methodName.Pack(ref buffer)) { return false; }
            if (!data.Pack(ref buffer)) { return false; }
            if (!option.Pack(ref buffer)) { return false; }
            return true;
        }

        public bool Unpack(ref Buffer buffer)
        {
            ownerID = buffer.ReadUInt32();
            ID = buffer.ReadUInt32();
            if (!methodName.Unpack(ref buffer)) { return false; }
            if (!data.Unpack(ref buffer)) { return false; }
            if (!option.Unpack(ref buffer)) { return false; }
            return true;
        }
    }
    #endregion

    #region RoomSyncRPCResultRequest
    /// <summary>
    /// Result-side counterpart of RoomSyncRPCRequest: the sync header is followed by an RPC result.
    /// </summary>
    public class RoomSyncRPCResultRequest
    {
        public SyncCommandParameter sync;
        public RoomRPCResultRequest roomRPCResultRequest;

        public RoomSyncRPCResultRequest() : base()
        {
            sync = new SyncCommandParameter();
            roomRPCResultRequest = new RoomRPCResultRequest();
        }

        public bool Pack(ref Buffer buffer)
        {
            if (!sync.Pack(ref buffer))
            {
                return false;
            }
            return roomRPCResultRequest.Pack(ref buffer);
        }

        public bool Unpack(ref Buffer buffer)
        {
            sync.Unpack(ref buffer);
            return (roomRPCResultRequest.Unpack(ref buffer));
        }

        /// <summary>
        /// Releases nothing: the nested objects are kept and only finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
    #endregion

    #region RoomListRequest
    /// <summary>
    /// The room list is sent as an int32 count followed by each SummryRoomParameter's own block.
    /// </summary>
    public class RoomListRequest
    {
        public SummryRoomParameter[] roomList = { };
        public int roomListLength;

        /// <summary>
        /// Every index below roomListLength must hold a non-null element, or Pack throws.
        /// </summary>
        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteInt32(roomListLength))
            {
                return (false);
            }
            for (int i = 0; i < roomListLength; ++i)
            {
                if (!roomList[i].Pack(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Elements left from an earlier Unpack are reused and overwritten in place, and only null
        /// slots are newly built. A negative count skips both the resize and the loop and reads
        /// nothing more.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            roomListLength = buffer.ReadInt32();
            if (roomListLength > roomList.Length)
            {
                Array.Resize(ref roomList, roomListLength);
            }
            for (int i = 0; i < roomListLength; ++i)
            {
                if (roomList[i] == null)
                {
                    roomList[i] = new SummryRoomParameter();
                }
                if (!roomList[i].Unpack(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
    }
    #endregion

    #region CreateRoomRequest
    /// <summary>
    /// Public fields and [Serializable] let Unity's JsonUtility turn this into the JSON text that
    /// CreateRoomRequest sends.
    /// </summary>
    [Serializable]
    public class CreateRoomRequestParameter
    {
        public int sceneId;
        public List<uint> operatorablePlayerList = new List<uint>();
        public List<uint> entryPossibleList = new List<uint>();
    }

    public class CreateRoomRequest
    {
        public ulong roomId;
        public ushort roomSafetyTime;
        public Text parameterJson = new Text();
        public CreateRoomRequestParameter parameter = new CreateRoomRequestParameter();

        /// <summary>
        /// Layout: uint64 roomId, uint16 roomSafetyTime, then the parameter as JSON text.
        /// </summary>
        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt64(roomId)) { return false; }
            if (!buffer.WriteUInt16(roomSafetyTime)) { return false; }
            // Rebuilt from parameter on every Pack, so edits to parameterJson.text before packing
            // are overwritten.
            parameterJson.text = UnityEngine.JsonUtility.ToJson(parameter);
            if (!parameterJson.Pack(ref buffer)) { return false; }
            return true;
        }
    }
    #endregion

    #region DeleteRoomRequest
    /// <summary>
    /// Room ids are sent as an int32 count followed by that many uint64 values.
    /// </summary>
    public class DeleteRoomRequest
    {
        public ulong[] roomIds = { };
        public int roomIdsLength;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteInt32(roomIdsLength)) { return false; }
            for (uint i = 0; i < roomIdsLength; ++i)
            {
                if (!buffer.WriteUInt64(roomIds[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// roomIds grows only when the count exceeds it, so entries past roomIdsLength can be left
        /// from an earlier message.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            roomIdsLength = buffer.ReadInt32();
            if (roomIdsLength > roomIds.Length)
            {
                Array.Resize(ref roomIds, roomIdsLength);
            }
            for (uint i = 0; i < roomIdsLength; ++i)
            {
                roomIds[i] = buffer.ReadUInt64();
            }
            return true;
        }

    }
    #endregion

    #region DeleteRoomResponse
    /// <summary>
    /// Same list layout as DeleteRoomRequest, preceded by an int16 result code.
    /// </summary>
    public class DeleteRoomResponse
    {
        public short result;
        public ulong[] roomIds = { };
        public int roomIdsLength;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteInt16(result)) { return false; }
            if (!buffer.WriteInt32(roomIdsLength)) { return false; }
            for (uint i = 0; i < roomIdsLength; ++i)
            {
                if (!buffer.WriteUInt64(roomIds[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// The result is read first to mirror Pack; a negative count reads no ids and leaves the
        /// array unchanged.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            result = buffer.ReadInt16();
            roomIdsLength = buffer.ReadInt32();
            if (roomIdsLength > roomIds.Length)
            {
                Array.Resize(ref roomIds, roomIdsLength);
            }
            for (uint i = 0; i < roomIdsLength; ++i)
            {
                roomIds[i] = buffer.ReadUInt64();
            }
            return true;
        }

    }
    #endregion

    #region JoinRoomRequest
    /// <summary>
    /// Layout: uint64 roomId, uint32 playerId, then the player parameter block.
    /// </summary>
    public class JoinRoomRequest
    {
        public ulong roomId;
        public uint playerId;
        public PlayerParameter playerParameter = new PlayerParameter();

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt64(roomId)) { return false; }
            if (!buffer.WriteUInt32(playerId)) { return false; }
            if (!playerParameter.Pack(ref buffer)) { return false; }
            return true;
        }

        public bool Unpack(ref Buffer buffer)
        {
            roomId = buffer.ReadUInt64();
            playerId = buffer.ReadUInt32();
            if (!playerParameter.Unpack(ref buffer)) { return false; }
            return true;
        }
    }
    #endregion

    #region JoinRoomResultRequest
    /// <summary>
    /// Carries the whole room state for a joining player. Five counted lists follow the room
    /// parameters, the player parameters and joinTime, and each count is kept in its own field
    /// rather than taken from the array length.
    /// </summary>
    public class JoinRoomResultRequest
    {
        public RoomParameter roomParameter = new RoomParameter();
        public PlayerParameter playerParameter = new PlayerParameter();
        public ulong joinTime;
        public SummaryPlayerParameter[] otherPlayerList = { };
        public int otherPlayerListLength;
        public RoomRPCResultRequest[] bufferedRPCList = { };
        public int bufferedRPCListLength;
        public RoomRPCResultRequest[] bufferedOperatableRPCList = { };
        public int bufferedOperatableRPCListLength;
        public RoomSyncRPCResultRequest[] bufferedSyncRPCList = { };
        public int bufferedSyncRPCListLength;
        public PlayerPrefabParameter[] prefabParameters = { };
        public int prefabParameterLength;

        /// <summary>
        /// Section order: room, player, joinTime, other players, buffered RPCs, buffered operatable
        /// RPCs, buffered sync RPCs, prefab parameters. Each list is an int32 count followed by its
        /// elements, and each count must not exceed its array length.
        /// </summary>
        public bool Pack(ref Buffer buffer)
        {
            if (!roomParameter.Pack(ref buffer)) { return false; }
            if (!playerParameter.Pack(ref buffer)) { return false; }
            if (!buffer.WriteUInt64(joinTime)) { return false; }
            if (!buffer.WriteInt32(otherPlayerListLength)) { return false; }
            for (int i = 0; i < otherPlayerListLength; ++i)
            {
                if (!otherPlayerList[i].Pack(ref buffer)) { return false; }
            }
            if (!buffer.WriteInt32(bufferedRPCListLength)) { return false; }
            for (int i = 0; i < bufferedRPCListLength; ++i)
            {
                if (!bufferedRPCList[i].Pack(ref buffer)) { return false; }
            }
            if (!buffer.WriteInt32(bufferedOperatableRPCListLength)) { return false; }
            for (int i = 0; i < bufferedOperatableRPCListLength; ++i)
            {
                if (!bufferedOperatableRPCList[i].Pack(ref buffer)) { return false; }
            }
            if (!buffer.WriteInt32(bufferedSyncRPCListLength)) { return false; }
            for (int i = 0; i < bufferedSyncRPCListLength; ++i)
            {
                if (!bufferedSyncRPCList[i].Pack(ref buffer)) { return false; }
            }
            if (!buffer.WriteInt32(prefabParameterLength)) { return false; }
            for (int i = 0; i < prefabParameterLength; ++i)
            {
                if (!prefabParameters[i].Pack(ref buffer)) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Each list is read in the same order Pack wrote it. The first failed nested Unpack stops
        /// the read and returns false, so later lists keep their earlier contents and counts.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            if (!roomParameter.Unpack(ref buffer)) { return false; }
            if (!playerParameter.Unpack(ref buffer)) { return false; }
            joinTime = buffer.ReadUInt64();
            otherPlayerListLength = buffer.ReadInt32();
            if (otherPlayerListLength > otherPlayerList.Length)
            {
                Array.Resize(ref otherPlayerList, otherPlayerListLength);
            }
            for (int i = 0; i < otherPlayerListLength; ++i)
            {
                // Slots added by Array.Resize are null, so they are built here before use, while
                // slots that already hold objects are reused.
                if (otherPlayerList[i] == null)
                {
                    otherPlayerList[i] = new SummaryPlayerParameter();
                }
                if (!otherPlayerList[i].Unpack(ref buffer)) { return false; }
            }
            bufferedRPCListLength = buffer.ReadInt32();
            if (bufferedRPCListLength > bufferedRPCList.Length)
            {
                Array.Resize(ref bufferedRPCList, bufferedRPCListLength);
            }
            for (int i = 0; i < bufferedRPCListLength; ++i)
            {
                if (bufferedRPCList[i] == null)
                {
                    bufferedRPCList[i] = new RoomRPCResultRequest();
                }
                if (!bufferedRPCList[i].Unpack(ref buffer)) { return false; }
            }

            bufferedOperatableRPCListLength = buffer.ReadInt32();
            if (bufferedOperatableRPCListLength > bufferedOperatableRPCList.Length)
            {
                Array.Resize(ref bufferedOperatableRPCList, bufferedOperatableRPCListLength);
            }
            for (int i = 0; i < bufferedOperatableRPCListLength; ++i)
            {
                if (bufferedOperatableRPCList[i] == null)
                {
                    bufferedOperatableRPCList[i] = new RoomRPCResultRequest();
                }
                if (!bufferedOperatableRPCList[i].Unpack(ref buffer)) { return false; }
            }
            bufferedSyncRPCListLength = buffer.ReadInt32();
            if (bufferedSyncRPCListLength > bufferedSyncRPCList.Length)
            {
                Array.Resize(ref bufferedSyncRPCList, bufferedSyncRPCListLength);
            }
            for (int i = 0; i < bufferedSyncRPCListLength; ++i)
            {
                if (bufferedSyncRPCList[i] == null)
                {
                    bufferedSyncRPCList[i] = new RoomSyncRPCResultRequest();
                }
                if (!bufferedSyncRPCList[i].Unpack(ref buffer)) { return false; }
            }
            prefabParameterLength = buffer.ReadInt32();
            if (prefabParameterLength > prefabParameters.Length)
            {
                Array.Resize(ref prefabParameters, prefabParameterLength);
            }
            for (int i = 0; i < prefabParameterLength; ++i)
            {
                if (prefabParameters[i] == null)
                {
                    prefabParameters[i] = new PlayerPrefabParameter();
                }
                if (!prefabParameters[i].Unpack(ref buffer)) { return false; }
            }
            return true;
        }
    }
    #endregion
    #region UpdatePlayerParameterRequest

    /// <summary>
    /// A player's changed parameters are sent as an int32 count followed by KeyValue entries.
    /// </summary>
    public class UpdatePlayerParameterRequest
    {
        public KeyValue[] playerParameter = { };
        public int playerParameterLength;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteInt32(playerParameterLength)) { return false; }
            for (int i = 0; i < playerParameterLength; ++i)
            {
                if (!playerParameter[i].Pack(ref buffer)) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Array.Resize copies the existing KeyValue objects, so they are reused and only the new
        /// slots get new objects.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            playerParameterLength = buffer.ReadInt32();
            if (playerParameterLength > playerParameter.Length)
            {
                Array.Resize(ref playerParameter, playerParameterLength);
            }
            for (int i = 0; i < playerParameterLength; ++i)
            {
                if (playerParameter[i] == null)
                {
                    playerParameter[i] = new KeyValue();
                }
                if (!playerParameter[i].Unpack(ref buffer)) { return false; }
            }
            return true;
        }
    }
    #endregion
    #region UpdateRoomParameterRequest
    /// <summary>
    /// A room's changed parameters use the same count-then-KeyValue layout as the player update.
    /// </summary>
    public class UpdateRoomParameterRequest
    {
        public KeyValue[] roomParameters = { };
        public int roomParametersLength;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteInt32(roomParametersLength)) { return false; }
            for (int i = 0; i < roomParametersLength; ++i)
            {
                if (!roomParameters[i].Pack(ref buffer)) { return false; }
            }
            return true;
        }

        public bool Unpack(ref Buffer buffer)
        {
            roomParametersLength = buffer.ReadInt32();
            if (roomParametersLength > roomParameters.Length)
            {
                // Growing allocates a new array and drops the old one, so every slot up to the
                // count gets a new KeyValue. Unlike the Array.Resize paths elsewhere, earlier
                // objects are not reused.
                roomParameters = new KeyValue[roomParametersLength];
            }
            for (int i = 0; i < roomParametersLength; ++i)
            {
                if (roomParameters[i] == null)
                {
                    roomParameters[i] = new KeyValue();
                }
                if (!roomParameters[i].Unpack(ref buffer)) { return false; }
            }
            return true;
        }
    }
    #endregion
    #region KickByPlayerIdsRequest
    /// <summary>
    /// Layout: uint64 roomId, uint32 kickPlayer, then the player ids as an int32 count followed by
    /// uint32 values.
    /// </summary>
    public class KickByPlayerIdsRequest
    {
        public ulong roomId;
        public uint kickPlayer;
        public uint[] playerIds = { };
        public int playerIds_len;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt64(roomId)) { return false; }
            if (!buffer.WriteUInt32(kickPlayer)) { return false; }
            if (!buffer.WriteInt32(playerIds_len)) { return false; }
            for (uint i = 0; i < playerIds_len; ++i)
            {
                if (!buffer.WriteUInt32(playerIds[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// playerIds keeps its larger length when a shorter list arrives; read only up to
        /// playerIds_len.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            roomId = buffer.ReadUInt64();
            kickPlayer = buffer.ReadUInt32();
            playerIds_len = buffer.ReadInt32();
            if (playerIds_len > playerIds.Length)
            {
                Array.Resize(ref playerIds, playerIds_len);
            }
            for (uint i = 0; i < playerIds_len; ++i)
            {
                playerIds[i] = buffer.ReadUInt32();
            }
            return true;
        }

    }
    #endregion
    #region KickByTypeRequest
    /// <summary>
    /// type starts at -1, so a request packed without setting it sends -1.
    /// </summary>
    public class KickByTypeRequest
    {
        public uint kickPlayer;
        public int type = -1;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt32(kickPlayer)) { return false; }
            if (!buffer.WriteInt32(type)) { return false; }
            return true;
        }

        public bool Unpack(ref Buffer buffer)
        {
            kickPlayer = buffer.ReadUInt32();
            type = buffer.ReadInt32();
            return true;
        }
    }
    #endregion
    #region KickResponse
    /// <summary>
    /// Layout: int16 result code, then the player ids as an int32 count followed by uint32 values.
    /// </summary>
    public class KickResponse
    {
        public short result;
        public uint[] playerIds = { };
        public int playerIdsLength;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteInt16(result)) { return false; }
            if (!buffer.WriteInt32(playerIdsLength)) { return false; }
            for (uint i = 0; i < playerIdsLength; ++i)
            {
                if (!buffer.WriteUInt32(playerIds[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Ids beyond playerIdsLength can be left from an earlier message because the array never
        /// shrinks.
        /// </summary>
        public bool Unpack(ref Buffer buffer)
        {
            result = buffer.ReadInt16();
            playerIdsLength = buffer.ReadInt32();
            if (playerIdsLength > playerIds.Length)
            {
                Array.Resize(ref playerIds, playerIdsLength);
            }
            for (uint i = 0; i < playerIdsLength; ++i)
            {
                playerIds[i] = buffer.ReadUInt32();
            }
            return true;
        }
    }
    #endregion

    /// <summary>
    /// A bool result followed by the PrefabPrameter block; the block is written and read whatever
    /// result holds.
    /// </summary>
    public class PrefabParameterResponse
    {
        public bool result;
        public PrefabPrameter parameter = new PrefabPrameter();

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteBool(result)) { return false; }
            if (!parameter.Pack(ref buffer)) { return false; }
            return true;
        }

        public bool Unpack(ref Buffer buffer)
        {

            result = buffer.ReadBool();
            if (!parameter.Unpack(ref buffer)) { return false; }
            return true;
        }
    }

    #region EndRecordingRequest
    /// <summary>
    /// Carries only a file name as Text; both directions simply return the Text block's own result.
    /// </summary>
    public class EndRecordingRequest
    {
        public Text filename = new Text();

        public bool Pack(ref Buffer buffer)
        {
            if (!filename.Pack(ref buffer))
            {
                return false;
            }
            return true;
        }

        public bool Unpack(ref Buffer buffer)
        {
            if (!filename.Unpack(ref buffer))
            {
                return false;
            }
            return true;
        }
    }
    #endregion
}

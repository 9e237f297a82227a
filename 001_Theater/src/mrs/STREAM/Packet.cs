/*
 * Wire-level definitions shared with MRS: a connection target, numeric payload-type IDs for client
 * messages, recording results, and one-byte type tags for serialized values. Enum values are
 * protocol numbers, so reordering or inserting members changes what goes on the wire.
 */
using System;

namespace mrs.STREAM
{
    /// <summary>
    /// Everything a connect call needs: host, port, connection type and timeout in milliseconds.
    /// </summary>
    public struct AddressInfo
    {
        public string address;
        public ushort port;
        public Mrs.MrsConnectionType type;
        public uint timeoutMsec;
    }

    /// <summary>
    /// MRS 에서 정의 한 payload type 값과 1:1 매칭
    /// </summary>
    public enum MrsPayloadType : UInt16
    {
        MRS_CLIENT_PAYLOAD_TYPE_BEGIN,

        MRS_CLIENT_PAYLOAD_CREATE_ROOM,
        MRS_CLIENT_PAYLOAD_CREATE_SAFETY_ROOM,

        MRS_CLIENT_PAYLOAD_DELETE_ROOM,
        MRS_CLIENT_PAYLOAD_DELETE_ROOM_RESPONSE,

        MRS_CLIENT_PAYLOAD_JOIN_ROOM,
        MRS_CLIENT_PAYLOAD_JOIN_SAFETY_ROOM,

        /// <summary>
        /// The explicit 7 equals the implicit count so far: BEGIN is 0, and the six members before
        /// it take 1 through 6. Later members continue implicitly, so RPC is 10 and END_STREAMING
        /// is 28.
        /// </summary>
        MRS_CLIENT_PAYLOAD_GET_ROOM_BEGIN = 7,
        MRS_CLIENT_PAYLOAD_GET_ROOM_DATA,
        MRS_CLIENT_PAYLOAD_GET_ROOM_END,

        MRS_CLIENT_PAYLOAD_RPC,
        MRS_CLIENT_PAYLOAD_OPERATABLE_RPC,
        MRS_CLIENT_PAYLOAD_SYNC_RPC,

        MRS_CLIENT_PAYLOAD_INSTANTIATE,
        MRS_CLIENT_PAYLOAD_DESTROY,

        /// <summary>
        /// player room parameter
        /// </summary>
        MRS_CLIENT_PAYLOAD_SET_PLAYER_PARAMETER,

        /// <summary>
        /// room room parameter
        /// </summary>
        MRS_CLIENT_PAYLOAD_SET_ROOM_PARAMETER,
        MRS_CLIENT_PAYLOAD_CLEAR_ROOM_PARAMETER,

        MRS_CLIENT_PAYLOAD_VOICE_CHAT_DATA,

        /// <summary>
        /// player kick
        /// </summary>
        MRS_CLIENT_PAYLOAD_KICK_BY_PLAYER_IDS,
        MRS_CLIENT_PAYLOAD_KICK_BY_TYPE,
        MRS_CLIENT_PAYLOAD_KICK_RESPONSE,

        MRS_CLIENT_PAYLOAD_JOIN_SESSION_ROOM_PLAYER,
        MRS_CLIENT_PAYLOAD_LEAVE_SESSION_ROOM_PLAYER,

        MRS_CLIENT_PAYLOAD_HEALTH_CHECK,

        /// <summary>
        /// recording
        /// </summary>
        MRS_CLIENT_PAYLOAD_START_RECORDING,
        MRS_CLIENT_PAYLOAD_END_RECORDING,

        /// <summary>
        /// streaming
        /// </summary>
        MRS_CLIENT_PAYLOAD_START_STREAMING,
        MRS_CLIENT_PAYLOAD_END_STREAMING,

        /// <summary>
        /// Pinned to 47, leaving 29 through 46 unassigned. Adding members after END_STREAMING uses
        /// those values.
        /// </summary>
        MRS_CLIENT_PAYLOAD_TYPE_END = 47,
    }

    /// <summary>
    /// Implicit values 0 through 3, with success as 0.
    /// </summary>
    public enum RecordingResult
    {
        MRS_RECORDING_RESULT_SUCCESS,
        MRS_RECORDING_RESULT_FAILURE,
        MRS_RECORDING_RESULT_ALREADY_START,
        MRS_RECORDING_RESULT_NOT_START,
    }

    public enum UNIONTYPE
    {
        UNIONTYPE_NULL = 0x00,

        //math structure
        UNIONTYPE_VECTOR2 = 0x70,
        UNIONTYPE_VECTOR3,
        UNIONTYPE_VECTOR4,
        UNIONTYPE_QUATERNION,

        //game structure
        UNIONTYPE_NORMEREL_PLAYER,
        
        //primitive type
        UNIONTYPE_BOOL = 0x81,
        UNIONTYPE_INT8,
        UNIONTYPE_CHAR,
        UNIONTYPE_INT16,
        UNIONTYPE_INT32,
        UNIONTYPE_INT64,
        UNIONTYPE_UINT8,
        UNIONTYPE_UINT16,
        UNIONTYPE_UINT32,
        UNIONTYPE_UINT64,
        UNIONTYPE_FLOAT,
        UNIONTYPE_DOUBLE,

        UNIONTYPE_STRING = 0x8d,


        //array type
        UNIONTYPE_ARRAY_VECTOR2 = 0xAC,
        UNIONTYPE_ARRAY_VECTOR3,
        UNIONTYPE_ARRAY_VECTOR4,
        UNIONTYPE_ARRAY_QUATERNION,

        UNIONTYPE_ARRAY_NORMEREL_PLAYER,

        /// <summary>
        /// Array tags for scalars are the scalar tag plus 0x40. BOOL 0x81 becomes 0xc1, and STRING
        /// 0x8d becomes 0xcd. Arrays of math structures start at 0xAC, so ARRAY_NORMEREL_PLAYER is
        /// 0xB0.
        /// </summary>
        UNIONTYPE_ARRAY_OBJECT = 0xc0,
        UNIONTYPE_ARRAY_BOOL,
        UNIONTYPE_ARRAY_INT8,
        UNIONTYPE_ARRAY_CHAR,
        UNIONTYPE_ARRAY_INT16,
        UNIONTYPE_ARRAY_INT32,
        UNIONTYPE_ARRAY_INT64,
        UNIONTYPE_ARRAY_UINT8,
        UNIONTYPE_ARRAY_UINT16,
        UNIONTYPE_ARRAY_UINT32,
        UNIONTYPE_ARRAY_UINT64,
        UNIONTYPE_ARRAY_FLOAT,
        UNIONTYPE_ARRAY_DOUBLE,

        UNIONTYPE_ARRAY_STRING = 0xcd,

        UNIONTYPE_HASH = 0xe0,
        UNIONTYPE_HASH_TABLE,

        UNIONTYPE_OBJECT = 0xff,
    };
}

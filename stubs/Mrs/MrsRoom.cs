// Stands in for the room extension's constants of the native record library "Mrs": room actions
// (sent as record payload types), room events, results and the version key.
public static class MrsRoom
{
    public const string MRS_ROOM_VERSION_KEY = "mrs_room";

    /// <summary>Payload types of the room requests; they match the room server's payload types.</summary>
    public enum MrsRoomAction : ushort
    {
        CREATE_ROOM = 1, DELETE_ROOM = 3, JOIN_ROOM = 5, RPC = 10, OPERATABLE_RPC = 11, SYNC_RPC = 12,
        INSTANTIATE = 13, DESTROY = 14, SET_PLAYER_PARAMETER = 15, SET_ROOM_PARAMETER = 16, VOICE_DATA = 18,
        SAFETY_CLOSE_ROOM = 19, KICK_ROOM = 20, HELTH_CHECK = 24,
    }

    public enum MrsRoomEvent : ushort
    {
        CREATE_ROOM, CREATE_ROOM_ERROR, JOIN_ROOM, JOIN_ROOM_ERROR, JOIN_ROOM_OTHER_PLAYER,
        LEAVE_ROOM, LEAVE_ROOM_ERROR, LEAVE_ROOM_OTHER_PLAYER, SET_OWNER_PLAYER, SET_OWNER_PLAYER_ERROR,
        KICK_ROOM, KICK_ROOM_ERROR, KICK_ROOM_OTHER_PLAYER, SAFETY_CLOSE_ROOM, SAFETY_CLOSE_ROOM_ERROR,
        BROADCAST_ERROR, OTHERCAST_ERROR, UNICAST_ERROR, MULTICAST_ERROR, OWNERCAST_ERROR,
        GET_ROOMS_BEGIN, GET_ROOMS, GET_ROOMS_END,
    }

    /// <summary>The failures carry the numbers of Theater.RoomErrorCode.</summary>
    public enum MrsRoomResult
    {
        MRS_ROOM_RESULT_SUCCESS = 0,
        MRS_ROOM_SUCCESS = 0,
        MRS_ROOM_RESULT_FAILURE = -1,
        MRS_ROOM_RESULT_CANNOT_CREATE_ROOM = -100,
        MRS_ROOM_RESULT_ROOM_NOT_FOUND = -99,
        MRS_ROOM_RESULT_PLAYER_ALREADY_JOINED = -98,
        MRS_ROOM_RESULT_PLAYER_UNJOINED = -97,
    }
}

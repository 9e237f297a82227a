// Stands in for the room client extension of the native record library "Mrs": it sends leave and
// kick requests and parses the room records the room server sends, handing them to the room
// event and room read-record callbacks. Wire layout (little-endian) of the records it parses:
// ROOM_EVENT:  u64 room, u32 owner, u16 n, u32[n] players, u16 event, u32 player, i32 result, data
// ROOM_RECORD: u64 room, u32 owner, u16 n, u32[n] players, u32 writer, u16 options, u16 type, payload
using System;
using System.Buffers.Binary;

public static class MrsRoomClient
{
    public const ushort ROOM_EVENT = 0xFFE0, ROOM_RECORD = 0xFFE1, ROOM_LEAVE = 0xFFE2, ROOM_KICK = 0xFFE3;

    public delegate void MrsRoomClientEventCallback(IntPtr connection, IntPtr connection_data, ushort options, ulong room_id, uint owner_player_id,
        IntPtr joined_player_ids, ushort joined_player_ids_len, MrsRoom.MrsRoomEvent evt, uint player_id, MrsRoom.MrsRoomResult result,
        IntPtr data, uint data_len, string err_msg);
    public delegate void MrsRoomClientReadRecordCallback(IntPtr connection, IntPtr connection_data, ulong room_id, uint owner_player_id,
        IntPtr joined_player_ids, ushort joined_player_ids_len, uint write_player_id, uint seqnum, ushort options, ushort payload_type,
        IntPtr payload, uint payload_len);

    static MrsRoomClientEventCallback s_onEvent;
    static MrsRoomClientReadRecordCallback s_onRecord;

    public static bool mrs_room_client_initialize() { return true; }

    public static void mrs_room_client_finalize()
    {
        s_onEvent = null;
        s_onRecord = null;
    }

    public static void mrs_room_client_set_event_callback(MrsRoomClientEventCallback callback) { s_onEvent = callback; }
    public static void mrs_room_client_set_read_record_callback(MrsRoomClientReadRecordCallback callback) { s_onRecord = callback; }

    public static bool mrs_room_client_leave(IntPtr connection, IntPtr data, uint data_len, ushort options)
    {
        return Send(connection, ROOM_LEAVE, new byte[0], data, data_len, options);
    }

    public static bool mrs_room_client_kick(IntPtr connection, ulong room_id, uint player_id, IntPtr data, uint data_len, ushort options)
    {
        var head = new byte[12];
        BinaryPrimitives.WriteUInt64LittleEndian(head, room_id);
        BinaryPrimitives.WriteUInt32LittleEndian(head.AsSpan(8), player_id);
        return Send(connection, ROOM_KICK, head, data, data_len, options);
    }

    static bool Send(IntPtr connection, ushort type, byte[] head, IntPtr data, uint data_len, ushort options)
    {
        var payload = new byte[head.Length + (data == IntPtr.Zero ? 0 : data_len)];
        head.CopyTo(payload, 0);
        if (payload.Length > head.Length) System.Runtime.InteropServices.Marshal.Copy(data, payload, head.Length, (int)data_len);
        return Mrs.mrs_write_record(connection, options, type, payload, (uint)payload.Length);
    }

    /// <summary>Returns true when the record belongs to the room protocol; it has then gone to the room callbacks.</summary>
    public static unsafe bool mrs_room_client_parse_record(IntPtr connection, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr payload, uint payload_len)
    {
        if (payload_type != ROOM_EVENT && payload_type != ROOM_RECORD) return false;
        var p = new ReadOnlySpan<byte>((void*)payload, (int)payload_len);
        if (p.Length < 14) return true;
        ulong room = BinaryPrimitives.ReadUInt64LittleEndian(p);
        uint owner = BinaryPrimitives.ReadUInt32LittleEndian(p.Slice(8));
        ushort n = BinaryPrimitives.ReadUInt16LittleEndian(p.Slice(12));
        int at = 14 + 4 * n;
        IntPtr ids = payload + 14;
        if (payload_type == ROOM_EVENT)
        {
            if (p.Length < at + 10) return true;
            var evt = (MrsRoom.MrsRoomEvent)BinaryPrimitives.ReadUInt16LittleEndian(p.Slice(at));
            uint player = BinaryPrimitives.ReadUInt32LittleEndian(p.Slice(at + 2));
            var result = (MrsRoom.MrsRoomResult)BinaryPrimitives.ReadInt32LittleEndian(p.Slice(at + 6));
            at += 10;
            s_onEvent?.Invoke(connection, connection_data, options, room, owner, ids, n, evt, player, result, payload + at, (uint)(p.Length - at), null);
        }
        else
        {
            if (p.Length < at + 8) return true;
            uint writer = BinaryPrimitives.ReadUInt32LittleEndian(p.Slice(at));
            ushort innerOptions = BinaryPrimitives.ReadUInt16LittleEndian(p.Slice(at + 4));
            ushort innerType = BinaryPrimitives.ReadUInt16LittleEndian(p.Slice(at + 6));
            at += 8;
            s_onRecord?.Invoke(connection, connection_data, room, owner, ids, n, writer, seqnum, innerOptions, innerType, payload + at, (uint)(p.Length - at));
        }
        return true;
    }
}

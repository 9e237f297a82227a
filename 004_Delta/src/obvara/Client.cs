/*
 * Encodes outgoing and decodes incoming binary records for a voice chat protocol carried over Mrs
 * connections. readRecordCallback is handed to native code as the record callback. It copies each
 * record into a managed array, reads the fields for its payload type in order with bounds checks,
 * and passes them to ClientReceiver. Each send_ method writes its arguments into a buffer sized by
 * a Defs constant and hands the used part to the shared write_func delegate, returning the number
 * of bytes encoded or 0 on failure. The classes after Client hold the same field sets as these
 * records in object form.
 */
using System;
using AOT;
using System.Runtime.InteropServices;

namespace obvara
{
    public class Client
    {
        // 受信コールバック登録関数
        [MonoPInvokeCallback(typeof(Mrs.MrsReadRecordCallback))]
        public static void readRecordCallback(System.IntPtr _connection, System.IntPtr _connection_data, uint _seqnum, ushort _options, ushort _payload_type, System.IntPtr __payload,
            uint _payload_len)
        {
            // Allocated before the null check, so a zero pointer leaves a zero-filled array of the
            // stated length that is still parsed.
            byte[] _payload = new byte[_payload_len];
            
            if (__payload != System.IntPtr.Zero)
            {
                // The managed copy lets the parsers below index bytes without touching native
                // memory again.
                Marshal.Copy(__payload, _payload, 0, (int)_payload_len);
            }

            // Each case keeps its own idx cursor and returns as soon as a field would read past
            // _payload_len. Truncated records never reach ClientReceiver.
            switch (_payload_type)
            {
                // Layout: u8 type at 0, u32 seqnum at 1, u32 byte count at 5, then that many bytes
                // from offset 9. For example, a count of 3 needs at least 12 bytes.
                case Defs.PAYLOAD_TYPE_MIXED_VOICE:
                    {
                        uint idx = 0;
                        byte type;
                        uint seqnum;
                        byte[] payload;
                        uint payload_size;
                        if (idx + 1 > _payload_len)
                        {
                            return;
                        }
                        type = MrsGen.get_u8(_payload, idx);
                        idx += 1;
                        if (idx + 4 > _payload_len)
                        {
                            return;
                        }
                        seqnum = MrsGen.get_u32(_payload, idx);
                        idx += 4;
                        if (idx + 4 > _payload_len)
                        {
                            return;
                        }
                        // Declared length of the audio bytes that follow the 9-byte header.
                        payload_size = MrsGen.get_u32(_payload, idx);
                        idx += 4;
                        // The count is checked against the bytes left after the header, so a count
                        // larger than the record is rejected before anything is allocated.
                        if (payload_size > _payload_len - idx)
                        {
                            return;
                        }
                        payload = new byte[payload_size];
                        for (uint i = 0; i < payload_size; ++i)
                        {
                            if (idx + 1 > _payload_len)
                            {
                                return;
                            }
                            payload[i] = MrsGen.get_u8(_payload, idx);
                            idx += 1;
                        }
                        ClientReceiver.recv_mixed_voice(_connection, type, seqnum, payload);
                        break;
                    }
                // Layout: result code, then u64 user_id, u8 type and u64 id.
                case Defs.PAYLOAD_TYPE_CHANNEL_RESULT:
                    {
                        uint idx = 0;
                        uint error;
                        ResultCode result = ResultCode.RESULTCODE_FAIL;
                        // A return of 0 drops the record. Any other value is added to idx as the
                        // byte length of the code.
                        if ((error = Defs.get_ResultCode(_payload, idx, ref (result), _payload_len - idx)) == 0)
                        {
                            return;
                        }
                        idx += error;
                        ulong user_id;
                        byte type;
                        ulong id;
                        if (idx + 8 > _payload_len)
                        {
                            return;
                        }
                        user_id = MrsGen.get_u64(_payload, idx);
                        idx += 8;
                        if (idx + 1 > _payload_len)
                        {
                            return;
                        }
                        type = MrsGen.get_u8(_payload, idx);
                        idx += 1;
                        if (idx + 8 > _payload_len)
                        {
                            return;
                        }
                        id = MrsGen.get_u64(_payload, idx);
                        idx += 8;
                        ClientReceiver.recv_channel_result(_connection, result, user_id, type, id);
                        break;
                    }
                // Layout: result code, u64 user_id, u8 mute flag.
                case Defs.PAYLOAD_TYPE_MUTE_RESULT:
                    {
                        uint idx = 0;
                        uint error;
                        ResultCode result = ResultCode.RESULTCODE_FAIL;
                        if ((error = Defs.get_ResultCode(_payload, idx, ref (result), _payload_len - idx)) == 0)
                        {
                            return;
                        }
                        idx += error;
                        ulong user_id;
                        byte mute;

                        if (idx + 8 > _payload_len)
                        {
                            return;
                        }
                        user_id = MrsGen.get_u64(_payload, idx);
                        idx += 8;
                        if (idx + 1 > _payload_len)
                        {
                            return;
                        }
                        mute = MrsGen.get_u8(_payload, idx);
                        idx += 1;
                        ClientReceiver.recv_mute_result(_connection, result, user_id, mute);
                        break;
                    }
                // Layout: result code, u32 role, u8 priority. The matching request carries a user
                // id instead.
                case Defs.PAYLOAD_TYPE_USER_PRIORITY_RESULT:
                    {
                        uint idx = 0;
                        uint error;
                        ResultCode result = ResultCode.RESULTCODE_FAIL;
                        if ((error = Defs.get_ResultCode(_payload, idx, ref (result), _payload_len - idx)) == 0)
                        {
                            return;
                        }
                        idx += error;
                        uint role;
                        byte priority;

                        if (idx + 4 > _payload_len)
                        {
                            return;
                        }
                        role = MrsGen.get_u32(_payload, idx);
                        idx += 4;
                        if (idx + 1 > _payload_len)
                        {
                            return;
                        }
                        priority = MrsGen.get_u8(_payload, idx);
                        idx += 1;
                        ClientReceiver.recv_user_priority_result(_connection, result, role, priority);
                        break;
                    }
                // Layout: result code followed by a 4-byte float radius.
                case Defs.PAYLOAD_TYPE_VOICE_RADIUS_RESULT:
                    {
                        uint idx = 0;
                        uint error;
                        ResultCode result = ResultCode.RESULTCODE_FAIL;
                        if ((error = Defs.get_ResultCode(_payload, idx, ref (result), _payload_len - idx)) == 0)
                        {
                            return;
                        }
                        idx += error;
                        float radius;

                        if (idx + 4 > _payload_len)
                        {
                            return;
                        }
                        radius = MrsGen.get_f32(_payload, idx);
                        idx += 4;
                        ClientReceiver.recv_voice_radius_result(_connection, result, radius);
                        break;
                    }
                default:
                    // Unknown payload types are written to the console and otherwise ignored.
                    System.Console.WriteLine("invalid payload_type:{0:d}", _payload_type);
                    break;
            }
        }

        // 音声送信用関数
        public static MrsGen.WriteRecordDelegate write_func;
        /// <summary>
        /// Encodes x, y and z as floats, then the sequence number, then a u32 byte count, then the
        /// bytes. That is a 20-byte header, so 100 audio bytes make a 120-byte record. write_func
        /// must be assigned before this or any other send_ method is called. Returns the encoded
        /// length, or 0 if the data exceeds VOICE_STREAM_DATA_LIMIT, does not fit
        /// VOICE_STREAM_SIZE, or the write fails.
        /// </summary>
        public static uint send_voice_stream(System.IntPtr conn, ushort options, float x, float y, float z, uint seqnum, byte[] data)
        {
            uint idx = 0;
            // サイズを計算し、要求の大きさより小さい場合には調整
            uint size = Defs.VOICE_STREAM_SIZE;
            // A size of zero still gets a one-byte buffer. The first four-byte bounds check then
            // fails, so the call returns 0.
            if (size == 0)
            {
                size = 1;
            }
            byte[] payload = new byte[size];
            uint payload_size = size;

            // Each field is checked for room before it is written. idx ends as the encoded length,
            // and only that many bytes are sent, not the whole buffer.
            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, x);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, y);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, z);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u32(payload, idx, seqnum);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }
            // Rejected before the count is written, so oversized audio is never partly encoded.
            if (data.Length > Defs.VOICE_STREAM_DATA_LIMIT)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            // The length prefix lets the receiver find where the audio bytes end.
            MrsGen.set_u32(payload, idx, (uint)data.Length);
            idx += 4;
            for (uint i = 0; i < data.Length; ++i)
            {
                if (idx + 1 > payload_size)
                {
                    return 0;
                }
                MrsGen.set_u8(payload, idx, data[i]);
                idx += 1;
            }

            if (idx > payload_size)
            {
                return 0;
            }
            // Only the first idx bytes are counted in the length passed on. A false from
            // write_func becomes 0.
            if (write_func(conn, options, Defs.PAYLOAD_TYPE_VOICE_STREAM, payload, idx)) return idx;
            else return 0;
        }

        // 位置音声送信用関数
        public static uint send_voice_pos_update(System.IntPtr conn, ushort options, float x, float y, float z, float foward_x, float foward_y, float foward_z)
        {
            // Six floats, the position followed by the forward direction, giving a 24-byte record.
            // The caller's options are passed through.
            uint idx = 0;
            uint size = Defs.VOICE_POS_UPDATE_SIZE;
            if (size == 0)
            {
                size = 1;
            }
            byte[] payload = new byte[size];
            uint payload_size = size;

            // ---------- 引数から受取メッセージにメッセージ代入 ---------- //
            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, x);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, y);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, z);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, foward_x);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, foward_y);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, foward_z);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }
            // Returns 24 on success and 0 when the write fails.
            if (write_func(conn, options, Defs.PAYLOAD_TYPE_VOICE_POS_UPDATE, payload, idx)) return idx;
            else return 0;
        }

        // ボイスチャンネル参加用の関数
        public static uint send_join_channel(System.IntPtr conn, ulong user_id, byte type, ulong id)
        {
            // u64 user_id, u8 type and u64 id, which is 17 bytes, always sent with options 0.
            uint idx = 0;
            uint size = Defs.JOIN_CHANNEL_SIZE;
            if (size == 0)
            {
                size = 1;
            }
            byte[] payload = new byte[size];
            uint payload_size = size;

            if (idx + 8 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u64(payload, idx, user_id);
            idx += 8;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 1 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u8(payload, idx, type);
            idx += 1;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 8 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u64(payload, idx, id);
            idx += 8;
            if (idx > payload_size)
            {
                return 0;
            }
            if (write_func(conn, 0, Defs.PAYLOAD_TYPE_JOIN_CHANNEL, payload, idx)) return idx;
            else return 0;
        }

        // ボイスチャンネルから退出するための関数
        public static uint send_leave_channel(System.IntPtr conn)
        {
            // Nothing is encoded and the record is sent with zero length, so the returned count is
            // 0 whether or not the write succeeds.
            uint idx = 0;
            uint size = Defs.LEAVE_CHANNEL_SIZE;
            if (size == 0)
            {
                size = 1;
            }
            // Exists only to give write_func an array; its length of zero means none of its bytes
            // count as payload.
            byte[] payload = new byte[size];

            if (write_func(conn, 0, Defs.PAYLOAD_TYPE_LEAVE_CHANNEL, payload, idx)) return idx;
            else return 0;
        }

        // 全体放送モードを設定する関数
        public static uint send_user_broadcast(System.IntPtr conn, byte broadcast)
        {
            // A single u8 flag, so the record is one byte long.
            uint idx = 0;
            uint size = Defs.USER_BROADCAST_SIZE;
            if (size == 0)
            {
                size = 1;
            }
            byte[] payload = new byte[size];
            uint payload_size = size;

            if (idx + 1 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u8(payload, idx, broadcast);
            idx += 1;
            if (idx > payload_size)
            {
                return 0;
            }
            if (write_func(conn, 0, Defs.PAYLOAD_TYPE_USER_BROADCAST, payload, idx)) return idx;
            else return 0;
        }

        // ミュート状態を設定する関数
        public static uint send_mute_voice(System.IntPtr conn, ulong user_id, byte mute)
        {
            // u64 user_id followed by a u8 mute flag, 9 bytes in total.
            uint idx = 0;
            uint size = Defs.MUTE_VOICE_SIZE;
            if (size == 0)
            {
                size = 1;
            }
            byte[] payload = new byte[size];
            uint payload_size = size;

            if (idx + 8 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u64(payload, idx, user_id);
            idx += 8;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 1 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u8(payload, idx, mute);
            idx += 1;
            if (idx > payload_size)
            {
                return 0;
            }
            if (write_func(conn, 0, Defs.PAYLOAD_TYPE_MUTE_VOICE, payload, idx)) return idx;
            else return 0;
        }

        // 音声のプライオリティを設定する関数
        public static uint send_user_priority(System.IntPtr conn, ulong user_id, byte priority)
        {
            // Same 9-byte layout as send_mute_voice, with the priority where the mute flag would
            // be.
            uint idx = 0;
            uint size = Defs.USER_PRIORITY_SIZE;
            if (size == 0)
            {
                size = 1;
            }
            byte[] payload = new byte[size];
            uint payload_size = size;

            if (idx + 8 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u64(payload, idx, user_id);
            idx += 8;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 1 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u8(payload, idx, priority);
            idx += 1;
            if (idx > payload_size)
            {
                return 0;
            }
            if (write_func(conn, 0, Defs.PAYLOAD_TYPE_USER_PRIORITY, payload, idx)) return idx;
            else return 0;
        }

        // 音声近接距離を設定する関数
        public static uint send_voice_radius(System.IntPtr conn, ulong user_id, float radius)
        {
            // u64 user_id followed by an f32 radius, 12 bytes in total.
            uint idx = 0;
            uint size = Defs.VOICE_RADIUS_SIZE;
            if (size == 0)
            {
                size = 1;
            }
            byte[] payload = new byte[size];
            uint payload_size = size;

            if (idx + 8 > payload_size)
            {
                return 0;
            }
            MrsGen.set_u64(payload, idx, user_id);
            idx += 8;
            if (idx > payload_size)
            {
                return 0;
            }

            if (idx + 4 > payload_size)
            {
                return 0;
            }
            MrsGen.set_f32(payload, idx, radius);
            idx += 4;
            if (idx > payload_size)
            {
                return 0;
            }
            if (write_func(conn, 0, Defs.PAYLOAD_TYPE_VOICE_RADIUS, payload, idx)) return idx;
            else return 0;
        }
    };

    /// <summary>
    /// Fields of one voice stream record, in the order send_voice_stream encodes them.
    /// </summary>
    public class voice_stream_t
    {
        public float x;
        public float y;
        public float z;
        public uint seqnum;
        public byte[] data;

        public voice_stream_t()
        {
            // An empty array rather than null, so data.Length is usable on a default-built object.
            this.data = new byte[0];
        }
        public voice_stream_t(float x, float y, float z, uint seqnum, byte[] data)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.seqnum = seqnum;
            // Copied element by element, so the object does not share the caller's array.
            this.data = new byte[data.Length];
            for (uint i = 0; i < data.Length; ++i)
            {
                this.data[i] = data[i];
            }
        }
    };
    /// <summary>
    /// Position and forward vector in the order send_voice_pos_update encodes them.
    /// </summary>
    public class voice_pos_update_t
    {
        public float x;
        public float y;
        public float z;
        public float foward_x;
        public float foward_y;
        public float foward_z;

        public voice_pos_update_t()
        {
        }
        public voice_pos_update_t(float x, float y, float z, float foward_x, float foward_y, float foward_z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.foward_x = foward_x;
            this.foward_y = foward_y;
            this.foward_z = foward_z;
        }
    };
    /// <summary>
    /// Fields of a mixed-voice record, matching what readRecordCallback passes to
    /// ClientReceiver.recv_mixed_voice.
    /// </summary>
    public class mixed_voice_t
    {
        public byte type;
        public uint seqnum;
        public byte[] data;

        public mixed_voice_t()
        {
            this.data = new byte[0];
        }

        public mixed_voice_t(byte type, uint seqnum, byte[] data)
        {
            this.type = type;
            this.seqnum = seqnum;
            // Copied element by element like voice_stream_t.data, so later changes to the source
            // array do not show here.
            this.data = new byte[data.Length];
            for (uint i = 0; i < data.Length; ++i)
            {
                this.data[i] = data[i];
            }
        }
    };
    /// <summary>
    /// Request fields in the order send_join_channel encodes them.
    /// </summary>
    public class join_channel_t
    {
        public ulong user_id;
        public byte type;
        public ulong id;

        public join_channel_t()
        {
        }
        public join_channel_t(ulong user_id, byte type, ulong id)
        {
            this.user_id = user_id;
            this.type = type;
            this.id = id;
        }
    };
    /// <summary>
    /// Fields of a channel result as readRecordCallback parses them, with the result code first.
    /// </summary>
    public class channel_result_t
    {
        public ResultCode result;
        public ulong user_id;
        public byte type;
        public ulong id;

        public channel_result_t()
        {
        }
        public channel_result_t(ResultCode result, ulong user_id, byte type, ulong id)
        {
            this.result = result;
            this.user_id = user_id;
            this.type = type;
            this.id = id;
        }
    };
    public class user_broadcast_t
    {
        public byte broadcast;

        public user_broadcast_t()
        {
        }
        public user_broadcast_t(byte broadcast)
        {
            this.broadcast = broadcast;
        }
    };
    /// <summary>
    /// Request fields for send_mute_voice.
    /// </summary>
    public class mute_voice_t
    {
        public ulong user_id;
        public byte mute;

        public mute_voice_t()
        {
        }
        public mute_voice_t(ulong user_id, byte mute)
        {
            this.user_id = user_id;
            this.mute = mute;
        }
    };
    /// <summary>
    /// Fields of a mute result as parsed, with the result code first.
    /// </summary>
    public class mute_result_t
    {
        public ResultCode result;
        public ulong user_id;
        public byte mute;

        public mute_result_t()
        {
        }
        public mute_result_t(ResultCode result, ulong user_id, byte mute)
        {
            this.result = result;
            this.user_id = user_id;
            this.mute = mute;
        }
    };
    /// <summary>
    /// Request fields for send_user_priority.
    /// </summary>
    public class user_priority_t
    {
        public ulong user_id;
        public byte priority;

        public user_priority_t()
        {
        }
        public user_priority_t(ulong user_id, byte priority)
        {
            this.user_id = user_id;
            this.priority = priority;
        }
    };
    /// <summary>
    /// Carries a role rather than a user id, following the layout of the result record.
    /// </summary>
    public class user_priority_result_t
    {
        public ResultCode result;
        public uint role;
        public byte priority;

        public user_priority_result_t()
        {
        }
        public user_priority_result_t(ResultCode result, uint role, byte priority)
        {
            this.result = result;
            this.role = role;
            this.priority = priority;
        }
    };
    /// <summary>
    /// Request fields for send_voice_radius.
    /// </summary>
    public class voice_radius_t
    {
        public ulong user_id;
        public float radius;

        public voice_radius_t()
        {
        }
        public voice_radius_t(ulong user_id, float radius)
        {
            this.user_id = user_id;
            this.radius = radius;
        }
    };
    /// <summary>
    /// Result code followed by the radius, as readRecordCallback parses them.
    /// </summary>
    public class voice_radius_result_t
    {
        public ResultCode result;
        public float radius;

        public voice_radius_result_t()
        {
        }
        public voice_radius_result_t(ResultCode result, float radius)
        {
            this.result = result;
            this.radius = radius;
        }
    };
}

using System;
using static MrsGen;

namespace cyvevik
{
    public class Client
    {
        public static SendRecordDelegate send_func;

        /// <summary>
        /// Entry point for every server record. The native payload is copied into a managed array
        /// first so that every field read below is bounds-checked against _payload_len. Any
        /// truncated field makes the method return silently and the handler is never called, so
        /// handlers only ever see fully parsed records.
        /// </summary>
        public static void readRecordCallback(Int64 _connection, byte _options, UInt16 _payload_type, IntPtr __payload, UInt32 _payload_len)
        {
            // The cast to int in the copy below limits a single record to Int32.MaxValue bytes.
            byte[] _payload = new byte[_payload_len];
            // A null payload pointer leaves _payload zero-filled at the declared length instead of
            // throwing; a record with zero length and a null pointer is still parsed and simply
            // fails its first length check.
            if (__payload != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.Copy(__payload, _payload, 0, (int)_payload_len);
            }
            // The payload type numbers here must match the server's numbering; types that the
            // client sends, such as 1 and 3, never arrive here and fall through to default.
            switch (_payload_type)
            {
                case 2:
                    {
                        UInt32 bufp = 0;
                        UInt32 seqnum;
                        UInt64 ts;
                        if (bufp + 4 > _payload_len) return; seqnum = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 8 > _payload_len) return; ts = get_u64(_payload, bufp); bufp += 8; // buf_get for normal ulong
                        ClientReceiver.recv_pong(_connection, seqnum, ts);
                    }
                    break;
                case 4:
                    {
                        UInt32 bufp = 0;
                        UInt32 app_user_int_id;
                        ResultCode result_code = ResultCode.RESULTCODE_OK;
                        UInt32 _ret;
                        if (bufp + 4 > _payload_len) return; app_user_int_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        // Defs.get_ResultCode returns the number of bytes it consumed, or 0 on
                        // failure, in which case the record is dropped without calling the
                        // handler.
                        if ((_ret = (Defs.get_ResultCode(_payload, bufp, ref result_code, _payload_len - bufp))) == 0) return; else bufp += _ret; // buf_get for normal enum ResultCode
                        ClientReceiver.recv_join_result(_connection, app_user_int_id, result_code);
                    }
                    break;
                case 10:
                    {
                        UInt32 bufp = 0;
                        UInt32 app_sender_user_int_id;
                        UInt32 app_receiver_user_int_id;
                        Int16 lbs_hint;
                        UInt16 seqnum;
                        UInt16 seqnum_sub;
                        UInt16 video_width;
                        UInt16 video_height;
                        byte optbits;
                        byte[] payload;
                        if (bufp + 4 > _payload_len) return; app_sender_user_int_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; app_receiver_user_int_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 2 > _payload_len) return; lbs_hint = get_i16(_payload, bufp); bufp += 2; // buf_get for normal short
                        if (bufp + 2 > _payload_len) return; seqnum = get_u16(_payload, bufp); bufp += 2; // buf_get for normal ushort
                        if (bufp + 2 > _payload_len) return; seqnum_sub = get_u16(_payload, bufp); bufp += 2; // buf_get for normal ushort
                        if (bufp + 2 > _payload_len) return; video_width = get_u16(_payload, bufp); bufp += 2; // buf_get for normal ushort
                        if (bufp + 2 > _payload_len) return; video_height = get_u16(_payload, bufp); bufp += 2; // buf_get for normal ushort
                        if (bufp + 1 > _payload_len) return; optbits = get_u8(_payload, bufp); bufp += 1; // buf_get for normal byte
                        UInt32 len;
                        // The length prefix is checked against the bytes left before allocating,
                        // so a corrupt or hostile length can never allocate more than the record
                        // actually holds. Writing it as _payload_len - bufp instead of bufp + len
                        // avoids UInt32 wraparound, since bufp is already known to be at most
                        // _payload_len.
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; payload = new byte[len]; // buf_get for __list vec byte
                        // Each byte is checked again on its own, which is redundant after the
                        // length check above but harmless.
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; payload[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        ClientReceiver.recv_cast(_connection, app_sender_user_int_id, app_receiver_user_int_id, lbs_hint, seqnum, seqnum_sub, video_width, video_height, optbits, payload);
                    }
                    break;
                case 11:
                    {
                        UInt32 bufp = 0;
                        UInt32 app_user_int_id;
                        byte[] app_user_str_id;
                        UInt32 len;
                        UInt32 model_id;
                        byte[] app_data;
                        if (bufp + 4 > _payload_len) return; app_user_int_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        // len is reused across both lists in this record, so it must be read fresh
                        // before each list.
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; app_user_str_id = new byte[len]; // buf_get for __list vec byte
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; app_user_str_id[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        if (bufp + 4 > _payload_len) return; model_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; app_data = new byte[len]; // buf_get for __list vec byte
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; app_data[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        ClientReceiver.recv_user_joined(_connection, app_user_int_id, app_user_str_id, model_id, app_data);
                    }
                    break;
                case 12:
                    {
                        UInt32 bufp = 0;
                        UInt32 app_user_int_id;
                        byte[] app_user_str_id;
                        UInt32 len;
                        UInt32 model_id;
                        if (bufp + 4 > _payload_len) return; app_user_int_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; app_user_str_id = new byte[len]; // buf_get for __list vec byte
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; app_user_str_id[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        if (bufp + 4 > _payload_len) return; model_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        ClientReceiver.recv_user_left(_connection, app_user_int_id, app_user_str_id, model_id);
                    }
                    break;
                case 14:
                    {
                        UInt32 bufp = 0;
                        UInt32 app_user_int_id;
                        byte[] app_user_str_id;
                        UInt32 len;
                        UInt32 model_id;
                        byte[] app_data;
                        if (bufp + 4 > _payload_len) return; app_user_int_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; app_user_str_id = new byte[len]; // buf_get for __list vec byte
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; app_user_str_id[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        if (bufp + 4 > _payload_len) return; model_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; app_data = new byte[len]; // buf_get for __list vec byte
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; app_data[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        ClientReceiver.recv_user_list_entry(_connection, app_user_int_id, app_user_str_id, model_id, app_data);
                    }
                    break;
                case 18:
                    {
                        MicHolder[] ch;
                        UInt32 bufp = 0;
                        UInt32 len;
                        UInt32 _ret;
                        // The count is checked against the remaining bytes before allocating,
                        // which holds only because every MicHolder occupies at least one byte;
                        // each slot is pre-filled with a fresh MicHolder because
                        // Defs.get_MicHolder writes through a ref into an existing instance.
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; ch = new MicHolder[len]; for (int i = 0; i < len; i++) { ch[i] = new MicHolder(); } // buf_get for __list vec custom
                        // A return of 0 from Defs.get_MicHolder means the element did not fit or
                        // was malformed, and the whole record is dropped; otherwise the return
                        // value is the number of bytes consumed and advances bufp.
                        for (UInt32 n = 0; n < len; n++) { if ((_ret = (Defs.get_MicHolder(_payload, bufp, ref ch[(UInt32)n], _payload_len - bufp))) == 0) return; else bufp += _ret; } // buf_get for list end
                        ClientReceiver.recv_mic_holder_list(_connection, ch);
                    }
                    break;
                case 20:
                    {
                        UInt32 bufp = 0;
                        UInt32 api_user_id;
                        UInt32 api_user_id_mic_holder;
                        Int32 x;
                        Int32 y;
                        Int32 z;
                        if (bufp + 4 > _payload_len) return; api_user_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; api_user_id_mic_holder = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; x = get_i32(_payload, bufp); bufp += 4; // buf_get for normal int
                        if (bufp + 4 > _payload_len) return; y = get_i32(_payload, bufp); bufp += 4; // buf_get for normal int
                        if (bufp + 4 > _payload_len) return; z = get_i32(_payload, bufp); bufp += 4; // buf_get for normal int
                        ClientReceiver.recv_position_changed(_connection, api_user_id, api_user_id_mic_holder, x, y, z);
                    }
                    break;
                case 23:
                    {
                        UInt32 bufp = 0;
                        UInt32 len;
                        byte[] app_room_id;
                        UInt32 num_user;
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; app_room_id = new byte[len]; // buf_get for __list vec byte
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; app_room_id[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        if (bufp + 4 > _payload_len) return; num_user = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        ClientReceiver.recv_count_result(_connection, app_room_id, num_user);
                    }
                    break;
                case 28:
                    {
                        UInt32 bufp = 0;
                        UInt32 api_user_id;
                        UInt32 len;
                        byte[] app_data;
                        UInt32 flags;
                        byte[] label;
                        if (bufp + 4 > _payload_len) return; api_user_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; app_data = new byte[len]; // buf_get for __list vec byte
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; app_data[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        if (bufp + 4 > _payload_len) return; flags = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; len = get_u32(_payload, bufp); bufp += 4; if (len > _payload_len - bufp) return; label = new byte[len]; // buf_get for __list vec byte
                        for (UInt32 n = 0; n < len; n++) { if (bufp + 1 > _payload_len) return; label[n] = get_u8(_payload, bufp); bufp += 1; } // buf_get for list end 
                        ClientReceiver.recv_app_data_updated(_connection, api_user_id, app_data, flags, label);
                    }
                    break;
                case 29:
                    {
                        UInt32 bufp = 0;
                        UInt32 nearcast_id;
                        UInt32 nearcast_area;
                        if (bufp + 4 > _payload_len) return; nearcast_id = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        if (bufp + 4 > _payload_len) return; nearcast_area = get_u32(_payload, bufp); bufp += 4; // buf_get for normal uint
                        ClientReceiver.recv_nearcast_circle_change(_connection, nearcast_id, nearcast_area);
                    }
                    break;
                default:
                    {
                        // Unknown types are logged and dropped, so a newer server sending extra
                        // types does not break the client.
                        System.Console.WriteLine("invalid payload_type:{0:d}", _payload_type);
                        break;
                    }
            }
        }
        // client->server: ping
        public static UInt32 send_ping(Int64 conn, UInt32 seqnum, UInt64 ts, UInt32 last_rtt)
        {
            // The buffer size is the exact maximum encoded size: 4 + 8 + 4 = 16 bytes. Every
            // sender returns the number of bytes handed to send_func, or 0 if a field would
            // overflow or send_func reports failure.
            UInt32 _=0, __ = 16; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 4 > bufmax) return 0; set_u32( ____, _, seqnum); _ += 4; // buf_put for normal uint
               // After each field, the cursor is checked again to be within the buffer; this
               // repeats the previous check and never triggers on its own.
               if (_  > bufmax) return 0;
               if (_ + 8 > bufmax) return 0; set_u64( ____, _, ts); _ += 8; // buf_put for normal ulong
               if (_  > bufmax) return 0;
               if (_ + 4 > bufmax) return 0; set_u32( ____, _, last_rtt); _ += 4; // buf_put for normal uint
               if (_  > bufmax) return 0;
               // The first argument after conn is the options byte, always 0 here, and the second
               // is the request's payload type.
               if (send_func(conn, 0, 1,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: join room
        public static UInt32 send_join(Int64 conn, byte[] app_room_id, byte[] app_user_str_id, UInt32 app_user_int_id, byte optbits, byte[] app_data)
        {
            // 849 = (4 + 256) room id + (4 + 64) user string id + 4 int id + 1 optbits + (4 + 512)
            // app data, the largest record the limits below allow.
            UInt32 _=0, __ = 849; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               // Room ids longer than 256 bytes are rejected with 0 instead of being truncated; a
               // null array throws here.
               if (app_room_id.Length > 256) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)app_room_id.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < app_room_id.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, app_room_id[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               // User string ids are limited to 64 bytes, the same limit as the block and config
               // requests use.
               if (app_user_str_id.Length > 64) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)app_user_str_id.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < app_user_str_id.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, app_user_str_id[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (_ + 4 > bufmax) return 0; set_u32( ____, _, app_user_int_id); _ += 4; // buf_put for normal uint
               if (_  > bufmax) return 0;
               if (_ + 1 > bufmax) return 0; set_u8( ____, _, optbits); _ += 1; // buf_put for normal byte
               if (_  > bufmax) return 0;
               // App data is limited to 512 bytes, matching send_set_app_data.
               if (app_data.Length > 512) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)app_data.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < app_data.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, app_data[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 3,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: leave room
        public static UInt32 send_leave(Int64 conn)
        {
            // A record with no body: the one-byte array exists only so send_func gets a non-empty
            // buffer, while the length passed is 0.
            UInt32 _=0, __ = 0; if (__ == 0) __ = 1; byte[] ____ = new byte[__];
            {
               if (send_func(conn, 0, 5,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: cast to others
        public static UInt32 send_othercast(Int64 conn, UInt16 seqnum, UInt16 seqnum_sub, UInt16 video_width, UInt16 video_height, byte[] data)
        {
            // 65548 = 4 u16 fields (8 bytes) + 4-byte length + 65536 data bytes.
            UInt32 _=0, __ = 65548; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum_sub); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, video_width); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, video_height); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               // The data limit of 65536 is one more than UInt16.MaxValue, so data lengths are not
               // limited to what fits in 16 bits.
               if (data.Length > 65536) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)data.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < data.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, data[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 6,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: broadcast
        public static UInt32 send_broadcast(Int64 conn, UInt16 seqnum, UInt16 seqnum_sub, UInt16 video_width, UInt16 video_height, byte[] data)
        {
            UInt32 _=0, __ = 65548; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum_sub); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, video_width); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, video_height); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (data.Length > 65536) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)data.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < data.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, data[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 7,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: echoback
        public static UInt32 send_echoback(Int64 conn, UInt16 seqnum, UInt16 seqnum_sub, UInt16 video_width, UInt16 video_height, byte[] data)
        {
            UInt32 _=0, __ = 65548; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum_sub); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, video_width); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, video_height); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (data.Length > 65536) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)data.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < data.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, data[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 8,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: unicast
        public static UInt32 send_unicast(Int64 conn, UInt16 seqnum, UInt16 seqnum_sub, UInt16 video_width, UInt16 video_height, UInt32 receiver_user_id, byte[] data)
        {
            // 65552 = 65548 plus 4 bytes for receiver_user_id.
            UInt32 _=0, __ = 65552; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum_sub); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, video_width); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, video_height); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 4 > bufmax) return 0; set_u32( ____, _, receiver_user_id); _ += 4; // buf_put for normal uint
               if (_  > bufmax) return 0;
               if (data.Length > 65536) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)data.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < data.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, data[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 9,  ____, _)) return _; return 0; // default arm
            }
        }
        // request to resend user list
        public static UInt32 send_request_user_list(Int64 conn)
        {
            UInt32 _=0, __ = 0; if (__ == 0) __ = 1; byte[] ____ = new byte[__];
            {
               if (send_func(conn, 0, 13,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: try getting a mic
        public static UInt32 send_get_mic(Int64 conn, byte mic_index)
        {
            // One byte for mic_index; the buffer is exactly one field long.
            UInt32 _=0, __ = 1; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 1 > bufmax) return 0; set_u8( ____, _, mic_index); _ += 1; // buf_put for normal byte
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 15,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: give up mic
        public static UInt32 send_put_mic(Int64 conn, byte mic_index)
        {
            UInt32 _=0, __ = 1; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 1 > bufmax) return 0; set_u8( ____, _, mic_index); _ += 1; // buf_put for normal byte
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 16,  ____, _)) return _; return 0; // default arm
            }
        }
        // request to resend mic holder list
        public static UInt32 send_request_mic_holder_list(Int64 conn)
        {
            UInt32 _=0, __ = 0; if (__ == 0) __ = 1; byte[] ____ = new byte[__];
            {
               if (send_func(conn, 0, 17,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: update position
        public static UInt32 send_update_position(Int64 conn, Int32 x, Int32 y, Int32 z)
        {
            // Three signed 32-bit coordinates, 12 bytes; the units are the server's and are not
            // converted here.
            UInt32 _=0, __ = 12; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 4 > bufmax) return 0; set_i32( ____, _, x); _ += 4; // buf_put for normal int
               if (_  > bufmax) return 0;
               if (_ + 4 > bufmax) return 0; set_i32( ____, _, y); _ += 4; // buf_put for normal int
               if (_  > bufmax) return 0;
               if (_ + 4 > bufmax) return 0; set_i32( ____, _, z); _ += 4; // buf_put for normal int
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 19,  ____, _)) return _; return 0; // default arm
            }
        }
        // client->server: nearcast
        public static UInt32 send_nearcast(Int64 conn, UInt16 seqnum, UInt16 seqnum_sub, byte[] data)
        {
            // 8200 = 2 + 2 sequence fields + 4-byte length + 8192 data bytes.
            UInt32 _=0, __ = 8200; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (_ + 2 > bufmax) return 0; set_u16( ____, _, seqnum_sub); _ += 2; // buf_put for normal ushort
               if (_  > bufmax) return 0;
               if (data.Length > 8192) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)data.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < data.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, data[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 21,  ____, _)) return _; return 0; // default arm
            }
        }
        // every one can request to get the number of the room users
        public static UInt32 send_count(Int64 conn, byte[] app_room_id)
        {
            // 260 = 4-byte length + 256 room id bytes, the same limit as send_join.
            UInt32 _=0, __ = 260; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (app_room_id.Length > 256) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)app_room_id.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < app_room_id.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, app_room_id[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 22,  ____, _)) return _; return 0; // default arm
            }
        }
        // request to block by app user_id
        public static UInt32 send_block_user_app_id(Int64 conn, byte[] app_user_id_to_block)
        {
            // 68 = 4-byte length + 64 id bytes.
            UInt32 _=0, __ = 68; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (app_user_id_to_block.Length > 64) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)app_user_id_to_block.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < app_user_id_to_block.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, app_user_id_to_block[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 24,  ____, _)) return _; return 0; // default arm
            }
        }
        // request to block by api user_id
        public static UInt32 send_block_user_uid(Int64 conn, UInt32 user_id_to_block)
        {
            UInt32 _=0, __ = 4; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (_ + 4 > bufmax) return 0; set_u32( ____, _, user_id_to_block); _ += 4; // buf_put for normal uint
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 25,  ____, _)) return _; return 0; // default arm
            }
        }
        // config command
        public static UInt32 send_config(Int64 conn, byte[] command)
        {
            // 68 = 4-byte length + 64 command bytes; longer commands are rejected, not cut short.
            UInt32 _=0, __ = 68; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (command.Length > 64) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)command.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < command.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, command[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 26,  ____, _)) return _; return 0; // default arm
            }
        }
        // application common data update
        public static UInt32 send_set_app_data(Int64 conn, byte[] data)
        {
            // 516 = 4-byte length + 512 data bytes.
            UInt32 _=0, __ = 516; if (__ == 0) __ = 1; byte[] ____ = new byte[__]; UInt32 bufmax = __;
            {
               if (data.Length > 512) return 0; if (_ + 4 > bufmax) return 0; set_u32( ____, _, (UInt32)data.Length); _ += 4; // buf_put for __list vec byte
               for (UInt32 n = 0; n < data.Length; n++) { if (_ + 1 > bufmax) return 0; set_u8( ____, _, data[n]); _ += 1; } // buf_put for list end 
               if (_  > bufmax) return 0;
               if (send_func(conn, 0, 27,  ____, _)) return _; return 0; // default arm
            }
        }
    }
    
    /// <summary>
    /// Element of the mic holder list in payload type 18.
    /// </summary>
    public class MicHolder {
      public UInt32 user_id;
      public byte[] app_user_id;
      public MicHolder() {
        // The default constructor starts with an empty id instead of null, so a holder that is
        // never filled can still be read safely.
        app_user_id = new byte[0];
      }
      /// <summary>
      /// Copies app_user_id element by element, so later changes to the caller's array do not show
      /// up in the holder; a null argument throws.
      /// </summary>
      public MicHolder(UInt32 user_id, byte[] app_user_id) {
        this.user_id = user_id;
        this.app_user_id = new byte[app_user_id.Length];
        for (UInt32 n = 0; n < app_user_id.Length; n++) {
          this.app_user_id[n] = app_user_id[n];
        }
      }
    }
}

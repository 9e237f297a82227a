/*
 * Wraps the native connection and room-client API in static calls and routes native callbacks back
 * to managed receivers. Connect opens a connection, installs static callbacks and records the
 * connection-to-receiver pair in s_sessionList. Each callback looks up its receiver by connection
 * handle and forwards to it. OnConnect sets up a cipher and starts key exchange, and
 * OnConnectedServer is raised only when key exchange completes. Disconnect removes the pair before
 * closing, after which callbacks for that handle find no receiver.
 */
using System;
using System.Collections.Generic;
using AOT;
using mrs;
using mrs_core;

namespace Theater.Networking.Internal
{
    /// <summary>
    /// Receiver for one connection's events. Methods are called from the native callbacks, with raw
    /// pointers and lengths passed through unchanged.
    /// </summary>
    public interface IMrsSessionEventer
    {
        void OnConnectedServer();
        void OnDisconnectedServer();
        void OnError(ConnectErrorCode code);
        void OnRoomRecord(nint connection, nint connection_data, ulong room_id, uint owner_player_id, nint _joined_player_ids, ushort joined_player_ids_len, uint write_player_id, uint seqnum, ushort options, ushort payload_type, nint _payload, uint payload_len);
        void OnRoomEvent(nint connection, nint connection_data, ulong room_id, uint owner_player_id, nint _joined_player_ids, ushort joined_player_ids_len, MrsRoom.MrsRoomEvent evt, uint player_id, MrsRoom.MrsRoomResult result, nint data, uint data_len);
        void OnRecord(nint connection, nint connection_data, uint seqnum, ushort options, ushort payload_type, nint _payload, uint payload_len);
    }
    
    public class SessionToRoomServer
    {
        /* data */
        static private List<SessionData> s_sessionList = new List<SessionData>();

        /// <summary>
        /// One registry entry, pairing a native connection handle with the receiver its callbacks
        /// are routed to.
        /// </summary>
        private class SessionData
        {
            public nint connection;
            public IMrsSessionEventer eventer;
        }

        /* methods */
        static public nint Connect(Mrs.MrsConnectionType type, string host, ushort port, uint timeoutMsec, IMrsSessionEventer eventer)
        {
            nint connection = Mrs.mrs_connect(type, host, port, timeoutMsec);
            if (connection == IntPtr.Zero)
            {
                // Logs the failure differently for an INVALID connection type than for other
                // types. Both paths return a zero handle.
                if (type == Mrs.MrsConnectionType.INVALID)
                {
                    Logger.MRSEXT_LOG_ERR("Invalid connect protocol to room_server. type={0}", type.ToString());
                }
                else
                {
                    Logger.MRSEXT_LOG_ERR("{0} connection failed to room_server. last error={1}", type.ToString(), Mrs.mrs_get_last_error());
                }
                return IntPtr.Zero;
            }

            // set callback.
            Mrs.mrs_set_connect_callback(connection, OnConnect);
            // The connection-level callbacks are set per handle. The two room-client setters below
            // take no handle, so they apply globally. The handlers still route by connection
            // through GetEventer.
            Mrs.mrs_set_disconnect_callback(connection, OnDisconnect);
            Mrs.mrs_set_error_callback(connection, OnError);
            Mrs.mrs_set_read_record_callback(connection, OnReadRecord);
            MrsRoomClient.mrs_room_client_set_event_callback(OnRoomEvent);
            MrsRoomClient.mrs_room_client_set_read_record_callback(OnRoomReadRecord);

            // Registration happens after the callbacks are installed. Any callback that runs
            // before this point finds no receiver and is dropped by the null checks.
            AddEventer(connection, eventer);

            return connection;
        }

        /// <summary>
        /// Unregisters before closing, then zeroes the caller's handle through ref, so a repeated
        /// call is a no-op.
        /// </summary>
        static public void Disconnect(ref IntPtr connection)
        {
            if (connection != IntPtr.Zero)
            {
                RemoveEventer(connection);
                Mrs.mrs_close(connection);
                connection = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Exit the room.
        /// </summary>
        static public void SendLeaveRoom(nint connection)
        {
            MrsRoomClient.mrs_room_client_leave(connection, IntPtr.Zero, 0, 1);
        }

        static public void SendKick(nint connection, ulong roomId, uint playerId)
        {
            MrsRoomClient.mrs_room_client_kick(connection, roomId, playerId, IntPtr.Zero, 0, 1);
        }

        /// <summary>
        /// Send message.
        /// </summary>
        static public bool SendRecord(nint connection, ushort payload, ushort options, ref mrs.Buffer data)
        {
            // The native call takes options before the payload type, the reverse of this method's
            // parameter order.
            bool result = Mrs.mrs_write_record(connection, options, payload, data.GetData(), data.GetDataLen());
            return result;
        }

        /// <summary>
        /// The attribute lets these static methods be handed to native code as callbacks under AOT
        /// compilation.
        /// </summary>
        [MonoPInvokeCallback(typeof(Mrs.MrsConnectCallback))]
        static void OnConnect(IntPtr connection, nint connection_data)
        {
            Logger.MRSEXT_LOG_DEBUG("on_connect");

            // 0xffffffff is the largest uint value, so the read buffer limit is set as high as the
            // parameter allows.
            Mrs.mrs_connection_set_readbuf_max_size(connection, 0xffffffff);

            // set cipher
            Mrs.mrs_set_cipher(connection, Mrs.mrs_cipher_create(Mrs.MrsCipherType.SEED_128_CBC));

            // exchange key
            Mrs.mrs_key_exchange(connection, OnKeyExchange);
        }

        /// <summary>
        /// Raised when key exchange completes. Receivers treat this, not the raw connect callback,
        /// as the connection being ready.
        /// </summary>
        [MonoPInvokeCallback(typeof(Mrs.MrsKeyExchangeCallback))]
        static void OnKeyExchange(IntPtr connection, nint connection_data)
        {
            Logger.MRSEXT_LOG_DEBUG("on_key_exchange");

            var eventer = GetEventer(connection);
            if (eventer != null)
            {
                eventer.OnConnectedServer();
            }
        }

        [MonoPInvokeCallback(typeof(Mrs.MrsDisconnectCallback))]
        static void OnDisconnect(IntPtr connection, nint connection_data)
        {
            Logger.MRSEXT_LOG_DEBUG("on_disconnect");

            var eventer = GetEventer(connection);
            if (eventer != null)
            {
                eventer.OnDisconnectedServer();
            }
        }

        [MonoPInvokeCallback(typeof(Mrs.MrsErrorCallback))]
        static void OnError(IntPtr connection, nint connection_data, Mrs.MrsConnectionError status)
        {
            Logger.MRSEXT_LOG_ERR("on_error status={0}, type={1}", Mrs.ToString(Mrs.mrs_get_connection_error_string(status)), Mrs.ToString(Mrs.mrs_get_error_string(Mrs.mrs_get_last_error())));
            var eventer = GetEventer(connection);
            if (eventer != null)
            {
                ConnectErrorCode errorCode = ConnectErrorCode.EXCEPTION_CONNECT;

                // Timeout and connection-limit statuses map to their own codes. Every other status
                // is reported as EXCEPTION_CONNECT.
                switch (status)
                {
                    case Mrs.MrsConnectionError.CONNECTION_TIMEOUT:
                        errorCode = ConnectErrorCode.TIMEOUT;
                        break;
                    case Mrs.MrsConnectionError.CONNECTION_LIMIT_OVER:
                        errorCode = ConnectErrorCode.CONNECTION_LIMIT_OVER;
                        break;
                }

                eventer.OnError(errorCode);
            }
        }

        /// <summary>
        /// options and err_msg are not forwarded to the receiver.
        /// </summary>
        [MonoPInvokeCallback(typeof(MrsRoomClient.MrsRoomClientEventCallback))]
        static void OnRoomEvent(nint connection, nint connection_data, ushort options, ulong room_id, uint owner_player_id, nint _joined_player_ids, ushort joined_player_ids_len, MrsRoom.MrsRoomEvent evt, uint player_id, MrsRoom.MrsRoomResult result, nint data, uint data_len, string err_msg)
        {
            var eventer = GetEventer(connection);
            if (eventer != null)
            {
                eventer.OnRoomEvent(connection, connection_data, room_id, owner_player_id, _joined_player_ids, joined_player_ids_len, evt, player_id, result, data, data_len);
            }
        }

        [MonoPInvokeCallback(typeof(MrsRoomClient.MrsRoomClientReadRecordCallback))]
        static void OnRoomReadRecord(nint connection, nint connection_data, ulong room_id, uint owner_player_id, nint _joined_player_ids, ushort joined_player_ids_len, uint write_player_id, uint seqnum, ushort options, ushort payload_type, nint _payload, uint payload_len)
        {
            var eventer = GetEventer(connection);
            if (eventer != null)
            {
                eventer.OnRoomRecord(connection, connection_data, room_id, owner_player_id, _joined_player_ids, joined_player_ids_len, write_player_id, seqnum, options, payload_type, _payload, payload_len);
            }
        }

        /// <summary>
        /// The room client gets the first look at each record. If it reports the record as handled,
        /// nothing more happens here. Otherwise the raw record goes to the receiver's OnRecord.
        /// </summary>
        [MonoPInvokeCallback(typeof(Mrs.MrsReadRecordCallback))]
        static void OnReadRecord(nint connection, nint connection_data, uint seqnum, ushort options, ushort payload_type, nint _payload, uint payload_len)
        {
            // mrs_room_client_parse_record()
            if (MrsRoomClient.mrs_room_client_parse_record(connection, connection_data, seqnum, options, payload_type, _payload, payload_len))
            {
                return;
            }

            // other protocol
            {
                var eventer = GetEventer(connection);
                if (eventer != null)
                {
                    eventer.OnRecord(connection, connection_data, seqnum, options, payload_type, _payload, payload_len);
                }
            }
        }

        /// <summary>
        /// Does not check for duplicates. If a handle were added twice, GetEventer would return the
        /// first entry.
        /// </summary>
        static private bool AddEventer(nint connection, IMrsSessionEventer eventer)
        {
            SessionData data = new SessionData();
            data.connection = connection;
            data.eventer = eventer;

            s_sessionList.Add(data);
            return true;
        }

        /// <summary>
        /// Removes only the first entry with this handle. An unknown handle changes nothing.
        /// </summary>
        static private void RemoveEventer(nint connection)
        {
            for (int i = 0; i < s_sessionList.Count; i++)
            {
                if (s_sessionList[i].connection == connection)
                {
                    s_sessionList.Remove(s_sessionList[i]);
                    return;
                }
            }
        }
        /// <summary>
        /// Linear search. Returns null when the handle is not registered, and each callback checks
        /// for that.
        /// </summary>
        static private IMrsSessionEventer GetEventer(nint connection)
        {
            for (int i = 0; i < s_sessionList.Count; i++)
            {
                if (s_sessionList[i].connection == connection)
                {
                    return s_sessionList[i].eventer;
                }
            }
            return null;
        }
    }
}

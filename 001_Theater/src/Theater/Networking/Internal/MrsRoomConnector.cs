/*
 * Bridges a library room session to an MrsClient in both directions. Outgoing requests are packed
 * into one static send buffer, sent as a record tagged with a room action, and the buffer is then
 * rewound. Incoming session callbacks copy the native payload into a managed array, append it to a
 * static receive buffer and unpack it into a reused object chosen by event or payload type. They
 * forward the result to the client's Recv_ methods and rewind the receive buffer. Initialize must
 * run before any callback, since every forwarding callback dereferences m_client.
 */
using System;
using mrs;
using mrs.STREAM;

namespace Theater.Networking.Internal {

    public class MrsRoomConnector : IMrsSessionEventer {
        /// <summary>
        /// Null until Initialize is called; the callbacks below use it without a null check.
        /// </summary>
        private MrsClient m_client = null;
        MrsRoomSession Session => m_session;
        /// <summary>
        /// Created with the connector; the constructor passes this connector to the session, and
        /// the class implements the session callbacks further down.
        /// </summary>
        private MrsRoomSession m_session = new MrsRoomSession();
        /// <summary>
        /// Holds the parameters of the last successful Connect, and is reset to default by
        /// Disconnect and by a server-side disconnect.
        /// </summary>
        private mrs.STREAM.AddressInfo m_addressInfo;

        public mrs.STREAM.AddressInfo addrInfo => m_addressInfo;

        /// <summary>
        /// PlayerID 要求するリクエスト用パラメータ
        /// </summary>
        private JoinRoomResultRequest s_joinRoomRequest = new JoinRoomResultRequest();

        public MrsRoomConnector() {
            Session.Initialize(this);
        }
        
        /// <summary>
        /// Always returns true; its only effect is to set the client that receives every forwarded
        /// callback.
        /// </summary>
        public bool Initialize(MrsClient client) {
            m_client = client;
            return true;
        }

        /// <summary>
        /// The address is recorded only when Session.Connect returns true; on false, addrInfo keeps
        /// whatever it held before.
        /// </summary>
        public bool Connect(Mrs.MrsConnectionType type, string host, ushort port, uint timeoutMsec) {
            var ret = Session.Connect(type, host, port, timeoutMsec);
            if (ret) {
                m_addressInfo.address = host;
                m_addressInfo.port = port;
                m_addressInfo.type = type;
                m_addressInfo.timeoutMsec = timeoutMsec;
            }
            return ret;
        }

        public void Disconnect() {
            Session.Disconnect();
            // Cleared after the session disconnect, so addrInfo reads as default from here until
            // the next successful Connect.
            m_addressInfo = default(AddressInfo);
        }

        /// <summary>
        /// Shared send pattern: pack into the static send buffer, return false without sending if
        /// packing fails, send with options 0, then rewind both write and read positions so the
        /// next request starts from an empty buffer whatever the send result was.
        /// </summary>
        public bool SendCreateRoom(ref CreateRoomRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            bool success = Session.SendRecord((int)MrsRoom.MrsRoomAction.CREATE_ROOM, 0, ref s_sendBuffer);
            // uint.MaxValue rewinds by as much as can ever have been written, which empties the
            // buffer whatever the request size was.
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }

        public bool SendDeleteRoom(ref DeleteRoomRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            bool success = Session.SendRecord((int)MrsRoom.MrsRoomAction.DELETE_ROOM, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }

        public bool SendJoinRoom(ref JoinRoomRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            bool success = Session.SendRecord((int)MrsRoom.MrsRoomAction.JOIN_ROOM, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }

        /// <summary>
        /// No payload is packed here; the session builds the leave request itself.
        /// </summary>
        public void SendLeaveRoom() {
            Session.SendLeaveRoom();
        }

        /// <summary>
        /// Packs nothing and sends the shared buffer as it stands, tagged with a payload type value
        /// rather than a room action; the send result is not returned.
        /// </summary>
        public void SendStartRecording() {
            Session.SendRecord((int)MrsPayloadType.MRS_CLIENT_PAYLOAD_START_RECORDING, 0, ref s_sendBuffer);
        }

        /// <summary>
        /// Returns nothing, so a pack failure is silent and nothing is sent.
        /// </summary>
        public void SendEndRecording(ref EndRecordingRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return;
            }
            Session.SendRecord((int)MrsPayloadType.MRS_CLIENT_PAYLOAD_END_RECORDING, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
        }

        /// <summary>
        /// Same pack, send and rewind sequence as SendCreateRoom, under the KICK_ROOM action.
        /// </summary>
        public bool SendKickByType(ref KickByTypeRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.KICK_ROOM, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }
        
        public bool SendKickByPlayerIds(ref KickByPlayerIdsRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.SAFETY_CLOSE_ROOM, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }
        
        /// <summary>
        /// Player parameter updates arrive back through OnRoomRecord as
        /// MRS_CLIENT_PAYLOAD_SET_PLAYER_PARAMETER, forwarded together with the writing player's
        /// id.
        /// </summary>
        public bool SendSetPlayerParameter(ref UpdatePlayerParameterRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.SET_PLAYER_PARAMETER, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }
        
        public bool SendSetRoomParameter(ref UpdateRoomParameterRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.SET_ROOM_PARAMETER, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }

        /// <summary>
        /// Instantiate and Destroy both pack a PrefabPrameter; incoming instantiate and destroy
        /// records are unpacked into the shared PrefabParameterResponse in OnRoomRecord.
        /// </summary>
        public bool SendInstantiate(ref PrefabPrameter parameter) {
            if(parameter.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.INSTANTIATE, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }
        
        public bool SendDestroy(ref PrefabPrameter parameter) {
            if(parameter.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.DESTROY, 0, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }

        /// <summary>
        /// The four RPC-style senders differ only in the room action; unlike the other senders they
        /// pass the caller's options through to SendRecord as record options.
        /// </summary>
        public bool SendRPC(ushort options, ref RoomRPCRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.RPC, options, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }

        public bool SendOperatableRPC(ushort options, ref RoomRPCRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.OPERATABLE_RPC, options, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }

        public bool SendSyncRPC(ushort options, ref RoomSyncRPCRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.SYNC_RPC, options, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }
        
        /// <summary>
        /// Voice data is packed as a RoomRPCRequest; incoming MRS_CLIENT_PAYLOAD_VOICE_CHAT_DATA
        /// records are unpacked into the same RoomRPCResultRequest as ordinary RPCs.
        /// </summary>
        public bool SendVoice(ushort options, ref RoomRPCRequest request) {
            if(request.Pack(ref s_sendBuffer) == false) {
                return false;
            }
            var success = Session.SendRecord((int)MrsRoom.MrsRoomAction.VOICE_DATA, options, ref s_sendBuffer);
            s_sendBuffer.Unwrite(uint.MaxValue);
            s_sendBuffer.Unread(uint.MaxValue);
            return success;
        }

        /// <summary>
        /// Sends the shared buffer without packing anything and returns the session's send result;
        /// OnRecord forwards MRS_CLIENT_PAYLOAD_HEALTH_CHECK records to Recv_HelthCheck.
        /// </summary>
        public bool SendHelthCheck()
        {
            return Session.SendRecord((int)MrsRoom.MrsRoomAction.HELTH_CHECK, 0, ref s_sendBuffer);
        }

        // MrsSession callback

        public void OnConnectedServer() {
            m_client.Recv_ServerConnected();
        }

        public void OnDisconnectedServer() {
            m_client.Recv_ServerDisconnected();
            // Cleared only after the client has been notified, so Recv_ServerDisconnected can
            // still read the old endpoint through addrInfo.
            m_addressInfo = default(AddressInfo);

        }
        
        public void OnError(ConnectErrorCode code) {
            // Disconnect runs first, so the session is closed and addrInfo is already default when
            // Recv_Error runs.
            Disconnect();
            m_client.Recv_Error(code);
        }
        
        // MrsRoomSession callback
        public void OnRoomEvent(IntPtr connection, IntPtr connection_data, ulong room_id, uint owner_player_id, IntPtr _joined_player_ids, ushort joined_player_ids_len, MrsRoom.MrsRoomEvent evt, uint player_id, MrsRoom.MrsRoomResult result, IntPtr data, uint data_len)
        {
            // The payload is copied for every event, but only the three join-related cases read
            // it; all other events leave it for the reset at the end of the method.
            PayloadBuffer.Copy(data, (int)data_len);
            PayloadBuffer.Write(ref s_recvBuffer, (int)data_len);

            // Only the join, leave, owner and kick events reach the client; error and room-list
            // events are only logged.
            switch (evt) {
                case MrsRoom.MrsRoomEvent.CREATE_ROOM:
                    Logger.MRSEXT_LOG_DEBUG("CREATE_ROOM room_id={0} owner_player_id={1} player_id={2}", room_id, owner_player_id, player_id);
                    break;
                case MrsRoom.MrsRoomEvent.CREATE_ROOM_ERROR:
                    Logger.MRSEXT_LOG_ERR("CREATE_ROOM_ERROR room_id={0} owner_player_id={1} player_id={2} result={3}", room_id, owner_player_id, player_id, result);
                    break;
                case MrsRoom.MrsRoomEvent.JOIN_ROOM:
                    Logger.MRSEXT_LOG_DEBUG("JOIN_ROOM room_id={0} owner_player_id={1} player_id={2}", room_id, owner_player_id, player_id);
                    if (s_joinRoomRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomEvent (JOIN_ROOM) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}, player_id={3}", connection, room_id, owner_player_id, player_id);
                        // Breaking out still reaches the buffer reset at the end of the method, so
                        // the unread payload does not stay in s_recvBuffer ahead of the next
                        // event's data.
                        break;
                    }
                    // JOIN_ROOM and JOIN_ROOM_ERROR call the same client method, passing evt and
                    // result so the client can tell a successful join from a rejected one.
                    m_client.Recv_JoinPlayer(room_id, player_id, owner_player_id, evt, result, ref s_joinRoomRequest);
                    break;
                case MrsRoom.MrsRoomEvent.JOIN_ROOM_ERROR:
                    Logger.MRSEXT_LOG_ERR("JOIN_ROOM_ERROR room_id={0} owner_player_id={1} player_id={2} result={3}", room_id, owner_player_id, player_id, result);
                    if (s_joinRoomRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomEvent (JOIN_ROOM_ERROR) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}, player_id={3}, result={4}", connection, room_id, owner_player_id, player_id, result);
                        break;
                    }
                    m_client.Recv_JoinPlayer(room_id, player_id, owner_player_id, evt, result, ref s_joinRoomRequest);
                    s_recvBuffer.Unwrite(uint.MaxValue);
                    s_recvBuffer.Unread(uint.MaxValue); // 受信データを初期化
                    break;
                case MrsRoom.MrsRoomEvent.JOIN_ROOM_OTHER_PLAYER:
                    Logger.MRSEXT_LOG_DEBUG("JOIN_ROOM_OTHER_PLAYER room_id={0} owner_player_id={1} player_id={2}", room_id, owner_player_id, player_id);
                    if (s_joinRoomRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomEvent (JOIN_ROOM_OTHER_PLAYER) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}, player_id={3}", connection, room_id, owner_player_id, player_id);
                        break;
                    }
                    // The same client method is also reached from OnRoomRecord for session-join
                    // records, there with a fixed success result.
                    m_client.Recv_JoinOtherPlayer(room_id, player_id, owner_player_id, result, ref s_joinRoomRequest);
                    s_recvBuffer.Unwrite(uint.MaxValue);
                    s_recvBuffer.Unread(uint.MaxValue); // 受信データを初期化
                    break;
                case MrsRoom.MrsRoomEvent.LEAVE_ROOM:
                    Logger.MRSEXT_LOG_DEBUG("LEAVE_ROOM room_id={0} owner_player_id={1} player_id={2}", room_id, owner_player_id, player_id);
                    // The local player's leave carries no arguments, while the other-player
                    // variants below pass the leaving player's id.
                    m_client.Recv_PlayerLeaveRoom();
                    break;
                case MrsRoom.MrsRoomEvent.LEAVE_ROOM_ERROR:
                    Logger.MRSEXT_LOG_ERR("LEAVE_ROOM_ERROR result={0}", result);
                    break;
                case MrsRoom.MrsRoomEvent.LEAVE_ROOM_OTHER_PLAYER:
                    Logger.MRSEXT_LOG_DEBUG("LEAVE_ROOM_OTHER_PLAYER room_id={0} owner_player_id={1} player_id={2}", room_id, owner_player_id, player_id);
                    m_client.Recv_OtherPlayerLeaveRoom(player_id);
                    break;
                case MrsRoom.MrsRoomEvent.SET_OWNER_PLAYER:
                    Logger.MRSEXT_LOG_DEBUG("SET_OWNER_PLAYER room_id={0} owner_player_id={1}", room_id, owner_player_id);
                    m_client.Recv_SetOwnerPlayer(room_id, owner_player_id);
                    break;
                case MrsRoom.MrsRoomEvent.SET_OWNER_PLAYER_ERROR:
                    Logger.MRSEXT_LOG_ERR("SET_OWNER_PLAYER_ERROR result={0}", result);
                    break;
                // Unlike its neighbours this case forwards without logging.
                case MrsRoom.MrsRoomEvent.KICK_ROOM:
                    m_client.Recv_KickRoom(player_id);
                    break;
                case MrsRoom.MrsRoomEvent.KICK_ROOM_ERROR:
                    Logger.MRSEXT_LOG_ERR("KICK_ROOM_ERROR result={0}", result);
                    break;
                case MrsRoom.MrsRoomEvent.KICK_ROOM_OTHER_PLAYER:
                    Logger.MRSEXT_LOG_DEBUG("KICK_ROOM_OTHER_PLAYER room_id={0} owner_player_id={1} player_id={2}", room_id, owner_player_id, player_id);
                    m_client.Recv_OtherPlayerKickRoom(player_id);
                    break;
                // Safety-close events are logged only; no client method is called.
                case MrsRoom.MrsRoomEvent.SAFETY_CLOSE_ROOM:
                    Logger.MRSEXT_LOG_DEBUG("SAFETY_CLOSE_ROOM result={0} room_id={1} player_id={2}", result, room_id, player_id);
                    break;
                case MrsRoom.MrsRoomEvent.SAFETY_CLOSE_ROOM_ERROR:
                    Logger.MRSEXT_LOG_ERR("SAFETY_CLOSE_ROOM_ERROR room_id={0} owner_player_id={1} player_id={2}", room_id, owner_player_id, player_id);
                    break;
                case MrsRoom.MrsRoomEvent.BROADCAST_ERROR:
                    Logger.MRSEXT_LOG_ERR("BROADCAST_ERROR result={0}", result);
                    break;
                case MrsRoom.MrsRoomEvent.OTHERCAST_ERROR:
                    Logger.MRSEXT_LOG_ERR("OTHERCAST_ERROR result={0}", result);
                    break;
                case MrsRoom.MrsRoomEvent.UNICAST_ERROR:
                    Logger.MRSEXT_LOG_ERR("UNICAST_ERROR result={0}", result);
                    break;
                case MrsRoom.MrsRoomEvent.MULTICAST_ERROR:
                    Logger.MRSEXT_LOG_ERR("MULTICAST_ERROR result={0}", result);
                    break;
                case MrsRoom.MrsRoomEvent.OWNERCAST_ERROR:
                    Logger.MRSEXT_LOG_ERR("OWNERCAST_ERROR result={0}", result);
                    break;
                // Room-list events are only logged, at error level, and never forwarded; this
                // class hands room lists to the client only from OnRecord's
                // MRS_CLIENT_PAYLOAD_GET_ROOM_DATA case.
                case MrsRoom.MrsRoomEvent.GET_ROOMS_BEGIN:
                    Logger.MRSEXT_LOG_ERR("GET_ROOMS_BEGIN");
                    break;
                case MrsRoom.MrsRoomEvent.GET_ROOMS:
                    // Logs the number of joined player ids, not the ids themselves.
                    Logger.MRSEXT_LOG_ERR("GET_ROOMS room_id=" + room_id + ",join_player_ids=" + joined_player_ids_len);
                    break;
                case MrsRoom.MrsRoomEvent.GET_ROOMS_END:
                    Logger.MRSEXT_LOG_ERR("GET_ROOMS_END");
                    break;
                // Unknown events are logged, and their payload is still discarded by the reset
                // below.
                default:
                    Logger.MRSEXT_LOG_ERR("on_room_event invalid evt={0}", evt);
                    break;
            }
            // s_recvBuffer is static, so this reset also prepares the buffer that OnRoomRecord and
            // OnRecord append to, and any other connector instance.
            s_recvBuffer.Unwrite(uint.MaxValue);
            s_recvBuffer.Unread(uint.MaxValue); // 受信データを初期化
        }

        /// <summary>
        /// Handles records broadcast within a room: payload_type selects which reused static object
        /// to unpack into. write_player_id is forwarded as the acting player for parameter,
        /// instantiate, destroy and session join or leave records, while the RPC variants pass only
        /// the unpacked object. Payload types without a case fall out of the switch and are simply
        /// discarded by the reset.
        /// </summary>
        public void OnRoomRecord(IntPtr connection, IntPtr connection_data, ulong room_id, uint owner_player_id, IntPtr _joined_player_ids, 
            ushort joined_player_ids_len, uint write_player_id, uint seqnum, ushort options, ushort payload_type, IntPtr _payload, uint payload_len)
        {
            PayloadBuffer.Copy(_payload, (int)payload_len);
            PayloadBuffer.Write(ref s_recvBuffer, (int)payload_len);

            switch ((MrsPayloadType)payload_type) {
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_SET_PLAYER_PARAMETER:
                    if(s_updatePlayerParameterRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_SET_PLAYER_PARAMETER) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}", connection, room_id, owner_player_id);
                        // As in OnRoomEvent, breaking here still clears the unparsed payload from
                        // s_recvBuffer.
                        break;
                    }
                    // The client receives the static request object by reference, so its contents
                    // are replaced by the next record of the same type.
                    m_client.Recv_SetPlayerParameter(write_player_id, ref s_updatePlayerParameterRequest);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_INSTANTIATE:
                    if(s_prefabRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_INSTANTIATE) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}", connection, room_id, owner_player_id);
                        break;
                    }
                    // Instantiate and destroy records share s_prefabRequest; the parameter goes by
                    // reference and the result by value.
                    m_client.Recv_OnInstantiate(write_player_id, ref s_prefabRequest.parameter, s_prefabRequest.result);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_DESTROY:
                    if(s_prefabRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_DESTROY) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}", connection, room_id, owner_player_id);
                        break;
                    }
                    m_client.Recv_OnDestroy(write_player_id, ref s_prefabRequest.parameter, s_prefabRequest.result);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_RPC:
                    if(s_roomRPCResultRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_VOICE_CHAT_DATA) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}", connection, room_id, owner_player_id);
                        break;
                    }
                    // Plain RPC, operatable RPC and voice records all unpack into the single
                    // s_roomRPCResultRequest.
                    m_client.Recv_RPC(s_roomRPCResultRequest);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_OPERATABLE_RPC:
                    if(s_roomRPCResultRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_OPERATABLE_RPC) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}", connection, room_id, owner_player_id);
                        break;
                    }
                    m_client.Recv_OperatableRPC(s_roomRPCResultRequest);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_SYNC_RPC:
                    if(s_roomSyncRPCResultRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_SYNC_RPC) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}", connection, room_id, owner_player_id);
                        break;
                    }
                    m_client.Recv_SyncRPC(s_roomSyncRPCResultRequest);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_SET_ROOM_PARAMETER:
                    if(s_updateRoomParameterRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_SET_ROOM_PARAMETER) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}", connection, room_id, owner_player_id);
                        break;
                    }
                    m_client.Recv_SetRoomParameter(ref s_updateRoomParameterRequest);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_VOICE_CHAT_DATA:
                    if(s_roomRPCResultRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_VOICE_CHAT_DATA) Error. Unpack error: connection={0}, room_id={1}, owner_player_id={2}", connection, room_id, owner_player_id);
                        break;
                    }
                    // The client gets the shared object by reference here, unlike the RPC cases
                    // above, which pass it as an ordinary argument.
                    m_client.Recv_VoiceChatData(ref s_roomRPCResultRequest);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_JOIN_SESSION_ROOM_PLAYER:
                    Logger.MRSEXT_LOG_DEBUG("OnRoomRecord (MRS_CLIENT_PAYLOAD_JOIN_SESSION_ROOM_PLAYER)");
                    if(s_joinRoomRequest.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRoomRecord (MRS_CLIENT_PAYLOAD_JOIN_SESSION_ROOM_PLAYER) Error. Unpack error: room_id={0}, player_id={1}", room_id, write_player_id);
                        break;
                    }
                    // The record carries no result code, so success is passed explicitly to match
                    // the signature used for JOIN_ROOM_OTHER_PLAYER events.
                    m_client.Recv_JoinOtherPlayer(room_id, write_player_id, owner_player_id, MrsRoom.MrsRoomResult.MRS_ROOM_SUCCESS, ref s_joinRoomRequest);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_LEAVE_SESSION_ROOM_PLAYER:
                    Logger.MRSEXT_LOG_DEBUG("OnRoomRecord (MRS_CLIENT_PAYLOAD_LEAVE_SESSION_ROOM_PLAYER)");
                    // A session leave is reported like another player leaving, identified by the
                    // record's writer id.
                    m_client.Recv_OtherPlayerLeaveRoom(write_player_id);
                    break;
            }
            s_recvBuffer.Unwrite(uint.MaxValue);
            s_recvBuffer.Unread(uint.MaxValue); // 受信データを初期化
        }

        /// <summary>
        /// Handles records sent to this connection outside a room. Room lists, delete responses and
        /// kick responses are unpacked into fresh objects on each call instead of the static ones.
        /// Only room lists, health checks and recording results reach the client; delete and kick
        /// responses are logged only.
        /// </summary>
        public void OnRecord(IntPtr connection, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr _payload, uint payload_len)
        {
            PayloadBuffer.Copy(_payload, (int)payload_len);
            PayloadBuffer.Write(ref s_recvBuffer, (int)payload_len);

            MrsPayloadType payloadType = (MrsPayloadType)payload_type;
            switch (payloadType) {
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_GET_ROOM_DATA:
                    RoomListRequest roomListData = new RoomListRequest();
                    if(roomListData.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRecord (MRS_CLIENT_PAYLOAD_GET_ROOM_DATA) Error. Unpack error: connection={0}", connection);
                        break;
                    }
                    m_client.Recv_UpdateRoomList(roomListData);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_DELETE_ROOM_RESPONSE:
                    DeleteRoomResponse res = new DeleteRoomResponse();
                    if(res.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRecord (MRS_CLIENT_PAYLOAD_DELETE_ROOM_RESPONSE) Error. Unpack error: connection={0}", connection);
                        break;
                    }
                    Logger.MRSEXT_LOG_DEBUG("OnRecord (MRS_CLIENT_PAYLOAD_DELETE_ROOM_RESPONSE). result={0}", res.result);
                    // Iterates roomIdsLength entries as reported in the response: with
                    // roomIdsLength 2 it logs roomIds[0] and roomIds[1].
                    for (int i = 0; i < res.roomIdsLength; i++) {
                        Logger.MRSEXT_LOG_DEBUG("OnRecord (MRS_CLIENT_PAYLOAD_DELETE_ROOM_RESPONSE). success room_id={0}", res.roomIds[i]);
                    }
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_KICK_RESPONSE:
                    KickResponse kickRes = new KickResponse();
                    if(kickRes.Unpack(ref s_recvBuffer) == false) {
                        Logger.MRSEXT_LOG_ERR("OnRecord (MRS_CLIENT_PAYLOAD_KICK_RESPONSE) Error. Unpack error: connection={0}", connection);
                        break;
                    }
                    Logger.MRSEXT_LOG_DEBUG("OnRecord (MRS_CLIENT_PAYLOAD_KICK_RESPONSE). result={0}", kickRes.result);
                    // Same pattern as the delete response, iterating playerIdsLength entries of
                    // playerIds.
                    for (int i = 0; i < kickRes.playerIdsLength; i++) {
                        Logger.MRSEXT_LOG_DEBUG("OnRecord (MRS_CLIENT_PAYLOAD_DELETE_ROOM_RESPONSE). success player_id={0}", kickRes.playerIds[i]);
                    }
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_HEALTH_CHECK:
                    Logger.MRSEXT_LOG_DEBUG("OnRecord (MRS_CLIENT_PAYLOAD_HEALTH_CHECK). success");
                    m_client.Recv_HelthCheck();
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_START_RECORDING:
                    // The result is a single byte read straight from the buffer and cast to
                    // RecordingResult, with no unpack step or error check.
                    RecordingResult start_recoingning_result = (RecordingResult)s_recvBuffer.ReadUInt8();
                    m_client.Recv_StartRecordingResult(start_recoingning_result);
                    break;
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_END_RECORDING:
                    RecordingResult end_recording_result = (RecordingResult)s_recvBuffer.ReadUInt8();
                    m_client.Recv_EndRecordingResult(end_recording_result);
                    break;
                // Session join and leave payloads are accepted here without action; OnRoomRecord
                // is where they are forwarded.
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_JOIN_SESSION_ROOM_PLAYER: // fall through
                case MrsPayloadType.MRS_CLIENT_PAYLOAD_LEAVE_SESSION_ROOM_PLAYER:
                    break;
            }
            s_recvBuffer.Unwrite(uint.MaxValue);
            s_recvBuffer.Unread(uint.MaxValue); // 受信データを初期化
        }

        /// <summary>
        /// Holds one static byte array that grows to the largest payload seen and never shrinks:
        /// payloads of 64, 200 and 50 bytes leave it at 64, 200 and 200 bytes. Write appends only
        /// the first len bytes, so leftover bytes beyond the current payload are not passed on.
        /// </summary>
        static class PayloadBuffer
        {
            /// <summary>
            /// Starts empty, so the first non-empty payload always triggers a resize.
            /// </summary>
            static byte[] s_payloadBytes = new byte[0];

            public static void Copy(IntPtr src, int length) {
                // A null pointer returns without copying, leaving the array untouched.
                if (src == IntPtr.Zero) {
                    return;
                }
                if (s_payloadBytes.Length < length) {
                    Array.Resize(ref s_payloadBytes, length);
                }
                // Copies length bytes from native memory into the start of the array.
                System.Runtime.InteropServices.Marshal.Copy(src, s_payloadBytes, 0, length);
            }

            public static void Write(ref mrs.Buffer buffer, int len)
            {
                // Appends to the buffer's current end; callers rely on the reset after each
                // callback to keep earlier payloads from preceding this one.
                buffer.Write(s_payloadBytes, (uint)len);
            }
        }

        // 送信用のバッファ
        static mrs.Buffer s_sendBuffer = new mrs.Buffer(0);

        // 受信用のバッファ
        static mrs.Buffer s_recvBuffer = new mrs.Buffer(0);

        /// <summary>
        /// These unpack targets are static, so every connector instance shares them, and each
        /// callback overwrites whatever the previous record of that type left there.
        /// </summary>
        static RoomRPCResultRequest s_roomRPCResultRequest = new RoomRPCResultRequest();
        static RoomSyncRPCResultRequest s_roomSyncRPCResultRequest = new RoomSyncRPCResultRequest();
        static UpdateRoomParameterRequest s_updateRoomParameterRequest = new UpdateRoomParameterRequest();
        static UpdatePlayerParameterRequest s_updatePlayerParameterRequest = new UpdatePlayerParameterRequest();
        static PrefabParameterResponse s_prefabRequest = new PrefabParameterResponse();
    }
}

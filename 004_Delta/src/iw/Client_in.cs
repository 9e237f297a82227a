/*
 * Decodes records that arrive from the native Mrs layer and passes each one to a matching
 * `ClientReceiver.recv_*` handler. The native side calls `readRecordCallback` once per record,
 * giving a connection handle, a record type number and a raw payload pointer with its length. The
 * method copies the payload into a managed array and selects a decoder by the record type. Each
 * decoder reads its fields in a fixed order with a running `index`, checking that enough bytes
 * remain before every read. If any field is short, the record is dropped silently and no handler
 * runs. Bytes left over after the last field are ignored.
 */
using static Mrs;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AOT;


namespace iw {
public partial class Client
{
	/// <summary>
	/// Registered with the native layer as a `MrsReadRecordCallback`. The attribute lets AOT builds
	/// marshal a static method into a native function pointer. It runs on whatever thread the
	/// native layer uses to deliver records and returns nothing, so a malformed record can only be
	/// dropped, never reported back.
	/// </summary>
	[MonoPInvokeCallback(typeof(Mrs.MrsReadRecordCallback))]
	public static  void readRecordCallback(  IntPtr _connection
    		                  ,  IntPtr _connection_data
    		                  , uint 	_seqnum
    		                  , ushort	_options
    		                  , ushort	_payload_type
    		                  , IntPtr 	__payload
    		                  , uint	_payload_len) {
		 
		// The managed copy always has exactly `_payload_len` bytes, so every bounds check below
		// compares against `_payload_len`. If the native pointer is null, the copy is skipped and
		// the array stays zero-filled at that length.
		byte[] _payload = new byte[_payload_len]; 
		if (__payload != IntPtr.Zero) {
    		Marshal.Copy(__payload, _payload, 0, (int)_payload_len); 
		} 
			
    	// Record type numbers here are the incoming half of the protocol. The outgoing numbers
    	// used by the `send_*` methods in `Client` are a separate set, and no number appears in
    	// both.
    	switch(_payload_type) {
    		case 2: { // RECV_JOIN_RESULT
    			
				uint index = 0;
				ResultCode result_code = ResultCode.RESULTCODE_SUCCESS;
				{
					uint bytes;
					// `get_ResultCode` reports how many bytes it consumed, with 0 meaning it could
					// not decode. The `index` then advances by that variable amount instead of a
					// fixed width.
					if ((bytes = Defs.get_ResultCode(_payload, index, ref result_code, (uint)(_payload_len - index))) == 0) {
						return;
					}	
					index += bytes;
				}
				// The entity id must follow immediately after the result code. For example, a
				// result code that takes 4 bytes needs a payload of at least 12.
				if (index + 8 > _payload_len) {
					return;
				}
				ulong entity_id = MrsGen.get_u64(_payload, index);
				index += 8;
				
				// Reached only when every field decoded. Handlers get the raw connection pointer,
				// not a wrapper object.
				ClientReceiver.recv_join_result(_connection, result_code, entity_id);
				break;
			}
			
    		case 3: { // RECV_ENTITY_UPDATE
    			
				uint index = 0;
				// The fixed header is 8-byte id + 2-byte offset + 4-byte count = 14 bytes,
				// followed by `count` data bytes.
				if (index + 8 > _payload_len) {
					return;
				}
				ulong server_entity_id = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 2 > _payload_len) {
					return;
				}
				ushort offset = MrsGen.get_u16(_payload, index);
				index += 2;
				if (index + 4 > _payload_len) {
					return;
				}
				byte[] data;
				{
					uint _count = MrsGen.get_u32(_payload, index);
					index += 4;
					// Rejects a count larger than the bytes actually left, before allocating. For
					// example, with `_payload_len` 20 and `index` 14, a count of 6 is accepted and
					// 7 returns. The subtraction cannot wrap because the preceding check
					// guarantees `index` <= `_payload_len`.
					if (_count > _payload_len - index) {
						return;
					}
					data = new byte[_count];
					// Copies byte by byte through `get_u8`, keeping a per-byte bound check. After
					// the count check above, the loop ends exactly at `index` = 14 + count.
					for(uint i=0; i<_count; i++) {
						if (index + 1 > _payload_len) {
							return;
						}
						data[i] = MrsGen.get_u8(_payload, index);
						index += 1;
					}
				}
				
				ClientReceiver.recv_entity_update(_connection, server_entity_id, offset, data);
				break;
			}
			
    		case 4: { // RECV_ENTITY_POSITION
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong server_entity_id = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 4 > _payload_len) {
					return;
				}
				// The position is three signed 32-bit values read in x, y, z order, so the payload
				// must be at least 20 bytes.
				int x = MrsGen.get_i32(_payload, index);
				index += 4;
				if (index + 4 > _payload_len) {
					return;
				}
				int y = MrsGen.get_i32(_payload, index);
				index += 4;
				if (index + 4 > _payload_len) {
					return;
				}
				int z = MrsGen.get_i32(_payload, index);
				index += 4;
				
				ClientReceiver.recv_entity_position(_connection, server_entity_id, x, y, z);
				break;
			}
			
    		case 5: { // RECV_GUILD_MIXING
    			
				uint index = 0;
				if (index + 2 > _payload_len) {
					return;
				}
				// The payload is a single unsigned 16-bit number. Anything past byte 2 is ignored.
				ushort num = MrsGen.get_u16(_payload, index);
				index += 2;
				
				ClientReceiver.recv_guild_mixing(_connection, num);
				break;
			}
			
    		case 6: { // RECV_MIXING_ADDR
    			
				uint index = 0;
				if (index + 4 > _payload_len) {
					return;
				}
				ushort[] ports;
				{
					uint _count = MrsGen.get_u32(_payload, index);
					index += 4;
					// Each port takes 2 bytes, so the count is checked against half the remaining
					// length. For example, with `_payload_len` 11 and `index` 4, (11 - 4) / 2 = 3
					// ports are allowed, and the odd trailing byte is ignored.
					if (_count > (_payload_len - index) / 2) {
						return;
					}
					ports = new ushort[_count];
					for(uint i=0; i<_count; i++) {
						if (index + 2 > _payload_len) {
							return;
						}
						ports[i] = MrsGen.get_u16(_payload, index);
						index += 2;
					}
				}
				
				ClientReceiver.recv_mixing_addr(_connection, ports);
				break;
			}
			
    		case 7: { // RECV_MAP_UPDATE
    			
				uint index = 0;
				if (index + 4 > _payload_len) {
					return;
				}
				byte[] map;
				{
					// This decoder has the same length-prefixed byte-array layout as the entity
					// update data, but without a header before the count.
					uint _count = MrsGen.get_u32(_payload, index);
					index += 4;
					if (_count > _payload_len - index) {
						return;
					}
					map = new byte[_count];
					for(uint i=0; i<_count; i++) {
						if (index + 1 > _payload_len) {
							return;
						}
						map[i] = MrsGen.get_u8(_payload, index);
						index += 1;
					}
				}
				
				ClientReceiver.recv_map_update(_connection, map);
				break;
			}
			
    		case 12: { // RECV_UNICAST_RESULT
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				// Two 8-byte ids come first, so the fixed part is 22 bytes (8 + 8 + 2 + 4) before
				// the data bytes.
				ulong from_entity_id = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong to_target_id = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 2 > _payload_len) {
					return;
				}
				ushort offset = MrsGen.get_u16(_payload, index);
				index += 2;
				if (index + 4 > _payload_len) {
					return;
				}
				byte[] data;
				{
					uint _count = MrsGen.get_u32(_payload, index);
					index += 4;
					if (_count > _payload_len - index) {
						return;
					}
					data = new byte[_count];
					for(uint i=0; i<_count; i++) {
						if (index + 1 > _payload_len) {
							return;
						}
						data[i] = MrsGen.get_u8(_payload, index);
						index += 1;
					}
				}
				
				ClientReceiver.recv_unicast_result(_connection, from_entity_id, to_target_id, offset, data);
				break;
			}
			
    		case 14: { // RECV_ENTITY_CREATE_RESULT
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong uuid = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 8 > _payload_len) {
					return;
				}
				// The value is read as an 8-byte double, and the payload must be at least 18 bytes
				// (8 + 8 + 2).
				double req_time = MrsGen.get_f64(_payload, index);
				index += 8;
				if (index + 2 > _payload_len) {
					return;
				}
				ushort unique_id = MrsGen.get_u16(_payload, index);
				index += 2;
				
				ClientReceiver.recv_entity_create_result(_connection, uuid, req_time, unique_id);
				break;
			}
			
    		case 16: { // RECV_ENTITY_REMOVE_NOTIFY
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong server_entity_id = MrsGen.get_u64(_payload, index);
				index += 8;
				
				ClientReceiver.recv_entity_remove_notify(_connection, server_entity_id);
				break;
			}
			
    		case 20: { // RECV_ENTITY_HOLDER
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong server_entity_id = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong holder_application_id = MrsGen.get_u64(_payload, index);
				index += 8;
				
				ClientReceiver.recv_entity_holder(_connection, server_entity_id, holder_application_id);
				break;
			}
			
    		case 22: { // RECV_PONG
    			
				uint index = 0;
				if (index + 4 > _payload_len) {
					return;
				}
				// A 4-byte float is followed by an 8-byte double, for a minimum of 12 bytes.
				float f = MrsGen.get_f32(_payload, index);
				index += 4;
				if (index + 8 > _payload_len) {
					return;
				}
				double d = MrsGen.get_f64(_payload, index);
				index += 8;
				
				ClientReceiver.recv_pong(_connection, f, d);
				break;
			}
			
    		case 25: { // RECV_ENTITY_QUERY_RESULT
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong server_entity_id = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong holder_application_id = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong owner_application_id = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 4 > _payload_len) {
					return;
				}
				// The lifetime is signed, so a negative value passes through to the handler
				// unchanged. The fixed part before the data totals 32 bytes.
				int remaining_lifetime = MrsGen.get_i32(_payload, index);
				index += 4;
				if (index + 4 > _payload_len) {
					return;
				}
				byte[] data;
				{
					uint _count = MrsGen.get_u32(_payload, index);
					index += 4;
					if (_count > _payload_len - index) {
						return;
					}
					data = new byte[_count];
					for(uint i=0; i<_count; i++) {
						if (index + 1 > _payload_len) {
							return;
						}
						data[i] = MrsGen.get_u8(_payload, index);
						index += 1;
					}
				}
				
				ClientReceiver.recv_entity_query_result(_connection, server_entity_id, holder_application_id, owner_application_id, remaining_lifetime, data);
				break;
			}
			
    		case 26: { // RECV_SYS_MSG
    			
				uint index = 0;
				if (index + 2 > _payload_len) {
					return;
				}
				// The 2-byte type precedes the length-prefixed data, giving a fixed part of 6
				// bytes.
				ushort type = MrsGen.get_u16(_payload, index);
				index += 2;
				if (index + 4 > _payload_len) {
					return;
				}
				byte[] data;
				{
					uint _count = MrsGen.get_u32(_payload, index);
					index += 4;
					if (_count > _payload_len - index) {
						return;
					}
					data = new byte[_count];
					for(uint i=0; i<_count; i++) {
						if (index + 1 > _payload_len) {
							return;
						}
						data[i] = MrsGen.get_u8(_payload, index);
						index += 1;
					}
				}
				
				ClientReceiver.recv_sys_msg(_connection, type, data);
				break;
			}
			
    		case 28: { // RECV_PCHAT_ASK
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong userid = MrsGen.get_u64(_payload, index);
				index += 8;
				
				ClientReceiver.recv_pchat_ask(_connection, userid);
				break;
			}
			
    		case 30: { // RECV_PCHAT_REQUEST_FAIL
    			
				// This record type carries no fields, so the handler runs whatever the payload
				// length is.
				ClientReceiver.recv_pchat_request_fail(_connection);
				break;
			}
			
    		case 31: { // RECV_PCHAT_REQUEST_RESULT
    			
				uint index = 0;
				if (index + 2 > _payload_len) {
					return;
				}
				// The payload is one 16-bit port, which is the whole record.
				ushort port = MrsGen.get_u16(_payload, index);
				index += 2;
				
				ClientReceiver.recv_pchat_request_result(_connection, port);
				break;
			}
			
    		case 33: { // RECV_PCHAT_STOP_RESULT
    			
				ClientReceiver.recv_pchat_stop_result(_connection);
				break;
			}
			
    		case 36: { // RECV_TCHAT_RESULT
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				ulong userid = MrsGen.get_u64(_payload, index);
				index += 8;
				if (index + 1 > _payload_len) {
					return;
				}
				// Here the type is a single byte, unlike the 2-byte type of the system and world
				// messages. The fixed part is 13 bytes (8 + 1 + 4).
				byte type = MrsGen.get_u8(_payload, index);
				index += 1;
				if (index + 4 > _payload_len) {
					return;
				}
				byte[] data;
				{
					uint _count = MrsGen.get_u32(_payload, index);
					index += 4;
					if (_count > _payload_len - index) {
						return;
					}
					data = new byte[_count];
					for(uint i=0; i<_count; i++) {
						if (index + 1 > _payload_len) {
							return;
						}
						data[i] = MrsGen.get_u8(_payload, index);
						index += 1;
					}
				}
				
				ClientReceiver.recv_tchat_result(_connection, userid, type, data);
				break;
			}
			
    		case 37: { // RECV_TCHAT_LIMIT
    			
				uint index = 0;
				if (index + 1 > _payload_len) {
					return;
				}
				// The record is three consecutive single-byte fields, so it needs at least 3
				// bytes.
				byte type = MrsGen.get_u8(_payload, index);
				index += 1;
				if (index + 1 > _payload_len) {
					return;
				}
				byte duration = MrsGen.get_u8(_payload, index);
				index += 1;
				if (index + 1 > _payload_len) {
					return;
				}
				byte total = MrsGen.get_u8(_payload, index);
				index += 1;

				ClientReceiver.recv_tchat_limit(_connection, type, duration, total);
				break;
			}
			
    		case 39: { // RECV_GET_SERIAL_NUMBER_RESULT
    			
				uint index = 0;
				if (index + 8 > _payload_len) {
					return;
				}
				// The payload is one 8-byte unsigned number.
				ulong number = MrsGen.get_u64(_payload, index);
				index += 8;
				
				ClientReceiver.recv_get_serial_number_result(_connection, number);
				break;
			}
			
    		case 40: { // RECV_WORLD_MESSAGE
    			
				uint index = 0;
				if (index + 2 > _payload_len) {
					return;
				}
				ushort type = MrsGen.get_u16(_payload, index);
				index += 2;
				if (index + 4 > _payload_len) {
					return;
				}
				byte[] data;
				{
					// The layout matches the system message: a 2-byte type, then a 4-byte count,
					// then that many bytes.
					uint _count = MrsGen.get_u32(_payload, index);
					index += 4;
					if (_count > _payload_len - index) {
						return;
					}
					data = new byte[_count];
					for(uint i=0; i<_count; i++) {
						if (index + 1 > _payload_len) {
							return;
						}
						data[i] = MrsGen.get_u8(_payload, index);
						index += 1;
					}
				}
				
				ClientReceiver.recv_world_message(_connection, type, data);
				break;
			}
			
    		// Unknown record types are only logged to the console. Nothing is dispatched, and the
    		// record is otherwise discarded.
    		default:
    			System.Console.WriteLine("invalid payload_type:{0:d}", _payload_type);
    			break;
    	}
		// Every path ends here or at an early return, and no status goes back to the native
		// caller.
		return;
	}
}
} // namespace iw

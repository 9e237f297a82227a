/*
 * Encodes outgoing records for the `Client` protocol and hands them to the native layer through
 * the `write_func` delegate. Each `send_*` method allocates a payload buffer sized to the largest
 * encoding of its fields. It writes the fields in a fixed order with `MrsGen.set_*` and a running
 * `index`, then calls `write_func` with a record type number and the used length. A method returns
 * the number of payload bytes written, or 0 if a field would not fit, an array exceeds its limit,
 * or `write_func` reports failure. `write_func` must be assigned before any send is made.
 */
using static Mrs;
using System;
using System.Net.Sockets;
using AOT;

namespace iw {
public partial class Client
{
	/// <summary>
	/// This process-wide delegate is shared by every `send_*` method and every connection. It
	/// receives the connection, the options, the record type, the buffer and the used length, and
	/// returns false on failure. Because it is never assigned here, it must be set up from
	/// elsewhere before sending.
	/// </summary>
	public static MrsGen.WriteRecordDelegate write_func;
	
	/// <summary>
	/// Every member shown is static, so an instance carries no state.
	/// </summary>
	public Client() {
	}
	
	/// <summary>
	/// Fixed-size record: world id, user id and access key as 8-byte values, then two 16-bit
	/// values, sent as record type 1.
	/// </summary>
	public static uint send_join(	IntPtr 	conn
						,	ulong 	world_id
						,	ulong 	user_id
						,	ulong 	access_key
						,	ushort 	sync_offset
						,	ushort 	max_len
						) {
		uint index = 0;
		// The capacity is the sum of the field widths: 8 + 8 + 8 + 2 + 2 = 28.
		uint capacity = 28;
		// This guard keeps the buffer non-empty for records with no fields, such as
		// `send_pchat_stop`, where the computed capacity is 0.
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		// Each field is checked for room before it is written and again after `index` advances.
		// Any failure returns 0 before `write_func` is ever called, so nothing partial is sent.
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, world_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, user_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, access_key);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (index + 2 > max_size) {
			return 0;
		}
		MrsGen.set_u16(payload, index, sync_offset);
		index += 2;
		if (index > max_size) {
			return 0;
		}
		if (index + 2 > max_size) {
			return 0;
		}
		MrsGen.set_u16(payload, index, max_len);
		index += 2;
		if (index > max_size) {
			return 0;
		}
		
		// The arguments are the connection, the options (0 here), the record type, the buffer, and
		// the used length. Only `index` bytes count, so unused capacity is not sent.
		if (!write_func(conn, 0, 1, payload, index)) {
			return 0;
		}
		// On success, the return value is the payload length written, here always 28.
		return index;
	}
	
	/// <summary>
	/// Position variant of the nearcast. The coordinates sit between the entity id and the offset,
	/// and the data array is length-prefixed at the end.
	/// </summary>
	public static uint send_entity_nearcast_pos(	IntPtr 	conn
						,	ulong 	server_entity_id
						,	int 	x
						,	int 	y
						,	int 	z
						,	ushort 	offset
						,	float 	pf
						,	byte 	broadcast
						,	byte[] data
						) {
		uint index = 0;
		// The capacity is 8 + 4 + 4 + 4 + 2 + 4 + 1 + 4 + 2048 = 2079, which is the fixed fields
		// plus the largest allowed data array.
		uint capacity = 2079;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, server_entity_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_i32(payload, index, x);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_i32(payload, index, y);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_i32(payload, index, z);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (index + 2 > max_size) {
			return 0;
		}
		MrsGen.set_u16(payload, index, offset);
		index += 2;
		if (index > max_size) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_f32(payload, index, pf);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (index + 1 > max_size) {
			return 0;
		}
		MrsGen.set_u8(payload, index, broadcast);
		index += 1;
		if (index > max_size) {
			return 0;
		}
		// Arrays over 2048 bytes are rejected before the count is written. This keeps the capacity
		// sum valid, so the per-byte checks below never trip on allowed input. A null `data`
		// throws here instead of returning 0.
		if (data.Length > 2048) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		// The length prefix is a 4-byte unsigned count, and the bytes follow. This is the same
		// layout the receive callback parses for its data arrays.
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		
		// Record type 8. For an empty `data`, the payload is 31 bytes.
		if (!write_func(conn, 0, 8, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_entity_nearcast(	IntPtr 	conn
						,	ulong 	server_entity_id
						,	ushort 	offset
						,	float 	pf
						,	byte 	broadcast
						,	byte[] data
						) {
		uint index = 0;
		// The capacity is 8 + 2 + 4 + 1 + 4 + 2048 = 2067: the same fields as the position variant
		// without the three coordinates.
		uint capacity = 2067;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, server_entity_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (index + 2 > max_size) {
			return 0;
		}
		MrsGen.set_u16(payload, index, offset);
		index += 2;
		if (index > max_size) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_f32(payload, index, pf);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (index + 1 > max_size) {
			return 0;
		}
		MrsGen.set_u8(payload, index, broadcast);
		index += 1;
		if (index > max_size) {
			return 0;
		}
		if (data.Length > 2048) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 9, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_user_unicast(	IntPtr 	conn
						,	ulong 	to_user_id
						,	ushort 	offset
						,	byte[] data
						) {
		uint index = 0;
		// The capacity is 8 + 2 + 4 + 2048 = 2062. The layout is identical to
		// `send_entity_unicast`; only the record type differs (10 here, 11 there).
		uint capacity = 2062;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, to_user_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (index + 2 > max_size) {
			return 0;
		}
		MrsGen.set_u16(payload, index, offset);
		index += 2;
		if (index > max_size) {
			return 0;
		}
		if (data.Length > 2048) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 10, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_entity_unicast(	IntPtr 	conn
						,	ulong 	to_entity_id
						,	ushort 	offset
						,	byte[] data
						) {
		uint index = 0;
		// Same 2062-byte layout as `send_user_unicast`, but the first field is an entity id and
		// the record type is 11.
		uint capacity = 2062;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, to_entity_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (index + 2 > max_size) {
			return 0;
		}
		MrsGen.set_u16(payload, index, offset);
		index += 2;
		if (index > max_size) {
			return 0;
		}
		if (data.Length > 2048) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 11, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_entity_create(	IntPtr 	conn
						,	float 	lifetime
						,	int 	x
						,	int 	y
						,	int 	z
						,	byte[] data
						,	ushort 	max_len
						,	byte 	option
						) {
		uint index = 0;
		// The capacity is 4 + 4 + 4 + 4 + 4 + 2048 + 2 + 1 = 2071. Unlike the other records, the
		// data array sits in the middle, so `max_len` and `option` follow it. A receiver must read
		// the count before it can find them.
		uint capacity = 2071;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_f32(payload, index, lifetime);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_i32(payload, index, x);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_i32(payload, index, y);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_i32(payload, index, z);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		if (data.Length > 2048) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		if (index + 2 > max_size) {
			return 0;
		}
		MrsGen.set_u16(payload, index, max_len);
		index += 2;
		if (index > max_size) {
			return 0;
		}
		if (index + 1 > max_size) {
			return 0;
		}
		MrsGen.set_u8(payload, index, option);
		index += 1;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 13, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_entity_remove(	IntPtr 	conn
						,	ulong 	server_entity_id
						) {
		uint index = 0;
		// The payload is only the 8-byte entity id, sent as type 15. The set-holder,
		// release-holder, entity-query, uuid-query and pchat-request senders below use the same
		// shape with other type numbers.
		uint capacity = 8;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, server_entity_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 15, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_leave(	IntPtr 	conn
						,	byte 	disconnect
						) {
		uint index = 0;
		// One flag byte, so a successful send returns 1.
		uint capacity = 1;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 1 > max_size) {
			return 0;
		}
		MrsGen.set_u8(payload, index, disconnect);
		index += 1;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 17, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_entity_set_holder(	IntPtr 	conn
						,	ulong 	server_entity_id
						) {
		uint index = 0;
		uint capacity = 8;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, server_entity_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 18, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_entity_release_holder(	IntPtr 	conn
						,	ulong 	server_entity_id
						) {
		uint index = 0;
		uint capacity = 8;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, server_entity_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 19, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_ping(	IntPtr 	conn
						,	ushort 	options
						,	float 	send_time
						) {
		uint index = 0;
		// Only `send_time` goes into the payload, so the capacity is 4.
		uint capacity = 4;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_f32(payload, index, send_time);
		index += 4;
		if (index > max_size) {
			return 0;
		}
		
		// This is the only sender that passes caller-supplied options to `write_func`. Every other
		// sender passes 0.
		if (!write_func(conn, options, 21, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_entity_query(	IntPtr 	conn
						,	ulong 	server_entity_id
						) {
		uint index = 0;
		uint capacity = 8;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, server_entity_id);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 23, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_uuid_query(	IntPtr 	conn
						,	ulong 	uuid
						) {
		uint index = 0;
		uint capacity = 8;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, uuid);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 24, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_pchat_request(	IntPtr 	conn
						,	ulong 	userid
						) {
		uint index = 0;
		uint capacity = 8;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, userid);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 27, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_pchat_ask_result(	IntPtr 	conn
						,	ResultCode 	result_code
						,	ulong 	caller_userid
						,	ulong 	self_userid
						) {
		uint index = 0;
		// The two 8-byte ids take 16 bytes, which leaves 4 bytes of the capacity for the encoded
		// result code ahead of them.
		uint capacity = 20;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		{
			// `set_ResultCode` is given the remaining room as its limit and reports the bytes it
			// used, with 0 meaning failure. Because its width is not fixed, the later offsets
			// depend on this value.
			uint _bytes = Defs.set_ResultCode(payload, index, result_code, max_size - index);
			if (_bytes == 0) {
				return 0;
			}
			if (index + _bytes > max_size) {
				return 0;
			}
			index += _bytes;
		}
		if (index > max_size) {
			return 0;
		}
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, caller_userid);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, self_userid);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 29, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_pchat_stop(	IntPtr 	conn
						) {
		uint index = 0;
		// The record has no fields. The buffer exists only to pass a non-empty array, `index`
		// stays 0, and the method returns 0 whether or not `write_func` succeeds.
		uint capacity = 0;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		
		if (!write_func(conn, 0, 32, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_tchat(	IntPtr 	conn
						,	byte 	type
						,	byte[] data
						) {
		uint index = 0;
		// The capacity is 1 + 4 + 768 = 773, with text-style data limited to 768 bytes instead of
		// 2048.
		uint capacity = 773;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 1 > max_size) {
			return 0;
		}
		MrsGen.set_u8(payload, index, type);
		index += 1;
		if (index > max_size) {
			return 0;
		}
		if (data.Length > 768) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 34, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_whisper(	IntPtr 	conn
						,	ulong 	userid
						,	byte[] data
						) {
		uint index = 0;
		// The capacity is 8 + 4 + 768 = 780: the user id, then the length-prefixed data.
		uint capacity = 780;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 8 > max_size) {
			return 0;
		}
		MrsGen.set_u64(payload, index, userid);
		index += 8;
		if (index > max_size) {
			return 0;
		}
		if (data.Length > 768) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 35, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_get_serial_number(	IntPtr 	conn
						) {
		uint index = 0;
		// Like `send_pchat_stop`, this sends an empty payload as type 38 and returns 0 on success
		// as well as on failure.
		uint capacity = 0;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		
		if (!write_func(conn, 0, 38, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_text_chat(	IntPtr 	conn
						,	byte 	type
						,	byte[] data
						,	byte 	is_send_all_parallel_world
						) {
		uint index = 0;
		// The capacity is 1 + 4 + 768 + 1 = 774. The flag byte comes after the data array, so its
		// offset depends on `data.Length`.
		uint capacity = 774;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 1 > max_size) {
			return 0;
		}
		MrsGen.set_u8(payload, index, type);
		index += 1;
		if (index > max_size) {
			return 0;
		}
		if (data.Length > 768) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		if (index + 1 > max_size) {
			return 0;
		}
		// For 10 bytes of data, this flag lands at offset 1 + 4 + 10 = 15, and the method returns
		// 16.
		MrsGen.set_u8(payload, index, is_send_all_parallel_world);
		index += 1;
		if (index > max_size) {
			return 0;
		}
		
		if (!write_func(conn, 0, 41, payload, index)) {
			return 0;
		}
		return index;
	}
	
	public static uint send_text_chat_event_all(	IntPtr 	conn
						,	byte 	type
						,	byte[] data
						) {
		uint index = 0;
		// Same 773-byte layout as `send_tchat`, but sent as record type 42 instead of 34.
		uint capacity = 773;
		if (capacity==0) { 
			capacity = 1; 
		}
		byte[] payload = new byte[capacity]; 
		uint max_size = capacity;
		
		if (index + 1 > max_size) {
			return 0;
		}
		MrsGen.set_u8(payload, index, type);
		index += 1;
		if (index > max_size) {
			return 0;
		}
		if (data.Length > 768) {
			return 0;
		}
		if (index + 4 > max_size) {
			return 0;
		}
		MrsGen.set_u32(payload, index, (uint)data.Length);
		index += 4;
		{
			for(uint i=0; i<data.Length; i++) {
				if (index + 1 > max_size) {
					return 0;
				}
				MrsGen.set_u8(payload, index, data[i]);
				index += 1;
			}
		}
		if (index > max_size) {
			return 0;
		}
		
		// Record type 42 is the highest outgoing type number.
		if (!write_func(conn, 0, 42, payload, index)) {
			return 0;
		}
		return index;
	}
};
} // namespace iw

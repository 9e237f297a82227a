/*
 * Converts between byte buffers and the records exchanged by a set of plugin calls, with one
 * get_/set_ pair per record type built on MrsGen's primitive readers and writers. Each record
 * decoder takes a start offset and a count of available bytes. It reads the fields in declaration
 * order while keeping a running consumed count, and returns that count, or 0 as soon as the input
 * runs short. Each encoder writes the same fields in the same order from a start offset and
 * returns _ofs minus its starting offset. Variable-length byte and ushort fields are laid out as a
 * u32 element count followed by the elements, and the constants record the largest payload and
 * encoded size of each record.
 */
namespace iw
{
	/* ============================================================================
	 * <iw_sdk> declaration
	 * ============================================================================ */

	public class Defs
	{
		/// <summary>
		/// Each *_DATA_MAX value is the largest data payload of the record named in its trailing
		/// tag. The 2048 or 768 reappears inside the matching *_MAX_CALLSIZE sum further down.
		/// </summary>
		public const uint ENTITY_UPDATE_DATA_MAX = 2048;/* plugin entity_update */
		/// <summary>
		/// Counts ushort elements, not bytes: 16 elements of 2 bytes after the 4-byte count give 4
		/// + 32 = 36, the value of MIXING_ADDR_MAX_CALLSIZE.
		/// </summary>
		public const uint MIXING_ADDR_LIST_MAX = 16;/* plugin mixing_addr */
		/// <summary>
		/// Counts bytes of ftsv_index, so a full map_update_t record is the 4-byte count plus 8
		/// bytes, which is the 12 in MAP_UPDATE_MAX_CALLSIZE.
		/// </summary>
		public const uint MAP_UPDATE_FTSV_INDEX_MAX = 8;/* plugin map_update */
		public const uint ENTITY_NEARCAST_POS_DATA_MAX = 2048;/* plugin entity_nearcast_pos */
		public const uint ENTITY_NEARCAST_DATA_MAX = 2048;/* plugin entity_nearcast */
		public const uint USER_UNICAST_DATA_MAX = 2048;/* plugin user_unicast */
		public const uint ENTITY_UNICAST_DATA_MAX = 2048;/* plugin entity_unicast */
		public const uint UNICAST_RESULT_DATA_MAX = 2048;/* plugin unicast_result */
		public const uint ENTITY_CREATE_DATA_MAX = 2048;/* plugin entity_create */
		public const uint ENTITY_QUERY_RESULT_DATA_MAX = 2048;/* plugin entity_query_result */
		public const uint SYS_MSG_DATA_MAX = 2048;/* plugin sys_msg */
		/// <summary>
		/// The chat-style records (tchat, whisper, tchat_result, text_chat, text_chat_event_all)
		/// cap their data at 768 rather than 2048, which is why their call sizes sit near 770
		/// instead of near 2060.
		/// </summary>
		public const uint TCHAT_DATA_MAX = 768;/* plugin tchat */
		public const uint WHISPER_DATA_MAX = 768;/* plugin whisper */
		public const uint TCHAT_RESULT_DATA_MAX = 768;/* plugin tchat_result */
		public const uint WORLD_MESSAGE_DATA_MAX = 2048;/* plugin world_message */
		public const uint TEXT_CHAT_DATA_MAX = 768;/* plugin text_chat */
		public const uint TEXT_CHAT_EVENT_ALL_DATA_MAX = 768;/* plugin text_chat_event_all */
		/// <summary>
		/// Each *_MAX_CALLSIZE value is the encoded size of a record with its variable field full.
		/// For join_t that is three u64 and two u16: 8 + 8 + 8 + 2 + 2 = 28.
		/// </summary>
		public const int JOIN_MAX_CALLSIZE = 28;/* plugin join */
		/// <summary>
		/// join_result_t is the 4-byte ResultCode written by set_ResultCode plus an 8-byte
		/// entity_id, giving 12.
		/// </summary>
		public const int JOIN_RESULT_MAX_CALLSIZE = 12;/* plugin join_result */
		/// <summary>
		/// 2062 = 8 (server_entity_id) + 2 (offset) + 4 (data count) + 2048
		/// (ENTITY_UPDATE_DATA_MAX).
		/// </summary>
		public const int ENTITY_UPDATE_MAX_CALLSIZE = 2062;/* plugin entity_update */
		/// <summary>
		/// 20 = 8-byte server_entity_id plus x, y and z at 4 bytes each; the record has no variable
		/// part, so this is also its only size.
		/// </summary>
		public const int ENTITY_POSITION_MAX_CALLSIZE = 20;/* plugin entity_position */
		public const int GUILD_MIXING_MAX_CALLSIZE = 2;/* plugin guild_mixing */
		/// <summary>
		/// 36 = 4-byte element count + MIXING_ADDR_LIST_MAX (16) × 2 bytes per ushort.
		/// </summary>
		public const int MIXING_ADDR_MAX_CALLSIZE = 36;/* plugin mixing_addr */
		public const int MAP_UPDATE_MAX_CALLSIZE = 12;/* plugin map_update */
		/// <summary>
		/// 2079 = 8 + 3×4 + 2 (offset) + 4 (pf) + 1 (broadcast) + 4 (count) + 2048, the largest of
		/// the entity call sizes except ENTITY_QUERY_RESULT.
		/// </summary>
		public const int ENTITY_NEARCAST_POS_MAX_CALLSIZE = 2079;/* plugin entity_nearcast_pos */
		/// <summary>
		/// 2067 = 8 + 2 + 4 + 1 + 4 + 2048, the same as the nearcast_pos sum without the 12 bytes
		/// of x, y and z.
		/// </summary>
		public const int ENTITY_NEARCAST_MAX_CALLSIZE = 2067;/* plugin entity_nearcast */
		public const int USER_UNICAST_MAX_CALLSIZE = 2062;/* plugin user_unicast */
		public const int ENTITY_UNICAST_MAX_CALLSIZE = 2062;/* plugin entity_unicast */
		/// <summary>
		/// 2070 = two u64 ids (16) + 2 (offset) + 4 (count) + 2048.
		/// </summary>
		public const int UNICAST_RESULT_MAX_CALLSIZE = 2070;/* plugin unicast_result */
		/// <summary>
		/// 2071 = 4 (lifetime) + 12 (x, y, z) + 4 (count) + 2048 + 2 (max_len) + 1 (option);
		/// max_len and option follow the data on the wire.
		/// </summary>
		public const int ENTITY_CREATE_MAX_CALLSIZE = 2071;/* plugin entity_create */
		/// <summary>
		/// 18 = 8-byte server_entity_id + 8-byte create_time (f64) + 2-byte max_len.
		/// </summary>
		public const int ENTITY_CREATE_RESULT_MAX_CALLSIZE = 18;/* plugin entity_create_result */
		public const int ENTITY_REMOVE_MAX_CALLSIZE = 8;/* plugin entity_remove */
		public const int ENTITY_REMOVE_NOTIFY_MAX_CALLSIZE = 8;/* plugin entity_remove_notify */
		/// <summary>
		/// leave_t holds only the one-byte disconnect field.
		/// </summary>
		public const int LEAVE_MAX_CALLSIZE = 1;/* plugin leave */
		public const int ENTITY_SET_HOLDER_MAX_CALLSIZE = 8;/* plugin entity_set_holder */
		public const int ENTITY_RELEASE_HOLDER_MAX_CALLSIZE = 8;/* plugin entity_release_holder */
		/// <summary>
		/// 16 = server_entity_id plus holder_id, both u64.
		/// </summary>
		public const int ENTITY_HOLDER_MAX_CALLSIZE = 16;/* plugin entity_holder */
		public const int PING_MAX_CALLSIZE = 4;/* plugin ping */
		/// <summary>
		/// 12 = 4-byte send_time (f32) + 8-byte server_time (f64).
		/// </summary>
		public const int PONG_MAX_CALLSIZE = 12;/* plugin pong */
		public const int ENTITY_QUERY_MAX_CALLSIZE = 8;/* plugin entity_query */
		public const int UUID_QUERY_MAX_CALLSIZE = 8;/* plugin uuid_query */
		/// <summary>
		/// 2080 = three u64 fields (24) + 4-byte entity_type + 4-byte count + 2048, the largest
		/// call size listed.
		/// </summary>
		public const int ENTITY_QUERY_RESULT_MAX_CALLSIZE = 2080;/* plugin entity_query_result */
		/// <summary>
		/// 2054 = 2-byte type + 4-byte count + 2048; WORLD_MESSAGE_MAX_CALLSIZE has the same layout
		/// and value.
		/// </summary>
		public const int SYS_MSG_MAX_CALLSIZE = 2054;/* plugin sys_msg */
		public const int PCHAT_REQUEST_MAX_CALLSIZE = 8;/* plugin pchat_request */
		public const int PCHAT_ASK_MAX_CALLSIZE = 8;/* plugin pchat_ask */
		/// <summary>
		/// 20 = 4-byte ResultCode + caller_userid and self_userid at 8 bytes each.
		/// </summary>
		public const int PCHAT_ASK_RESULT_MAX_CALLSIZE = 20;/* plugin pchat_ask_result */
		/// <summary>
		/// The calls sized 0 here (pchat_request_fail, pchat_stop, pchat_stop_result,
		/// get_serial_number) carry no fields. Defs has no get_/set_ pair or *_T_MAX_SIZE entry for
		/// them.
		/// </summary>
		public const int PCHAT_REQUEST_FAIL_MAX_CALLSIZE = 0;/* plugin pchat_request_fail */
		public const int PCHAT_REQUEST_RESULT_MAX_CALLSIZE = 2;/* plugin pchat_request_result */
		public const int PCHAT_STOP_MAX_CALLSIZE = 0;/* plugin pchat_stop */
		public const int PCHAT_STOP_RESULT_MAX_CALLSIZE = 0;/* plugin pchat_stop_result */
		/// <summary>
		/// 773 = 1-byte type + 4-byte count + 768 (TCHAT_DATA_MAX).
		/// </summary>
		public const int TCHAT_MAX_CALLSIZE = 773;/* plugin tchat */
		/// <summary>
		/// 780 = 8-byte userid + 4-byte count + 768.
		/// </summary>
		public const int WHISPER_MAX_CALLSIZE = 780;/* plugin whisper */
		/// <summary>
		/// 781 = 8-byte user_id + 1-byte type + 4-byte count + 768.
		/// </summary>
		public const int TCHAT_RESULT_MAX_CALLSIZE = 781;/* plugin tchat_result */
		/// <summary>
		/// Three single-byte fields: type, period and times.
		/// </summary>
		public const int TCHAT_LIMIT_MAX_CALLSIZE = 3;/* plugin tchat_limit */
		public const int GET_SERIAL_NUMBER_MAX_CALLSIZE = 0;/* plugin get_serial_number */
		public const int GET_SERIAL_NUMBER_RESULT_MAX_CALLSIZE = 8;/* plugin get_serial_number_result */
		public const int WORLD_MESSAGE_MAX_CALLSIZE = 2054;/* plugin world_message */
		/// <summary>
		/// 774 = 1 + 4 + 768 + 1, one more than TEXT_CHAT_EVENT_ALL because text_chat_t ends with
		/// the extra is_send_all_parallel_world byte.
		/// </summary>
		public const int TEXT_CHAT_MAX_CALLSIZE = 774;/* plugin text_chat */
		public const int TEXT_CHAT_EVENT_ALL_MAX_CALLSIZE = 773;/* plugin text_chat_event_all */

		/* ============================================================================
		 * <iw_sdk> adapters & castes & primitives
		 * ============================================================================ */

		public const int JOIN_T_MAX_SIZE = 28;
		/// <summary>
		/// Every *_T_MAX_SIZE value here equals the *_MAX_CALLSIZE value of the same record, keyed
		/// by type name instead of call name. A layout change has to update both lists.
		/// </summary>
		public const int JOIN_RESULT_T_MAX_SIZE = 12;
		public const int ENTITY_UPDATE_T_MAX_SIZE = 2062;
		public const int ENTITY_POSITION_T_MAX_SIZE = 20;
		/// <summary>
		/// Belongs to the MixingAddr record, whose ip is a string encoded by MrsGen.set_str. It has
		/// no *_MAX_CALLSIZE partner, so its value is not one of the fixed-width sums above.
		/// </summary>
		public const int MIXINGADDR_MAX_SIZE = 56;
		public const int GUILD_MIXING_T_MAX_SIZE = 2;
		public const int MIXING_ADDR_T_MAX_SIZE = 36;
		public const int MAP_UPDATE_T_MAX_SIZE = 12;
		public const int ENTITY_NEARCAST_POS_T_MAX_SIZE = 2079;
		public const int ENTITY_NEARCAST_T_MAX_SIZE = 2067;
		public const int USER_UNICAST_T_MAX_SIZE = 2062;
		public const int ENTITY_UNICAST_T_MAX_SIZE = 2062;
		public const int UNICAST_RESULT_T_MAX_SIZE = 2070;
		public const int ENTITY_CREATE_T_MAX_SIZE = 2071;
		public const int ENTITY_CREATE_RESULT_T_MAX_SIZE = 18;
		public const int ENTITY_REMOVE_T_MAX_SIZE = 8;
		public const int ENTITY_REMOVE_NOTIFY_T_MAX_SIZE = 8;
		public const int LEAVE_T_MAX_SIZE = 1;
		public const int ENTITY_SET_HOLDER_T_MAX_SIZE = 8;
		public const int ENTITY_RELEASE_HOLDER_T_MAX_SIZE = 8;
		public const int ENTITY_HOLDER_T_MAX_SIZE = 16;
		public const int PING_T_MAX_SIZE = 4;
		public const int PONG_T_MAX_SIZE = 12;
		public const int ENTITY_QUERY_T_MAX_SIZE = 8;
		public const int UUID_QUERY_T_MAX_SIZE = 8;
		public const int ENTITY_QUERY_RESULT_T_MAX_SIZE = 2080;
		public const int SYS_MSG_T_MAX_SIZE = 2054;
		public const int PCHAT_REQUEST_T_MAX_SIZE = 8;
		public const int PCHAT_ASK_T_MAX_SIZE = 8;
		public const int PCHAT_ASK_RESULT_T_MAX_SIZE = 20;
		public const int PCHAT_REQUEST_RESULT_T_MAX_SIZE = 2;
		public const int TCHAT_T_MAX_SIZE = 773;
		public const int WHISPER_T_MAX_SIZE = 780;
		public const int TCHAT_RESULT_T_MAX_SIZE = 781;
		public const int TCHAT_LIMIT_T_MAX_SIZE = 3;
		public const int GET_SERIAL_NUMBER_RESULT_T_MAX_SIZE = 8;
		public const int WORLD_MESSAGE_T_MAX_SIZE = 2054;
		public const int TEXT_CHAT_T_MAX_SIZE = 774;
		public const int TEXT_CHAT_EVENT_ALL_T_MAX_SIZE = 773;



		/* ResultCode*/
		public static uint get_ResultCode(byte[] buf, uint ofs, ref ResultCode outval, uint left)
		{
			// left is the number of bytes available from ofs. When fewer than 4 remain, outval is
			// overwritten with RESULTCODE_SUCCESS and 0 is returned, so callers must judge the
			// outcome by the return value and not by outval.
			if (left < 4)
			{
				outval = ResultCode.RESULTCODE_SUCCESS; /* error set	*/
				return 0;
			}
			// The i32 is cast to ResultCode without any range test, so an integer with no named
			// member still becomes a ResultCode value.
			outval = (ResultCode) (MrsGen.get_i32(buf, ofs));
			return ((uint) 4);
		}

		/// <summary>
		/// Writes inval as a 4-byte i32 only when left is at least 4. It returns 4, or 0 without
		/// touching buf.
		/// </summary>
		public static uint set_ResultCode(byte[] buf, uint ofs, ResultCode inval, uint left)
		{
			if (left < 4)
			{
				return 0;	/* error */
			}

			MrsGen.set_i32(buf, ofs, (int)(inval));
			return ((uint) 4);
		}

		/*
		 * func join_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_join_t(byte[] _buf, uint _topofs, ref join_t _outval, uint _avail)
		{
			// _totalofs is the count consumed relative to _topofs, and every read goes to _topofs
			// + _totalofs. A field is read only after checking that _avail - _totalofs covers its
			// width. Because _totalofs grows only after such a check, the uint subtraction never
			// wraps.
			uint _totalofs = 0;

			/* world_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// Wire order is world_id, user_id, access_key, sync_offset, max_len. With _avail = 27
			// the last check sees 27 - 26 = 1 < 2 and returns 0, with the first four fields
			// already stored in _outval.
			_outval.world_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* user_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			_outval.user_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* access_key */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			_outval.access_key = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* sync_offset */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.sync_offset = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* max_len */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.max_len = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			// A full decode returns 28. A caller can add this to _topofs to reach the byte after
			// the record.
			return (_totalofs);
		}

		public static uint set_join_t(byte[] _buf, uint _ofs, ref join_t _inval, uint _left)
		{
			// Unlike the decoders, _totalofs here keeps the absolute start offset and _ofs moves
			// through _buf. The result is the distance between them.
			uint _totalofs = _ofs;

			/* world_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			// Fields are written in exactly the order get_join_t reads them. Reordering either
			// side would break a round trip.
			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.world_id)));
			_ofs += 8;

			/* user_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.user_id)));
			_ofs += 8;

			/* access_key */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.access_key)));
			_ofs += 8;

			/* sync_offset */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.sync_offset)));
			_ofs += 2;

			/* max_len */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.max_len)));
			_ofs += 2;

			// Returns 28 for a join_t when every write was made.
			return (_ofs - _totalofs);
		}

		/*
		 * func join_result_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_join_result_t(byte[] _buf, uint _topofs, ref join_result_t _outval, uint _avail)
		{
			// Same relative-count scheme as get_join_t, but the first field is decoded by a nested
			// helper instead of a MrsGen call.
			uint _totalofs = 0;

			/* result_code */
			{
				uint _tempsize;

				// get_ResultCode is given the remaining count _avail - _totalofs, so its own
				// 4-byte test applies to what is left. A 0 return aborts before entity_id is read.
				if ((_tempsize = get_ResultCode(_buf, (_topofs + _totalofs), ref _outval.result_code, (_avail - _totalofs))) == 0)
				{
					return ((uint) 0);
				}
				else if((_totalofs + _tempsize) > _avail)
				{
					// Also rejects a helper size that would carry _totalofs past _avail. This
					// keeps the invariant that later subtractions stay non-negative.
					return 0;
				}
				_totalofs += _tempsize;
			}

			/* entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// entity_id starts 4 bytes in, right after the code, which gives 4 + 8 = 12 bytes in
			// all.
			_outval.entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		public static uint set_join_result_t(byte[] _buf, uint _ofs, ref join_result_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* result_code */
			{
				uint _tempsize;

				// The 4-byte code is written first. When set_ResultCode returns 0, the function
				// stops before entity_id is written.
				if ((_tempsize = set_ResultCode(_buf, _ofs, (_inval.result_code), (_left - _ofs))) == 0)
				{
					return ((uint) 0);
				}
				_ofs += _tempsize;
			}

			/* entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.entity_id)));
			_ofs += 8;

			// Returns 12 on success: 4 from set_ResultCode plus 8 for entity_id.
			return (_ofs - _totalofs);
		}

		/*
		 * func entity_update_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_update_t(byte[] _buf, uint _topofs, ref entity_update_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// Layout: server_entity_id u64, offset u16, then data as a u32 byte count followed by
			// that many bytes. The header before the count is 10 bytes.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* offset */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.offset = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// The < 4 test just above guarantees (_avail - _totalofs) - 4 cannot wrap. For
				// example, with _avail = 20, 10 header bytes and the 4-byte count leave 6, so a
				// count of 6 decodes and a count of 7 returns 0.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				// The array is allocated only after the declared length fits the remaining input.
				// A count far larger than the buffer returns 0 without allocating.
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				// A zero count allocates an empty array and skips the loop, so the function
				// returns 8 + 2 + 4 = 14.
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					// Copies one byte per pass through MrsGen.get_u8, advancing _totalofs by 1
					// each time.
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			// On success the count equals 14 plus the data length.
			return (_totalofs);
		}

		public static uint set_entity_update_t(byte[] _buf, uint _ofs, ref entity_update_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			// Encodes in the same order get_entity_update_t decodes: id, offset, count, bytes.
			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			/* offset */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.offset)));
			_ofs += 2;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			// data must be non-null, because its Length becomes the u32 count and reading Length
			// on a null array throws NullReferenceException.
			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			// The loop writes each byte after the count. For 3 data bytes the function returns 8 +
			// 2 + 4 + 3 = 17, and for an empty array it returns 14 with only the count written.
			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_position_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_position_t(byte[] _buf, uint _topofs, ref entity_position_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// A fixed 20-byte record, server_entity_id then x, y and z as i32, with no count
			// prefix. Any _avail below 20 returns 0 at the first field that does not fit.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* x */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.x = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* y */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.y = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* z */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.z = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			// Returns 20 on success, the value of ENTITY_POSITION_MAX_CALLSIZE.
			return (_totalofs);
		}

		/// <summary>
		/// Mirror of get_entity_position_t: one u64 and three i32 in the same order. It returns 20
		/// when all are written.
		/// </summary>
		public static uint set_entity_position_t(byte[] _buf, uint _ofs, ref entity_position_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			/* x */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.x));
			_ofs += 4;

			/* y */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.y));
			_ofs += 4;

			/* z */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.z));
			_ofs += 4;

			return (_ofs - _totalofs);
		}

		/*
		 * func MixingAddr
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_MixingAddr(byte[] _buf, uint _topofs, ref MixingAddr _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* ip */
			_outval.ip = "";
			{
				uint _temptotalofs;

				// The ip string is decoded by MrsGen.get_str into _outval.ip by ref. Its nonzero
				// return is added to _totalofs as bytes consumed, and 0 aborts the decode.
				if ((_temptotalofs = MrsGen.get_str(_buf, (_topofs + _totalofs), ref _outval.ip, (_avail - _totalofs))) == 0)
				{
					return ((uint) 0);
				}
				_totalofs += _temptotalofs;
			}

			/* port */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			// port sits right after however many bytes the string took, so its offset varies with
			// the ip value.
			_outval.port = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			return (_totalofs);
		}

		public static uint set_MixingAddr(byte[] _buf, uint _ofs, ref MixingAddr _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* ip */
			{
				uint _temptotalofs;

				// set_str gets _left - _ofs as its room, and its nonzero return moves _ofs past
				// the string so the port lands right after it.
				if ((_temptotalofs = MrsGen.set_str(_buf, _ofs, (_inval.ip), (_left - _ofs))) == 0)
				{
					return ((uint) 0);
				}
				_ofs += _temptotalofs;
			}

			/* port */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.port)));
			_ofs += 2;

			// Returns the string's encoded size plus 2.
			return (_ofs - _totalofs);
		}

		/*
		 * func guild_mixing_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_guild_mixing_t(byte[] _buf, uint _topofs, ref guild_mixing_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* addr_port */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			// A 2-byte record holding only addr_port as u16. pchat_request_result_t has the same
			// layout.
			_outval.addr_port = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			return (_totalofs);
		}

		/// <summary>
		/// Writes addr_port as u16 and returns 2.
		/// </summary>
		public static uint set_guild_mixing_t(byte[] _buf, uint _ofs, ref guild_mixing_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* addr_port */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.addr_port)));
			_ofs += 2;

			return (_ofs - _totalofs);
		}

		/*
		 * func mixing_addr_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_mixing_addr_t(byte[] _buf, uint _topofs, ref mixing_addr_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* list */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalarraylen_1;

				_totalarraylen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// list holds u16 elements, so the element count is checked against the bytes left
				// after the count prefix divided by 2. With 11 bytes available, (11 - 4) / 2 = 3,
				// so a count of 3 passes and 4 returns 0; integer division ignores the odd byte.
				if (_totalarraylen_1 > (((_avail - _totalofs) - 4) / 2))
				{
					return ((uint) 0);
				}
				// Allocation comes after the check, so the array never has more elements than the
				// input can supply.
				_outval.list = new ushort[_totalarraylen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalarraylen_1; i++)
				{
					if ((_avail - _totalofs) < 2)
					{
						return ((uint) 0);
					}

					// Each element takes 2 bytes. A count of 3 returns 4 + 6 = 10, leaving the
					// eleventh byte unconsumed for the caller.
					_outval.list[i] = MrsGen.get_u16(_buf, (_topofs + _totalofs));
					_totalofs += 2;
				}
			}

			return (_totalofs);
		}

		public static uint set_mixing_addr_t(byte[] _buf, uint _ofs, ref mixing_addr_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* list */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			// list must be non-null. The prefix holds the element count, not the byte count: 16
			// elements write 16, then 32 bytes, 36 in total.
			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.list.Length));
			_ofs += 4;

			// Each pass writes one u16 and moves _ofs by 2.
			for (uint i = 0; i < _inval.list.Length; i++)
			{
				if (_left < 2)
				{
					return ((uint) 0);
				}

				MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.list[i])));
				_ofs += 2;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func map_update_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_map_update_t(byte[] _buf, uint _topofs, ref map_update_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* ftsv_index */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				// ftsv_index uses the same count-then-bytes layout as the data fields in the other
				// records. A full 8-byte index gives 4 + 8 = 12.
				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				// As in the other byte arrays, a zero count yields an empty array and a return of
				// 4.
				_outval.ftsv_index = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.ftsv_index[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		public static uint set_map_update_t(byte[] _buf, uint _ofs, ref map_update_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* ftsv_index */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			// ftsv_index must be non-null, because its Length is read for the count.
			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.ftsv_index.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.ftsv_index.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.ftsv_index[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_nearcast_pos_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_nearcast_pos_t(byte[] _buf, uint _topofs, ref entity_nearcast_pos_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// Field order: server_entity_id u64; x, y and z i32; offset u16; pf f32; broadcast u8;
			// then data. The fixed part is 8 + 12 + 2 + 4 + 1 = 27 bytes before the count.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* x */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.x = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* y */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.y = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* z */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.z = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* offset */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.offset = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* pf */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			// pf is read with MrsGen.get_f32, a 4-byte value, so the broadcast byte starts at
			// relative offset 26.
			_outval.pf = MrsGen.get_f32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* broadcast */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// broadcast is the last fixed field. The data count therefore starts at relative
			// offset 27.
			_outval.broadcast = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// Example: _avail = 40 leaves 40 - 27 - 4 = 9 bytes, so a count of 9 decodes and
				// returns 40, while a count of 10 returns 0.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			// On success returns 31 plus the data length, up to 2079.
			return (_totalofs);
		}

		/// <summary>
		/// Writes the eight fields in the order get_entity_nearcast_pos_t reads them. The fixed
		/// fields come before the count, so 27 bytes are in _buf before the data step.
		/// </summary>
		public static uint set_entity_nearcast_pos_t(byte[] _buf, uint _ofs, ref entity_nearcast_pos_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			/* x */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.x));
			_ofs += 4;

			/* y */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.y));
			_ofs += 4;

			/* z */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.z));
			_ofs += 4;

			/* offset */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.offset)));
			_ofs += 2;

			/* pf */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_f32(_buf, _ofs, (float)( _inval.pf));
			_ofs += 4;

			/* broadcast */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.broadcast)));
			_ofs += 1;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			// data must be non-null here as well; its Length becomes the u32 count.
			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			// Returns 31 plus the number of data bytes written.
			return (_ofs - _totalofs);
		}

		/*
		 * func entity_nearcast_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_nearcast_t(byte[] _buf, uint _topofs, ref entity_nearcast_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// Same as entity_nearcast_pos_t without x, y and z: 8 + 2 + 4 + 1 = 15 fixed bytes,
			// then the count and data, 2067 at most.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* offset */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.offset = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* pf */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.pf = MrsGen.get_f32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* broadcast */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			_outval.broadcast = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// After the 15 fixed bytes and the count, (_avail - _totalofs) - 4 is what data
				// may use. With _avail = 25 that is 6 bytes.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Writes server_entity_id, offset, pf and broadcast, then the count and bytes. It returns
		/// 19 plus the data length.
		/// </summary>
		public static uint set_entity_nearcast_t(byte[] _buf, uint _ofs, ref entity_nearcast_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			/* offset */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.offset)));
			_ofs += 2;

			/* pf */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_f32(_buf, _ofs, (float)( _inval.pf));
			_ofs += 4;

			/* broadcast */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.broadcast)));
			_ofs += 1;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			// A null data array throws NullReferenceException here, after the fixed fields are
			// already in _buf.
			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func user_unicast_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_user_unicast_t(byte[] _buf, uint _topofs, ref user_unicast_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* to_user_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// to_user_id u64, offset u16, then data. The layout matches entity_unicast_t and
			// entity_update_t apart from field names, so 14 bytes plus the data length, up to
			// 2062.
			_outval.to_user_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* offset */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.offset = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// The allowed length is what remains after the 10-byte header and the 4-byte
				// count.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Encodes to_user_id, offset, count and bytes. It returns 14 plus the data length.
		/// </summary>
		public static uint set_user_unicast_t(byte[] _buf, uint _ofs, ref user_unicast_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* to_user_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.to_user_id)));
			_ofs += 8;

			/* offset */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.offset)));
			_ofs += 2;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			// Requires a non-null data array for the Length read.
			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_unicast_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_unicast_t(byte[] _buf, uint _topofs, ref entity_unicast_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* to_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// to_entity_id takes the place of to_user_id; otherwise the decode matches
			// get_user_unicast_t byte for byte.
			_outval.to_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* offset */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.offset = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Same wire image as set_user_unicast_t with to_entity_id in the first 8 bytes.
		/// </summary>
		public static uint set_entity_unicast_t(byte[] _buf, uint _ofs, ref entity_unicast_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* to_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.to_entity_id)));
			_ofs += 8;

			/* offset */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.offset)));
			_ofs += 2;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func unicast_result_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_unicast_result_t(byte[] _buf, uint _topofs, ref unicast_result_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* from_user_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// Two u64 ids come first, from_user_id then from_entity_id, then offset and data: 18 +
			// 4 + length, at most 2070.
			_outval.from_user_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* from_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// from_entity_id occupies bytes 8 to 15 of the record.
			_outval.from_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* offset */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.offset = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// With the 18-byte header and the 4-byte count read, the data must fit in _avail -
				// 22.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Writes both ids, offset, count and bytes in decode order. It returns 22 plus the data
		/// length.
		/// </summary>
		public static uint set_unicast_result_t(byte[] _buf, uint _ofs, ref unicast_result_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* from_user_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.from_user_id)));
			_ofs += 8;

			/* from_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.from_entity_id)));
			_ofs += 8;

			/* offset */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.offset)));
			_ofs += 2;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_create_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_create_t(byte[] _buf, uint _topofs, ref entity_create_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* lifetime */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			// lifetime leads the record as a 4-byte f32, followed by x, y and z as i32. That makes
			// 16 bytes before the data count.
			_outval.lifetime = MrsGen.get_f32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* x */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.x = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* y */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.y = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* z */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			_outval.z = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// data sits in the middle of this record, so max_len and option are located after
				// the decoded bytes. With 5 data bytes max_len starts at 16 + 4 + 5 = 25, option
				// at 27, and the function returns 28.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			/* max_len */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			// The length test only ensures the bytes fit, not the 3 trailing bytes. A count that
			// uses every remaining byte passes above and then returns 0 here.
			_outval.max_len = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* option */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// option is the final byte, so a full decode consumes 23 plus the data length.
			_outval.option = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			return (_totalofs);
		}

		/// <summary>
		/// Encodes lifetime, x, y, z, the data count and bytes, then max_len and option. The
		/// trailing fields' position depends on data.Length.
		/// </summary>
		public static uint set_entity_create_t(byte[] _buf, uint _ofs, ref entity_create_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* lifetime */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_f32(_buf, _ofs, (float)( _inval.lifetime));
			_ofs += 4;

			/* x */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.x));
			_ofs += 4;

			/* y */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.y));
			_ofs += 4;

			/* z */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.z));
			_ofs += 4;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			// data must be non-null; its Length is written before any byte of the array.
			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			/* max_len */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			// _ofs already includes the data bytes when max_len is written. With 5 data bytes the
			// function returns 28.
			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.max_len)));
			_ofs += 2;

			/* option */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.option)));
			_ofs += 1;

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_create_result_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_create_result_t(byte[] _buf, uint _topofs, ref entity_create_result_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// server_entity_id u64, create_time f64 through get_f64, then max_len u16: 8 + 8 + 2 =
			// 18 bytes, with no variable part.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* create_time */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// create_time is an 8-byte f64 read, distinct from the 4-byte f32 used for lifetime in
			// entity_create_t.
			_outval.create_time = MrsGen.get_f64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* max_len */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			_outval.max_len = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			return (_totalofs);
		}

		/// <summary>
		/// Writes the three fields in decode order and returns 18.
		/// </summary>
		public static uint set_entity_create_result_t(byte[] _buf, uint _ofs, ref entity_create_result_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			/* create_time */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_f64(_buf, _ofs, (double)( _inval.create_time));
			_ofs += 8;

			/* max_len */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.max_len)));
			_ofs += 2;

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_remove_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_remove_t(byte[] _buf, uint _topofs, ref entity_remove_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// A single u64 server_entity_id, 8 bytes. entity_remove_notify_t, entity_set_holder_t,
			// entity_release_holder_t and entity_query_t share this one-field layout.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		/// <summary>
		/// Writes the 8-byte id and returns 8.
		/// </summary>
		public static uint set_entity_remove_t(byte[] _buf, uint _ofs, ref entity_remove_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_remove_notify_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_remove_notify_t(byte[] _buf, uint _topofs, ref entity_remove_notify_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// Same 8-byte layout as entity_remove_t. Any _avail below 8 returns 0 with nothing
			// stored.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		public static uint set_entity_remove_notify_t(byte[] _buf, uint _ofs, ref entity_remove_notify_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func leave_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_leave_t(byte[] _buf, uint _topofs, ref leave_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* disconnect */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// disconnect is one byte and the whole record. _avail of 0 returns 0, and anything
			// larger returns 1.
			_outval.disconnect = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			return (_totalofs);
		}

		/// <summary>
		/// Writes the disconnect byte and returns 1.
		/// </summary>
		public static uint set_leave_t(byte[] _buf, uint _ofs, ref leave_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* disconnect */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.disconnect)));
			_ofs += 1;

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_set_holder_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_set_holder_t(byte[] _buf, uint _topofs, ref entity_set_holder_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// One u64 field, identical on the wire to entity_remove_t.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		public static uint set_entity_set_holder_t(byte[] _buf, uint _ofs, ref entity_set_holder_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_release_holder_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_release_holder_t(byte[] _buf, uint _topofs, ref entity_release_holder_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// One u64 field, identical on the wire to entity_set_holder_t.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		public static uint set_entity_release_holder_t(byte[] _buf, uint _ofs, ref entity_release_holder_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_holder_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_holder_t(byte[] _buf, uint _topofs, ref entity_holder_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* holder_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// holder_id follows server_entity_id, for 16 bytes in all.
			_outval.holder_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		/// <summary>
		/// Writes server_entity_id then holder_id and returns 16.
		/// </summary>
		public static uint set_entity_holder_t(byte[] _buf, uint _ofs, ref entity_holder_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			/* holder_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.holder_id)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func ping_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_ping_t(byte[] _buf, uint _topofs, ref ping_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* send_time */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			// send_time is a 4-byte f32 and the only field.
			_outval.send_time = MrsGen.get_f32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			return (_totalofs);
		}

		public static uint set_ping_t(byte[] _buf, uint _ofs, ref ping_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* send_time */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_f32(_buf, _ofs, (float)( _inval.send_time));
			_ofs += 4;

			return (_ofs - _totalofs);
		}

		/*
		 * func pong_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_pong_t(byte[] _buf, uint _topofs, ref pong_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* send_time */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			// pong_t starts with the same 4-byte f32 send_time as ping_t, so both place it at
			// relative offset 0.
			_outval.send_time = MrsGen.get_f32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* server_time */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// server_time is an 8-byte f64 after send_time, 12 bytes in all.
			_outval.server_time = MrsGen.get_f64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		/// <summary>
		/// Writes send_time as f32 then server_time as f64, returning 12.
		/// </summary>
		public static uint set_pong_t(byte[] _buf, uint _ofs, ref pong_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* send_time */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_f32(_buf, _ofs, (float)( _inval.send_time));
			_ofs += 4;

			/* server_time */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_f64(_buf, _ofs, (double)( _inval.server_time));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_query_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_query_t(byte[] _buf, uint _topofs, ref entity_query_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// One u64 field, the same layout as entity_remove_t.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		public static uint set_entity_query_t(byte[] _buf, uint _ofs, ref entity_query_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func uuid_query_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_uuid_query_t(byte[] _buf, uint _topofs, ref uuid_query_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* uuid */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// uuid is a single u64, so this record is the same 8 bytes as entity_query_t with a
			// different field name.
			_outval.uuid = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		public static uint set_uuid_query_t(byte[] _buf, uint _ofs, ref uuid_query_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* uuid */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.uuid)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func entity_query_result_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_entity_query_result_t(byte[] _buf, uint _topofs, ref entity_query_result_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* server_entity_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// Three u64 fields (server_entity_id, uuid, holder_id) and entity_type as i32 come
			// before data: 28 fixed bytes, the count at offset 28, and 2080 with a full payload.
			_outval.server_entity_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* uuid */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			_outval.uuid = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* holder_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			_outval.holder_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* entity_type */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}

			// entity_type is read as a signed i32, unlike the unsigned u64 fields before it.
			_outval.entity_type = MrsGen.get_i32(_buf, (_topofs + _totalofs));
			_totalofs += 4;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// Data may use whatever remains after the 28 fixed bytes and the 4-byte count.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Encodes the four fixed fields, then the count and bytes. It returns 32 plus the data
		/// length.
		/// </summary>
		public static uint set_entity_query_result_t(byte[] _buf, uint _ofs, ref entity_query_result_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* server_entity_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.server_entity_id)));
			_ofs += 8;

			/* uuid */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.uuid)));
			_ofs += 8;

			/* holder_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.holder_id)));
			_ofs += 8;

			/* entity_type */
			if (_left < 4)
			{
				return ((uint) 0);
			}

			MrsGen.set_i32(_buf, _ofs, (int) ( _inval.entity_type));
			_ofs += 4;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func sys_msg_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_sys_msg_t(byte[] _buf, uint _topofs, ref sys_msg_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* type */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			// type is a u16 here, unlike the u8 type of tchat_t. world_message_t shares this exact
			// layout.
			_outval.type = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// After the 2-byte type and 4-byte count, data can use _avail - 6 bytes.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Writes type, count and bytes, returning 6 plus the data length.
		/// </summary>
		public static uint set_sys_msg_t(byte[] _buf, uint _ofs, ref sys_msg_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* type */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.type)));
			_ofs += 2;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func pchat_request_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_pchat_request_t(byte[] _buf, uint _topofs, ref pchat_request_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* userid */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// One u64 userid, 8 bytes.
			_outval.userid = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		public static uint set_pchat_request_t(byte[] _buf, uint _ofs, ref pchat_request_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* userid */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.userid)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func pchat_ask_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_pchat_ask_t(byte[] _buf, uint _topofs, ref pchat_ask_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* userid */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// Same 8-byte userid layout as pchat_request_t.
			_outval.userid = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		public static uint set_pchat_ask_t(byte[] _buf, uint _ofs, ref pchat_ask_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* userid */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.userid)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func pchat_ask_result_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_pchat_ask_result_t(byte[] _buf, uint _topofs, ref pchat_ask_result_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* result_code */
			{
				uint _tempsize;

				// The leading ResultCode goes through get_ResultCode exactly as in
				// get_join_result_t. A short buffer aborts before caller_userid.
				if ((_tempsize = get_ResultCode(_buf, (_topofs + _totalofs), ref _outval.result_code, (_avail - _totalofs))) == 0)
				{
					return ((uint) 0);
				}
				else if((_totalofs + _tempsize) > _avail)
				{
					return 0;
				}
				_totalofs += _tempsize;
			}

			/* caller_userid */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// caller_userid then self_userid, giving 4 + 8 + 8 = 20 bytes.
			_outval.caller_userid = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* self_userid */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			_outval.self_userid = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		/// <summary>
		/// Writes the 4-byte code through set_ResultCode, then the two u64 ids, and returns 20.
		/// </summary>
		public static uint set_pchat_ask_result_t(byte[] _buf, uint _ofs, ref pchat_ask_result_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* result_code */
			{
				uint _tempsize;

				if ((_tempsize = set_ResultCode(_buf, _ofs, (_inval.result_code), (_left - _ofs))) == 0)
				{
					return ((uint) 0);
				}
				_ofs += _tempsize;
			}

			/* caller_userid */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.caller_userid)));
			_ofs += 8;

			/* self_userid */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.self_userid)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func pchat_request_result_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_pchat_request_result_t(byte[] _buf, uint _topofs, ref pchat_request_result_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* addr_port */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			// Same 2-byte addr_port layout as guild_mixing_t.
			_outval.addr_port = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			return (_totalofs);
		}

		public static uint set_pchat_request_result_t(byte[] _buf, uint _ofs, ref pchat_request_result_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* addr_port */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.addr_port)));
			_ofs += 2;

			return (_ofs - _totalofs);
		}

		/*
		 * func tchat_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_tchat_t(byte[] _buf, uint _topofs, ref tchat_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* type */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// type is one byte, so the data count starts at relative offset 1; a 768-byte payload
			// gives 1 + 4 + 768 = 773.
			_outval.type = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// Data may use _avail - 5 bytes once type and the count are read.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Writes the type byte, count and bytes, returning 5 plus the data length.
		/// </summary>
		public static uint set_tchat_t(byte[] _buf, uint _ofs, ref tchat_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* type */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.type)));
			_ofs += 1;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func whisper_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_whisper_t(byte[] _buf, uint _topofs, ref whisper_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* userid */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// An 8-byte userid precedes data, so the count starts at offset 8 and a full decode
			// consumes 12 plus the length.
			_outval.userid = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// Data may use _avail - 12 bytes.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Writes userid, count and bytes. It returns 12 plus the data length, 780 with 768 bytes.
		/// </summary>
		public static uint set_whisper_t(byte[] _buf, uint _ofs, ref whisper_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* userid */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.userid)));
			_ofs += 8;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func tchat_result_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_tchat_result_t(byte[] _buf, uint _topofs, ref tchat_result_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* user_id */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// user_id u64 first, then a one-byte type: the tchat_t layout preceded by 8 bytes.
			_outval.user_id = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			/* type */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// type sits at offset 8, so the data count starts at 9.
			_outval.type = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Writes user_id, type, count and bytes, returning 13 plus the data length.
		/// </summary>
		public static uint set_tchat_result_t(byte[] _buf, uint _ofs, ref tchat_result_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* user_id */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.user_id)));
			_ofs += 8;

			/* type */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.type)));
			_ofs += 1;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func tchat_limit_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_tchat_limit_t(byte[] _buf, uint _topofs, ref tchat_limit_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* type */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// Three u8 fields (type, period, times), 3 bytes with no count prefix.
			_outval.type = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			/* period */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// period is the second byte.
			_outval.period = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			/* times */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// times is the third and last byte, so a full decode returns 3.
			_outval.times = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			return (_totalofs);
		}

		/// <summary>
		/// Writes the three bytes in order and returns 3.
		/// </summary>
		public static uint set_tchat_limit_t(byte[] _buf, uint _ofs, ref tchat_limit_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* type */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.type)));
			_ofs += 1;

			/* period */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.period)));
			_ofs += 1;

			/* times */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.times)));
			_ofs += 1;

			return (_ofs - _totalofs);
		}

		/*
		 * func get_serial_number_result_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_get_serial_number_result_t(byte[] _buf, uint _topofs, ref get_serial_number_result_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* serial_number */
			if ((_avail - _totalofs) < 8)
			{
				return ((uint) 0);
			}

			// One u64 serial_number, 8 bytes.
			_outval.serial_number = MrsGen.get_u64(_buf, (_topofs + _totalofs));
			_totalofs += 8;

			return (_totalofs);
		}

		/// <summary>
		/// Writes the 8-byte serial_number and returns 8.
		/// </summary>
		public static uint set_get_serial_number_result_t(byte[] _buf, uint _ofs, ref get_serial_number_result_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* serial_number */
			if (_left < 8)
			{
				return ((uint) 0);
			}

			MrsGen.set_u64(_buf, _ofs, ((ulong) ( _inval.serial_number)));
			_ofs += 8;

			return (_ofs - _totalofs);
		}

		/*
		 * func world_message_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_world_message_t(byte[] _buf, uint _topofs, ref world_message_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* type */
			if ((_avail - _totalofs) < 2)
			{
				return ((uint) 0);
			}

			// Same layout as sys_msg_t: u16 type, then count and data.
			_outval.type = MrsGen.get_u16(_buf, (_topofs + _totalofs));
			_totalofs += 2;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Writes type, count and bytes, returning 6 plus the data length.
		/// </summary>
		public static uint set_world_message_t(byte[] _buf, uint _ofs, ref world_message_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* type */
			if (_left < 2)
			{
				return ((uint) 0);
			}

			MrsGen.set_u16(_buf, _ofs, ((ushort) ( _inval.type)));
			_ofs += 2;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/*
		 * func text_chat_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_text_chat_t(byte[] _buf, uint _topofs, ref text_chat_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* type */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// Like tchat_t, a one-byte type precedes data, but this record adds a trailing byte.
			_outval.type = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// The length test does not reserve the trailing byte. A count that uses every
				// remaining byte passes here and fails at the final field.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			/* is_send_all_parallel_world */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// is_send_all_parallel_world is read after data, so its offset is 5 plus the data
			// length. A full decode returns 6 plus that length.
			_outval.is_send_all_parallel_world = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			return (_totalofs);
		}

		/// <summary>
		/// Writes type, count, bytes and then the trailing flag byte. It returns 6 plus the data
		/// length, 774 with 768 bytes.
		/// </summary>
		public static uint set_text_chat_t(byte[] _buf, uint _ofs, ref text_chat_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* type */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.type)));
			_ofs += 1;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			/* is_send_all_parallel_world */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			// The flag byte is written after the array, so _ofs already includes data.Length here.
			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.is_send_all_parallel_world)));
			_ofs += 1;

			return (_ofs - _totalofs);
		}

		/*
		 * func text_chat_event_all_t
		 * return value is [bytes] encoded.
		 * return value is [0] error.(but, encoding destination may be destroyed.)
		 */

		public static uint get_text_chat_event_all_t(byte[] _buf, uint _topofs, ref text_chat_event_all_t _outval, uint _avail)
		{
			uint _totalofs = 0;

			/* type */
			if ((_avail - _totalofs) < 1)
			{
				return ((uint) 0);
			}

			// Same layout as tchat_t: one type byte, then count and data, 773 at most.
			_outval.type = MrsGen.get_u8(_buf, (_topofs + _totalofs));
			_totalofs += 1;

			/* data */
			if ((_avail - _totalofs) < 4)
			{
				return ((uint) 0);
			}
			{
				uint _totalbytelen_1;

				_totalbytelen_1 = MrsGen.get_u32(_buf, (_topofs + _totalofs));
				// Data may use _avail - 5 bytes.
				if (_totalbytelen_1 > ((_avail - _totalofs) - 4))
				{
					return ((uint) 0);
				}
				_outval.data = new byte[_totalbytelen_1];

				_totalofs += 4;
				for (uint i = 0; i < _totalbytelen_1; i++)
				{
					if ((_avail - _totalofs) < 1)
					{
						return ((uint) 0);
					}
					_outval.data[i] = (byte) (MrsGen.get_u8(_buf, (_topofs + _totalofs)));
					_totalofs += 1;
				}
			}

			return (_totalofs);
		}

		/// <summary>
		/// Writes type, count and bytes, returning 5 plus the data length.
		/// </summary>
		public static uint set_text_chat_event_all_t(byte[] _buf, uint _ofs, ref text_chat_event_all_t _inval, uint _left)
		{
			uint _totalofs = _ofs;

			/* type */
			if (_left < 1)
			{
				return ((uint) 0);
			}

			MrsGen.set_u8(_buf, _ofs, ((byte) ( _inval.type)));
			_ofs += 1;

			/* data */
			if (_left < (_ofs + 4))
			{
				return ((uint) 0);
			}

			MrsGen.set_u32(_buf, _ofs, (uint)(_inval.data.Length));
			_ofs += 4;

			for (uint i = 0; i < _inval.data.Length; i++)
			{
				if (_left < 1)
				{
					return ((uint) 0);
				}

				MrsGen.set_u8(_buf, _ofs, (byte)( _inval.data[i]));
				_ofs++;
			}

			return (_ofs - _totalofs);
		}

		/* ============================================================================
		 * <iw_sdk> primitives for plugins/packed
		 * ============================================================================ */
		private string FuncToString(FunctionID id)
		{
			// Returns the lowercase call name for each FunctionID, the same tags that follow the
			// constants above. It is a private instance member, while every codec in Defs is
			// static.
			switch (id)
			{
				case FunctionID.FUNCID_JOIN: return "join";
				case FunctionID.FUNCID_JOIN_RESULT: return "join_result";
				case FunctionID.FUNCID_ENTITY_UPDATE: return "entity_update";
				case FunctionID.FUNCID_ENTITY_POSITION: return "entity_position";
				case FunctionID.FUNCID_GUILD_MIXING: return "guild_mixing";
				case FunctionID.FUNCID_MIXING_ADDR: return "mixing_addr";
				case FunctionID.FUNCID_MAP_UPDATE: return "map_update";
				case FunctionID.FUNCID_ENTITY_NEARCAST_POS: return "entity_nearcast_pos";
				case FunctionID.FUNCID_ENTITY_NEARCAST: return "entity_nearcast";
				case FunctionID.FUNCID_USER_UNICAST: return "user_unicast";
				case FunctionID.FUNCID_ENTITY_UNICAST: return "entity_unicast";
				case FunctionID.FUNCID_UNICAST_RESULT: return "unicast_result";
				case FunctionID.FUNCID_ENTITY_CREATE: return "entity_create";
				case FunctionID.FUNCID_ENTITY_CREATE_RESULT: return "entity_create_result";
				case FunctionID.FUNCID_ENTITY_REMOVE: return "entity_remove";
				case FunctionID.FUNCID_ENTITY_REMOVE_NOTIFY: return "entity_remove_notify";
				case FunctionID.FUNCID_LEAVE: return "leave";
				case FunctionID.FUNCID_ENTITY_SET_HOLDER: return "entity_set_holder";
				case FunctionID.FUNCID_ENTITY_RELEASE_HOLDER: return "entity_release_holder";
				case FunctionID.FUNCID_ENTITY_HOLDER: return "entity_holder";
				case FunctionID.FUNCID_PING: return "ping";
				case FunctionID.FUNCID_PONG: return "pong";
				case FunctionID.FUNCID_ENTITY_QUERY: return "entity_query";
				case FunctionID.FUNCID_UUID_QUERY: return "uuid_query";
				case FunctionID.FUNCID_ENTITY_QUERY_RESULT: return "entity_query_result";
				case FunctionID.FUNCID_SYS_MSG: return "sys_msg";
				case FunctionID.FUNCID_PCHAT_REQUEST: return "pchat_request";
				case FunctionID.FUNCID_PCHAT_ASK: return "pchat_ask";
				case FunctionID.FUNCID_PCHAT_ASK_RESULT: return "pchat_ask_result";
				case FunctionID.FUNCID_PCHAT_REQUEST_FAIL: return "pchat_request_fail";
				case FunctionID.FUNCID_PCHAT_REQUEST_RESULT: return "pchat_request_result";
				case FunctionID.FUNCID_PCHAT_STOP: return "pchat_stop";
				case FunctionID.FUNCID_PCHAT_STOP_RESULT: return "pchat_stop_result";
				case FunctionID.FUNCID_TCHAT: return "tchat";
				case FunctionID.FUNCID_WHISPER: return "whisper";
				case FunctionID.FUNCID_TCHAT_RESULT: return "tchat_result";
				case FunctionID.FUNCID_TCHAT_LIMIT: return "tchat_limit";
				case FunctionID.FUNCID_GET_SERIAL_NUMBER: return "get_serial_number";
				case FunctionID.FUNCID_GET_SERIAL_NUMBER_RESULT: return "get_serial_number_result";
				case FunctionID.FUNCID_WORLD_MESSAGE: return "world_message";
				case FunctionID.FUNCID_TEXT_CHAT: return "text_chat";
				case FunctionID.FUNCID_TEXT_CHAT_EVENT_ALL: return "text_chat_event_all";
				// Values with no matching case fall here. For an enum value without a defined
				// name, ToString yields its number, so an id of 999 gives "unknown function
				// id:999".
				default: return "unknown function id:" + id.ToString();
			}
		}

	}

}

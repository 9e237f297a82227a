/*
 * Defines a fixed binary layout for small records: positions, sequence numbers, byte payloads,
 * user and channel ids, result codes and radii. Each record has a get_/set_ pair that walks the
 * fields in one fixed order through MrsGen's typed accessors. A get_ method reads from a start
 * offset within an _avail-byte window, fills the ref struct and returns the bytes consumed, or 0
 * as soon as a field does not fit. A set_ method writes the same fields in the same order from an
 * absolute offset and returns the bytes written, or 0 when a check fails. Records that begin with
 * a result byte hand that byte to get_ResultCode/set_ResultCode, so reader and writer must keep
 * identical field order.
 */
namespace obvara
{
	public class Defs
	{
		/// <summary>
		/// Largest data payload of a stream or mixed record in bytes; the call sizes below add each
		/// record's fixed fields to this 1024.
		/// </summary>
		public const uint VOICE_STREAM_DATA_MAX = 1024u;
		public const uint MIXED_VOICE_DATA_MAX = 1024u;
		/// <summary>
		/// 1044 = 12 bytes for the x, y, z floats + 4 for seqnum + 4 for the data length prefix +
		/// 1024 data bytes, matching what set_voice_stream_t writes with a full payload.
		/// </summary>
		public const int VOICE_STREAM_MAX_CALLSIZE = 1044;
		/// <summary>
		/// 24 = six 4-byte floats, the position followed by the forward vector.
		/// </summary>
		public const int VOICE_POS_UPDATE_MAX_CALLSIZE = 24;
		/// <summary>
		/// 1033 = 1 type byte + 4 seqnum + 4 length prefix + 1024 data bytes.
		/// </summary>
		public const int MIXED_VOICE_MAX_CALLSIZE = 1033;
		/// <summary>
		/// 17 = 8-byte user_id + 1 type byte + 8-byte id.
		/// </summary>
		public const int JOIN_CHANNEL_MAX_CALLSIZE = 17;
		/// <summary>
		/// Zero because the leave record carries no fields at all.
		/// </summary>
		public const int LEAVE_CHANNEL_MAX_CALLSIZE = 0;
		/// <summary>
		/// 18 = the 1-byte result code followed by the same 17 bytes as the join record.
		/// </summary>
		public const int CHANNEL_RESULT_MAX_CALLSIZE = 18;
		public const int USER_BROADCAST_MAX_CALLSIZE = 1;
		/// <summary>
		/// 9 = 8-byte user_id + 1 mute byte; the result form below adds the leading result byte for
		/// 10.
		/// </summary>
		public const int MUTE_VOICE_MAX_CALLSIZE = 9;
		public const int MUTE_RESULT_MAX_CALLSIZE = 10;
		/// <summary>
		/// 9 = 8-byte user_id + 1 priority byte.
		/// </summary>
		public const int USER_PRIORITY_MAX_CALLSIZE = 9;
		/// <summary>
		/// 6 = 1 result byte + 4-byte role + 1 priority byte; this reply carries role where the
		/// request carries user_id.
		/// </summary>
		public const int USER_PRIORITY_RESULT_MAX_CALLSIZE = 6;
		/// <summary>
		/// 12 = 8-byte user_id + 4-byte float radius; the result form is 1 + 4 = 5.
		/// </summary>
		public const int VOICE_RADIUS_MAX_CALLSIZE = 12;
		public const int VOICE_RADIUS_RESULT_MAX_CALLSIZE = 5;
		/// <summary>
		/// These repeat the MAX_CALLSIZE values one per record struct, so changing a record's
		/// fields means updating both sets and the matching get_/set_ pair.
		/// </summary>
		public const int VOICE_STREAM_T_MAX_SIZE = 1044;
		public const int VOICE_POS_UPDATE_T_MAX_SIZE = 24;
		public const int MIXED_VOICE_T_MAX_SIZE = 1033;
		public const int JOIN_CHANNEL_T_MAX_SIZE = 17;
		public const int CHANNEL_RESULT_T_MAX_SIZE = 18;
		public const int USER_BROADCAST_T_MAX_SIZE = 1;
		public const int MUTE_VOICE_T_MAX_SIZE = 9;
		public const int MUTE_RESULT_T_MAX_SIZE = 10;
		public const int USER_PRIORITY_T_MAX_SIZE = 9;
		public const int USER_PRIORITY_RESULT_T_MAX_SIZE = 6;
		public const int VOICE_RADIUS_T_MAX_SIZE = 12;
		public const int VOICE_RADIUS_RESULT_T_MAX_SIZE = 5;
		// Record types of the voice protocol, in the order of FunctionID.
		public const ushort PAYLOAD_TYPE_VOICE_STREAM = 1, PAYLOAD_TYPE_VOICE_POS_UPDATE = 2, PAYLOAD_TYPE_MIXED_VOICE = 3,
			PAYLOAD_TYPE_JOIN_CHANNEL = 4, PAYLOAD_TYPE_LEAVE_CHANNEL = 5, PAYLOAD_TYPE_CHANNEL_RESULT = 6, PAYLOAD_TYPE_USER_BROADCAST = 7,
			PAYLOAD_TYPE_MUTE_VOICE = 8, PAYLOAD_TYPE_MUTE_RESULT = 9, PAYLOAD_TYPE_USER_PRIORITY = 10, PAYLOAD_TYPE_USER_PRIORITY_RESULT = 11,
			PAYLOAD_TYPE_VOICE_RADIUS = 12, PAYLOAD_TYPE_VOICE_RADIUS_RESULT = 13;
		// Send buffer sizes: the largest call of each record.
		public const int VOICE_STREAM_SIZE = VOICE_STREAM_MAX_CALLSIZE, VOICE_POS_UPDATE_SIZE = VOICE_POS_UPDATE_MAX_CALLSIZE,
			JOIN_CHANNEL_SIZE = JOIN_CHANNEL_MAX_CALLSIZE, LEAVE_CHANNEL_SIZE = LEAVE_CHANNEL_MAX_CALLSIZE, USER_BROADCAST_SIZE = USER_BROADCAST_MAX_CALLSIZE,
			MUTE_VOICE_SIZE = MUTE_VOICE_MAX_CALLSIZE, USER_PRIORITY_SIZE = USER_PRIORITY_MAX_CALLSIZE, VOICE_RADIUS_SIZE = VOICE_RADIUS_MAX_CALLSIZE;
		/// <summary>
		/// Same 1024-byte bound as VOICE_STREAM_DATA_MAX.
		/// </summary>
		public const uint VOICE_STREAM_DATA_LIMIT = VOICE_STREAM_DATA_MAX;
		
			/// <summary>
			/// Reads the single result byte. When the window is empty it stores RESULTCODE_FAIL in
			/// outval and returns 0, so callers see both a failed read and a failure code. The byte
			/// is cast straight to the enum, so values outside its declared members come through
			/// unchanged.
			/// </summary>
			public static uint get_ResultCode(byte[] buf, uint ofs, ref obvara.ResultCode outval, uint left)
			{
				if (left < 1u) {
					outval = ResultCode.RESULTCODE_FAIL;
					return 0u;
				}
				outval = (ResultCode)MrsGen.get_u8(buf, ofs + 0u);
				return 1u;
			}

			/// <summary>
			/// Writes the code as one byte; the (byte) cast keeps only the low 8 bits of the enum
			/// value. Returns 0 without writing when left is 0.
			/// </summary>
			public static uint set_ResultCode(byte[] buf, uint ofs, obvara.ResultCode inval, uint left)
			{
				if (left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(buf, ofs + 0u, (byte)inval);
				return 1u;
			}

			/// <summary>
			/// calcsize counts bytes consumed and never exceeds _avail, because every field is
			/// checked before it is added, so the unsigned _avail - calcsize cannot wrap. Example:
			/// _avail 30 and a length field of 6 read 20 header bytes, find 10 left, which is at
			/// least 6, and return 26. On failure _outval keeps whatever fields were already
			/// filled.
			/// </summary>
			public static uint get_voice_stream_t(byte[] _buf, uint _topofs, ref obvara.voice_stream_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.x = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.y = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.z = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.seqnum = MrsGen.get_u32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//get data length
				if (_avail - calcsize < 4u) {
					return 0u;
				}
				uint _outval_data_length = MrsGen.get_u32(_buf, _topofs + calcsize);
				calcsize += 4u;
				// The whole payload must fit in what remains before anything is allocated, so the
				// array never exceeds the bytes left in the window.
				if (_avail - calcsize < _outval_data_length) {
					return 0u;
				}
				// A length of 0 gives an empty array and the method returns 20; any earlier data
				// array in _outval is replaced.
				_outval.data = new byte[_outval_data_length];
				for (uint i = 0; i < _outval_data_length; i++) {
					if (_avail - calcsize < 1u) {
						return 0u;
					}
					_outval.data[i] = MrsGen.get_u8(_buf, _topofs + calcsize);
					calcsize += 1u;
				}
				return calcsize;
			}

			/// <summary>
			/// Writes x, y, z, seqnum, the length prefix and the data in the order
			/// get_voice_stream_t reads them, starting at absolute offset _ofs. It returns _ofs
			/// minus origofs, the bytes written: 3 data bytes give 23. _inval.data must not be
			/// null, because its Length is read unconditionally. A 0 return can come after earlier
			/// fields have already been written to _buf.
			/// </summary>
			public static uint set_voice_stream_t(byte[] _buf, uint _ofs, ref obvara.voice_stream_t _inval, uint _left)
			{
				uint origofs = _ofs;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.x);
				_ofs += 4u;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.y);
				_ofs += 4u;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.z);
				_ofs += 4u;
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_u32(_buf, _ofs, _inval.seqnum);
				_ofs += 4u;
				//set length for data
 				if (_left < (_ofs + 4)) {
					return 0u;
				}
				// The prefix is the array's own Length, so the reader later allocates exactly this
				// many bytes.
				MrsGen.set_u32(_buf, _ofs, (uint)_inval.data.Length);
				_ofs += 4u;
				for (uint i = 0; i < _inval.data.Length; i++) {
					if (_left < 1u) {
						return 0u;
					}
					MrsGen.set_u8(_buf, _ofs, _inval.data[i]);
					_ofs += 1u;
				}
				return _ofs - origofs;
			}

			/// <summary>
			/// Reads six consecutive floats, the position first and then the forward vector, and
			/// returns 24. With fewer than 24 bytes it returns 0 after filling whichever leading
			/// fields fit.
			/// </summary>
			public static uint get_voice_pos_update_t(byte[] _buf, uint _topofs, ref obvara.voice_pos_update_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.x = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.y = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.z = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.foward_x = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.foward_y = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//type of float position 
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.foward_z = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				return calcsize;
			}

			/// <summary>
			/// Writes the six floats in reading order and returns 24 on success; the struct holds
			/// no reference fields, so there is no null precondition.
			/// </summary>
			public static uint set_voice_pos_update_t(byte[] _buf, uint _ofs, ref obvara.voice_pos_update_t _inval, uint _left)
			{
				uint origofs = _ofs;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.x);
				_ofs += 4u;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.y);
				_ofs += 4u;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.z);
				_ofs += 4u;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.foward_x);
				_ofs += 4u;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.foward_y);
				_ofs += 4u;
				//type of float position 
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.foward_z);
				_ofs += 4u;
				return _ofs - origofs;
			}

			/// <summary>
			/// Same shape as get_voice_stream_t, but a one-byte type replaces the position: 1 + 4 +
			/// 4 = 9 header bytes, then the data. Example: a length field of 0 returns 9 with an
			/// empty data array. type is kept as a raw byte and is not checked against any enum.
			/// </summary>
			public static uint get_mixed_voice_t(byte[] _buf, uint _topofs, ref obvara.mixed_voice_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				//type of enum MixedVoiceType
				if (_avail - calcsize < 1u) {
					return 0u;
				}
				_outval.type = MrsGen.get_u8(_buf, _topofs + calcsize);
				calcsize += 1u;
				if (_avail - calcsize < 4u) {
					return 0u;
				} 
				_outval.seqnum = MrsGen.get_u32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//get data length
				if (_avail - calcsize < 4u) {
					return 0u;
				}
				uint _outval_data_length = MrsGen.get_u32(_buf, _topofs + calcsize);
				calcsize += 4u;
				// A length larger than the bytes remaining fails here, before the allocation.
				if (_avail - calcsize < _outval_data_length) {
					return 0u;
				}
				_outval.data = new byte[_outval_data_length];
				for (uint i = 0; i < _outval_data_length; i++) {
					if (_avail - calcsize < 1u) {
						return 0u;
					}
					_outval.data[i] = MrsGen.get_u8(_buf, _topofs + calcsize);
					calcsize += 1u;
				}
				return calcsize;
			}

			/// <summary>
			/// Mirror of get_mixed_voice_t; data must not be null. With 1024 data bytes it writes
			/// 1033 bytes, equal to MIXED_VOICE_MAX_CALLSIZE.
			/// </summary>
			public static uint set_mixed_voice_t(byte[] _buf, uint _ofs, ref obvara.mixed_voice_t _inval, uint _left)
			{
				uint origofs = _ofs;
				//type of enum MixedVoiceType
				if (_left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(_buf, _ofs, _inval.type);
				_ofs += 1u;
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_u32(_buf, _ofs, _inval.seqnum);
				_ofs += 4u;
				//set length for data
 				if (_left < (_ofs + 4)) {
					return 0u;
				}
				MrsGen.set_u32(_buf, _ofs, (uint)_inval.data.Length);
				_ofs += 4u;
				for (uint i = 0; i < _inval.data.Length; i++) {
					if (_left < 1u) {
						return 0u;
					}
					MrsGen.set_u8(_buf, _ofs, _inval.data[i]);
					_ofs += 1u;
				}
				return _ofs - origofs;
			}

			/// <summary>
			/// Reads user_id, the type byte and id, 8 + 1 + 8 = 17 bytes. The type stays a raw byte
			/// rather than a converted enum.
			/// </summary>
			public static uint get_join_channel_t(byte[] _buf, uint _topofs, ref obvara.join_channel_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				//type of width_long: 8
				if (_avail - calcsize < 8u) {
					return 0u;
				}
				_outval.user_id = MrsGen.get_u64(_buf, _topofs + calcsize);
				calcsize += 8u;
				//type of enum ChannelType
				if (_avail - calcsize < 1u) {
					return 0u;
				}
				_outval.type = MrsGen.get_u8(_buf, _topofs + calcsize);
				calcsize += 1u;
				//type of width_long: 8
				if (_avail - calcsize < 8u) {
					return 0u;
				}
				_outval.id = MrsGen.get_u64(_buf, _topofs + calcsize);
				calcsize += 8u;
				return calcsize;
			}

			/// <summary>
			/// Writes the same 17 bytes in reading order and returns 17 on success.
			/// </summary>
			public static uint set_join_channel_t(byte[] _buf, uint _ofs, ref obvara.join_channel_t _inval, uint _left)
			{
				uint origofs = _ofs;
				//type of width_long: 8
				if (_left < 8u) {
					return 0u;
				}
				MrsGen.set_u64(_buf, _ofs, _inval.user_id);
				_ofs += 8u;
				//type of enum ChannelType
				if (_left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(_buf, _ofs, _inval.type);
				_ofs += 1u;
				//type of width_long: 8
				if (_left < 8u) {
					return 0u;
				}
				MrsGen.set_u64(_buf, _ofs, _inval.id);
				_ofs += 8u;
				return _ofs - origofs;
			}

			/// <summary>
			/// Hands the leading result byte to get_ResultCode with the remaining window, then
			/// reads the three join fields. An empty window returns 0 with result already set to
			/// RESULTCODE_FAIL. A full record is 1 + 17 = 18 bytes.
			/// </summary>
			public static uint get_channel_result_t(byte[] _buf, uint _topofs, ref obvara.channel_result_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				uint additional;
				if ((additional = get_ResultCode(_buf, _topofs + calcsize, ref _outval.result, _avail - calcsize)) == 0u) {
					return 0u;
				}
				// Keeps calcsize within _avail after the nested read, so the later _avail -
				// calcsize subtractions stay non-negative.
				if ((calcsize + additional) > _avail) {
					return 0u;
				}
				calcsize += additional;
				//type of width_long: 8
				if (_avail - calcsize < 8u) {
					return 0u;
				}
				_outval.user_id = MrsGen.get_u64(_buf, _topofs + calcsize);
				calcsize += 8u;
				//type of enum ChannelType
				if (_avail - calcsize < 1u) {
					return 0u;
				}
				_outval.type = MrsGen.get_u8(_buf, _topofs + calcsize);
				calcsize += 1u;
				//type of width_long: 8
				if (_avail - calcsize < 8u) {
					return 0u;
				}
				_outval.id = MrsGen.get_u64(_buf, _topofs + calcsize);
				calcsize += 8u;
				return calcsize;
			}

			/// <summary>
			/// Writes the result byte through set_ResultCode, then advances _ofs by the size it
			/// reports before writing user_id, type and id: 18 bytes in total.
			/// </summary>
			public static uint set_channel_result_t(byte[] _buf, uint _ofs, ref obvara.channel_result_t _inval, uint _left)
			{
				uint origofs = _ofs;
				uint additional;
				if ((additional = set_ResultCode(_buf, _ofs, _inval.result, _left - _ofs)) == 0u) {
					return 0u;
				}
				_ofs += additional;
				//type of width_long: 8
				if (_left < 8u) {
					return 0u;
				}
				MrsGen.set_u64(_buf, _ofs, _inval.user_id);
				_ofs += 8u;
				//type of enum ChannelType
				if (_left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(_buf, _ofs, _inval.type);
				_ofs += 1u;
				//type of width_long: 8
				if (_left < 8u) {
					return 0u;
				}
				MrsGen.set_u64(_buf, _ofs, _inval.id);
				_ofs += 8u;
				return _ofs - origofs;
			}

			/// <summary>
			/// A single byte; broadcast keeps the raw u8, so any nonzero value is stored as it is
			/// and not turned into 1.
			/// </summary>
			public static uint get_user_broadcast_t(byte[] _buf, uint _topofs, ref obvara.user_broadcast_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				//type of bool: 1
				if (_avail - calcsize < 1u) {
					return 0u;
				}
				_outval.broadcast = MrsGen.get_u8(_buf, _topofs + calcsize);
				calcsize += 1u;
				return calcsize;
			}

			/// <summary>
			/// Writes that one byte; returns 1, or 0 when _left is 0.
			/// </summary>
			public static uint set_user_broadcast_t(byte[] _buf, uint _ofs, ref obvara.user_broadcast_t _inval, uint _left)
			{
				uint origofs = _ofs;
				//type of bool: 1
				if (_left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(_buf, _ofs, _inval.broadcast);
				_ofs += 1u;
				return _ofs - origofs;
			}

			/// <summary>
			/// Reads user_id then the mute byte, 9 bytes, with mute kept as a raw u8.
			/// </summary>
			public static uint get_mute_voice_t(byte[] _buf, uint _topofs, ref obvara.mute_voice_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				//type of width_long: 8
				if (_avail - calcsize < 8u) {
					return 0u;
				}
				_outval.user_id = MrsGen.get_u64(_buf, _topofs + calcsize);
				calcsize += 8u;
				//type of bool: 1
				if (_avail - calcsize < 1u) {
					return 0u;
				}
				_outval.mute = MrsGen.get_u8(_buf, _topofs + calcsize);
				calcsize += 1u;
				return calcsize;
			}

			/// <summary>
			/// Writes user_id then mute, 9 bytes, in reading order.
			/// </summary>
			public static uint set_mute_voice_t(byte[] _buf, uint _ofs, ref obvara.mute_voice_t _inval, uint _left)
			{
				uint origofs = _ofs;
				//type of width_long: 8
				if (_left < 8u) {
					return 0u;
				}
				MrsGen.set_u64(_buf, _ofs, _inval.user_id);
				_ofs += 8u;
				//type of bool: 1
				if (_left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(_buf, _ofs, _inval.mute);
				_ofs += 1u;
				return _ofs - origofs;
			}

			/// <summary>
			/// The result byte followed by the mute_voice layout: 1 + 8 + 1 = 10 bytes. A short
			/// buffer returns 0 and leaves result as RESULTCODE_FAIL when not even the first byte
			/// fits.
			/// </summary>
			public static uint get_mute_result_t(byte[] _buf, uint _topofs, ref obvara.mute_result_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				uint additional;
				if ((additional = get_ResultCode(_buf, _topofs + calcsize, ref _outval.result, _avail - calcsize)) == 0u) {
					return 0u;
				}
				if ((calcsize + additional) > _avail) {
					return 0u;
				}
				calcsize += additional;
				//type of width_long: 8
				if (_avail - calcsize < 8u) {
					return 0u;
				}
				_outval.user_id = MrsGen.get_u64(_buf, _topofs + calcsize);
				calcsize += 8u;
				//type of bool: 1
				if (_avail - calcsize < 1u) {
					return 0u;
				}
				_outval.mute = MrsGen.get_u8(_buf, _topofs + calcsize);
				calcsize += 1u;
				return calcsize;
			}

			/// <summary>
			/// Writes the result byte, then user_id and mute: 10 bytes on success.
			/// </summary>
			public static uint set_mute_result_t(byte[] _buf, uint _ofs, ref obvara.mute_result_t _inval, uint _left)
			{
				uint origofs = _ofs;
				uint additional;
				if ((additional = set_ResultCode(_buf, _ofs, _inval.result, _left - _ofs)) == 0u) {
					return 0u;
				}
				_ofs += additional;
				//type of width_long: 8
				if (_left < 8u) {
					return 0u;
				}
				MrsGen.set_u64(_buf, _ofs, _inval.user_id);
				_ofs += 8u;
				//type of bool: 1
				if (_left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(_buf, _ofs, _inval.mute);
				_ofs += 1u;
				return _ofs - origofs;
			}

			/// <summary>
			/// Reads user_id then a one-byte priority, 9 bytes.
			/// </summary>
			public static uint get_user_priority_t(byte[] _buf, uint _topofs, ref obvara.user_priority_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				//type of width_long: 8
				if (_avail - calcsize < 8u) {
					return 0u;
				}
				_outval.user_id = MrsGen.get_u64(_buf, _topofs + calcsize);
				calcsize += 8u;
				//type of uint8: 1
				if (_avail - calcsize < 1u) {
					return 0u;
				}
				_outval.priority = MrsGen.get_u8(_buf, _topofs + calcsize);
				calcsize += 1u;
				return calcsize;
			}

			/// <summary>
			/// Writes user_id and priority in reading order, 9 bytes.
			/// </summary>
			public static uint set_user_priority_t(byte[] _buf, uint _ofs, ref obvara.user_priority_t _inval, uint _left)
			{
				uint origofs = _ofs;
				//type of width_long: 8
				if (_left < 8u) {
					return 0u;
				}
				MrsGen.set_u64(_buf, _ofs, _inval.user_id);
				_ofs += 8u;
				//type of uint8: 1
				if (_left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(_buf, _ofs, _inval.priority);
				_ofs += 1u;
				return _ofs - origofs;
			}

			/// <summary>
			/// The result byte, a 4-byte role and the priority byte, 6 bytes in total; the reply
			/// carries no user_id, so a reader cannot reuse get_user_priority_t for the tail.
			/// </summary>
			public static uint get_user_priority_result_t(byte[] _buf, uint _topofs, ref obvara.user_priority_result_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				uint additional;
				if ((additional = get_ResultCode(_buf, _topofs + calcsize, ref _outval.result, _avail - calcsize)) == 0u) {
					return 0u;
				}
				if ((calcsize + additional) > _avail) {
					return 0u;
				}
				calcsize += additional;
				//type of uint32: 4
				if (_avail - calcsize < 4u) {
					return 0u;
				}
				_outval.role = MrsGen.get_u32(_buf, _topofs + calcsize);
				calcsize += 4u;
				//type of uint8: 1
				if (_avail - calcsize < 1u) {
					return 0u;
				}
				_outval.priority = MrsGen.get_u8(_buf, _topofs + calcsize);
				calcsize += 1u;
				return calcsize;
			}

			/// <summary>
			/// Writes result, role and priority in that order, 6 bytes on success.
			/// </summary>
			public static uint set_user_priority_result_t(byte[] _buf, uint _ofs, ref obvara.user_priority_result_t _inval, uint _left)
			{
				uint origofs = _ofs;
				uint additional;
				if ((additional = set_ResultCode(_buf, _ofs, _inval.result, _left - _ofs)) == 0u) {
					return 0u;
				}
				_ofs += additional;
				//type of uint32: 4
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_u32(_buf, _ofs, _inval.role);
				_ofs += 4u;
				//type of uint8: 1
				if (_left < 1u) {
					return 0u;
				}
				MrsGen.set_u8(_buf, _ofs, _inval.priority);
				_ofs += 1u;
				return _ofs - origofs;
			}

			/// <summary>
			/// Reads user_id then the float radius: 8 + 4 = 12 bytes.
			/// </summary>
			public static uint get_voice_radius_t(byte[] _buf, uint _topofs, ref obvara.voice_radius_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				//type of width_long: 8
				if (_avail - calcsize < 8u) {
					return 0u;
				}
				_outval.user_id = MrsGen.get_u64(_buf, _topofs + calcsize);
				calcsize += 8u;
				//type of float radius
				if (_avail - calcsize < 4u) {
					return 0u;
				}
				_outval.radius = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				return calcsize;
			}

			/// <summary>
			/// Writes user_id then radius, 12 bytes.
			/// </summary>
			public static uint set_voice_radius_t(byte[] _buf, uint _ofs, ref obvara.voice_radius_t _inval, uint _left)
			{
				uint origofs = _ofs;
				//type of width_long: 8
				if (_left < 8u) {
					return 0u;
				}
				MrsGen.set_u64(_buf, _ofs, _inval.user_id);
				_ofs += 8u;
				//type of float radius
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.radius);
				_ofs += 4u;
				return _ofs - origofs;
			}

			/// <summary>
			/// The result byte then the radius float, 5 bytes; like the other result records, a
			/// failed first byte leaves result set to RESULTCODE_FAIL.
			/// </summary>
			public static uint get_voice_radius_result_t(byte[] _buf, uint _topofs, ref obvara.voice_radius_result_t _outval, uint _avail)
			{
				uint calcsize = 0u;
				uint additional;
				if ((additional = get_ResultCode(_buf, _topofs + calcsize, ref _outval.result, _avail - calcsize)) == 0u) {
					return 0u;
				}
				if ((calcsize + additional) > _avail) {
					return 0u;
				}
				calcsize += additional;
				//type of float radius
				if (_avail - calcsize < 4u) {
					return 0u;
				}
				_outval.radius = MrsGen.get_f32(_buf, _topofs + calcsize);
				calcsize += 4u;
				return calcsize;
			}

			/// <summary>
			/// Writes the result byte through set_ResultCode, then the radius: 5 bytes on success.
			/// </summary>
			public static uint set_voice_radius_result_t(byte[] _buf, uint _ofs, ref obvara.voice_radius_result_t _inval, uint _left)
			{
				uint origofs = _ofs;
				uint additional;
				if ((additional = set_ResultCode(_buf, _ofs, _inval.result, _left - _ofs)) == 0u) {
					return 0u;
				}
				_ofs += additional;
				//type of float radius
				if (_left < 4u) {
					return 0u;
				}
				MrsGen.set_f32(_buf, _ofs, _inval.radius);
				_ofs += 4u;
				return _ofs - origofs;
			}
		
		/// <summary>
		/// Maps each listed FunctionID to the lower-case name that its get_/set_ pair uses. Any
		/// other value falls to the default, which appends the enum's ToString; for a value with no
		/// declared member that gives its number. The method has no static modifier, so it needs a
		/// Defs instance.
		/// </summary>
		string FuncToString (FunctionID id) {
			switch (id) {
			case FunctionID.FUNCID_VOICE_STREAM:
				return "voice_stream";
			case FunctionID.FUNCID_VOICE_POS_UPDATE:
				return "voice_pos_update";
			case FunctionID.FUNCID_MIXED_VOICE:
				return "mixed_voice";
			case FunctionID.FUNCID_JOIN_CHANNEL:
				return "join_channel";
			case FunctionID.FUNCID_LEAVE_CHANNEL:
				return "leave_channel";
			case FunctionID.FUNCID_CHANNEL_RESULT:
				return "channel_result";
			case FunctionID.FUNCID_USER_BROADCAST:
				return "user_broadcast";
			case FunctionID.FUNCID_MUTE_VOICE:
				return "mute_voice";
			case FunctionID.FUNCID_MUTE_RESULT:
				return "mute_result";
			case FunctionID.FUNCID_USER_PRIORITY:
				return "user_priority";
			case FunctionID.FUNCID_USER_PRIORITY_RESULT:
				return "user_priority_result";
			case FunctionID.FUNCID_VOICE_RADIUS:
				return "voice_radius";
			case FunctionID.FUNCID_VOICE_RADIUS_RESULT:
				return "voice_radius_result";
			default:
				return "unknown function id:" + id.ToString();
			}
		}
	}
}

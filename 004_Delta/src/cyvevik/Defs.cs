using System;

namespace cyvevik
{
	/// <summary>
	/// Result of a voice engine request; travels as a 32-bit integer.
	/// </summary>
	public enum ResultCode
	{
		RESULTCODE_OK = 0,
		RESULTCODE_FAIL = 1,
	}

	/// <summary>
	/// Encoding of received voice; its value is the record's options.
	/// </summary>
	public enum AudioFormat
	{
		AUDIOFORMAT_OPUS_40MS_24KHZ_MONO = 0,
		AUDIOFORMAT_PCM_S16LE_24KHZ_MONO = 1,
		AUDIOFORMAT_PCM_S8_24KHZ_MONO = 2,
		AUDIOFORMAT_PCM_S16_12KHZ_MONO = 3,
	}

	/// <summary>
	/// Readers of the engine records' composite fields. Each returns the bytes it read, or 0 when
	/// the field does not fit in what is left.
	/// </summary>
	public class Defs
	{
		public static uint get_ResultCode(byte[] buf, uint ofs, ref ResultCode outval, uint left)
		{
			if (left < 4)
				return 0;
			outval = (ResultCode)MrsGen.get_i32(buf, ofs);
			return 4;
		}

		/// <summary>
		/// user_id (u32), then app_user_id as a u32 count and that many bytes.
		/// </summary>
		public static uint get_MicHolder(byte[] buf, uint ofs, ref MicHolder outval, uint left)
		{
			if (left < 8)
				return 0;
			uint count = MrsGen.get_u32(buf, ofs + 4);
			if (count > left - 8)
				return 0;
			outval.user_id = MrsGen.get_u32(buf, ofs);
			outval.app_user_id = new byte[count];
			Buffer.BlockCopy(buf, (int)ofs + 8, outval.app_user_id, 0, (int)count);
			return 8 + count;
		}
	}
}

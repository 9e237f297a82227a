/*
 * Reads and writes fixed-size numbers, booleans and length-prefixed UTF-8 strings at given offsets
 * in byte arrays. Integers are assembled and split one byte at a time in little-endian order, and
 * the signed variants reinterpret the unsigned bit pattern. Floats and doubles go through
 * explicit-layout structs whose byte fields overlap the value, so their byte order is that of the
 * running machine. Only the string helpers check space, and only against the count the caller
 * passes; callers advance offsets by the constant sizes or the returned counts.
 */
using System;
using System.Text;

/*
 * floatをバイト列にするための構造体
 */
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
struct FloatField {
	/// <summary>
	/// The float and the four byte fields all start within the same four bytes, so setting one view
	/// and reading another reinterprets those bytes without conversion.
	/// </summary>
	[System.Runtime.InteropServices.FieldOffset(0)]
	public readonly float FloatValue;
	
	[System.Runtime.InteropServices.FieldOffset(0)]
	public readonly byte ByteField0;
	[System.Runtime.InteropServices.FieldOffset(1)]
	public readonly byte ByteField1;
	[System.Runtime.InteropServices.FieldOffset(2)]
	public readonly byte ByteField2;
	[System.Runtime.InteropServices.FieldOffset(3)]
	public readonly byte ByteField3;
	
	public FloatField(float value) {
		// Assigning default first gives every overlapping field a definite value before the
		// constructor sets only some of them.
		this = default(FloatField);
		FloatValue = value;
	}
	
	public FloatField(byte[] buffer, uint offset) {
		this = default(FloatField);
		// The bytes are copied in array order; an offset within three bytes of the array end
		// throws.
		ByteField0 = buffer[offset];
		ByteField1 = buffer[offset + 1];
		ByteField2 = buffer[offset + 2];
		ByteField3 = buffer[offset + 3];
	}
	
	/// <summary>
	/// Writes the four bytes back in the same memory order they were read, so a set_f32 then
	/// get_f32 at the same offset round-trips.
	/// </summary>
	public void output(byte[] buf, uint ofs) {
		buf[ofs] = ByteField0;
		buf[ofs+1] = ByteField1;
		buf[ofs+2] = ByteField2;
		buf[ofs+3] = ByteField3;
	}
}


/*
 * doubleをバイト列にするための構造体
 */
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
struct DoubleField {
    /// <summary>
    /// Same overlay as FloatField, over eight bytes.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(0)]
    public readonly double DoubleValue;

    [System.Runtime.InteropServices.FieldOffset(0)]
    public readonly byte ByteField0;
    [System.Runtime.InteropServices.FieldOffset(1)]
    public readonly byte ByteField1;
    [System.Runtime.InteropServices.FieldOffset(2)]
    public readonly byte ByteField2;
    [System.Runtime.InteropServices.FieldOffset(3)]
    public readonly byte ByteField3;
    [System.Runtime.InteropServices.FieldOffset(4)]
    public readonly byte ByteField4;
    [System.Runtime.InteropServices.FieldOffset(5)]
    public readonly byte ByteField5;
    [System.Runtime.InteropServices.FieldOffset(6)]
    public readonly byte ByteField6;
    [System.Runtime.InteropServices.FieldOffset(7)]
    public readonly byte ByteField7;

    public DoubleField(double value)
    {
        this = default(DoubleField);
        DoubleValue = value;
    }

    public DoubleField(byte[] buffer, uint offset)
    {
        this = default(DoubleField);
        ByteField0 = buffer[offset];
        ByteField1 = buffer[offset + 1];
        ByteField2 = buffer[offset + 2];
        ByteField3 = buffer[offset + 3];
        ByteField4 = buffer[offset + 4];
        ByteField5 = buffer[offset + 5];
        ByteField6 = buffer[offset + 6];
        ByteField7 = buffer[offset + 7];
    }

    public void output(byte[] buf, uint ofs)
    {
        buf[ofs] = ByteField0;
        buf[ofs + 1] = ByteField1;
        buf[ofs + 2] = ByteField2;
        buf[ofs + 3] = ByteField3;
        buf[ofs + 4] = ByteField4;
        buf[ofs + 5] = ByteField5;
        buf[ofs + 6] = ByteField6;
        buf[ofs + 7] = ByteField7;
    }
}

public class MrsGen
{
	public static UInt64 get_u64(Byte[] buf, uint ofs)
	{
		// Each byte is widened to UInt64 before shifting, so the shifts of 32 and more keep their
		// bits.
		return (UInt64)((UInt64)buf[ofs] + ((UInt64)buf[ofs + 1] << 8) + ((UInt64)buf[ofs + 2] << 16) + ((UInt64)buf[ofs + 3] << 24) 
			+ ((UInt64)buf[ofs + 4] << 32) + ((UInt64)buf[ofs + 5] << 40) + ((UInt64)buf[ofs + 6] << 48) + ((UInt64)buf[ofs + 7] << 56));
	}
	
	public static UInt32 get_u32(Byte[] buf, uint ofs)
	{
		// Little-endian: bytes 01 02 00 00 give 0x0201, which is 513.
		return (UInt32)((UInt32)buf[ofs] + ((UInt32)buf[ofs + 1] << 8) + ((UInt32)buf[ofs + 2] << 16) + ((UInt32)buf[ofs + 3] << 24));
	}
	
	public static UInt16 get_u16(Byte[] buf, uint ofs)
	{
		return (UInt16)((UInt16)buf[ofs] + ((UInt16)buf[ofs + 1] << 8));
	}
	
	public static Byte get_u8(Byte[] buf, uint ofs)
	{
		return (Byte)buf[ofs];
	}

	public static Int64 get_i64(Byte[] buf, uint ofs)
	{
		return (Int64)get_u64(buf, ofs);
	}
	
	public static Int32 get_i32(Byte[] buf, uint ofs)
	{
		// The cast reinterprets the bits, so bytes FF FF FF FF read as -1.
		return (Int32)get_u32(buf, ofs);
	}
	
	public static Int16 get_i16(Byte[] buf, uint ofs)
	{
		return (Int16)get_u16(buf, ofs);
	}

	public static SByte get_i8(Byte[] buf, uint ofs)
	{
		return (SByte)get_u8(buf, ofs);
	}
	
	
	public static Double get_f64(Byte[] buf, uint ofs)
	{
		return new DoubleField(buf, ofs).DoubleValue;
	}

	public static Single get_f32(Byte[] buf, uint ofs)
	{
		return new FloatField(buf, ofs).FloatValue;
	}

	public static bool get_bool(Byte[] buf, uint ofs)
	{
		// Any nonzero byte reads as true.
		return Convert.ToBoolean(buf[ofs]);
	}
	
	
	public static void set_u64(Byte[] buf, uint ofs, UInt64 v)
	{
		// Each byte is masked out and shifted down, lowest byte first, matching the order get_u64
		// reads.
		buf[ofs] = (Byte)((v & (UInt64)0x00000000000000FF));
		buf[ofs+1] = (Byte)((v & (UInt64)0x000000000000FF00) >> 8);
		buf[ofs+2] = (Byte)((v & (UInt64)0x0000000000FF0000) >> 16);
		buf[ofs+3] = (Byte)((v & (UInt64)0x00000000FF000000) >> 24);
		buf[ofs+4] = (Byte)((v & (UInt64)0x000000FF00000000) >> 32);
		buf[ofs+5] = (Byte)((v & (UInt64)0x0000FF0000000000) >> 40);
		buf[ofs+6] = (Byte)((v & (UInt64)0x00FF000000000000) >> 48);
		buf[ofs+7] = (Byte)((v & (UInt64)0xFF00000000000000) >> 56);
	}
	
	public static void set_u32(Byte[] buf, uint ofs, UInt32 v)
	{
		buf[ofs] = (Byte)((v & (UInt32)0x000000FF));
		buf[ofs+1] = (Byte)((v & (UInt32)0x0000FF00) >> 8);
		buf[ofs+2] = (Byte)((v & (UInt32)0x00FF0000) >> 16);
		buf[ofs+3] = (Byte)((v & (UInt32)0xFF000000) >> 24);
	}
	
	public static void set_u16(Byte[] buf, uint ofs, UInt16 v)
	{
		buf[ofs] = (Byte)((v & (UInt16)0x00FF));
		buf[ofs+1] = (Byte)((v & (UInt16)0xFF00) >> 8);
	}
	
	public static void set_u8(Byte[] buf, uint ofs, Byte v)
	{
		buf[ofs] = (Byte)v;
	}
	
	public static void set_i64(Byte[] buf, uint ofs, Int64 v)
	{
		// The cast keeps the bit pattern, so -1 writes eight 0xFF bytes.
		set_u64(buf, ofs, (UInt64)v);
	}
	
	public static void set_i32(Byte[] buf, uint ofs, Int32 v)
	{
		set_u32(buf, ofs, (UInt32)v);
	}
	
	public static void set_i16(Byte[] buf, uint ofs, Int16 v)
	{
		set_u16(buf, ofs, (UInt16)v);
	}

	public static void set_i8(Byte[] buf, uint ofs, SByte v)
	{
		set_u8(buf, ofs, (Byte)v);
	}

	
	public static void set_f64(Byte[] buf, uint ofs, Double v)
	{
		new DoubleField(v).output(buf, ofs);
	}

	public static void set_f32(Byte[] buf, uint ofs, Single v)
	{
		new FloatField(v).output(buf, ofs);
    }

	public static void set_bool(Byte[] buf, uint ofs, bool b)
	{
		// Writes 1 for true and 0 for false.
		buf[ofs] = Convert.ToByte(b);
	}
	
	
	/// <summary>
	/// Sizes in bytes of the fields the sync records lay out. STR_LEN is a fixed string slot: a u32
	/// length and up to 60 UTF-8 bytes.
	/// </summary>
	public const int BOOL_LEN = 1, I16_LEN = 2, U16_LEN = 2, I32_LEN = 4, U32_LEN = 4, F32_LEN = 4, I64_LEN = 8, STR_LEN = 64;

	//正常に読めたら"読んだバイト数" をリターンする 失敗すると 0 
	public static readonly UTF8Encoding UTF8 = new UTF8Encoding(false); 
	/// <summary>
	/// Returns the bytes consumed, or 0 with s set to empty. avail is the space from ofs that the
	/// caller vouches for. Example: with avail 10, a stored length of 6 returns 10, and a stored
	/// length of 7 returns 0.
	/// </summary>
	public static uint get_str(Byte[] inbuf, uint ofs, ref string s, uint avail)
	{
		if (4 > avail)
		{
			s = "";
			return 0;
		}
		uint length = get_u32(inbuf, ofs);
		// avail was checked to be at least 4, so the unsigned avail - 4 cannot wrap around.
		if (length > avail - 4)
		{
			s = "";
			return 0;
		}
		// A stored length of 0 yields an empty string and a return value of 4.
		s = UTF8.GetString(inbuf, (int)ofs + 4, (int)length);
		return (uint)(4 + length);
	}
	
	//正常に書けたら"Bufに書かれたバイト数" をリターンする 失敗すると 0 
    public static uint set_str(Byte[] buf, uint ofs, string s, uint bufleft)
	{
		// Returns 0 with the buffer untouched when even the length prefix does not fit.
		if (bufleft < 4)
		{
			return 0;
		}

		// Byte count rather than character count: a character such as "é" takes two UTF-8 bytes.
		int perser = UTF8.GetByteCount(s);
		if (bufleft < 4 + perser)
		{
			return 0;
		}
		set_u32(buf, ofs, (uint)perser);
        // The whole string is encoded right after the four-byte prefix.
        UTF8.GetBytes(s, 0, s.Length, buf, (int)ofs + 4);
		return (uint)(perser + 4);
	}

    /// <summary>
    /// Signature for a record writer: a pointer connection, options, payload type, payload bytes
    /// and length, returning a bool.
    /// </summary>
    public delegate bool WriteRecordDelegate(IntPtr connection,
		UInt16 options, UInt16 payload_type, Byte[] payload, UInt32 payload_len);

    /// <summary>
    /// The voice engine's record writer (cyvevik.Client.send_func), on Mrs3's numbered connections.
    /// </summary>
    public delegate bool SendRecordDelegate(long connection, byte options, UInt16 payload_type, Byte[] payload, UInt32 payload_len);
}

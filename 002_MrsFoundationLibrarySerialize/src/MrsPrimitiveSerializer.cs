/*
 * Encodes and decodes bool, sbyte, byte, char, short, ushort, int and uint values, plus the null
 * marker, each starting with a one-byte type code. Zero gets its own single-byte code for each
 * type. A nonzero sbyte or byte follows its code directly. The wider types add a length byte and
 * then the fewest little-endian bytes that hold the value, except that every negative int takes
 * four. Each write first calls MrsBufferCheck.CheckWriteBuffer for its exact byte count, so the
 * ref buffer may be replaced. Deserialize either checks the code and throws on a mismatch or, for
 * sbyte and short, dispatches on the code through the Lookup table filled in the constructor.
 */
namespace MrsFoundationLibrary.Serialize
{
	using System;
	using System.Linq;


	public sealed class MrsNullFactory : IMrsBinaryFactory, IMrsBinaryFactory<Null>
	{
		public static readonly MrsNullFactory Factory = new MrsNullFactory();

		/// <summary>
		/// Writes the single byte 1 and reports one byte; the value argument is not read.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Null value)		{
			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
			buffer[offset] = 1;
			return 1;
		}

		public Null Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( buffer[offset] != 1 )
			{
				throw new InvalidOperationException( string.Format( "Error: miss match type code({0})", buffer[offset] ) );
			}

			size = 1;
			return Null.Self;
		}
	}

	internal class MrsBooleanFactory : IMrsBinaryFactory, IMrsBinaryFactory<bool>
	{
		public static readonly MrsBooleanFactory Factory = new MrsBooleanFactory();

		/// <summary>
		/// true is stored as code 64 and false as 65, with no payload byte, so either value costs
		/// exactly one byte.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, bool value)
		{
			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
			buffer[offset] = ( value ) ? ( byte )64 : ( byte )65;
			return 1;
		}

		/// <summary>
		/// Any byte other than 64 or 65 throws, so reading a bool at the wrong position fails
		/// instead of returning false.
		/// </summary>
		public bool Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( buffer[offset] != 64 && buffer[offset] != 65 )
			{
				throw new InvalidOperationException( string.Format( "Error: miss match type code({0})", buffer[offset] ) );
			}

			size = 1;
			return ( buffer[offset] == 64 ) ? true : false;
		}
	}

	internal class MrsInt8Factory : MrsFactoryBase<sbyte>, IMrsBinaryFactory, IMrsBinaryFactory<sbyte>
	{
		public static readonly MrsInt8Factory Factory = new MrsInt8Factory();

		/// <summary>
		/// Registers decoders keyed by the first byte: 66 for zero and 4 for the two-byte form. The
		/// Lookup table itself comes from MrsFactoryBase.
		/// </summary>
		public MrsInt8Factory() : base()
		{
			Lookup[ 66 ] = DecodeSByte_Zero;
			Lookup[ 4 ] = DecodeSByte;
		}

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, sbyte value)
		{
			// Zero takes the one-byte code 66. Any other value is code 4 followed by its
			// two's-complement byte, so -1 is written as 4, 0xFF.
			if( value == 0 )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
				buffer[offset] = 66;
				return 1;
			}

			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 2 );
			buffer[offset + 0] = 4;
			buffer[offset + 1] = unchecked( ( byte ) value );

			return 2;
		}

		public sbyte Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			// There is no code check here; whichever decoder Lookup holds for the first byte
			// decides both the result and size.
			return Lookup[ buffer[offset] ]( provider, buffer, offset, out size );
		}

		public static sbyte DecodeSByte_Zero(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			size = 1;
			return ( sbyte )0;
		}

		public static sbyte DecodeSByte(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			size = 2;
			// The unchecked cast restores the sign, so 0xFF reads back as -1.
			return unchecked( ( sbyte ) buffer[offset + 1] );
		}
	}

	internal class MrsUInt8Factory : IMrsBinaryFactory, IMrsBinaryFactory<byte>
	{
		public static readonly MrsUInt8Factory Factory = new MrsUInt8Factory();

		/// <summary>
		/// Zero is code 67 alone; any other value is code 5 plus the raw byte.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, byte value)
		{
			if( value == 0 )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
				buffer[offset] = 67;
				return 1;
			}

			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 2 );
			buffer[offset + 0] = 5;
			buffer[offset + 1] = value;

			return 2;
		}

		public byte Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( buffer[offset] != 5 && buffer[offset] != 67 )
			{
				throw new InvalidOperationException( string.Format( "Error: miss match type code({0})", buffer[offset] ) );
			}

			if( buffer[offset] == 67 )
			{
				size = 1;
				return ( byte )0;
			}

			size = 2;
			return buffer[offset + 1];
		}
	}

	internal class MrsCharFactory : IMrsBinaryFactory, IMrsBinaryFactory<char>
	{
		public static readonly MrsCharFactory Factory = new MrsCharFactory();

		/// <summary>
		/// Zero is code 68. Otherwise the value is code 6, a length byte of 1 or 2, then the char's
		/// bytes low first. Example: 'A' (65) becomes 6, 1, 65, and 0x0100 becomes 6, 2, 0x00,
		/// 0x01.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, char value)
		{
			if( value == 0 )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
				buffer[offset] = 68;
				return 1;
			}

			if( value <= byte.MaxValue )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 1 );
				buffer[offset + 0] = 6;
				buffer[offset + 1] = 0x01;
				buffer[offset + 2] = unchecked( ( byte )value );
				return 3;
			}

			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 2 );

			buffer[offset + 0] = 6;
			buffer[offset + 1] = 0x02;
			buffer[offset + 2] = unchecked( ( byte )value );
			buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
			
			return 4;
		}

		public char Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( buffer[offset] != 6 && buffer[offset] != 68 )
			{
				throw new InvalidOperationException( string.Format( "Error: miss match type code({0})", buffer[offset] ) );
			}

			if( buffer[offset] == 68 )
			{
				size = 1;
				return ( char )0;
			}

			// Any length byte other than 1 is read as two bytes, low byte first.
			if( buffer[offset + 1] == 0x01 )
			{
				size = 1 + 1 + 1;
				return ( char )buffer[offset + 2];
			}

			size = 1 + 1 + 2;
			return ( char )( ( ( ushort )buffer[offset + 3] << 8 ) | buffer[offset + 2] );
		}
	}

	internal class MrsInt16Factory : MrsFactoryBase<short>, IMrsBinaryFactory, IMrsBinaryFactory<short>
	{
		public static readonly MrsInt16Factory Factory = new MrsInt16Factory();

		/// <summary>
		/// Decoders keyed by the first byte: 69 for zero, 177 for one unsigned byte, 176 for one
		/// signed byte and 178 for two bytes. Code 5 is the form MrsUInt8Factory writes, so a
		/// stored byte can also be read back as a short.
		/// </summary>
		public MrsInt16Factory() : base()
		{
			Lookup[ 69 ] = DecodeInt16_Zero;
			Lookup[ 5 ] = DecodeUInt8;
			Lookup[ 177 ] = DecodeInt16_Len8_U;
			Lookup[ 176 ] = DecodeInt16_Len8_S;
			Lookup[ 178 ] = DecodeInt16_Len16;
		}

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, short value)
		{
			if( value == 0 )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
				buffer[offset] = 69;
				return 1;
			}

			// Positive values up to 255 use code 177 with one byte. Larger ones use code 178 with
			// two bytes, low first, so 300 becomes 178, 2, 0x2C, 0x01.
			if( value > 0 )
			{
				if( value <= byte.MaxValue )
				{
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 3 );
					buffer[offset + 0] = 177;
					buffer[offset + 1] = 0x01;
					buffer[offset + 2] = unchecked( ( byte )value );

					return 3;
				}

				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 2 );

				buffer[offset + 0] = 178;
				buffer[offset + 1] = 0x02;
				buffer[offset + 2] = unchecked( ( byte )value );
				buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
				return 4;
			}

			// Negatives down to -128 fit in one signed byte under code 176. For example, -5
			// becomes 176, 1, 0xFB and reads back as -5 through the sbyte cast.
			if( value >= sbyte.MinValue )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 3 );
				
				buffer[offset + 0] = 176;
				buffer[offset + 1] = 0x01;
				buffer[offset + 2] = unchecked( ( byte )value );
				return 3;
			}

			// Below -128 the two's-complement low and high bytes go under code 178, the same code
			// large positives use, so -300 becomes 178, 2, 0xD4, 0xFE.
			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 2 );
			buffer[offset + 0] = 178;
			buffer[offset + 1] = 0x02;
			buffer[offset + 2] = unchecked( ( byte )value );
			buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
			return 4;
		}

		public short Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			return Lookup[ buffer[offset] ]( provider, buffer, offset, out size );
		}

		public static short DecodeInt16_Zero(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			size = 1;
			return 0;
		}

		public static short DecodeUInt8(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			size = 1 + 1;
			return buffer[offset + 1];
		}

		public static short DecodeInt16_Len8_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			size = 1 + 1 + 1;
			// Code 177 treats its byte as unsigned, so 0xFB reads as 251 here, while code 176
			// reads the same byte as -5.
			return buffer[offset + 2];
		}

		public static short DecodeInt16_Len8_S(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			size = 1 + 1 + 1;
			return unchecked( ( short )( sbyte )buffer[offset + 2] );
		}

		public static short DecodeInt16_Len16(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			size = 1 + 1 + 2;
			// Joining the high and low bytes gives 0 to 65535, and the unchecked short cast maps
			// the upper half to negatives, so 0xFED4 becomes -300.
			return unchecked( ( short )( ( buffer[offset + 3] << 8 ) | buffer[offset + 2] ) );
		}
	}

	internal class MrsUInt16Factory : IMrsBinaryFactory, IMrsBinaryFactory<ushort>
	{
		public static readonly MrsUInt16Factory Factory = new MrsUInt16Factory();

		/// <summary>
		/// Zero is code 70. Otherwise the value is code 8 and a length byte, followed by one byte
		/// for values up to 255 or two bytes, low first.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, ushort value)
		{
			if( value == 0 )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
				buffer[offset] = 70;
				return 1;
			}

			if( value <= byte.MaxValue )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 1 );
				buffer[offset + 0] = 8;
				buffer[offset + 1] = 0x01;
				buffer[offset + 2] = unchecked( ( byte )value );
				
				return 3;
			}

			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 2 );
			buffer[offset + 0] = 8;
			buffer[offset + 1] = 0x02;
			buffer[offset + 2] = unchecked( ( byte )value );
			buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
			return 4;
		}

		public ushort Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( buffer[offset] != 8 && buffer[offset] != 70 )
			{
				throw new InvalidOperationException( string.Format( "Error: miss match type code({0})", buffer[offset] ) );
			}

			if( buffer[offset] == 70 )
			{
				size = 1;
				return 0;
			}

			// Any length byte other than 1 is read as two bytes.
			if( buffer[offset + 1] == 0x01 )
			{
				size = 1 + 1 + 1;
				return buffer[offset + 2];
			}

			size = 1 + 1 + 2;
			return unchecked( ( ushort )( ( buffer[offset + 3] << 8 ) | buffer[offset + 2] ) );
		}
	}

	internal sealed class MrsInt32Factory : IMrsBinaryFactory, IMrsBinaryFactory<int>
	{
		public static readonly MrsInt32Factory Factory = new MrsInt32Factory();

		/// <summary>
		/// Zero is code 71. A positive value uses code 9, a length byte of 1 to 4 chosen by the
		/// smallest range that fits, and that many bytes low first. Example: 70000 (0x011170)
		/// becomes 9, 3, 0x70, 0x11, 0x01.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, int value)
		{
			if( value == 0 )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );

				buffer[offset] = 71;
				return 1;
			}

			if( value > 0 )
			{
				// n bytes unsigned
				if( value <= byte.MaxValue )
				{
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 1 );

					buffer[offset + 0] = 9;
					buffer[offset + 1] = 0x01;
					buffer[offset + 2] = unchecked( ( byte )value );

					return 3;
				}

				if( value <= 0xFFFF )
				{
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 2 );

					buffer[offset + 0] = 9;
					buffer[offset + 1] = 0x02;
					buffer[offset + 2] = unchecked( ( byte )value );
					buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );

					return 4;
				}

				if( value <= 0xFFFFFF )
				{
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 3 );

					buffer[offset + 0] = 9;
					buffer[offset + 1] = 0x03;
					buffer[offset + 2] = unchecked( ( byte )value );
					buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
					buffer[offset + 4] = unchecked( ( byte )( value >> 16 ) );

					return 5;
				}

				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 4 );

				buffer[offset + 0] = 9;
				buffer[offset + 1] = 0x04;
				buffer[offset + 2] = unchecked( ( byte )value );
				buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
				buffer[offset + 4] = unchecked( ( byte )( value >> 16 ) );
				buffer[offset + 5] = unchecked( ( byte )( value >> 24 ) );

				return 6;
			}

			// n bytes signed
			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 4 );

			// Every negative value takes the full four two's-complement bytes, even -1, which
			// becomes 9, 4, 0xFF, 0xFF, 0xFF, 0xFF.
			buffer[offset + 0] = 9;
			buffer[offset + 1] = 0x04;
			buffer[offset + 2] = unchecked( ( byte )value );
			buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
			buffer[offset + 4] = unchecked( ( byte )( value >> 16 ) );
			buffer[offset + 5] = unchecked( ( byte )( value >> 24 ) );

			return 6;
		}

		public int Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( buffer[offset] != 9 && buffer[offset] != 71 )
			{
				throw new InvalidOperationException( string.Format( "Error: miss match type code({0})", buffer[offset] ) );
			}

			if( buffer[offset] == 71 )
			{
				size = 1;
				return 0;
			}

			// Any length byte other than 1, 2 or 3 falls through to the four-byte read.
			int value_len = buffer[offset + 1];

			if( value_len == 1 )
			{
				size = 1 + 1 + 1;
				return buffer[offset + 2];
			}

			if( value_len == 2 )
			{
				size = 1 + 1 + 2;
				return ( ( buffer[offset + 3] << 8 ) | buffer[offset + 2] );
			}

			if( value_len == 3 )
			{
				size = 1 + 1 + 3;
				return ( ( buffer[offset + 4] << 16 ) | ( buffer[offset + 3] << 8 ) | buffer[offset + 2] );
			}

			size = 1 + 1 + 4;
			// The shift by 24 lands in the int sign bit, so four 0xFF bytes come back as -1, while
			// the shorter forms can only give non-negative values.
			return ( ( buffer[offset + 5] << 24 ) | ( buffer[offset + 4] << 16 ) | ( buffer[offset + 3] << 8 ) | buffer[offset + 2] );
		}
	}

	internal class MrsUInt32Factory : IMrsBinaryFactory, IMrsBinaryFactory<uint>
	{
		public static readonly MrsUInt32Factory Factory = new MrsUInt32Factory();

		/// <summary>
		/// Same layout as the int encoding, with code 72 for zero and 10 otherwise. With no
		/// negatives to handle, the length byte of 1 to 4 depends on magnitude alone.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, uint value)
		{
			if( value == 0 )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
				buffer[offset] = 72;
				return 1;
			}

			if( value <= byte.MaxValue )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 1 );

				buffer[offset + 0] = 10;
				buffer[offset + 1] = 0x01;
				buffer[offset + 2] = unchecked( ( byte )value );

				return 3;
			}

			if( value <= 0xFFFF )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 2 );

				buffer[offset + 0] = 10;
				buffer[offset + 1] = 0x02;
				buffer[offset + 2] = unchecked( ( byte )value );
				buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );

				return 4;
			}

			if( value <= 0xFFFFFF )
			{
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 3 );

				buffer[offset + 0] = 10;
				buffer[offset + 1] = 0x03;
				buffer[offset + 2] = unchecked( ( byte )value );
				buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
				buffer[offset + 4] = unchecked( ( byte )( value >> 16 ) );

				return 5;
			}

			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 + 1 + 4 );

			buffer[offset + 0] = 10;
			buffer[offset + 1] = 0x04;
			buffer[offset + 2] = unchecked( ( byte )value );
			buffer[offset + 3] = unchecked( ( byte )( value >> 8 ) );
			buffer[offset + 4] = unchecked( ( byte )( value >> 16 ) );
			buffer[offset + 5] = unchecked( ( byte )( value >> 24 ) );

			return 6;
		}

		public uint Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( buffer[offset] != 10 && buffer[offset] != 72 )
			{
				throw new InvalidOperationException( string.Format( "Error: miss match type code({0})", buffer[offset] ) );
			}

			if( buffer[offset] == 72 )
			{
				size = 1;
				return 0;
			}

			int value_len = buffer[offset + 1];

			if( value_len == 1 )
			{
				size = 1 + 1 + 1;
				return buffer[offset + 2];
			}

			if( value_len == 2 )
			{
				size = 1 + 1 + 2;
				return unchecked( ( uint )buffer[offset + 3] << 8 | buffer[offset + 2] );
			}

			if( value_len == 3 )
			{
				size = 1 + 1 + 3;
				return unchecked( ( uint )buffer[offset + 4] << 16 | ( uint )buffer[offset + 3] << 8 | buffer[offset + 2] );
			}

			size = 1 + 1 + 4;
			// The shifts are done on uint, so a top byte of 0xFF gives a value above int.MaxValue
			// rather than a negative one.
			return unchecked( ( uint )buffer[offset + 5] << 24 | ( uint )buffer[offset + 4] << 16 | ( uint )buffer[offset + 3] << 8 | buffer[offset + 2] );
		}
	}
}

namespace MrsFoundationLibrary.Serialize
{
	using System;
	using System.Runtime.InteropServices;


	/// <summary>
	/// Overlays a float with its four bytes, so the raw bytes can be read or set without unsafe
	/// code.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	struct FloatField
	{
		[FieldOffset(0)]
		public readonly float FloatValue;

		[FieldOffset(0)]
		public readonly byte ByteField0;
		
		[FieldOffset(1)]
		public readonly byte ByteField1;

		[FieldOffset(2)]
		public readonly byte ByteField2;

		[FieldOffset(3)]
		public readonly byte ByteField3;

		public FloatField( float value )
		{
			// Clears every overlapping field first, which a struct constructor needs before it may
			// assign any of them.
			this = default( FloatField );
			FloatValue = value;
		}

		/// <summary>
		/// Reads four bytes stored most significant first and gives back the float they encode on
		/// any host.
		/// </summary>
		public FloatField( byte[] buffer, int offset, out int read_size )
		{
			this = default( FloatField );

			// On a big-endian host the memory order already matches the stream, so bytes are
			// copied straight across.
			if( !BitConverter.IsLittleEndian )
			{
				// OLD/FILE      buf[0] buf[1] buf[2] buf[3]
				// byte[]        f[0]   f[1]   f[2]   f[3]

				ByteField0 = buffer[ offset + 0 ];
				ByteField1 = buffer[ offset + 1 ];
				ByteField2 = buffer[ offset + 2 ];
				ByteField3 = buffer[ offset + 3 ];
			}
			else
			{
				// OLD/FILE      buf[0] buf[1] buf[2] buf[3]
				// byte[]        f[3]   f[2]   f[1]   f[0]

				ByteField3 = buffer[ offset + 0 ];
				// On a little-endian host the order is reversed: the first stream byte becomes the
				// most significant byte, ByteField3.
				ByteField2 = buffer[ offset + 1 ];
				ByteField1 = buffer[ offset + 2 ];
				ByteField0 = buffer[ offset + 3 ];
			}

			read_size = 4;
		}
	}

	/// <summary>
	/// Eight-byte version of FloatField, for doubles.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	struct DoubleField
	{
		[FieldOffset(0)]
		public readonly double DoubleValue;

		[FieldOffset(0)]
		public readonly byte ByteField0;
		
		[FieldOffset(1)]
		public readonly byte ByteField1;

		[FieldOffset(2)]
		public readonly byte ByteField2;

		[FieldOffset(3)]
		public readonly byte ByteField3;

		[FieldOffset(4)]
		public readonly byte ByteField4;

		[FieldOffset(5)]
		public readonly byte ByteField5;

		[FieldOffset(6)]
		public readonly byte ByteField6;

		[FieldOffset(7)]
		public readonly byte ByteField7;


		public DoubleField( double value )
		{
			this = default( DoubleField );
			DoubleValue = value;
		}

		public DoubleField( byte[] buffer, int offset, out int read_size )
		{
			this = default( DoubleField );

			// The stream is most significant byte first, so a little-endian host fills the fields
			// in reverse.
			if( BitConverter.IsLittleEndian )
			{
				// OLD/FILE      buf[0] buf[1] buf[2] buf[3] buf[4] buf[5] buf[6] buf[7]
				// byte[]        f[7]   f[6]   f[5]   f[4]   f[3]   f[2]   f[1]   f[0]	////(LE)
				ByteField0 = buffer[ offset + 7 ];
				ByteField1 = buffer[ offset + 6 ];
				ByteField2 = buffer[ offset + 5 ];
				ByteField3 = buffer[ offset + 4 ];
				ByteField4 = buffer[ offset + 3 ];
				ByteField5 = buffer[ offset + 2 ];
				ByteField6 = buffer[ offset + 1 ];
				ByteField7 = buffer[ offset + 0 ];
			}
			else
			{
				// OLD/FILE      buf[0] buf[1] buf[2] buf[3] buf[4] buf[5] buf[6] buf[7]
				// byte[]        f[0]   f[1]   f[2]   f[3]   f[4]   f[5]   f[6]   f[7]	//(BE)
				ByteField0 = buffer[ offset + 0 ];
				ByteField1 = buffer[ offset + 1 ];
				ByteField2 = buffer[ offset + 2 ];
				ByteField3 = buffer[ offset + 3 ];
				ByteField4 = buffer[ offset + 4 ];
				ByteField5 = buffer[ offset + 5 ];
				ByteField6 = buffer[ offset + 6 ];
				ByteField7 = buffer[ offset + 7 ];
			}

			read_size = 8;
		}
	}
}

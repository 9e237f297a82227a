/*
 * Grows write buffers for the serializers and reads or writes the one-byte type code that starts
 * each encoded value. A grown buffer is registered with MrsInternalBuffer and handed back through
 * the ref parameter, so callers must keep writing into the array they get back.
 */
namespace MrsFoundationLibrary.Serialize
{
	using System;


	internal static class MrsBufferCheck
	{
		public static void CheckWriteBuffer( ref byte[] buffer, int offset, int write_size )
		{
			var required_size = offset + write_size;

			if( buffer == null )
			{
				var maybe_internal_buffer = MrsInternalBuffer.GetBuffer();
				if( maybe_internal_buffer != null && maybe_internal_buffer.Length >= required_size )
				{
					buffer = maybe_internal_buffer;
					return;
				}

				MrsInternalBuffer.SetBuffer( MrsInternalBuffer.Resize( required_size ) );
				buffer = MrsInternalBuffer.GetBuffer();
				return;
			}
			
			if( required_size <= buffer.Length )
			{
				return;
			}
			
			var new_buffer = MrsInternalBuffer.Resize( required_size );
			// Only the first offset bytes, the part already written, are carried into the grown
			// array.
			Buffer.BlockCopy( buffer, 0, new_buffer, 0, offset );
			MrsInternalBuffer.SetBuffer( new_buffer );
			buffer = MrsInternalBuffer.GetBuffer();
		}
	}

	public static class MrsFactoryHelper
	{
		public static int SetTypeHeaderInfo( ref byte[] buffer, int offset, byte code )
		{
			MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, sizeof( byte ) );

			buffer[offset] = code;
			return 1;
		}

		public static byte GetTypeHeaderInfo( byte[] buffer, int offset, out int read_size )
		{
			read_size = 1;
			return buffer[offset];
		}
	}
}

/*
 * Encodes a string as a one-byte type tag, then a little-endian byte length sized to fit, then its
 * UTF-8 bytes, and decodes that layout back. A null string is written by the Null factory and read
 * back as null. The empty string is the String_Empty tag alone. The decoder accepts only the four
 * string tags and checks that the declared length fits inside the array before reading.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MrsFoundationLibrary.RPC;

namespace MrsFoundationLibrary.Serialize
{
    internal static class MrsStringHelper
    {
        /// <summary>
        /// Passing false gives the encoding no byte order mark preamble.
        /// </summary>
        public static readonly UTF8Encoding UTF8 = new UTF8Encoding(false);
    }

    internal class MrsStringFactory : IMrsBinaryFactory<string>
    {
        // static interface

        public static readonly MrsStringFactory Factory = new MrsStringFactory();
        /// <summary>
        /// Holds the tags Deserialize accepts; any other tag except Null throws.
        /// </summary>
        private static readonly HashSet<byte> StringCode;

        static MrsStringFactory()
        {
            StringCode = new HashSet<byte>
            {
                MrsRpcTypeCode.String_Empty,
                MrsRpcTypeCode.String8,
                MrsRpcTypeCode.String16,
                MrsRpcTypeCode.String32,
            };
        }

        public static void Initialize()
        {
        }

        // public interface - IMrsBinaryFactory<string> member

        // 適切なバッファを自動で切って返します。
        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, string value)
        {
            if (value == null)
            {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
            }

            // The tag is chosen by UTF-8 byte count, not character count. "héllo" has 5 chars but
            // 6 bytes, so it is written as the String8 tag, then 6, then 6 bytes, and 8 is
            // returned.
            var size = MrsStringHelper.UTF8.GetByteCount(value);

            if (size == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);

                buffer[offset] = MrsRpcTypeCode.String_Empty;

                return 1;
            }
            else if (size <= byte.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, size + 2);

                buffer[offset]     = MrsRpcTypeCode.String8;
                buffer[offset + 1] = (byte)size;

                return MrsStringHelper.UTF8.GetBytes(value, 0, value.Length, buffer, offset + 2) + 2;
            }
            else if (size <= ushort.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, size + 3);

                buffer[offset] = MrsRpcTypeCode.String16;
                // The length goes low byte first. For 300 bytes, 44 then 1 follow the tag, and 303
                // is returned.
                buffer[offset + 1] = (byte)size;
                buffer[offset + 2] = (byte)(size >> 8);

                return MrsStringHelper.UTF8.GetBytes(value, 0, value.Length, buffer, offset + 3) + 3;
            }
            else
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, size + 5);

                buffer[offset] = MrsRpcTypeCode.String32;
                buffer[offset + 1] = (byte)size;
                buffer[offset + 2] = (byte)(size >> 8);
                buffer[offset + 3] = (byte)(size >> 16);
                buffer[offset + 4] = (byte)(size >> 24);

                return MrsStringHelper.UTF8.GetBytes(value, 0, value.Length, buffer, offset + 5) + 5;
            }
        }

        /// <summary>
        /// The Null tag reads back as null, the twin of how Serialize writes a null string.
        /// </summary>
        public string Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            var typeCode = buffer[offset];

            // This is checked before the tag set, because the Null tag is not one of the string
            // tags.
            if (Null.IsNullType(buffer, offset))
            {
                size = 1;
                return null;
            }

            if (!StringCode.Contains(typeCode))
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }

            if (typeCode == MrsRpcTypeCode.String_Empty)
            {
                size = 1;
                return string.Empty;
            }
            if (typeCode == MrsRpcTypeCode.String8)
            {
                // The first check ensures the header fits before the length byte is read. The
                // second ensures the whole payload fits.
                CheckReadBuffer(buffer, offset, 2, 0);

                var length = buffer[offset + 1];

                CheckReadBuffer(buffer, offset, 2, length);

                size = length + 2;
                return MrsStringHelper.UTF8.GetString(buffer, offset + 2, length);
            }
            if (typeCode == MrsRpcTypeCode.String16)
            {
                CheckReadBuffer(buffer, offset, 3, 0);

                var length = (int)((buffer[offset + 1] << 0) | (buffer[offset + 2] << 8));

                CheckReadBuffer(buffer, offset, 3, length);

                size = length + 3;
                return MrsStringHelper.UTF8.GetString(buffer, offset + 3, length);
            }
            else
            {
                // Only String32 reaches here, since every other accepted tag returned above.
                CheckReadBuffer(buffer, offset, 5, 0);

                // A top length byte of 128 or more yields a negative int, which CheckReadBuffer
                // rejects.
                var length = (int)((buffer[offset + 1] << 0) | (buffer[offset + 2] << 8) | (buffer[offset + 3] << 16) | (buffer[offset + 4] << 24));

                CheckReadBuffer(buffer, offset, 5, length);

                size = length + 5;

                return MrsStringHelper.UTF8.GetString(buffer, offset + 5, length);
            }
        }

        private static void CheckReadBuffer(byte[] buffer, int offset, int headerSize, int length)
        {
            // The subtraction is done in long, so large offsets and lengths compare without int
            // overflow.
            if (offset < 0 || length < 0 || (long)buffer.Length - offset - headerSize < length)
            {
                throw new InvalidOperationException(string.Format("Error: invalid string length({0})", length));
            }
        }
    }
}

/*
 * Writes a long using the fewest bytes. Zero becomes the single byte 73. Any other value becomes
 * code 11, a length byte of 1, 2, 3, 4 or 8, then that many little-endian bytes. Deserialize reads
 * the length byte to pick the width and restores the sign for widths 1, 2 and 4.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsInt64Factory : IMrsBinaryFactory, IMrsBinaryFactory<long>
    {
        public static readonly MrsInt64Factory Factory = new MrsInt64Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, long value)
        {
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset] = 73;
                return 1;
            }

            if (value > 0)
            {
                // For example, 100 is written as 11, 1, 100.
                if (value <= sbyte.MaxValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 1;
                    buffer[offset + 2] = (byte)value;
                    return 3;
                }
                else if (value <= short.MaxValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 2;
                    buffer[offset + 2] = unchecked((byte)value);
                    buffer[offset + 3] = unchecked((byte)(value >> 8));
                    return 4;
                }
                else if (value <= 0x00FFFFFF) // 24bit max
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 3;
                    buffer[offset + 2] = (byte)value;
                    buffer[offset + 3] = unchecked((byte)(value >> 8));
                    buffer[offset + 4] = unchecked((byte)(value >> 16));
                    return 5;
                }
                else if (value <= int.MaxValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 4;
                    buffer[offset + 2] = (byte)value;
                    buffer[offset + 3] = unchecked((byte)(value >> 8));
                    buffer[offset + 4] = unchecked((byte)(value >> 16));
                    buffer[offset + 5] = unchecked((byte)(value >> 24));
                    return 6;
                }
                else
                {
                    // Values above int.MaxValue take the full 8 bytes.
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 10);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 8;
                    buffer[offset + 2] = (byte)value;
                    buffer[offset + 3] = unchecked((byte)(value >> 8));
                    buffer[offset + 4] = unchecked((byte)(value >> 16));
                    buffer[offset + 5] = unchecked((byte)(value >> 24));
                    buffer[offset + 6] = unchecked((byte)(value >> 32));
                    buffer[offset + 7] = unchecked((byte)(value >> 40));
                    buffer[offset + 8] = unchecked((byte)(value >> 48));
                    buffer[offset + 9] = unchecked((byte)(value >> 56));
                    return 10;
                }
            }
            else
            {
                // For example, -1 is written as 11, 1, 0xFF.
                if (value >= sbyte.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 1;
                    buffer[offset + 2] = unchecked((byte)value);
                    return 3;
                }
                else if (value >= short.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 2;
                    buffer[offset + 2] = unchecked((byte)value);
                    buffer[offset + 3] = unchecked((byte)(value >> 8));
                    return 4;
                }
                else if (value >= int.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 4;
                    buffer[offset + 2] = (byte)value;
                    buffer[offset + 3] = unchecked((byte)(value >> 8));
                    buffer[offset + 4] = unchecked((byte)(value >> 16));
                    buffer[offset + 5] = unchecked((byte)(value >> 24));
                    return 6;
                }
                else
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 10);
                    buffer[offset] = 11;
                    buffer[offset + 1] = 8;
                    buffer[offset + 2] = (byte)value;
                    buffer[offset + 3] = unchecked((byte)(value >> 8));
                    buffer[offset + 4] = unchecked((byte)(value >> 16));
                    buffer[offset + 5] = unchecked((byte)(value >> 24));
                    buffer[offset + 6] = unchecked((byte)(value >> 32));
                    buffer[offset + 7] = unchecked((byte)(value >> 40));
                    buffer[offset + 8] = unchecked((byte)(value >> 48));
                    buffer[offset + 9] = unchecked((byte)(value >> 56));
                    return 10;
                }
            }
        }

        public long Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Only the codes 11 and 73 are accepted.
            if (buffer[offset] != 11 && buffer[offset] != 73)
            {
                throw new InvalidOperationException("Error: miss match type code(" + buffer[offset] + ")");
            }

            if (buffer[offset] == 73)
            {
                size = 1;
                return 0;
            }

            var length = buffer[offset + 1];
            if (length == 1)
            {
                size = 3;
                // The sbyte cast restores the sign: 0xFF becomes -1.
                return unchecked((sbyte)buffer[offset + 2]);
            }
            else if (length == 2)
            {
                size = 4;
                // (0xFE << 8) + 0xD4 = 65236, and the short cast turns that into -300.
                return unchecked((short)((buffer[offset + 3] << 8) + buffer[offset + 2]));
            }
            else if (length == 3)
            {
                size = 5;
                // No sign extension here: the 3-byte form holds only positive values, up to
                // 16777215.
                return (buffer[offset + 4] << 16) + (buffer[offset + 3] << 8) + buffer[offset + 2];
            }
            else if (length == 4)
            {
                size = 6;
                // The int sum wraps when the top byte is 0x80 or higher, giving a negative int
                // that is then widened with its sign.
                return unchecked((buffer[offset + 5] << 24) + (buffer[offset + 4] << 16) + (buffer[offset + 3] << 8) + buffer[offset + 2]);
            }
            else
            {
                // Any length byte other than 1 to 4, including invalid ones, reads eight bytes.
                size = 10;
            }

            // The eight bytes are joined little-endian, with the byte at offset + 9 as the most
            // significant.
            return ((long)buffer[offset + 9] << 56)
                   | ((long)buffer[offset + 8] << 48)
                   | ((long)buffer[offset + 7] << 40)
                   | ((long)buffer[offset + 6] << 32)
                   | ((long)buffer[offset + 5] << 24)
                   | ((long)buffer[offset + 4] << 16)
                   | ((long)buffer[offset + 3] << 8)
                   | buffer[offset + 2];
        }
    }
}

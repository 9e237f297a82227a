/*
 * Writes a ulong using the fewest bytes. Zero becomes the single byte 74. Any other value becomes
 * code 12, a length byte of 1, 2, 3, 4 or 8, then that many little-endian bytes. Because the value
 * is unsigned, each width holds its full range; for example, the 1-byte form goes up to 255.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsUInt64Factory : IMrsBinaryFactory, IMrsBinaryFactory<ulong>
    {
        public static readonly MrsUInt64Factory Factory = new MrsUInt64Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, ulong value)
        {
            if (value == 0L)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset] = 74;
                return 1;
            }

            // For example, 200 is written as 12, 1, 200.
            if (value <= byte.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                buffer[offset] = 12;
                buffer[offset + 1] = 1;
                buffer[offset + 2] = unchecked((byte)value);
                return 3;
            }
            else if (value <= ushort.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
                buffer[offset] = 12;
                buffer[offset + 1] = 2;
                buffer[offset + 2] = unchecked((byte)value);
                buffer[offset + 3] = unchecked((byte)(value >> 8));
                return 4;
            }
            else if (value <= 0x00FFFFFF) // 24bit max
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
                buffer[offset] = 12;
                buffer[offset + 1] = 3;
                buffer[offset + 2] = unchecked((byte)value);
                buffer[offset + 3] = unchecked((byte)(value >> 8));
                buffer[offset + 4] = unchecked((byte)(value >> 16));
                return 5;
            }
            else if (value <= uint.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);
                buffer[offset] = 12;
                buffer[offset + 1] = 4;
                buffer[offset + 2] = unchecked((byte)value);
                buffer[offset + 3] = unchecked((byte)(value >> 8));
                buffer[offset + 4] = unchecked((byte)(value >> 16));
                buffer[offset + 5] = unchecked((byte)(value >> 24));
                return 6;
            }
            else
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 10);
                buffer[offset] = 12;
                buffer[offset + 1] = 8;
                buffer[offset + 2] = unchecked((byte)value);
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

        public ulong Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Only the codes 12 and 74 are accepted.
            if (buffer[offset] != 12 && buffer[offset] != 74)
            {
                throw new InvalidOperationException("Error: miss match type code(" + buffer[offset] + ")");
            }

            if (buffer[offset] == 74)
            {
                size = 1;
                return 0;
            }

            var length = buffer[offset + 1];
            if (length == 1)
            {
                size = 3;
                return buffer[offset + 2];
            }
            else if (length == 2)
            {
                size = 4;
                return (ushort)((buffer[offset + 3] << 8) + buffer[offset + 2]);
            }
            else if (length == 3)
            {
                size = 5;
                // The int shifts stay below 2^24, so nothing overflows before the conversion to
                // uint.
                return (uint)(buffer[offset + 4] << 16) + unchecked((uint)((buffer[offset + 3] << 8) + buffer[offset + 2]));
            }
            else if (length == 4)
            {
                size = 6;
                // The top byte is shifted as a uint so that values such as 0xFF000000 do not turn
                // negative; the lower three bytes add up to less than 2^24.
                return ((uint)buffer[offset + 5] << 24) + unchecked((uint)((buffer[offset + 4] << 16) + (buffer[offset + 3] << 8) + buffer[offset + 2]));
            }
            else
            {
                // Any length byte other than 1 to 4 reads eight bytes.
                size = 10;
            }

            // The parts cover separate bit ranges, so adding them gives the same result as
            // combining them bit by bit.
            return ((ulong)buffer[offset + 9] << 56)
                   + ((ulong)buffer[offset + 8] << 48)
                   + ((ulong)buffer[offset + 7] << 40)
                   + ((ulong)buffer[offset + 6] << 32)
                   + ((ulong)buffer[offset + 5] << 24)
                   + (uint)((buffer[offset + 4] << 16) + (buffer[offset + 3] << 8) + buffer[offset + 2]);
        }
    }
}

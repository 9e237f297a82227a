/*
 * Encodes a float as a single byte 75 when it compares equal to zero. Any other value is written
 * as code 13, a length byte 4 and the four bytes of the value, always 6 bytes. The field order is
 * picked by host endianness so that the stored sequence stays the same.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsSingleFactory : IMrsBinaryFactory, IMrsBinaryFactory<float>
    {
        public static readonly MrsSingleFactory Factory = new MrsSingleFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, float value)
        {
            // -0f equals 0f, so negative zero is written as 75 and read back as +0. NaN takes the
            // 6-byte path.
            if (value == 0.0f)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset] = 75;
                return 1;
            }

            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);
            buffer[offset] = 13;
            buffer[offset + 1] = 4;
            var float1 = new FloatField(value);
            // The branches write the four fields in opposite orders, so both kinds of host produce
            // the same bytes.
            if (BitConverter.IsLittleEndian)
            {
                buffer[offset + 2] = float1.ByteField3;
                buffer[offset + 3] = float1.ByteField2;
                buffer[offset + 4] = float1.ByteField1;
                buffer[offset + 5] = float1.ByteField0;
            }
            else
            {
                buffer[offset + 2] = float1.ByteField0;
                buffer[offset + 3] = float1.ByteField1;
                buffer[offset + 4] = float1.ByteField2;
                buffer[offset + 5] = float1.ByteField3;
            }

            return 6;
        }

        public float Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Only the codes 13 and 75 are accepted. The length byte is not checked.
            if (buffer[offset] != 13 && buffer[offset] != 75)
            {
                throw new InvalidOperationException("Error: miss match type code(" + buffer[offset] + ")");
            }

            if (buffer[offset] == 75)
            {
                size = 1;
                return 0;
            }

            var float1 = new FloatField(buffer, offset + 2, out size);
            // 1 code byte + 1 length byte + 4 value bytes, replacing the size reported by
            // FloatField.
            size = 6;
            return float1.FloatValue;
        }
    }
}

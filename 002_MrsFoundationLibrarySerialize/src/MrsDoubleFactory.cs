/*
 * Encodes a double as a single byte 76 when it compares equal to zero. Any other value is written
 * as code 14, a length byte 8 and the eight bytes of the value, always 10 bytes. The write order
 * depends on BitConverter.IsLittleEndian, so the stored byte order does not depend on the host.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsDoubleFactory : IMrsBinaryFactory, IMrsBinaryFactory<double>
    {
        public static readonly MrsDoubleFactory Factory = new MrsDoubleFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, double value)
        {
            // -0.0 equals 0.0, so negative zero is written as 76 and read back as +0. NaN compares
            // unequal to zero and takes the 10-byte path.
            if (value == 0.0d)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset] = 76;
                return 1;
            }

            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 10);
            buffer[offset] = 14;
            buffer[offset + 1] = 8;
            var float1 = new DoubleField(value);
            // The two branches write the eight fields in opposite orders, so both kinds of host
            // produce the same stored sequence.
            if (BitConverter.IsLittleEndian)
            {
                buffer[offset + 2] = float1.ByteField7;
                buffer[offset + 3] = float1.ByteField6;
                buffer[offset + 4] = float1.ByteField5;
                buffer[offset + 5] = float1.ByteField4;
                buffer[offset + 6] = float1.ByteField3;
                buffer[offset + 7] = float1.ByteField2;
                buffer[offset + 8] = float1.ByteField1;
                buffer[offset + 9] = float1.ByteField0;
            }
            else
            {
                buffer[offset + 2] = float1.ByteField0;
                buffer[offset + 3] = float1.ByteField1;
                buffer[offset + 4] = float1.ByteField2;
                buffer[offset + 5] = float1.ByteField3;
                buffer[offset + 6] = float1.ByteField4;
                buffer[offset + 7] = float1.ByteField5;
                buffer[offset + 8] = float1.ByteField6;
                buffer[offset + 9] = float1.ByteField7;
            }

            return 10;
        }

        public double Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Only the codes 14 and 76 are accepted. The length byte at offset + 1 is not checked.
            if (buffer[offset] != 14 && buffer[offset] != 76)
            {
                throw new InvalidOperationException("Error: miss match type code(" + buffer[offset] + ")");
            }

            if (buffer[offset] == 76)
            {
                size = 1;
                return 0;
            }

            // Reading starts after the code and length bytes, and the size that DoubleField
            // reports is replaced on the next line.
            var float1 = new DoubleField(buffer, offset + 2, out size);
            // 1 code byte + 1 length byte + 8 value bytes.
            size = 10;
            return float1.DoubleValue;
        }
    }
}

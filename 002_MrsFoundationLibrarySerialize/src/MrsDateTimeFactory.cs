/*
 * Encodes a DateTime as the type code byte 20 followed by the Int64 encoding of DateTime.ToBinary,
 * which packs the ticks together with the Kind. Reading reverses both steps.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsDateTimeFactory : IMrsBinaryFactory, IMrsBinaryFactory<DateTime>
    {
        public static readonly MrsDateTimeFactory Factory = new MrsDateTimeFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, DateTime value)
        {
            var longValue = value.ToBinary();
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
            buffer[offset] = 20;
            // The +1 counts the code byte; for example, a ToBinary result of 0 is written as 2
            // bytes in total.
            return MrsInt64Factory.Factory.Serialize(provider, ref buffer, offset + 1, longValue) + 1;
        }

        public DateTime Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (buffer[offset] != 20)
            {
                throw new InvalidOperationException("Error: miss match type code(" + buffer[offset] + ")");
            }

            // The Int64 reader checks its own code byte at offset + 1.
            var longValue = MrsInt64Factory.Factory.Deserialize(provider, buffer, offset + 1, out size);
            // Adds the code byte so that size covers the whole encoding.
            size = size + 1;
            return DateTime.FromBinary(longValue);
        }
    }
}

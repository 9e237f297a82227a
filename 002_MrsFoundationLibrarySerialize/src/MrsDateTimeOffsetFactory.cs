/*
 * Encodes a DateTimeOffset as a type header 21, then its clock ticks as a DateTime, then the
 * offset in minutes as an Int16. Deserialize reads the three parts back in the same order,
 * advancing offset by each part's size. It then rebuilds the value from the ticks and the minutes.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsDateTimeOffsetFactory : IMrsBinaryFactory, IMrsBinaryFactory<DateTimeOffset>
    {
        public static readonly MrsDateTimeOffsetFactory Factory = new MrsDateTimeOffsetFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, DateTimeOffset value)
        {
            var originalOffset = offset;
            offset += MrsFactoryHelper.SetTypeHeaderInfo(ref buffer, offset, 21);
            // Ticks holds the local clock time; marking it Utc lets ToBinary store the ticks
            // unchanged instead of converting from local time.
            offset += MrsDateTimeFactory.Factory.Serialize(provider, ref buffer, offset,
                new DateTime(value.Ticks, DateTimeKind.Utc));
            // Offsets are whole minutes within about ±14 hours (±840), which fits in a short.
            offset += MrsInt16Factory.Factory.Serialize(provider, ref buffer, offset,
                unchecked((short)value.Offset.TotalMinutes));
            return offset - originalOffset;
        }

        public DateTimeOffset Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            var originalOffset = offset;
            var typeInfo = MrsFactoryHelper.GetTypeHeaderInfo(buffer, offset, out size);
            if (typeInfo != 21u)
            {
                // The message shows the first buffer byte, not the decoded header value.
                throw new InvalidOperationException("Error: miss match type code(" + buffer[offset] + ")");
            }

            offset += size;
            var dateTimeTicks = MrsDateTimeFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            var offsetMinute = MrsInt16Factory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            // size spans the header, the date part and the minutes.
            size = offset - originalOffset;
            // DateTimeOffset's constructor throws if the decoded minutes fall outside the allowed
            // offset range.
            return new DateTimeOffset(dateTimeTicks.Ticks, TimeSpan.FromMinutes(offsetMinute));
        }
    }
}

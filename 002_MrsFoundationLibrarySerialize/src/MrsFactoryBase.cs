/*
 * Holds one static table of 256 decoder delegates for each closed T, shared by every instance and
 * subclass.
 */
namespace MrsFoundationLibrary.Serialize
{
    internal class MrsFactoryBase<T>
    {
        private const int MaxArray = 256;

        protected static readonly DecodeTypeCode[] Lookup = new DecodeTypeCode[MaxArray];

        protected delegate T DecodeTypeCode(IMrsTypeProvider provider, byte[] buffer, int offset, out int size);

        public MrsFactoryBase()
        {
            // Every constructor call resets all slots of the shared static table, including any
            // that were filled before.
            for (var i = 0; i < 256; i++)
            {
                Lookup[i] = InvalidDecodeTypeCode;
            }
        }

        /// <summary>
        /// Consumes one byte and yields default(T).
        /// </summary>
        private static T InvalidDecodeTypeCode(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 1;
            return default(T);
        }
    }
}

/*
 * Null is the marker value written for null. All Null values are equal and hash to 0, and
 * IsNullType tests one buffer byte for the Null tag.
 */
using MrsFoundationLibrary.RPC;

namespace MrsFoundationLibrary.Serialize
{
    public struct Null
    {
        public static readonly Null Self = default(Null);

        // Object interface

        public override bool Equals(object obj) => obj is Null;

        public override int GetHashCode() => 0;

        // Static interface

        public static bool IsNullType(byte[] buffer, int offset)
            => buffer[offset] == MrsRpcTypeCode.Null;
    }
}

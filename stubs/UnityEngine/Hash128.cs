// Stand-in for UnityEngine.Hash128: a 128-bit hash written as 32 hex digits.
namespace UnityEngine
{
    [System.Serializable]
    public struct Hash128 : System.IEquatable<Hash128>
    {
        private ulong u0, u1;
        public Hash128(ulong u64_0, ulong u64_1) { u0 = u64_0; u1 = u64_1; }
        public static Hash128 Parse(string hashString)
        {
            string h = (hashString ?? "").PadRight(32, '0');
            ulong.TryParse(h.Substring(0, 16), System.Globalization.NumberStyles.HexNumber, null, out ulong a);
            ulong.TryParse(h.Substring(16, 16), System.Globalization.NumberStyles.HexNumber, null, out ulong b);
            return new Hash128(a, b);
        }
        public static Hash128 Compute(string data)
        {
            // The digest is MD5 here, so values differ from those Unity's Compute gives for the
            // same text, since Unity uses another hash function.
            var m = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(data ?? ""));
            return new Hash128(System.BitConverter.ToUInt64(m, 0), System.BitConverter.ToUInt64(m, 8));
        }
        public override string ToString() { return u0.ToString("x16") + u1.ToString("x16"); }
        public bool Equals(Hash128 other) { return u0 == other.u0 && u1 == other.u1; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return (u0 ^ u1).GetHashCode(); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }
}

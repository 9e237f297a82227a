// Stand-in for UnityEngine.PropertyName: a name compared by value.
namespace UnityEngine
{
    public struct PropertyName : System.IEquatable<PropertyName>
    {
        private readonly string name;
        public PropertyName(string name) { this.name = name ?? ""; }
        public static bool IsNullOrEmpty(PropertyName prop) { return string.IsNullOrEmpty(prop.name); }
        public bool Equals(PropertyName other) { return (name ?? "") == (other.name ?? ""); }
        public override bool Equals(object obj) { return obj is PropertyName p && Equals(p); }
        public override int GetHashCode() { return (name ?? "").GetHashCode(); }
        public override string ToString() { return name ?? ""; }
        public static implicit operator PropertyName(string name) { return new PropertyName(name); }
        public static bool operator ==(PropertyName a, PropertyName b) { return a.Equals(b); }
        public static bool operator !=(PropertyName a, PropertyName b) { return !a.Equals(b); }
    }
}

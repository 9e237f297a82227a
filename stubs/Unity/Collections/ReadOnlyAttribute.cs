// Stand-in for Unity.Collections.ReadOnlyAttribute (Unity job system read-only marker).
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }
}

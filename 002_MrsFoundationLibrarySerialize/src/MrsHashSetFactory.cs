/*
 * Adapts HashSet<T> to the collection base class, with Count as the header and Add for each
 * decoded item. Add ignores duplicates, so a decoded set can hold fewer items than its header
 * count.
 */
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsHashSetFactory<T> : MrsGenericCollectionFactory<HashSet<T>, T>
    {
        public static readonly MrsHashSetFactory<T> Factory = new MrsHashSetFactory<T>();

        protected override int GetArrayLength(HashSet<T> value)
        {
            return value.Count;
        }

        protected override void AddValue(HashSet<T> collection, T arg)
        {
            collection.Add(arg);
        }
    }
}

/*
 * Adapts Queue<T> to the collection base class. A queue enumerates from front to back and reading
 * enqueues in that same order, so the order is kept.
 */
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsQueueFactory<T> : MrsGenericCollectionFactory<Queue<T>, T>
    {
        public static readonly MrsQueueFactory<T> Factory = new MrsQueueFactory<T>();

        protected override int GetArrayLength(Queue<T> value)
        {
            return value.Count;
        }

        protected override void AddValue(Queue<T> collection, T arg)
        {
            collection.Enqueue(arg);
        }
    }
}

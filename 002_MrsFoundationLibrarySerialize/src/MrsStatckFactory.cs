using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// Enumeration runs from top to bottom and the reader pushes in that order, so the decoded
    /// stack is turned over once more at the end to keep its order.
    /// </summary>
    internal sealed class MrsStatckFactory<T> : MrsGenericCollectionFactory<Stack<T>, T>
    {
        public static readonly MrsStatckFactory<T> Factory = new MrsStatckFactory<T>();

        protected override int GetArrayLength(Stack<T> value)
        {
            return value.Count;
        }

        protected override void AddValue(Stack<T> collection, T arg)
        {
            collection.Push(arg);
        }

        protected override Stack<T> Complete(Stack<T> collection) => new Stack<T>(collection);
    }
}

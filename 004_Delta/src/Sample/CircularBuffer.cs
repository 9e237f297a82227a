using System;

namespace Sample
{
    /// <summary>
    /// Fixed-capacity ring: PushBack appends, and once full it overwrites the oldest item.
    /// Index 0 is the oldest item held.
    /// </summary>
    public class CircularBuffer<T>
    {
        private readonly T[] buffer;
        private int start;
        private int count;

        public CircularBuffer(int capacity)
        {
            buffer = new T[capacity];
        }

        public int Count => count;

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= count)
                {
                    throw new IndexOutOfRangeException();
                }
                return buffer[(start + index) % buffer.Length];
            }
        }

        public void PushBack(T item)
        {
            buffer[(start + count) % buffer.Length] = item;
            if (count < buffer.Length)
            {
                count++;
            }
            else
            {
                start = (start + 1) % buffer.Length;
            }
        }
    }
}

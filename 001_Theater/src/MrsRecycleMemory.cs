/*
 * Pools byte arrays for repeated passes. RecycleArray hands out its stored arrays in order and
 * appends a new one when it runs past the end. Reuse rewinds to the first array, and the outer
 * class exposes that cycle for bytes only.
 */
using System.Collections.Generic;

public class MrsRecycleMemory
{
    public class RecycleArray<T>
    {
        protected List<T[]> m_Array;
        protected int m_Index;

        public RecycleArray(int capacity = 128)
        {
            m_Array = new List<T[]>(capacity);
            m_Index = 0;
        }

        public void Reuse()
        {
            m_Index = 0;
        }

        public T[] Get(int length)
        {
            T[] array;
            // Past the stored arrays, a new one is allocated and kept. Otherwise the slot's array
            // is returned with its old contents, or a resized copy replaces it. For example, slot
            // 0 holding 8 bytes and Get(4) gives a new 4-element array.
            if (m_Array.Count <= m_Index)
            {
                array = new T[length];
                m_Array.Add(array);
            }
            else
            {
                array = m_Array[m_Index];
                if (array.Length != length) System.Array.Resize<T>(ref array, length);
                m_Array[m_Index] = array;
            }
            ++m_Index;

            return array;
        }
    }

    protected RecycleArray<byte> m_ByteArray;

    public MrsRecycleMemory(int capacity = 128)
    {
        m_ByteArray = new RecycleArray<byte>(capacity);
    }

    public void Reuse()
    {
        m_ByteArray.Reuse();
    }

    public byte[] GetByteArray(int length)
    {
        return m_ByteArray.Get(length);
    }
}

/*
 * Encodes and decodes primitive values and byte arrays in a growable byte region held in an
 * MrsSpan, tracking a write position and a separate read position within it. Every write first
 * calls WriteCheck, which moves the written bytes to a larger array from BufferManager when the
 * new value would not fit, then stores at the write position. Reads consume from the read position
 * and succeed only while enough bytes lie between it and the write position. The extension class
 * builds typed array readers on the single-value reads, checking the whole length first and
 * advancing the caller's read position once at the end. Because SpanBuffer is a struct, positions
 * and span live in each copy, so changes must go through one instance or a ref to it.
 */
using System;
using System.Runtime.CompilerServices;

namespace mrs
{
    public struct SpanBuffer
    {
        MrsSpan m_span;
        /// <summary>
        /// Unread data is the range from m_read_len up to m_write_len; both are offsets from the
        /// start of m_span, not from its backing array.
        /// </summary>
        int m_write_len;
        int m_read_len;

        private const int m_align_len = 1024;

        /// <summary>
        /// With the default positions a new buffer has nothing to read; passing write_len marks
        /// that many leading bytes of an already filled span as readable.
        /// </summary>
        public SpanBuffer(MrsSpan span, int write_len=0, int read_len = 0)
        {
            m_span = span;
            m_write_len = write_len;
            m_read_len = read_len;
        }
        public MrsSpan GetData()
        {
            return m_span;
        }
        public int GetWritePos()
        {
            return m_write_len;
        }
        public int GetReadPos()
        {
            return m_read_len;
        }
        public int GetDataLen()
        {
            return (int)(m_write_len - m_read_len);
        }
        private bool ReadCheck(uint data_len)
        {
            // The uint and int operands are both widened to long, so an oversized request just
            // fails instead of wrapping.
            return data_len <= GetDataLen();
        }
        public byte[] ToArray()
        {
            int localLen = m_write_len - m_read_len;
            // An empty or fully consumed buffer yields null, not a zero-length array.
            if (localLen <= 0)
            {
                return null;
            }
            byte[] localbuf = new byte[localLen];
            System.Buffer.BlockCopy(m_span.Raw(), m_span.ByteOffset + m_read_len, localbuf, 0, localLen);
            return localbuf;
        }
        public void Dispose()
        {
            m_span.Dispose();
        }
        private void WriteCheck(int data_len)
        {
            // Example: span length 16 and write position 14, WriteInt32 asks for 4, addval is 18 >
            // 16, so the contents move to a larger array.
            int addval = m_write_len + data_len;
            if (m_span.Length < addval)
            {
                byte[] ptr = BufferManager.New(BufferManager.GetAllocSize((uint)addval));
                // Only bytes up to the write position are copied, starting at the old ByteOffset,
                // and the new span starts at offset 0, so both positions stay valid unchanged.
                System.Buffer.BlockCopy(m_span.Raw(), m_span.ByteOffset, ptr, 0, m_write_len);
                m_span.Dispose();
                m_span = new MrsSpan(ptr, 0, ptr.Length);
            }
        }
        public bool WriteBool(bool data)
        {
            // True is stored as 1 and false as 0.
            return WriteUInt8(data == true ? (byte)0x1 : (byte)0x00);
        }
        public bool WriteInt8(sbyte data)
        {
            WriteCheck(1);
            m_span[m_write_len] = (byte)data;
            m_write_len += 1;
            return true;
        }
        public bool WriteInt16(Int16 data)
        {
            WriteCheck(2);
            m_span.Slice(m_write_len).WriteInt16(data);
            m_write_len += 2;
            return true;
        }
        public bool WriteInt32(Int32 data)
        {
            WriteCheck(4);
            m_span.Slice(m_write_len).WriteInt32(data);
            m_write_len += 4;
            return true;
        }
        public bool WriteInt64(Int64 data)
        {
            WriteCheck(8);
            m_span.Slice(m_write_len).WriteInt64(data);
            m_write_len += 8;
            return true;
        }
        public bool WriteUInt8(byte data)
        {
            WriteCheck(1);
            m_span[m_write_len] = data;
            m_write_len += 1;
            return true;
        }
        public bool WriteUInt16(ushort data)
        {
            // The cast keeps the bit pattern, so 0xFFFF goes out as Int16 -1 and produces the same
            // two bytes.
            return WriteInt16((Int16)data);
        }
        public bool WriteUInt32(uint data)
        {
            return WriteInt32((Int32)data);
        }
        public bool WriteUInt64(ulong data)
        {
            return WriteInt64((Int64)data);
        }
        public bool WriteFloat(float data)
        {
            WriteCheck(4);
            m_span.Slice(m_write_len).WriteFloat(data);
            m_write_len += 4;
            return true;
        }
        public bool WriteDouble(double data)
        {
            WriteCheck(8);
            m_span.Slice(m_write_len).WriteDouble(data);
            m_write_len += 8;
            return true;
        }
        public bool Write(byte[] data)
        {
            int len = data.Length;
            // An empty array returns false and writes nothing, whereas the three-argument overload
            // treats zero length as success.
            if (len == 0)
            {
                return false;
            }
            WriteCheck(len);
            m_span.Slice(m_write_len).Copy(data);
            m_write_len += len;
            return true;
        }
        public bool Write(byte[] data, int data_len)
        {
            return Write(data, 0, data_len);
        }
        public bool Write(byte[] data, int startIndex, int data_len)
        {
            if(data_len == 0)
            {
                return true;
            }

            // Rejects a start index past the last element or too few bytes after it, e.g. length
            // 10, startIndex 8, data_len 3 gives 2 < 3, so false with nothing written.
            if ((data.Length - 1) < startIndex || (data.Length - startIndex) < data_len)
            {
                return false;
            }

            WriteCheck(data_len);
            m_span.Slice(m_write_len).Copy(data, startIndex, data_len);
            m_write_len += data_len;
            return true;
        }
        public bool ReadBool()
        {
            byte data = ReadUInt8();
            // Any nonzero byte reads as true, and a failed read (0) reads as false.
            return data == 0x0 ? false : true;
        }
        public sbyte ReadInt8()
        {
            // On too little data every single-value read returns 0 and leaves the read position
            // where it was.
            if (!ReadCheck(1))
            {
                return 0;
            }
            sbyte data = (sbyte)m_span.Slice(m_read_len)[0];
            m_read_len += 1;
            return data;
        }
        public Int16 ReadInt16()
        {
            if (!ReadCheck(2))
            {
                return 0;
            }
            Int16 data = m_span.Slice(m_read_len).ToInt16();
            m_read_len += 2;
            return data;
        }
        public Int32 ReadInt32()
        {
            if (!ReadCheck(4))
            {
                return 0;
            }
            Int32 data = m_span.Slice(m_read_len).ToInt32();
            m_read_len += 4;
            return data;
        }
        public Int64 ReadInt64()
        {
            if (!ReadCheck(8))
            {
                return 0;
            }
            Int64 data = m_span.Slice(m_read_len).ToInt64();
            m_read_len += 8;
            return data;
        }
        public byte ReadUInt8()
        {
            if (!ReadCheck(1))
            {
                return 0;
            }
            byte data = m_span.Slice(m_read_len)[0];
            m_read_len += 1;
            return data;
        }
        public ushort ReadUInt16()
        {
            // Reinterprets the signed value, so bytes read as Int16 -1 come back as 65535.
            return (ushort)ReadInt16();
        }
        public uint ReadUInt32()
        {
            return (uint)ReadInt32();
        }
        public ulong ReadUInt64()
        {
            return (ulong)ReadInt64();
        }
        public float ReadFloat()
        {
            if (!ReadCheck(4))
            {
                return 0;
            }
            float data = m_span.Slice(m_read_len).ToFloat();
            m_read_len += 4;
            return data;
        }
        public double ReadDouble()
        {
            if (!ReadCheck(8))
            {
                return 0;
            }
            double data = m_span.Slice(m_read_len).ToDouble();
            m_read_len += 8;
            return data;
        }
        public bool Read(byte[] data, uint data_len)
        {
            // Copies into data starting at index 0, so data must hold at least data_len bytes.
            if (!ReadCheck(data_len))
            {
                return false;
            }
            System.Buffer.BlockCopy(m_span.Raw(), m_span.ByteOffset + m_read_len, data, 0, (int)data_len);
            m_read_len += (int)data_len;
            return true;
        }
        public MrsSpan Slice(int start)
        { 
            // start is an offset from the span start, not from the read position; the read
            // position grows by write position minus start, e.g. write 20, read 4, Slice(8) sets
            // read to 16.
            int readLen = m_write_len - start;
            MrsSpan span = m_span.Slice(start);
            m_read_len += readLen;
            return span;
        }
        public MrsSpan Slice(int start, int length)
        {
            MrsSpan span = m_span.Slice(start, length);
            // The read position grows by length whatever start is.
            m_read_len += length;
            return span;
        }
        public byte this[int index]
        {
            get
            {
                // Index counts from the span start and ignores the read position.
                return m_span[index];
            }
        }
        public int GetSpanLength()
        {
            return m_span.Length;
        }
        public void ReadNext(int addOffset)
        {
            // Advances the read position without reading, throwing for a negative step or for
            // moving past the write position.
            if(addOffset < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if(m_read_len + addOffset > m_write_len)
            {
                throw new ArgumentOutOfRangeException();
            }
            m_read_len += addOffset;
        }
        public bool EqualBuffer(ref SpanBuffer cmpBuffer)
        {
            // Delegates to MrsSpan.ArrayCompare with the other buffer's whole backing array, not
            // just its unread range.
            return m_span.ArrayCompare(cmpBuffer.GetData().Raw());
        }
        public bool EqualBuffer(ref SpanBuffer cmpBuffer, int cmpRange)
        {
            return m_span.ArrayCompare(cmpBuffer.GetData().Raw(), cmpRange);
        }
    }

    public static class SpanBufferExtensions
    {
        public static bool[] ReadBoolArray(this ref SpanBuffer myself, uint count)
        {
            // The lambda receives a copy of the buffer, so its per-element reads advance only that
            // copy; ReadArray then advances the caller's buffer itself.
            return ReadArray<bool>(ref myself, count, 1, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadBool();
                }
            });
        }
        public static sbyte[] ReadInt8Array(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<sbyte>(ref myself, count, 1, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadInt8();
                }
            });
        }
        public static Int16[] ReadInt16Array(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<Int16>(ref myself, count, 2, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadInt16();
                }
            });
        }
        public static Int32[] ReadInt32Array(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<Int32>(ref myself, count, 4, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadInt32();
                }
            });
        }
        public static Int64[] ReadInt64Array(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<Int64>(ref myself, count, 8, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadInt64();
                }
            });
        }
        public static byte[] ReadUInt8Array(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<byte>(ref myself, count, 1, (array, myself) =>
            {
                // Bytes need no per-element conversion, so one block copy of count bytes fills the
                // array.
                myself.Read(array, count);
            });
        }
         public static ushort[] ReadUInt16Array(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<ushort>(ref myself, count, 2, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadUInt16();
                }
            });
        }
        public static uint[] ReadUInt32Array(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<uint>(ref myself, count, 4, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadUInt32();
                }
            });
        }
        public static ulong[] ReadUInt64Array(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<ulong>(ref myself, count, 8, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadUInt64();
                }
            });
        }
        public static float[] ReadFloatArray(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<float>(ref myself, count, 4, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadFloat();
                }
            });
        }
        public static double[] ReadDoubleArray(this ref SpanBuffer myself, uint count)
        {
            return ReadArray<double>(ref myself, count, 8, (array, myself) =>
            {
                for (int xI = 0; xI < array.Length; xI++)
                {
                    array[xI] = myself.ReadDouble();
                }
            });
        }
        /// <summary>
        /// Each public reader passes the element count, the size in bytes of one element, and a
        /// callback that fills the array.
        /// </summary>
        private static T[] ReadArray<T>(this ref SpanBuffer myself, uint count, uint value_size, Action<T[], SpanBuffer> reader)
            where T : struct
        {
            // The product is taken in long so a large count cannot wrap, e.g. count 3 and size 4
            // needs 12 readable bytes or the call throws before anything is read.
            if (myself.GetDataLen() < ((long)count * value_size))
            {
                throw new ArgumentOutOfRangeException();
            }
            T[] data = new T[count];
            // myself is passed by value here, so the callback works on its own copy of the read
            // position.
            reader(data, myself);
            // The cast cannot overflow because the product was already checked against GetDataLen,
            // an int; count 0 gives an empty array and a zero step.
            myself.ReadNext((int)(count * value_size));
            return data;
        }
    }
}

/*
 * Presents a byte-array slice as a value type: a backing array, a start offset and a length.
 * Primitive values are read and written at the slice start, reads through BitConverter and writes
 * through pinned pointer stores. Every slice taken from a span shares the same backing array, so a
 * write through one slice shows through every other slice and through Raw(). Dispose passes that
 * shared array to BufferManager.Delete. Struct copies each keep their own m_disposed flag.
 */
using System;

namespace mrs
{
    public struct MrsSpan : IDisposable
    {
        byte[] m_pinnable;                 // the buffer that this slice covers.
        readonly int m_byteOffset;             // The offset to the first element in this slice.
        /// <summary>
        /// Number of bytes in the slice, counted from m_byteOffset; Copy and CopyTo check against
        /// this value.
        /// </summary>
        readonly int m_length;
        /// <summary>
        /// Set by Dispose so a second call on the same copy returns early; other copies of the
        /// struct keep their own flag.
        /// </summary>
        bool m_disposed;

        /// <summary>
        /// Re-checks the source span's fields before taking them. Example: an array of 10 with
        /// offset 6 and length 5 fails because 10 - 6 = 4 is less than 5. A default span has a null
        /// array and throws ArgumentNullException.
        /// </summary>
        public MrsSpan(MrsSpan data)
        {
            if (data.m_pinnable == null)
            {
                throw new ArgumentNullException();
            }

            if (data.m_pinnable.Length < data.m_length || (data.m_pinnable.Length - data.m_byteOffset) < data.m_length)
            {
                throw new ArgumentOutOfRangeException();
            }

            m_pinnable = data.m_pinnable;
            m_byteOffset = data.m_byteOffset;
            m_length = data.m_length;
            m_disposed = false;
        }

        public MrsSpan(byte[] data, int start, int length)
        {
            // The unsigned casts make a negative start or length wrap to a huge value, so one
            // comparison catches both negatives and overruns. Example: start -1 becomes 4294967295
            // and throws. Start equal to data.Length with length 0 is accepted as an empty slice.
            if ((uint)start > (uint)data.Length || (uint)length > (uint)(data.Length - start))
            {
                throw new ArgumentOutOfRangeException();
            }

            m_pinnable = data;
            m_byteOffset = start;
            m_length = length;
            m_disposed = false;
        }
        public int ByteOffset
        {
            get
            {
                return m_byteOffset;
            }
        }
        public int Length
        {
            get
            {
                return m_length;
            }
        }
        /// <summary>
        /// Covers the whole array; a null array throws when its Length is read.
        /// </summary>
        public static implicit operator MrsSpan(byte[] data) 
        { 
            return new MrsSpan(data, 0, data.Length); 
        }

        /// <summary>
        /// Offset and length both shift by start, and the constructor checks the result against the
        /// whole backing array. Example: offset 4 and length 10 with Slice(3) give offset 7 and
        /// length 7.
        /// </summary>
        public MrsSpan Slice(int start)
        { 
            if (start > m_length)
            {
                throw new ArgumentOutOfRangeException();
            }
            return new MrsSpan(m_pinnable, m_byteOffset + start, m_length - start);
        }
        /// <summary>
        /// Takes the length as given; the constructor checks that offset plus length fits in the
        /// backing array.
        /// </summary>
        public MrsSpan Slice(int start, int length)
        {
            if (start > m_length)
            {
                throw new ArgumentOutOfRangeException();
            }
            return new MrsSpan(m_pinnable, m_byteOffset + start, length);
        }
        /// <summary>
        /// Index 0 is the byte at ByteOffset in the backing array.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                return m_pinnable[m_byteOffset + index];
            }
            set
            {
                m_pinnable[m_byteOffset + index] = value;
            }
        }
        public void WriteInt8(sbyte data)
        {
            m_pinnable[m_byteOffset] = (byte)data;
        }
        /// <summary>
        /// Checks that size bytes fit in the backing array from the slice offset. Example: an array
        /// of 16 with offset 14 and size 4 throws, because only 2 bytes remain.
        /// </summary>
        private void CheckWrite(int size)
        {
            if ((uint)m_byteOffset > (uint)m_pinnable.Length || m_pinnable.Length - m_byteOffset < size)
            {
                throw new ArgumentOutOfRangeException();
            }
        }
        public unsafe void WriteInt16(Int16 data)
        {
            CheckWrite(sizeof(Int16));
            // The array is pinned so the garbage collector cannot move it during the pointer
            // store; the value is stored in machine byte order, the same order BitConverter reads
            // in ToInt16.
            fixed (byte* ptr = m_pinnable)
            {
                Int16* dst = (Int16*)(ptr + m_byteOffset);
                *dst = data;
            }
        }
        public unsafe void WriteInt32(Int32 data)
        {
            CheckWrite(sizeof(Int32));
            fixed (byte* ptr = m_pinnable)
            {
                Int32* dst = (Int32*)(ptr + m_byteOffset);
                *dst = data;
            }
        }

        public unsafe void WriteInt64(Int64 data)
        {
            CheckWrite(sizeof(Int64));
            fixed (byte* ptr = m_pinnable)
            {
                Int64* dst = (Int64*)(ptr + m_byteOffset);
                *dst = data;
            }
        }
        public unsafe void WriteFloat(float data)
        {
            CheckWrite(sizeof(float));
            fixed (byte* ptr = m_pinnable)
            {
                float* dst = (float*)(ptr + m_byteOffset);
                *dst = data;
            }
        }
        public unsafe void WriteDouble(double data)
        {
            CheckWrite(sizeof(double));
            fixed (byte* ptr = m_pinnable)
            {
                double* dst = (double*)(ptr + m_byteOffset);
                *dst = data;
            }
        }
        /// <summary>
        /// Reads at the slice start in machine byte order, matching the Write methods; BitConverter
        /// throws when too few bytes remain in the array.
        /// </summary>
        public Int16 ToInt16()
        {
            return BitConverter.ToInt16(m_pinnable, m_byteOffset);
        }
        public Int32 ToInt32()
        {
            return BitConverter.ToInt32(m_pinnable, m_byteOffset);
        }
        public Int64 ToInt64()
        {
            return BitConverter.ToInt64(m_pinnable, m_byteOffset);
        }
        public float ToFloat()
        {
            return BitConverter.ToSingle(m_pinnable, m_byteOffset);
        }
        public double ToDouble()
        {
            return BitConverter.ToDouble(m_pinnable, m_byteOffset);
        }
        /// <summary>
        /// Returns the backing array itself, so positions in it must be offset by ByteOffset.
        /// </summary>
        public byte[] Raw()
        {
            return m_pinnable;
        }
        /// <summary>
        /// Writes src at the slice start after checking that it fits within the slice length.
        /// </summary>
        public void Copy(byte[] src)
        {
            if (m_length < src.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            System.Buffer.BlockCopy(src, 0, m_pinnable, m_byteOffset, src.Length);
        }
        public void Copy(byte[] src, int startIndex, int copy_len)
        {
            if (m_length < copy_len)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Only copy_len is checked against the slice; BlockCopy checks the source range.
            System.Buffer.BlockCopy(src, startIndex, m_pinnable, m_byteOffset, copy_len);
        }
        public void CopyTo(byte[] dst)
        {
            if (m_length > dst.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Copies the whole slice to the start of dst.
            System.Buffer.BlockCopy(m_pinnable, m_byteOffset, dst, 0, m_length);
        }
        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            if(m_pinnable != null)
            {
                BufferManager.Delete(ref m_pinnable);
            }
            m_disposed = true;
        }
        public byte[] ToArray()
        {
            if(m_pinnable.Length < m_length)
            {
                return null;
            }
            // A fresh array, so later writes to the backing array do not change the result.
            byte[] localbuf = new byte[m_length];
            System.Buffer.BlockCopy(m_pinnable, m_byteOffset, localbuf, 0, m_length);
            return localbuf;
        }
        public unsafe bool ArrayCompare(byte[] buffer)
        {
            // Both arrays must have the same length before any byte is compared.
            if (m_pinnable.Length != buffer.Length)
            {
                return false;
            }
            fixed (byte* lbuf = m_pinnable, pbuf = buffer)
            {
                // Compares eight bytes at a time, then the remainder one byte at a time. Example:
                // length 20 gives 2 long compares covering 16 bytes, then 4 byte compares.
                int len = m_pinnable.Length / 8;
                long* lptr = (long*)lbuf;
                long* pptr = (long*)pbuf;
                for (int xI = 0; xI < len; xI++)
                {
                    if (*lptr != *pptr)
                    {
                        return false;
                    }
                    lptr++;
                    pptr++;
                }
                int restlen = m_pinnable.Length % 8;
                byte* lbptr = lbuf + len * 8;
                byte* pbptr = pbuf + len * 8;
                for (int xI = 0; xI < restlen; xI++)
                {
                    if (*lbptr != *pbptr)
                    {
                        return false;
                    }
                    lbptr++;
                    pbptr++;
                }
            }
            return true;
        }
        public unsafe bool ArrayCompare(byte[] buffer, int cmpRange)
        {
            if (m_pinnable.Length != buffer.Length)
            {
                return false;
            }
            // cmpRange may not exceed either array.
            if(m_pinnable.Length < cmpRange || buffer.Length < cmpRange)
            {
                return false;
            }
            fixed (byte* lbuf = m_pinnable, pbuf = buffer)
            {
                // Same block-then-remainder scheme over the first cmpRange bytes. Example:
                // cmpRange 10 gives one long compare, then 2 byte compares.
                int len = cmpRange / 8;
                long* lptr = (long*)lbuf;
                long* pptr = (long*)pbuf;
                for (int xI = 0; xI < len; xI++)
                {
                    if (*lptr != *pptr)
                    {
                        return false;
                    }
                    lptr++;
                    pptr++;
                }
                int restlen = cmpRange % 8;
                byte* lbptr = lbuf + len * 8;
                byte* pbptr = pbuf + len * 8;
                for (int xI = 0; xI < restlen; xI++)
                {
                    if (*lbptr != *pbptr)
                    {
                        return false;
                    }
                    lbptr++;
                    pbptr++;
                }
            }
            return true;
        }
    }
}

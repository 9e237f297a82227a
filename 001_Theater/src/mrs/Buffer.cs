/*
 * Packs and unpacks little-endian records in one growable array with two cursors: writes advance
 * m_write_len, reads advance m_read_len, and the unread bytes are always the range between them.
 * Unwrite and Unread move these cursors back to undo a write or to read data again, and GetData
 * copies out the unread range once any of it has been consumed.
 */
using System;
using System.Buffers.Binary;

namespace mrs
{
    /// <summary>
    /// Growable byte buffer for packing records: writes append at the end, reads consume from the
    /// front, both little-endian. A read past the written data returns 0 (false for Read) and
    /// consumes nothing.
    /// </summary>
    public class Buffer
    {
        /// <summary>
        /// Backing array; its length is the capacity, which can be larger than m_write_len.
        /// </summary>
        byte[] m_data;
        uint m_write_len;
        uint m_read_len;

        public Buffer() : this(0)
        {
        }

        public Buffer(uint capacity)
        {
            m_data = new byte[capacity];
        }

        /// <summary>
        /// The unread data, starting at index 0.
        /// </summary>
        public byte[] GetData()
        {
            if (m_read_len == 0)
            {
                // Before any read this is the backing array itself, which may be longer than
                // GetDataLen because of spare capacity, so callers must take the length from
                // GetDataLen.
                return m_data;
            }
            return m_data.AsSpan((int)m_read_len, (int)GetDataLen()).ToArray();
        }

        public uint GetDataLen()
        {
            return m_write_len - m_read_len;
        }

        /// <summary>
        /// Drops up to len bytes from the end of the written data.
        /// </summary>
        public void Unwrite(uint len)
        {
            // Example: with 10 bytes written and 8 read, Unwrite(5) leaves 5 written and pulls the
            // read cursor back to 5, so it never passes the write cursor.
            m_write_len = len >= m_write_len ? 0 : m_write_len - len;
            if (m_read_len > m_write_len)
            {
                m_read_len = m_write_len;
            }
        }

        /// <summary>
        /// Moves the read position back by up to len bytes.
        /// </summary>
        public void Unread(uint len)
        {
            m_read_len = len >= m_read_len ? 0 : m_read_len - len;
        }

        Span<byte> Append(int len)
        {
            if (m_data.Length < m_write_len + len)
            {
                // Grows to double the size, or to exactly what is needed if that is more: from 0
                // bytes a 4-byte write gives 4, then a 1-byte write gives 8.
                Array.Resize(ref m_data, Math.Max(m_data.Length * 2, (int)m_write_len + len));
            }
            var span = m_data.AsSpan((int)m_write_len, len);
            m_write_len += (uint)len;
            return span;
        }

        Span<byte> Take(int len)
        {
            // Too little data returns an empty span and leaves the read cursor where it was.
            if (GetDataLen() < len)
            {
                return Span<byte>.Empty;
            }
            var span = m_data.AsSpan((int)m_read_len, len);
            m_read_len += (uint)len;
            return span;
        }

        public bool Write(byte[] data, uint data_len)
        {
            if (data_len == 0)
            {
                return true;
            }
            if (data == null || data.Length < data_len)
            {
                return false;
            }
            data.AsSpan(0, (int)data_len).CopyTo(Append((int)data_len));
            return true;
        }

        public bool Read(byte[] data, uint data_len)
        {
            // All or nothing: it fails without moving the cursor when fewer than data_len unread
            // bytes remain, or when the target array is null or too short.
            if (GetDataLen() < data_len || (data_len > 0 && (data == null || data.Length < data_len)))
            {
                return false;
            }
            Take((int)data_len).CopyTo(data);
            return true;
        }

        public bool WriteBool(bool data) { return WriteUInt8(data ? (byte)1 : (byte)0); }
        public bool WriteUInt8(byte data) { Append(1)[0] = data; return true; }
        public bool WriteInt16(short data) { BinaryPrimitives.WriteInt16LittleEndian(Append(2), data); return true; }
        public bool WriteUInt16(ushort data) { BinaryPrimitives.WriteUInt16LittleEndian(Append(2), data); return true; }
        public bool WriteInt32(int data) { BinaryPrimitives.WriteInt32LittleEndian(Append(4), data); return true; }
        public bool WriteUInt32(uint data) { BinaryPrimitives.WriteUInt32LittleEndian(Append(4), data); return true; }
        public bool WriteUInt64(ulong data) { BinaryPrimitives.WriteUInt64LittleEndian(Append(8), data); return true; }

        public bool ReadBool() { return ReadUInt8() != 0; }
        /// <summary>
        /// A short read returns 0, and callers cannot tell that from a real 0 without checking
        /// GetDataLen first.
        /// </summary>
        public byte ReadUInt8() { var s = Take(1); return s.IsEmpty ? (byte)0 : s[0]; }
        public short ReadInt16() { var s = Take(2); return s.IsEmpty ? (short)0 : BinaryPrimitives.ReadInt16LittleEndian(s); }
        public int ReadInt32() { var s = Take(4); return s.IsEmpty ? 0 : BinaryPrimitives.ReadInt32LittleEndian(s); }
        public uint ReadUInt32() { var s = Take(4); return s.IsEmpty ? 0 : BinaryPrimitives.ReadUInt32LittleEndian(s); }
        public ulong ReadUInt64() { var s = Take(8); return s.IsEmpty ? 0 : BinaryPrimitives.ReadUInt64LittleEndian(s); }
    }
}

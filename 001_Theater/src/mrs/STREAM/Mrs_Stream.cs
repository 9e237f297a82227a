/*
 * Serialisable message parts: text, raw bytes, a tagged byte payload, key/value pairs, and room,
 * prefab and player records. Each has Pack and Unpack methods that move it to and from a Buffer in
 * a fixed field order. Strings and byte blocks are written as a 32-bit length followed by the
 * bytes, and arrays as a 32-bit count followed by each element. Composite types delegate to their
 * parts, so a KeyValue is a Text followed by a Union, and a Union is a type byte followed by
 * BinaryData. Unpack must read fields in the order Pack wrote them, and both return false at the
 * first failing step, with earlier fields already changed.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace mrs.STREAM
{
    /// <summary>
    /// A string held in a reference type so it can be packed, copied and compared by value.
    /// </summary>
    public class Text : IDisposable
    {
        public string text;

        private bool m_disposed;

        public Text()
        {
            text = "";
        }
        public Text(string _text)
        {
            text = _text;
        }
        public Text(ref string _text)
        {
            text = _text;
        }
        public Text(ref Text rRef)
        {
            text = rRef.text;
        }
        public override bool Equals(object value)
        {
            // Requires the exact runtime type, so a subclass instance never equals a Text; a null
            // argument throws when GetType is called.
            if (typeof(Text) != value.GetType())
            {
                return false;
            }
            return text == ((Text)value).text;
        }
        public override int GetHashCode()
        {
            // A constant hash agrees with the value-based Equals for every string, but places
            // every instance in the same hash bucket.
            return 0;
        }
        /// <summary>
        /// Pack
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool Pack(ref Buffer buffer)
        {
            // The prefix is the UTF-8 byte count, not the character count. Example: "héllo" has 5
            // characters but encodes to 6 bytes, so 6 is written. After Dispose, text is null and
            // GetByteCount throws.
            uint len = (uint)Encoding.UTF8.GetByteCount(text);
            if (!buffer.WriteUInt32(len))
            {
                return false;
            }
            return buffer.Write(Encoding.UTF8.GetBytes(text), len);
        }
        /// <summary>
        /// Unpack
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool Unpack(ref Buffer buffer)
        {
            uint len = buffer.ReadUInt32();
            // A length prefix larger than the remaining data is rejected before anything is
            // allocated for it.
            if (len > buffer.GetDataLen())
            {
                return false;
            }
            // A temporary array from BufferManager; only its first len bytes are decoded before it
            // is passed to Delete.
            byte[] rData = BufferManager.New(len);
            if (!buffer.Read(rData, len))
            {
                return false;
            }
            text = Encoding.UTF8.GetString(rData, 0, (int)len);
            BufferManager.Delete(ref rData);
            return true;
        }
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Public, so it can be called directly; with disposing false it only sets the flag and
        /// leaves text in place.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            if (disposing)
            {
                text = null;
            }
            m_disposed = true;
        }
    }
    /// <summary>
    /// Holds its own copy of the bytes: every constructor allocates a new array, so later changes
    /// to the caller's array do not reach this one.
    /// </summary>
    public class Binary : IDisposable
    {
        public byte[] data;

        private bool m_disposed;

        public Binary()
        {
            data = new byte[0];
        }
        public Binary(byte[] _data)
        {
            data = new byte[_data.Length];
            // A single byte is assigned directly and longer inputs use BlockCopy; both give the
            // same contents, and a length of 0 copies nothing.
            if (_data.Length == 1)
            {
                data[0] = _data[0];
            }
            else
            {
                System.Buffer.BlockCopy(_data, 0, data, 0, _data.Length);
            }
        }
        public Binary(ref byte[] _data)
        {
            data = new byte[_data.Length];
            if (_data.Length == 1)
            {
                data[0] = _data[0];
            }
            else
            {
                System.Buffer.BlockCopy(_data, 0, data, 0, _data.Length);
            }
        }
        public Binary(ref Binary binary)
        {
            data = new byte[binary.data.Length];
            if (binary.data.Length == 1)
            {
                data[0] = binary.data[0];
            }
            else
            {
                System.Buffer.BlockCopy(binary.data, 0, data, 0, binary.data.Length);
            }
        }
        /// <summary>
        /// Copies the first _data_len bytes, so _data must hold at least that many.
        /// </summary>
        public Binary(byte[] _data, int _data_len)
        {
            data = new byte[_data_len];
            if (_data_len == 1)
            {
                data[0] = _data[0];
            }
            else
            {
                System.Buffer.BlockCopy(_data, 0, data, 0, _data_len);
            }
        }
        public Binary(Buffer _data)
        {
            // The size comes from GetDataLen, and that many bytes are copied from index 0 of
            // GetData().
            int data_size = (int)_data.GetDataLen();
            data = new byte[data_size];
            if (data_size == 1)
            {
                data[0] = _data.GetData()[0];
            }
            else
            {
                System.Buffer.BlockCopy(_data.GetData(), 0, data, 0, data_size);
            }
        }
        public override bool Equals(object value)
        {
            if (typeof(Binary) != value.GetType())
            {
                return false;
            }
            // SequenceEqual compares both length and contents.
            return data.SequenceEqual(((Binary)value).data);
        }
        public override int GetHashCode()
        {
            return 0;
        }
        public bool Pack(ref Buffer buffer)
        {
            // An empty array writes a prefix of 0 followed by a zero-length write.
            if (!buffer.WriteUInt32((uint)data.Length))
            {
                return false;
            }
            return buffer.Write(data, (uint)data.Length);
        }
        public bool Unpack(ref Buffer buffer)
        {
            uint len = buffer.ReadUInt32();
            if (len > buffer.GetDataLen())
            {
                return false;
            }
            // Replaces the array with a new one of exactly len bytes, which Read then fills.
            data = new byte[len];
            return buffer.Read(data, len);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            if (disposing)
            {
                data = null;
            }
            m_disposed = true;
        }
    }
    /// <summary>
    /// A byte block whose array comes from BufferManager and may be longer than data_size.
    /// data_size counts the meaningful bytes, and Pack and Unpack use it rather than data.Length.
    /// Dispose passes the array to BufferManager.Delete.
    /// </summary>
    public sealed class BinaryData : IDisposable
    {
        public int data_size;
        public byte[] data;

        bool dispose;

        public BinaryData()
        {
            // Starts with a zero-size array and a data_size that matches it.
            data = BufferManager.New(0);
            data_size = data.Length;
        }

        public BinaryData(BinaryData _data)
        {
            data_size = _data.data_size;
            data = BufferManager.New((uint)data_size);
            if (data_size > 0)
            {
                System.Buffer.BlockCopy(_data.data, 0, data, 0, data_size);
            }
        }

        public BinaryData(ref BinaryData _data)
        {
            data_size = _data.data_size;
            data = BufferManager.New((uint)data_size);
            if (data_size > 0)
            {
                System.Buffer.BlockCopy(_data.data, 0, data, 0, data_size);
            }
        }
        public BinaryData(byte[] _data)
        {
            data_size = _data.Length;
            // Empty input leaves data null rather than empty; CopyFrom and Unpack allocate when
            // they find null.
            if (data_size == 0)
            {
                data = null;
            }
            else
            {
                data = BufferManager.New((uint)data_size);
                System.Buffer.BlockCopy(_data, 0, data, 0, data_size);
            }
        }

        public BinaryData(byte[] _data, int _data_size)
        {
            data_size = _data_size;
            if (data_size == 0)
            {
                data = null;
            }
            else
            {
                data = BufferManager.New((uint)data_size);
                System.Buffer.BlockCopy(_data, 0, data, 0, _data_size);
            }
        }

        public BinaryData(ref Buffer buffer)
        {
            data_size = (int)buffer.GetDataLen();
            if (data_size == 0)
            {
                data = null;
            }
            else
            {
                data = BufferManager.New((uint)data_size);
                System.Buffer.BlockCopy(buffer.GetData(), 0, data, 0, data_size);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Public, so it can be called directly; with _dispose false it only sets the flag and
        /// keeps the array.
        /// </summary>
        public void Dispose(bool _dispose)
        {
            if (dispose)
            {
                return;
            }
            if (_dispose)
            {
                BufferManager.Delete(ref data);
            }
            dispose = true;
        }

        public void CopyFrom(byte[] src, int copy_len)
        {
            // Reuses the current array when it is large enough and replaces it otherwise. Example:
            // with data.Length 64 and copy_len 10 the array is kept, data_size becomes 10, and
            // bytes 10 to 63 keep their old contents.
            if (data == null || data.Length < copy_len)
            {
                BufferManager.Delete(ref data);
                data = BufferManager.New((uint)copy_len);
            }
            data_size = copy_len;
            System.Buffer.BlockCopy(src, 0, data, 0, copy_len);
        }

        public void Clear()
        {
            // A null or empty array returns early and leaves data_size unchanged.
            if (data == null || data.Length == 0)
            {
                return;
            }
            Array.Clear(data, 0, data.Length);
            data_size = 0;
        }

        public bool Pack(ref Buffer buffer)
        {
            // Writes data_size and then the first data_size bytes, so any extra capacity in the
            // array is not sent.
            buffer.WriteUInt32((uint)data_size);
            return buffer.Write(data, (uint)data_size);
        }

        public bool Unpack(ref Buffer buffer)
        {
            // The cast to int turns a prefix above int.MaxValue negative, and the test below
            // rejects it. Example: 0x80000000 becomes int.MinValue and returns false.
            int data_size_ = (int)buffer.ReadUInt32();
            if (data_size_ < 0 || data_size_ > buffer.GetDataLen())
            {
                return false;
            }
            // Grows only when the incoming block is larger than the current array, the same reuse
            // rule as CopyFrom.
            if (data == null || data_size_ > data.Length)
            {
                BufferManager.Delete(ref data);
                data = BufferManager.New((uint)data_size_);
            }
            data_size = data_size_;
            return buffer.Read(data, (uint)data_size);
        }
    }

    /// <summary>
    /// A type tag byte followed by a BinaryData payload; Pack writes the tag first and Unpack reads
    /// it first.
    /// </summary>
    public class Union : IDisposable
    {
        public byte type;
        public BinaryData data;

        private bool m_disposed;

        public Union()
        {
            type = 0;
            data = new BinaryData();
        }
        public Union(ref byte _type, ref BinaryData _data)
        {
            type = _type;
            // Deep-copies the payload, so disposing the source Union does not affect this one.
            data = new BinaryData(ref _data);
        }
        public Union(ref Union rRef)
        {
            type = rRef.type;
            data = new BinaryData(ref rRef.data);
        }
        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt8(type))
            {
                return false;
            }
            return data.Pack(ref buffer);
        }
        public bool Unpack(ref Buffer buffer)
        {
            type = buffer.ReadUInt8();
            return data.Unpack(ref buffer);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            if (disposing)
            {
                data.Dispose();
                data = null;
            }
            m_disposed = true;
        }
        /// <summary>
        /// Disposes each non-null element and clears its slot, so a second call on the same array
        /// does nothing.
        /// </summary>
        public static void DisposeAll(Union[] _union)
        {
            for (int xI = 0; xI < _union.Length; xI++)
            {
                if (_union[xI] != null)
                {
                    _union[xI].Dispose();
                    _union[xI] = null;
                }
            }
        }
    }

    public class KeyValue : IDisposable
    {
        public Text key;
        public Union value;

        private bool m_disposed;
        public KeyValue()
        {
            key = new Text();
            value = new Union();
        }
        /// <summary>
        /// Copies both the key text and the value payload rather than sharing them.
        /// </summary>
        public KeyValue(ref Text _key, ref Union _value)
        {
            key = new Text(ref _key);
            value = new Union(ref _value);
        }
        public KeyValue(ref KeyValue rRef)
        {
            key = new Text(ref rRef.key);
            value = new Union(ref rRef.value);
        }
        public bool Pack(ref Buffer buffer)
        {
            if (!key.Pack(ref buffer))
            {
                return false;
            }
            return value.Pack(ref buffer);
        }
        public bool Unpack(ref Buffer buffer)
        {
            if (!key.Unpack(ref buffer))
            {
                return false;
            }
            return value.Unpack(ref buffer);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            if (disposing)
            {
                key.Dispose();
                key = null;
                value.Dispose();
                value = null;
            }
            m_disposed = true;
        }
        /// <summary>
        /// Slots are not cleared here; a repeated call reaches Dispose again, which returns early
        /// on m_disposed.
        /// </summary>
        public static void DisposeAll(KeyValue[] _key_val)
        {
            for (int xI = 0; xI < _key_val.Length; xI++)
            {
                if (_key_val[xI] != null)
                {
                    _key_val[xI].Dispose();
                }
            }
        }
    }

    /// <summary>
    /// roomParameterLength is the number of entries in use. The array can be longer than that,
    /// because Unpack only ever grows it.
    /// </summary>
    public class RoomParameter
    {
        public Text roomName = new Text();
        public KeyValue[] roomParameters = new KeyValue[0];
        public int roomParameterLength;

        /// <summary>
        /// Writes roomParameterLength entries, so the array must hold at least that many non-null
        /// entries.
        /// </summary>
        public bool Pack(ref Buffer buffer)
        {
            if (!roomName.Pack(ref buffer))
            {
                return false;
            }
            if (!buffer.WriteInt32(roomParameterLength))
            {
                return false;
            }
            for (int xI = 0; xI < roomParameterLength; xI++)
            {
                if (!roomParameters[xI].Pack(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
        public bool Unpack(ref Buffer buffer)
        {
            if (!roomName.Unpack(ref buffer))
            {
                return false;
            }
            roomParameterLength = buffer.ReadInt32();
            // Every entry takes at least one byte, so a count larger than the remaining bytes
            // cannot be valid; the test also bounds the resize below.
            if (roomParameterLength > buffer.GetDataLen())
            {
                return false;
            }
            //配列数を超えた場合は拡張する
            if (roomParameterLength > roomParameters.Length)
            {
                // Resize keeps the existing entries, and the added slots stay null until the loop
                // fills them.
                Array.Resize(ref roomParameters, roomParameterLength);
            }
            for (int xI = 0; xI < roomParameterLength; xI++)
            {
                if (roomParameters[xI] == null)
                {
                    roomParameters[xI] = new KeyValue();
                }
                if (!roomParameters[xI].Unpack(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Wire order: roomId (8 bytes), ownerId (4 bytes), then the nested room record.
    /// </summary>
    public class SummryRoomParameter
    {
        public ulong roomId;
        public uint ownerId;
        public RoomParameter roomParameters = new RoomParameter();

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt64(roomId))
            {
                return false;
            }
            if (!buffer.WriteUInt32(ownerId))
            {
                return false;
            }

            if (!roomParameters.Pack(ref buffer))
            {
                return false;
            }
            return true;
        }
        public bool Unpack(ref Buffer buffer)
        {
            roomId = buffer.ReadUInt64();
            ownerId = buffer.ReadUInt32();
            // Only the nested record's result decides the return value.
            if (!roomParameters.Unpack(ref buffer))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Wire order: uniqueId, name, parameter, options. Unpack reuses the existing BinaryData arrays
    /// when they are large enough.
    /// </summary>
    public class PrefabPrameter
    {
        public uint uniqueId;
        public Text prefabName = new Text();
        public BinaryData parameter = new BinaryData();
        public BinaryData options = new BinaryData();
        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt32(uniqueId))
            {
                return false;
            }
            if (!prefabName.Pack(ref buffer))
            {
                return false;
            }
            if (!parameter.Pack(ref buffer))
            {
                return false;
            }
            if (!options.Pack(ref buffer))
            {
                return false;
            }
            return true;
        }
        public bool Unpack(ref Buffer buffer)
        {
            uniqueId = buffer.ReadUInt32();
            if (!prefabName.Unpack(ref buffer))
            {
                return false;
            }
            if (!parameter.Unpack(ref buffer))
            {
                return false;
            }
            if (!options.Unpack(ref buffer))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Same count-then-elements layout as RoomParameter, preceded by playerId.
    /// </summary>
    public class PlayerPrefabParameter
    {
        public uint playerId;
        public PrefabPrameter[] prefabParameters = new PrefabPrameter[0];
        public int prefabParameterLength;

        public bool Pack(ref Buffer buffer)
        {
            if (!buffer.WriteUInt32(playerId))
            {
                return false;
            }

            if (!buffer.WriteInt32(prefabParameterLength))
            {
                return false;
            }
            for (int xI = 0; xI < prefabParameterLength; xI++)
            {
                if (!prefabParameters[xI].Pack(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
        public bool Unpack(ref Buffer buffer)
        {
            playerId = buffer.ReadUInt32();
            prefabParameterLength = buffer.ReadInt32();
            // The count is bounded by the remaining bytes before the array grows.
            if (prefabParameterLength > buffer.GetDataLen())
            {
                return false;
            }
            //配列数を超えた場合は拡張する
            if (prefabParameterLength > prefabParameters.Length)
            {
                Array.Resize(ref prefabParameters, prefabParameterLength);
            }
            for (int xI = 0; xI < prefabParameterLength; xI++)
            {
                if (prefabParameters[xI] == null)
                {
                    prefabParameters[xI] = new PrefabPrameter();
                }
                if (!prefabParameters[xI].Unpack(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A name followed by a counted KeyValue list, with the same grow-only array reuse as
    /// RoomParameter.
    /// </summary>
    public class PlayerParameter
    {
        public Text playerName = new Text();
        public KeyValue[] playerParameter = new KeyValue[0];
        public int playerParameterLength;

        public bool Pack(ref Buffer buffer)
        {
            if (!playerName.Pack(ref buffer))
            {
                return false;
            }
            if (!buffer.WriteInt32(playerParameterLength))
            {
                return false;
            }
            for (int xI = 0; xI < playerParameterLength; xI++)
            {
                if (!playerParameter[xI].Pack(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
        public bool Unpack(ref Buffer buffer)
        {
            if (!playerName.Unpack(ref buffer))
            {
                return false;
            }
            playerParameterLength = buffer.ReadInt32();
            if (playerParameterLength > buffer.GetDataLen())
            {
                return false;
            }
            //配列数を超えた場合は拡張する
            if (playerParameterLength > playerParameter.Length)
            {
                Array.Resize(ref playerParameter, playerParameterLength);
            }
            for (int xI = 0; xI < playerParameterLength; xI++)
            {
                if (playerParameter[xI] == null)
                {
                    playerParameter[xI] = new KeyValue();
                }
                if (!playerParameter[xI].Unpack(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

/*
 * Converts dictionaries, Hashtables and object arrays to and from mrs.STREAM key-value and binary
 * forms, encoding each value with ConvertObjectArray through a SpanBuffer. Serialize paths take a
 * scratch array from CreateBuffer, encode into it, copy the encoded bytes out and release it with
 * DeleteBuffer. DeleteBuffer raises m_LastBufferLength, which later CreateBuffer calls pass to
 * BufferManager. Deserialize paths decode with the static m_memory pool and rewind it first. All
 * state is static and shared by every call.
 */
using Theater;
using System;
using System.Collections;
using System.Collections.Generic;
using mrs;

namespace mrs_core
{
    public static class Converter
    {
        /// <summary>
        /// Largest encoded length recorded so far, starting at 0. It only grows and is the size
        /// argument in CreateBuffer.
        /// </summary>
        static private uint m_LastBufferLength = 0;

        static public bool Serialize( ref mrs.STREAM.KeyValue[] dst, ref int length, ref Dictionary<string, object> src )
        {
            int idx = 0;
            // A dst with at least src.Count slots is kept, and slots past src.Count are left
            // untouched. For example, with 5 slots and 3 entries, slots 0 to 2 are overwritten and
            // length becomes 3.
            if ( dst == null || dst.Length < src.Count )
            {
                dst = new mrs.STREAM.KeyValue[src.Count];                
            }
            
            foreach( KeyValuePair<string, object> pair in src )
            {
                // Existing KeyValue objects are overwritten in place rather than replaced.
                if ( dst[idx] == null )
                {
                    dst[idx] = new mrs.STREAM.KeyValue();
                }
                dst[idx].key.text = pair.Key;
                // Every value written by this class gets type 255, in ToBuffer as well.
                dst[idx].value.type = 255;
                byte[] byte_buffer = CreateBuffer();
                SpanBuffer buffer = new SpanBuffer(byte_buffer, 0, 0);
                ConvertObjectArray.ObjectToBuffer(ref buffer, pair.Value);                
                // Copies just GetDataLen bytes, the encoded length, before the scratch buffer is
                // released.
                dst[idx].value.data.CopyFrom(buffer.GetData().Raw(), buffer.GetDataLen());
                DeleteBuffer(ref buffer);
                idx++;
            }
            length = src.Count;
            
            return true;
        }

        /// <summary>
        /// Always fills slot 0 and reports length 1, whatever dst's size. dst is only reallocated
        /// when it is null or empty.
        /// </summary>
        static public bool Serialize(ref mrs.STREAM.KeyValue[] dst, ref int length, string key, object value)
        {
            int idx = 0;
            if (dst == null || dst.Length == 0)
            {
                dst = new mrs.STREAM.KeyValue[1];
            }
            if (dst[0] == null)
            {
                dst[0] = new mrs.STREAM.KeyValue();
            }
            dst[0].key.text = key;
            dst[idx].value.type = 255;
            byte[] byte_buffer = CreateBuffer();
            SpanBuffer buffer = new SpanBuffer(byte_buffer, 0, 0);
            ConvertObjectArray.ObjectToBuffer(ref buffer, value);
            dst[idx].value.data.CopyFrom(buffer.GetData().Raw(), buffer.GetDataLen());
            DeleteBuffer(ref buffer);
            length = 1;
            return true;
        }

        static private MrsRecycleMemory m_memory = new MrsRecycleMemory(128);

        /// <summary>
        /// Reads the first length entries of src. Dictionary.Add throws on a key repeated in src or
        /// already present in dst.
        /// </summary>
        static public bool Deserialize( ref Dictionary<string, object> dst, ref mrs.STREAM.KeyValue[] src, int length )
        {
            // Rewinds the shared pool, so arrays it handed out in an earlier call can be handed
            // out again in this one.
            m_memory.Reuse();
            for ( int idx = 0; idx < length; idx++ )
            {
                mrs.STREAM.KeyValue k = src[idx];

                string key = k.key.text;

                byte[] byte_buffer = CreateBuffer();
                SpanBuffer buffer = new SpanBuffer(byte_buffer, 0, 0);
                // The stored bytes are written into a scratch buffer, which is then decoded.
                buffer.Write(k.value.data.data);
                object value = ConvertObjectArray.BufferToObject(ref buffer, m_memory);
                DeleteBuffer(ref buffer);

                dst.Add(key.ToString(), value);
            }
            return true;
        }

        /// <summary>
        /// Unlike the dictionary variant, no length is returned; dst is replaced unless its length
        /// already equals src.Count.
        /// </summary>
        static public bool Serialize( ref mrs.STREAM.KeyValue[] dst, ref Hashtable src )
        {
            int idx = 0;
            if (dst == null || dst.Length != src.Count)
            {
                dst = new mrs.STREAM.KeyValue[src.Count];
            }

            foreach (DictionaryEntry pair in src)
            {
                if (dst[idx] == null)
                {
                    dst[idx] = new mrs.STREAM.KeyValue();
                }
                // Hashtable keys of any type are stored as their ToString text.
                dst[idx].key.text = pair.Key.ToString();
                dst[idx].value.type = 255;
                byte[] byte_buffer = CreateBuffer();
                SpanBuffer buffer = new SpanBuffer(byte_buffer, 0, 0);
                ConvertObjectArray.ObjectToBuffer(ref buffer, pair.Value);
                dst[idx].value.data.CopyFrom(buffer.GetData().Raw(), buffer.GetDataLen());
                DeleteBuffer(ref buffer);
                idx++;
            }

            return true;
        }

        static public bool Deserialize( ref Hashtable dst, ref mrs.STREAM.KeyValue[] src )
        {
            m_memory.Reuse();
            // Walks every element of src, so a null element throws at pair.key. A duplicate key
            // makes Hashtable.Add throw.
            foreach (mrs.STREAM.KeyValue pair in src)
            {
                string key = pair.key.text;

                byte[] byte_buffer = CreateBuffer();
                SpanBuffer buffer = new SpanBuffer(byte_buffer, 0, 0);
                buffer.Write(pair.value.data.data);
                object value = ConvertObjectArray.BufferToObject(ref buffer, m_memory);
                DeleteBuffer(ref buffer);

                dst.Add(key.ToString(), value);
            }

            return true;
        }

        static public mrs.Buffer ToBuffer(Hashtable roomParameters)
        {            
            mrs.Buffer buffer = new mrs.Buffer();
            // The entry count is cast to UInt16 and written first, so the prefix only holds up to
            // 65535 entries. Each pair then follows, packed by KeyValue.Pack.
            buffer.WriteUInt16((UInt16)roomParameters.Count);
            foreach (DictionaryEntry pair in roomParameters)
            {
                mrs.STREAM.KeyValue keyValue = new mrs.STREAM.KeyValue();
                keyValue.key.text = pair.Key.ToString();
                keyValue.value.type = 255;
                // This scratch array comes straight from BufferManager.New() and is disposed
                // directly, so m_LastBufferLength is not updated here.
                byte[] byte_buffer = mrs.BufferManager.New();
                SpanBuffer value_buffer = new SpanBuffer(byte_buffer, 0, 0);
                ConvertObjectArray.ObjectToBuffer(ref value_buffer, pair.Value);
                keyValue.value.data.CopyFrom(value_buffer.GetData().Raw(), value_buffer.GetDataLen());
                keyValue.Pack( ref buffer );
                value_buffer.Dispose();
            }
            return buffer;
        }

        static public bool Serialize( ref mrs.STREAM.BinaryData dst, ref Hashtable src )
        {
            byte[] byte_buffer = CreateBuffer();
            SpanBuffer buffer = new SpanBuffer(byte_buffer, 0, 0);
            // Encodes the whole Hashtable as one object into a single BinaryData, not as per-key
            // entries.
            ConvertObjectArray.ObjectToBuffer(ref buffer, src);
            dst.CopyFrom(buffer.GetData().Raw(), buffer.GetDataLen());
            if (m_LastBufferLength < buffer.GetDataLen())
            {
                m_LastBufferLength = (uint)buffer.GetDataLen();
            }
            DeleteBuffer(ref buffer);
            return true;
        }

        static public bool Deserialize( ref Hashtable dst, ref mrs.STREAM.BinaryData src )
        {
            // Decodes straight from src.data rather than a CreateBuffer array, so no DeleteBuffer
            // follows.
            SpanBuffer buffer = new SpanBuffer(src.data, src.data_size, 0);
            m_memory.Reuse();
            try
            {
                object result = ConvertObjectArray.BufferToObject(ref buffer, m_memory );
                // A null result leaves dst as it was. A non-Hashtable result throws
                // InvalidCastException, which the catch logs and turns into false.
                if( result != null )
                    dst = (Hashtable)result;
                return true;
            }
            catch ( Exception e )
            {
                Theater.Logger.MRSEXT_LOG_ERR( e.ToString() );
                return false;
            }
        }

        static public bool Serialize(ref mrs.STREAM.BinaryData dst, params object[] src)
        {
            byte[] byte_buffer = CreateBuffer();
            SpanBuffer buffer = new SpanBuffer(byte_buffer, 0, 0);
            // Each params argument becomes one element of the encoded array, which the object[]
            // Deserialize decodes with BufferToObjectArray.
            ConvertObjectArray.ObjectArrayToBuffer(ref buffer, src);
            
            dst.CopyFrom(buffer.GetData().Raw(), buffer.GetDataLen());
            if (m_LastBufferLength < buffer.GetDataLen() )
            {
                m_LastBufferLength = (uint)buffer.GetDataLen();

            }
            DeleteBuffer(ref buffer);

            return true;
        }

        static public bool Deserialize(ref object[] dst, mrs.STREAM.BinaryData src )
        {
            SpanBuffer buffer = new SpanBuffer(src.data, src.data_size, 0);
            m_memory.Reuse();
            // There is no try/catch here, so decoding exceptions reach the caller. Reaching the
            // return always yields true.
            dst = ConvertObjectArray.BufferToObjectArray(ref buffer, m_memory );
            return true;
        }

        static public byte[] CreateBuffer()
        {
            // Before any buffer has been recorded, the size argument is 0.
            return BufferManager.New(m_LastBufferLength);
        }

        static public void DeleteBuffer( ref SpanBuffer buffer )
        {
            // The length is read and recorded before the buffer is disposed.
            if (m_LastBufferLength < buffer.GetDataLen())
            {
                m_LastBufferLength = (uint)buffer.GetDataLen();

            }
            buffer.Dispose();
        }

        static public void DeleteBuffer(byte[] buffer, int length )
        {
            // The uint and int are compared as long, so a negative length never raises the mark.
            if (m_LastBufferLength < length)
            {
                m_LastBufferLength = (uint)length;
            }
            BufferManager.Delete(ref buffer);
        }
    }
}

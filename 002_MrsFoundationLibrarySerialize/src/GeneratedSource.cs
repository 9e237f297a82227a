/*
 * Encodes arrays of primitive and common system types into a byte buffer, and decodes them back.
 * There are two layouts. Byte and sbyte arrays are written as a type code, a little-endian length
 * and the raw bytes copied as one block. Every other element type gets a count header from
 * MrsArrayFactoryHelper, followed by each element encoded by that type's single-value factory.
 * Serialize methods take the buffer by ref so that growth done by MrsBufferCheck.CheckWriteBuffer
 * reaches the caller, and they return the bytes written; Deserialize methods report the bytes
 * consumed through size, so callers chain values by adding each size to offset. A null array is
 * written through MrsNullFactory and comes back as null with size 1.
 */
namespace MrsFoundationLibrary.Serialize {
    /// <summary>
    /// Header code for the count-prefixed layout. Counts 1 to 15 fit into the low nibble of a 0x60
    /// byte. The codes 112, 113 and 114 (0x70 to 0x72) sit just above that short form and introduce
    /// a 1-, 2- or 4-byte count.
    /// </summary>
    public static class MrsArrayFactoryHelper {
        /// <summary>
        /// Writes the element-count header for a typed array and returns how many header bytes it
        /// used (1, 2, 3 or 5). Counts are stored little-endian after the type byte. A count of
        /// zero is rejected, so any caller that passes an empty array gets an ArgumentException
        /// here rather than a header. This method grows the buffer as needed, so that at least
        /// 5 bytes are free at offset.
        /// </summary>
        public static int SetArrayHeaderInfo(ref byte[] buffer, int offset, uint write_count) {
            if (write_count == 0) {
                throw new System.ArgumentException("Error: array header is zero.");
            }
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
            // Example: a count of 10 is written as the single byte 0x6A. The byte 0x60 on its own
            // is never produced, because a count of zero is stopped above.
            if (write_count <= 15) {
                buffer[offset] = (byte)(0x60 | write_count);
                return 1;
            } else if (write_count <= 255) {
                // Counts from 16 to 255 take the two-byte form. For example, 200 is written as
                // 112, 200.
                buffer[offset] = 112;
                buffer[offset + 1] = (byte)write_count;
                return 2;
            } else if (write_count <= 65535) {
                // The count is stored low byte first. For example, 300 (0x012C) becomes 113, 0x2C,
                // 0x01.
                buffer[offset] = 113;
                buffer[offset + 1] = (byte)(write_count);
                buffer[offset + 2] = (byte)(write_count >> 8);
                return 3;
            } else {
                // Any count above 65535 uses all four count bytes. For example, 70000 (0x011170)
                // becomes 114, 0x70, 0x11, 0x01, 0x00.
                buffer[offset] = 114;
                buffer[offset + 1] = (byte)(write_count);
                buffer[offset + 2] = (byte)(write_count >> 8);
                buffer[offset + 3] = (byte)(write_count >> 16);
                buffer[offset + 4] = (byte)(write_count >> 24);
                return 5;
            }
        }
        /// <summary>
        /// Reads a header written by SetArrayHeaderInfo at offset and returns the element count. It
        /// sets size to the header length so the caller knows where the first element starts. Every
        /// count it decodes passes through CheckArrayCount before being returned. The header bytes
        /// themselves must lie inside buffer, because they are indexed directly.
        /// </summary>
        public static uint GetArrayHeaderInfo(byte[] buffer, int offset, out int size) {
            var current_code = buffer[offset];
            // The three explicit codes are tested first, and the single-byte short form is matched
            // by range afterwards.
            switch (current_code) {
                case 112:
                    size = 2;
                    return CheckArrayCount(buffer, offset, size, buffer[offset + 1]);
                case 113:
                    size = 3;
                    // The count is reassembled little-endian: bytes 0x2C, 0x01 give 0x012C, which
                    // is 300.
                    return CheckArrayCount(buffer, offset, size, (uint)((buffer[offset + 2] << 8) | buffer[offset + 1]));
                case 114:
                    size = 5;
                    // The fourth count byte, at offset + 4, is the most significant, the reverse
                    // of the write order in SetArrayHeaderInfo.
                    return CheckArrayCount(buffer, offset, size, (uint)((buffer[offset + 4] << 24) | buffer[offset + 3] << 16 | buffer[offset + 2] << 8 | buffer[offset + 1]));
            }
            // The strict lower bound means 0x60 itself is not accepted as a short header. Masking
            // off 0x60 leaves the count, so 0x6A gives 10 and 0x6F gives 15.
            if (0x60 < current_code && current_code <= 0x6F) {
                size = 1;
                return CheckArrayCount(buffer, offset, size, (uint)(current_code & ~0x60));
            }
            // Every other code lands here, including the null marker and codes of unrelated types.
            // One byte is reported consumed and a count of zero is returned, which every
            // count-header Deserialize below turns into a null result.
            size = 1;
            //Nullはarrayと等しく扱って0を返す
            return 0;
        }
        /// <summary>
        /// Final gate on every decoded count: the count must not exceed the bytes left after the
        /// header. Example: with a 20-byte buffer, a header at offset 4 and size 3, 13 bytes
        /// remain, so a count of 13 passes and 14 throws InvalidOperationException. This bounds the
        /// new T[count] allocations made by the callers.
        /// </summary>
        private static uint CheckArrayCount(byte[] buffer, int offset, int size, uint count) {
            // 各要素は最低1バイトを要するため、残りのバイト数を超える要素数は不正
            if (count > (uint)(buffer.Length - offset - size)) {
                throw new System.InvalidOperationException(System.String.Format("Error: array count({0}) exceeds buffer length", count));
            }
            return count;
        }
    }
}
namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// bool型を含む配列の変換を行う。
    /// </summary>
    internal class MrsBooleanArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<bool[]> {
        /// <summary>
        /// Shared instance through which callers reach this factory. The class has no instance
        /// fields, so one object serves every call.
        /// </summary>
        public static readonly MrsBooleanArrayFactory Factory = new MrsBooleanArrayFactory();

        /// <summary>
        /// bool型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, bool[] value) {
            // A null array is written entirely by MrsNullFactory, and that byte count is returned
            // as is, with no array header.
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            // start is kept so that the total written, the header plus every element, can be
            // returned as offset - start.
            var start = offset;
            // The header goes first, and offset moves past it so the first element lands right
            // after it. Example: three bools get the single header byte 0x63.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);
            
            for (uint i = 0; i < value.Length; i++) {
                // Each bool is encoded by MrsBooleanFactory, which reports its own size. The
                // buffer is handed on by ref, so an enlarged buffer replaces the caller's.
                offset += MrsBooleanFactory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からbool型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public bool[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            // The null marker is caught before any header is read and counts as one consumed byte.
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count means the helper saw no array header at all. That case also yields null
            // with one byte consumed, just like the null marker.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            // At this point size still holds the header length from GetArrayHeaderInfo. The loop
            // below then reuses it for each element's size.
            offset += size;
            // header_count has already been capped by CheckArrayCount at the bytes remaining, so a
            // bad header cannot request more elements than there are bytes.
            var array = new bool[header_count];
            for (uint i = 0; i < array.Length; i++) {
                // Elements are decoded back to back, and each element's size moves offset to the
                // start of the next.
                array[i] = MrsBooleanFactory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }
            // The loop left size holding only the last element's size, so the total consumed is
            // recomputed from start. Without this line, callers would advance past just one
            // element.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    /// <summary>
    /// byte型配列の変換を行う。
    /// </summary>
    internal class MrsByteArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<byte[]> {
        /// <summary>
        /// Shared instance used by callers. The class keeps no per-call state in fields.
        /// </summary>
        public static readonly MrsByteArrayFactory Factory = new MrsByteArrayFactory();

        /// <summary>
        /// byte型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, Byte[] value) {
            // A null array goes through MrsNullFactory. Deserialize below treats code 0x01 as null
            // and accepts it.
            if (value == null) {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }
            //Nullを弾いたあと、content_lengthを計算。Null以外は要素の個数だから256個なら256バイトになる。
            var content_length = value.Length;
            // Lengths 0 to 255 use code 0x73 and one length byte. An empty array takes this branch
            // and is written as two bytes, so an empty byte array is encodable here, unlike with
            // the count-header factories.
            if (content_length <= 0xFF) {
                var length = content_length + 2;
                // Room for the header and the whole payload is reserved in one check before any
                // byte is written.
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, length);

                buffer[offset] = 0x73;
                buffer[offset + 1] = (Byte)content_length;

                // The payload is copied as a single block rather than element by element, starting
                // right after the two header bytes.
                Buffer.BlockCopy(value, 0, buffer, offset + 2, content_length);

                return length;
            }
            // Example: a 300-byte array is written as 0x74, 0x2C, 0x01 followed by 300 payload
            // bytes, 303 bytes in all.
            if (content_length <= 0xFFFF) {
                var length = content_length + 3;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, length);

                buffer[offset] = 0x74;
                buffer[offset + 1] = (Byte)content_length;
                buffer[offset + 2] = (Byte)(content_length >> 8);

                Buffer.BlockCopy(value, 0, buffer, offset + 3, content_length);

                return length;
            }
            {
                // Lengths over 65535 use code 0x75 with a four-byte little-endian length, and the
                // returned size is the length plus 5.
                var length = content_length + 5;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, length);

                buffer[offset] = 0x75;
                buffer[offset + 1] = (Byte)content_length;
                buffer[offset + 2] = (Byte)(content_length >> 8);
                buffer[offset + 3] = (Byte)(content_length >> 16);
                buffer[offset + 4] = (Byte)(content_length >> 24);

                Buffer.BlockCopy(value, 0, buffer, offset + 5, content_length);

                return length;
            }
        }
        /// <summary>
        /// Overload for a sequence whose count the caller supplies. length alone chooses the header
        /// form and the returned size, and the buffer check reserves only length payload bytes, so
        /// the sequence must yield exactly length items. Items are written one at a time from the
        /// enumerator instead of being block-copied.
        /// </summary>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, IEnumerable<byte> value, int length) {
            //Nullを弾いたあと、content_lengthを計算。Null以外は要素の個数だから256個なら256バイトになる。
            if (value == null) {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }
            var content_length = length;
            // The enumerator is taken once and drained by whichever branch the length selects.
            var enumerator = value.GetEnumerator();
            if (content_length <= 0xFF) {
                var edit_length = content_length + 2;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, edit_length);

                buffer[offset] = 0x73;
                buffer[offset + 1] = (Byte)content_length;
                // offset is advanced past the header so the loop writes only payload. The return
                // value comes from edit_length, not from how far offset moved.
                offset += 2;
                while (enumerator.MoveNext() == true) {
                    buffer[offset] = enumerator.Current;
                    offset += 1;
                }

                return edit_length;
            }
            // Same header forms as the array overload. For example, length 1000 (0x03E8) gives
            // 0x74, 0xE8, 0x03 and returns 1003.
            if (content_length <= 0xFFFF) {
                var edit_length = content_length + 3;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, edit_length);

                buffer[offset] = 0x74;
                buffer[offset + 1] = (Byte)content_length;
                buffer[offset + 2] = (Byte)(content_length >> 8);
                offset += 3;
                while (enumerator.MoveNext() == true) {
                    buffer[offset] = enumerator.Current;
                    offset += 1;
                }
                return edit_length;
            }
            {
                var edit_length = content_length + 5;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, edit_length);

                // Four-byte length form: edit_length is length plus 5 regardless of how many items
                // the loop actually writes.
                buffer[offset] = 0x75;
                buffer[offset + 1] = (Byte)content_length;
                buffer[offset + 2] = (Byte)(content_length >> 8);
                buffer[offset + 3] = (Byte)(content_length >> 16);
                buffer[offset + 4] = (Byte)(content_length >> 24);
                offset += 5;
                while (enumerator.MoveNext() == true) {
                    buffer[offset] = enumerator.Current;
                    offset += 1;
                }
                return edit_length;
            }
        }

        /// <summary>
        /// byte列からbyte型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public Byte[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            // Unlike the count-header factories, this method reads the type code itself. Anything
            // outside ByteArrayCode throws InvalidOperationException instead of returning null.
            var code = buffer[offset];
            if (MrsByteArrayFactory.ByteArrayCode.Contains(code) == false) {
                throw new InvalidOperationException(String.Format("Error: miss match type code({0})", buffer[offset]));
            }

            // Code 0x01 is accepted as a null array and consumes one byte.
            if (code == 0x01) {
                size = 1;
                return null;
            }

            var content_length = 0;
            var header_length = 0;
            // The code decides both the header length and the width of the little-endian length
            // field, mirroring the three Serialize branches.
            if (code == (0x73)) {
                content_length = buffer[offset + 1];
                header_length = 2;
            }
            else if (code == (0x74)) {
                content_length = (buffer[offset + 2] << 8) | (buffer[offset + 1]);
                header_length = 3;
            }
            else {
                // If the top length byte is 0x80 or higher, the shifted value is negative, and the
                // range check below rejects it.
                unchecked {
                    content_length = (Int32)((buffer[offset + 4] << 24) | (buffer[offset + 3] << 16) | (buffer[offset + 2] << 8) | (buffer[offset + 1]));
                }
                header_length = 5;
            }
            // The payload must fit in the bytes after the header. Example: with a 10-byte buffer,
            // offset 0 and header length 2, the length can be at most 8, and 9 throws.
            if (content_length < 0 || content_length > buffer.Length - offset - header_length) {
                throw new InvalidOperationException(String.Format("Error: array length({0}) exceeds buffer length", content_length));
            }
            // Header plus payload, so the caller can move straight to the next value.
            size = header_length + content_length;

            // The result is a fresh array filled by a block copy, so it does not share storage
            // with buffer.
            var array = new byte[content_length];
            Buffer.BlockCopy(buffer, offset + header_length, array, 0, content_length);
            return array;
        }

        /// <summary>
        /// The codes Deserialize accepts: 0x01 for null and the three length forms that Serialize
        /// writes.
        /// </summary>
        public static readonly HashSet<byte> ByteArrayCode = new HashSet<byte>() { 0x01, 0x73, 0x74, 0x75 };
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    /// <summary>
    /// sbyte型配列の変換を行う。
    /// </summary>
    internal class MrsSByteArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<SByte[]> {
        /// <summary>
        /// Shared instance used by callers. The class keeps no per-call state in fields.
        /// </summary>
        public static readonly MrsSByteArrayFactory Factory = new MrsSByteArrayFactory();

        /// <summary>
        /// sbyte型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, SByte[] value) {
            if (value == null) {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var content_length = value.Length;
            // Same layout as byte arrays but with codes 0x76, 0x77 and 0x78, so the two array
            // types are told apart by their code alone.
            if (content_length <= 0xFF) {
                var length = content_length + 2;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, length);

                buffer[offset] = 0x76;
                buffer[offset + 1] = (Byte)content_length;

                // Buffer.BlockCopy copies raw bytes, so each sbyte keeps its bit pattern; for
                // example, -1 is stored as 0xFF.
                Buffer.BlockCopy(value, 0, buffer, offset + 2, content_length);

                return length;
            }
            // Example: 256 elements exceed the one-byte length, giving 0x77, 0x00, 0x01 and 259
            // bytes in all.
            if (content_length <= 0xFFFF) {
                var length = content_length + 3;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, length);

                buffer[offset] = 0x77;
                buffer[offset + 1] = (Byte)content_length;
                buffer[offset + 2] = (Byte)(content_length >> 8);

                Buffer.BlockCopy(value, 0, buffer, offset + 3, content_length);

                return length;
            }
            {
                // The four-byte length form has a five-byte header, and the returned size is the
                // length plus 5.
                var length = content_length + 5;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, length);

                buffer[offset] = 0x78;
                buffer[offset + 1] = (Byte)content_length;
                buffer[offset + 2] = (Byte)(content_length >> 8);
                buffer[offset + 3] = (Byte)(content_length >> 16);
                buffer[offset + 4] = (Byte)(content_length >> 24);

                Buffer.BlockCopy(value, 0, buffer, offset + 5, content_length);

                return length;
            }
        }
        /// <summary>
        /// Sequence overload: length sets the header and the returned size, so it must equal the
        /// number of items the sequence yields, as in the byte version.
        /// </summary>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, IEnumerable<sbyte> value, int length) {
            //Nullを弾いたあと、content_lengthを計算。Null以外は要素の個数だから256個なら256バイトになる。
            if (value == null) {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var content_length = length;
            var enumerator = value.GetEnumerator();
            if (content_length <= 0xFF) {
                var edit_length = content_length + 2;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, edit_length);

                buffer[offset] = 0x76;
                buffer[offset + 1] = (Byte)content_length;
                offset += 2;
                while (enumerator.MoveNext() == true) {
                    // Casting to byte keeps the two's-complement bits in the default unchecked
                    // context, matching what BlockCopy stores in the array overload.
                    buffer[offset] = (byte)enumerator.Current;
                    offset += 1;
                }

                return edit_length;
            }
            if (content_length <= 0xFFFF) {
                var edit_length = content_length + 3;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, edit_length);

                buffer[offset] = 0x77;
                buffer[offset + 1] = (Byte)content_length;
                buffer[offset + 2] = (Byte)(content_length >> 8);
                offset += 3;
                while (enumerator.MoveNext() == true) {
                    buffer[offset] = (byte)enumerator.Current;
                    offset += 1;
                }
                return edit_length;
            }
            {
                var edit_length = content_length + 5;
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, edit_length);

                buffer[offset] = 0x78;
                buffer[offset + 1] = (Byte)content_length;
                buffer[offset + 2] = (Byte)(content_length >> 8);
                buffer[offset + 3] = (Byte)(content_length >> 16);
                buffer[offset + 4] = (Byte)(content_length >> 24);
                offset += 5;
                while (enumerator.MoveNext() == true) {
                    buffer[offset] = (byte)enumerator.Current;
                    offset += 1;
                }
                return edit_length;
            }
        }

        /// <summary>
        /// byte列からsbyte型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public SByte[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            // Any code outside SByteArrayCode throws, so byte-array data with code 0x73 read here
            // fails instead of being decoded as sbytes.
            var code = buffer[offset];
            if (MrsSByteArrayFactory.SByteArrayCode.Contains(code) == false) {
                throw new InvalidOperationException(String.Format("Error: miss match type code({0})", buffer[offset]));
            }

            // Code 0x01 is read back as a null array and one byte is consumed.
            if (code == 0x01) {
                size = 1;
                return null;
            }

            var content_length = 0;
            var header_length = 0;
            if (code == (0x76)) {
                content_length = buffer[offset + 1];
                header_length = 2;
            }
            else if (code == (0x77)) {
                content_length = (buffer[offset + 2] << 8) | (buffer[offset + 1]);
                header_length = 3;
            }
            else {
                unchecked {
                    // A top length byte of 0x80 or higher yields a negative length, which the
                    // check below rejects.
                    content_length = (Int32)((buffer[offset + 4] << 24) | (buffer[offset + 3] << 16) | (buffer[offset + 2] << 8) | (buffer[offset + 1]));
                }
                header_length = 5;
            }
            // The length must fit in the bytes after the header, or InvalidOperationException is
            // thrown before anything is allocated.
            if (content_length < 0 || content_length > buffer.Length - offset - header_length) {
                throw new InvalidOperationException(String.Format("Error: array length({0}) exceeds buffer length", content_length));
            }
            size = header_length + content_length;

            var array = new sbyte[content_length];
            // Copying the raw bytes back reverses the bit reinterpretation, so 0xFF comes back as
            // -1.
            Buffer.BlockCopy(buffer, offset + header_length, array, 0, content_length);
            return array;
        }

        /// <summary>
        /// The codes Deserialize accepts: 0x01 for null and the three length forms that Serialize
        /// writes.
        /// </summary>
        public static readonly HashSet<byte> SByteArrayCode = new HashSet<byte>() { 0x01, 0x76, 0x77, 0x78 };
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// char型を含む配列の変換を行う。
    /// </summary>
    internal class MrsCharArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<char[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsCharArrayFactory Factory = new MrsCharArrayFactory();

        /// <summary>
        /// char型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, char[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // An empty char array reaches SetArrayHeaderInfo with a count of zero and throws
            // ArgumentException. Only null and non-empty arrays produce output.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each char is encoded separately by MrsCharFactory, and offset advances by
                // whatever size that factory reports.
                offset += MrsCharFactory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からchar型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public char[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            // The null marker is detected up front and treated as one consumed byte.
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }
            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // Any code that is not an array header also gives a count of zero here and is read as
            // null with size 1.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            // The first element starts right after the header, whose length GetArrayHeaderInfo
            // left in size.
            offset += size;
            var array = new char[header_count];
            for (uint i = 0; i < array.Length; i++) {
                array[i] = MrsCharFactory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // size is recomputed over the header and every element, because the loop overwrote it
            // with the last element's size.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Int16型を含む配列の変換を行う。
    /// </summary>
    internal class MrsInt16ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Int16[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsInt16ArrayFactory Factory = new MrsInt16ArrayFactory();

        /// <summary>
        /// Int16型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, Int16[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // Example: 20 elements get the header 112, 20 (two bytes), then each Int16 is written
            // as MrsInt16Factory encodes it.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // No fixed stride is assumed; offset advances by the size each element call
                // returns.
                offset += MrsInt16Factory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からInt16型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public Int16[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            // The null marker yields null with one byte consumed.
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count, which also covers any code that is not an array header, yields null
            // with one byte consumed.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new Int16[header_count];
            for (uint i = 0; i < array.Length; i++) {
                array[i] = MrsInt16Factory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // The total consumed is recomputed from start, because size held only the last
            // element's size after the loop.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;
    /// <summary>
    /// UInt16型を含む配列の変換を行う。
    /// </summary>
    internal class MrsUInt16ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<UInt16[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsUInt16ArrayFactory Factory = new MrsUInt16ArrayFactory();

        /// <summary>
        /// UInt16型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, UInt16[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // The header is written first. The cast to uint is exact because an array length is
            // never negative.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each element goes through MrsUInt16Factory, with buffer passed by ref so any
                // buffer it enlarges replaces the caller's.
                offset += MrsUInt16Factory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からUInt16型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public UInt16[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count from the header helper yields null with one byte consumed, the same
            // result as the null marker above.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new UInt16[header_count];
            for (uint i = 0; i < array.Length; i++) {
                // Elements are read in order, each starting where the previous one ended.
                array[i] = MrsUInt16Factory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // The total consumed covers the header and all elements, so callers can continue right
            // after the array.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Int32型を含む配列の変換を行う。
    /// </summary>
    internal class MrsInt32ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Int32[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsInt32ArrayFactory Factory = new MrsInt32ArrayFactory();

        /// <summary>
        /// Int32型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, Int32[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // An empty Int32 array throws ArgumentException here. A count of 16, for example, gets
            // the two-byte header 112, 16.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Every element size comes from MrsInt32Factory, so the running offset, not a
                // fixed element width, locates each element.
                offset += MrsInt32Factory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からInt32型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public Int32[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count yields null with size 1, which also covers codes that are not array
            // headers.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new Int32[header_count];
            for (uint i = 0; i < array.Length; i++) {
                // size is reused as scratch for each element's length and is replaced after the
                // loop.
                array[i] = MrsInt32Factory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // Header plus every element gives the bytes consumed for the whole array.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// UInt32型を含む配列の変換を行う。
    /// </summary>
    internal class MrsUInt32ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<UInt32[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsUInt32ArrayFactory Factory = new MrsUInt32ArrayFactory();

        /// <summary>
        /// UInt32型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, UInt32[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // The header is written before any element, so the element count is fixed by
            // value.Length up front.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each element is written by MrsUInt32Factory at the current offset, and the size
                // it returns moves offset on.
                offset += MrsUInt32Factory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からUInt32型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public UInt32[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count from the header helper yields null with one byte consumed.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new UInt32[header_count];
            for (uint i = 0; i < array.Length; i++) {
                array[i] = MrsUInt32Factory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // Recomputed from start so the caller gets the full size, not the last element's size.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Int64型を含む配列の変換を行う。
    /// </summary>
    internal class MrsInt64ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Int64[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsInt64ArrayFactory Factory = new MrsInt64ArrayFactory();

        /// <summary>
        /// Int64型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, Int64[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // Header first. Example: 300 elements get 113, 0x2C, 0x01 and then 300 encoded Int64
            // values.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each Int64 is encoded by MrsInt64Factory, and its returned size advances offset.
                offset += MrsInt64Factory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からInt64型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public Int64[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count, which also covers codes that are not array headers, yields null with
            // one byte consumed.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new Int64[header_count];
            for (uint i = 0; i < array.Length; i++) {
                array[i] = MrsInt64Factory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // Total bytes consumed for the header and all elements, recomputed after the loop
            // overwrote size.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// UInt64型を含む配列の変換を行う。
    /// </summary>
    internal class MrsUInt64ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<UInt64[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsUInt64ArrayFactory Factory = new MrsUInt64ArrayFactory();

        /// <summary>
        /// UInt64型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, UInt64[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // An empty array throws ArgumentException here, while one element gets the single
            // header byte 0x61.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each UInt64 is encoded by MrsUInt64Factory, and offset follows the size it
                // reports.
                offset += MrsUInt64Factory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からUInt64型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public UInt64[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count yields null with one byte consumed.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new UInt64[header_count];
            for (uint i = 0; i < array.Length; i++) {
                array[i] = MrsUInt64Factory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // size now covers the header and every element instead of only the last one.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Single型を含む配列の変換を行う。
    /// </summary>
    internal class MrsSingleArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Single[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsSingleArrayFactory Factory = new MrsSingleArrayFactory();

        /// <summary>
        /// Single型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, Single[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // The count header precedes the elements, so Deserialize knows how many Single values
            // to read.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each Single goes through MrsSingleFactory, and offset advances by the bytes it
                // reports writing.
                offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からSingle型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public Single[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count, which also covers codes that are not array headers, yields null with
            // one byte consumed.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new Single[header_count];
            for (uint i = 0; i < array.Length; i++) {
                array[i] = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // The header plus all elements make up the consumed size handed back to the caller.
            size = offset - start;
            return array;
        }
    }
}

namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Double型を含む配列の変換を行う。
    /// </summary>
    internal class MrsDoubleArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Double[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsDoubleArrayFactory Factory = new MrsDoubleArrayFactory();

        /// <summary>
        /// Double型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, Double[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // Example: 15 elements still fit the single header byte 0x6F, while 16 need the
            // two-byte form.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each Double is encoded by MrsDoubleFactory, and the returned size moves offset
                // to the next slot.
                offset += MrsDoubleFactory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からDouble型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public Double[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count yields null with size 1.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new Double[header_count];
            for (uint i = 0; i < array.Length; i++) {
                array[i] = MrsDoubleFactory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // Recomputed from start so the caller advances past the whole array.
            size = offset - start;
            return array;
        }
    }
}
namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// string型を含む配列の変換を行う。
    /// </summary>
    internal class MrsStringArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<String[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsStringArrayFactory Factory = new MrsStringArrayFactory();

        /// <summary>
        /// string型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, String[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // The header records only how many strings follow. Each string carries whatever length
            // information MrsStringFactory writes for it.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Strings vary in encoded size, so offset can only be advanced by the size each
                // call returns.
                offset += MrsStringFactory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からstring型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public String[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count, which also covers codes that are not array headers, yields null with
            // one byte consumed.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new String[header_count];
            for (uint i = 0; i < array.Length; i++) {
                // Each string is decoded at the running offset, and its size locates the next one.
                array[i] = MrsStringFactory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // Total consumed is the header plus every encoded string, recomputed because size held
            // only the last string's size.
            size = offset - start;
            return array;
        }
    }
}
namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// System.DateTime型を含む配列の変換を行う。
    /// </summary>
    internal class MrsDateTimeArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<System.DateTime[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsDateTimeArrayFactory Factory = new MrsDateTimeArrayFactory();

        /// <summary>
        /// System.DateTime型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, System.DateTime[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // The header is written first, and an empty DateTime array throws ArgumentException
            // here.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each DateTime is encoded by MrsDateTimeFactory, and offset follows the size it
                // returns.
                offset += MrsDateTimeFactory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からSystem.DateTime型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public System.DateTime[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count yields null with one byte consumed.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new System.DateTime[header_count];
            for (uint i = 0; i < array.Length; i++) {
                // Elements are decoded in order, each at the offset where the previous one ended.
                array[i] = MrsDateTimeFactory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // The consumed size spans the header and all elements.
            size = offset - start;
            return array;
        }
    }
}
namespace MrsFoundationLibrary.Serialize {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// System.DateTimeOffset型を含む配列の変換を行う。
    /// </summary>
    internal class MrsDateTimeOffsetArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<System.DateTimeOffset[]> {
        /// <summary>
        /// Shared instance used by callers. The class has no instance fields.
        /// </summary>
        public static readonly MrsDateTimeOffsetArrayFactory Factory = new MrsDateTimeOffsetArrayFactory();

        /// <summary>
        /// System.DateTimeOffset型配列をbyte型配列へ変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">書き込みを行うbyte列</param>
        /// <param name="value">書き込みを行う値</param>
        /// <returns>書き込んだバイト数</returns>
        public Int32 Serialize(IMrsTypeProvider provider, ref Byte[] buffer, Int32 offset, System.DateTimeOffset[] value) {
            if (value == null) {
                // MrsNullFactory.Factoryを使用してnull
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, MrsFoundationLibrary.Serialize.Null.Self);
            }

            var start = offset;
            // Header first. For example, 2 elements get the single header byte 0x62, followed by
            // two encoded DateTimeOffset values.
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (uint i = 0; i < value.Length; i++) {
                // Each DateTimeOffset is written by MrsDateTimeOffsetFactory, and offset advances
                // by its returned size.
                offset += MrsDateTimeOffsetFactory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }

            return offset - start;
        }

        /// <summary>
        /// byte列からSystem.DateTimeOffset型配列を変換する。
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="buffer">変換するbyte列</param>
        /// <param name="offset"></param>
        /// <param name="size">変換したバイト数</param>
        /// <returns>変換結果</returns>
        public System.DateTimeOffset[] Deserialize(IMrsTypeProvider provider, Byte[] buffer, Int32 offset, out Int32 size) {
            if (Null.IsNullType(buffer, offset) == true) {
                size = 1;
                return null;
            }

            var start = offset;
            // header = 独自byte配列ヘッダ情報の列挙
            uint header_count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A zero count, which also covers codes that are not array headers, yields null with
            // one byte consumed.
            if (header_count == 0) {
                size = 1;
                return null;
            }

            offset += size;
            var array = new System.DateTimeOffset[header_count];
            for (uint i = 0; i < array.Length; i++) {
                // size serves as scratch for each element's length during the loop.
                array[i] = MrsDateTimeOffsetFactory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // Recomputed from start so the caller advances past the header and every element, not
            // just the last one.
            size = offset - start;
            return array;
        }
    }
}

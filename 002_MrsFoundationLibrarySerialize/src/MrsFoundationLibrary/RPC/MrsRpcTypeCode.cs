using System;
using System.Collections.Generic;
using UnityEngine;

namespace MrsFoundationLibrary.RPC
{
    /// <summary>
    /// Single-byte tags that open each serialized value. Readers dispatch on these, so existing
    /// values must not change.
    /// </summary>
    public class MrsRpcTypeCode
    {
        // Static interface

        /// <summary>
        /// Invalid
        /// </summary>
        public const byte Invalid = 0x00;

        /// <summary>
        /// Null
        /// </summary>
        public const byte Null = 0x01;
        
        /// <summary>
        /// Empty
        /// </summary>
        public const byte Empty = 0x02;
        
        /// <summary>
        /// Boolean
        /// </summary>
        public const byte Boolean = 0x03;

        /// <summary>
        /// Int8(signed, 8bit)
        /// </summary>
        public const byte Int8 = 0x04;
        
        /// <summary>
        /// UInt8(unsigned, 8bit)
        /// </summary>
        public const byte UInt8 = 0x05;

        /// <summary>
        /// Char
        /// </summary>
        public const byte Char = 0x06;
        
        /// <summary>
        /// Int16(signed, 16bit)
        /// </summary>
        public const byte Int16 = 0x07;

        /// <summary>
        /// UInt16(unsigned, 16bit)
        /// </summary>
        public const byte UInt16 = 0x08;
        
        /// <summary>
        /// Int32(signed, 32bit)
        /// </summary>
        public const byte Int32 = 0x09;

        /// <summary>
        /// UInt32(unsigned, 32bit)
        /// </summary>
        public const byte UInt32 = 0x0A;

        /// <summary>
        /// Int64(signed, 64bit)
        /// </summary>
        public const byte Int64 = 0x0B;

        /// <summary>
        /// UInt64(unsigned, 64bit)
        /// </summary>
        public const byte UInt64 = 0x0C;

        /// <summary>
        /// Single(signed, 32bit)
        /// </summary>
        public const byte Single = 0x0D;
        
        /// <summary>
        /// Double(signed, 64bit)
        /// </summary>
        public const byte Double = 0x0E;

        /// <summary>
        /// Enum
        /// </summary>
        public const byte Enum = 0x0F;
        
        /// <summary>
        /// Object(Unknown)
        /// </summary>
        public const byte Object = 0x10;
        
        /// <summary>
        /// String8(with length - 8bit)
        /// </summary>
        public const byte String8 = 0x11;

        /// <summary>
        /// String16(with length - 16bit)
        /// </summary>
        public const byte String16 = 0x12;
        
        /// <summary>
        /// String32(with length - 32bit)
        /// </summary>
        public const byte String32 = 0x13;

        /// <summary>
        /// DateTime
        /// </summary>
        public const byte DateTime = 0x14;

        /// <summary>
        /// DateTimeOffset
        /// </summary>
        public const byte DateTimeOffset = 0x15;

        /// <summary>
        /// Vector2
        /// </summary>
        public const byte Vector2 = 0x16;

        /// <summary>
        /// Vector3
        /// </summary>
        public const byte Vector3 = 0x17;

        /// <summary>
        /// Vector4
        /// </summary>
        public const byte Vector4 = 0x18;

        /// <summary>
        /// Quaternion
        /// </summary>
        public const byte Quaternion = 0x19;

        /// <summary>
        /// NormerelPlayer
        /// </summary>
        public const byte NormerelPlayer = 0x1A;

        /// <summary>
        /// IList (real type is System.Object)
        /// </summary>
        public const byte IList = 0x1B;

        /// <summary>
        /// IDictionary (real type is System.Object)
        /// </summary>
        public const byte IDictionary = 0x1C;

        /// <summary>
        /// ICollection (real type is System.Object)
        /// </summary>
        public const byte ICollection = 0x1D;

        //
        // 汎用
        //

        /// <summary>
        /// Boolean(value is true)
        /// </summary>
        public const byte Boolean_True = 0x40;

        /// <summary>
        /// Boolean(value is false)
        /// </summary>
        public const byte Boolean_False = 0x41;

        /// <summary>
        /// sbyte(value is 0)
        /// </summary>
        public const byte SByte_Zero = 0x42;

        /// <summary>
        /// byte(value is 0)
        /// </summary>
        public const byte Byte_Zero = 0x43;

        /// <summary>
        /// char(value is '\0')
        /// </summary>
        public const byte Char_Zero = 0x44;
        
        /// <summary>
        /// Int16(value is 0)
        /// </summary>
        public const byte Short_Zero = 0x45;

        /// <summary>
        /// UInt16(value is 0)
        /// </summary>
        public const byte UShort_Zero = 0x46;

        /// <summary>
        /// Int32(value is 0)
        /// </summary>
        public const byte Int32_Zero = 0x47;
        
        /// <summary>
        /// UInt32(value is 0)
        /// </summary>
        public const byte UInt32_Zero = 0x48;

        /// <summary>
        /// Int64(value is 0)
        /// </summary>
        public const byte Int64_Zero = 0x49;

        /// <summary>
        /// UInt64(value is 0)
        /// </summary>
        public const byte UInt64_Zero = 0x4A;

        /// <summary>
        /// Single(value is 0F)
        /// </summary>
        public const byte Single_Zero = 0x4B;

        /// <summary>
        /// double(value is 0.0)
        /// </summary>
        public const byte Double_Zero = 0x4C;

        /// <summary>
        /// String.Empty(value is string.Empty)
        /// </summary>
        public const byte String_Empty = 0x4D;

        //
        // コード長削減版
        //

        /// <summary>
        /// Array with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte ArrayLen4 = 0x60;

        /// <summary>
        /// Array with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte ArrayLen4_Max = 0x6F;

        /// <summary>
        /// Array with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte ArrayLen8 = 0x70;

        /// <summary>
        /// Array with length(with length - fixed array length(UInt16))
        /// </summary>
        public const byte ArrayLen16 = 0x71;

        /// <summary>
        /// Array with length(with length - fixed array length(UInt32))
        /// </summary>
        public const byte ArrayLen32 = 0x72;

        //
        // バイナリ汎用型
        //

        /// <summary>
        /// Binary Array with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte BinArrayLen8 = 0x73;

        /// <summary>
        /// Binary Array with length(with length - fixed array length(UInt16))
        /// </summary>
        public const byte BinArrayLen16 = 0x74;

        /// <summary>
        /// Binary Array with length(with length - fixed array length(UInt32))
        /// </summary>
        public const byte BinArrayLen32 = 0x75;

        // バイナリ汎用型(Stream)

        /// <summary>
        /// Stream Binary Array with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte SBinArrayLen8 = 0x76;

        /// <summary>
        /// Stream Binary Array with length(with length - fixed array length(UInt16))
        /// </summary>
        public const byte SBinArrayLen16 = 0x77;

        /// <summary>
        /// Stream Binary Array with length(with length - fixed array length(UInt32))
        /// </summary>
        public const byte SBinArrayLen32 = 0x78;

        //
        // 文字列無し部分型マップ
        //

        /// <summary>
        /// Array with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte ObjArrayLen8 = 0x79;

        /// <summary>
        /// Array with length(with length - fixed array length(UInt16))
        /// </summary>
        public const byte ObjArrayLen16 = 0x7A;

        /// <summary>
        /// Array with length(with length - fixed array length(UInt32))
        /// </summary>
        public const byte ObjArrayLen32 = 0x7B;

        //
        // コード長削減版(文字列無し部分型マップ)
        //

        /// <summary>
        /// Array with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte ObjArrayLen4 = 0x80;

        /// <summary>
        /// Array with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte ObjArrayLen4_Max = 0x8F;

        //
        // 文字列有り型マップ
        //

        /// <summary>
        /// Map with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte MapLen4 = 0x90;

        /// <summary>
        /// Map with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte MapLen4_Max = 0x9F;

        /// <summary>
        /// Map with length(with length - fixed array length(UInt8))
        /// </summary>
        public const byte MapLen8 = 0xA0;

        /// <summary>
        /// Map with length(with length - fixed array length(UInt16))
        /// </summary>
        public const byte MapLen16 = 0xA1;

        /// <summary>
        /// Map with length(with length - fixed array length(UInt32))
        /// </summary>
        public const byte MapLen32 = 0xA2;

        //
        // 汎用フラグ型
        //

        /// <summary>
        /// Int32(signed, 8bit)
        /// </summary>
        public const byte Int16_Len8_S = 0xB0;

        /// <summary>
        /// Int32(signed, 8bit)
        /// </summary>
        public const byte Int16_Len8_U = 0xB1;

        /// <summary>
        /// Int32(signed, 16bit)
        /// </summary>
        public const byte Int16_Len16 = 0xB2;

        //
        // 0xFF - 不明なタイプ
        //

        /// <summary>
        /// 不明な
        /// </summary>
        public const byte Unknown = 0xFF;

        //
        // Static Definition

        private static Dictionary<Type, byte> s_FromType;

        /// <summary>
        /// This table is a separate case numbering from 1 to 19 and does not match the byte tags
        /// above. For example, int maps to 7 here, while the Int32 tag is 0x09.
        /// </summary>
        static MrsRpcTypeCode()
        {
            s_FromType = new Dictionary<Type, byte>();
            SetType<bool>(1);
            SetType<sbyte>(2);
            SetType<byte>(3);
            SetType<char>(4);
            SetType<short>(5);
            SetType<ushort>(6);
            SetType<int>(7);
            SetType<uint>(8);
            SetType<long>(9);
            SetType<ulong>(10);
            SetType<float>(11);
            SetType<double>(12);
            SetType<string>(13);
            SetType<DateTime>(14);
            SetType<DateTimeOffset>(15);
            SetType<Vector2>(16);
            SetType<Vector3>(17);
            SetType<Vector4>(18);
            SetType<Quaternion>(19);
        }

        /// <summary>
        /// Dictionary.Add throws if the same type is registered twice.
        /// </summary>
        private static void SetType<T>(byte value)
        {
            s_FromType.Add(typeof(T), value);
        }

        /// <summary>
        /// Returns 0 for any type not in the table, so 0 means "no case". A nullable or enum type
        /// also gives 0.
        /// </summary>
        public static byte TypeToCaseValue(Type type)
        {
            byte value = 0;

            if (!s_FromType.TryGetValue(type, out value))
            {
                return 0;
            }

            return value;
        }
    }
}

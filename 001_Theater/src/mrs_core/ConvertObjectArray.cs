/*
 * Converts values to a tagged binary stream on a SpanBuffer and back. ObjectToBuffer writes a
 * one-byte ObjSimpleExchangeType tag and then the payload. Typed arrays, object arrays and maps
 * carry an Int32 element count, strings carry a UInt16 UTF-8 byte length, and containers recurse
 * per element. BufferToObject reads the tag and mirrors the same order, so any change to one side
 * must be matched on the other. Clone uses this round trip, through a pooled BufferManager array,
 * as a deep copy; ArrayCompare and ResolveType are helpers for comparing byte prefixes and for
 * finding types by name.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using mrs;

namespace mrs_core
{
    /// <summary>
    /// Holds only static members and no state, so each call depends only on its arguments and the
    /// buffer's current position.
    /// </summary>
    class ConvertObjectArray
    {
        /// <summary>
        /// Writes the element count and then each element with its own tag. It writes no Array tag
        /// itself, so ObjectToBuffer adds that tag when an object[] is nested, while a top-level
        /// call pairs with BufferToObjectArray. A null args array throws when Length is read.
        /// </summary>
        internal static void ObjectArrayToBuffer(ref SpanBuffer buffer, object[] args)
        {
            buffer.WriteInt32(args.Length);
            for ( int i = 0; i < args.Length; i++ )
            {
                ObjectToBuffer(ref buffer, args[i]);
            }
        }
        internal static void ObjectToBuffer(ref SpanBuffer buffer, object args)
        {
            // Null is encoded as a lone tag with no payload, so null elements, keys and values
            // survive the round trip.
            if (args == null)
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Null);
                return;
            }

            var type = args.GetType();
            // Matches only a closed Dictionary<TKey,TValue> itself; a class derived from it is not
            // a generic type and falls through to the unsupported-type throw.
            if ( type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Dictionary<,>).GetGenericTypeDefinition()) )
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.IDictionary);
                // The type's ToString text, the closed generic name with its argument types, is
                // stored so the reader can recreate a dictionary with the same key and value
                // types.
                var dictionaryTypeByte = System.Text.Encoding.UTF8.GetBytes(type.ToString());
                if (dictionaryTypeByte == null || dictionaryTypeByte.Length == 0)
                {
                    // A zero length ends the entry with no count, and BufferToObject turns it back
                    // into null.
                    buffer.WriteUInt16(0);
                    return;
                }
                buffer.WriteUInt16((ushort)dictionaryTypeByte.Length);
                buffer.Write(dictionaryTypeByte);
                var table = (IDictionary)args;
                buffer.WriteInt32(table.Count);
                if (table.Count > 0)
                {
                    // All keys are written first, then all values. Keys and Values of one
                    // dictionary enumerate in the same order, which is how the reader pairs them
                    // by index.
                    foreach ( object obj in table.Keys )
                    {
                        ObjectToBuffer(ref buffer, obj);
                    }
                    foreach (object obj in table.Values)
                    {
                        ObjectToBuffer(ref buffer, obj);
                    }
                }
            }
            else if ( type == typeof(sbyte) )
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.SByte);
                buffer.WriteInt8((sbyte)args);
            }
            else if (type == typeof(byte))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Byte);
                buffer.WriteUInt8((byte)args);
            }
            else if (type == typeof(bool))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Boolean);
                // Booleans take one byte, 1 or 0.
                buffer.WriteUInt8((bool)args ? (byte)1 : (byte)0);
            }
            else if (type == typeof(short))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Int16);
                buffer.WriteInt16((short)args);
            }
            else if (type == typeof(ushort))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.UInt16);
                buffer.WriteUInt16((ushort)args);
            }
            else if (type == typeof(int))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Int32);
                buffer.WriteInt32((int)args);
            }
            else if (type == typeof(uint))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.UInt32);
                buffer.WriteUInt32((uint)args);
            }
            else if (type == typeof(long))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Int64);
                buffer.WriteInt64((long)args);
            }
            else if (type == typeof(ulong))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.UInt64);
                buffer.WriteUInt64((ulong)args);
            }
            else if (type == typeof(float))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Single);
                buffer.WriteFloat((float)args);
            }
            else if (type == typeof(double))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Double);
                buffer.WriteDouble((double)args);
            }
            else if (type == typeof(string))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.String);
                // The length is in UTF-8 bytes, not characters, so a string of two three-byte
                // characters records 6.
                var str = System.Text.Encoding.UTF8.GetBytes(args as string);
                if ( str == null )
                {
                    buffer.WriteUInt16(0);
                    return;
                }
                buffer.WriteUInt16((ushort)str.Length);
                // An empty string writes only the zero length, which the reader maps back to an
                // empty string.
                if ( str.Length > 0 )
                {
                    buffer.Write(str);
                }
            }
            else if (type == typeof(Hashtable))
            {
                // Unlike the Dictionary case, no type name is written; the reader always rebuilds
                // a plain Hashtable.
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Hashtable);
                var table = (Hashtable)args;
                // The keys-then-values layout is the same as for Dictionary.
                buffer.WriteInt32(table.Count);
                if (table.Count > 0)
                {
                    foreach (object obj in table.Keys)
                    {
                        ObjectToBuffer(ref buffer, obj);
                    }
                    foreach (object obj in table.Values)
                    {
                        ObjectToBuffer(ref buffer, obj);
                    }
                }
            }
            else if (type == typeof(object[]))
            {
                // Only an exact object[] matches here. The nested array follows the Array tag with
                // its own count, and each element is tagged recursively.
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Array);
                ObjectArrayToBuffer(ref buffer, (object[])args);
            }
            else if (type == typeof(bool[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.BooleanArray);
                bool[] arrayCasted = (bool[])args;
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    // Each flag takes one byte.
                    buffer.WriteUInt8((byte)(arrayCasted[i] ? 1 : 0));
                }
            }
            else if (type == typeof(sbyte[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.SByteArray);
                sbyte[] arrayCasted = (sbyte[])args;
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteInt8(arrayCasted[i]);
                }
            }
            else if (type == typeof(short[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Int16Array);
                short[] arrayCasted = (short[])args;
                // Here and in the other typed arrays, an empty array writes just the zero count,
                // which is the same bytes the loop would produce, so the reader needs no special
                // case.
                if (arrayCasted == null || arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteInt16(arrayCasted[i]);
                }
            }
            else if (type == typeof(int[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Int32Array);
                int[] arrayCasted = (int[])args;
                if (arrayCasted == null || arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteInt32(arrayCasted[i]);
                }
            }
            else if (type == typeof(long[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Int64Array);
                long[] arrayCasted = (long[])args;
                if (arrayCasted == null || arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteInt64(arrayCasted[i]);
                }
            }
            else if (type == typeof(byte[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.ByteArray);
                byte[] arrayCasted = (byte[])args;
                buffer.WriteInt32(arrayCasted.Length);
                // The bytes go out as one block after the Int32 length.
                buffer.Write(arrayCasted);
            }
            else if (type == typeof(ushort[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.UInt16Array);
                ushort[] arrayCasted = (ushort[])args;
                if (arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteUInt16(arrayCasted[i]);
                }
            }
            else if (type == typeof(uint[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.UInt32Array);
                uint[] arrayCasted = (uint[])args;
                if (arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteUInt32(arrayCasted[i]);
                }
            }
            else if (type == typeof(ulong[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.UInt64Array);
                ulong[] arrayCasted = (ulong[])args;
                if (arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteUInt64(arrayCasted[i]);
                }
            }
            else if (type == typeof(float[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.SingleArray);
                float[] arrayCasted = (float[])args;
                if (arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteFloat(arrayCasted[i]);
                }
            }
            else if (type == typeof(double[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.DoubleArray);
                double[] arrayCasted = (double[])args;
                if (arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    buffer.WriteDouble(arrayCasted[i]);
                }
            }
            else if (type == typeof(string[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.StringArray);
                string[] arrayCasted = (string[])args;
                if (arrayCasted == null || arrayCasted.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(arrayCasted.Length);
                for (int i = 0; i < arrayCasted.Length; i++)
                {
                    // Null elements are written as empty strings, so they read back as empty
                    // strings rather than null.
                    var str = System.Text.Encoding.UTF8.GetBytes(arrayCasted[i] ?? "");
                    // Each element carries its own UInt16 byte length followed by its bytes.
                    buffer.WriteUInt16((ushort)str.Length);
                    if (str.Length > 0)
                    {
                        buffer.Write(str);
                    }
                }
            }
            else if (type == typeof(UnityEngine.Vector2))
            {
                // Components are written as floats in x, y, z, w order, the same order the
                // reader's object initializers assign them.
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Vector2);
                var byp = (UnityEngine.Vector2)args;
                buffer.WriteFloat(byp.x);
                buffer.WriteFloat(byp.y);
            }
            else if (type == typeof(UnityEngine.Vector3))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Vector3);
                var byp = (UnityEngine.Vector3)args;
                buffer.WriteFloat(byp.x);
                buffer.WriteFloat(byp.y);
                buffer.WriteFloat(byp.z);
            }
            else if (type == typeof(UnityEngine.Vector4))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Vector4);
                var byp = (UnityEngine.Vector4)args;
                buffer.WriteFloat(byp.x);
                buffer.WriteFloat(byp.y);
                buffer.WriteFloat(byp.z);
                buffer.WriteFloat(byp.w);
            }
            else if (type == typeof(UnityEngine.Quaternion))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Quaternion);
                var byp = (UnityEngine.Quaternion)args;
                buffer.WriteFloat(byp.x);
                buffer.WriteFloat(byp.y);
                buffer.WriteFloat(byp.z);
                buffer.WriteFloat(byp.w);
            }
            else if (type == typeof(UnityEngine.Vector2[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Vector2Array);
                UnityEngine.Vector2[] byp = (UnityEngine.Vector2[])args;
                if (byp == null || byp.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(byp.Length);
                for ( int i = 0; i < byp.Length; i++ )
                {
                    buffer.WriteFloat(byp[i].x);
                    buffer.WriteFloat(byp[i].y);
                }
            }
            else if (type == typeof(UnityEngine.Vector3[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Vector3Array);
                var byp = (UnityEngine.Vector3[])args;
                if (byp == null || byp.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(byp.Length);
                for (int i = 0; i < byp.Length; i++)
                {
                    buffer.WriteFloat(byp[i].x);
                    buffer.WriteFloat(byp[i].y);
                    buffer.WriteFloat(byp[i].z);
                }
            }
            else if (type == typeof(UnityEngine.Vector4[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.Vector4Array);
                var byp = (UnityEngine.Vector4[])args;
                if (byp == null || byp.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(byp.Length);
                for (int i = 0; i < byp.Length; i++)
                {
                    buffer.WriteFloat(byp[i].x);
                    buffer.WriteFloat(byp[i].y);
                    buffer.WriteFloat(byp[i].z);
                    buffer.WriteFloat(byp[i].w);
                }
            }
            else if (type == typeof(UnityEngine.Quaternion[]))
            {
                buffer.WriteUInt8((byte)ObjSimpleExchangeType.QuaternionArray);
                var byp = (UnityEngine.Quaternion[])args;
                if (byp == null || byp.Length == 0)
                {
                    buffer.WriteInt32(0);
                    return;
                }
                buffer.WriteInt32(byp.Length);
                for (int i = 0; i < byp.Length; i++)
                {
                    buffer.WriteFloat(byp[i].x);
                    buffer.WriteFloat(byp[i].y);
                    buffer.WriteFloat(byp[i].z);
                    buffer.WriteFloat(byp[i].w);
                }
            }
            else
            {
                // Any type not matched exactly above lands here, including enums, char, decimal,
                // List<T> and derived classes. When this is reached from inside a container, that
                // container's tag and count are already in the buffer.
                throw new ArgumentOutOfRangeException("This type is not supported. " + type);
            }
        }
        /// <summary>
        /// Reads the Int32 count written by ObjectArrayToBuffer and decodes that many tagged
        /// values. A negative count makes the array allocation throw. recycleMemory is passed down
        /// and is only used for byte arrays.
        /// </summary>
        internal static object[] BufferToObjectArray(ref SpanBuffer buffer, MrsRecycleMemory recycleMemory)
        {
            var length = buffer.ReadInt32();
            object[] objs = new object[length];
            for (int i = 0; i < length; i++)
            {
                objs[i] = BufferToObject(ref buffer, recycleMemory);
            }
            return objs;
        }
        internal static object BufferToObject(ref SpanBuffer buffer, MrsRecycleMemory recycleMemory)
        {
            // Every value starts with its tag byte, so this switch must cover each tag the writer
            // emits.
            var code = buffer.ReadUInt8();
            switch (code)
            {
                case (byte)ObjSimpleExchangeType.Null:
                    return null;
                case (byte)ObjSimpleExchangeType.IDictionary:
                    {
                        var keyTypeByteLen = buffer.ReadUInt16();
                        // Zero matches the writer's empty-type-name case.
                        if (keyTypeByteLen == 0)
                        {
                            return null;
                        } 

                        var keyTypeByteArray = new byte[keyTypeByteLen];
                        buffer.Read(keyTypeByteArray, keyTypeByteLen);
                        // The stored name has no assembly qualifier, so ResolveType is called for
                        // each name in it, including the generic arguments, and searches the
                        // loaded assemblies.
                        var dictionaryType = Type.GetType(System.Text.Encoding.UTF8.GetString(keyTypeByteArray), null, ResolveType);
                        // Only a resolved closed Dictionary<,> may be instantiated; any other
                        // named type is refused.
                        if (dictionaryType != null && (!dictionaryType.IsGenericType || dictionaryType.GetGenericTypeDefinition() != typeof(Dictionary<,>)))
                        {
                            throw new ArgumentOutOfRangeException("This type is not supported. " + dictionaryType);
                        }
                        var table = (IDictionary)System.Activator.CreateInstance(dictionaryType);
                        // The count follows the type name, matching the writer's order; zero or a
                        // negative value leaves the new dictionary empty.
                        var count = buffer.ReadInt32();
                        if ( count > 0)
                        {
                            // All keys are decoded before any values because ObjectToBuffer wrote
                            // them in that order; the pairs are then matched by index.
                            object[] keys = new object[count];
                            for ( uint i = 0; i< count; i++ )
                            {
                                keys[i] = BufferToObject(ref buffer, recycleMemory);
                            }
                            object[] values = new object[count];
                            for (uint i = 0; i < count; i++)
                            {
                                values[i] = BufferToObject(ref buffer, recycleMemory);
                            }
                            for (uint i = 0; i < count; i++)
                            {
                                // IDictionary.Add throws on a duplicate key or on a key or value
                                // of the wrong type for this dictionary.
                                table.Add(keys[i], values[i]);
                            }
                        }
                        return table;
                    }
                case (byte)ObjSimpleExchangeType.SByte:
                    // Each scalar comes back boxed as the same type it was written as, so an int
                    // that is written is read back as an int, not widened.
                    return (sbyte)buffer.ReadInt8();
                case (byte)ObjSimpleExchangeType.Byte:
                    return buffer.ReadUInt8();
                case (byte)ObjSimpleExchangeType.Boolean:
                    // Any nonzero byte reads as true.
                    return buffer.ReadUInt8() != 0;
                case (byte)ObjSimpleExchangeType.Int16:
                    return buffer.ReadInt16();
                case (byte)ObjSimpleExchangeType.UInt16:
                    return buffer.ReadUInt16();
                case (byte)ObjSimpleExchangeType.Int32:
                    return buffer.ReadInt32();
                case (byte)ObjSimpleExchangeType.UInt32:
                    return buffer.ReadUInt32();
                case (byte)ObjSimpleExchangeType.Int64:
                    return buffer.ReadInt64();
                case (byte)ObjSimpleExchangeType.UInt64:
                    return buffer.ReadUInt64();
                case (byte)ObjSimpleExchangeType.Single:
                    return buffer.ReadFloat();
                case (byte)ObjSimpleExchangeType.Double:
                    return buffer.ReadDouble();
                case (byte)ObjSimpleExchangeType.String:
                    {
                        // Because the length is a UInt16, a single string holds at most 65535
                        // UTF-8 bytes.
                        var strLen = buffer.ReadUInt16();
                        if (strLen == 0)
                        {
                            // Length zero gives an empty string; null strings never reach this
                            // case because null has its own tag.
                            return "";
                        }
                        var str = new byte[strLen];
                        buffer.Read(str, (ushort)str.Length);
                        return System.Text.Encoding.UTF8.GetString(str);
                    }
                case (byte)ObjSimpleExchangeType.Hashtable:
                    {
                        // Uses the same keys-then-values layout as the dictionary case, and
                        // Hashtable.Add also throws on a duplicate key.
                        Hashtable table = new Hashtable();
                        var count = buffer.ReadInt32();
                        if (count > 0)
                        {
                            object[] keys = new object[count];
                            for (uint i = 0; i < count; i++)
                            {
                                keys[i] = BufferToObject(ref buffer, recycleMemory);
                            }
                            object[] values = new object[count];
                            for (uint i = 0; i < count; i++)
                            {
                                values[i] = BufferToObject(ref buffer, recycleMemory);
                            }
                            for (uint i = 0; i < count; i++)
                            {
                                table.Add(keys[i], values[i]);
                            }
                        }
                        return table;
                    }
                case (byte)ObjSimpleExchangeType.Array:
                    // Nested object arrays recurse through the same count-then-elements path.
                    return BufferToObjectArray(ref buffer, recycleMemory);
                case (byte)ObjSimpleExchangeType.BooleanArray:
                    {
                        // No zero check is needed: a zero count allocates an empty array and the
                        // loop reads nothing.
                        var temp = new bool[buffer.ReadInt32()];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadUInt8() != 0;
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.SByteArray:
                    {
                        var temp = new sbyte[buffer.ReadInt32()];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = (sbyte)buffer.ReadInt8();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.Int16Array:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new short[0];
                        }
                        var temp = new short[len];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadInt16();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.Int32Array:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new int[0];
                        }
                        var temp = new int[len];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadInt32();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.Int64Array:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new long[0];
                        }
                        var temp = new long[len];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadInt64();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.ByteArray:
                    {
                        // The Int32 length is read once in either branch. When recycleMemory is
                        // supplied the array comes from it, and the number of bytes read is that
                        // array's Length, so it must equal the written length for the following
                        // tags to stay aligned.
                        byte[] temp = recycleMemory == null ? new byte[buffer.ReadInt32()] : recycleMemory.GetByteArray(buffer.ReadInt32());
                        buffer.Read(temp, (uint)temp.Length);
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.UInt16Array:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new ushort[0];
                        }
                        var temp = new ushort[len];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadUInt16();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.UInt32Array:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new uint[0];
                        }
                        var temp = new uint[len];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadUInt32();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.UInt64Array:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new ulong[0];
                        }
                        var temp = new ulong[len];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadUInt64();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.SingleArray:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new float[0];
                        }
                        var temp = new float[len];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadFloat();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.DoubleArray:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new double[0];
                        }
                        var temp = new double[len];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp[i] = buffer.ReadDouble();
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.StringArray:
                    {
                        var len = buffer.ReadInt32();
                        if (len == 0)
                        {
                            return new string[0];
                        }
                        var temp = new string[len];
                        // One scratch array of 65535 bytes fits any UInt16 length and is reused
                        // across elements; each time, only its first strLen bytes are decoded.
                        var readBuffer = new byte[ushort.MaxValue];
                        for (int i = 0; i < temp.Length; i++)
                        {
                            // This is the per-element length; zero gives an empty string without
                            // touching the scratch array.
                            var strLen = buffer.ReadUInt16();
                            if (strLen == 0)
                            {
                                temp[i] = "";
                                continue;
                            }
                            buffer.Read(readBuffer, strLen);
                            temp[i] = System.Text.Encoding.UTF8.GetString(readBuffer, 0, strLen);
                        }
                        return temp;
                    }
                case (byte)ObjSimpleExchangeType.Vector2:
                    // Object initializer assignments run in textual order, so x is read before y,
                    // as written.
                    return new UnityEngine.Vector2()
                    {
                        x = buffer.ReadFloat(),
                        y = buffer.ReadFloat()
                    };
                case (byte)ObjSimpleExchangeType.Vector3:
                    return new UnityEngine.Vector3()
                    {
                        x = buffer.ReadFloat(),
                        y = buffer.ReadFloat(),
                        z = buffer.ReadFloat()
                    };
                case (byte)ObjSimpleExchangeType.Vector4:
                    return new UnityEngine.Vector4()
                    {
                        x = buffer.ReadFloat(),
                        y = buffer.ReadFloat(),
                        z = buffer.ReadFloat(),
                        w = buffer.ReadFloat()
                    };
                case (byte)ObjSimpleExchangeType.Quaternion:
                    return new UnityEngine.Quaternion()
                    {
                        x = buffer.ReadFloat(),
                        y = buffer.ReadFloat(),
                        z = buffer.ReadFloat(),
                        w = buffer.ReadFloat()
                    };
                case (byte)ObjSimpleExchangeType.Vector2Array:
                    {
                        var arr = new UnityEngine.Vector2[buffer.ReadInt32()];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            // arr[i] is an array element, so its fields are set in place rather
                            // than on a copy.
                            arr[i].x = buffer.ReadFloat();
                            arr[i].y = buffer.ReadFloat();
                        }
                        return arr;
                    }
                case (byte)ObjSimpleExchangeType.Vector3Array:
                    {
                        var arr = new UnityEngine.Vector3[buffer.ReadInt32()];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i].x = buffer.ReadFloat();
                            arr[i].y = buffer.ReadFloat();
                            arr[i].z = buffer.ReadFloat();
                        }
                        return arr;
                    }
                case (byte)ObjSimpleExchangeType.Vector4Array:
                    {
                        var arr = new UnityEngine.Vector4[buffer.ReadInt32()];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i].x = buffer.ReadFloat();
                            arr[i].y = buffer.ReadFloat();
                            arr[i].z = buffer.ReadFloat();
                            arr[i].w = buffer.ReadFloat();
                        }
                        return arr;
                    }
                case (byte)ObjSimpleExchangeType.QuaternionArray:
                    {
                        var arr = new UnityEngine.Quaternion[buffer.ReadInt32()];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i].x = buffer.ReadFloat();
                            arr[i].y = buffer.ReadFloat();
                            arr[i].z = buffer.ReadFloat();
                            arr[i].w = buffer.ReadFloat();
                        }
                        return arr;
                    }
                default:
                    // An unknown tag leaves the buffer just past that byte, and the rest of the
                    // stream cannot be parsed.
                    throw new ArgumentOutOfRangeException("This type is not supported. " + code);
            }
        }
        /// <summary>
        /// Compares the first cmpRange bytes of two arrays. The arrays must have the same length
        /// and be at least cmpRange long, or the result is false. Example with cmpRange 20: two
        /// Int64 reads cover bytes 0 to 15, then four single-byte compares cover bytes 16 to 19. A
        /// zero or negative range runs neither loop and returns true when the lengths match.
        /// </summary>
        internal static unsafe bool ArrayCompare(byte[] array1, byte[] array2, int cmpRange)
        {
            if (array1.Length != array2.Length) return false; 
            if (array1.Length < cmpRange || array2.Length < cmpRange) return false; 
            // fixed pins both arrays so the pointers stay valid while the garbage collector runs.
            fixed (byte* fp1 = array1, fp2 = array2)
            {
                // 64bit分比較
                var len1 = cmpRange / 8;
                var ip1 = (Int64*)fp1;
                var ip2 = (Int64*)fp2;
                for (var i = 0; i < len1; ++i)
                {
                    if (*ip1 != *ip2)
                    {
                        return false;
                    }
                    ++ip1;
                    ++ip2;
                }
                // 端数が1byteずつ比較
                var rest = cmpRange % 8;
                // The byte pointers restart right after the last full 8-byte block.
                var bp1 = fp1 + (len1 * 8);
                var bp2 = fp2 + (len1 * 8);
                for (var i = 0; i < rest; ++i)
                {
                    if (*bp1 != *bp2)
                    {
                        return false;
                    }
                    ++bp1;
                    ++bp2;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolver handed to Type.GetType. When an assembly is named it looks only there;
        /// otherwise it tries Type.GetType and then every assembly loaded in the current AppDomain,
        /// returning the first match or null.
        /// </summary>
        private static Type ResolveType(Assembly assembly, string name, bool ignoreCase)
        {
            if (assembly != null) return assembly.GetType(name, false, ignoreCase);
            var type = Type.GetType(name, false, ignoreCase);
            if (type != null) return type;
            // Loaded assemblies are searched in the order GetAssemblies returns them, so the first
            // one with a matching name wins.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(name, false, ignoreCase);
                if (type != null) return type;
            }
            return null;
        }

        /// <summary>
        /// Deep-copies a supported value by writing it to a buffer and decoding it back.
        /// Containers, arrays and strings come back as new instances, and because no recycleMemory
        /// is passed, byte arrays are fresh too. Unsupported types throw from ObjectToBuffer.
        /// </summary>
        internal static object Clone(object original)
        {
            // Starts from a pooled 1024-byte array obtained through BufferManager.New(0).
            var recycleByte = new SpanBuffer(BufferManager.New(0), 0, 0);
            ConvertObjectArray.ObjectToBuffer(ref recycleByte, original);
            var newItem = ConvertObjectArray.BufferToObject(ref recycleByte, null);
            recycleByte.Dispose();
            return newItem;
        }
    }
}

/*
 * Byte-sized type tags for serialized values: one for each scalar, string, array, collection and
 * Unity vector type, plus a null marker.
 */
namespace mrs_core
{
    /// <summary>
    /// Type tags written before each value by ConvertObjectArray.
    /// </summary>
    public enum ObjSimpleExchangeType : byte
    {
        /// <summary>
        /// Members take consecutive values starting from Null = 0, so inserting or reordering one
        /// changes every later tag on the wire.
        /// </summary>
        Null,
        IDictionary,
        SByte,
        Byte,
        Boolean,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Single,
        Double,
        String,
        Hashtable,
        Array,
        BooleanArray,
        SByteArray,
        ByteArray,
        Int16Array,
        UInt16Array,
        Int32Array,
        UInt32Array,
        Int64Array,
        UInt64Array,
        SingleArray,
        DoubleArray,
        StringArray,
        Vector2,
        Vector3,
        Vector4,
        Quaternion,
        Vector2Array,
        Vector3Array,
        Vector4Array,
        QuaternionArray,
    }
}

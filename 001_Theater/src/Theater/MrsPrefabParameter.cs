/*
 * Builds the parameter payload for a networked instantiation. ConvertToHashTable puts position,
 * rotation, the optional data array, the DontDestroyOnLoad flag and the instantiate type under the
 * byte keys from InstantiateCode. ConvertToBinary serializes that table into a Binary through an
 * mrs buffer.
 */
using UnityEngine;
using System.Collections;
using mrs.STREAM;

namespace Theater
{
    /// <summary>
    /// for InstantiateCode
    /// </summary>
    internal static class InstantiateCode
    {
        /// <summary>
        /// Byte keys of the instantiate hashtable; IDList and WaitInstantiateId are not among the
        /// entries ConvertToHashTable writes.
        /// </summary>
        public static byte Position = 0;
        public static byte Rotation = 1;
        public static byte Data = 2;
        public static byte IsDontDestroyOnLoad = 3;
        public static byte IDList = 4;
        public static byte InstantiateType = 5;
        public static byte WaitInstantiateId = 0xFF;
    }

    /// <summary>
    /// class ConvertPrefabParameter
    /// </summary>
    public class ConvertPrefabParameter
    {
        public static Binary ConvertToBinary(InstantiateType type, Vector3 position, Quaternion rotation, object[] data, bool isDontDestroyOnLoad)
        {
            var hashtable = ConvertToHashTable(type, position, rotation, data, isDontDestroyOnLoad);
            // Starts from an empty buffer that ObjectToBuffer fills. The Binary is built from the
            // span's data and length before Dispose, while the buffer is still live.
            var buff = mrs.BufferManager.New(0);
            mrs.SpanBuffer embedded_param = new mrs.SpanBuffer(buff, 0, 0);

            mrs_core.ConvertObjectArray.ObjectToBuffer(ref embedded_param, hashtable);
            var binary = new Binary(embedded_param.GetData().Raw(), embedded_param.GetDataLen());
            embedded_param.Dispose();

            return binary;
        }

        public static Hashtable ConvertToHashTable(InstantiateType type, Vector3 position, Quaternion rotation, object[] data, bool isDontDestroyOnLoad)
        {
            return new Hashtable
            {
                { InstantiateCode.Position, position },
                { InstantiateCode.Rotation, rotation },
                { InstantiateCode.Data, data },
                { InstantiateCode.IsDontDestroyOnLoad, isDontDestroyOnLoad },
                { InstantiateCode.InstantiateType, (byte)type },
            };
        }
    }
}

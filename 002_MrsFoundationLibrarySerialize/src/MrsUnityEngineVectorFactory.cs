/*
 * Serializes Unity's Vector2, Vector3, Vector4 and Quaternion for the binary format. Each value is
 * written as a type header carrying its own type code, followed by its float components in x, y,
 * z, w order, with each float handled by the shared single-precision factory. Deserialize reads
 * the header, throws if its code differs from the expected one, and then reads the floats back in
 * the same order, so the writer and reader must keep the component order in step. Every class
 * keeps one static instance and no other state.
 */
using System;
using UnityEngine;
using MrsFoundationLibrary.RPC;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsUnityEngineVector2Factory : IMrsBinaryFactory<UnityEngine.Vector2>
    {
        /// <summary>
        /// The class has no instance state, so this one shared instance serves every caller.
        /// </summary>
        public static readonly MrsUnityEngineVector2Factory Factory = new MrsUnityEngineVector2Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector2 value)
        {
            // The start of the write is kept so that the method returns the byte count rather than
            // the end position. For example, starting at 10 with an h-byte header and s-byte
            // floats, offset ends at 10 + h + 2s and h + 2s is returned.
            int adjustMent = offset;

            // buffer goes by ref at each step because the callee may replace the array, and each
            // call returns its byte count, which moves offset forward for the next write.
            offset += MrsFactoryHelper.SetTypeHeaderInfo(ref buffer, offset, MrsRpcTypeCode.Vector2);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.x);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.y);

            return offset - adjustMent;
        }

        public Vector2 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            int adjustMent = offset;
            // size first receives only the header's length, is then reused by each float read, and
            // is overwritten at the end with the total consumed.
            uint header = MrsFactoryHelper.GetTypeHeaderInfo(buffer, offset, out size);

            // Rejects data written for another type so the bytes that follow are not misread as
            // floats; the message shows the byte at the start of the header.
            if (header != (uint)MrsRpcTypeCode.Vector2)
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));

            offset += size;

            float x = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float y = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;

            // The total consumed from the original offset, so a caller can step past this value to
            // the next item in the buffer.
            size = offset - adjustMent;

            return new Vector2(x, y);
        }
    }

    /// <summary>
    /// Same layout as Vector2 with a third float z, so it serializes to the header plus three
    /// floats.
    /// </summary>
    internal sealed class MrsUnityEngineVector3Factory : IMrsBinaryFactory<UnityEngine.Vector3>
    {
        public static readonly MrsUnityEngineVector3Factory Factory = new MrsUnityEngineVector3Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector3 value)
        {
            int adjustMent = offset;

            offset += MrsFactoryHelper.SetTypeHeaderInfo(ref buffer, offset, MrsRpcTypeCode.Vector3);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.x);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.y);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.z);

            return offset - adjustMent;
        }

        public Vector3 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            int adjustMent = offset;
            uint header = MrsFactoryHelper.GetTypeHeaderInfo(buffer, offset, out size);

            if (header != (uint)MrsRpcTypeCode.Vector3)
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));

            offset += size;

            float x = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float y = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float z = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;

            size = offset - adjustMent;

            return new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// Same layout with four floats x, y, z, w under the Vector4 type code.
    /// </summary>
    internal sealed class MrsUnityEngineVector4Factory : IMrsBinaryFactory<UnityEngine.Vector4>
    {
        public static readonly MrsUnityEngineVector4Factory Factory = new MrsUnityEngineVector4Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector4 value)
        {
            int adjustMent = offset;

            offset += MrsFactoryHelper.SetTypeHeaderInfo(ref buffer, offset, MrsRpcTypeCode.Vector4);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.x);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.y);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.z);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.w);

            return offset - adjustMent;
        }

        public Vector4 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            int adjustMent = offset;
            uint header = MrsFactoryHelper.GetTypeHeaderInfo(buffer, offset, out size);

            if (header != (uint)MrsRpcTypeCode.Vector4)
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));

            offset += size;

            float x = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float y = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float z = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float w = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;

            size = offset - adjustMent;

            return new Vector4(x, y, z, w);
        }
    }

    /// <summary>
    /// Written like Vector4, as four floats x, y, z, w, but under the Quaternion type code.
    /// </summary>
    internal sealed class MrsUnityEngineQuaternionFactory : IMrsBinaryFactory<UnityEngine.Quaternion>
    {
        public static readonly MrsUnityEngineQuaternionFactory Factory = new MrsUnityEngineQuaternionFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Quaternion value)
        {
            int adjustMent = offset;

            // Components go out in x, y, z, w field order, matching the Quaternion(x, y, z, w)
            // constructor used in Deserialize.
            offset += MrsFactoryHelper.SetTypeHeaderInfo(ref buffer, offset, MrsRpcTypeCode.Quaternion);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.x);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.y);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.z);
            offset += MrsSingleFactory.Factory.Serialize(provider, ref buffer, offset, value.w);

            return offset - adjustMent;
        }

        public Quaternion Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            int adjustMent = offset;
            uint header = MrsFactoryHelper.GetTypeHeaderInfo(buffer, offset, out size);

            // Both this type and Vector4 carry four floats, so this header check is the only thing
            // that tells a Quaternion payload from a Vector4 one.
            if (header != (uint)MrsRpcTypeCode.Quaternion)
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));

            offset += size;

            float x = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float y = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float z = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;
            float w = MrsSingleFactory.Factory.Deserialize(provider, buffer, offset, out size);
            offset += size;

            size = offset - adjustMent;

            // The component order passed to the constructor must mirror the write order in
            // Serialize.
            return new Quaternion(x, y, z, w);
        }
    }
}

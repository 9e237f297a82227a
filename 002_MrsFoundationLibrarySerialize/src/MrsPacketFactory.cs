/*
 * Turns values into bytes and back by asking a type provider for the IMrsBinaryFactory<T> of the
 * value's static type and calling its Serialize or Deserialize. Every packing path first
 * serializes into a buffer from MrsInternalBuffer at offset 0. It then copies the written bytes
 * out to a new array, a MemoryStream, a CryptoStream or a caller's array at an index. Overloads
 * without a provider use DefaultProvider, and most overloads that take one fall back to it when it
 * is null. Initialize can be called before first use so the factories' lookup tables are built up
 * front.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MrsFoundationLibrary.Serialize
{
    public static class MrsPacketFactory
    {
        // Static interface

        /// <summary>
        /// Gets the default provider of factory.
        /// </summary>
        public static readonly IMrsTypeProvider DefaultProvider = MrsTypeFactoryProvider.ProviderInstance;

        public static readonly IMrsCacheMemoryServer CacheServer = MrsCacheMemoryServer.ServerInstance;

        /// <summary>
        /// For the shown classes whose Initialize has no body, the call only makes their static
        /// constructors run now, so their lookup tables exist before the first Pack or Unpack.
        /// </summary>
        public static void Initialize()
        {
            MrsInternalBuffer.Initialize();
            MrsTypeFactoryProvider.Initialize();
            MrsStringFactory.Initialize();
            MrsUnityFactory.InternalUnityFactory.Initialize();
            MrsObjectPortalFactory.InternalObjectFactory.Initialize();
        }

        // Pack - to byte[]

        public static byte[] Pack<T>(T value) => Pack<T>(DefaultProvider, value);

        public static bool Pack<T>(T value, ref MemoryStream buffer) => Pack<T>(DefaultProvider, value, ref buffer);

        public static bool Pack<T>(T value, CryptoStream buffer) => Pack<T>(DefaultProvider, value, buffer);

        public static bool Pack<T>(T value, ref byte[] buffer)
        {
            int writeCount;

            return Pack<T>(DefaultProvider, value, ref buffer, 0, out writeCount);
        }

        public static bool Pack<T>(T value, ref byte[] buffer, int startIndex, out int writeCount)
            => Pack<T>(DefaultProvider, value, ref buffer, startIndex, out writeCount);

        /// <summary>
        /// The params array is packed as one T[] value through the T[] factory, not value by value.
        /// </summary>
        public static byte[] Packs<T>(params T[] values) => Pack<T[]>(DefaultProvider, values);

        /// <summary>
        /// All values travel as a single object[] through the factory for object, which is left to
        /// handle each element's type.
        /// </summary>
        public static byte[] Packs(params object[] values) => Packs(DefaultProvider, values);

        public static bool Packs<T>(ref MemoryStream buffer, params T[] values) => Pack<T[]>(DefaultProvider, values, ref buffer);

        public static bool Packs<T>(ref byte[] buffer, int startIndex, out int writeCount, params T[] values)
            => Pack<T[]>(DefaultProvider, values, ref buffer, startIndex, out writeCount);

        /// <summary>
        /// Returns a fresh array of exactly the written size, or null when nothing was written (see
        /// CloneBuffer). The internal buffer goes in by ref, so the copy is taken from whichever
        /// array the serializer ended with.
        /// </summary>
        public static byte[] Pack<T>(IMrsTypeProvider provider, T value)
        {
            if (provider == null)
                provider = DefaultProvider;

            var provide = provider.GetFactory<T>();
            var buffer = MrsInternalBuffer.GetBuffer();
            var writeSize = provide.Serialize(provider, ref buffer, 0, value);

            return CloneBuffer(buffer, writeSize);
        }

        /// <summary>
        /// When the stream is null, a new stream is created over a fixed array of exactly the
        /// written size (exposable, so Unpack can read it back), and the write then fills it. The method returns true even when nothing was
        /// written.
        /// </summary>
        public static bool Pack<T>(IMrsTypeProvider provider, T value, ref MemoryStream buffer)
        {
            if (provider == null)
                provider = DefaultProvider;

            var provide = provider.GetFactory<T>();
            var byteBuffer = MrsInternalBuffer.GetBuffer();
            var writeSize = provide.Serialize(provider, ref byteBuffer, 0, value);

            if (writeSize > 0)
            {
                if (buffer == null)
                {
                    var newBufferBytes = new byte[writeSize];

                    buffer = new MemoryStream(newBufferBytes, 0, writeSize, true, true);
                }

                buffer.Write(byteBuffer, 0, writeSize);
            }

            return true;
        }

        /// <summary>
        /// Writes nothing and still returns true when the stream is null or the serializer wrote
        /// nothing.
        /// </summary>
        public static bool Pack<T>(IMrsTypeProvider provider, T value, CryptoStream buffer)
        {
            if (provider == null)
                provider = DefaultProvider;

            var provide = provider.GetFactory<T>();
            var byteBuffer = MrsInternalBuffer.GetBuffer();
            var writeSize = provide.Serialize(provider, ref byteBuffer, 0, value);

            if (writeSize > 0 && buffer != null)
            {
                buffer.Write(byteBuffer, 0, writeSize);
                // Completes the cipher transform with its final block right after this value, so
                // the value must be the last data sent through this stream.
                buffer.FlushFinalBlock();
            }

            return true;
        }

        /// <summary>
        /// If the target lacks room for the output after startIndex it is resized, keeping its
        /// contents, to startIndex plus the output size. If the room check below still fails,
        /// writeCount is 0 and the method returns false.
        /// </summary>
        public static bool Pack<T>(IMrsTypeProvider provider, T value, ref byte[] buffer, int startIndex, out int writeCount)
        {
            if (provider == null)
                provider = DefaultProvider;

            var provide = provider.GetFactory<T>();
            var byteBuffer = MrsInternalBuffer.GetBuffer();
            var writeSize = provide.Serialize(provider, ref byteBuffer, 0, value);
            // buffer must not be null, since its Length is read before any check.
            var length = buffer.Length;

            // Example: a 10-byte buffer, startIndex 8 and 5 written bytes leave room for only 2,
            // so the array grows to 13 and bytes 8 to 12 receive the output.
            if (length - startIndex < writeSize)
                Array.Resize(ref buffer, startIndex + writeSize);

            if (buffer.Length - startIndex < writeSize)
            {
                writeCount = 0;
                return false;
            }

            writeCount = writeSize;
            Buffer.BlockCopy(byteBuffer, 0, buffer, startIndex, writeSize);

            return true;
        }

        public static byte[] Packs(IMrsTypeProvider provider, params object[] values)
        {
            if (provider == null)
                provider = DefaultProvider;

            var provide = provider.GetFactory<object>();
            var buffer = MrsInternalBuffer.GetBuffer();
            var writeSize = provide.Serialize(provider, ref buffer, 0, values);

            return CloneBuffer(buffer, writeSize);
        }

        // Unpack - from byte[]

        public static T Unpack<T>(byte[] buffer)
        {
            int readCount;

            return Unpack<T>(DefaultProvider, buffer, out readCount);
        }

        public static T Unpack<T>(byte[] buffer, out int readCount)
            => Unpack<T>(DefaultProvider, buffer, out readCount);

        public static T Unpack<T>(MemoryStream buffer)
        {
            int readCount;

            return Unpack<T>(DefaultProvider, buffer, out readCount);
        }

        public static T Unpack<T>(MemoryStream buffer, out int readCount)
            => Unpack<T>(DefaultProvider, buffer, out readCount);

        /// <summary>
        /// readCount is the number of bytes the factory consumed from index 0, which tells a caller
        /// where the next value starts in the same array.
        /// </summary>
        public static T Unpack<T>(IMrsTypeProvider provider, byte[] buffer, out int readCount)
        {
            if (provider == null)
                provider = DefaultProvider;

            var provide = provider.GetFactory<T>();
            var value = provide.Deserialize(provider, buffer, 0, out readCount);

            return value;
        }

        public static T Unpack<T>(IMrsTypeProvider provider, MemoryStream buffer, out int readCount)
        {
            if (provider == null)
                provider = DefaultProvider;

            var provide = provider.GetFactory<T>();
            // ToArray copies the stream's contents, so reading starts at index 0 of that copy,
            // not at the stream's current position.
            var value = provide.Deserialize(provider, buffer.ToArray(), 0, out readCount);

            return value;
        }

        public static T Unpack<T>(IntPtr obj_ptr, UInt32 obj_len)
            => Unpack<T>(DefaultProvider, obj_ptr, obj_len);

        public static T Unpack<T>(IMrsTypeProvider provider, IntPtr obj_ptr, UInt32 obj_len)
        {
            if (provider == null)
                provider = DefaultProvider;

            return default(T);
        }

        /// <summary>
        /// Unlike the overloads above, provider is used as given with no default. The result is the
        /// byte count written at offset, and the factory gets buffer by ref.
        /// </summary>
        public static int Pack<T>(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value)
        {
            var factory = provider.GetFactory<T>();

            return factory.Serialize(provider, ref buffer, offset, value);
        }

        /// <summary>
        /// Reads from offset rather than 0 and reports the bytes consumed in read_size. provider
        /// must not be null here.
        /// </summary>
        public static T Unpack<T>(IMrsTypeProvider provider, byte[] buffer, int offset, out int read_size)
        {
            var factory = provider.GetFactory<T>();

            return factory.Deserialize(provider, buffer, offset, out read_size);
        }

        // Private Implements

        private static byte[] CloneBuffer(byte[] src, int length)
        {
            // Gives null rather than an empty array when nothing was written, so callers of Pack
            // must handle a null result.
            if (src == null || src.Length == 0 || length == 0)
                return null;

            var buffer = new byte[length];

            Buffer.BlockCopy(src, 0, buffer, 0, length);

            return buffer;
        }

        /// <summary>
        /// True when obj is null. Otherwise true only for Nullable&lt;&gt; types.
        /// </summary>
        public static bool IsNullable<T>(T obj)
        {
            // A Nullable<T> with no value boxes to null and returns here. IsNullable<int?>(null)
            // and IsNullable<int?>(5) are both true, while IsNullable<int>(0) is false.
            if (((object)obj) == null)
                return true;

            var type = typeof(T);

            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }
    }
}

/*
 * Declares the contracts of the binary serializer: per-type factories that write a value into a
 * byte buffer and read it back, a type provider that hands out those factories by Type or generic
 * parameter, and per-type caches mapping values to byte arrays.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    public interface IMrsBinaryFactory { }

    public interface IMrsCacheMemory { }

    public interface IMrsBinaryFactory<T> : IMrsBinaryFactory
    {
        /// <summary>
        /// Returns the number of bytes written; buffer is passed by ref because an implementation
        /// may replace the array.
        /// </summary>
        int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value);
        T Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size);
    }

    public interface IMrsCacheMemoryServer
    {
        IMrsCacheMemory<T> GetServer<T>();
        bool TryGetCache<T>(T value, out byte[] buffer);
        void SetCache<T>(T value, byte[] buffer);
        void RemoveAt<T>(T value);
        void RemoveAll<T>();
    }

    public interface IMrsCacheMemory<T> : IMrsCacheMemory
    {
        bool Empty { get; }
        int Count { get; }

        bool TryGetCache(T value, out byte[] buffer);
        void SetCache(T value, byte[] buffer);
        void RemoveAt(T value);
        void RemoveAll();
    }

    internal interface IMrsFactoryProvider
    {
        IMrsBinaryFactory<T> GetFactory<T>();
    }

    public interface IMrsTypeProvider
    {
        IMrsBinaryFactory GetTypeFactory(Type type);

        IMrsBinaryFactory<T> GetFactory<T>();
    }
}

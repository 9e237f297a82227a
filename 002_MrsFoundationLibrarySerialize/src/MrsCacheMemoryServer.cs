/*
 * Keeps a cache that maps values to byte arrays, with a separate dictionary for each closed type
 * T. The outer singleton holds no data: each of its generic methods forwards to the static
 * instance of the nested InternalCacheMemoryServer<T> for that T. Entries stored under one T are
 * never visible under another.
 */
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsCacheMemoryServer : IMrsCacheMemoryServer
    {
        public static readonly MrsCacheMemoryServer ServerInstance = new MrsCacheMemoryServer();

        public IMrsCacheMemory<T> GetServer<T>()
        {
            return InternalCacheMemoryServer<T>.CacheServer;
        }

        public bool TryGetCache<T>(T value, out byte[] buffer)
        {
            return InternalCacheMemoryServer<T>.CacheServer.TryGetCache(value, out buffer);
        }

        public void SetCache<T>(T value, byte[] buffer)
        {
            InternalCacheMemoryServer<T>.CacheServer.SetCache(value, buffer);
        }

        public void RemoveAt<T>(T value)
        {
            InternalCacheMemoryServer<T>.CacheServer.RemoveAt(value);
        }

        public void RemoveAll<T>()
        {
            InternalCacheMemoryServer<T>.CacheServer.RemoveAll();
        }

        internal class InternalCacheMemoryServer<T> : IMrsCacheMemory, IMrsCacheMemory<T>
        {
            /// <summary>
            /// The runtime creates one static instance per closed T, so each T gets its own
            /// dictionary.
            /// </summary>
            public static readonly InternalCacheMemoryServer<T> CacheServer = new InternalCacheMemoryServer<T>();

            private Dictionary<T, byte[]> InternalCacheMemory = new Dictionary<T, byte[]>();

            public bool Empty => InternalCacheMemory.Count == 0;

            public int Count => InternalCacheMemory.Count;

            public bool TryGetCache(T value, out byte[] buffer)
            {
                // On a miss, TryGetValue has already set buffer to null; the assignment below sets
                // it again.
                if (InternalCacheMemory.TryGetValue(value, out buffer))
                {
                    return true;
                }

                buffer = null;
                return false;
            }

            public void SetCache(T value, byte[] buffer)
            {
                // Dictionary.Add throws if the value is already a key, so a second SetCache for an
                // equal value fails instead of overwriting the stored buffer.
                InternalCacheMemory.Add(value, buffer);
            }

            public void RemoveAt(T value)
            {
                // Removing a value that is not cached does nothing.
                InternalCacheMemory.Remove(value);
            }

            public void RemoveAll()
            {
                InternalCacheMemory.Clear();
            }
        }
    }
}

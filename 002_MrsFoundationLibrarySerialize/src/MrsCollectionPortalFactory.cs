/*
 * Builds serializer factories by reflection for HashSet<>, Queue<> and Stack<>, and for arrays
 * whose elements are one of those. Each built factory is cached in a static dictionary keyed by
 * the full Type. GetFactory<T> is the only method that fills the cache, and GetTypeFactory only
 * reads it. A type therefore resolves through GetTypeFactory only after GetFactory has been called
 * for it. Types that match no case yield null and are never cached.
 */
using System;
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsCollectionPortalFactory : IMrsTypeProvider
    {
        public static readonly MrsCollectionPortalFactory Factory = new MrsCollectionPortalFactory();

        /// <summary>
        /// Every access to the shared dictionary is made while holding a lock on it.
        /// </summary>
        private static readonly Dictionary<Type, IMrsBinaryFactory> Factories =
            new Dictionary<Type, IMrsBinaryFactory>();

        /// <summary>
        /// Returns null for any type that GetFactory&lt;T&gt; has not stored yet.
        /// </summary>
        public IMrsBinaryFactory GetTypeFactory(Type type)
        {
            IMrsBinaryFactory temp;
            bool found;
            lock (Factories) { found = Factories.TryGetValue(type, out temp); }
            if (!found)
            {
                return null;
            }

            return temp;
        }

        public IMrsBinaryFactory<T> GetFactory<T>()
        {
            IMrsBinaryFactory result = null;
            var type = typeof(T);
            // Filters out plain types early; for example int returns null here.
            if (!type.IsGenericType && !type.IsArray)
            {
                return null;
            }

            // Rejects types with two or more type arguments, such as Dictionary<K,V>; array types
            // have none and pass.
            if (type.GetGenericArguments().Length > 1)
            {
                return null;
            }

            bool cached;
            // The lookup and the later store each take the lock on their own, so two threads that
            // miss together may each create an instance; the store made last is the one kept.
            lock (Factories) { cached = Factories.TryGetValue(typeof(T), out result); }
            if (!cached)
            {
                if (type.IsArray)
                {
                    // Only arrays of generic elements continue; int[] returns null, while
                    // HashSet<int>[] continues.
                    var arrayElementType = type.GetElementType();
                    if (!arrayElementType.IsGenericType)
                    {
                        return null;
                    }

                    var arrayElementDefinition = arrayElementType.GetGenericTypeDefinition();
                    if (arrayElementDefinition == typeof(HashSet<>) || arrayElementDefinition == typeof(Queue<>) || arrayElementDefinition == typeof(Stack<>))
                    {
                        // The array factory is closed over the element type; for example
                        // HashSet<int>[] gives MrsGenericArrayFactory<HashSet<int>>.
                        var makeType = typeof(MrsGenericArrayFactory<>).MakeGenericType(arrayElementType);
                        result = (IMrsBinaryFactory)Activator.CreateInstance(makeType);
                        lock (Factories) { Factories[type] = result; }
                    }
                }
                else
                {
                    var genericTypeDefinition = type.GetGenericTypeDefinition();
                    if (genericTypeDefinition == typeof(HashSet<>))
                    {
                        // HashSet<string> becomes MrsHashSetFactory<string>; the same pattern
                        // follows for Queue and Stack.
                        var genericArgumentType = type.GetGenericArguments()[0];
                        var makeType = typeof(MrsHashSetFactory<>).MakeGenericType(genericArgumentType);
                        result = (IMrsBinaryFactory)Activator.CreateInstance(makeType);
                        lock (Factories) { Factories[type] = result; }
                    }
                    else if (genericTypeDefinition == typeof(Queue<>))
                    {
                        var genericArgumentType = type.GetGenericArguments()[0];
                        var makeType = typeof(MrsQueueFactory<>).MakeGenericType(genericArgumentType);
                        result = (IMrsBinaryFactory)Activator.CreateInstance(makeType);
                        lock (Factories) { Factories[type] = result; }
                    }
                    else if (genericTypeDefinition == typeof(Stack<>))
                    {
                        var genericArgumentType = type.GetGenericArguments()[0];
                        var makeType = typeof(MrsStatckFactory<>).MakeGenericType(genericArgumentType);
                        result = (IMrsBinaryFactory)Activator.CreateInstance(makeType);
                        lock (Factories) { Factories[type] = result; }
                    }
                }
            }

            // result is still null when no case matched (for example List<int>), and the cast then
            // yields null.
            return (IMrsBinaryFactory<T>)result;
        }
    }
}

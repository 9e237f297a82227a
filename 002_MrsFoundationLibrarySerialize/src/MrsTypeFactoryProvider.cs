/*
 * Resolves which IMrsBinaryFactory serializes a type, using one static table of built-in
 * primitive, string, date, list and array factories plus a chain of fallback providers.
 * GetTypeFactory takes a runtime Type and tries the table first, then Unity structs, dictionaries,
 * collections and the object portal. GetFactory<T> resolves once per T in a generic static class.
 * It sends enums to the enum factory and otherwise tries Unity structs before the table, then the
 * same fallbacks. The table is static, so every instance, ProviderInstance included, shares it and
 * sees factories added by AddFactory.
 */
using System;
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    public class MrsTypeFactoryProvider : IMrsTypeProvider
    {
        // Static interface

        public static readonly IMrsTypeProvider ProviderInstance = new MrsTypeFactoryProvider();

        /// <summary>
        /// Keyed by exact Type, so a derived or interface type finds no entry here and goes to the
        /// fallbacks.
        /// </summary>
        private static readonly Dictionary<Type, IMrsBinaryFactory> FactoryProvider;

        static MrsTypeFactoryProvider()
        {
            FactoryProvider = new Dictionary<Type, IMrsBinaryFactory>
            {
                // primitive

                { typeof(Null),             MrsNullFactory.Factory },
                { typeof(Boolean),          MrsBooleanFactory.Factory },
                { typeof(SByte),            MrsInt8Factory.Factory },
                { typeof(Byte),             MrsUInt8Factory.Factory },
                { typeof(Char),             MrsCharFactory.Factory },
                { typeof(Int16),            MrsInt16Factory.Factory },
                { typeof(UInt16),           MrsUInt16Factory.Factory },
                { typeof(Int32),            MrsInt32Factory.Factory },
                { typeof(UInt32),           MrsUInt32Factory.Factory },
                { typeof(Int64),            MrsInt64Factory.Factory },
                { typeof(UInt64),           MrsUInt64Factory.Factory },
                { typeof(Single),           MrsSingleFactory.Factory },
                { typeof(Double),           MrsDoubleFactory.Factory },
                { typeof(String),           MrsStringFactory.Factory },
                { typeof(DateTime),         MrsDateTimeFactory.Factory },
                { typeof(DateTimeOffset),   MrsDateTimeOffsetFactory.Factory },

                { typeof(List<Boolean>),    MrsListFactory<Boolean>.Factory },
                { typeof(List<SByte>),      MrsListFactory<SByte>.Factory },
                { typeof(List<Byte>),       MrsListFactory<Byte>.Factory },
                { typeof(List<Char>),       MrsListFactory<Char>.Factory },
                { typeof(List<Int16>),      MrsListFactory<Int16>.Factory },
                { typeof(List<Int32>),      MrsListFactory<Int32>.Factory },
                { typeof(List<UInt32>),     MrsListFactory<UInt32>.Factory },
                { typeof(List<UInt16>),     MrsListFactory<UInt16>.Factory },
                { typeof(List<Int64>),      MrsListFactory<Int64>.Factory },
                { typeof(List<UInt64>),     MrsListFactory<UInt64>.Factory },
                { typeof(List<Single>),     MrsListFactory<Single>.Factory },
                { typeof(List<Double>),     MrsListFactory<Double>.Factory },
                { typeof(List<DateTime>),   MrsListFactory<DateTime>.Factory },

                { typeof(Boolean[]),    MrsBooleanArrayFactory.Factory },
                { typeof(SByte[]),      MrsSByteArrayFactory.Factory },
                { typeof(Byte[]),       MrsByteArrayFactory.Factory },
                { typeof(Char[]),       MrsCharArrayFactory.Factory },
                { typeof(Int16[]),      MrsInt16ArrayFactory.Factory },
                { typeof(UInt16[]),     MrsUInt16ArrayFactory.Factory },
                { typeof(Int32[]),      MrsInt32ArrayFactory.Factory },
                { typeof(UInt32[]),     MrsUInt32ArrayFactory.Factory },
                { typeof(Int64[]),      MrsInt64ArrayFactory.Factory },
                { typeof(UInt64[]),     MrsUInt64ArrayFactory.Factory },
                { typeof(Single[]),     MrsSingleArrayFactory.Factory },
                { typeof(Double[]),     MrsDoubleArrayFactory.Factory },
                { typeof(String[]),     MrsStringArrayFactory.Factory },
                { typeof(DateTime[]),   MrsDateTimeArrayFactory.Factory },

                // unity struct

                { typeof(UnityEngine.Vector2[]),    MrsVector2ArrayFactory.Factory },
                { typeof(UnityEngine.Vector3[]),    MrsVector3ArrayFactory.Factory },
                { typeof(UnityEngine.Vector4[]),    MrsVector4ArrayFactory.Factory },
                { typeof(UnityEngine.Quaternion[]), MrsQuaternionArrayFactory.Factory },
            };
        }

        /// <summary>
        /// Has no body; calling it makes the static constructor run, so the table is built before
        /// first use.
        /// </summary>
        public static void Initialize()
        {
        }

        /// <summary>
        /// Dictionary.Add throws if T already has an entry, built-in ones included. A factory added
        /// after GetFactory&lt;T&gt; was first called for the same T is never seen by
        /// GetFactory&lt;T&gt;, because that result is cached in InternalFactoryProvider&lt;T&gt;.
        /// GetTypeFactory does see it.
        /// </summary>
        public void AddFactory<T>(IMrsBinaryFactory factory)
        {
            FactoryProvider.Add(typeof(T), factory);
        }

        /// <summary>
        /// The fallback order is the Unity structs, then dictionaries, then collections, then the
        /// general object portal. If nothing matches, the result may be null.
        /// </summary>
        public IMrsBinaryFactory GetTypeFactory(Type type)
        {
            IMrsBinaryFactory factory = null;

            // On a hit, the table's factory is returned without consulting any fallback. A null
            // from a fallback means the next one is tried.
            if (!FactoryProvider.TryGetValue(type, out factory))
            {
                // fallback unity3D
                factory = InternalUnityFactoryProvider.Provider.GetTypeFactory(type);
                if (factory != null)
                    return factory;

                // fallback IDictionary
                factory = InternalIDictionaryPortalFactoryProvider.Provider.GetTypeFactory(type);
                if (factory != null)
                    return factory;

                // fallback ICollection
                factory = InternalICollectionPortalFactoryProvider.Provider.GetTypeFactory(type);
                if (factory != null)
                    return factory;

                // fallback
                factory = InternalObjectPortalFactoryProvider.Provider.GetTypeFactory(type);
            }

            return factory;
        }

        /// <summary>
        /// The cast applies to an already resolved value, so the chain below runs at most once per
        /// T. A null Provider casts to null.
        /// </summary>
        public IMrsBinaryFactory<T> GetFactory<T>()
        {
            return (IMrsBinaryFactory<T>)InternalFactoryProvider<T>.Provider;
        }

        /// <summary>
        /// Each closed T gets its own Provider field. The static constructor fills it once, before
        /// it is first read, and that choice is kept for the life of the process.
        /// </summary>
        internal class InternalFactoryProvider<T>
        {
            public static readonly IMrsBinaryFactory Provider;

            static InternalFactoryProvider()
            {
                // Enums go straight to MrsEnumFactory<T> and never reach the table or the
                // fallbacks.
                if (typeof(T).IsEnum)
                {
                    Provider = InternalEnumFactoryProvider.Provider.GetFactory<T>();
                }
                else
                {
                    IMrsBinaryFactory<T> factory = null;

                    // Unity structs are tried before the table here, while GetTypeFactory tries
                    // the table first. The two orders pick the same factory only while no type
                    // sits in both tables.
                    factory = InternalUnityFactoryProvider.Provider.GetFactory<T>();
                    if (factory != null)
                    {
                        Provider = factory;
                        return;
                    }

                    factory = InternalPrimitiveFactoryProvider.Provider.GetFactory<T>();
                    if (factory != null)
                    {
                        Provider = factory;
                        return;
                    }

                    factory = InternalIDictionaryPortalFactoryProvider.Provider.GetFactory<T>();
                    if (factory != null)
                    {
                        Provider = factory;
                        return;
                    }

                    factory = InternalICollectionPortalFactoryProvider.Provider.GetFactory<T>();
                    if (factory != null)
                    {
                        Provider = factory;
                        return;
                    }

                    // last aid
                    factory = InternalObjectPortalFactoryProvider.Provider.GetFactory<T>();
                    if (factory != null)
                    {
                        Provider = factory;
                        return;
                    }

                    // fail, but used
                    Provider = InternalUnknownTypeFactoryProvider.Provider.GetFactory<T>();
                }
            }
        }

        /// <summary>
        /// Looks up the static table by typeof(T). A miss leaves factory null and the cast yields
        /// null, so the caller moves on. An entry whose factory does not implement
        /// IMrsBinaryFactory&lt;T&gt; makes the cast throw InvalidCastException.
        /// </summary>
        internal class InternalPrimitiveFactoryProvider : IMrsFactoryProvider
        {
            public static readonly InternalPrimitiveFactoryProvider Provider = new InternalPrimitiveFactoryProvider();

            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                IMrsBinaryFactory factory;
                FactoryProvider.TryGetValue(typeof(T), out factory);

                return (IMrsBinaryFactory<T>)factory;
            }
        }

        /// <summary>
        /// This and the next three wrappers forward both lookups to one factory singleton, so each
        /// can take its place in the fallback chain.
        /// </summary>
        internal sealed class InternalUnityFactoryProvider : IMrsTypeProvider
        {
            public static readonly InternalUnityFactoryProvider Provider = new InternalUnityFactoryProvider();

            public IMrsBinaryFactory GetTypeFactory(Type type)
            {
                return MrsUnityFactory.Factory.GetTypeFactory(type);
            }

            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                return MrsUnityFactory.Factory.GetFactory<T>();
            }
        }

        internal sealed class InternalIDictionaryPortalFactoryProvider : IMrsTypeProvider
        {
            public static InternalIDictionaryPortalFactoryProvider Provider = new InternalIDictionaryPortalFactoryProvider();

            public IMrsBinaryFactory GetTypeFactory(Type type)
            {
                return MrsIDictionaryPortalFactory.Factory.GetTypeFactory(type);
            }

            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                return MrsIDictionaryPortalFactory.Factory.GetFactory<T>();
            }
        }

        internal sealed class InternalICollectionPortalFactoryProvider : IMrsTypeProvider
        {
            public static InternalICollectionPortalFactoryProvider Provider = new InternalICollectionPortalFactoryProvider();

            public IMrsBinaryFactory GetTypeFactory(Type type)
            {
                return MrsCollectionPortalFactory.Factory.GetTypeFactory(type);
            }

            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                return MrsCollectionPortalFactory.Factory.GetFactory<T>();
            }
        }

        internal sealed class InternalObjectPortalFactoryProvider : IMrsTypeProvider
        {
            public static readonly InternalObjectPortalFactoryProvider Provider = new InternalObjectPortalFactoryProvider();

            public IMrsBinaryFactory GetTypeFactory(Type type)
            {
                return MrsObjectPortalFactory.Factory.GetTypeFactory(type);
            }

            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                return MrsObjectPortalFactory.Factory.GetFactory<T>();
            }
        }

        /// <summary>
        /// Called from InternalFactoryProvider&lt;T&gt; only after T is known to be an enum.
        /// </summary>
        internal sealed class InternalEnumFactoryProvider : IMrsFactoryProvider
        {
            public static readonly InternalEnumFactoryProvider Provider = new InternalEnumFactoryProvider();

            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                return MrsEnumFactory<T>.Factory;
            }
        }

        /// <summary>
        /// Always returns null, so a type that no provider claims ends with a null Provider, and
        /// GetFactory&lt;T&gt; returns null for it.
        /// </summary>
        internal sealed class InternalUnknownTypeFactoryProvider : IMrsFactoryProvider
        {
            public static readonly InternalUnknownTypeFactoryProvider Provider = new InternalUnknownTypeFactoryProvider();

            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                return null;
            }
        }
    }
}

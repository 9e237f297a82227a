/*
 * Maps the four Unity structs Vector2, Vector3, Vector4 and Quaternion to their binary factories.
 * The outer class forwards both lookups to the nested InternalUnityFactory, which owns the table.
 * Both lookups return null for any other type, which lets MrsTypeFactoryProvider fall through to
 * its next provider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsUnityFactory : IMrsTypeProvider
    {
        public static readonly MrsUnityFactory Factory = new MrsUnityFactory();

        public IMrsBinaryFactory GetTypeFactory(Type type)
        {
            return InternalUnityFactory.Factory.GetTypeFactory(type);
        }

        public IMrsBinaryFactory<T> GetFactory<T>()
        {
            return InternalUnityFactory.Factory.GetFactory<T>();
        }

        internal sealed class InternalUnityFactory : IMrsTypeProvider
        {
            public static readonly InternalUnityFactory Factory = new InternalUnityFactory();

            private static readonly Dictionary<Type, IMrsBinaryFactory> FactoryProvider;

            static InternalUnityFactory()
            {
                FactoryProvider = new Dictionary<Type, IMrsBinaryFactory>
                {
                        // unity type
                        { typeof(Vector2),      MrsUnityEngineVector2Factory.Factory },
                        { typeof(Vector3),      MrsUnityEngineVector3Factory.Factory },
                        { typeof(Vector4),      MrsUnityEngineVector4Factory.Factory },
                        { typeof(Quaternion),   MrsUnityEngineQuaternionFactory.Factory },
                };
            }

            /// <summary>
            /// Has no body; calling it runs the static constructor, so the table exists before the
            /// first lookup.
            /// </summary>
            public static void Initialize()
            {
            }

            public IMrsBinaryFactory GetTypeFactory(Type type)
            {
                IMrsBinaryFactory factory = null;

                if (!FactoryProvider.TryGetValue(type, out factory))
                {
                    return null;
                }

                return factory;
            }

            public IMrsBinaryFactory<T> GetFactory<T>()
            {
                IMrsBinaryFactory factory = null;

                // Matching is on the exact type, so Vector3? or a Vector3 array gets null here.
                if (!FactoryProvider.TryGetValue(typeof(T), out factory))
                {
                    return null;
                }

                return (IMrsBinaryFactory<T>)factory;
            }
        }
    }
}

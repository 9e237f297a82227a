/*
 * Serializes any enum through its underlying integer type. MrsEnumFactory<T>'s static constructor
 * checks that T is an enum and builds GenericEnumFactory<T, underlying type> by reflection. That
 * class gets the underlying type's factory from MrsTypeFactoryProvider. It converts values in both
 * directions with Unsafe.As, which reinterprets the bits without boxing.
 */
using System;
using System.Runtime.InteropServices;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsEnumFactory<T> : IMrsBinaryFactory, IMrsBinaryFactory<T>
    {
        public static readonly IMrsBinaryFactory<T> Factory;

        static MrsEnumFactory()
        {
            var type = typeof(T);
            if (!type.IsEnum)
            {
                // The throw happens inside a type initializer, so callers see a
                // TypeInitializationException on first use of MrsEnumFactory<T>.
                throw new InvalidOperationException("Error: " + type);
            }

            // For example, an enum declared ": byte" produces GenericEnumFactory<TheEnum, byte>.
            var enumBaseType = type.GetEnumUnderlyingType();
            var genericType = typeof(GenericEnumFactory<,>);
            var makeType = genericType.MakeGenericType(type, enumBaseType);
            Factory = (IMrsBinaryFactory<T>)Activator.CreateInstance(makeType);
        }

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value)
        {
            // Instance calls only forward to the static factory built above.
            return Factory.Serialize(provider, ref buffer, offset, value);
        }

        public T Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            return Factory.Deserialize(provider, buffer, offset, out size);
        }
    }

    internal class GenericEnumFactory<TEnumType, TEnumBaseType> : IMrsBinaryFactory, IMrsBinaryFactory<TEnumType>
    {
        public static readonly IMrsBinaryFactory<TEnumBaseType> Factory;

        static GenericEnumFactory()
        {
            // Runs once for each enum and underlying-type pair.
            Factory = MrsTypeFactoryProvider.ProviderInstance.GetFactory<TEnumBaseType>();
        }

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, TEnumType value)
        {
            return Factory.Serialize(provider, ref buffer, offset, ConvertToEnumBase(value));
        }

        public TEnumType Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            return ConvertToEnum(Factory.Deserialize(provider, buffer, offset, out size));
        }

        private TEnumType ConvertToEnum(TEnumBaseType value)
        {
            // The two types share a size, since TEnumBaseType is the enum's underlying type. A
            // decoded number with no named member is returned as it is, without any check.
            return System.Runtime.CompilerServices.Unsafe.As<TEnumBaseType, TEnumType>(ref value);
        }

        private TEnumBaseType ConvertToEnumBase(TEnumType value)
        {
            return System.Runtime.CompilerServices.Unsafe.As<TEnumType, TEnumBaseType>(ref value);
        }
    }
}

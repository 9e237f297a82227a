/*
 * Serves as the base class for collection serializers. Serialize writes the null marker for null
 * and hands arrays to the array factory. For byte and sbyte it uses dedicated writers. Any other
 * collection gets a count header followed by each element. Deserialize creates an empty
 * collection, decodes the counted elements into it through AddValue and returns the result of
 * Complete. Subclasses supply the count, the add step and an optional finishing step.
 */
using System;
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    internal abstract class MrsGenericCollectionFactory<TCollection, TArgType> : IMrsBinaryFactory, IMrsBinaryFactory<TCollection> where TCollection : IEnumerable<TArgType>
    {
        public static readonly Func<TCollection> CreateInstance;
        private static readonly Type CollectionType;
        private static readonly Type ArgType;
        private static readonly IMrsBinaryFactory<TArgType> Factory;
        private static readonly IMrsBinaryFactory<TArgType[]> ArrayFactory;

        static MrsGenericCollectionFactory()
        {
            // Activator needs a public parameterless constructor, which HashSet<T>, Queue<T> and
            // Stack<T> all have.
            CreateInstance = () => (TCollection)Activator.CreateInstance(typeof(TCollection));
            CollectionType = typeof(TCollection);
            ArgType = typeof(TArgType);
            // Both factories are resolved once for each closed pair of types.
            Factory = MrsTypeFactoryProvider.ProviderInstance.GetFactory<TArgType>();
            ArrayFactory = MrsTypeFactoryProvider.ProviderInstance.GetFactory<TArgType[]>();
        }

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, TCollection value)
        {
            if (value == null)
            {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
            }

            var originalOffset = offset;
            // The cast through object allows the as-test; a value that is really a TArgType[] goes
            // to the array factory.
            var arrayValue = (object)value as TArgType[];
            if (arrayValue != null)
            {
                offset += ArrayFactory.Serialize(provider, ref buffer, offset, arrayValue);
                return offset - originalOffset;
            }

            // The count is taken before enumerating, and the header must match the number of items
            // written after it.
            var valueLength = GetArrayLength(value);
            if (ArgType == typeof(byte))
            {
                offset += MrsByteArrayFactory.Factory.Serialize(provider, ref buffer, offset, (IEnumerable<byte>)value, valueLength);
            }
            else if (ArgType == typeof(sbyte))
            {
                offset += MrsSByteArrayFactory.Factory.Serialize(provider, ref buffer, offset, (IEnumerable<sbyte>)value, valueLength);
            }
            else
            {
                // The count goes into the header as an unsigned value, and each element follows
                // it.
                offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, unchecked((uint)valueLength));
                foreach (var item in value)
                {
                    offset += Factory.Serialize(provider, ref buffer, offset, item);
                }
            }

            return offset - originalOffset;
        }

        public TCollection Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (Null.IsNullType(buffer, offset))
            {
                // A null collection takes exactly one byte.
                size = 1;
                return default(TCollection);
            }

            var originalOffset = offset;
            var arrayLength = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            offset += size;
            // Each element needs at least one byte, so a count larger than the remaining bytes is
            // rejected; for example, a count of 5 with 3 bytes left throws.
            if ((long)arrayLength < 0 || (long)arrayLength > (long)buffer.Length - offset)
            {
                throw new InvalidOperationException("Error: invalid array length(" + arrayLength + ")");
            }

            // Elements are read with the provider's factory, which need not be the static Factory
            // used for writing.
            var factory = provider.GetFactory<TArgType>();
            var result = CreateInstance();
            for (var i = 0; i < (long)arrayLength; i++)
            {
                var obj = factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
                AddValue(result, obj);
            }

            size = offset - originalOffset;
            // Subclasses can replace the collection here; by default it is returned as it is.
            return Complete(result);
        }

        protected abstract int GetArrayLength(TCollection value);

        protected abstract void AddValue(TCollection collection, TArgType arg);

        protected virtual TCollection Complete(TCollection collection) => collection;
    }
}

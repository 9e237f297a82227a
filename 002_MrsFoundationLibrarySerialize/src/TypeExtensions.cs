/*
 * Reflection helpers on Type: one tells List<int> from the open List<>, the other finds an enum's
 * underlying type.
 */
using System;
using System.Reflection;

namespace MrsFoundationLibrary.Serialize
{
    public static class TypeExtensions
    {
        public static bool IsConstructedGenericType(this Type myself)
            => myself.IsGenericType && !myself.IsGenericTypeDefinition;

        public static Type GetEnumUnderlyingType(this Type myself)
        {
            if (!myself.IsEnum)
            {
                throw new ArgumentException(string.Format("Error: type miss match ({0})", myself));
            }

            // An enum declares exactly one instance field, which holds its value, so that field's
            // type is the underlying type. It is int for an enum declared without a base type.
            var fields = myself.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            if (fields == null || fields.Length != 1)
            {
                throw new ArgumentException(string.Format("Error: type miss match ({0})", myself));
            }

            return fields[0].FieldType;
        }
    }
}

/*
 * Serializes an array of any T by getting T's factory from the provider and applying it to each
 * element. The elements sit between the same null marker and count header that the Unity array
 * factories use. Reading mirrors this: null marker, count, bound check, then element-by-element
 * decoding, with the per-element sizes added up into size.
 */
namespace MrsFoundationLibrary.Serialize
{
	using System;


	internal sealed class MrsGenericArrayFactory<T> : IMrsBinaryFactory, IMrsBinaryFactory<T[]> where T:new()
	{
		public static readonly MrsGenericArrayFactory<T> Factory = new MrsGenericArrayFactory<T>();

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T[] value)
		{
			if( value == null )
			{
				return MrsNullFactory.Factory.Serialize( provider, ref buffer, offset, Null.Self );
			}

			int base_offset = offset;

			// The element factory is fetched once per array rather than once per element, and only
			// when the array is not null.
			var serializer = provider.GetFactory<T>();

			offset += MrsArrayFactoryHelper.SetArrayHeaderInfo( ref buffer, offset, ( uint )( value.Length ) );
			for( int i = 0; i < value.Length; ++i )
			{
				offset += serializer.Serialize( provider, ref buffer, offset, value[i] );
			}

			return offset - base_offset;
		}

		public T[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( Null.IsNullType( buffer, offset ) )
			{
				size = 1;
				return null;
			}

			int base_offset = offset;
			uint arr_len = MrsArrayFactoryHelper.GetArrayHeaderInfo( buffer, offset, out size );
			// Unlike the vector array factories, a zero count gives back an empty array, and size
			// stays the header length. A null marker is tested for before the header is read.
			if( arr_len == 0 )
			{
				return new T[0] {};
			}

			offset += size;

			if( arr_len > ( long )buffer.Length - offset )
			{
				throw new InvalidOperationException( string.Format( "Error: array length({0}) exceeds buffer size", arr_len ) );
			}

			// Fetched only after the count has passed the bound check, so a rejected header never
			// reaches the provider here.
			var deserializer = provider.GetFactory<T>();

			T[] result = ( T[] )Array.CreateInstance( typeof( T ), new long[]{ arr_len } );

			for( int i = 0; i < result.Length; ++i )
			{
				result[i] = deserializer.Deserialize(provider, buffer, offset, out size );
				offset += size;
			}

			size = offset - base_offset;
			return result;
		}
	}
}

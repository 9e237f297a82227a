/*
 * Writes and reads arrays of Unity Vector2, Vector3, Vector4 and Quaternion values, with one class
 * per element type and the same steps in each. A null array becomes the one-byte null marker
 * written by MrsNullFactory. Otherwise an array header holding the element count comes first, then
 * each element is written by the matching single-value Unity factory, and the offset advances by
 * the bytes each call reports. Reading runs the same path in reverse: null marker check, header, a
 * bound check on the count, then element-by-element decoding with the consumed bytes summed into
 * size.
 */
namespace MrsFoundationLibrary.Serialize
{
	using UnityEngine;


	/// <summary>
	/// The class holds no instance state, so the single shared instance in Factory can serve every
	/// caller.
	/// </summary>
	internal class MrsVector2ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Vector2[]>
	{
		public static readonly MrsVector2ArrayFactory Factory = new MrsVector2ArrayFactory();

		/// <summary>
		/// Returns the number of bytes written from offset. The buffer is passed by ref at every
		/// step because a callee may hand back a different, larger array, and the following writes
		/// must go into that array.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector2[] value)
		{
			if( value == null )
			{
				return MrsNullFactory.Factory.Serialize( provider, ref buffer, offset, Null.Self );
			}

			int base_offset = offset;

			// Element writes start right after the header, at whatever length SetArrayHeaderInfo
			// reports, not at a fixed offset.
			offset += MrsArrayFactoryHelper.SetArrayHeaderInfo( ref buffer, offset, ( uint )( value.Length ) );
			for( uint i = 0; i < value.Length; ++i )
			{
				offset += MrsUnityEngineVector2Factory.Factory.Serialize( provider, ref buffer, offset, value[i] );
			}

			return offset - base_offset;
		}

		/// <summary>
		/// On return, size holds the bytes consumed from offset, which lets a caller step to the
		/// next value.
		/// </summary>
		public Vector2[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( Null.IsNullType( buffer, offset ) )
			{
				size = 1;
				return null;
			}

			int base_offset = offset;
			// size first receives only the header length. It is then reused for each element's
			// length and finally overwritten with the total.
			uint arr_len = MrsArrayFactoryHelper.GetArrayHeaderInfo( buffer, offset, out size );
			// A zero count gives null with size 1, the same result as the null marker, so an empty
			// array reads back as null.
			if( arr_len == 0 )
			{
				size = 1;
				return null;
			}

			offset += size;

			// Rejects a count larger than the bytes left after the header before the array is
			// allocated; the long cast compares uint and int as 64-bit values. Example: buffer
			// length 20 and offset 18 leave 2, so a count of 3 throws.
			if( arr_len > ( long )buffer.Length - offset )
			{
				throw new System.InvalidOperationException( string.Format( "Error: array length({0}) exceeds buffer size", arr_len ) );
			}

			Vector2[] result = new Vector2[ arr_len ];
			for( uint i = 0; i < result.Length; ++i )
			{
				result[i] = MrsUnityEngineVector2Factory.Factory.Deserialize( provider, buffer, offset, out size );
				offset += size;
			}

			// The header length plus every element's length, measured from the starting offset.
			size = offset - base_offset;
			return result;
		}
	}

	/// <summary>
	/// Same layout and steps as MrsVector2ArrayFactory, with each element handled by
	/// MrsUnityEngineVector3Factory.
	/// </summary>
	internal class MrsVector3ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Vector3[]>
	{
		public static readonly MrsVector3ArrayFactory Factory = new MrsVector3ArrayFactory();

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector3[] value)
		{
			if( value == null )
			{
				return MrsNullFactory.Factory.Serialize( provider, ref buffer, offset, Null.Self );
			}

			int base_offset = offset;

			offset += MrsArrayFactoryHelper.SetArrayHeaderInfo( ref buffer, offset, ( uint )( value.Length ) );
			for( uint i = 0; i < value.Length; ++i )
			{
				offset += MrsUnityEngineVector3Factory.Factory.Serialize( provider, ref buffer, offset, value[i] );
			}

			return offset - base_offset;
		}

		public Vector3[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( Null.IsNullType( buffer, offset ) )
			{
				size = 1;
				return null;
			}

			int base_offset = offset;
			uint arr_len = MrsArrayFactoryHelper.GetArrayHeaderInfo( buffer, offset, out size );
			if( arr_len == 0 )
			{
				size = 1;
				return null;
			}

			offset += size;

			if( arr_len > ( long )buffer.Length - offset )
			{
				throw new System.InvalidOperationException( string.Format( "Error: array length({0}) exceeds buffer size", arr_len ) );
			}

			Vector3[] result = new Vector3[ arr_len ];
			for( uint i = 0; i < result.Length; ++i )
			{
				result[i] = MrsUnityEngineVector3Factory.Factory.Deserialize( provider, buffer, offset, out size );
				offset += size;
			}

			size = offset - base_offset;
			return result;
		}
	}

	/// <summary>
	/// Same layout and steps as MrsVector2ArrayFactory, with each element handled by
	/// MrsUnityEngineVector4Factory.
	/// </summary>
	internal class MrsVector4ArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Vector4[]>
	{
		public static readonly MrsVector4ArrayFactory Factory = new MrsVector4ArrayFactory();

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Vector4[] value)
		{
			if( value == null )
			{
				return MrsNullFactory.Factory.Serialize( provider, ref buffer, offset, Null.Self );
			}

			int base_offset = offset;

			offset += MrsArrayFactoryHelper.SetArrayHeaderInfo( ref buffer, offset, ( uint )( value.Length ) );
			for( uint i = 0; i < value.Length; ++i )
			{
				offset += MrsUnityEngineVector4Factory.Factory.Serialize( provider, ref buffer, offset, value[i] );
			}

			return offset - base_offset;
		}

		public Vector4[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( Null.IsNullType( buffer, offset ) )
			{
				size = 1;
				return null;
			}

			int base_offset = offset;
			uint arr_len = MrsArrayFactoryHelper.GetArrayHeaderInfo( buffer, offset, out size );
			if( arr_len == 0 )
			{
				size = 1;
				return null;
			}

			offset += size;

			if( arr_len > ( long )buffer.Length - offset )
			{
				throw new System.InvalidOperationException( string.Format( "Error: array length({0}) exceeds buffer size", arr_len ) );
			}

			Vector4[] result = new Vector4[ arr_len ];
			for( uint i = 0; i < result.Length; ++i )
			{
				result[i] = MrsUnityEngineVector4Factory.Factory.Deserialize( provider, buffer, offset, out size );
				offset += size;
			}

			size = offset - base_offset;
			return result;
		}
	}

	/// <summary>
	/// Same layout and steps as MrsVector2ArrayFactory, with each element handled by
	/// MrsUnityEngineQuaternionFactory.
	/// </summary>
	internal class MrsQuaternionArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Quaternion[]>
	{
		public static readonly MrsQuaternionArrayFactory Factory = new MrsQuaternionArrayFactory();

		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Quaternion[] value)
		{
			if( value == null )
			{
				return MrsNullFactory.Factory.Serialize( provider, ref buffer, offset, Null.Self );
			}

			int base_offset = offset;

			offset += MrsArrayFactoryHelper.SetArrayHeaderInfo( ref buffer, offset, ( uint )( value.Length ) );
			for( uint i = 0; i < value.Length; ++i )
			{
				offset += MrsUnityEngineQuaternionFactory.Factory.Serialize( provider, ref buffer, offset, value[i] );
			}

			return offset - base_offset;
		}

		public Quaternion[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
		{
			if( Null.IsNullType( buffer, offset ) )
			{
				size = 1;
				return null;
			}

			int base_offset = offset;
			uint arr_len = MrsArrayFactoryHelper.GetArrayHeaderInfo( buffer, offset, out size );
			if( arr_len == 0 )
			{
				size = 1;
				return null;
			}

			offset += size;

			if( arr_len > ( long )buffer.Length - offset )
			{
				throw new System.InvalidOperationException( string.Format( "Error: array length({0}) exceeds buffer size", arr_len ) );
			}

			Quaternion[] result = new Quaternion[ arr_len ];
			for( uint i = 0; i < result.Length; ++i )
			{
				result[i] = MrsUnityEngineQuaternionFactory.Factory.Deserialize( provider, buffer, offset, out size );
				offset += size;
			}

			size = offset - base_offset;
			return result;
		}
	}
}

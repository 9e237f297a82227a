/*
 * Resolves binary formatters for the object and object[] types and implements both. The outer
 * portal forwards each lookup to a shared inner portal whose static dictionary holds only those
 * two entries, so every other type yields null. Deserializing an object reads the leading type
 * byte and dispatches through a delegate table to a per-type factory; array and map codes go on to
 * a second byte table that picks the container kind. Container elements are read back through the
 * provider's object factory, which recurses into the same dispatcher, while serializing finds the
 * runtime type's factory through MrsTypeFactoryProvider and calls its generic Serialize by
 * reflection, caching the pair per type.
 */
using MrsFoundationLibrary.RPC;

namespace MrsFoundationLibrary.Serialize
{
	internal sealed class MrsObjectPortalFactory : IMrsTypeProvider
	{
		/// <summary>
		/// Shared instance; the public constructor also allows other instances, but they hold no
		/// state and forward to the same inner portal.
		/// </summary>
		public static readonly MrsObjectPortalFactory Factory = new MrsObjectPortalFactory();

		// ------------------------------------------------------------------------
		// constructor.
		// ------------------------------------------------------------------------
		public MrsObjectPortalFactory()
		{
		}

		// ------------------------------------------------------------------------
		// GetTypeFactory に会うフォーマッタを返す。
		// ------------------------------------------------------------------------
		public IMrsBinaryFactory GetTypeFactory(System.Type type)
		{
			// Returns null for any type other than object or object[], since the inner map holds
			// only those two keys.
			return MrsObjectPortalFactory.InternalObjectPortalFactory.Factory.GetTypeFactory(type);		 
		}

		// ------------------------------------------------------------------------
		// GetFactory に会うフォーマッタを返す。
		// ------------------------------------------------------------------------
		public IMrsBinaryFactory<T> GetFactory<T>()
		{
			return MrsObjectPortalFactory.InternalObjectPortalFactory.Factory.GetFactory<T>();
		}

		// ------------------------------------------------------------------------
		// ファクトリクラスポータル.
		// ------------------------------------------------------------------------
		internal sealed class InternalObjectPortalFactory : IMrsTypeProvider
		{
			/// <summary>
			/// Shared instance that the outer portal forwards to; it also holds no instance state.
			/// </summary>
			public static readonly MrsObjectPortalFactory.InternalObjectPortalFactory Factory = new MrsObjectPortalFactory.InternalObjectPortalFactory();

			/// <summary>
			/// Filled once in the static constructor and only read afterwards by the two lookup
			/// methods.
			/// </summary>
			private static readonly System.Collections.Generic.Dictionary< System.Type, IMrsBinaryFactory > FactoryProvider;

			// ------------------------------------------------------------------------
			// constructor.
			// ------------------------------------------------------------------------
			public InternalObjectPortalFactory()
			{
			}

			// ------------------------------------------------------------------------
			// static constructor.
			// ------------------------------------------------------------------------
			static InternalObjectPortalFactory()
			{
				var typemap = new System.Collections.Generic.Dictionary< System.Type, IMrsBinaryFactory >();
				// Both values are static singletons, so every lookup of object hands back the same
				// InternalObjectFactory instance and its reflection cache.
				typemap.Add( typeof(object), MrsObjectPortalFactory.InternalObjectFactory.Factory );
				typemap.Add( typeof(object[]), MrsObjectPortalFactory.InternalObjectArrayFactory.Factory );
				FactoryProvider = typemap;
			}

			// ------------------------------------------------------------------------
			// GetTypeFactory に会うフォーマッタを返す。
			// ------------------------------------------------------------------------
			public IMrsBinaryFactory GetTypeFactory(System.Type type)
			{
				IMrsBinaryFactory factory = null;
				// A missing key leaves factory null and the method returns null instead of
				// throwing.
				var result = FactoryProvider.TryGetValue( type, out factory );
				return ( result == false ) ? null : factory;
			}

			// ------------------------------------------------------------------------
			// GetFactory に会うフォーマッタを返す。
			// ------------------------------------------------------------------------
			public IMrsBinaryFactory<T> GetFactory<T>()
			{
				IMrsBinaryFactory factory = null;
				var result = FactoryProvider.TryGetValue( typeof(T), out factory );
				// The cast cannot fail for the two registered keys, because each stored factory
				// implements the generic interface for its own key; for any other T the lookup
				// misses and null comes back before any cast.
				return ( result == false ) ? null : (IMrsBinaryFactory< T >)factory;
			}
		}

		// ------------------------------------------------------------------------
		// オブジェクトフォーマッタ.
		// ------------------------------------------------------------------------
		internal sealed class InternalObjectFactory : IMrsBinaryFactory, IMrsBinaryFactory<object>
		{
			/// <summary>
			/// Container categories stored in TransCodes; Invalid marks codes that ArrayDeserialize
			/// must reject through its default branch.
			/// </summary>
			private const byte PrimitiveArray = 0;
			private const byte ByteArray = 1;
			private const byte SByteArray = 2;
			private const byte ObjectArray = 3;
			private const byte Map = 4;
			private const byte Invalid = 5;
			/// <summary>
			/// Shared instance; the serialize cache below belongs to each instance, so a separately
			/// constructed factory starts with an empty cache.
			/// </summary>
			public static readonly MrsObjectPortalFactory.InternalObjectFactory Factory = new MrsObjectPortalFactory.InternalObjectFactory();

			// C#のリフレクションインスタンスを作成する処理を使って、生成するとNG。
			// プラットフォームがiOSの場合に起動時にJITの設定ですべての型情報を
			// ここでは、静的テーブルを使って静的コードを作成する
			private delegate object InvokeDeserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size);
			private delegate int InvokeSerialize(object factory, IMrsTypeProvider provider, ref byte[] buffer, int offset, object value );
			/// <summary>
			/// Maps each runtime type already serialized to its factory instance and the Serialize
			/// method of the closed IMrsBinaryFactory&lt;T&gt;, so reflection lookup runs only once
			/// per type.
			/// </summary>
			private readonly System.Collections.Generic.Dictionary< System.Type, System.Collections.Generic.KeyValuePair<object, System.Reflection.MethodInfo> > InvokeSerializeLists
				= new System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.KeyValuePair<object, System.Reflection.MethodInfo>>();

			/// <summary>
			/// Indexed by the leading type byte of an encoded value; a null slot means the code is
			/// unsupported and Deserialize throws.
			/// </summary>
			private static readonly InvokeDeserialize[] Deserializes;
			/// <summary>
			/// Indexed by the same type byte and consulted only by ArrayDeserialize to choose the
			/// container kind.
			/// </summary>
			private static readonly byte[] TransCodes;

			// ------------------------------------------------------------------------
			// constructor.
			// ------------------------------------------------------------------------
			public InternalObjectFactory()
			{
			}

			// ------------------------------------------------------------------------
			// static constructor.
			// ------------------------------------------------------------------------
			static InternalObjectFactory()
			{
				// With 0xff entries the valid indices run from 0 through 254.
				Deserializes = new InvokeDeserialize[ 0xff ];
				TransCodes = new byte[ 0xff ];
		
				for( int i = 0 ; i < Deserializes.Length ; ++i ){
					Deserializes[ i ] = null;
				}

				// This fill is needed because a fresh byte array is all zero and zero equals
				// PrimitiveArray; without it every unmapped code would be decoded as a primitive
				// array instead of being rejected.
				for( int i = 0 ; i < TransCodes.Length ; ++i ){
					TransCodes[ i ] = Invalid;
				}

				// Each lambda passes the original offset, so the target factory reads the type
				// byte itself and reports a size that includes it.
				Deserializes[ 1 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsNullFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 3 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsBooleanFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 4 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt8Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 5 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUInt8Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 6 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsCharFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 7 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt16Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 8 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUInt16Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 9 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt32Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 10 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUInt32Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 11 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt64Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 12 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUInt64Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 13 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsSingleFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 14 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsDoubleFactory.Factory.Deserialize( p, b, o, out s );
				// Matches SetObjectHeaderInfo, which writes 0x10 (16) followed by 0x00; the second
				// byte is not inspected, and the two bytes are consumed as a fresh plain object.
				Deserializes[ 16 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => { s = 2; return new object(); };
				Deserializes[ 17 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsStringFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 18 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsStringFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 19 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsStringFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 20 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsDateTimeFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 21 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsDateTimeOffsetFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 22 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUnityEngineVector2Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 23 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUnityEngineVector3Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 24 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUnityEngineVector4Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 25 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUnityEngineQuaternionFactory.Factory.Deserialize( p, b, o, out s );
				// Codes 64 to 77 and 176 to 178 reuse factories already bound above; each one
				// receives the buffer at the type byte, so the factory interprets that encoding.
				Deserializes[ 64 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsBooleanFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 65 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsBooleanFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 66 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt8Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 67 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUInt8Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 68 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsCharFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 69 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt16Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 70 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUInt16Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 71 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt32Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 72 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUInt32Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 73 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt64Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 74 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsUInt64Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 75 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsSingleFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 76 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsDoubleFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 77 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsStringFactory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 177 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt16Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 176 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt16Factory.Factory.Deserialize( p, b, o, out s );
				Deserializes[ 178 ] = (IMrsTypeProvider p, byte[] b, int o, out int s) => MrsInt16Factory.Factory.Deserialize( p, b, o, out s );

				// Every code from 0x60 through 0xa2 inclusive routes to ArrayDeserialize; codes in
				// that range with no TransCodes entry, such as 0x7c to 0x7f, still reach it and
				// are rejected by its default branch.
				for( byte i = 0x60 ; i <= 0xa2 ; ++i ){
					Deserializes[ i ] = ( IMrsTypeProvider p, byte[] b, int o, out int s ) => ArrayDeserialize( p, b, o, out s );
				}

				// Codes 0x60 to 0x72 are primitive arrays whose element type byte follows a
				// one-byte header.
				TransCodes[ 0x60 ] = PrimitiveArray;
				TransCodes[ 0x61 ] = PrimitiveArray;
				TransCodes[ 0x62 ] = PrimitiveArray;
				TransCodes[ 0x63 ] = PrimitiveArray;
				TransCodes[ 0x64 ] = PrimitiveArray;
				TransCodes[ 0x65 ] = PrimitiveArray;
				TransCodes[ 0x66 ] = PrimitiveArray;
				TransCodes[ 0x67 ] = PrimitiveArray;
				TransCodes[ 0x68 ] = PrimitiveArray;
				TransCodes[ 0x69 ] = PrimitiveArray;
				TransCodes[ 0x6a ] = PrimitiveArray;
				TransCodes[ 0x6b ] = PrimitiveArray;
				TransCodes[ 0x6c ] = PrimitiveArray;
				TransCodes[ 0x6d ] = PrimitiveArray;
				TransCodes[ 0x6e ] = PrimitiveArray;
				TransCodes[ 0x6f ] = PrimitiveArray;
				TransCodes[ 0x70 ] = PrimitiveArray;
				TransCodes[ 0x71 ] = PrimitiveArray;
				TransCodes[ 0x72 ] = PrimitiveArray;

				TransCodes[ 0x73 ] = ByteArray;
				TransCodes[ 0x74 ] = ByteArray;
				TransCodes[ 0x75 ] = ByteArray;
				
				TransCodes[ 0x76 ] = SByteArray;
				TransCodes[ 0x77 ] = SByteArray;
				TransCodes[ 0x78 ] = SByteArray;

				// 0x79 to 0x7b carry an explicit 1, 2 or 4 byte element count that
				// GetObjArrayHeaderInfo decodes.
				TransCodes[ 0x79 ] = ObjectArray;
				TransCodes[ 0x7a ] = ObjectArray;
				TransCodes[ 0x7b ] = ObjectArray;

				// 0x80 to 0x8f hold the element count in the low bits of the type byte itself.
				TransCodes[ 0x80 ] = ObjectArray;
				TransCodes[ 0x81 ] = ObjectArray;
				TransCodes[ 0x82 ] = ObjectArray;
				TransCodes[ 0x83 ] = ObjectArray;
				TransCodes[ 0x84 ] = ObjectArray;
				TransCodes[ 0x85 ] = ObjectArray;
				TransCodes[ 0x86 ] = ObjectArray;
				TransCodes[ 0x87 ] = ObjectArray;
				TransCodes[ 0x88 ] = ObjectArray;
				TransCodes[ 0x89 ] = ObjectArray;
				TransCodes[ 0x8a ] = ObjectArray;
				TransCodes[ 0x8b ] = ObjectArray;
				TransCodes[ 0x8c ] = ObjectArray;
				TransCodes[ 0x8d ] = ObjectArray;
				TransCodes[ 0x8e ] = ObjectArray;
				TransCodes[ 0x8f ] = ObjectArray;

				// Map codes; their entry count is decoded by MrsMapHelper.GetMapHeaderInfo.
				TransCodes[ 0x90 ] = Map;
				TransCodes[ 0x91 ] = Map;
				TransCodes[ 0x92 ] = Map;
				TransCodes[ 0x93 ] = Map;
				TransCodes[ 0x94 ] = Map;
				TransCodes[ 0x95 ] = Map;
				TransCodes[ 0x96 ] = Map;
				TransCodes[ 0x97 ] = Map;
				TransCodes[ 0x98 ] = Map;
				TransCodes[ 0x99 ] = Map;
				TransCodes[ 0x9a ] = Map;
				TransCodes[ 0x9b ] = Map;
				TransCodes[ 0x9c ] = Map;
				TransCodes[ 0x9d ] = Map;
				TransCodes[ 0x9e ] = Map;
				TransCodes[ 0x9f ] = Map;
				TransCodes[ 0xa0 ] = Map;
				TransCodes[ 0xa1 ] = Map;
				TransCodes[ 0xa2 ] = Map;

			}
			
			// ------------------------------------------------------------------------
			// initialize
			// ------------------------------------------------------------------------
			public static void Initialize()
			{
			}

			/// <summary>
			/// Returns Invalid for any code not assigned in the static constructor.
			/// </summary>
			private static byte ToArrayTransCode(byte code){
				return TransCodes[ code ];
			}
		
			// ------------------------------------------------------------------------
			// object のシリアライズ.
			// ------------------------------------------------------------------------
			public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, object value)
			{
				if(value == null)
				{
					// A null object is written by the null factory, so Deserialize later finds
					// code 1 and returns through the same factory.
					return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
				}
				
				var runtime_type = value.GetType();
				// Only an exact plain object takes this path; instances of any derived type go
				// through the factory lookup below.
				if( runtime_type == typeof( object ) ){
					return SetObjectHeaderInfo( ref buffer, offset );
				}

				//ファクトリ取得してdelegteを作る
				System.Collections.Generic.KeyValuePair<object, System.Reflection.MethodInfo> invoker;
				// On a cache miss the factory is found, its Serialize method resolved and the pair
				// stored before use.
				if(!this.InvokeSerializeLists.TryGetValue(runtime_type,out invoker))
				{
					IMrsBinaryFactory factory = null;
					System.Reflection.MethodInfo makegeneric;
					// Generic runtime types are resolved by closing
					// MrsTypeFactoryProvider.GetFactory over the runtime type and invoking it on
					// the shared provider instance; non-generic types use GetTypeFactory directly.
					if(runtime_type.IsGenericType){
						makegeneric = typeof(MrsTypeFactoryProvider).GetMethod( "GetFactory" ).MakeGenericMethod(new System.Type[]{runtime_type});
						factory =  (IMrsBinaryFactory)makegeneric.Invoke( MrsTypeFactoryProvider.ProviderInstance, null );
					}else{
						factory = MrsTypeFactoryProvider.ProviderInstance.GetTypeFactory(runtime_type);
					}
					
					// Nothing is cached on failure, so a later call with the same type repeats the
					// lookup and throws again.
					if(factory==null)
					{
						throw new System.FormatException(string.Format("Error: Not supported format ({0})", runtime_type));
					}
					
					// The method comes from the interface closed over the runtime type and is
					// invoked on the factory object, which works because that factory implements
					// that closed interface.
					var method = typeof(IMrsBinaryFactory<>).MakeGenericType(runtime_type).GetMethod( "Serialize" );
					invoker = new System.Collections.Generic.KeyValuePair<object, System.Reflection.MethodInfo >(factory, method);
					this.InvokeSerializeLists.Add( runtime_type, invoker );
				}
				var args = new object[]{ provider, buffer, offset, value };
				var written = (int)invoker.Value.Invoke( invoker.Key, args );
				// Reflection writes the ref parameter back into the args array, so the buffer must
				// be copied out; if the factory replaced the buffer while writing, the caller
				// would otherwise keep the old array.
				buffer = (byte[])args[ 1 ];
				return written;
			}

			/// <summary>
			/// Dispatches on the first byte; the chosen delegate reports in size how many bytes the
			/// value took, type byte included.
			/// </summary>
			public object Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
			{
				var code = buffer[offset];
				var invoker = Deserializes[ code ];
				if( invoker == null ) {
					throw new System.InvalidProgramException(string.Format("Error: Invalid type code ({0})", code));
				}
				return invoker( provider, buffer, offset, out size );
			}

			private static int SetObjectHeaderInfo( ref byte[] buffer, int offset ){
				MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 2 );
				buffer[ offset	 ] = 0x10;
				buffer[ offset + 1 ] = 0x00;
				return 2;
			}

			/// <summary>
			/// Decodes byte arrays, sbyte arrays, primitive arrays, object arrays and maps; size is
			/// always set to the total bytes from the type byte to the end of the container.
			/// </summary>
			private static object ArrayDeserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
			{
				var org_offset = offset;

				var type_code = buffer[ offset ];
				switch( ToArrayTransCode( type_code ) ){
				case PrimitiveArray:
				{
						//objを使うので必ずヘッダー処理が入る
						var offsitz = offset;
						// The header is read only to locate the element type byte; for codes 0x60
						// to 0x72 GetObjArrayHeaderInfo takes its default branch and returns size
						// 1, so the element code is read at offset + 1.
						InternalObjectArrayFactory.GetObjArrayHeaderInfo( buffer, offset, out size );
						offsitz += size;

						object val = null;
						switch( buffer[ offsitz ] ){
							case 0x03:
								// Every array factory is handed the original offset, so it reads
								// the header again itself and returns a size that spans the whole
								// array.
								val = MrsBooleanArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x04:
								val = MrsSByteArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x05:
								val = MrsByteArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x06:
								val = MrsCharArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x07:
								val = MrsInt16ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x08:
								val = MrsUInt16ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x09:
								val = MrsInt32ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x0a:
								val = MrsUInt32ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x0b:
								val = MrsInt64ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x0c:
								val = MrsUInt64ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x0d:
								val = MrsSingleArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x0e:
								val = MrsDoubleArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							//string
							case 0x0f://null
							case 0x10://omitted
								// Element codes 0x0f and 0x10 are rejected for primitive arrays.
								throw new System.InvalidProgramException(string.Format("Error: Invalid type code ({0})", buffer[ offset ]));
							case 0x11://utf16
							case 0x12://utf8
							case 0x13://ascii
								val = MrsStringArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							
							case 0x1b://invalid
							case 0x1c:
								throw new System.InvalidProgramException(string.Format("Error: Invalid type code ({0})", buffer[ offset ]));
							case 0x14:
								val = MrsDateTimeArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x15:
								val = MrsDateTimeOffsetArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x16:
								val = MrsVector2ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x17:
								val = MrsVector3ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x18:
								val = MrsVector4ArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
							case 0x19:
								val = MrsQuaternionArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
								break;
                            default:
								throw new System.InvalidProgramException(string.Format("Error: Invalid type code ({0})", buffer[ offset ]));
						}
						offset += size;
						// After adding the factory's size, offset - org_offset equals that same
						// size, so the value reported is the factory's full span.
						size = offset - org_offset;
						return val;
				}
				case ByteArray:
				{
						// The whole encoding, type byte included, is left to the byte array
						// factory.
						var vb = MrsByteArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
						offset += size;
						size = offset - org_offset;
						return vb;
				}
				case SByteArray:
				{
						var vb = MrsSByteArrayFactory.Factory.Deserialize( provider, buffer, offset, out size );
						offset += size;
						size = offset - org_offset;
						return vb;
				}
				case ObjectArray:
				{
						// The count comes either from a 0x79 to 0x7b header or from the low bits
						// of a 0x81 to 0x8f code.
						var count = MrsObjectPortalFactory.InternalObjectArrayFactory.GetObjArrayHeaderInfo( buffer, offset, out size );
						// offset now points at the first element, and the length check below
						// measures the remaining bytes from here.
						offset += size;

						// 各要素は最低 1 バイトを占めるため、残りのバッファ長を超える要素数は不正
						if( count > (long)buffer.Length - offset ){
							throw new System.InvalidProgramException(string.Format("Error: Invalid array length ({0})", count));
						}

						// Elements are read through whatever object factory the provider returns;
						// with this portal that is InternalObjectFactory, so nested containers
						// recurse back into Deserialize.
						var factory = provider.GetFactory< object >();
						var array = new object[ count ];

						// Each element moves offset past itself, so the final offset - org_offset
						// gives header plus all elements.
						for( int i = 0 ; i < array.Length ; ++i ){
							array[ i ] = factory.Deserialize( provider, buffer, offset, out size );
							offset += size;
						}

						size = offset - org_offset;
						return array;
				}
				case Map:
				{
					// Entries follow the map header as alternating key and value encodings.
					var count = MrsMapHelper.GetMapHeaderInfo( buffer, offset, out size );
					offset += size;
					var factory = provider.GetFactory< object >();
					// The first pair is read before the loop because its runtime types fix the
					// generic arguments of the dictionary.
					var key = factory.Deserialize( provider, buffer, offset, out size );
					offset += size;
					var value = factory.Deserialize( provider, buffer, offset, out size );
					offset += size;

					// A null key or value gives object as its type argument.
					var keytype = ( key == null ) ? typeof(object) : key.GetType();
					var valuetype = ( value == null ) ? typeof(object) : value.GetType();
					var dicttype = typeof(System.Collections.Generic.Dictionary<,>).MakeGenericType(keytype,valuetype);
					// The closed dictionary is created by reflection and then used only through
					// the non-generic IDictionary interface.
					var dict = (System.Collections.IDictionary) System.Activator.CreateInstance(dicttype);
					dict.Add( key, value );

					// The loop starts at 1 because the first pair has already been added.
					for( int i = 1 ; i < count ; ++i ){
						key = factory.Deserialize( provider, buffer, offset, out size );
						offset += size;
						value = factory.Deserialize( provider, buffer, offset, out size );
						offset += size;
						// An entry whose types differ from the first entry's turns the map into Dictionary<object, object>.
						if( !keytype.IsInstanceOfType( key ) || !valuetype.IsInstanceOfType( value ) ){
							// For example, a first pair of string to int followed by a pair whose
							// value is a string moves all entries into a Dictionary<object,
							// object>, and the new pair is added there.
							var widened = new System.Collections.Generic.Dictionary<object, object>();
							foreach( System.Collections.DictionaryEntry entry in dict ){
								widened.Add( entry.Key, entry.Value );
							}
							dict = widened;
							// Once both types are object, any later non-null key and value pass
							// the check, so entries are added without another copy.
							keytype = valuetype = typeof(object);
						}
						dict.Add( key, value );
					}

					size = offset - org_offset;
					return dict;
				}
				default:
					// Reached for codes marked Invalid in TransCodes.
					throw new System.InvalidProgramException(string.Format("Error: Invalid type code ({0})", type_code));
				}
				
				
			}
		}

		// ------------------------------------------------------------------------
		// オブジェクト配列フォーマッタ.
		// ------------------------------------------------------------------------
		internal sealed class InternalObjectArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<object[]>
		{
			public static readonly MrsObjectPortalFactory.InternalObjectArrayFactory Factory = new MrsObjectPortalFactory.InternalObjectArrayFactory();

			/// <summary>
			/// Writes an object-array header with the element count and then each element through
			/// the provider's object factory, returning the total bytes written; three elements,
			/// for example, get the one-byte header 0x83 followed by their encodings.
			/// </summary>
			public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, object[] value)
			{
				if(value == null)
				{
					return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
				}
			
				var org_offset = offset;	
				// The cast assumes the provider maps object to a factory that also implements
				// IMrsBinaryFactory<object>, as this portal's inner map does.
				var factory = (IMrsBinaryFactory<object>)provider.GetTypeFactory(typeof(object));
				offset += SetObjArrayHeaderInfo( ref buffer, offset, (uint)value.Length );

				for( int i = 0 ; i < value.Length ; ++i ){
					offset += factory.Serialize( provider, ref buffer, offset, value[ i ] );
				}
				return offset - org_offset;
			}

			public object[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
			{
				// A null marker takes one byte and gives a null array.
				if( Null.IsNullType( buffer, offset ) )
				{
					size = 1;
					return null;
				}

				var org_offset = offset;
				var factory = (IMrsBinaryFactory<object>)provider.GetTypeFactory(typeof(object));
				// Decodes the count and moves offset past the header so that element reading
				// starts right after it.
				var count = GetObjArrayHeaderInfo( buffer, offset, out size );
				offset += size;

				// 各要素は最低 1 バイトを占めるため、残りのバッファ長を超える要素数は不正
				if( count > (long)buffer.Length - offset ){
					throw new System.InvalidProgramException(string.Format("Error: Invalid array length ({0})", count));
				}

				var value = new object[ count ];
				// Each element is dispatched on its own type byte, so a single array can mix value
				// kinds.
				for( int i = 0 ; i < value.Length ; ++i ){
					value[ i ] = factory.Deserialize( provider, buffer, offset, out size );
					offset += size;
				}
				size = offset - org_offset;
				return value;
			}
		
			/// <summary>
			/// Chooses the shortest header for the count and returns its length in bytes;
			/// CheckWriteBuffer receives that length before any write, and because buffer is passed
			/// by ref the caller sees whatever array it leaves there.
			/// </summary>
			public static int SetObjArrayHeaderInfo( ref byte[] buffer, int offset, uint write_count )
			{
				if( write_count == 0 ){
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
					buffer[ offset ] = MrsRpcTypeCode.ObjArrayLen4;
					return 1;
				}else if( write_count <= 15 ){
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 1 );
					buffer[ offset ] = (byte)( 0x80 | write_count );
					return 1;
				}else if( write_count <= 255 ){
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 2 );
					buffer[ offset++ ] = (byte)0x79;
					buffer[ offset++ ] = (byte)write_count;
					return 2;
				}else if( write_count <= 65535 ){
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 3 );
					buffer[ offset++ ] = (byte)0x7a;
					buffer[ offset++ ] = (byte)write_count;
					buffer[ offset++ ] = (byte)( write_count >> 8 );
					return 3;
				}else{
					MrsBufferCheck.CheckWriteBuffer( ref buffer, offset, 5 );
					buffer[ offset++ ] = (byte)0x7b;
					buffer[ offset++ ] = (byte)write_count;
					buffer[ offset++ ] = (byte)( write_count >> 8 );
					buffer[ offset++ ] = (byte)( write_count >> 16 );
					buffer[ offset++ ] = (byte)( write_count >> 24 );
					return 5;
				}
			}

			/// <summary>
			/// Reverses SetObjArrayHeaderInfo, returning the element count and reporting the header
			/// length in size.
			/// </summary>
			public static uint GetObjArrayHeaderInfo( byte[] buffer, int offset, out int size )
			{
				byte type_code = buffer[ offset ];
				byte type_code2 = type_code;
				switch( type_code2 ){
				case 0x79:
					size = 2;
					return buffer[ offset + 1 ];
				case 0x7a: 
					size = 3;
					return (uint)buffer[ offset + 2 ] << 8 | (uint)buffer[ offset + 1 ];
				case 0x7b: 
					size = 5;
					return (uint)buffer[ offset + 4 ] << 24 |
							(uint)buffer[ offset + 3 ] << 16 | 
							(uint)buffer[ offset + 2 ] << 8 |
							(uint)buffer[ offset + 1 ];
				default:	
					// Clearing bit 7 leaves the count, for example 0x8a gives 10.
					if( type_code > 0x80 && type_code <= 0x8f ){
						size = 1;
						return (uint)type_code & 0xffffff7f;
					}
					// Any other byte, 0x80 included, reads as a zero-element header that takes one
					// byte.
					size = 1;
					return 0;
				}
			}
		}		//internalclass
	}
}

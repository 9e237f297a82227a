/*
 * Writes and reads map-shaped values in a compact binary form: a header holding the entry count,
 * then each key and value in turn. MrsMapHelper encodes and decodes that header, and the two
 * dictionary factories wrap it around their per-entry loops. The non-generic factory sends keys
 * and values through the object factory; the generic one uses the factories the provider returns
 * for TKey and TValue. MrsIDictionaryPortalFactory maps requested types to these factories and
 * builds and caches generic dictionary and array factories by reflection the first time a
 * qualifying type is asked for. Every Serialize returns the bytes it wrote and every Deserialize
 * reports the bytes it consumed through size, so callers advance their offset by these amounts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MrsFoundationLibrary.Serialize {

	#region MrsMapHelper

	internal sealed class MrsMapHelper {
		/// <summary>
		/// Writes the count header at offset and returns its length, so the caller must have room
		/// for up to five bytes. Counts up to 15 fit in the marker byte itself, and larger ones
		/// take a marker followed by one, two or four little-endian bytes. For example 5 gives the
		/// single byte 0x95, and 300 gives 0xa1, 0x2c, 0x01 with a return of 3.
		/// </summary>
		public static int SetMapHeaderInfo(ref byte[] buffer, int offset, uint write_count) {
			// A zero count is rejected, so this writer never produces a zero header.
			if (write_count == 0) {
				throw new ArgumentException("Error: array header is zero.");
			}
			if (write_count <= 15) {
				buffer[offset] = (byte)(0x90 | write_count);
				return 1;
			} else if (write_count <= byte.MaxValue) {
				buffer[offset] = 0xa0;
				buffer[offset + 1] = (byte)write_count;
				return 2;
			} else if (write_count <= ushort.MaxValue) {
				buffer[offset] = 0xa1;
				buffer[offset + 1] = (byte)write_count;
				buffer[offset + 2] = (byte)(write_count >> 8);
				return 3;
			} else {
				buffer[offset] = 0xa2;
				buffer[offset + 1] = (byte)write_count;
				buffer[offset + 2] = (byte)(write_count >> 8);
				buffer[offset + 3] = (byte)(write_count >> 16);
				buffer[offset + 4] = (byte)(write_count >> 24);
				return 5;
			}
		}

		/// <summary>
		/// Reverses SetMapHeaderInfo: it returns the count and sets size to the header length to
		/// skip. A byte from 0x91 to 0x9f yields its low four bits, so 0x95 gives 5 with size 1.
		/// </summary>
		public static uint GetMapHeaderInfo(byte[] buffer, int offset, out int size) {
			var header = buffer[offset];
			switch (header) {
				case 0xa0:
					size = 2;
					return buffer[offset + 1];

				case 0xa1:
					size = 3;
					return (uint)(buffer[offset + 2] << 8 | buffer[offset + 1]);

				case 0xa2:
					size = 5;
					return (uint)buffer[offset + 4] << 24 | (uint)buffer[offset + 3] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 1];

				default:
					if (header > 0x90 && header <= 0x9f) {
						size = 1;
						return (uint)(header & (~0x90));
					} else {
						size = 1;
						return 0;
					}
			}
		}
	}
	#endregion

	#region MrsIDictionaryPortalFactory

	internal sealed class MrsIDictionaryPortalFactory : IMrsTypeProvider {

		#region Static Property

		public static readonly MrsIDictionaryPortalFactory Factory = new MrsIDictionaryPortalFactory();

		/// <summary>
		/// Type-to-factory table preloaded for Hashtable and Hashtable arrays, extended by
		/// GetFactory as generic dictionary types are resolved, and shared by all callers.
		/// </summary>
		static readonly Dictionary<Type, IMrsBinaryFactory> Factories = new Dictionary<Type, IMrsBinaryFactory>() {
			{typeof(Hashtable), MrsIDictionaryFactory<Hashtable>.Factory},
			{typeof(Hashtable[]), MrsGenericArrayFactory<Hashtable>.Factory}
		};

		static MrsIDictionaryPortalFactory() {
			AddFactory<Hashtable>(MrsIDictionaryFactory<Hashtable>.Factory);
			AddFactory<Hashtable[]>(MrsGenericArrayFactory<Hashtable>.Factory);
		}

		private static void AddFactory<T>(IMrsBinaryFactory factory) {
			Factories[typeof(T)] = factory;
		}

		private static void AddFactory(Type type, IMrsBinaryFactory factory) {
			Factories[type] = factory;
		}

		#endregion

		/// <summary>
		/// Plain lookup by type with no reflection fallback, so it returns null for anything not
		/// yet registered.
		/// </summary>
		public IMrsBinaryFactory GetTypeFactory(Type type) {
			IMrsBinaryFactory factory;
			if (!Factories.TryGetValue(type, out factory)) {
				return null;
			} else {
				return factory;
			}
		}

		/// <summary>
		/// On a miss it builds a factory only for a generic dictionary type or an array of one, and
		/// caches it so reflection runs once per type. Any other unknown type yields null.
		/// </summary>
		public IMrsBinaryFactory<T> GetFactory<T>() {
			IMrsBinaryFactory factory = null;
			var type = typeof(T);

			if (!Factories.TryGetValue(type, out factory)) {
				//IDictionary<TKey,TValue>の実装型の場合
				if (type.GetGenericArguments().Length == 2 && type.GetInterfaces().Any(i => i.IsConstructedGenericType() && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) && type.GetConstructors().Any(f => f.GetParameters().Length == 0)) {
					if (!Factories.TryGetValue(type, out factory)) {
						// The key and value types are taken from the type's own two generic
						// arguments, in order.
						var key_type = type.GetGenericArguments()[0];
						var value_type = type.GetGenericArguments()[1];
						var type_factory = typeof(MrsGenericDictionaryFactory<,,>).MakeGenericType(type, key_type, value_type);
						factory = (IMrsBinaryFactory)Activator.CreateInstance(type_factory);
						Factories[type] = factory;
					}
					return (IMrsBinaryFactory<T>)factory;
				}
				//Arrayの場合
				if (type.IsArray) {
					var element_type = type.GetElementType();
					if (element_type.GetGenericArguments().Length == 2 && element_type.GetInterfaces().Any(i => i.IsConstructedGenericType() && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) && element_type.GetConstructors().Any(f => f.GetParameters().Length == 0)) {
						if (!Factories.TryGetValue(type, out factory)) {
							var type_factory = typeof(MrsGenericArrayFactory<>).MakeGenericType(element_type);
							factory = (IMrsBinaryFactory)Activator.CreateInstance(type_factory);
							Factories[type] = factory;
						}
						return (IMrsBinaryFactory<T>)factory;
					}
				}
			}
			return (IMrsBinaryFactory<T>)factory;
		}
	}

	#endregion

	#region MrsIDictionaryFactory

	/// <summary>
	/// IDictionaryのアンボクシングファクトリクラス
	/// </summary>
	/// <typeparam name="T">IDictionaryの実装型</typeparam>
	/// <remarks>
	///		本フレームワークではboxingされているIDictionaryを扱わない
	/// </remarks>
	internal sealed class MrsIDictionaryFactory<T> : IMrsBinaryFactory, IMrsBinaryFactory<T> where T : IDictionary {
		#region Static Property

		public static readonly MrsIDictionaryFactory<T> Factory = new MrsIDictionaryFactory<T>();
		/// <summary>
		/// Builds each new dictionary through Activator, so T must have a public parameterless
		/// constructor.
		/// </summary>
		public static readonly Func<T> CreateInstance = () => { return (T)Activator.CreateInstance(typeof(T)); };

		#endregion

		/// <summary>
		/// A null dictionary is written as the null marker; otherwise it writes the header, then
		/// alternating keys and values, and returns the total bytes written.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value) {
			if (value == null) {
				return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
			}
			var original_offset = offset;
			// Reserves room for the largest, five-byte header before writing it.
			MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
			offset += MrsMapHelper.SetMapHeaderInfo(ref buffer, offset, (uint)value.Count);
			foreach (DictionaryEntry entry in value) {
				offset += MrsObjectPortalFactory.InternalObjectFactory.Factory.Serialize(provider, ref buffer, offset, entry.Key);
				offset += MrsObjectPortalFactory.InternalObjectFactory.Factory.Serialize(provider, ref buffer, offset, entry.Value);
			}
			return offset - original_offset;
		}

		public T Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size) {
			var original_offset = offset;
			var read_count = MrsMapHelper.GetMapHeaderInfo(buffer, offset, out size);

			// A zero header returns a fresh empty instance, with size left at the header length.
			if (read_count == 0) {
				return CreateInstance();
			}

			offset += size;
			// A count larger than the bytes left is rejected before the entry array is allocated,
			// which bounds that allocation by the input size.
			if (read_count > (uint)(buffer.Length - offset)) {
				throw new ArgumentException("Error: map header exceeds buffer length.");
			}
			// All entries are decoded before the dictionary is created, so a failure part-way
			// throws without building a partial dictionary.
			var value = new System.Collections.DictionaryEntry[read_count];
			for (var index = 0; index < value.Length; index++) {
				value[index].Key = MrsObjectPortalFactory.InternalObjectFactory.Factory.Deserialize(provider, buffer, offset, out size);
				offset += size;
				value[index].Value = MrsObjectPortalFactory.InternalObjectFactory.Factory.Deserialize(provider, buffer, offset, out size);
				offset += size;
			}

			var dict = (IDictionary)CreateInstance();
			for (var index = 0; index < value.Length; index++) {
				// Entries go in through Add, so a repeated key fails as that dictionary's Add
				// does.
				dict.Add(value[index].Key, value[index].Value);
			}

			size = offset - original_offset;
			return (T)dict;
		}
	}

	#endregion

	#region MrsGenericDictionaryFactory

	/// <summary>
	/// IDictionary&lt;TKey,TValue&gt;アンボクシングファクトリクラス
	/// </summary>
	/// <typeparam name="T">IDictionary&lt;TKey,TValue&gt;の実装型</typeparam>
	/// <remarks>
	///		本フレームワークではboxingされているIDictionary&lt;TKey,TValue&gt;を扱わない
	/// </remarks>
	internal sealed class MrsGenericDictionaryFactory<T, TKey, TValue> : IMrsBinaryFactory, IMrsBinaryFactory<T> where T : IDictionary<TKey, TValue> {
		#region Static Property

		public static readonly MrsGenericDictionaryFactory<T, TKey, TValue> Factory = new MrsGenericDictionaryFactory<T, TKey, TValue>();
		public static readonly Func<T> CreateInstance = () => { return (T)Activator.CreateInstance(typeof(T)); };

		#endregion

		/// <summary>
		/// Same layout as the non-generic factory, but the writer and the reader must resolve TKey
		/// and TValue to matching factories for the bytes to round-trip.
		/// </summary>
		public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value) {
			if (value == null) {
				return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
			}
			var original_offset = offset;
			MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
			offset += MrsMapHelper.SetMapHeaderInfo(ref buffer, offset, (uint)value.Count);
			var key_factory = provider.GetFactory<TKey>();
			var value_factory = provider.GetFactory<TValue>();
			foreach (var pair in value) {
				offset += key_factory.Serialize(provider, ref buffer, offset, pair.Key);
				offset += value_factory.Serialize(provider, ref buffer, offset, pair.Value);
			}
			return offset - original_offset;
		}

		public T Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size) {
			var original_offset = offset;
			var read_count = (int)MrsMapHelper.GetMapHeaderInfo(buffer, offset, out size);

			// The dictionary is created first, so a zero count returns an empty instance with size
			// equal to the header length.
			var dict = CreateInstance();
			if (read_count == 0) {
				return dict;
			}

			offset += size;
			var key_factory = provider.GetFactory<TKey>();
			var value_factory = provider.GetFactory<TValue>();
			for (var read_index = 0; read_index < read_count; read_index++) {
				var key = key_factory.Deserialize(provider, buffer, offset, out size);
				offset += size;
				var value = value_factory.Deserialize(provider, buffer, offset, out size);
				offset += size;
				dict.Add(key, value);
			}

			size = offset - original_offset;
			return dict;
		}
	}

	#endregion

}

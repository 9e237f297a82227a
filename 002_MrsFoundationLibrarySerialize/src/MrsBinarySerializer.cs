/*
 * Keeps one reusable serialization buffer per thread and serializes List<T> as an array header
 * followed by each element, written by the element type's factory. The list factory falls back to
 * a default provider when none is given, and it reports the bytes written or consumed so callers
 * can advance their offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MrsFoundationLibrary.Serialize {
	/// <summary>
	/// シリアライズ用のスレッドごとの内部バッファ
	/// </summary>
	internal static class MrsInternalBuffer {
		public const int DefaultBufferSize = 65535;


		/// <summary>
		/// Each thread sees its own copy of this field, starting as null, which is why GetBuffer
		/// allocates lazily.
		/// </summary>
		[ThreadStatic]
		static byte[] s_internalBuffer;
		static MrsInternalBuffer() {
		}

		public static void Initialize() {
		}

		public static byte[] GetBuffer() {
			if (s_internalBuffer == null) {
				s_internalBuffer = new byte[DefaultBufferSize];
			}

			return s_internalBuffer;
		}

		public static void SetBuffer(byte[] buf) {
			s_internalBuffer = buf;
		}

		/// <summary>
		/// Returns a new empty array sized to the next multiple of DefaultBufferSize strictly above
		/// ref_size; for example 70000 gives 131070. Nothing is copied, and the array becomes the
		/// thread's buffer only if it is passed to SetBuffer.
		/// </summary>
		public static byte[] Resize(int ref_size) {
			int div = (ref_size / DefaultBufferSize) + 1;
			var new_size = DefaultBufferSize * div;
			return new byte[new_size];
		}
	}

	#region MrsListFactory

	internal class MrsListFactory<T> {
		public static readonly IMrsBinaryFactory<List<T>> Factory = new InternalListFactory();

		internal class InternalListFactory : IMrsBinaryFactory, IMrsBinaryFactory<List<T>> {
			static readonly IMrsTypeProvider DefaultProvider = MrsTypeFactoryProvider.ProviderInstance;

			#region IMrsPortalFactory<T> メンバ

			public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, List<T> value) {
				if (value == null) {
					//nullがあってもおかしくないけどとりあえず
					return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
				}

				var o = offset;
				if (provider == null)
					provider = DefaultProvider;

				var factory = provider.GetFactory<T>();
				offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Count);
				for (var i = 0; i < value.Count; i++) {
					offset += factory.Serialize(provider, ref buffer, offset, value[i]);
				}

				return offset - o;
			}

			public List<T> Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size) {
				if (Null.IsNullType(buffer, offset)) {
					size = 1;
					return null;
				}
				if (provider == null)
					provider = DefaultProvider;

				var factory = provider.GetFactory<T>();
				var o = offset;
				var ss = 0;
				var len = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out ss);
				// A zero-length header also decodes as null, consuming one byte.
				if (len == 0) {
					size = 1;
					return null;
				}
				// The count must not exceed the bytes left after the header, which bounds the
				// list's preallocated capacity.
				if (len > (uint)(buffer.Length - offset - ss)) {
					throw new ArgumentException("Error: array header exceeds buffer length.");
				}
				var result = new List<T>((int)len);
				offset += ss;
				for (uint i = 0; i < len; i++) {
					result.Add(factory.Deserialize(provider, buffer, offset, out ss));
					offset += ss;
				}
				size = offset - o;
				return result;
			}
			#endregion
		}

	}

	#endregion

}

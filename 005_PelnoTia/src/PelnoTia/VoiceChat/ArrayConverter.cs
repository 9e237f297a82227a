using System;
using System.Collections.Generic;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// Converts raw float PCM to bytes and back. Results are arrays kept per length and reused by
	/// the next call of the same length, like the encoder's shared buffer.
	/// </summary>
	internal static class ArrayConverter
	{
		private static Dictionary<int, byte[]> s_bytes;
		private static Dictionary<int, float[]> s_floats;

		public static void Initialize()
		{
			if(s_bytes == null){
				s_bytes = new Dictionary<int, byte[]>();
				s_floats = new Dictionary<int, float[]>();
			}
		}

		public static byte[] FloatArrayToByteArray(float[] data, int length)
		{
			byte[] result = Get(s_bytes, length * sizeof(float));
			Buffer.BlockCopy(data, 0, result, 0, result.Length);
			return result;
		}

		public static float[] ByteArrayToFloatArray(byte[] data, int size)
		{
			float[] result = Get(s_floats, size / sizeof(float));
			Buffer.BlockCopy(data, 0, result, 0, result.Length * sizeof(float));
			return result;
		}

		private static T[] Get<T>(Dictionary<int, T[]> cache, int length)
		{
			T[] array;
			if(!cache.TryGetValue(length, out array)){
				array = new T[length];
				cache[length] = array;
			}
			return array;
		}
	}
}

/*
 * P/Invoke bindings to the native ffmpeg_extensions library, for encoding frames on a host and
 * decoding them on a guest. Encoders and decoders are opaque native handles: create one, pass it
 * to each related call, and delete it with the matching Delete function when done. On the host,
 * Encode takes a pointer to raw pixels with input and output sizes plus rate settings, and
 * GetEncodedBytes and GetEncodedSize then give the result as a pointer and a length. On the guest,
 * Decode takes an encoded buffer and its size, UpdateTexture2D takes a pixel pointer and
 * dimensions, and GetDecodedSize reports the decoded size.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ImageDistribution
{
	public static class FFmpeg
	{
		/// <summary>
		/// エンコードのプリセットの速度
		/// </summary>
		public enum PresetRate
		{
			/// <summary>
			/// Members take implicit values from ULTRA_FAST = 0 up to PLACEBO = 9; if one is cast
			/// to an int for Encode's preset_rate, reordering them changes the number the native
			/// library receives.
			/// </summary>
			ULTRA_FAST, // エンコード速度を優先

			SUPER_FAST,
			VERY_FAST,
			FASTER,
			FAST,
			MEDIUM,
			SLOW,
			SLOWER,
			VERY_SLOW,
			PLACEBO, // 品質を優先
		};

		/// <summary>
		/// エンコーダーの生成
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CreateEncoder();

		/// <summary>
		/// デコーダーの生成
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CreateDecoder();

		/// <summary>
		/// エンコーダーの削除
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern void DeleteEncoder(IntPtr encoder);

		/// <summary>
		/// デコーダーの削除
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr DeleteDecoder(IntPtr decoder);

		/// <summary>
		/// Unity用のホスト側エンコーダーのプラグイン関数
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern void Encode(IntPtr encoder, int bitrate, int framerate, int gop_size, int gop_bframe, int thread_count, int preset_rate, int width, int height, IntPtr data, int outwidth, int outheight);

		/// <summary>
		/// エンコード済みの配列
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr GetEncodedBytes(IntPtr encoder);

		/// <summary>
		/// エンコード済みのサイズ
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetEncodedSize(IntPtr encoder);

		/// <summary>
		/// ゲスト側デコーダーのプラグイン関数
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern void Decode(IntPtr decoder, IntPtr data, int size, int width, int height);

		/// <summary>
		/// テクスチャ更新関数
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern void UpdateTexture2D(IntPtr decoder, IntPtr pixel, int width, int height);

		/// <summary>
		/// デコード済みのサイズ
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetDecodedSize(IntPtr decoder);

		/// <summary>
		/// Must be a const because DllImport attribute arguments have to be compile-time constants;
		/// every import in this class loads this library name.
		/// </summary>
		public const string DllName = "ffmpeg_extensions";
	}
}

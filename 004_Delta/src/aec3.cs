/*
 * Wraps the native aec3 library, which processes audio as 16-bit samples and reports echo return
 * loss metrics, a delay, a voice probability and loopback levels. Init passes the options in
 * first; then reference samples go in through UpdateRefFrame, recorded samples through
 * UpdateRecFrame, and Process writes the processed samples back into a managed array. Each buffer
 * call moves data through a temporary native block that it frees before returning. The remaining
 * methods read values straight from native state or pass a flag to it.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class Aec3
{
	/// <summary>
	/// Sent to aec3_init as its int value, so NONE is 0 and VERYHIGH is 4; reordering the members
	/// changes what the native side receives.
	/// </summary>
	public enum NoiseSuppressionLevel
	{
		NONE,
		LOW,
		MODERATE,
		HIGH,
		VERYHIGH
	}

	public const string DllName = "aec3";

	/// <summary>
	/// A frame's size in bytes follows from its sample count: 480 samples × 2 bytes = 960.
	/// </summary>
	public const int AEC3_SAMPLES_PER_FRAME = 480;
	public const int AEC3_BYTES_PER_FRAME = AEC3_SAMPLES_PER_FRAME * sizeof(short);

	/// <summary>
	/// Every import uses Cdecl, and flags cross as ints, 1 or 0, which the wrapper methods below
	/// produce from bools.
	/// </summary>
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern void aec3_init(int ns_level, int loopback_cancel, int useVAD);
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern void aec3_debug_print();
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern void aec3_enable_debug_recording();
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern void aec3_update_ref_frame(System.IntPtr buffer, int num);
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern void aec3_update_rec_frame(System.IntPtr buffer, int num);
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern void aec3_process(int delay_ms, System.IntPtr buffer, int num, int useNS);
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern double aec3_get_metrics_echo_return_loss();
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern double aec3_get_metrics_echo_return_loss_enhancement();
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern int aec3_get_metrics_delay_ms();
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern int aec3_get_noise_suppressor_diff();
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern float aec3_get_voice_probability();
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern void aec3_notify_key_pressed(int pressed);
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern float aec3_get_loopback_device_level();
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern int aec3_get_loopback_buffer_used();


	public struct Metrics
	{
		public double echo_return_loss;
		public double echo_return_loss_enhancement;
		public int delay_ms;
	}

	/// <summary>
	/// Fills the struct from three separate native calls in turn, so each field reflects native
	/// state at the moment of its own call.
	/// </summary>
	public static Metrics GetMetrics()
	{
		Metrics metrics;

		metrics.echo_return_loss = aec3_get_metrics_echo_return_loss();
		metrics.echo_return_loss_enhancement = aec3_get_metrics_echo_return_loss_enhancement();
		metrics.delay_ms = aec3_get_metrics_delay_ms();

		return metrics;
	}

	public static void Init(NoiseSuppressionLevel nslevel, bool loopbackCancel, bool useVAD)
	{
		aec3_init((int)nslevel, loopbackCancel ? 1 : 0, useVAD ? 1 : 0);
	}

	public static void EnableDebugRecording()
	{
		aec3_enable_debug_recording();
	}

	public static void EnableDebugPrint()
	{
		aec3_debug_print();
	}

	/// <summary>
	/// Copies the first num samples into a native block sized num × 2 bytes; samples must hold at
	/// least num elements or Marshal.Copy throws, and num goes to the native side as a sample
	/// count.
	/// </summary>
	public static void UpdateRefFrame(short[] samples, int num)
	{
		System.IntPtr buffer = Marshal.AllocCoTaskMem(num * sizeof(short));
		Marshal.Copy(samples, 0, buffer, num);
		aec3_update_ref_frame(buffer, num);
		Marshal.FreeCoTaskMem(buffer);
	}

	public static void UpdateRecFrame(short[] samples, int num)
	{
		System.IntPtr buffer = Marshal.AllocCoTaskMem(num * sizeof(short));
		Marshal.Copy(samples, 0, buffer, num);
		aec3_update_rec_frame(buffer, num);
		Marshal.FreeCoTaskMem(buffer);
	}

	/// <summary>
	/// Unlike the update methods, nothing is copied in: the native call fills the block, and its
	/// first num samples then overwrite samples, which must hold at least num elements.
	/// </summary>
	public static void Process(int delay_ms, short[] samples, int num, bool enableNoiseSuppression)
	{
		System.IntPtr buffer = Marshal.AllocCoTaskMem(num * sizeof(short));
		aec3_process(delay_ms, buffer, num, enableNoiseSuppression ? 1 : 0);
		Marshal.Copy(buffer, samples, 0, num);
		Marshal.FreeCoTaskMem(buffer);
	}

	public static float GetNoiseSuppressorDiff()
	{
		// Divides the native int by 32767, the largest short, giving a float; for example 16384
		// gives about 0.5.
		return aec3_get_noise_suppressor_diff() / 32767.0f;
	}

	public static float GetLoopbackDeviceLevel()
	{
		return aec3_get_loopback_device_level();
	}
	public static int GetLoopbackBufferUsed()
	{
		return aec3_get_loopback_buffer_used();
	}

	public static float GetVoiceProbability()
	{
		return aec3_get_voice_probability();
	}

	public static void NotifyKeyPressed(bool pressed)
	{
		aec3_notify_key_pressed(pressed ? 1 : 0);
	}
};

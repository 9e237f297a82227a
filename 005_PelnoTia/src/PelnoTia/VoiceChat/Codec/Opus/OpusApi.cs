/*
 * Declares the calls into the native "opus" library, all using the cdecl convention. An encoder
 * handle comes back from opus_encoder_create, with the error code written to the out parameter.
 * That handle is passed as st to the ctl and encode calls and freed with opus_encoder_destroy.
 * Decoder handles follow the same create, use and destroy order. The ctl overloads stand in for
 * the C variadic ctl function: one form takes only a request, one passes an int value in, and one
 * reads an int back through an out parameter.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PelnoTia.VoiceChat.Codec.Opus{
	//! Opus API
	public class OpusApi{
		// encode
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern IntPtr opus_encoder_create( int  Fs, int channels, int application, out IntPtr error);
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern void opus_encoder_destroy( IntPtr encoder );
		/// <summary>
		/// Which overload is bound depends on the request. A setter request needs the int form and
		/// a getter request needs the out int form, because the native side reads or writes that
		/// argument according to the request code.
		/// </summary>
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_encoder_ctl( IntPtr st, CTLs request);
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_encoder_ctl( IntPtr st, CTLs request, int value);
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_encoder_ctl( IntPtr st, CTLs request, out int value); 
		/// <summary>
		/// This overload writes its packet to a raw pointer rather than a managed array. The caller
		/// must supply memory of at least max_data_bytes that stays fixed during the call.
		/// </summary>
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_encode( IntPtr st, short[] pcm, int frame_size, IntPtr data, int max_data_bytes );
		/// <summary>
		/// frame_size counts samples per channel, and max_data_bytes caps the packet size. The
		/// return value is the number of bytes written to data, or a negative Opus error code.
		/// </summary>
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_encode_float( IntPtr st, float[] pcm, int frame_size, byte[] data, int max_data_bytes );
		
		// decode
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern IntPtr opus_decoder_create( int  Fs, int channels, out IntPtr error);
		/// <summary>
		/// Resets an existing decoder state in place for a new rate and channel count, without
		/// freeing and recreating the handle.
		/// </summary>
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_decoder_init( IntPtr st, int Fs, int channels );
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern void opus_decoder_destroy( IntPtr decoder );
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_decode( IntPtr st, byte[] data, int len, byte[] pcm, int frame_size, int decode_fec );
		/// <summary>
		/// A decode_fec value of 1 asks the decoder to rebuild the previous lost frame from forward
		/// error correction data in this packet. The result is the number of samples decoded per
		/// channel, or a negative error code.
		/// </summary>
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_decode_float( IntPtr st, byte[] data, int len, float[] pcm, int frame_size, int decode_fec);
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_decoder_ctl( IntPtr st, CTLs request);
		[DllImport("opus", CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int opus_decoder_ctl( IntPtr st, CTLs request, out int value);
		}
}

using System;
using System.Runtime.InteropServices;
using UnityEngine;
using PelnoTia;
using mev = PelnoTia.VoiceChat ;

using System.Runtime.InteropServices.ComTypes;
namespace Audio {
	internal enum ItemKind {
		Primary = 0,
		Secondary = 1
	}
	public struct RecordHeader {
		public int Size;
		public string Label;
		public System.Guid Key;
		public int Offset;
		public int Length;
		public int Flags;
		public uint Checksum;
	}

}
namespace PelnoTia.VoiceChat {
	using EncodeType = Codec.Opus.Application;
	using ERESULT = Codec.Opus.OpusError;
	#region Enums

	/// <summary>
	/// フレームサイズ(ミリ秒)
	/// </summary>
	public enum FrameSizeMs { FrameSize10ms = 10, FrameSize20ms = 20, FrameSize40ms = 40, FrameSize60ms = 60 }

	/// <summary>
	/// ターゲット識別子を決定する方法
	/// </summary>
	public enum NormerelTargets { All, Others, LimitedPlayer, AllInSession = All, OthersInSession = Others, LimitedNormerelPlayer = LimitedPlayer }

	/// <summary>
	/// ストリーム種別
	/// </summary>
	public enum StreamType { BROADCAST, MULTICAST }

	#endregion Enums

	//=========================================================================================
	// インターフェイス
	//=========================================================================================
	#region Interfaces

	/// <summary>
	/// IQueueManagement
	/// </summary>
	public interface IQueueManagement {
		/// <summary>
		/// 初期化
		/// </summary>
		void Initialize();
	}

	/// <summary>
	/// IRoomClient
	/// </summary>
	public interface IRoomClient {
		/// <summary>
		/// Registers the handler that receives voice for the given player. The callback's argument
		/// types match SendVoice's parameters, voice and voice_size. Only the first int bytes of
		/// the byte array should be treated as payload.
		/// </summary>
		void SetReceiveVoiceEvent(NormerelPlayer player, Action<object[], byte[], int> func);
		/// <summary>
		/// SendVoice
		/// </summary>
		void SendVoice(IVoiceTarget voiceTarget
													, NormerelTargets target, int[] targetIds,
														bool reliable, bool encrypt, object[] parameters,
														byte[] voice, int voice_size);
	}
	/// <summary>
	/// IVoiceTarget
	/// </summary>
	public interface IVoiceTarget {
		/// <summary>
		/// IsLocal
		/// </summary>
		bool IsLocal { get; set; }
		/// <summary>
		/// TargetPlayer
		/// </summary>
		NormerelPlayer TargetPlayer { get; set; }
	}



	#endregion Interfaces

}
namespace PelnoTia.VoiceChat.Codec.Opus {
	/// <summary>
	/// エンコーダの目的+モードの指定に利用
	/// </summary>
	public enum Application { VoIP = 2048, Audio = 2049, Restricted_LowDelay = 2051 }

	/// <summary>
	/// These request codes are passed to the Opus encoder and decoder ctl calls. Most come in
	/// pairs: an even SET code followed by the odd GET code. The numbers must match the native
	/// library exactly, because the native side checks them and not these names.
	/// </summary>
	public enum CTLs {
		/// <summary>
		/// Sets the encoding mode
		/// </summary>
		OPUS_SET_APPLICATION_REQUEST = 4000,
		/// <summary>
		/// Gets the encoding mode
		/// </summary>
		OPUS_GET_APPLICATION_REQUEST = 4001,

		/// <summary>
		/// This sets the bitrate of the encoding stream in bits
		/// Follow the constants OPUS_BITRATE_MAX AND OPUS_AUTO
		/// </summary>
		OPUS_SET_BITRATE_REQUEST = 4002,
		/// <summary>
		/// This gets the bitrate of the encoding stream in bits
		/// </summary>
		OPUS_GET_BITRATE_REQUEST = 4003,

		/// <summary>
		/// Sets the maximum bandpass that the encoder can select. Use this to enforce a certain audio bandwidth
		/// </summary>
		OPUS_SET_MAX_BANDWIDTH_REQUEST = 4004,
		/// <summary>
		/// Gets the maximum bandpass that the encoder can select. Use this to enforce a certain audio bandwidth
		/// </summary>
		OPUS_GET_MAX_BANDWIDTH_REQUEST = 4005,

		/// <summary>
		/// Whether the encoder is CBR or VBR
		/// </summary>
		OPUS_SET_VBR_REQUEST = 4006,
		/// <summary>
		/// Whether the encoder is CBR or VBR
		/// </summary>
		OPUS_GET_VBR_REQUEST = 4007,

		/// <summary>
		/// Sets the encoder's bandpass to a specific value
		/// Setting this ensures that the encoder does not use any bandpass more than specified
		/// Values of OPUS_AUTO and OPUS_BANDWIDTH_* as parameters would be used to allow the decoder to 
		/// decide the amount of bandpass to utilize
		/// </summary>
		OPUS_SET_BANDWIDTH_REQUEST = 4008,
		/// <summary>
		/// Gets the encoder's bandpass configuration
		/// </summary>
		OPUS_GET_BANDWIDTH_REQUEST = 4009,

		/// <summary>
		/// Sets the limit on computerational expense the encoder can utilize
		/// Value must be between 0 and 10, inclusive
		/// </summary>
		OPUS_SET_COMPLEXITY_REQUEST = 4010,
		/// <summary>
		/// Returns the complexity setting of the encoder
		/// </summary>
		OPUS_GET_COMPLEXITY_REQUEST = 4011,

		/// <summary>
		/// Sets whether to enable in-band Forward Error Correction
		/// Value can be 1 (Enable) or 0 (Disable); Disabled by default
		/// Only works in SILK or Hybrid modes
		/// </summary>
		OPUS_SET_INBAND_FEC_REQUEST = 4012,
		/// <summary>
		/// Returns the Forward Error Level setting of the encoder
		/// </summary>
		OPUS_GET_INBAND_FEC_REQUEST = 4013,

		/// <summary>
		/// Sets the Packet Loss percentage
		/// Determines how much bitrate to set aside between the actual content and the FEC
		/// </summary>
		OPUS_SET_PACKET_LOSS_PERC_REQUEST = 4014,
		/// <summary>
		/// Returns the packet loss percentage currently configured on the encoder.
		/// </summary>
		OPUS_GET_PACKET_LOSS_PERC_REQUEST = 4015,

		/// <summary>
		/// Sets whether to enable DTX
		/// </summary>
		OPUS_SET_DTX_REQUEST = 4016,
		/// <summary>
		/// Gets whether DTX is enabled or not
		/// </summary>
		OPUS_GET_DTX_REQUEST = 4017,


		/// <summary>
		/// Sets whether to enable Constrained VBR
		/// Only works when the encoder type is VBR
		/// Based off the val (boolean), the encoder becomes CVBR or VBR
		/// </summary>
		OPUS_SET_VBR_CONSTRAINT_REQUEST = 4020,
		/// <summary>
		/// Gets whether Constrained VBR is active or not
		/// </summary>
		OPUS_GET_VBR_CONSTRAINT_REQUEST = 4021,

		/// <summary>
		/// Sets number of channels the encoder is configured to use
		/// </summary>
		OPUS_SET_FORCE_CHANNELS_REQUEST = 4022,
		/// <summary>
		/// Gets number of channels the encoder is configured to use
		/// </summary>
		OPUS_GET_FORCE_CHANNELS_REQUEST = 4023,

		/// <summary>
		/// Sets the type of signal being encoded
		/// </summary>
		OPUS_SET_SIGNAL_REQUEST = 4024,
		/// <summary>
		/// Gets the type of signal being encoded
		/// </summary>
		OPUS_GET_SIGNAL_REQUEST = 4025,

		/// <summary>
		/// Gets the total samples of delay added by the entire codec
		/// Can be queried by the user only after init
		/// Value is integer in read-only format
		/// </summary>
		OPUS_GET_LOOKAHEAD_REQUEST = 4027,

		/// <summary>
		/// Resets the encoder|decoder state to initialized or post-init state
		/// </summary>
		OPUS_RESET_STATE = 4028,

		/// <summary>
		/// Gets the sample rate of be the decoding|encoding pipeline
		/// </summary>
		OPUS_GET_SAMPLE_RATE_REQUEST = 4029,

		/// <summary>
		///  final state of the codec's entropy coder
		/// Used for testing purposes
		/// The encoder and decoder both need to have valid final states in order for the test to pass
		/// </summary>
		OPUS_GET_FINAL_RANGE_REQUEST = 4031,

		/// <summary>
		/// Gives pitch of the last decoded frame, if available
		/// Useful for decoders that support lost packet concealment
		/// </summary>
		OPUS_GET_PITCH_REQUEST = 4033,

		/// <summary>
		/// Configures decoding gain in Q8.8 format
		/// Applied on the final coded pipeline 
		/// Values between -32768 and 32767 would be decoded output correctly
		/// Any outside the range would be clipped
		/// </summary>
		OPUS_SET_GAIN_REQUEST = 4034,
		/// <summary>
		/// Gets the decoding gain in Q8.8 format
		/// </summary>
		OPUS_GET_GAIN_REQUEST = 4045,


		/// <summary>
		/// Configures the depth of the input signal
		/// 16 | 24 bits only
		/// </summary>
		OPUS_SET_LSB_DEPTH_REQUEST = 4036,
		/// <summary>
		///  Gets the depth of the signal being decoded
		/// </summary>
		OPUS_GET_LSB_DEPTH_REQUEST = 4037,

		/// <summary>
		/// Gets the duration of the last decoded packet
		/// </summary>
		OPUS_GET_LAST_PACKET_DURATION_REQUEST = 4039,

		/// <summary>
		/// Updates the encoder's knowledge of the delay added by the entire codec pipeline
		/// </summary>
		OPUS_SET_EXPERT_FRAME_DURATION_REQUEST = 4040,
		/// <summary>
		/// Gets the encoder's configured frame size
		/// </summary>
		OPUS_GET_EXPERT_FRAME_DURATION_REQUEST = 4041,

		/// <summary>
		/// Configures the encoder's intra frame prediction.Used in determining the energy of the quantized signal
		/// Should be disabled (set to 1) if the stream is going to be intermittent packets.
		/// </summary>
		OPUS_SET_PREDICTION_DISABLED_REQUEST = 4042,
		/// <summary>
		/// Gets the encoder's configured prediticion status
		/// </summary>
		OPUS_GET_PREDICTION_DISABLED_REQUEST = 4043
	}
	/// <summary>
	/// 圧縮転送レートプリセット
	/// </summary>
	public enum CompressedBitRatePreset {
		/// <summary>
		/// Only the order of the members is shown here. Code that converts this enum to an int
		/// depends on that order, so new presets should be appended.
		/// </summary>
		MusicHigh,
		MusicMidium,
		MusicLow,
		VoipHigh,
		VoipLow,
		Free,
	}
	/// <summary>
	/// サンプリングレートプリセットデコーダ用
	/// </summary>
	public enum DecodeSamplingRatePreset {
		/// <summary>
		/// Ordinal values run 0 to 4 and are not the rates themselves. Decoding at 48000 Hz with a
		/// 20 ms frame means 48000 × 0.02 = 960 samples per channel.
		/// </summary>
		Preset_48000Hz,
		Preset_24000Hz,
		Preset_16000Hz,
		Preset_12000Hz,
		Preset_8000Hz,
	}
	/// <summary>
	/// Used for specifying a control capability
	/// VBR, bitrate, etc.
	/// </summary>
	public enum EncCtlValue {
		/// <summary>
		/// Macro that instructs the encoder to choose the most value for bitrate
		/// </summary>
		Opus_Auto = -1000,
		/// <summary>
		/// Configures the maximum bitrate for the encoder
		/// </summary>
		Opus_Bitrate_Max = -1,
	}
	/// <summary>
	/// エンコードモード指定
	/// </summary>
	public enum EncodeMode {
		/// <summary>
		/// Only the order is shown. Choosing CONSTRAINED_VBR has an effect only when VBR is
		/// enabled, as the OPUS_SET_VBR_CONSTRAINT_REQUEST note above states.
		/// </summary>
		CBR,
		VBR,
		CONSTRAINED_VBR,
	}
	/// <summary>
	/// 帯域を表す?
	/// </summary>
	public enum OpusBandwidth {
		/// <summary>
		/// These numbers are the values Opus expects as arguments to the bandwidth requests. They
		/// are sent as is, so they must not be renumbered.
		/// </summary>
		NarrowBand = 1101,
		MediumBand = 1102,
		WideBand = 1103,
		SuperWideBand = 1104,
		FullBand = 1105,
	}
	/// <summary>
	/// Opusのエラー
	/// </summary>
	public enum OpusError {
		/// <summary>
		/// No known errors
		/// </summary>
		Ok = 0,
		/// <summary>
		/// Bad argument passed to the method 
		/// </summary>
		BadArg = -1,
		/// <summary>
		/// Buffer is too small
		/// </summary>
		BufferTooSmall = -2,
		/// <summary>
		/// Internal error
		/// </summary>
		InternalError = -3,
		/// <summary>
		/// Corrupted data. 
		/// </summary>
		InvalidPacket = -4,
		/// <summary>
		/// Invalid/unsupported request
		/// </summary>
		Unimplemented = -5,
		/// <summary>
		/// Invalid encoder/decoder state
		/// </summary>
		InvalidState = -6,
		/// <summary>
		/// Memory allocation failed
		/// </summary>
		AllocFail = -7,
	}
	/// <summary>
	/// シグナル種別
	/// </summary>
	public enum OpusSignal {
		/// <summary>
		/// These are the values passed with OPUS_SET_SIGNAL_REQUEST. They must stay 3001 and 3002
		/// to match the native library.
		/// </summary>
		Voice = 3001,
		Music = 3002,
	}
	/// <summary>
	/// サンプリングレートプリセットコーデック用
	/// </summary>

	public enum SampligRatePreset {
		/// <summary>
		/// Only the order is shown. Free comes last, so presets added before it shift its ordinal
		/// value.
		/// </summary>
		Full,
		SuperWide,
		Wide,
		Medium,
		Narrow,
		SuperNarrow,
		Free,
	}
}

/*
 * Besides plain settings properties, the class raises onChangeBandWidth from the BandWidth setter
 * and converts presets. The decode preset returned by GetSamplingRate can be passed to
 * GetDecodeSamplingRate to get the decode rate in Hz.
 */
using System;

namespace PelnoTia.VoiceChat.Codec.Opus{
	/// <summary>
	/// Opus settings shared by the microphone (encode) and the streaming player (decode).
	/// </summary>
	public class OpusCodec{
		public Application Application { get; set; }
		public OpusSignal OpusSignal { get; set; }
		public EncodeMode EncodeMode { get; set; }
		public int CompressedBitRate { get; set; }
		public SamplingRateInfo SamplingRateInfo { get; set; }
		public int Complexity { get; set; }
		public FrameSizeMs FrameSizeMs { get; set; }
		/// <summary>
		/// Channels and BitsPerSample start at 1 and 16; the other properties start at their type's
		/// default.
		/// </summary>
		public int Channels { get; set; } = 1;
		public int BitsPerSample { get; set; } = 16;

		//! called with the new bandwidth when BandWidth changes
		public Action<OpusBandwidth> onChangeBandWidth;

		OpusBandwidth m_bandWidth = OpusBandwidth.WideBand;
		public OpusBandwidth BandWidth{
			get{
				return m_bandWidth;
			}
			set{
				// Compared before assigning, so the callback fires only on a real change and sees
				// the field already updated; setting WideBand on a fresh instance fires nothing.
				bool changed = m_bandWidth != value;
				m_bandWidth = value;
				if(changed && onChangeBandWidth != null){
					onChangeBandWidth(value);
				}
			}
		}

		//! encode rate and decode preset of a preset, named after the Opus bandwidths; Free keeps the current ones
		public SamplingRateInfo GetSamplingRate(SampligRatePreset preset)
		{
			switch(preset){
				case SampligRatePreset.Full: return new SamplingRateInfo{encodeSamplingRate = 48000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_48000Hz};
				case SampligRatePreset.SuperWide: return new SamplingRateInfo{encodeSamplingRate = 24000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_24000Hz};
				case SampligRatePreset.Wide: return new SamplingRateInfo{encodeSamplingRate = 16000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_16000Hz};
				case SampligRatePreset.Medium: return new SamplingRateInfo{encodeSamplingRate = 12000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_12000Hz};
				// Narrow and SuperNarrow share 8000 Hz.
				case SampligRatePreset.Narrow:
				case SampligRatePreset.SuperNarrow: return new SamplingRateInfo{encodeSamplingRate = 8000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_8000Hz};
				default: return SamplingRateInfo;
			}
		}

		public int GetDecodeSamplingRate(DecodeSamplingRatePreset preset)
		{
			switch(preset){
				case DecodeSamplingRatePreset.Preset_48000Hz: return 48000;
				case DecodeSamplingRatePreset.Preset_24000Hz: return 24000;
				case DecodeSamplingRatePreset.Preset_12000Hz: return 12000;
				case DecodeSamplingRatePreset.Preset_8000Hz: return 8000;
				// Unlisted presets, including Preset_16000Hz, fall through to 16000 Hz.
				default: return 16000;
			}
		}
	}
}

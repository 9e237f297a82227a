namespace PelnoTia.VoiceChat.Codec.Opus{
	/// <summary>
	/// Capture/encode sampling rate and the decoder's rate preset.
	/// </summary>
	public struct SamplingRateInfo{
		public int encodeSamplingRate;
		public DecodeSamplingRatePreset decodeSamplingRate;
	}
}

using System;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// Sampling rate conversion of captured frames.
	/// </summary>
	internal static class NormerelAudioConverter
	{
		//! fills output (at outputRate) from input (at inputRate) by linear interpolation; null if it cannot
		public static float[] Resample(float[] input, int inputRate, float[] output, int outputRate)
		{
			if(input == null || output == null || input.Length == 0 || inputRate <= 0 || outputRate <= 0){
				return null;
			}
			double step = (double)inputRate / outputRate;
			int last = input.Length - 1;
			for(int i = 0; i < output.Length; i++){
				double pos = i * step;
				int index = Math.Min((int)pos, last);
				float a = input[index];
				float b = input[Math.Min(index + 1, last)];
				output[i] = a + (b - a) * (float)(pos - index);
			}
			return output;
		}
	}
}

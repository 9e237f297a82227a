public partial class DebugRefSound
{
	/// <summary>
	/// Shared read index; must stay below samples.Length when a sample is read.
	/// </summary>
	public static int curPos;

	public static short[] samples;

	public static float GetNextSample()
	{
		float result = Util.S16ToFloat(samples[curPos]);
		curPos++;
		// Wrap to zero so playback loops; with 100 samples, index 99 returns to 0.
		if (curPos >= samples.Length)
		{
			curPos = 0;
		}
		return result;
	}
}

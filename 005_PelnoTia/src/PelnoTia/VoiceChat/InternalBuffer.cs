namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// The one buffer that encoded frames are copied into before they are sent.
	/// </summary>
	internal static class InternalBuffer
	{
		public static byte[] Buffer { get; private set; }

		public static void Initialize()
		{
			if(Buffer == null){
				Buffer = new byte[Audio.OpusEncoder.MaxPacketSize];
			}
		}
	}
}

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// Marks a voice chat component.
	/// </summary>
	public interface IVoiceChatBase
	{
	}
}

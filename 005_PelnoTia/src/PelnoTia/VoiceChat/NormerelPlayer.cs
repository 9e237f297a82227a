namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// A player in the session, known by its ID.
	/// </summary>
	public class NormerelPlayer
	{
		public int ID { get; set; }
	}
}

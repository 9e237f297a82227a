/// <summary>
/// Selects one of five voice engines by value, numbered 0 to 4.
/// </summary>
public enum VoiceEngine
{
    GoogleTTS = 0,
    AITalk = 1,
    ReadSpeaker = 2,
    Coestation = 3,
    AzureTTS = 4,
}

/// <summary>
/// Four voice input states numbered 0 to 3, from Wait to Active.
/// </summary>
public enum StateVoiceInput
{
    Wait = 0,
    Pre = 1,
    Explain = 2,
    Active = 3,
}

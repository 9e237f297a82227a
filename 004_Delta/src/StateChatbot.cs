/// <summary>
/// Five chatbot states numbered 0 to 4, from Idle to Response.
/// </summary>
public enum StateChatbot
{
    Idle = 0,
    Wait = 1,
    Listen = 2,
    Load = 3,
    Response = 4,
}

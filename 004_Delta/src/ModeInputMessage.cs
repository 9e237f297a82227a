/// <summary>
/// Chooses text (0) or voice (1) as the message input mode.
/// </summary>
public enum ModeInputMessage
{
    Text = 0,
    Voice = 1,
}

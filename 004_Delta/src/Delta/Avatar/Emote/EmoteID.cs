namespace Delta.Avatar.Emote
{
    /// <summary>
    /// Bounds of the emote id ranges: normal emotes 1 to 9999, voice emotes 10001 to 19999.
    /// </summary>
    public enum EmoteID
    {
        EMOTE_01 = 1,
        EMOTE_9999 = 9999,
        EMOTE_VOICE_01 = 10001,
        EMOTE_VOICE_9999 = 19999,
    }
}

namespace cyvevik
{
    /// <summary>
    /// Voice data formats, numbered as a voice record's options value (ClientReceiver: 0..3); the
    /// engine names the Opus one without its 40 ms frame length.
    /// </summary>
    public enum AudioFormat
    {
        AUDIOFORMAT_OPUS_40MS_24KHZ_MONO = 0,
        AUDIOFORMAT_PCM_S16LE_24KHZ_MONO = 1,
        AUDIOFORMAT_PCM_S8_24KHZ_MONO = 2,
        AUDIOFORMAT_PCM_S16_12KHZ_MONO = 3,
        AUDIOFORMAT_OPUS_24KHZ_MONO = AUDIOFORMAT_OPUS_40MS_24KHZ_MONO,
    }
}

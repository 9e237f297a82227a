namespace IwSdk.Common
{
    /// <summary>
    /// Log levels of the bundle loader's messages; off until IWLog.OrLogLevel turns them on.
    /// </summary>
    public enum EngineLogFlag : ulong
    {
        LogAction = 1ul << 4,
        LogMemory = 1ul << 5,
    }
}

namespace IwSdk.Common
{
    /// <summary>
    /// Log levels by priority: High prints under the default mask.
    /// </summary>
    public static class LogPriority
    {
        public const ulong High = (ulong)IWLog.Access.DEFAULT;
    }
}

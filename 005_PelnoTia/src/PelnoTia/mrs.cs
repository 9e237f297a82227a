namespace PelnoTia {
    /// <summary>
    /// Time stamps for the voice chat's log lines.
    /// </summary>
    internal static class mrs {
        internal static class DateTime {
            /// <summary>
            /// The local time as text, ending in a space so a message can follow.
            /// </summary>
            internal static string Now() {
                return System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ");
            }
        }
    }
}

// Stands in for the native record library's time helper mrs.DateTime (its log time stamps).
namespace mrs
{
    public static class DateTime
    {
        /// <summary>The local time as the library's log lines print it.</summary>
        public static string Now()
        {
            return System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
        }
    }
}

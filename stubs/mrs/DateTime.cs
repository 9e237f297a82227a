// Stand-in for mrs.DateTime of the record library's C# helpers: the local time as text for log lines.
namespace mrs
{
    public static class DateTime
    {
        public static string Now()
        {
            return System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ");
        }
    }
}

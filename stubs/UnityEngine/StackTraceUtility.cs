// Stand-in for UnityEngine.StackTraceUtility: the managed stack of the calling thread, one frame a line.
namespace UnityEngine
{
    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return new System.Diagnostics.StackTrace(1, true).ToString().Replace("\r\n", "\n");
        }
    }
}

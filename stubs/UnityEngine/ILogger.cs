// Stand-in for UnityEngine.ILogger (Unity engine logger interface).
namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
    }
}

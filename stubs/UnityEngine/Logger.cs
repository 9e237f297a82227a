// Stand-in for UnityEngine.Logger (Unity engine logger behind Debug.unityLogger): writes to the console.
namespace UnityEngine
{
    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        /// <summary>
        /// Writes every message, ignoring logEnabled and filterLogType, which Unity's Logger checks
        /// first.
        /// </summary>
        public void Log(LogType logType, object message) => Debug.Write(logType, message?.ToString() ?? "Null", System.Environment.StackTrace);
        public void Log(object message) => Log(LogType.Log, message);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, $"{tag}: {message}");
        public void LogError(string tag, object message) => Log(LogType.Error, $"{tag}: {message}");
        public bool IsLogTypeAllowed(LogType logType) => logEnabled && (logType == LogType.Exception || logType <= filterLogType);
    }
}

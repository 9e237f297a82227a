// Stand-in for UnityEngine.Debug (Unity engine log): writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly Logger logger = new Logger();
        public static ILogger unityLogger => logger;

        internal static void Write(LogType type, string message, string stack)
        {
            if (!logger.IsLogTypeAllowed(type)) return;
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            Application.RaiseLog(message, stack, type);
        }
        static void Write(LogType type, object message) => Write(type, message?.ToString() ?? "Null", Environment.StackTrace);

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// Every context argument is ignored here; Unity uses it to select that object in the
        /// editor when the message is clicked.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString(), exception?.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        /// <summary>
        /// These asserts always run here; Unity's Assert calls exist only where UNITY_ASSERTIONS is
        /// defined.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
        /// <summary>
        /// Does nothing here; in Unity it pauses the editor.
        /// </summary>
        public static void Break() { }
    }
}

// Stand-in for UnityEngine.LogType (Unity engine log message kind).
namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
}

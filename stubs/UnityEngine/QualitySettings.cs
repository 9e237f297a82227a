// Stand-in for UnityEngine.QualitySettings: keeps its values.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static string[] names { get; } = { "Low", "Medium", "High" };
    }
}

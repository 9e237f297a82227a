// Stand-in for UnityEngine.QualitySettings: keeps its values.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 1f;
        public static int masterTextureLimit { get; set; }
        public static Rendering.RenderPipelineAsset renderPipeline { get; set; }
        public static string[] names { get; } = { "Low", "Medium", "High" };
        private static int level = 2;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
    }
}

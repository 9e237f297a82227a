// Stand-in for UnityEngine.Rendering.GraphicsSettings: the active pipeline asset, kept.
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
        public static RenderPipelineAsset defaultRenderPipeline { get { return renderPipelineAsset; } set { renderPipelineAsset = value; } }
        public static RenderPipelineAsset currentRenderPipeline { get { return QualitySettings.renderPipeline ?? renderPipelineAsset; } }
    }
}

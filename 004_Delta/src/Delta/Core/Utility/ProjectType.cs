namespace Delta.Core.Utility
{
    /// <summary>
    /// Names of AppConfig.ProjectId values by the product they build.
    /// </summary>
    public static class ProjectType
    {
        /// <summary>The xrcloud app, which AppStarter builds as the AppBuild project.</summary>
        public const AppConfig.ProjectId XRClound = AppConfig.ProjectId.AppBuild;
    }
}

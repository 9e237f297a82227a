namespace PelnoTia {
    /// <summary>
    /// アセンブリバージョン提供
    /// </summary>
    internal class MvcAssemblyVersion {
        /// <summary>
        /// アセンブリバージョン
        /// </summary>
        internal const string Version = "1.0.2.0";

        /// <summary>
        /// MEV表記バージョン
        /// </summary>
        internal const string InformationalVersion = "1.0.0.0";
    }
}

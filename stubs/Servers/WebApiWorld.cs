// Stands in for the asset bundle server the game web API's check_version points the client at
// (assetBundleServerUrl, by default this stand-in's "assetbundle/" folder): bundles are served by path.
namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Serves a bundle (a zip as the stand-in engine's AssetBundle reads it) at
        /// assetbundle/asset_bundle/download/PLATFORM/NAME; the platform's manifest bundle is named as the platform.</summary>
        public static void AddAssetBundle(string platform, string name, byte[] zip)
        {
            Handlers["assetbundle/asset_bundle/download/" + platform + "/" + name] = req => zip;
        }
    }
}

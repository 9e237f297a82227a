// Stands in for the asset bundle server the game web API's check_version points the client at
// (assetBundleServerUrl, by default this stand-in's "assetbundle/" folder): bundles are served by path; until a
// test serves its own, the Windows manifest lists no bundles (check_download names none either).
using System.IO;
using System.IO.Compression;
using System.Text;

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

        /// <summary>The Windows manifest bundle of a server that holds no bundles.</summary>
        [WebApi("assetbundle/asset_bundle/download/Windows/Windows")]
        static object EmptyManifest(WebApiRequest req)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (var w = zip.CreateEntry("AssetBundleManifest.json").Open())
                w.Write(Encoding.UTF8.GetBytes("{\"bundles\": {}}"));
            return ms.ToArray();
        }
    }
}

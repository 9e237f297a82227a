// Stands in for SteamVR's bundled Json.NET (Valve.Newtonsoft.Json), over the Newtonsoft.Json package.
namespace Valve.Newtonsoft.Json
{
    public static class JsonConvert
    {
        public static string SerializeObject(object value, Formatting formatting)
        {
            return global::Newtonsoft.Json.JsonConvert.SerializeObject(value, (global::Newtonsoft.Json.Formatting)formatting);
        }
    }
}

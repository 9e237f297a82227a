// Stands in for SteamVR's bundled Json.NET Formatting (same values as Newtonsoft.Json.Formatting).
namespace Valve.Newtonsoft.Json
{
    public enum Formatting
    {
        None = 0,
        Indented = 1
    }
}

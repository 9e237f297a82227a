// Stands in for Vuplex's BridgeMessage and StringBridgeMessage: a message a page posts is JSON with a "type"
// and a "value"; these read them back.
using Newtonsoft.Json.Linq;

namespace Vuplex.WebView
{
    public class BridgeMessage
    {
        public string type;

        public static string ParseType(string serializedMessage)
        {
            return Parse(serializedMessage)?["type"]?.ToString();
        }

        internal static JObject Parse(string serializedMessage)
        {
            try { return JObject.Parse(serializedMessage); }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }
    }

    public class StringBridgeMessage : BridgeMessage
    {
        public string value;

        public static string ParseValue(string serializedMessage)
        {
            return Parse(serializedMessage)?["value"]?.ToString();
        }
    }
}

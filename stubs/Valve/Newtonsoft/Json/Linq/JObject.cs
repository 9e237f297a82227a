// Stands in for SteamVR's bundled Json.NET JObject: a type of its own, over a Newtonsoft.Json.Linq.JObject.
using NJ = global::Newtonsoft.Json.Linq;

namespace Valve.Newtonsoft.Json.Linq
{
    public class JObject : JToken
    {
        internal JObject(NJ.JObject token) : base(token)
        {
        }

        public static JObject Parse(string json)
        {
            return new JObject(NJ.JObject.Parse(json));
        }

        public bool TryGetValue(string propertyName, out JToken value)
        {
            bool found = ((NJ.JObject)token).TryGetValue(propertyName, out var inner);
            value = Wrap(inner);
            return found;
        }
    }
}

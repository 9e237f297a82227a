// Stands in for SteamVR's bundled Json.NET JToken: a type of its own, over a Newtonsoft.Json.Linq.JToken.
using NJ = global::Newtonsoft.Json.Linq;

namespace Valve.Newtonsoft.Json.Linq
{
    public class JToken
    {
        internal readonly NJ.JToken token;

        internal JToken(NJ.JToken token)
        {
            this.token = token;
        }

        internal static JToken Wrap(NJ.JToken token)
        {
            if (token == null) return null;
            // Read once, when the test class is constructed, so that Dispose can put back the
            // device type that LoadWorld switches to Smartphone.
            return token is NJ.JObject o ? new JObject(o) : new JToken(token);
        }

        public JToken this[object key]
        {
            get { return Wrap(token[key]); }
        }

        public T ToObject<T>()
        {
            return token.ToObject<T>();
        }

        public override string ToString()
        {
            return token.ToString();
        }

        public static explicit operator string(JToken value)
        {
            return value == null ? null : (string)value.token;
        }

        public static explicit operator bool(JToken value)
        {
            return (bool)value.token;
        }

        public static explicit operator float(JToken value)
        {
            return (float)value.token;
        }
    }
}

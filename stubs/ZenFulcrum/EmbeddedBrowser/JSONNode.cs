// Stands in for ZenFulcrum Embedded Browser's JSONNode: a value or an object of named values.
using System.Collections.Generic;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class JSONNode
    {
        private readonly object value;

        public JSONNode(object value)
        {
            this.value = value;
        }

        public JSONNode this[string key]
        {
            get { return value is Dictionary<string, JSONNode> d && d.TryGetValue(key, out var v) ? v : new JSONNode(null); }
        }

        public static explicit operator string(JSONNode node)
        {
            return node.value as string;
        }
    }
}

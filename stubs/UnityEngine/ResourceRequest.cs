// Stand-in for UnityEngine.ResourceRequest (Unity engine asynchronous Resources load).
using System;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        Object loaded;
        internal ResourceRequest(Func<Object> load) : base(null) { finish = () => loaded = load(); }
        public Object asset => loaded;
    }
}

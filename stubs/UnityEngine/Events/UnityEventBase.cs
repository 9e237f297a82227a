// Stand-in for UnityEngine.Events.UnityEventBase: the listener list every UnityEvent keeps (runtime listeners only;
// no inspector-set ones).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private readonly List<Delegate> listeners = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        protected void Remove(Delegate d) { int i = listeners.LastIndexOf(d); if (i >= 0) listeners.RemoveAt(i); }
        // Each listener runs even when an earlier one throws; the exception is logged, as the engine does.
        protected void Each<T>(Action<T> call) where T : Delegate
        {
            foreach (var d in listeners.ToArray())
            {
                try { call((T)d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
        public void RemoveAllListeners() { listeners.Clear(); }
    }
}

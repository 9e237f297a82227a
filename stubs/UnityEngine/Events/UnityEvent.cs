// Stand-in for UnityEngine.Events.UnityEvent and UnityEvent<T...>: the persistent calls a prefab sets, then the
// listeners added at run time, called in order.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        /// <summary>
        /// Drops only the last equal listener; Unity removes all listeners with that target and
        /// method.
        /// </summary>
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { Each<UnityAction>(a => a()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { Each<UnityAction<T0>>(a => a(arg0), arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { Each<UnityAction<T0, T1>>(a => a(arg0, arg1), arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { Each<UnityAction<T0, T1, T2>>(a => a(arg0, arg1, arg2), arg0, arg1, arg2); }
    }
}

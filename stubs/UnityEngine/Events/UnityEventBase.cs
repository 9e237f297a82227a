// Stand-in for UnityEngine.Events.UnityEventBase: the listener list every UnityEvent keeps, and its persistent calls
// (the inspector-set ones, as a prefab holds them: {"calls": [{"target": "./PATH", "method": "NAME", "argument": VALUE}]}; an object
// argument: "objectArgument": "./PATH", the object or its component of the parameter's type).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>A persistent call: the method of that name on the target object or the first of its components that has it; its argument, if given, is the method's one parameter (else the event's own arguments are passed, or none to a method that takes none).</summary>
        [Serializable]
        public class PersistentCall
        {
            public GameObject target;
            public string method;
            public object argument;
            public GameObject objectArgument;
        }

        [SerializeField] private PersistentCall[] calls;
        [NonSerialized] private readonly List<Delegate> listeners = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        protected void Remove(Delegate d) { int i = listeners.LastIndexOf(d); if (i >= 0) listeners.RemoveAt(i); }
        // The persistent calls run first, then the listeners; each runs even when an earlier one throws, the exception
        // logged, as the engine does. A call whose target is gone or has no such method is skipped.
        protected void Each<T>(Action<T> call, params object[] args) where T : Delegate
        {
            foreach (var c in calls ?? Array.Empty<PersistentCall>())
            {
                if (c.target == null) continue;
                var a = c.objectArgument != null ? new object[] { c.objectArgument } : c.argument is null ? args : new[] { c.argument };
                (Object o, MethodInfo m) Find(int n) => new Object[] { c.target }.Concat(c.target.GetComponents<Component>())
                    .Select(o => (o, m: o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m => m.Name == c.method && m.GetParameters().Length == n)))
                    .FirstOrDefault(x => x.m != null);
                var found = Find(a.Length);
                // With no argument given, a method that takes none is called without the event's values (the inspector's void call).
                if (found.m is null && c.argument is null && a.Length > 0) (a, found) = (Array.Empty<object>(), Find(0));
                if (found.m is null) continue;
                var pt = found.m.GetParameters().FirstOrDefault()?.ParameterType;
                if (c.objectArgument != null && typeof(Component).IsAssignableFrom(pt)) a = new object[] { c.objectArgument.GetComponent(pt) };
                try { found.m.Invoke(found.o, c.argument is null ? a : new[] { Convert.ChangeType(c.argument.ToString(), found.m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            foreach (var d in listeners.ToArray())
            {
                try { call((T)d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
        public void RemoveAllListeners() { listeners.Clear(); }
    }
}

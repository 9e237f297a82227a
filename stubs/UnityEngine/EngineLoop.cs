// Stand-in for the Unity engine's player loop: runs MonoBehaviour messages, coroutines, Invoke, async operations,
// delayed Destroy and scene loads frame by frame. Tests and the start project drive it with Tick/RunFrames/RunUntil.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly List<(MonoBehaviour m, string name, float at, float rate)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object o, float at)> doomed = new List<(Object, float)>();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> methods = new ConcurrentDictionary<(Type, string), MethodInfo>();
        static readonly ConcurrentDictionary<Type, int> orders = new ConcurrentDictionary<Type, int>();
        static readonly MainThreadContext context = new MainThreadContext();
        /// <summary>The main thread's synchronization context, as a frame runs under (Unity's input and messages post there).</summary>
        public static SynchronizationContext Context => context;
        [ThreadStatic] internal static bool buildingAsset;
        static bool cloning;
        internal static Action afterFrame;
        // Runs after each fixed step's FixedUpdate messages (the physics stand-in's contact messages).
        internal static Action fixedStep;
        internal static bool quitDone;

        /// <summary>When above 0, each frame advances game time by exactly this many seconds; else by the real time elapsed.</summary>
        public static float TimeStep;
        /// <summary>Exceptions the messages and coroutines threw (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void Tick()
        {
            // The main thread keeps the engine's context from its first frame on, as Unity's does.
            SynchronizationContext.SetSynchronizationContext(context);
            {
                Time.Advance(TimeStep);
                context.RunPending();
                var a = afterFrame; afterFrame = null; a?.Invoke();
                var list = behaviours.OrderBy(m => orders.GetOrAdd(m.GetType(), t => t.GetCustomAttribute<DefaultExecutionOrderAttribute>(true)?.order ?? 0)).ToArray();
                foreach (var m in list) if (m.onEnabled && !m.started && !m.dead) { m.started = true; if (Send(m, "Start", null, true) is IEnumerator e) m.StartCoroutine(e); }
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    foreach (var m in list) if (m.started && m.onEnabled && !m.dead) Send(m, "FixedUpdate");
                    fixedStep?.Invoke();
                    RunCoroutines(c => c.wait is WaitForFixedUpdate);
                }
                foreach (var m in list) if (m.started && m.onEnabled && !m.dead) Send(m, "Update");
                RunInvokes();
                RunCoroutines(c => c.lastFrame != Time.frameCount && !c.Waiting);
                foreach (var op in operations.ToArray()) if (op.TryFinish()) operations.Remove(op);
                foreach (var m in list) if (m.started && m.onEnabled && !m.dead) Send(m, "LateUpdate");
                RunCoroutines(c => c.wait is WaitForEndOfFrame);
                // Delayed Destroy takes effect only after the end-of-frame coroutines have run, so
                // they still see the object alive; Unity destroys objects before rendering, which
                // is before a WaitForEndOfFrame resumes.
                foreach (var d in doomed.ToArray()) if (d.at <= Time.time) { doomed.Remove(d); DestroyNow(d.o); }
                if (Application.quitRequested && !quitDone)
                {
                    quitDone = true;
                    foreach (var m in behaviours.ToArray()) Send(m, "OnApplicationQuit");
                    Application.RaiseQuitting();
                }
            }
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Tick(); }

        /// <summary>Ticks until done() holds, Application.Quit() was called, or maxSeconds of real time pass; returns done().</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds = 10f)
        {
            var end = DateTime.UtcNow.AddSeconds(maxSeconds);
            while (!done())
            {
                if (DateTime.UtcNow > end || quitDone) return done();
                Tick();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Destroys every object and clears the loop, time, scenes and quit state (for tests).</summary>
        public static void Reset()
        {
            // Objects an OnDestroy makes during the sweep (a singleton asked for) are swept too, or they would outlive the reset.
            for (int pass = 0; pass < 8 && objects.Count > 0; pass++) foreach (var g in objects.ToArray()) if (g.transform.parent is null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); operations.Clear(); invokes.Clear(); doomed.Clear(); Errors.Clear();
            afterFrame = null; quitDone = false; context.RunPending(true);
            Time.Reset(); Application.quitRequested = false; SceneManager.Reset(); Resources.cache.Clear();
        }

        internal static void Register(GameObject g)
        {
            if (g.isAsset) return;
            objects.Add(g);
            g.sceneHandle = SceneManager.CurrentHandle;
        }

        internal static Component Attach(GameObject g, Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError($"AddComponent: {type} is not a component"); return null; }
            foreach (RequireComponentAttribute r in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 }) if (t is not null && g.GetComponent(t) is null) g.AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = g;
            if (c is Transform nt)
            {
                var old = g.transform;
                nt.localPosition = old.localPosition; nt.localRotation = old.localRotation; nt.localScale = old.localScale;
                nt.parentT = old.parentT;
                if (old.parentT is not null) old.parentT.children[old.parentT.children.IndexOf(old)] = nt;
                foreach (var ch in old.children) { ch.parentT = nt; nt.children.Add(ch); }
                old.dead = true;
                g.components[0] = nt;
                return nt;
            }
            g.components.Add(c);
            if (c is MonoBehaviour m && !g.isAsset) behaviours.Add(m);
            // As the engine's serializer does, a serialized field of a [Serializable] class of the project's is never null.
            for (var t = type; t is not null && !stopTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(SerializeFieldAttribute))) && f.GetValue(c) is null
                        && f.FieldType.IsClass && !f.FieldType.IsAbstract && !f.FieldType.IsGenericType && f.FieldType.IsDefined(typeof(SerializableAttribute), false)
                        && !typeof(Object).IsAssignableFrom(f.FieldType) && f.FieldType.Namespace?.StartsWith("System") != true && f.FieldType.Assembly != typeof(Object).Assembly)
                        f.SetValue(c, New(f.FieldType));
            return c;
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's state.
        internal static void Refresh(MonoBehaviour m)
        {
            if (cloning) return;
            bool active = !m.dead && m.go is not null && m.go.activeInHierarchy;
            if (active && !m.awoken) { m.awoken = true; Send(m, "Awake"); active = !m.dead && m.go.activeInHierarchy; }
            bool on = active && m.enabled;
            if (on && !m.onEnabled) { m.onEnabled = true; Send(m, "OnEnable"); }
            else if (!on && m.onEnabled) { m.onEnabled = false; Send(m, "OnDisable"); }
            if (!active) StopCoroutines(m, c => true);
        }

        internal static void Refresh(GameObject g)
        {
            if (g.isAsset || cloning) return;
            foreach (var c in g.components.ToArray()) if (c is MonoBehaviour m) Refresh(m);
            foreach (var t in g.transform.children.ToArray()) Refresh(t.gameObject);
        }

        internal static MethodInfo FindMethod(Type type, string name) => methods.GetOrAdd((type, name), k =>
        {
            for (var t = k.Item1; t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == k.Item2 && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m is not null) return m;
            }
            return null;
        });

        internal static bool Send(MonoBehaviour m, string name, object value = null) { Send(m, name, value, false); return FindMethod(m.GetType(), name) is not null; }

        static object Send(MonoBehaviour m, string name, object value, bool wantResult)
        {
            var mi = FindMethod(m.GetType(), name);
            if (mi is null) return null;
            try { return mi.Invoke(m, mi.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException ex) { Errors.Add(ex.InnerException); Debug.LogException(ex.InnerException, m); return null; }
        }

        internal static Coroutine Start(Coroutine c)
        {
            if (c.Step()) coroutines.Add(c);
            return c;
        }

        static void RunCoroutines(Func<Coroutine, bool> due)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.owner.dead || !c.owner.go.activeInHierarchy) { if (!c.done) c.stopped = true; c.done = true; coroutines.Remove(c); continue; }
                if (due(c) && !c.Step()) Finished(c);
            }
        }

        // As in Unity, a coroutine waiting on one that has just finished goes on at once, in the same frame.
        static void Finished(Coroutine c)
        {
            coroutines.Remove(c);
            if (c.stopped) return;
            foreach (var w in coroutines.ToArray())
                if (w.wait == c && !w.done && !w.owner.dead && w.owner.go.activeInHierarchy && !w.Step()) Finished(w);
        }

        internal static void StopCoroutines(MonoBehaviour m, Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines.ToArray()) if (c.owner == (object)m && match(c)) { if (!c.done) c.stopped = true; c.done = true; coroutines.Remove(c); }
        }

        internal static void AddInvoke(MonoBehaviour m, string name, float time, float rate) => invokes.Add((m, name, Time.time + time, rate));
        internal static void CancelInvoke(MonoBehaviour m, string name) => invokes.RemoveAll(i => i.m == (object)m && (name is null || i.name == name));

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.m.dead) { invokes.Remove(i); continue; }
                if (i.at > Time.time || !invokes.Remove(i)) continue;
                if (i.rate >= 0f) invokes.Add((i.m, i.name, i.at + Math.Max(i.rate, 0.0001f), i.rate));
                if (!Send(i.m, i.name)) Debug.LogError($"Trying to Invoke method: {i.m.GetType().Name}.{i.name} couldn't be called.");
            }
        }

        internal static void MarkDestroy(Object o, float t) => doomed.Add((o, Time.time + t));

        internal static void DestroyNow(Object o)
        {
            if (o.dead) return;
            switch (o)
            {
                case GameObject g:
                    foreach (var t in g.transform.children.ToArray()) DestroyNow(t.gameObject);
                    foreach (var c in g.components.ToArray().Reverse()) if (c is not Transform) DestroyNow(c);
                    g.transform.parentT?.children.Remove(g.transform);
                    g.transform.dead = true;
                    g.dead = true;
                    objects.Remove(g);
                    break;
                case Transform _: Debug.LogError("Destroying the transform component is not allowed."); return;
                case MonoBehaviour m:
                    if (m.onEnabled) { m.onEnabled = false; Send(m, "OnDisable"); }
                    StopCoroutines(m, c => true); CancelInvoke(m, null);
                    m.dead = true;
                    if (m.awoken) Send(m, "OnDestroy");
                    behaviours.Remove(m);
                    m.go.components.Remove(m);
                    break;
                case Component c: c.dead = true; c.go?.components.Remove(c); break;
                default: SendPlain(o, "OnDisable"); SendPlain(o, "OnDestroy"); o.dead = true; break;
            }
        }

        // Calls a parameterless message on a non-component object (ScriptableObject).
        internal static void SendPlain(Object o, string name)
        {
            for (var t = o.GetType(); t is not null && t != typeof(Object); t = t.BaseType)
            {
                var mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi is null) continue;
                try { mi.Invoke(o, null); } catch (TargetInvocationException ex) { Errors.Add(ex.InnerException); Debug.LogException(ex.InnerException); }
                return;
            }
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var g in objects.ToArray())
            {
                if (g.dead || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray()) if (type.IsInstanceOfType(c) && !c.dead && (includeInactive || c is not Behaviour b || b.enabled)) yield return c;
            }
        }

        // Instantiate: copies the object (a GameObject with its components, field values and children; a component's
        // whole object; or any other asset), mapping references inside the copied tree to their copies.
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is not GameObject && original is not Component)
            {
                var copy = (Object)New(original.GetType());
                // Every field is copied, private and [NonSerialized] ones too, unlike Unity, whose
                // Instantiate copies only serialized fields and leaves the rest at the copy's
                // initial values.
                CopyFields(original, copy, new Dictionary<object, object>(), true, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            bool wasAsset = buildingAsset;
            buildingAsset = false; cloning = true;
            GameObject root;
            try
            {
                root = CloneTree(srcGo, map);
                foreach (var pair in map.ToArray()) if (pair.Key is Component sc && sc is not Transform) CopyFields(sc, pair.Value, map, false, 0);
            }
            finally { buildingAsset = wasAsset; cloning = false; }
            root.name = srcGo.name + "(Clone)";
            var t = root.transform;
            if (parent is not null) t.SetParent(parent, worldStays && position is null);
            if (position is not null) { t.position = position.Value; t.rotation = rotation.Value; }
            Refresh(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
            g.SetActiveSilently(src.activeSelf);
            map[src] = g;
            foreach (var c in src.components)
            {
                var nc = c is Transform && c.GetType() == typeof(Transform) ? g.transform : Attach(g, c.GetType());
                map[c] = nc;
                if (nc is Transform nt)
                {
                    var st = (Transform)c;
                    nt.localPosition = st.localPosition; nt.localRotation = st.localRotation; nt.localScale = st.localScale;
                    if (nt.GetType() != typeof(Transform)) CopyFields(c, nt, map, true, 0);
                }
            }
            foreach (var ch in src.transform.children) CloneTree(ch.gameObject, map).transform.SetParent(g.transform, false);
            return g;
        }

        static readonly HashSet<Type> stopTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject), typeof(object) };

        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool all, int depth)
        {
            for (var t = src.GetType(); t is not null && !stopTypes.Contains(t); t = t.BaseType)
            {
                bool stub = all || t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (stub || (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) || f.IsDefined(typeof(SerializeFieldAttribute)))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a when depth < 10:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < a.Length && !a.GetType().GetElementType().IsPrimitive; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return na;
                case IList l when depth < 10 && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType(), v.GetType().GetProperty("Capacity").GetValue(v));   // a copy as long as the list the field was made with
                    foreach (var x in l) nl.Add(CopyValue(x, map, depth + 1));
                    return nl;
            }
            var type = v.GetType();
            // Values of types Unity does not serialize (a Dictionary or other System class, a
            // delegate, a class without [Serializable]) come back as the same object, so a public
            // field of such a type is shared by the copy and the original; in Unity the copy keeps
            // its own initial value.
            if (depth >= 10 || type.IsValueType && (type.IsPrimitive || type.IsEnum || type.Assembly == typeof(Object).Assembly) || !type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace?.StartsWith("System") == true || typeof(Delegate).IsAssignableFrom(type)) return v;
            var copy = New(type);
            CopyFields(v, copy, map, false, depth + 1);
            return copy;
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static readonly ConcurrentDictionary<string, Type> foundTypes = new ConcurrentDictionary<string, Type>();
        internal static Type FindType(string name)
        {
            if (foundTypes.TryGetValue(name, out var found)) return found;
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t is not null); } }).ToList();
            found = types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name);
            if (found is not null) foundTypes[name] = found;
            return found;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            /// <summary>
            /// Runs the callback at once on the calling thread, even off the main thread; Unity's
            /// context, called from another thread, queues the callback for the main thread and
            /// waits for it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            internal void RunPending(bool drop = false)
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var w); n--)
                    if (!drop) try { w.Item1(w.Item2); } catch (Exception ex) { Errors.Add(ex); Debug.LogException(ex); }
            }
        }
    }
}

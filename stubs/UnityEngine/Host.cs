// Stand-in for the Unity engine's player loop, scene loading, Resources and Instantiate: the host program
// registers scenes and assets, then calls Host.Step() once per 1/60 s frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<GameObject> pending = new List<GameObject>();
        static int deferring, order;
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static string activeScene = "";

        /// <summary>Exceptions thrown by scripts; like Unity, the frame goes on after printing them.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static int FrameCount { get; private set; }

        public static void AddScene(string name, Action build) => scenes[name] = build;
        public static IEnumerable<string> SceneNames => scenes.Keys;
        internal static bool HasScene(string name) => name != null && scenes.ContainsKey(name);
        internal static int SceneIndex(string name) => scenes.Keys.ToList().IndexOf(name);

        /// <summary>Registers a prefab or asset for Resources.Load; a GameObject becomes an asset that gets no messages.</summary>
        public static void AddResource(string path, Object asset)
        {
            resources[path] = asset;
            if (asset is GameObject go) MakeAsset(go);
        }
        /// <summary>Turns a built hierarchy into a prefab: no messages reach it, scene loads leave it alone.</summary>
        public static T MakeAsset<T>(T obj) where T : Object
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            foreach (var g in Tree(go)) g.isAsset = true;
            return obj;
        }
        internal static Object Resource(string path) => path != null && resources.TryGetValue(path, out var o) && o ? o : null;
        internal static IEnumerable<Object> AllObjects()
        {
            foreach (var g in objects.ToList())
            {
                yield return g;
                foreach (var c in g.components.ToList()) yield return c;
            }
            foreach (var r in resources.Values) if (!(r is GameObject)) yield return r;
        }

        /// <summary>Clears every object, scene, asset, queue, the clock and the loaded PlayerPrefs, for a new run in the same process.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToList()) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); scenes.Clear(); resources.Clear(); destroyQueue.Clear(); coroutines.Clear();
            pending.Clear(); loads.Clear(); Errors.Clear(); deferring = 0; activeScene = ""; FrameCount = 0;
            Time.Reset();
            Input.SetKeys(null);
            Input.EndFrame();
            PlayerPrefs.Forget();
            Camera.onPreRender = null;
        }

        internal static void Register(GameObject go)
        {
            go.order = order++;
            objects.Add(go);
        }
        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.children.ToList())
                foreach (var g in Tree(c.gameObject)) yield return g;
        }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var g in objects.ToList())
            {
                if (g.destroyed || g.isAsset || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToList()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        public static IEnumerable<T> FindAll<T>() where T : Object => AllObjects().OfType<T>().Where(o => o);

        // ---- messages and the component life cycle ----
        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            return messages[(type, name)] = m;
        }
        /// <summary>Calls a message on one behaviour, as the engine does; exceptions are printed and kept in Errors.</summary>
        public static void Send(MonoBehaviour b, string name, params object[] args)
        {
            var m = Message(b.GetType(), name);
            if (m == null) return;
            try { m.Invoke(b, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Fail(e.InnerException); }
        }
        internal static void Fail(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }
        /// <summary>Sends a message to every active, enabled behaviour on a GameObject.</summary>
        public static void SendToObject(GameObject go, string name, params object[] args)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.destroyed && b.isActiveAndEnabled) Send(b, name, args);
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (var g in Tree(go)) foreach (var c in g.components.ToList()) Sync(c);
        }
        internal static void Sync(Component c)
        {
            if (!(c is MonoBehaviour b) || b.destroyed || b.gameObject.isAsset) return;
            if (deferring > 0) { if (!pending.Contains(b.gameObject)) pending.Add(b.gameObject); return; }
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
            bool on = active && b.enabledValue && !b.destroyed;
            if (on && !b.onEnabled) { b.onEnabled = true; Send(b, "OnEnable"); }
            else if (!on && b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
        }
        static void Defer(Action a)
        {
            deferring++;
            try { a(); }
            finally
            {
                if (--deferring == 0)
                {
                    var list = pending.ToList();
                    pending.Clear();
                    foreach (var g in list.OrderBy(g => g.order)) foreach (var c in g.components.ToList()) Sync(c);
                }
            }
        }

        // ---- Destroy ----
        internal static void Destroy(Object obj, bool now)
        {
            if (!obj) return;
            if (!now) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); return; }
            if (obj is GameObject go)
            {
                var tree = Tree(go).ToList();
                foreach (var g in tree) foreach (var c in g.components.ToList()) Remove(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                // Destroying a Transform here destroys its whole GameObject, through the branch
                // after this block. Unity refuses to destroy a Transform component and logs an
                // error instead.
                foreach (var g in tree) { g.destroyed = true; objects.Remove(g); }
            }
            else if (obj is Transform t) Destroy(t.gameObject, true);
            else if (obj is Component c) { Remove(c); c.gameObject.components.Remove(c); }
            else obj.destroyed = true;
        }
        static void Remove(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
                if (b.awoken) Send(b, "OnDestroy");
                StopCoroutines(b);
            }
            c.destroyed = true;
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original)
        {
            if (original is GameObject go) return Clone(go);
            if (original is Component comp)
            {
                var map = new Dictionary<Object, Object>();
                Clone(comp.gameObject, map);
                return map[comp];
            }
            // Only GameObjects and Components can be cloned here. Unity's Instantiate also copies
            // other Object types, such as ScriptableObjects, but here they throw
            // NotSupportedException.
            throw new NotSupportedException("Instantiate of " + original.GetType().Name);
        }
        static GameObject Clone(GameObject original, Dictionary<Object, Object> map = null)
        {
            map = map ?? new Dictionary<Object, Object>();
            GameObject root = null;
            Defer(() =>
            {
                root = CloneTree(original, null, map);
                root.name = original.name + "(Clone)";
                root.transform.localPosition = original.transform.position;
                root.transform.localRotation = original.transform.rotation;
                foreach (var pair in map)
                    if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map, 0);
                foreach (var g in Tree(root)) pending.Add(g);
            });
            return root;
        }
        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, isStatic = src.isStatic, tag = src.tag, hideFlags = src.hideFlags };
            go.activeSelfValue = src.activeSelfValue;
            map[src] = go;
            var st = src.transform;
            if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
            var t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (parent != null) { t.parentTransform = parent; parent.children.Add(t); }
            foreach (var c in src.components.Skip(1).ToList())
            {
                if (c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AddInternal(n);
                map[c] = n;
            }
            foreach (var ch in st.children.ToList()) CloneTree(ch.gameObject, t, map);
            return go;
        }
        static readonly Assembly stubs = typeof(Host).Assembly;
        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.DeclaringType.Assembly == stubs) return true;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }
        static readonly object Skip = new object();
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabledValue = b.enabledValue;
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    var v = Copy(f.GetValue(src), map, depth);
                    if (v != Skip) f.SetValue(dst, v);
                }
        }
        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (depth > 10 || v is Delegate) return Skip;
            if (t.IsArray)
            {
                var a = (Array)v;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), map, depth + 1); r.SetValue(e == Skip ? null : e, i); }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var c = Copy(e, map, depth + 1); r.Add(c == Skip ? null : c); }
                return r;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && (t.Assembly == stubs || !t.Assembly.FullName.StartsWith("System")))
            {
                var r = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            return Skip;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
            coroutines.RemoveAll(c => c.done);
        }
        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
                // Only WaitForSeconds delays a coroutine here. Any other yielded value resumes on
                // the next frame's coroutine pass, including a nested IEnumerator, a Coroutine,
                // WaitForEndOfFrame or WaitForFixedUpdate. Unity waits for a yielded coroutine to
                // finish, resumes WaitForEndOfFrame at the end of the same frame, and resumes
                // WaitForFixedUpdate after a fixed step.
                c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            }
            catch (Exception e) { c.done = true; Fail(e); }
        }

        // ---- scenes ----
        /// <summary>Loads a scene at once, as the first scene of a run is loaded.</summary>
        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException("No scene registered as " + name);
            foreach (var g in objects.ToList())
                if (!g.destroyed && !g.isAsset && g.transform.parent == null && !g.persistent) Destroy(g, true);
            var survivors = objects.Where(g => !g.isAsset).ToList();
            activeScene = name;
            Defer(build);
            foreach (var g in survivors)
                foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                    if (!b.destroyed && b.isActiveAndEnabled) Send(b, "OnLevelWasLoaded", SceneIndex(name));
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            objects.ToList().Where(g => !g.isAsset).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList());

        /// <summary>Runs frames of 1/60 s: start, physics, Update, coroutines, particles, LateUpdate, rendering, then end-of-frame work.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }
        static void Frame()
        {
            FrameCount++;
            Time.Advance();
            InControl.InputManager.Update();
            // Behaviours made during this pass get their Start before physics too, as in Unity.
            for (bool started = true; started;)
            {
                started = false;
                foreach (var b in Behaviours())
                    if (!b.destroyed && !b.started && b.isActiveAndEnabled) { started = b.started = true; Send(b, "Start"); }
            }
            // Physics2D.Simulate runs exactly once per 1/60 s frame, and Frame sends no
            // FixedUpdate. Unity runs FixedUpdate and its physics step on their own fixed
            // timestep, which can happen zero, one or several times in one frame.
            Physics2D.Simulate();
            foreach (var b in Behaviours())
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                // A coroutine here ends for good as soon as its owner is disabled or its
                // GameObject is inactive. In Unity, setting enabled to false leaves coroutines
                // running; only deactivating the GameObject or destroying the behaviour stops
                // them.
                if (c.done || !c.owner || !c.owner.isActiveAndEnabled) { c.done = true; continue; }
                if (c.resumeAt <= Time.time) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            ParticleSystem.SimulateAll();
            AudioSource.AdvanceAll();
            foreach (var b in Behaviours())
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            Camera.RenderAll();
            // Objects passed to a deferred Destroy are removed only after Camera.RenderAll, so
            // they still render this frame. Unity destroys them after the Update loop but before
            // rendering.
            foreach (var o in destroyQueue.ToList()) Destroy(o, true);
            destroyQueue.Clear();
            if (loads.Count > 0 && loads[0].allowSceneActivation)
            {
                var op = loads[0];
                loads.RemoveAt(0);
                LoadScene(op.scene);
                op.isDone = true;
            }
            Input.EndFrame();
        }
    }
}

// Part of the Unity engine stand-in: the engine's inside (scenes, lifecycle by reflection, frame loop,
// coroutines, Invoke, Instantiate copies and the filling of unset serialized fields on scene load).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class SceneData
        {
            public string name;
            public readonly List<Transform> roots = new List<Transform>();
        }

        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static SceneData dontDestroyScene, activeScene, buildingScene;
        static int quiet;
        static readonly List<KeyValuePair<string, bool>> pendingLoads = new List<KeyValuePair<string, bool>>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static int passId;
        internal static readonly Stopwatch clock = Stopwatch.StartNew();

        sealed class InvokeCall { public MonoBehaviour target; public string method; public float time, repeat; }

        internal static bool Quiet { get { return quiet > 0; } }

        // ---------- scenes and hierarchy ----------

        static IEnumerable<SceneData> LoadedScenes()
        {
            foreach (var s in scenes) yield return s;
            if (dontDestroyScene != null) yield return dontDestroyScene;
        }

        internal static SceneData ActiveScene
        {
            get
            {
                if (activeScene == null)
                {
                    activeScene = new SceneData { name = "" };
                    scenes.Add(activeScene);
                }
                return activeScene;
            }
        }

        internal static void AddRoot(GameObject g, SceneData s)
        {
            s = s ?? buildingScene ?? ActiveScene;
            g.sceneData = s;
            s.roots.Add(g.transform);
        }

        internal static SceneData SceneOf(GameObject g) { return g.transform.root.gameObject.sceneData; }
        internal static List<Transform> RootsOf(GameObject g) { return SceneOf(g)?.roots ?? new List<Transform>(); }

        // Siblings of the same name (e.g. a list's rows) are told apart by their place among them: name#2.
        internal static string PathOf(GameObject g)
        {
            var parent = g.transform.parent;
            if (parent == null) return g.name;
            var twins = parent.children.Where(c => !c.destroyed && c.gameObject.name == g.name).ToList();
            return PathOf(parent.gameObject) + "/" + g.name + (twins.Count > 1 ? "#" + (twins.IndexOf(g.transform) + 1) : "");
        }

        static IEnumerable<GameObject> Tree(GameObject g, bool includeInactive)
        {
            if (g.destroyed || (!includeInactive && !g.activeSelf)) yield break;
            yield return g;
            foreach (var child in g.transform.children.ToArray())
                foreach (var x in Tree(child.gameObject, includeInactive)) yield return x;
        }

        internal static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            foreach (var s in LoadedScenes().ToArray())
                foreach (var root in s.roots.ToArray())
                    foreach (var g in Tree(root.gameObject, includeInactive)) yield return g;
        }

        static IEnumerable<GameObject> SceneObjects(SceneData s)
        {
            foreach (var root in s.roots.ToArray())
                foreach (var g in Tree(root.gameObject, true)) yield return g;
        }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var g in AllObjects(includeInactive))
            {
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<Component> InChildren(GameObject g, Type type, bool includeInactive)
        {
            // The object itself is always searched; its children only while active (activeSelf).
            if (g.destroyed) return Enumerable.Empty<Component>();
            return new[] { g }.Concat(g.transform.children.ToArray().SelectMany(c => Tree(c.gameObject, includeInactive))).SelectMany(x => x.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
        }

        internal static IEnumerable<Component> InParent(GameObject g, Type type, bool includeInactive)
        {
            for (var t = g.transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components.ToArray())
                        if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
        }

        internal static void SetParent(Transform t, Transform p)
        {
            if (t.parentTransform == p || t.destroyed) return;
            if (p != null && p.IsChildOf(t)) { Debug.LogError("SetParent: '" + p.name + "' is a child of '" + t.name + "'"); return; }
            var g = t.gameObject;
            bool was = g.activeInHierarchy;
            var scene = SceneOf(g);
            if (t.parentTransform != null) t.parentTransform.children.Remove(t);
            else scene?.roots.Remove(t);
            t.parentTransform = p;
            if (p != null) { p.children.Add(t); g.sceneData = null; }
            else AddRoot(g, scene);
            ActivityChanged(g, was);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var t = (target as GameObject)?.transform ?? (target as Component)?.transform;
            if (t == null) return;
            if (t.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            if (dontDestroyScene == null) dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
            var g = t.gameObject;
            if (g.sceneData == dontDestroyScene) return;
            g.sceneData?.roots.Remove(t);
            g.sceneData = dontDestroyScene;
            dontDestroyScene.roots.Add(t);
        }

        internal static void RequestLoad(string name, bool additive)
        {
            if (!builders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered by the host."); return; }
            pendingLoads.Add(new KeyValuePair<string, bool>(name, additive));
        }

        internal static void ProcessLoads()
        {
            while (pendingLoads.Count > 0)
            {
                var load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                LoadNow(load.Key, load.Value);
            }
        }

        static void LoadNow(string name, bool additive)
        {
            if (!additive)
            {
                FlushDestroys();
                foreach (var s in scenes.ToArray())
                {
                    foreach (var root in s.roots.ToArray()) DestroyNow(root.gameObject);
                    scenes.Remove(s);
                }
                activeScene = null;
            }
            var scene = new SceneData { name = name };
            scenes.Add(scene);
            if (activeScene == null) activeScene = scene;
            quiet++;
            buildingScene = scene;
            try
            {
                builders[name]();
                foreach (var g in SceneObjects(scene).ToArray())
                    foreach (var c in g.components.ToArray()) FillComponent(c);
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { buildingScene = null; quiet--; }
            foreach (var root in scene.roots.ToArray())
                if (root.gameObject.activeSelf && !root.destroyed) Activate(root.gameObject);
        }

        // ---------- lifecycle ----------

        static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out var found)) return found;
                MethodInfo m = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                    m = t.GetMethods(AnyInstance).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length == 0);
                methodCache[key] = m;
                return m;
            }
        }

        static object Call(MonoBehaviour mb, string method)
        {
            var m = FindMethod(mb.GetType(), method);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        // Calls the method by name on each behaviour of the object, as an animation event does.
        internal static void SendMessage(GameObject g, string method)
        {
            foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed) Call(mb, method);
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            var g = mb.gameObject;
            if (mb.destroyed || !g.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && g.activeInHierarchy) { mb.onEnableCalled = true; Call(mb, "OnEnable"); }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        static void Activate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (!g.activeInHierarchy) return;
                if (c is MonoBehaviour mb) AwakeAndEnable(mb);
            }
            foreach (var child in g.transform.children.ToArray())
                if (child.gameObject.activeSelf && g.activeInHierarchy) Activate(child.gameObject);
        }

        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopCoroutines(mb, co => true);
                }
            foreach (var child in g.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void ActivityChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (was == now || Quiet) return;
            if (now) Activate(g); else Deactivate(g);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (Quiet || !(b is MonoBehaviour mb) || b.go == null || !b.go.activeInHierarchy) return;
            if (b.enabled) AwakeAndEnable(mb); else Disable(mb);
        }

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent: " + type.Name + " is not a component that can be added"); return null; }
            if (typeof(Transform).IsAssignableFrom(type)) return g.transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && g.GetComponent(t) == null) AddComponent(g, t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = g;
            g.components.Add(c);
            if (!Quiet && c is MonoBehaviour mb) AwakeAndEnable(mb);
            return c;
        }

        // ---------- destroying ----------

        internal static void Destroy(Object obj, bool immediate)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (!(obj is GameObject) && !(obj is Component)) { obj.destroyed = true; return; }
            if (immediate) DestroyNow(obj);
            else if (!pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                if (g.activeInHierarchy && !Quiet) Deactivate(g);
                var tree = Tree(g, true).ToList();
                foreach (var x in tree)
                    foreach (var c in x.components.ToArray())
                        if (c is MonoBehaviour mb) EndBehaviour(mb);
                var t = g.transform;
                if (t.parentTransform != null) t.parentTransform.children.Remove(t);
                else SceneOf(g)?.roots.Remove(t);
                foreach (var x in tree)
                {
                    x.destroyed = true;
                    foreach (var c in x.components) c.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (!Quiet) Disable(mb);
                    EndBehaviour(mb);
                }
                c.gameObject?.components.Remove(c);
                c.destroyed = true;
            }
        }

        static void EndBehaviour(MonoBehaviour mb)
        {
            StopCoroutines(mb, co => true);
            CancelInvoke(mb, null);
            if (mb.awoken && !mb.destroyed && !Quiet) { mb.awoken = false; Call(mb, "OnDestroy"); }
        }

        static void FlushDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                var obj = pendingDestroys[0];
                pendingDestroys.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        // ---------- Invoke ----------

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeCall { target = mb, method = method, time = Time.time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return invokes.Any(i => i.target == (object)mb && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (var call in invokes.Where(i => i.time <= Time.time).ToList())
            {
                if (!invokes.Contains(call)) continue;
                if (call.target.destroyed) { invokes.Remove(call); continue; }
                if (call.repeat > 0) call.time += call.repeat; else invokes.Remove(call);
                if (FindMethod(call.target.GetType(), call.method) == null) Debug.LogError("Trying to Invoke method: " + call.target.GetType().Name + "." + call.method + " couldn't be called.");
                else Call(call.target, call.method);
            }
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(mb, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)mb && which(c)).ToList())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; co.stack.Clear(); }
                if (co.done) return;
                if (!moved)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.frame = Time.frameCount;
                co.pass = passId;
                co.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > co.frame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            passId++;
            foreach (var co in coroutines.ToList())
            {
                if (co.done || (co.wait is WaitForEndOfFrame) != endOfFrame || co.pass == passId) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (endOfFrame || Ready(co)) Step(co);
            }
        }

        // ---------- frames ----------

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return AllObjects(false).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        static bool Running(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        // Start runs before a behaviour's first Update, and so before the input of the frame reaches it.
        internal static void RunStarts()
        {
            foreach (var mb in Behaviours())
                if (Running(mb) && mb.awoken && !mb.started)
                {
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
                }
        }

        internal static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            // An object a loading scene destroys (a singleton's copy in its Awake) is gone before
            // the frame's Start and Update.
            ProcessLoads();
            FlushDestroys();
            RunStarts();
            foreach (var mb in Behaviours()) if (Running(mb) && mb.started) Call(mb, "Update");
            RunCoroutines(false);
            RunInvokes();
            foreach (var mb in Behaviours()) if (Running(mb) && mb.started) Call(mb, "LateUpdate");
            RunCoroutines(true);
            FlushDestroys();
            ProcessLoads();
            FlushDestroys();
            Input.EndFrame();
        }

        internal static void Reset()
        {
            pendingLoads.Clear();
            left.Clear();
            foreach (var s in LoadedScenes().ToList())
                foreach (var root in s.roots.ToArray()) DestroyNow(root.gameObject);
            scenes.Clear();
            dontDestroyScene = activeScene = null;
            builders.Clear();
            pendingDestroys.Clear();
            invokes.Clear();
            foreach (var co in coroutines) co.done = true;
            coroutines.Clear();
            Input.Clear();
        }

        // ---------- Instantiate ----------

        internal static Object Clone(Object original, Transform parent)
        {
            if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // This copy is shallow, so arrays, lists and other objects in its fields stay
                // shared with the original, whereas Unity copies the serialized state.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject result;
            quiet++;
            try
            {
                result = CopyTree(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);
                result.name = source.name + "(Clone)";
                SetParent(result.transform, parent);
            }
            finally { quiet--; }
            if (!Quiet && result.activeInHierarchy) Activate(result);
            return original is GameObject ? result : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name);
            g.active = src.active;
            map[src] = g;
            map[src.transform] = g.transform;
            CopyFields(src.transform, g.transform, src.transform.GetType(), map);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = g;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                g.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
                SetParent(CopyTree(child.gameObject, map).transform, g.transform);
            return g;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object);
        }

        // The fields Unity serializes: public or [SerializeField], not [NonSerialized], static or readonly.
        // The stand-in's own components keep their state in fields of any visibility.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(AnyInstance))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (t.Assembly == engineAssembly || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(type)) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
                && (t.Assembly == engineAssembly || !(t.Namespace ?? "").StartsWith("System"));
        }

        static object CopyValue(object v, Type declared, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                case UnityEventBase e: return e.CopyFor(map);
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), null, map), i);
                    return array;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in (IList)v) list.Add(CopyValue(x, null, map));
                return list;
            }
            if (IsSerializableClass(type) && !type.IsGenericType)
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(v, copy, type, map);
                return copy;
            }
            return v;
        }

        // ---------- filling unset serialized fields when a scene loads ----------

        static void FillComponent(Component c)
        {
            if (c.destroyed || c.GetType().Assembly == engineAssembly) return;
            FillFields(c, c, 0);
        }

        internal static readonly HashSet<(object, string)> left = new HashSet<(object, string)>();

        static void FillFields(object target, Component owner, int depth)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                var value = f.GetValue(target);
                if (left.Contains((target, f.Name))) continue;
                if (value == null || (value is Object o && o.destroyed))
                {
                    value = MakeValue(f.FieldType, f.Name, owner, depth);
                    if (value != null) f.SetValue(target, value);
                }
                else if (depth < 8 && !(value is UnityEventBase) && IsSerializableClass(value.GetType()) && !value.GetType().IsGenericType)
                    FillFields(value, owner, depth + 1);
            }
        }

        static object MakeValue(Type t, string fieldName, Component owner, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            // Unity leaves an unset GameObject or component reference null, or a destroyed one
            // missing. Here a GameObject field gets a new child of the owner named after the
            // field. A component field gets the first live component of a script type found in the
            // loaded scenes, or else a new such child with that component added.
            if (t == typeof(GameObject)) return NewChild(owner, fieldName);
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                if (t.Assembly != engineAssembly)
                {
                    var found = Find(t, true).FirstOrDefault();
                    if (found != null) return found;
                }
                var child = NewChild(owner, fieldName);
                var c = AddComponent(child, t);
                // A button comes with its label, as Unity makes one.
                if (c is UI.Button) AddComponent(NewChild(c, "Text"), typeof(UI.Text));
                foreach (var x in child.components.ToArray()) FillComponent(x);
                return c;
            }
            // Nesting stops at depth 8 here, and in FillFields too, whereas Unity's serializer
            // goes 10 levels deep.
            if (typeof(Object).IsAssignableFrom(t) || depth >= 8 || !IsSerializableClass(t) || t.IsGenericType && !typeof(UnityEventBase).IsAssignableFrom(t)) return null;
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var value = Activator.CreateInstance(t, true);
            if (!(value is UnityEventBase)) FillFields(value, owner, depth + 1);
            return value;
        }

        static GameObject NewChild(Component owner, string name)
        {
            var g = new GameObject(name);
            SetParent(g.transform, owner.transform);
            return g;
        }
    }
}

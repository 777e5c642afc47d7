// The host side of the engine stand-in (no Unity counterpart): the world, the frame loop, scenes, placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        // Scene name -> manager component type (a null value is an empty scene); set by the player.
        public static IDictionary<string, Type> Scenes;

        // Component type -> its scene and prefab data, laid out when such a component is made, before it wakes; set by the player.
        public static IDictionary<Type, Action<Component>> Layouts;

        public static bool QuitRequested { get; internal set; }

        public static event Action<string, string> LogMessage;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> delayedDestroys = new List<KeyValuePair<Object, double>>();
        static readonly List<Action> posted = new List<Action>();
        static readonly object postLock = new object();
        static HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static string pendingLevel;
        static readonly List<AsyncOperation> pendingLevelOps = new List<AsyncOperation>();
        static bool quitSent;
        internal static int frame;
        internal static double now;
        internal static float deltaTime;

        internal class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double due;
        }

        // Resets the world, sets the data paths, loads PlayerPrefs and loads the first scene at once.
        public static void Start(string dataPath, string firstScene)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && (object)go.transform.parentTransform == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            filling.Clear();
            fillDepth = 0;
            pendingDestroys.Clear();
            delayedDestroys.Clear();
            lock (postLock) { posted.Clear(); pressedKeys.Clear(); }
            keysDown.Clear();
            pendingLevel = null;
            pendingLevelOps.Clear();
            Resources.ClearCache();
            QuitRequested = false;
            quitSent = false;
            frame = 0;
            now = 0;
            deltaTime = 0;

            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            Application.temporaryCachePath = Path.Combine(dataPath, "cache");
            Directory.CreateDirectory(Application.temporaryCachePath);
            Application.loadedLevelName = "";
            PlayerPrefs.Load();
            LoadLevelNow(firstScene);
        }

        public static void Post(Action action)
        {
            lock (postLock) posted.Add(action);
        }

        // GetKeyDown(key) is true during the next frame only.
        public static void PressKey(KeyCode key)
        {
            lock (postLock) pressedKeys.Add(key);
        }

        // One frame.
        public static void Step(float delta)
        {
            frame++;
            now += delta;
            deltaTime = delta;
            Action[] actions;
            lock (postLock)
            {
                keysDown = pressedKeys;
                pressedKeys = new HashSet<KeyCode>();
                actions = posted.ToArray();
                posted.Clear();
            }
            foreach (Action a in actions)
            {
                try { a(); }
                catch (Exception e) { Debug.LogError(e); }
            }

            MonoBehaviour[] list = behaviours.ToArray();
            foreach (MonoBehaviour mb in list)
            {
                if (!mb.enabledNow || mb.started || mb.destroyed || mb.addedFrame >= frame) continue;
                mb.started = true;
                IEnumerator routine = Call(mb, "Start") as IEnumerator;
                if (routine != null && !mb.destroyed) StartCoroutine(mb, routine, null);
            }
            foreach (MonoBehaviour mb in list)
                if (mb.enabledNow && mb.started && !mb.destroyed) Call(mb, "Update");

            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.lastFrame >= frame) continue;
                if (co.owner.destroyed) { Finish(co); continue; }
                if (Ready(co)) Advance(co);
            }

            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.due > now || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (!inv.owner.destroyed) CallByName(inv.owner, inv.method, "Invoke");
            }

            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.enabledNow && mb.started && !mb.destroyed && mb.addedFrame < frame) Call(mb, "LateUpdate");

            EndOfFrame();
        }

        static void EndOfFrame()
        {
            foreach (KeyValuePair<Object, double> d in delayedDestroys.ToArray())
            {
                if (d.Value > now) continue;
                delayedDestroys.Remove(d);
                pendingDestroys.Add(d.Key);
            }
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            if (QuitRequested && !quitSent)
            {
                quitSent = true;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (!mb.destroyed) Call(mb, "OnApplicationQuit");
            }
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                AsyncOperation[] ops = pendingLevelOps.ToArray();
                pendingLevel = null;
                pendingLevelOps.Clear();
                LoadLevelNow(level);
                // An async level request finishes at the end of the frame it was made in, with
                // progress jumping straight to 1, whereas Unity's async loads report progress over
                // the frames they take.
                foreach (AsyncOperation op in ops) { op.progress = 1f; op.isDone = true; }
            }
        }

        internal static void RequestLevel(string name, AsyncOperation op)
        {
            pendingLevel = name;
            if (op != null) pendingLevelOps.Add(op);
        }

        static void LoadLevelNow(string name)
        {
            Type manager;
            if (Scenes == null || name == null || !Scenes.TryGetValue(name, out manager))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it is not in the scene table.");
                return;
            }
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && (object)go.transform.parentTransform == null && !go.keepOnLoad && !go.isAssetRoot)
                    DestroyNow(go);
            Application.loadedLevelName = name;
            if (manager == null) return;
            // The scene's root object, with the manager on a child as a scene lays them out (scene data: blank).
            GameObject root = new GameObject(name) { blank = true };
            GameObject holder = new GameObject(manager.Name) { blank = true };
            holder.transform.parent = root.transform;
            holder.AddComponent(manager);
        }

        // ---- life cycle ----

        // Components whose placeholders are being filled; they wake once the outermost one's fields are all set, as a scene's data is whole before any of it wakes.
        static readonly List<Component> filling = new List<Component>();
        static int fillDepth;

        internal static void Added(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null) behaviours.Add(mb);
            filling.Add(c);
            fillDepth++;
            try
            {
                FillPlaceholders(c);
                Action<Component> layout;
                if (Layouts != null && Layouts.TryGetValue(c.GetType(), out layout)) layout(c);
            }
            finally { fillDepth--; }
            if (fillDepth > 0) return;
            Component[] ready = filling.ToArray();
            filling.Clear();
            foreach (Component r in ready) UpdateState(r);
        }

        // A component copied by Instantiate: its fields come from the original, so no placeholders are made.
        internal static void AddedCopy(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null) behaviours.Add(mb);
            UpdateState(c);
        }

        // Instantiate: the serialized fields' values (not delegates; lists copied), with references into the copied tree remapped.
        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AnyInstance))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    Type ft = f.FieldType;
                    bool list = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
                    // Fields of any other reference type, such as a [Serializable] class, are not
                    // copied and keep the new component's own value, unlike Unity's Instantiate,
                    // which copies serialized class fields too.
                    if (!ft.IsValueType && ft != typeof(string) && !ft.IsArray && !list && !typeof(Object).IsAssignableFrom(ft)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            Object copy;
            if ((object)o != null) return map.TryGetValue(o, out copy) ? copy : o;
            IList list = value as IList;
            // Only the list itself is new: its elements are the same objects, and references into
            // the copied tree are not remapped as array elements are below, unlike Unity, which
            // remaps references held in lists too.
            if (list != null && !(value is Array)) return Activator.CreateInstance(value.GetType(), list);   // a serialized List<T>: a list of its own
            Array a = value as Array;
            if (a == null) return value;
            Array b = (Array)a.Clone();
            if (!typeof(Object).IsAssignableFrom(a.GetType().GetElementType()) || a.Rank != 1) return b;
            for (int i = 0; i < b.Length; i++) b.SetValue(Remap(b.GetValue(i), map), i);
            return b;
        }

        // Brings a component's Awake/OnEnable/OnDisable in line with its object's activation and its enabled flag.
        internal static void UpdateState(Component c)
        {
            if (c.destroyed || c.destroying || c.gameObject.destroying) return;
            bool act = c.gameObject.activeInHierarchy;
            if (act && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                if (c.destroyed || c.destroying) return;
                act = c.gameObject.activeInHierarchy;
            }
            bool on = act && c.EnabledFlag;
            if (on && !c.enabledNow) { c.enabledNow = true; Call(c, "OnEnable"); }
            else if (!on && c.enabledNow) { c.enabledNow = false; Call(c, "OnDisable"); }
            if (!act && c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, null);
        }

        internal static void Refresh(GameObject go)
        {
            if (go.destroyed || go.destroying) return;
            foreach (GameObject g in go.Subtree())
                foreach (Component c in g.components.ToArray()) UpdateState(c);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if ((object)obj == null) return;
            if (delay > 0) delayedDestroys.Add(new KeyValuePair<Object, double>(obj, now + delay));
            else if (!pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if ((object)go != null) DestroyGameObject(go);
            else if (comp is Transform) Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
            else if ((object)comp != null) DestroyComponent(comp);
            else obj.destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroying) return;
            List<GameObject> all = go.Subtree();
            foreach (GameObject g in all) g.destroying = true;
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray())
                    if (c.enabledNow) { c.enabledNow = false; Call(c, "OnDisable"); }
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray())
                    if (c.awoken) Call(c, "OnDestroy");
            Transform t = go.transform;
            if ((object)t.parentTransform != null) { t.parentTransform.children.Remove(t); t.parentTransform = null; }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components) Forget(c);
                g.destroyed = true;
                objects.Remove(g);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroying) return;
            c.destroying = true;
            if (c.enabledNow) { c.enabledNow = false; Call(c, "OnDisable"); }
            if (c.awoken) Call(c, "OnDestroy");
            c.gameObject.components.Remove(c);
            Forget(c);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb == null) return;
            behaviours.Remove(mb);
            StopCoroutines(mb, null);
            invokes.RemoveAll(i => ReferenceEquals(i.owner, mb));
        }

        // ---- reflection calls ----

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // A parameterless instance method of that name, any visibility, inherited ones included.
        static MethodInfo FindMethod(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, AnyInstance, null, Type.EmptyTypes, null);
            methodCache[key] = m;
            return m;
        }

        // Calls a life-cycle method if the component has one; an exception is logged.
        internal static object Call(Component c, string name)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            return m == null ? null : Invoke(m, c, null);
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
            catch (Exception e) { Debug.LogError(e); }
            return null;
        }

        internal static object CallByName(MonoBehaviour mb, string name, string what)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null)
            {
                Debug.LogError(what + ": method " + mb.GetType().Name + "." + name + " couldn't be called.");
                return null;
            }
            return Invoke(m, mb, null);
        }

        internal static void SendMessage(GameObject go, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.destroyed) continue;
                    MethodInfo m = FindMessageMethod(c.GetType(), name, value);
                    if (m == null) continue;
                    received = true;
                    Invoke(m, c, m.GetParameters().Length == 0 ? null : new object[] { value });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // A method of that name with one parameter that takes the value, or with none.
        static MethodInfo FindMessageMethod(Type type, string name, object value)
        {
            MethodInfo none = null, one = null;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(AnyInstance))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) { if (none == null) none = m; }
                    else if (ps.Length == 1 && one == null)
                    {
                        Type pt = ps[0].ParameterType;
                        if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value)) one = m;
                    }
                }
            }
            return value != null ? (one ?? none) : (none ?? one);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, name = name };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (ReferenceEquals(co.owner, owner) && (name == null || co.name == name)) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        static bool Ready(Coroutine co)
        {
            object w = co.wait;
            if (w is WaitForSeconds) return now >= co.resumeAt;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        // Runs the routine to its next yield; a yielded IEnumerator runs nested at once.
        static void Advance(Coroutine co)
        {
            co.lastFrame = frame;
            co.wait = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                if (y is WaitForSeconds) co.resumeAt = now + ((WaitForSeconds)y).seconds;
                co.wait = y;
                return;
            }
        }

        // ---- placeholders for scene data ----

        const int MaxStandInDepth = 3;
        static int standInDepth;

        // Null serialized fields get blank stand-ins, as a scene would have filled them.
        static void FillPlaceholders(Component c)
        {
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AnyInstance))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (f.GetValue(c) != null || (!f.IsPublic && f.FieldType == typeof(Material))) continue;   // a widget's own material: copied, never blank (a sprite draws with its atlas's)
                    // Unity leaves an unassigned object reference null after loading; here a null
                    // GameObject, Transform or component field gets a new blank child object, and
                    // another engine object type gets whatever Resources.Blank returns.
                    object value = Placeholder(c, f.Name, f.FieldType);
                    if (value != null) f.SetValue(c, value);
                }
            }
        }

        static object Placeholder(Component owner, string name, Type type)
        {
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type == typeof(GameObject)) return NewChild(owner, name);
            if (type == typeof(Transform)) return NewChild(owner, name).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
                bool standIn = type.Assembly == typeof(Host).Assembly;
                if (!standIn && typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    // A reference to one of the project's parts points to the one that holds the owner (a panel's manager);
                    // any other (a button's MouseEventForward, a TweenAlpha, a Card) is the owner's own part.
                    for (Transform t = owner.transform; (object)t != null; t = t.parentTransform)
                    {
                        // A project component is looked up on the owner's object and then on each
                        // ancestor in turn, and the nearest one found is used instead of a new
                        // one, where Unity would keep only the reference the scene stored.
                        Component found = t.gameObject.GetComponent(type);
                        if ((object)found != null) return found;
                    }
                }
                // Past three nested engine components made this way the field stays null, so the
                // chain of new children made to fill fields stops there.
                if (standIn && standInDepth >= MaxStandInDepth) return null;
                if (standIn) standInDepth++;
                try { return NewChild(owner, name).AddComponent(type); }
                finally { if (standIn) standInDepth--; }
            }
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) return Resources.Blank(type, name);
            // String, List<T> and plain class fields stay null here, while Unity's deserializer
            // gives serialized strings and lists empty values and creates serialized class
            // instances.
            return null;
        }

        static GameObject NewChild(Component owner, string name)
        {
            GameObject go = new GameObject(name);
            go.blank = true;
            go.layer = owner.gameObject.layer;
            go.transform.parent = owner.transform;
            return go;
        }

        internal static void RaiseLog(string level, string text)
        {
            Action<string, string> handler = LogMessage;
            if (handler != null) handler(level, text);
        }
    }
}

// Stand-in for UnityEngine.GameObject: components, activation, messages, the object tree.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal bool keepOnLoad;   // DontDestroyOnLoad, set on roots
        internal bool isAssetRoot;  // a prefab from Resources: not part of the scene
        internal bool destroying;
        internal bool blank;        // scene or prefab data stand-in: lends blank components and children on demand
        readonly Transform tr;

        public GameObject(string name)
        {
            this.name = name;
            tr = new Transform();
            tr.Attach(this);
            components.Add(tr);
            Host.objects.Add(this);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }


        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                Transform t = tr;
                for (; t.parentTransform != null; t = t.parentTransform)
                    if (!t.gameObject.selfActive) return false;
                return t.gameObject.selfActive && !t.gameObject.isAssetRoot;
            }
        }

        internal bool IsAsset { get { return tr.root.gameObject.isAssetRoot; } }

        // This object's own flag (Unity's legacy property).
        public bool active { get { return selfActive; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Host.Refresh(this);
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (GameObject go in Subtree()) go.selfActive = state;
            Host.Refresh(this);
        }

        // This object and its descendants, depth first.
        internal List<GameObject> Subtree()
        {
            List<GameObject> list = new List<GameObject>();
            Collect(tr, list);
            return list;
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform child in t.children.ToArray()) Collect(child, list);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Host.Added(c);
            return c;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T && !c.destroyed) return (T)(object)c;
            return Lend<T>();
        }

        // A blank placeholder stands for scene data that would carry the component: it gets a blank one.
        T Lend<T>()
        {
            Type t = typeof(T);
            if (!blank || destroyed || t.IsAbstract || !typeof(Component).IsAssignableFrom(t) || t == typeof(iTween)
                || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return default(T);
            return (T)(object)AddComponent(t);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (c is T && !c.destroyed) list.Add((T)(object)c);
            return list.ToArray();
        }

        // Only active objects are searched, this one first; "active" is each object's own flag (the legacy `active`
        // the game sets with SetActiveRecursively): windows fill new rows while they are still hidden (WinMap.BuildMaps).
        public T GetComponentInChildren<T>()
        {
            foreach (GameObject go in Subtree())
            {
                if (!go.selfActive || go.destroyed) continue;
                foreach (Component c in go.components)
                    if (c is T && !c.destroyed) return (T)(object)c;
            }
            return selfActive && !destroyed ? Lend<T>() : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            foreach (GameObject go in Subtree())
                if (go.selfActive && !go.destroyed) list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) { Host.SendMessage(this, methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Host.SendMessage(this, methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Host.SendMessage(this, methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Host.SendMessage(this, methodName, value, options); }

        // An active object by name, or by path "a/b" (a leading '/' means a root).
        public static GameObject Find(string name)
        {
            string first = name, rest = null;
            bool rootOnly = name.StartsWith("/");
            if (rootOnly) name = name.Substring(1);
            int slash = name.IndexOf('/');
            if (slash >= 0) { first = name.Substring(0, slash); rest = name.Substring(slash + 1); }
            else first = name;
            foreach (GameObject go in Host.objects.ToArray())
            {
                if (go.name != first || !go.activeInHierarchy || (rootOnly && go.tr.parentTransform != null)) continue;
                if (rest == null) return go;
                Transform t = go.tr.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        // Instantiate: a new active object with new components of the same types; children are not copied, serialized references are (Host.CopyFields).
        internal GameObject Clone()
        {
            GameObject go = new GameObject(name + "(Clone)");
            go.selfActive = false;
            go.layer = layer;
            go.blank = blank;
            go.tr.localPosition = tr.localPosition;
            go.tr.localRotation = tr.localRotation;
            go.tr.localScale = tr.localScale;
            foreach (Component c in components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = go.AddComponent(c.GetType());
                Host.CopyFields(c, copy);
                Behaviour b = c as Behaviour;
                if ((object)b != null) ((Behaviour)copy).enabledFlag = b.enabledFlag;
            }
            go.SetActive(true);
            return go;
        }
    }
}

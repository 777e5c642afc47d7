// Stand-in for UnityEngine.Object: identity, Unity's "destroyed equals null" rule, Destroy/Instantiate/FindObjectOfType.
using System;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = Interlocked.Increment(ref lastId);
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return id; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object o)
        {
            if (o == null) return destroyed;
            Object other = o as Object;
            return (object)other != null && this == other;
        }

        public override int GetHashCode() { return id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Host.ScheduleDestroy(obj, 0f); }

        public static void Destroy(Object obj, float t) { Host.ScheduleDestroy(obj, t); }

        public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject;
            if ((object)go == null && obj is Component) go = ((Component)obj).gameObject;
            if ((object)go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            if ((object)go != null) return go.Clone();
            Component c = original as Component;
            if ((object)c != null) return c.gameObject.Clone().GetComponent(c.GetType());
            // A shallow memberwise copy; Unity's Instantiate copies an object's serialized data
            // instead.
            Object copy = (Object)original.MemberwiseClone();
            copy.id = Interlocked.Increment(ref lastId);
            copy.destroyed = false;
            copy.objectName = original.name + "(Clone)";
            copy.AfterCopy();
            return copy;
        }

        internal virtual void AfterCopy() { }

        // The first live component of that type: an active one if any, else an inactive one.
        public static Object FindObjectOfType(Type type)
        {
            Component inactive = null;
            foreach (GameObject go in Host.objects)
            {
                if (go.destroyed || go.IsAsset) continue;
                foreach (Component c in go.components)
                {
                    if (!type.IsInstanceOfType(c) || c.destroyed) continue;
                    if (go.activeInHierarchy) return c;
                    if ((object)inactive == null) inactive = c;
                }
            }
            // Falls back to a component on an inactive object, where Unity's
            // FindObjectOfType(Type) returns null unless an active object has one.
            return inactive;
        }
    }
}

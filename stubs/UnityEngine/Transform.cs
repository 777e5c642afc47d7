// Stand-in for UnityEngine.Transform: local position/rotation/scale and the parent/child tree.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds a node's local position, rotation and scale, and a parent/child tree whose child lists
    /// the parent setter keeps in step on both sides.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // Setting re-parents; the local values are kept as they are.
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if ((object)parentTransform == (object)value) return;
                if ((object)parentTransform != null) parentTransform.children.Remove(this);
                // Unity keeps the world position on re-parenting by changing the local values;
                // this stub leaves them as they were.
                parentTransform = value;
                if ((object)value != null) value.children.Add(this);
                Host.Refresh(gameObject);
            }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        // Scene data stand-ins (blank objects) lend blank children up to the index asked for.
        public Transform GetChild(int index)
        {
            while (gameObject.blank && index >= children.Count && index >= 0)
                new GameObject("child_" + children.Count) { blank = true, layer = gameObject.layer }.transform.parent = this;
            return children[index];
        }

        public Transform FindChild(string name) { return Find(name); }

        // A direct child by name, or a path "a/b" of children; inactive ones included.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.children)
                    if (child.gameObject.name == part) { next = child; break; }
                if ((object)next == null && !t.gameObject.blank) return null;
                if ((object)next == null)
                {
                    GameObject child = new GameObject(part) { blank = true, layer = t.gameObject.layer };
                    next = child.transform;
                    next.parent = t;
                }
                t = next;
            }
            return t;
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray()) child.parent = null;
        }
    }
}

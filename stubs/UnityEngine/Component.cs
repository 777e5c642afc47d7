// Stand-in for UnityEngine.Component and Behaviour: the parts attached to a GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;
        internal bool awoken, enabledNow, started, destroying;
        internal int addedFrame;

        internal void Attach(GameObject go) { owner = go; addedFrame = Host.frame; }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }

        public override string name { get { return owner.name; } set { owner.name = value; } }

        internal virtual bool EnabledFlag { get { return true; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }

        public void SendMessage(string methodName) { Host.SendMessage(owner, methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Host.SendMessage(owner, methodName, null, options); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        internal override bool EnabledFlag { get { return enabledFlag; } }

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Host.UpdateState(this);
            }
        }
    }
}

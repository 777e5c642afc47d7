// Stand-in for UnityEngine.MonoBehaviour, Coroutine and WaitForSeconds: scripts, coroutines and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName)
        {
            object result = Host.CallByName(this, methodName, "StartCoroutine");
            IEnumerator routine = result as IEnumerator;
            return routine == null ? null : Host.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) { Host.StopCoroutines(this, methodName); }

        public void StopAllCoroutines() { Host.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, due = Host.now + time }); }

        public void CancelInvoke() { Host.invokes.RemoveAll(i => ReferenceEquals(i.owner, this)); }

        public void CancelInvoke(string methodName) { Host.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName); }

        public bool IsInvoking(string methodName) { return Host.invokes.Exists(i => ReferenceEquals(i.owner, this) && i.method == methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double resumeAt;
        internal int lastFrame;
        internal bool done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}

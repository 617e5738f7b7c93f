// Stand-in for the Unity engine (UnityEngine): Behaviour, MonoBehaviour (life cycle, coroutines,
// Invoke) and the coroutine yield objects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool enabled_ = true;
        public bool enabled
        {
            get { return enabled_; }
            set
            {
                if (value == enabled_) return;
                enabled_ = value;
                if (this is MonoBehaviour m) m.RefreshEnabled();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NoCopy] internal bool awoken, started, enableCalled;
        [NoCopy] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NoCopy] internal readonly List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();

        internal void DoAwake()
        {
            if (awoken) return;
            awoken = true;
            Engine.Send(this, "Awake", null);
            RefreshEnabled();
        }

        // Sends OnEnable / OnDisable when the behaviour starts or stops being enabled on an
        // active object.
        internal void RefreshEnabled()
        {
            bool now = awoken && enabled && !destroyed && go.InScene && go.activeInHierarchy;
            if (now == enableCalled) return;
            enableCalled = now;
            Engine.Send(this, now ? "OnEnable" : "OnDisable", null);
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            if (!go.activeInHierarchy) return Coroutine.Start(this, null, methodName);
            return Coroutine.Start(this, (IEnumerator)Engine.Call(this, methodName, value), methodName);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines) if (c.methodName == methodName) c.done = true;
            coroutines.RemoveAll(c => c.done);
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool done;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, methodName = methodName };
            if (!owner.gameObject.activeInHierarchy)
            {
                // As in the engine: an inactive object runs no coroutines.
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                c.done = true;
                return c;
            }
            c.stack.Push(routine);
            owner.coroutines.Add(c);
            c.Step();
            return c;
        }

        internal bool Ready()
        {
            if (done || steppedFrame == Time.frameCount) return false;
            switch (waitingFor)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case WWW w: return w.isDone;
                default: return true;
            }
        }

        internal void Step()
        {
            steppedFrame = Time.frameCount;
            waitingFor = null;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); break; }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}

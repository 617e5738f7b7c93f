// Stand-in for the Unity engine (UnityEngine): Behaviour, MonoBehaviour (life cycle and
// coroutines) and the coroutine yield objects.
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
            // Coroutines can be stopped only by method name here; Unity can also stop them by
            // IEnumerator or Coroutine.
            foreach (Coroutine c in coroutines) if (c.methodName == methodName) c.done = true;
            coroutines.RemoveAll(c => c.done);
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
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
        internal IEnumerator routine;
        internal object waitingFor;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool done;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, methodName = methodName, routine = routine };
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
            owner.coroutines.Add(c);
            c.Step();
            return c;
        }

        // null, a number or false wait for the next frame; WaitForSeconds for game time; a WWW
        // until it is done.
        internal bool Ready()
        {
            if (done || steppedFrame == Time.frameCount) return false;
            if (waitingFor is WaitForSeconds) return Time.time >= resumeAt;
            if (waitingFor is WWW w) return w.isDone;
            // Any other yielded value resumes in the next frame, a Coroutine included, where Unity
            // waits for a yielded Coroutine to finish.
            return true;
        }

        internal void Step()
        {
            steppedFrame = Time.frameCount;
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e); more = false; }
            if (more && !done)
            {
                waitingFor = routine.Current;
                if (waitingFor is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}

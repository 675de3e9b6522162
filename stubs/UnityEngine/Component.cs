// Stand-in for Unity's Component, Behaviour, MonoBehaviour, coroutines and yield instructions (engine not rebuilt).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, it = routine };
            Player.routines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines() => Player.routines.ForEach(c => c.done |= (object)c.owner == this);

        public void Invoke(string methodName, float time)
            => Player.timers.Add(new Player.Timer { owner = this, method = methodName, due = Time.now + time, frame = Time.frame });

        public void CancelInvoke() => Player.timers.RemoveAll(t => (object)t.owner == this);
        public void CancelInvoke(string methodName) => Player.timers.RemoveAll(t => (object)t.owner == this && t.method == methodName);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator it;
        internal object wait;
        internal int frame;
        internal double until;
        internal bool done;

        // Resumes the routine once what it waits for is over (atEnd: the end-of-frame phase).
        internal void Tick(bool atEnd)
        {
            if (done |= !owner || owner.dying || owner.gameObject.dying) return;
            // An inactive owner only pauses the routine, which resumes when the object is
            // reactivated; Unity stops all coroutines of a GameObject when it is deactivated.
            if (!owner.gameObject.activeInHierarchy) return;
            try
            {
                if (wait is WaitForEndOfFrame ? atEnd
                    : !atEnd && (wait is Coroutine c ? c.done
                    : wait is AsyncOperation a ? a.isDone
                    : Time.frame > frame && (wait is WaitForSeconds ? Time.now + 1e-9 >= until : !(wait is WaitUntil u) || u.predicate())))
                    Step();
            }
            catch (Exception e)
            {
                done = true;
                Player.Fail(e);
            }
        }

        internal void Step()
        {
            try
            {
                if (done = !it.MoveNext())
                {
                    // As in Unity, a routine waiting on this one goes on in the same frame.
                    foreach (var r in Player.routines.ToArray())
                        if (r.wait == this) r.Tick(false);
                    return;
                }
                wait = it.Current;
                frame = Time.frame;
                if (wait is IEnumerator nested)
                    wait = owner.StartCoroutine(nested);
                else if (wait is WaitForSeconds s)
                    until = Time.now + s.seconds;
            }
            catch (Exception e)
            {
                done = true;
                Player.Fail(e);
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }
}

// Stand-in for Unity: the host's side that Unity hides - frames, messages, coroutines and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives the scene as the Unity player would: the host (example, tests) builds objects, then
    /// runs frames. Not a Unity API.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static event Action onAdvanceTweens;
        internal static event Action onReset;

        /// <summary>One frame: time, Start, Update, coroutines, tweens, then pending Destroy calls.</summary>
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            // Time.deltaTime is used as given here, with no cap; Unity limits it to
            // Time.maximumDeltaTime after a long frame.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (var b in behaviours.ToArray())
                if (b.live && !b.started && !b.isDestroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            // Update is the only per-frame message sent. Unity's FixedUpdate and LateUpdate passes
            // have no counterpart here, so such methods on a behaviour are never called.
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started && !b.isDestroyed) Send(b, "Update");

            foreach (var co in coroutines.ToArray())
                if (!co.finished && !co.stopped && Scheduler.Ready(co)) Scheduler.Advance(co);
            coroutines.RemoveAll(c => c.finished || c.stopped);

            onAdvanceTweens?.Invoke();

            while (pendingDestroy.Count > 0)
            {
                var o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        /// <summary>Runs frames until the given time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0; t < seconds - 1e-5f; t += deltaTime) Frame(deltaTime);
        }

        public static void Quit() { Broadcast("OnApplicationQuit"); }

        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        static void Broadcast(string message, params object[] args)
        {
            foreach (var b in behaviours.ToArray())
                if (b.gameObject.activeInHierarchy && !b.isDestroyed) Send(b, message, args);
        }

        /// <summary>Empties the scene: every object is gone (and compares equal to null), time starts again.</summary>
        public static void Reset()
        {
            // Objects and components are only marked destroyed, and no OnDisable or OnDestroy is
            // sent. Unity sends both to the behaviours of a scene when it is unloaded.
            foreach (var go in objects)
            {
                go.isDestroyed = true;
                foreach (var c in go.components) c.isDestroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1;
            Time.frameCount = 0;
            onReset?.Invoke();
        }

        internal static Component Create(Type type, GameObject go)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (c is Behaviour b) behaviours.Add(b);
            return c;
        }

        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a message method declared on the object's class or a base, at any access level.</summary>
        internal static void Send(object target, string message, params object[] args)
        {
            var type = target.GetType();
            if (!messageCache.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messageCache[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, target as Object);
            }
        }

        /// <summary>
        /// Brings the object's subtree in line with its activity: Awake once and OnEnable for what
        /// became active, OnDisable and stopped coroutines for what became inactive.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            if (go.isDestroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var b in go.components.OfType<Behaviour>().ToArray())
                Refresh(b);
            if (!active)
                foreach (var co in coroutines)
                    if (co.owner.gameObject == go) co.stopped = true;
            foreach (var child in go.transform.children.ToArray())
                Refresh(child.gameObject);
        }

        internal static void Refresh(Behaviour b)
        {
            if (b.isDestroyed) return;
            if (b.gameObject.activeInHierarchy)
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                if (b.m_enabled && !b.live && b.gameObject.activeInHierarchy && !b.isDestroyed)
                {
                    b.live = true;
                    Send(b, "OnEnable");
                }
            }
            if (b.live && !(b.m_enabled && b.gameObject.activeInHierarchy))
            {
                b.live = false;
                Send(b, "OnDisable");
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                var tree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
                var behs = tree.SelectMany(o => o.components.OfType<Behaviour>()).ToList();
                foreach (var b in behs)
                    if (b.live) { b.live = false; Send(b, "OnDisable"); }
                foreach (var b in behs)
                    if (b.awoken) Send(b, "OnDestroy");
                foreach (var o in tree)
                {
                    o.isDestroyed = true;
                    foreach (var c in o.components) Forget(c);
                    objects.Remove(o);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // This throws at the end of the frame in which Destroy was called. For the same
                // call, Unity logs this error and goes on without destroying anything.
                if (c is Transform) throw new InvalidOperationException("Destroying the transform component is not permitted.");
                if (c is Behaviour b)
                {
                    if (b.live) { b.live = false; Send(b, "OnDisable"); }
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else
            {
                // Only OnDestroy is sent here. Unity also calls OnDisable on a ScriptableObject
                // that is being destroyed.
                Send(obj, "OnDestroy");
                obj.isDestroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c.isDestroyed = true;
            if (c is Behaviour b) behaviours.Remove(b);
            foreach (var co in coroutines)
                if (co.owner == c) co.stopped = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal object wait;
        internal int waitFrame;
        internal float waitUntil;
        internal bool finished, stopped;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A yield that holds its coroutine while keepWaiting is true, checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float seconds, until = -1;
        public WaitForSecondsRealtime(float time) { seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                // The deadline is read from Time.unscaledTime, which in this stub moves only by
                // the deltaTime passed to Engine.Frame. Unity's version reads
                // Time.realtimeSinceStartup, the wall clock, so here a wait of 1 second with
                // frames of 0.02 ends after 50 frames, however long they really take.
                if (until < 0) until = Time.unscaledTime + seconds;
                if (Time.unscaledTime < until) return true;
                until = -1;
                return false;
            }
        }
    }

    static class Scheduler
    {
        /// <summary>Steps the coroutine until it yields something to wait for; nested enumerators run to their end first.</summary>
        internal static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                if (co.stopped) return;
                var e = co.stack.Peek();
                bool moved;
                try
                {
                    moved = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex, co.owner);
                    co.stack.Clear();
                    break;
                }
                if (co.stopped) return;
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                var y = e.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other)
                {
                    if (other.finished) continue;
                    other.waiters.Add(co);
                }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) co.waitUntil = Time.time + ws.seconds;
                return;
            }
            co.finished = true;
            foreach (var w in co.waiters.ToArray())
                if (!w.finished && !w.stopped && w.wait == co) Advance(w);
        }

        internal static bool Ready(Coroutine co)
        {
            if (co.wait is Coroutine) return false;
            if (Time.frameCount <= co.waitFrame) return false;
            if (co.wait is WaitForSeconds) return Time.time >= co.waitUntil;
            return true;
        }
    }
}

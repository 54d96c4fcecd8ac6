// Stand-in for DOTween: float and Transform tweens advanced by the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad }

    /// <summary>
    /// A running animation. Each frame it advances by Time.deltaTime (Time.unscaledDeltaTime after
    /// SetUpdate(true)); on its first step it reads the start value, and when its elapsed time reaches
    /// the duration it sets the end value exactly and ends.
    /// </summary>
    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool isIndependentUpdate;
        internal bool isRelative;
        internal bool isFrom;
        internal bool isFromRelative;
        internal bool started;
        internal bool completed;
        internal bool killed;
        // The object the tween animates, if any; the tween is killed once it is destroyed.
        internal UnityEngine.Object target;
        internal bool hasTarget;

        internal Tween() { }

        internal bool Alive { get { return !completed && !killed; } }

        internal bool TargetLost { get { return hasTarget && target == null; } }

        /// <summary>Reads the current value and works out the start and end values.</summary>
        internal abstract void Startup();

        /// <summary>Sets the value at eased position e (0 = start, 1 = end).</summary>
        internal abstract void Apply(float e);

        internal void Step(float dt)
        {
            if (!Alive)
                return;
            if (TargetLost)
            {
                DoKill();
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            elapsed += dt;
            if (elapsed >= duration)
            {
                Apply(1f);
                completed = true;
                TweenManager.Remove(this);
            }
            else
            {
                Apply(Evaluate(ease, elapsed / duration));
            }
        }

        internal void DoKill()
        {
            if (!Alive)
                return;
            killed = true;
            TweenManager.Remove(this);
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad:
                    if (t < 0.5f)
                        return 2f * t * t;
                    float u = -2f * t + 2f;
                    return 1f - u * u / 2f;
                default:
                    return t;
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    /// <summary>A tween over any value type, driven through a getter and a setter.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, T> add;
        readonly Func<T, T, float, T> lerp;
        readonly T endValue;
        T from;
        T to;

        internal TweenerCore(Func<T> getter, Action<T> setter, T endValue, float duration,
            Func<T, T, T> add, Func<T, T, float, T> lerp, UnityEngine.Object target)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.add = add;
            this.lerp = lerp;
            this.target = target;
            hasTarget = !ReferenceEquals(target, null);
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            T current = getter();
            if (isFrom)
            {
                // The target jumps to the given value (an offset from the current one if relative)
                // and comes back to where it was.
                from = isFromRelative || isRelative ? add(current, endValue) : endValue;
                to = current;
            }
            else
            {
                from = current;
                to = isRelative ? add(current, endValue) : endValue;
            }
        }

        internal override void Apply(float e)
        {
            setter(e >= 1f ? to : lerp(from, to, e));
        }
    }

    /// <summary>The live tweens, stepped once per engine frame and dropped when the scene is emptied.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.onAdvanceTweens += Advance;
            Engine.onReset += Reset;
        }

        internal static void Add(Tween t) { tweens.Add(t); }

        internal static void Remove(Tween t) { tweens.Remove(t); }

        static void Advance()
        {
            // A setter may start or kill tweens, so step a snapshot.
            foreach (var t in tweens.ToArray())
            {
                try
                {
                    t.Step(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a failing tween is killed and the others go on.
                    t.DoKill();
                    Console.WriteLine("DOTween: a tween was killed because it threw: " + e);
                }
            }
        }

        static void Reset()
        {
            foreach (var t in tweens.ToArray())
                t.killed = true;
            tweens.Clear();
        }
    }

    public static class DOTween
    {
        /// <summary>Tweens a float from the getter's value (read on the first step) to endValue.</summary>
        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(getter, setter, endValue, duration,
                (a, b) => a + b, (a, b, e) => a + (b - a) * e, null);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Tweens localPosition; with snapping the values are rounded to whole numbers.</summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector3>(() => target.localPosition, v => target.localPosition = v, endValue, duration,
                (a, b) => a + b,
                (a, b, e) =>
                {
                    var v = a + (b - a) * e;
                    return snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;
                },
                target);
        }

        /// <summary>Tweens localScale.</summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(() => target.localScale, v => target.localScale = v, endValue, duration,
                (a, b) => a + b, (a, b, e) => a + (b - a) * e, target);
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>isIndependentUpdate true: the tween runs on unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>The end value becomes an offset from the start value. No effect once started.</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (!t.started)
                t.isRelative = true;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>The tween runs from the given value back to the current one. No effect once started.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            return From(t, false);
        }

        /// <summary>As From(); isRelative takes the given value as an offset from the current one.</summary>
        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            if (!t.started)
            {
                t.isFrom = true;
                t.isFromRelative = isRelative;
            }
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Yieldable in a coroutine: waits until the tween has completed or was killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitForTweenCompletion(t);
        }

        sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;

            public WaitForTweenCompletion(Tween tween) { this.tween = tween; }

            public override bool keepWaiting { get { return tween.Alive; } }
        }
    }
}

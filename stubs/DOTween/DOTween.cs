// Stand-in for the DOTween tweening library: a plain stand-in, not the real library.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only some of DOTween's Ease values exist here. The library also has Quart, Quint, Expo,
    /// Circ, Elastic and Flash eases, among others, which code built against this enum cannot name.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InBounce, OutBounce }

    /// <summary>
    /// DOTween's LoopType also has Incremental, which this enum lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        static readonly List<Tween> sTweens = new List<Tween>();

        static DOTween()
        {
            Player.Ticks += Tick;
            Player.Resetting += () => { sTweens.Clear(); defaultEaseType = Ease.OutQuad; };
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in sTweens.ToArray())
            {
                if (!t.killed && t.target == target) { t.Kill(complete); n++; }
            }
            return n;
        }

        public static bool IsTweening(object target)
        {
            foreach (Tween t in sTweens)
            {
                if (!t.killed && !t.done && t.target == target) return true;
            }
            return false;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            sTweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => sTweens.Remove(t);

        // Once a frame, after Update: every free-standing tween moves on by the frame's game time.
        // Tweens made during this pass start on the next frame; one that throws is reported and killed.
        static void Tick()
        {
            float dt = Time.deltaTime;
            int n = sTweens.Count;
            for (int i = 0; i < n && i < sTweens.Count; i++)
            {
                Tween t = sTweens[i];
                try
                {
                    if (!t.killed && t.GotoTime(t.elapsed + dt) && !t.killed && t.autoKill) t.killed = true;
                }
                catch (Exception e)
                {
                    t.killed = true;
                    Player.Fail(e);
                }
            }
            sTweens.RemoveAll(t => t.killed);
        }
    }

    public abstract class Tween
    {
        const float Epsilon = 1e-4f;

        public object target;
        public TweenCallback onComplete;
        internal float delay, elapsed, at;
        internal int loops = 1, lastLoop;
        internal LoopType loopType;
        internal Ease ease = Ease.Linear;
        internal AnimationCurve curve;
        internal bool autoKill = true, killed, done, started;

        internal abstract float Duration { get; }
        internal float Full => loops < 0 ? float.PositiveInfinity : delay + Duration * loops;

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !done && loops >= 0) GotoTime(Full);
            killed = true;
            OnKill();
        }


        internal virtual void OnKill() { }
        internal virtual void Startup() { }
        internal virtual void NewLoop() { }
        internal abstract void Render(float position);

        // Moves the tween to its own time (delay included); true once it has completed.
        internal bool GotoTime(float time)
        {
            if (killed || done) return done;
            if (target is UnityEngine.Object o && o == null)
            {
                killed = true;
                return false;
            }
            elapsed = time;
            if (time < delay) return false;
            if (!started)
            {
                started = true;
                Startup();
            }
            float d = Duration, t = time - delay;
            bool end = d <= 0 || loops >= 0 && t >= d * loops - Epsilon;
            int loop = end ? Math.Max(loops - 1, 0) : (int)(t / d);
            float pos = end ? d : Math.Min(t - loop * d, d);
            if (loop != lastLoop)
            {
                lastLoop = loop;
                NewLoop();
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) pos = d - pos;
            Render(d > 0 ? EaseValue(pos / d) * d : 0);
            if (end && !killed)
            {
                done = true;
                onComplete?.Invoke();
            }
            return end;
        }

        float EaseValue(float f)
        {
            if (curve != null) return curve.Evaluate(f);
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.InSine: return 1 - MathF.Cos(f * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(f * MathF.PI / 2);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * f) - 1);
                case Ease.InQuad: return f * f;
                case Ease.OutQuad: return -f * (f - 2);
                case Ease.InOutQuad: return f < 0.5f ? 2 * f * f : -1 + (4 - 2 * f) * f;
                case Ease.InCubic: return f * f * f;
                case Ease.OutCubic: f -= 1; return f * f * f + 1;
                case Ease.InOutCubic: return f < 0.5f ? 4 * f * f * f : (f - 1) * (2 * f - 2) * (2 * f - 2) + 1;
                case Ease.InBack: return f * f * ((s + 1) * f - s);
                case Ease.OutBack: f -= 1; return f * f * ((s + 1) * f + s) + 1;
                case Ease.InBounce: return 1 - Bounce(1 - f);
                case Ease.OutBounce: return Bounce(f);
                default: return f;
            }
        }

        static float Bounce(float f)
        {
            if (f < 1 / 2.75f) return 7.5625f * f * f;
            if (f < 2 / 2.75f) { f -= 1.5f / 2.75f; return 7.5625f * f * f + 0.75f; }
            if (f < 2.5f / 2.75f) { f -= 2.25f / 2.75f; return 7.5625f * f * f + 0.9375f; }
            f -= 2.625f / 2.75f;
            return 7.5625f * f * f + 0.984375f;
        }
    }

    // A tween of one value (a Vector3; floats ride in x) from where it is when it starts to an end value.
    public class Tweener : Tween
    {
        readonly Func<Vector3> mGet;
        readonly Action<Vector3> mSet;
        readonly Vector3 mEnd;
        readonly float mDuration;
        Vector3 mStart;

        internal Tweener(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            this.target = target;
            mGet = get;
            mSet = set;
            mEnd = end;
            mDuration = duration;
            ease = DOTween.defaultEaseType;
            DOTween.Add(this);
        }

        internal override float Duration => mDuration;
        internal override void Startup() => mStart = mGet();
        internal override void Render(float position) => mSet(mStart + (mEnd - mStart) * (mDuration > 0 ? position / mDuration : 1));
    }

    public class Sequence : Tween
    {
        readonly List<Tween> mItems = new List<Tween>();
        float mDuration, mLastStart;

        internal Sequence() { }

        internal override float Duration => mDuration;

        public Sequence Append(Tween t) => Insert(mDuration, t);

        public Sequence Join(Tween t)
        {
            float last = mLastStart;
            Insert(last, t);
            mLastStart = last;
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Remove(t);
            if (t.loops < 0) t.loops = 1;
            t.at = atPosition;
            int i = mItems.Count;
            while (i > 0 && mItems[i - 1].at > atPosition) i--;
            mItems.Insert(i, t);
            mLastStart = atPosition;
            mDuration = Math.Max(mDuration, atPosition + t.Full);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => Insert(mDuration, new Callback(callback));

        public Sequence AppendInterval(float interval)
        {
            mLastStart = mDuration;
            mDuration += interval;
            return this;
        }

        internal override void NewLoop()
        {
            foreach (Tween t in mItems) t.done = false;
        }

        internal override void Render(float position)
        {
            for (int i = 0; i < mItems.Count && !killed; i++)
            {
                Tween t = mItems[i];
                if (position >= t.at) t.GotoTime(position - t.at);
            }
        }

        internal override void OnKill()
        {
            foreach (Tween t in mItems) t.killed = true;
        }

        class Callback : Tween
        {
            public Callback(TweenCallback callback) => onComplete = callback;
            internal override float Duration => 0;
            internal override void Render(float position) { }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.curve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
        {
            t.curve = curve;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, () => target.position, v => target.position = v, endValue, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOValue(this Slider target, float endValue, float duration) =>
            new Tweener(target, () => new Vector3(target.value, 0, 0), v => target.value = v.x, new Vector3(endValue, 0, 0), duration);
    }
}

// Stand-in for DOTween (DG.Tweening) core: tweens and sequences that really run on the engine stand-in's clock.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc,
        InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash
    }

    /// <summary>
    /// DOTween's Incremental loop type is absent from this stub.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D }
    /// <summary>
    /// Only two of DOTween's rotate modes are here; its WorldAxisAdd and LocalAxisAdd are absent.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal object target;
        internal float timeScale = 1f;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool autoKill = true, active = true, playing = true, started, startupDone, complete;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;
        internal Sequence parent;
        internal float position;

        internal virtual float Duration => duration;
        private int Loops => loops == 0 || (loops < 0 && parent != null) ? 1 : loops;
        internal float FullDuration => Loops < 0 ? float.PositiveInfinity : delay + Duration * Loops;

        internal abstract void Startup();
        internal abstract void Apply(float inCycle, int cycle, bool callbacks);
        internal virtual void Killed() { }

        // Back to the start values (once captured), not complete, callbacks to fire again.
        internal virtual void DoRewind()
        {
            position = 0f;
            complete = false;
            if (startupDone) Apply(0f, 0, false);
        }

        // Moves the tween to a time (delay included) and fires what that passes; callbacks = false mutes the
        // callbacks nested inside a Sequence (as DOTween's Complete does), not the tween's own.
        internal void Goto(float to, bool callbacks)
        {
            if (!active) return;
            float full = FullDuration;
            position = to = Math.Min(to, full);
            if (to < delay) return;
            bool own = callbacks || parent == null;
            if (!startupDone) { startupDone = true; Startup(); }
            if (!started) { started = true; if (own) DOTween.Fire(onStart); }
            float d = Duration, t = to - delay, inCycle = d;
            int cycle = Math.Max(1, Loops) - 1;
            if (d > 0 && to < full)
            {
                cycle = (int)(t / d);
                inCycle = t - cycle * d;
            }
            Apply(inCycle, cycle, callbacks);
            if (own) DOTween.Fire(onUpdate);
            if (to >= full && active)
            {
                complete = true;
                if (own) DOTween.Fire(onComplete);
                if (autoKill && parent == null) DoKill(false);
            }
        }

        internal float Eased(float x, int cycle)
        {
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) x = 1 - x;
            return easeCurve != null ? easeCurve.Evaluate(x) : DOTween.Evaluate(ease, x);
        }

        internal void DoKill(bool complete)
        {
            if (!active) return;
            if (complete && !this.complete && !float.IsInfinity(FullDuration)) Goto(FullDuration, false);
            if (!active) return;
            active = playing = false;
            Killed();
            DOTween.Fire(onKill);
        }
    }

    public class Tweener : Tween
    {
        private readonly Action _startup;
        private readonly Action<float> _apply;

        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            _startup = startup;
            _apply = apply;
        }

        internal override void Startup() => _startup();
        internal override void Apply(float inCycle, int cycle, bool callbacks) =>
            _apply(Eased(duration > 0 ? inCycle / duration : 1f, cycle));
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item { public float at, length; public Tween tween; public TweenCallback callback; public bool fired; }

        private List<Item> _items = new List<Item>();
        private float _lastAt;
        private int _cycle;

        internal Sequence() => ease = Ease.Linear;

        internal override float Duration => _items.Count == 0 ? 0f : _items.Max(i => i.at + (i.tween?.FullDuration ?? i.length));

        private Sequence Add(float at, Tween tween, TweenCallback callback, float length = 0f)
        {
            if (startupDone || tween != null && (tween.parent != null || !tween.active || tween == this)) return this;
            if (tween != null) tween.parent = this;
            _items.Add(new Item { at = at, tween = tween, callback = callback, length = length });
            _lastAt = at;
            return this;
        }

        public Sequence Append(Tween t) => Add(Duration, t, null);
        public Sequence Join(Tween t) => Add(_lastAt, t, null);
        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t, null);
        public Sequence AppendCallback(TweenCallback callback) => Add(Duration, null, callback);
        public Sequence InsertCallback(float atPosition, TweenCallback callback) => Add(atPosition, null, callback);
        public Sequence AppendInterval(float interval) => Add(Duration, null, null, interval);

        internal override void Startup() => _items = _items.OrderBy(i => i.at).ToList();

        internal override void Apply(float inCycle, int cycle, bool callbacks)
        {
            if (cycle != _cycle)
            {
                RewindItems();
                _cycle = cycle;
            }
            float d = Duration;
            float t = d > 0 ? Eased(inCycle / d, 0) * d : 0f;
            foreach (Item i in _items.ToArray())
            {
                if (!active) return;
                if (t < i.at) continue;
                if (i.callback != null && !i.fired)
                {
                    i.fired = true;
                    if (callbacks) DOTween.Fire(i.callback);
                }
                // At the sequence's end every nested tween ends too (t - i.at may fall a rounding short of its end)
                else if (i.tween != null && !i.tween.complete) i.tween.Goto(t >= d ? i.tween.FullDuration : t - i.at, callbacks);
            }
        }

        internal override void DoRewind()
        {
            position = 0f;
            complete = false;
            RewindItems();
            _cycle = 0;
        }

        private void RewindItems()
        {
            for (int n = _items.Count - 1; n >= 0; n--)
            {
                _items[n].fired = false;
                _items[n].tween?.DoRewind();
            }
        }

        internal override void Killed()
        {
            foreach (Item i in _items)
                if (i.tween != null) i.tween.active = i.tween.playing = false;
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();
        private static DOTweenComponent s_component;

        // The engine stand-in's frame loop drives the tweens through this component's Update, as DOTween's own does.
        private sealed class DOTweenComponent : MonoBehaviour
        {
            private void Update() => ManualUpdate(Time.deltaTime);
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (s_component == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_component = go.AddComponent<DOTweenComponent>();
            }
            s_tweens.Add(t);
            return t;
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            return Add(new Tweener(null, duration, () => start = getter(), p => setter(start + (endValue - start) * p)));
        }

        public static int Kill(object target, bool complete = false)
        {
            // Tweens are matched by target only; DOTween's Kill(targetOrId) also matches a tween's
            // id, which this stub has no way to set.
            Tween[] found = s_tweens.Where(t => t.active && t.parent == null && target != null && Equals(t.target, target)).ToArray();
            foreach (Tween t in found) t.DoKill(complete);
            return found.Length;
        }

        // Advances every playing tween by deltaTime seconds (the component calls it once per engine frame);
        // a tween whose target object was destroyed, or whose step throws, is killed, as DOTween's safe mode does.
        public static void ManualUpdate(float deltaTime)
        {
            // Unlike DOTween's ManualUpdate, which only advances tweens set to UpdateType.Manual
            // and also takes an unscaled delta, this one advances every top-level playing tween.
            foreach (Tween t in s_tweens.ToArray())
            {
                if (!t.active || t.parent != null || !t.playing || t.complete) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.DoKill(false); continue; }
                try { t.Goto(t.position + deltaTime * t.timeScale, true); }
                catch (Exception e) { SafeModeWarning(e); t.DoKill(false); }
            }
            s_tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { SafeModeWarning(e); }
        }

        // Safe mode takes care of an error in a tween or its callback and reports it as a warning.
        private static void SafeModeWarning(Exception e) => Debug.LogWarning("DOTween safe mode took care of an error in a tween: " + e);

        // Ease curves: each family's "In" curve; Out and InOut are its mirror and its two halves.
        internal static float Evaluate(Ease ease, float x)
        {
            if (x <= 0f) return 0f;
            if (x >= 1f) return 1f;
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            // Flash, InFlash, OutFlash and InOutFlash run linear in this stub; in DOTween they
            // flash back and forth as set by their overshoot and period.
            if (ease == Ease.Linear || ease >= Ease.Flash) return x;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            if (kind == 0) return In(family, x);
            if (kind == 1) return 1f - In(family, 1f - x);
            return x < 0.5f ? In(family, 2f * x) / 2f : 1f - In(family, 2f - 2f * x) / 2f;
        }

        private static float In(int family, float x)
        {
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(x * Math.PI / 2);
                case 1: case 2: case 3: case 4: return (float)Math.Pow(x, family + 1);
                case 5: return x == 0f ? 0f : (float)Math.Pow(2, 10 * x - 10);
                case 6: return 1f - (float)Math.Sqrt(1 - x * x);
                case 7: return x == 0f || x == 1f ? x : -(float)(Math.Pow(2, 10 * x - 10) * Math.Sin((10 * x - 10.75) * 2 * Math.PI / 3));
                // Back uses a fixed overshoot of 1.70158, DOTween's default; this stub has no
                // SetEase overload that takes an overshoot to change it, as DOTween's does.
                case 8: return 2.70158f * x * x * x - 1.70158f * x * x;
                default: return 1f - OutBounce(1f - x);
            }
        }

        private static float OutBounce(float x)
        {
            const float n = 7.5625f, d = 2.75f;
            if (x < 1 / d) return n * x * x;
            if (x < 2 / d) return n * (x -= 1.5f / d) * x + 0.75f;
            if (x < 2.5 / d) return n * (x -= 2.25f / d) * x + 0.9375f;
            return n * (x -= 2.625f / d) * x + 0.984375f;
        }
    }
}

// Stand-in for DOTween's extension methods (settings, controls, and shortcuts that tween engine objects' values).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.easeCurve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { t.easeCurve = curve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (!t.started) { t.loops = loops; t.loopType = loopType; }
            return t;
        }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
        public static void Complete(this Tween t)
        {
            // Unlike DOTween, there is no Complete(withCallbacks) overload here that would let
            // callbacks nested in a Sequence fire.
            if (t != null && t.active && t.parent == null && !t.complete && !float.IsInfinity(t.FullDuration)) t.Goto(t.FullDuration, false);
        }
        /// <summary>
        /// includeDelay is ignored: the tween always goes back to time zero, before its delay,
        /// whereas DOTween with false restarts it past the delay.
        /// </summary>
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active || t.parent != null) return;
            t.DoRewind();
            t.playing = true;
        }
        /// <summary>
        /// includeDelay is ignored here too, and the rewind always lands before the delay; in
        /// DOTween, false leaves the tween at the end of its delay.
        /// </summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active || t.parent != null) return;
            t.DoRewind();
            t.playing = false;
        }
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = false; return t; }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.complete;
        public static bool IsComplete(this Tween t) => t != null && t.active && t.complete;
    }

    public static class ShortcutExtensions
    {
        private static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            return DOTween.Add(new Tweener(target, duration, () => start = get(), p => set(lerp(start, end, p))));
        }

        private static Tweener Make(object target, float duration, Action startup, Action<float> apply) =>
            DOTween.Add(new Tweener(target, duration, startup, apply));

        private static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration) =>
            Make(target, get, set, end, duration, Mathf.LerpUnclamped);

        private static Tweener V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
            Make(target, get, set, end, duration, Vector3.LerpUnclamped);

        private static Tweener V2(object target, Func<Vector2> get, Action<Vector2> set, Vector2 end, float duration) =>
            Make(target, get, set, end, duration, Vector2.LerpUnclamped);

        private static Tweener Col(object target, Func<Color> get, Action<Color> set, Color end, float duration) =>
            Make(target, get, set, end, duration, Color.LerpUnclamped);

        private static Vector3 With(Vector3 v, int axis, float value) { v[axis] = value; return v; }
        private static Vector2 With(Vector2 v, int axis, float value) { v[axis] = value; return v; }

        private static Tweener Axis(Transform t, bool local, int axis, float end, float duration) => Float(t,
            () => (local ? t.localPosition : t.position)[axis],
            x => { if (local) t.localPosition = With(t.localPosition, axis, x); else t.position = With(t.position, axis, x); },
            end, duration);

        /// <summary>
        /// The snapping argument of this and the other shortcuts is ignored; in DOTween, true
        /// rounds every tweened value to a whole number.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            V3(t, () => t.position, v => t.position = v, endValue, duration);
        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) => Axis(t, false, 0, endValue, duration);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) => Axis(t, false, 1, endValue, duration);
        public static Tweener DOMoveZ(this Transform t, float endValue, float duration, bool snapping = false) => Axis(t, false, 2, endValue, duration);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            V3(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) => Axis(t, true, 0, endValue, duration);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) => Axis(t, true, 1, endValue, duration);
        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration, bool snapping = false) => Axis(t, true, 2, endValue, duration);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            V3(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        // Euler rotation: Fast turns each axis the short way; FastBeyond360 turns by the full difference given.
        private static Tweener Euler(Transform t, bool local, Vector3 end, float duration, RotateMode mode)
        {
            Vector3 start = default, change = default;
            return Make(t, duration, () =>
            {
                start = local ? t.localEulerAngles : t.eulerAngles;
                change = end - start;
                if (mode == RotateMode.Fast)
                    for (int i = 0; i < 3; i++) change[i] = Mathf.DeltaAngle(0f, change[i]);
            }, p =>
            {
                Quaternion q = Quaternion.Euler(start + change * p);
                if (local) t.localRotation = q; else t.rotation = q;
            });
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Euler(t, false, endValue, duration, mode);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Euler(t, true, endValue, duration, mode);
        public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration) =>
            Make(t, () => t.rotation, q => t.rotation = q, endValue, duration, Quaternion.SlerpUnclamped);

        // Paths start at the current position and pass through the waypoints at an even speed along their length.
        private static Tweener Path(Transform t, bool local, Vector3[] path, float duration, PathType pathType, int resolution)
        {
            List<Vector3> points = null;
            float[] lengths = null;
            return Make(t, duration, () =>
            {
                List<Vector3> nodes = new List<Vector3> { local ? t.localPosition : t.position };
                nodes.AddRange(path);
                points = pathType == PathType.CatmullRom ? CatmullRom(nodes, Math.Max(1, resolution)) : nodes;
                lengths = new float[points.Count];
                for (int i = 1; i < points.Count; i++) lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
            }, p =>
            {
                float at = Mathf.Clamp01(p) * lengths[lengths.Length - 1];
                int i = 1;
                while (i < points.Count - 1 && lengths[i] < at) i++;
                float segment = points.Count > 1 ? lengths[i] - lengths[i - 1] : 0f;
                Vector3 v = segment > 0f ? Vector3.LerpUnclamped(points[i - 1], points[i], (at - lengths[i - 1]) / segment) : points[Math.Min(i, points.Count - 1)];
                if (local) t.localPosition = v; else t.position = v;
            });
        }

        private static List<Vector3> CatmullRom(List<Vector3> n, int resolution)
        {
            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < n.Count - 1; i++)
            {
                Vector3 p0 = n[Math.Max(i - 1, 0)], p1 = n[i], p2 = n[i + 1], p3 = n[Math.Min(i + 2, n.Count - 1)];
                for (int s = 0; s < resolution; s++)
                {
                    float u = (float)s / resolution, u2 = u * u, u3 = u2 * u;
                    points.Add(0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3));
                }
            }
            points.Add(n[n.Count - 1]);
            return points;
        }

        /// <summary>
        /// pathMode and gizmoColor are ignored here; in DOTween, gizmoColor only colours the path
        /// gizmo shown while the tween runs.
        /// </summary>
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) => Path(t, false, path, duration, pathType, resolution);
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) => Path(t, true, path, duration, pathType, resolution);

        // A shake jumps between random offsets (vibrato per second) that shrink to nothing when fadeOut is set.
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 3f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true) => Shake(t, t, duration, strength, vibrato, fadeOut);
        public static Tweener DOShakePosition(this Camera c, float duration, float strength = 3f, int vibrato = 10,
            float randomness = 90f, bool fadeOut = true) => Shake(c, c.transform, duration, strength, vibrato, fadeOut);

        /// <summary>
        /// randomness never reaches this method, so it has no effect and each offset is a uniform
        /// random point in a cube of half-size strength; in DOTween, randomness (0 to 180) sets how
        /// random the shake directions are.
        /// </summary>
        private static Tweener Shake(object target, Transform t, float duration, float strength, int vibrato, bool fadeOut)
        {
            Vector3 start = default;
            Vector3[] offsets = null;
            return Make(target, duration, () =>
            {
                start = t.localPosition;
                offsets = new Vector3[Math.Max(1, (int)(vibrato * duration))];
                for (int i = 0; i < offsets.Length; i++)
                    offsets[i] = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * strength;
            }, p =>
            {
                int i = Math.Min(offsets.Length - 1, (int)(p * offsets.Length));
                t.localPosition = p >= 1f ? start : start + offsets[i] * (fadeOut ? 1f - p : 1f);
            }).SetEase(Ease.Linear);
        }

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            V2(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration);
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Float(t, () => t.anchoredPosition.x, x => t.anchoredPosition = With(t.anchoredPosition, 0, x), endValue, duration);
        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Float(t, () => t.anchoredPosition.y, y => t.anchoredPosition = With(t.anchoredPosition, 1, y), endValue, duration);
        public static Tweener DOAnchorMin(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            V2(t, () => t.anchorMin, v => t.anchorMin = v, endValue, duration);
        public static Tweener DOAnchorMax(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            V2(t, () => t.anchorMax, v => t.anchorMax = v, endValue, duration);
        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            V2(t, () => t.sizeDelta, v => t.sizeDelta = v, endValue, duration);

        public static Tweener DOFloat(this Material m, float endValue, string property, float duration) =>
            Float(m, () => m.GetFloat(property), v => m.SetFloat(property, v), endValue, duration);
        public static Tweener DOColor(this Material m, Color endValue, float duration) =>
            Col(m, () => m.color, c => m.color = c, endValue, duration);
        public static Tweener DOFade(this Material m, float endValue, float duration) =>
            Float(m, () => m.color.a, a => { Color c = m.color; c.a = a; m.color = c; }, endValue, duration);

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            Col(g, () => g.color, c => g.color = c, endValue, duration);
        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            Float(g, () => g.color.a, a => g.color = new Color(g.color.r, g.color.g, g.color.b, a), endValue, duration);

        public static Tweener DOIntensity(this Light l, float endValue, float duration) =>
            Float(l, () => l.intensity, v => l.intensity = v, endValue, duration);
        public static Tweener DOOrthoSize(this Camera c, float endValue, float duration) =>
            Float(c, () => c.orthographicSize, v => c.orthographicSize = v, endValue, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}

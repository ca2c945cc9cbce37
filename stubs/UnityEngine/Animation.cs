// Stand-in for UnityEngine's animation side: AnimationCurve/Keyframe and Gradient (evaluated for real), Animator and
// legacy Animation (parameters, current state, clip time on the stand-in clock, clip events sent as messages),
// ParticleSystem (play state and module settings) and AudioClip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates UnityEngine's animation types. Curves and gradients evaluate their keys. Animator
    /// and legacy Animation keep a state name and a clip time, and they share the static list
    /// s_playing. TickAll advances each live, active entry by a time step and fires clip events by
    /// calling the named methods on the object's MonoBehaviours. The particle system times play,
    /// pause and stop against Time.time and keeps its module settings on the system itself. An
    /// audio source counts as playing until its clip's length has passed since Play.
    /// </summary>
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public AnimationCurve() { }

        public Keyframe[] keys { get => m_Curve.ToArray(); set => m_Curve = value.OrderBy(k => k.time).ToList(); }
        public int length => m_Curve.Count;
        public Keyframe this[int index] => m_Curve[index];

        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float slope = t1 == t0 ? 0 : (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, slope), new Keyframe(t1, v1, slope, 0));
        }

        // Cubic Hermite between neighbouring keys, with the keys' tangents; clamped outside the keys (Unity's default wrap).
        public float Evaluate(float time)
        {
            if (m_Curve.Count == 0) return 0;
            Keyframe first = m_Curve[0], last = m_Curve[m_Curve.Count - 1];
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * k0.outTangent * dt
                   + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        public Color Evaluate(float time)
        {
            Color c = Sample(colorKeys.Select(k => (k.time, k.color)).ToArray(), time);
            c.a = Sample(alphaKeys.Select(k => (k.time, new Color(k.alpha, 0, 0))).ToArray(), time).r;
            return c;
        }

        private static Color Sample((float t, Color c)[] keys, float time)
        {
            if (keys.Length == 0) return Color.white;
            if (time <= keys[0].t) return keys[0].c;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].t)
                    return Color.Lerp(keys[i - 1].c, keys[i].c, (time - keys[i - 1].t) / Mathf.Max(1e-6f, keys[i].t - keys[i - 1].t));
            return keys[keys.Length - 1].c;
        }
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
    }

    // A clip's length and events are data: the stand-in sends each event's function to the object's scripts when the
    // clip's time passes it.
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        public void AddEvent(AnimationEvent e) => events = events.Concat(new[] { e }).OrderBy(x => x.time).ToArray();

        internal void Fire(GameObject target, float from, float to)
        {
            foreach (AnimationEvent e in events)
            {
                if (!(e.time > from && e.time <= to || from == 0 && e.time == 0 && to > 0)) continue;
                foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
                {
                    MethodInfo m = Lifecycle.Find(mb.GetType(), e.functionName, 1);
                    if (m == null) { m = Lifecycle.Find(mb.GetType(), e.functionName, 0); if (m != null) Lifecycle.Call(mb, m); continue; }
                    Type pt = m.GetParameters()[0].ParameterType;
                    object arg = pt == typeof(string) ? e.stringParameter : pt == typeof(float) ? e.floatParameter : pt == typeof(int) ? e.intParameter : (object)e;
                    Lifecycle.Call(mb, m, new[] { arg });
                }
            }
        }

        // Advances a clip's time; returns the new time and fires the events passed on the way (loops wrap).
        internal float Advance(GameObject target, float time, float delta)
        {
            float next = time + delta;
            if (!isLooping || length <= 0) { Fire(target, time, Mathf.Min(next, length)); return next; }
            while (next >= length) { Fire(target, time, length); next -= length; time = 0; }
            Fire(target, time, next);
            return next;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        internal AnimationClip Clip(string state) => animationClips.FirstOrDefault(c => c != null && c.name == state);
    }

    public struct AnimatorStateInfo
    {
        internal string _name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
        public bool IsName(string name) => name == _name || name == "Base Layer." + _name;
    }

    public class Animator : Behaviour
    {
        internal static readonly List<Behaviour> s_playing = new List<Behaviour>();
        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
        [NonSerialized] private string _state;
        [NonSerialized] private float _stateTime;

        public Animator() { s_playing.Add(this); }

        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name) h = (h ^ ch) * 16777619;
            s_names[(int)h] = name;
            return (int)h;
        }

        private T Get<T>(int id) => _parameters.TryGetValue(id, out object v) && v is T t ? t : default;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _parameters[id] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => _parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => _parameters[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public void SetBool(string name, bool value) => _parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);

        // A trigger whose name is a state of the controller enters that state; otherwise it stays set until reset.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// Unity never enters a state straight from a trigger: the controller's transitions read
        /// the trigger and consume it.
        /// </summary>
        public void SetTrigger(int id)
        {
            if (s_names.TryGetValue(id, out string state) && runtimeAnimatorController?.Clip(state) != null) Play(state, -1, 0f);
            else _parameters[id] = true;
        }
        public void ResetTrigger(string name) => _parameters.Remove(StringToHash(name));
        public void ResetTrigger(int id) => _parameters.Remove(id);

        private int _plays;

        /// <summary>
        /// The layer argument is ignored because this stub gives an Animator a single state; Unity
        /// plays on the given layer, or on the first layer holding the state when layer is -1.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip clip = runtimeAnimatorController?.Clip(stateName);
            if (_state != stateName || normalizedTime >= 0) _stateTime = Mathf.Max(0, normalizedTime) * (clip?.length ?? 1f);
            _state = stateName;
            _plays++;
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(s_names.TryGetValue(stateNameHash, out string n) ? n : stateNameHash.ToString(), layer, normalizedTime);
        /// <summary>
        /// Empty here; in Unity it ends the animator's playback mode, so the object is driven by
        /// game logic again.
        /// </summary>
        public void StopPlayback() { }

        /// <summary>
        /// layerIndex is ignored, so every layer reports the one state; Unity reports the state of
        /// the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip clip = _state == null ? null : runtimeAnimatorController?.Clip(_state);
            float length = clip?.length ?? 1f;
            return new AnimatorStateInfo { _name = _state, length = length, speed = speed, loop = clip?.isLooping ?? false, normalizedTime = _stateTime / length };
        }

        internal void Tick(float dt)
        {
            AnimationClip clip = _state == null ? null : runtimeAnimatorController?.Clip(_state);
            int plays = _plays;
            float time = clip != null ? clip.Advance(gameObject, _stateTime, dt * speed) : _stateTime + dt * speed;
            // A state played by one of the clip's own events starts from its own time
            if (plays == _plays) _stateTime = time;
        }

        internal static void TickAll(float dt)
        {
            s_playing.RemoveAll(b => b._destroyed);
            foreach (Behaviour b in s_playing.ToArray())
            {
                if (b.gameObject == null || !b.isActiveAndEnabled)
                {
                    // A disabled Animator goes back to its default state (keepAnimatorStateOnDisable is off by default)
                    if (b is Animator disabled && !disabled.keepAnimatorStateOnDisable) disabled._state = null;
                    continue;
                }
                if (b is Animator a) a.Tick(dt);
                else if (b is Animation an) an.Tick(dt);
                else if (b is Video.VideoPlayer v) v.Tick(dt);
            }
        }
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip?.length ?? 1f;
        public float normalizedTime { get => time / length; set => time = value * length; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> _states = new List<AnimationState>();

        public Animation() { Animator.s_playing.Add(this); }

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => _states.Any(s => s.enabled);

        // A state exists for every clip name asked for (the clips themselves are data the stand-in may not have).
        public AnimationState this[string name]
        {
            get
            {
                // Unlike this stub, Unity's indexer gives null for a name that has no state
                // instead of adding one.
                AnimationState s = _states.FirstOrDefault(x => x.name == name);
                if (s == null) _states.Add(s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : null });
                return s;
            }
        }

        public bool Play() => clip != null && Play(clip.name);
        /// <summary>
        /// Always returns true, even for a name with no clip; Unity returns false when no state of
        /// that name exists.
        /// </summary>
        public bool Play(string animation)
        {
            foreach (AnimationState other in _states) other.enabled = false;
            AnimationState s = this[animation];
            s.enabled = true;
            s.time = 0;
            return true;
        }
        public bool IsPlaying(string name) => _states.Any(s => s.name == name && s.enabled);
        public void Stop() { foreach (AnimationState s in _states) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { AnimationState s = this[name]; s.enabled = false; s.time = 0; }
        public IEnumerator GetEnumerator() => _states.ToList().GetEnumerator();

        internal void Tick(float dt)
        {
            foreach (AnimationState s in _states.Where(x => x.enabled).ToArray())
            {
                s.time = s.clip != null ? s.clip.Advance(gameObject, s.time, dt * s.speed) : s.time + dt * s.speed;
                bool loops = s.clip?.isLooping ?? (s.wrapMode == WrapMode.Loop || wrapMode == WrapMode.Loop);
                if (!loops && s.time >= s.length) { s.enabled = false; s.time = 0; }
            }
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; colorMin = colorMax = Color.white; this.gradient = gradient; }
            public Color color { get => colorMax; set => colorMin = colorMax = value; }
            public Color Evaluate(float time) => mode == ParticleSystemGradientMode.Gradient && gradient != null ? gradient.Evaluate(time) : colorMax;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration { get => _ps._duration; set => _ps._duration = value; }
            public bool loop { get => _ps._loop; set => _ps._loop = value; }
            public MinMaxCurve startLifetime { get => _ps._startLifetime; set => _ps._startLifetime = value; }
            public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value; }
            public float simulationSpeed { get => _ps._simulationSpeed; set => _ps._simulationSpeed = value; }
            public int maxParticles { get => _ps._maxParticles; set => _ps._maxParticles = value; }
            public ParticleSystemScalingMode scalingMode { get => _ps._scalingMode; set => _ps._scalingMode = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem _ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps._colorOverLifetimeEnabled; set => _ps._colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => _ps._colorOverLifetime; set => _ps._colorOverLifetime = value; }
        }

        internal float _duration = 5f, _simulationSpeed = 1f;
        internal bool _loop = true, _playOnAwake = true, _colorOverLifetimeEnabled;
        internal MinMaxCurve _startLifetime = 5f;
        internal MinMaxGradient _startColor = Color.white, _colorOverLifetime = Color.white;
        internal int _maxParticles = 1000;
        internal ParticleSystemScalingMode _scalingMode = ParticleSystemScalingMode.Local;
        [NonSerialized] private bool _playing, _paused, _wasActive;
        [NonSerialized] private float _startTime, _pausedAt;

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        private float Elapsed => ((_paused ? _pausedAt : Time.time) - _startTime) * _simulationSpeed;
        public float time => _playing ? (_loop ? Mathf.Repeat(Elapsed, _duration) : Mathf.Min(Elapsed, _duration)) : 0f;
        public bool isPlaying => _playing && !_paused && (_loop || Elapsed < _duration + _startLifetime.constantMax);
        public bool isPaused => _paused;
        public bool isStopped => !isPlaying && !_paused;
        public bool IsAlive(bool withChildren = true) => Systems(withChildren).Any(ps => ps.isPlaying || ps._paused);

        private IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps._paused) { ps._startTime += Time.time - ps._pausedAt; ps._paused = false; }
                else if (!ps.isPlaying) { ps._playing = true; ps._startTime = Time.time; }
            }
        }
        public void Stop() => Stop(true);
        /// <summary>
        /// stopBehavior is ignored; in Unity StopEmittingAndClear also removes the live particles
        /// at once. This stub holds no particles to remove.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { ps._playing = false; ps._paused = false; }
        }
        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) if (ps.isPlaying) { ps._paused = true; ps._pausedAt = Time.time; }
        }
        /// <summary>
        /// Empty here; Unity removes every particle the system holds.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// Always 0, and the array is left untouched; Unity copies the live particles into it and
        /// returns how many it copied.
        /// </summary>
        public int GetParticles(Particle[] particles) => 0;
        /// <summary>
        /// Ignored here; Unity replaces the system's particles with the first size entries of the
        /// array.
        /// </summary>
        public void SetParticles(Particle[] particles, int size) { }

        internal void SyncActive()
        {
            bool active = gameObject.activeInHierarchy;
            if (active && !_wasActive && _playOnAwake) Play(false);
            if (!active && _wasActive) Stop(false);
            _wasActive = active;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        [NonSerialized] private float _startTime = float.NegativeInfinity;
        public bool isPlaying => clip != null && Time.time - _startTime < clip.length;
        public void Play() => _startTime = Time.time;
        public void Stop() => _startTime = float.NegativeInfinity;
    }
}

// Stand-in for UnityEngine audio, animation and particle components (Unity engine): AudioClip, AudioSource,
// AudioLowPassFilter, Animator (+ state info, parameters, StateMachineBehaviour), ParticleSystem.
// They keep the values set on them and track play state against Time; no sound, pose or particle is produced.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    /// <summary>Plays a clip in the sense of time: isPlaying stays true until the clip's length (scaled by pitch)
    /// has passed in unscaled time, unless it loops, is paused or stopped.</summary>
    public class AudioSource : Behaviour
    {
        [NonSerialized] bool started, paused;
        [NonSerialized] float startedAt, pausedAt, startTime;
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, bypassListenerEffects;
        public int priority = 128;
        float Rate => Mathf.Max(Mathf.Abs(pitch), 1e-6f);
        float Elapsed => ((paused ? pausedAt : Time.unscaledTime) - startedAt) * Rate;
        public bool isPlaying => started && !paused && clip != null && (loop || Elapsed < clip.length);
        public float time
        {
            get => !started || clip == null || clip.length <= 0 ? startTime : loop ? Elapsed % clip.length : Mathf.Min(Elapsed, clip.length);
            set { if (started) startedAt = (paused ? pausedAt : Time.unscaledTime) - value / Rate; else startTime = value; }
        }
        /// <summary>Plays from the start, or from the time set while stopped.</summary>
        public void Play() { started = true; paused = false; startedAt = Time.unscaledTime - startTime / Rate; startTime = 0; }
        public void Stop() { started = paused = false; }
        public void Pause() { if (started && !paused) { paused = true; pausedAt = Time.unscaledTime; } }
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000;
    }

    // ---- Animation ----
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public bool defaultBool;
        public int nameHash => Animator.StringToHash(name);
    }

    /// <summary>An animator controller asset: its parameters and its states (the first is the default state), each with
    /// the state machine behaviours on it. No transitions are modelled: states change by Animator.Play/CrossFade.</summary>
    public class RuntimeAnimatorController : Object
    {
        public class State
        {
            public string name;
            public float length = 1;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        }
        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        public List<State> states = new List<State>();
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Keeps its parameters (by name hash) and its current state. Each frame (before the frame's scripts, while
    /// active and enabled) it enters the controller's default state if it has none, advances the state's time
    /// (speed × delta time / the state's length) and calls OnStateUpdate on the state's behaviours; Play/CrossFade
    /// switch state with OnStateExit/OnStateEnter. Each animator works on its own copies of the controller's behaviours.</summary>
    public class Animator : Behaviour
    {
        static readonly List<Animator> live = new List<Animator>();
        static Animator() => Host.BeforeFrame += StepAll;
        public Animator() => live.Add(this);
        static void StepAll()
        {
            live.RemoveAll(a => a.destroyed);
            foreach (var a in live.ToArray())
                if (a.isActiveAndEnabled) a.Update(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        // Runtime state, not copied by Instantiate (as in Unity).
        [NonSerialized] readonly Dictionary<int, object> values = new Dictionary<int, object>();
        [NonSerialized] RuntimeAnimatorController.State state;
        [NonSerialized] string stateName;
        [NonSerialized] float stateTime;
        [NonSerialized] RuntimeAnimatorController builtFor;
        [NonSerialized] List<(string state, StateMachineBehaviour behaviour)> behaviours;
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1;
        public bool applyRootMotion, keepAnimatorControllerStateOnDisable;
        public AnimatorUpdateMode updateMode;
        public AnimatorCullingMode cullingMode;

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; }
        }
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController == null ? new AnimatorControllerParameter[0] : runtimeAnimatorController.parameters.ToArray();

        List<(string state, StateMachineBehaviour behaviour)> Behaviours()
        {
            if (behaviours == null || builtFor != runtimeAnimatorController)
            {
                builtFor = runtimeAnimatorController;
                behaviours = new List<(string, StateMachineBehaviour)>();
                if (builtFor != null)
                    foreach (var st in builtFor.states) foreach (var b in st.behaviours) behaviours.Add((st.name, Instantiate(b)));
            }
            return behaviours;
        }
        public T GetBehaviour<T>() where T : StateMachineBehaviour => Behaviours().Select(x => x.behaviour).OfType<T>().FirstOrDefault();

        T Get<T>(int id, Func<AnimatorControllerParameter, T> fallback)
        {
            if (values.TryGetValue(id, out object v)) return (T)v;
            var p = parameters.FirstOrDefault(x => x.nameHash == id);
            return p == null ? default : fallback(p);
        }
        public void SetBool(string name, bool v) => values[StringToHash(name)] = v;
        public bool GetBool(string name) => Get(StringToHash(name), p => p.defaultBool);
        public void SetTrigger(string name) => values[StringToHash(name)] = true;
        public void ResetTrigger(string name) => values[StringToHash(name)] = false;
        public void SetFloat(string name, float v) => values[StringToHash(name)] = v;
        public void SetInteger(string name, int v) => values[StringToHash(name)] = v;

        AnimatorStateInfo Info => new AnimatorStateInfo { stateName = stateName, normalizedTime = stateTime, speed = speed, length = state?.length ?? 1 };
        void Each(Action<StateMachineBehaviour, AnimatorStateInfo> call)
        {
            var info = Info;
            foreach (var (st, b) in Behaviours().ToArray()) if (st == stateName && stateName != null) call(b, info);
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0)
        {
            Each((b, info) => b.OnStateExit(this, info, 0));
            this.stateName = stateName;
            state = runtimeAnimatorController?.states.Find(s => s.name == stateName);
            stateTime = normalizedTime;
            Each((b, info) => b.OnStateEnter(this, info, 0));
        }
        /// <summary>Back to the parameters' defaults; the default state is entered on the next update.</summary>
        public void Rebind() { values.Clear(); stateName = null; state = null; stateTime = 0; }
        public void Update(float deltaTime)
        {
            if (stateName == null && runtimeAnimatorController != null && runtimeAnimatorController.states.Count > 0)
                Play(runtimeAnimatorController.states[0].name);
            stateTime += deltaTime * speed / Mathf.Max(state?.length ?? 1, 1e-6f);
            Each((b, info) => b.OnStateUpdate(this, info, 0));
        }
    }

    // ---- Particles ----
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    /// <summary>Keeps its settings and a play state against Time: a system that does not loop emits for main.duration
    /// and stays alive (and playing) until its last particles' lifetime (main.startLifetime) has run out; a stopped system
    /// stays alive for that lifetime unless cleared. (Play-on-awake is not started by itself: no message reaches it.)</summary>
    public class ParticleSystem : Component
    {
        [NonSerialized] float playStart, stopTime = float.NegativeInfinity, pausedFor, pausedAt;
        [NonSerialized] bool playing, paused;
        [NonSerialized] int emitted;
        public readonly MainModule main = new MainModule();
        public readonly EmissionModule emission = new EmissionModule();

        float Now => main.useUnscaledTime ? Time.unscaledTime : Time.time;
        /// <summary>Seconds played so far (pauses excluded).</summary>
        public float time => playing ? (paused ? pausedAt : Now) - playStart - pausedFor : 0;
        bool Finished => !main.loop && time >= main.duration + main.startLifetime.constantMax;
        public bool isPlaying => playing && !paused && !Finished;

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        public void Play(bool withChildren = true)
        {
            foreach (var s in Systems(withChildren))
            {
                if (s.paused) { s.pausedFor += s.Now - s.pausedAt; s.paused = false; }
                if (!s.playing || s.Finished) { s.playing = true; s.playStart = s.Now; s.pausedFor = 0; }
            }
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var s in Systems(withChildren))
            {
                if (s.playing && !s.Finished) s.stopTime = s.Now - (s.main.loop ? 0 : Math.Max(0, s.time - s.main.duration));
                s.playing = s.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.Clear(false);
            }
        }
        public void Clear(bool withChildren = true) { foreach (var s in Systems(withChildren)) { s.stopTime = float.NegativeInfinity; s.emitted = 0; } }
        public bool IsAlive(bool withChildren = true)
        {
            foreach (var s in Systems(withChildren))
                if ((s.playing && !s.Finished) || s.Now - s.stopTime < s.main.startLifetime.constantMax) return true;
            return false;
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curve = null; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct Burst
        {
            public float time, repeatInterval;
            public MinMaxCurve count;
            public int cycleCount;
            public Burst(float time, short count) : this(time, (float)count) { }
            public Burst(float time, float count) { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; }
        }

        public class MainModule
        {
            public bool loop = true, playOnAwake = true, prewarm, useUnscaledTime;
            public float duration = 5;
            public MinMaxCurve startLifetime = 5;
        }

        public class EmissionModule
        {
            readonly List<Burst> bursts = new List<Burst>();
            public int burstCount { get => bursts.Count; set { while (bursts.Count < value) bursts.Add(new Burst(0, 30)); if (bursts.Count > value) bursts.RemoveRange(value, bursts.Count - value); } }
            public Burst GetBurst(int index) => bursts[index];
            public void SetBurst(int index, Burst burst) { if (index >= bursts.Count) burstCount = index + 1; bursts[index] = burst; }
        }
    }
}

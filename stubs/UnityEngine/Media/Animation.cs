// Stand-in for UnityEngine animation (AnimationCurve/Keyframe with real Hermite evaluation, Animator, Animation,
// AnimationClip, RuntimeAnimatorController): curves evaluate; animators record their state and parameters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        /// <summary>
        /// Evaluate never reads the weights, so each segment is plain Hermite; Unity applies them
        /// to weighted keys.
        /// </summary>
        public float inWeight;
        public float outWeight;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
            inWeight = 1f / 3f;
            outWeight = 1f / 3f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
            this.inWeight = inWeight;
            this.outWeight = outWeight;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set
            {
                m_Curve = new List<Keyframe>(value ?? Array.Empty<Keyframe>());
                m_Curve.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Curve.Count;

        public Keyframe this[int index] => m_Curve[index];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        public int AddKey(Keyframe key)
        {
            for (var i = 0; i < m_Curve.Count; i++)
            {
                if (m_Curve[i].time == key.time) return -1;
                if (m_Curve[i].time > key.time)
                {
                    m_Curve.Insert(i, key);
                    return i;
                }
            }
            m_Curve.Add(key);
            return m_Curve.Count - 1;
        }

        public int MoveKey(int index, Keyframe key)
        {
            RemoveKey(index);
            return AddKey(key);
        }

        public void RemoveKey(int index) => m_Curve.RemoveAt(index);

        public void ClearKeys() => m_Curve.Clear();

        public float Evaluate(float time)
        {
            var count = m_Curve.Count;
            if (count == 0) return 0f;
            if (count == 1) return m_Curve[0].value;
            var first = m_Curve[0];
            var last = m_Curve[count - 1];
            var span = last.time - first.time;
            if (time < first.time) time = Wrap(time, first.time, span, preWrapMode);
            else if (time > last.time) time = Wrap(time, first.time, span, postWrapMode);
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            var i = 1;
            while (m_Curve[i].time < time) i++;
            var k0 = m_Curve[i - 1];
            var k1 = m_Curve[i];
            var dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            var t = (time - k0.time) / dt;
            var t2 = t * t;
            var t3 = t2 * t;
            var h00 = 2f * t3 - 3f * t2 + 1f;
            var h10 = t3 - 2f * t2 + t;
            var h01 = -2f * t3 + 3f * t2;
            var h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f) return start;
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return time;
            }
        }

        /// <summary>
        /// The weight argument is ignored and the key takes its neighbours' slope: neighbours (0,0)
        /// and (2,4) give 2 for both tangents. In Unity, weight shapes the smoothed tangents.
        /// </summary>
        public void SmoothTangents(int index, float weight)
        {
            if (index <= 0 || index >= m_Curve.Count - 1) return;
            var prev = m_Curve[index - 1];
            var next = m_Curve[index + 1];
            var k = m_Curve[index];
            var slope = (next.value - prev.value) / (next.time - prev.time);
            k.inTangent = k.outTangent = slope;
            m_Curve[index] = k;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            var tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
    }

    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        public AnimationClip()
        {
        }

        /// <summary>
        /// This is settable and one second by default here; Unity's length is read-only and taken
        /// from the clip's curves.
        /// </summary>
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
    }

    public class RuntimeAnimatorController : Object
    {
        internal RuntimeAnimatorController()
        {
        }

        /// <summary>The clips of the controller; a state's length is its clip's length (state name = clip name).</summary>
        public AnimationClip[] animationClips { get; set; } = Array.Empty<AnimationClip>();

        internal AnimationClip FindClip(string stateName)
        {
            foreach (var clip in animationClips)
                if (clip != null && clip.name == stateName) return clip;
            return null;
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
            if (controller != null) animationClips = controller.animationClips;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2,
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_ShortName;
        internal float m_Length;
        internal float m_NormalizedTime;
        internal float m_Speed;
        internal bool m_Loop;

        /// <summary>
        /// All three hashes are the bare state name's, so IsName with a layer-qualified path such
        /// as "Base Layer.Run" fails here, though Unity's full path hash includes the layer.
        /// </summary>
        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_ShortName;
        public int nameHash => m_FullPath;
        public float length => m_Length;
        public float normalizedTime => m_NormalizedTime;
        public float speed => m_Speed;
        public float speedMultiplier => 1f;
        public bool loop => m_Loop;
        public int tagHash => 0;

        public bool IsName(string name) => Animator.StringToHash(name) == m_ShortName || Animator.StringToHash(name) == m_FullPath;
        public bool IsTag(string tag) => false;
    }

    public class Animator : Behaviour
    {
        private static readonly List<Animator> Playing = new List<Animator>();
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        private readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();

        private class LayerState
        {
            public string stateName;
            public float time;
            public float length;
            public bool loop;
        }

        static Animator()
        {
            EngineLoop.Update += Tick;
            EngineLoop.Resetting += () => Playing.Clear();
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public Avatar avatar { get; set; }
        public bool isInitialized => runtimeAnimatorController != null;
        public bool hasBoundPlayables => false;
        public int layerCount => Math.Max(1, layers.Count);

        /// <summary>Stand-in only: the name of the state last played on a layer.</summary>
        public string GetCurrentStateName(int layerIndex) => layers.TryGetValue(layerIndex, out var s) ? s.stateName : null;

        public static int StringToHash(string name) => name == null ? 0 : StableHash(name);

        private static int StableHash(string s)
        {
            unchecked
            {
                var h = (int)2166136261;
                foreach (var c in s) h = (h ^ c) * 16777619;
                return h;
            }
        }

        /// <summary>
        /// Triggers stay set until ResetTrigger or Rebind, because no transition consumes them as
        /// Unity's do. Unknown names are stored without Unity's missing-parameter warning.
        /// </summary>
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(string name) => parameters[StringToHash(name)] = false;
        public void ResetTrigger(int id) => parameters[id] = false;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored: the value is set at once rather than eased toward as
        /// in Unity.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);

        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);

        /// <summary>Stand-in only: whether a trigger is set and not yet consumed.</summary>
        public bool IsTriggerSet(string name) => Get<bool>(StringToHash(name));

        private T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        /// <summary>
        /// Any name is accepted, and a name with no clip gets length 0; Unity warns that the state
        /// could not be found and keeps the current one.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            // Layer -1 always means layer 0 here; in Unity it picks the first layer that holds the
            // state.
            if (layer < 0) layer = 0;
            if (!layers.TryGetValue(layer, out var state)) layers[layer] = state = new LayerState();
            var clip = runtimeAnimatorController != null ? runtimeAnimatorController.FindClip(stateName) : null;
            var restart = state.stateName != stateName || !float.IsNegativeInfinity(normalizedTime);
            state.stateName = stateName;
            state.length = clip != null ? clip.length : 0f;
            state.loop = clip != null && clip.isLooping;
            if (restart) state.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * state.length;
            // Only animators that have been played advance each frame; Unity starts the
            // controller's default state by itself.
            if (!Playing.Contains(this)) Playing.Add(this);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var name = runtimeAnimatorController != null ? FindNameByHash(stateNameHash) : null;
            Play(name ?? stateNameHash.ToString(), layer, normalizedTime);
        }

        private string FindNameByHash(int hash)
        {
            foreach (var clip in runtimeAnimatorController.animationClips)
                if (clip != null && StringToHash(clip.name) == hash) return clip.name;
            return null;
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f)
        {
            Play(stateName, layer, 0f);
            if (layers.TryGetValue(Math.Max(0, layer), out var s)) s.time = fixedTime;
        }

        /// <summary>
        /// The duration is ignored and the state starts at once from time 0, so IsInTransition
        /// stays false.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => Play(stateName, layer, 0f);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) => Play(stateName, layer, 0f);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!layers.TryGetValue(layerIndex, out var s)) return new AnimatorStateInfo { m_Speed = 1f };
            var hash = StringToHash(s.stateName);
            return new AnimatorStateInfo
            {
                m_FullPath = hash,
                m_ShortName = hash,
                m_Length = s.length,
                m_NormalizedTime = s.length > 0f ? s.time / s.length : 1f,
                m_Speed = speed,
                m_Loop = s.loop,
            };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        /// <summary>
        /// This always returns 0 whatever the name, and layer weights stay 1; Unity returns -1 for
        /// an unknown layer and stores each layer's weight.
        /// </summary>
        public int GetLayerIndex(string layerName) => 0;
        public float GetLayerWeight(int layerIndex) => 1f;
        public void SetLayerWeight(int layerIndex, float weight)
        {
        }

        public void Rebind()
        {
            parameters.Clear();
            layers.Clear();
        }

        public void Update(float deltaTime) => Advance(deltaTime);

        private void Advance(float deltaTime)
        {
            foreach (var s in layers.Values)
            {
                s.time += deltaTime * speed;
                // Non-looping states clamp at the clip's end, so normalizedTime stops at 1, where
                // Unity's keeps growing: a 1 s clip at speed 2 reaches 1.6 after 0.8 s and is held
                // at 1.
                if (!s.loop && s.length > 0f && s.time > s.length) s.time = s.length;
            }
        }

        private static void Tick()
        {
            for (var i = Playing.Count - 1; i >= 0; i--)
            {
                var a = Playing[i];
                if (a == null)
                {
                    Playing.RemoveAt(i);
                    continue;
                }
                if (!a.isActiveAndEnabled) continue;
                // AnimatePhysics advances here with the frame's scaled delta; Unity steps such
                // animators in the physics loop.
                a.Advance(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }

    public class Avatar : Object
    {
        internal Avatar()
        {
        }

        public bool isValid => true;
        public bool isHuman => false;
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
        }

        public string name { get; set; }
        public AnimationClip clip { get; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public float normalizedTime
        {
            get => length > 0f ? time / length : 0f;
            set => time = value * length;
        }
    }

    /// <summary>Legacy animation component: clips play over the engine's frames (nothing is animated).</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        private static readonly List<Animation> Playing = new List<Animation>();
        private readonly List<AnimationState> states = new List<AnimationState>();

        static Animation()
        {
            EngineLoop.Update += Tick;
            EngineLoop.Resetting += () => Playing.Clear();
        }

        public AnimationClip clip { get; set; }
        /// <summary>
        /// Nothing reads this, so the clip never starts by itself when the component starts, as it
        /// does in Unity.
        /// </summary>
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        public bool isPlaying
        {
            get
            {
                foreach (var s in states) if (s.enabled) return true;
                return false;
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (var s in states) if (s.name == name) return s;
                return null;
            }
        }

        public int GetClipCount() => states.Count;

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            states.Add(new AnimationState(newName, clip) { wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
        }

        public void RemoveClip(string clipName) => states.RemoveAll(s => s.name == clipName);

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public bool Play() => clip != null ? PlayState(clip.name, clip) : false;

        public bool Play(PlayMode mode) => Play();

        public bool Play(string animation) => PlayState(animation, null);

        public bool Play(string animation, PlayMode mode) => PlayState(animation, null);

        private bool PlayState(string animation, AnimationClip defaultClip)
        {
            var state = this[animation];
            if (state == null)
            {
                if (defaultClip == null) return false;
                AddClip(defaultClip, animation);
                state = this[animation];
            }
            foreach (var s in states) s.enabled = false;
            state.enabled = true;
            state.time = 0f;
            if (!Playing.Contains(this)) Playing.Add(this);
            return true;
        }

        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);

        public void Stop()
        {
            foreach (var s in states)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public void Stop(string name)
        {
            var s = this[name];
            if (s == null) return;
            s.enabled = false;
            s.time = 0f;
        }

        public void Rewind()
        {
            foreach (var s in states) s.time = 0f;
        }

        /// <summary>
        /// This does nothing; Unity's Sample applies the animations' current state to the object.
        /// </summary>
        public void Sample()
        {
        }

        public bool IsPlaying(string name) => this[name]?.enabled ?? false;

        public IEnumerator GetEnumerator() => states.GetEnumerator();

        private static void Tick()
        {
            for (var i = Playing.Count - 1; i >= 0; i--)
            {
                var a = Playing[i];
                if (a == null)
                {
                    Playing.RemoveAt(i);
                    continue;
                }
                if (!a.isActiveAndEnabled) continue;
                var any = false;
                foreach (var s in a.states)
                {
                    if (!s.enabled) continue;
                    s.time += Time.deltaTime * s.speed;
                    var mode = s.wrapMode != WrapMode.Default ? s.wrapMode : a.wrapMode;
                    if (s.time >= s.length && mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever)
                    {
                        s.enabled = false;
                        s.time = 0f;
                    }
                    any |= s.enabled;
                }
                if (!any) Playing.RemoveAt(i);
            }
        }
    }
}

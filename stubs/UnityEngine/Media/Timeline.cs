// Stand-in for UnityEngine.Playables (PlayableDirector, PlayableAsset, PlayableBinding) and UnityEngine.Timeline
// (TimelineAsset, tracks, clips, signals): a director plays its timeline's duration over the engine's frames,
// fires signal emitters to the SignalReceiver they are bound to, and raises played/paused/stopped.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
        Delayed = 2,
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2,
    }

    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3,
    }

    public enum DataStreamType
    {
        Animation = 0,
        Audio = 1,
        Texture = 2,
        None = 3,
    }

    public interface INotification
    {
    }

    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = Array.Empty<PlayableBinding>();
        public static readonly double DefaultDuration = double.PositiveInfinity;

        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; set; }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration => PlayableBinding.DefaultDuration;
        public virtual IEnumerable<PlayableBinding> outputs => PlayableBinding.None;
    }

    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> Running = new List<PlayableDirector>();
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private readonly HashSet<SignalEmitter> emitted = new HashSet<SignalEmitter>();
        private PlayableAsset m_PlayableAsset;
        private double m_Time;

        static PlayableDirector()
        {
            EngineLoop.Update += Tick;
            EngineLoop.Resetting += () => Running.Clear();
        }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            get => m_PlayableAsset;
            set
            {
                if (ReferenceEquals(m_PlayableAsset, value)) return;
                if (state == PlayState.Playing) Stop();
                m_PlayableAsset = value;
            }
        }

        public PlayState state { get; private set; } = PlayState.Paused;
        /// <summary>What happens at the end; None (stop and raise stopped) unless a scene says otherwise.</summary>
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public bool playOnAwake { get; set; }
        public double initialTime { get; set; }

        public double time
        {
            get => m_Time;
            set
            {
                m_Time = value;
                emitted.Clear();
            }
        }

        public double duration
        {
            get
            {
                var d = m_PlayableAsset != null ? m_PlayableAsset.duration : 0d;
                return double.IsInfinity(d) ? 0d : d;
            }
        }

        public void Play()
        {
            if (m_PlayableAsset == null) return;
            var wasPlaying = state == PlayState.Playing;
            state = PlayState.Playing;
            if (!Running.Contains(this)) Running.Add(this);
            if (!wasPlaying) played?.Invoke(this);
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            extrapolationMode = mode;
            Play(asset);
        }

        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            Running.Remove(this);
            paused?.Invoke(this);
        }

        public void Resume() => Play();

        public void Stop()
        {
            var wasActive = state == PlayState.Playing || Running.Contains(this);
            state = PlayState.Paused;
            Running.Remove(this);
            m_Time = initialTime;
            emitted.Clear();
            if (wasActive) stopped?.Invoke(this);
        }

        /// <summary>Applies the current time (signals at exactly this time are not re-sent).</summary>
        public void Evaluate()
        {
        }

        /// <summary>
        /// Empty body: Unity rebuilds the director's playable graph from its asset here, but this
        /// stub builds no graph, so the call changes nothing.
        /// </summary>
        public void RebuildGraph()
        {
        }

        /// <summary>
        /// Empty body: in Unity this queues an evaluation of the current time for later in the
        /// frame. Here nothing is evaluated, and signals are only sent by the Tick/Advance path.
        /// </summary>
        public void DeferredEvaluate()
        {
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null) return;
            bindings[key] = value;
        }

        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var v) ? v : null;

        public void ClearGenericBinding(Object key)
        {
            if (key != null) bindings.Remove(key);
        }

        private void Advance(float dt)
        {
            var from = m_Time;
            var to = m_Time + dt;
            var end = duration;
            if (to < end)
            {
                Fire(from, to, false);
                m_Time = to;
                return;
            }
            Fire(from, end, true);
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop when end > 0d:
                    emitted.Clear();
                    m_Time = (to - end) % end;
                    Fire(0d, m_Time, false);
                    break;
                case DirectorWrapMode.Hold:
                    m_Time = end;
                    break;
                default:
                    Stop();
                    break;
            }
        }

        private void Fire(double from, double to, bool inclusiveEnd)
        {
            if (m_PlayableAsset is not TimelineAsset timeline) return;
            foreach (var (track, emitter) in timeline.AllSignalEmitters())
            {
                var t = emitter.time;
                if (t < from || (inclusiveEnd ? t > to : t >= to)) continue;
                if (emitted.Contains(emitter)) continue;
                emitted.Add(emitter);
                Deliver(track, emitter);
            }
        }

        private void Deliver(TrackAsset track, SignalEmitter emitter)
        {
            // Markers on the timeline itself go to the director's object; a track's go to its binding.
            var target = track != null && !(track is MarkerTrack) ? GetGenericBinding(track) : gameObject;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            foreach (var receiver in go.GetComponents<SignalReceiver>())
                if (receiver != null && receiver.isActiveAndEnabled) receiver.Receive(emitter.asset);
        }

        private static void Tick()
        {
            var snapshot = Running.ToArray();
            foreach (var d in snapshot)
            {
                if (d == null)
                {
                    Running.Remove(d);
                    continue;
                }
                if (d.state != PlayState.Playing || !d.isActiveAndEnabled || d.timeUpdateMode == DirectorUpdateMode.Manual) continue;
                // A director in DSPClock mode advances by Time.unscaledDeltaTime here, unlike
                // Unity, which drives it from the audio DSP clock.
                d.Advance(d.timeUpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime);
            }
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public interface IMarker
    {
        double time { get; set; }
        TrackAsset parent { get; }
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
        public TrackAsset parent { get; internal set; }
    }

    public class SignalAsset : ScriptableObject
    {
    }

    public class SignalEmitter : Marker, INotification
    {
        public SignalAsset asset { get; set; }
        /// <summary>
        /// Fire never reads this flag. A director that starts or is set to a time past this emitter
        /// therefore never sends it. In Unity, a retroactive emitter fires when playback starts
        /// after its time.
        /// </summary>
        public bool retroactive { get; set; }
        /// <summary>
        /// Fire never reads this flag either. With Loop, the emitted set is cleared on each wrap,
        /// so the emitter fires again every loop. In Unity, emitOnce limits it to the first pass.
        /// </summary>
        public bool emitOnce { get; set; }
    }

    public class TimelineClip
    {
        internal TimelineClip(TrackAsset parent)
        {
            this.parentTrack = parent;
        }

        public double start { get; set; }
        public double duration { get; set; } = 5d;
        public double end => start + duration;
        public string displayName { get; set; } = "";
        public Object asset { get; set; }
        public TrackAsset parentTrack { get; }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> clips = new List<TimelineClip>();
        private readonly List<IMarker> markers = new List<IMarker>();

        public bool muted { get; set; }
        public TimelineAsset timelineAsset { get; internal set; }

        internal virtual Type BindingType => null;

        public IEnumerable<TimelineClip> GetClips() => clips;

        public TimelineClip CreateDefaultClip()
        {
            var clip = new TimelineClip(this);
            if (clips.Count > 0) clip.start = clips[clips.Count - 1].end;
            clips.Add(clip);
            return clip;
        }

        public bool DeleteClip(TimelineClip clip) => clips.Remove(clip);

        public T CreateMarker<T>(double time) where T : ScriptableObject, IMarker
        {
            var marker = ScriptableObject.CreateInstance<T>();
            marker.time = time;
            if (marker is Marker m) m.parent = this;
            markers.Add(marker);
            return marker;
        }

        public bool DeleteMarker(IMarker marker) => markers.Remove(marker);

        public IEnumerable<IMarker> GetMarkers() => markers;

        public int GetMarkerCount() => markers.Count;

        public IMarker GetMarker(int idx) => markers[idx];

        public override double duration
        {
            get
            {
                var end = 0d;
                foreach (var c in clips) end = Math.Max(end, c.end);
                foreach (var m in markers) end = Math.Max(end, m.time);
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return new PlayableBinding { streamName = name, sourceObject = this, outputTargetType = BindingType }; }
        }
    }

    public class AnimationTrack : TrackAsset
    {
        internal override Type BindingType => typeof(Animator);
    }

    public class AudioTrack : TrackAsset
    {
        internal override Type BindingType => typeof(AudioSource);
    }

    public class ActivationTrack : TrackAsset
    {
        internal override Type BindingType => typeof(GameObject);
    }

    public class SignalTrack : TrackAsset
    {
        internal override Type BindingType => typeof(SignalReceiver);
    }

    public class MarkerTrack : TrackAsset
    {
        internal override Type BindingType => typeof(GameObject);
    }

    public class PlayableTrack : TrackAsset
    {
    }

    public class GroupTrack : TrackAsset
    {
    }

    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode
        {
            BasedOnClips = 0,
            FixedLength = 1,
        }

        private readonly List<TrackAsset> tracks = new List<TrackAsset>();
        private MarkerTrack m_MarkerTrack;

        public DurationMode durationMode { get; set; } = DurationMode.BasedOnClips;
        public double fixedDuration { get; set; }
        public double frameRate { get; set; } = 60d;

        public override double duration
        {
            get
            {
                if (durationMode == DurationMode.FixedLength) return fixedDuration;
                var end = 0d;
                foreach (var t in tracks) end = Math.Max(end, t.duration);
                if (m_MarkerTrack != null) end = Math.Max(end, m_MarkerTrack.duration);
                return end;
            }
        }

        public MarkerTrack markerTrack => m_MarkerTrack;

        public int outputTrackCount => tracks.Count;
        public int rootTrackCount => tracks.Count;

        public void CreateMarkerTrack()
        {
            if (m_MarkerTrack != null) return;
            m_MarkerTrack = CreateInstance<MarkerTrack>();
            m_MarkerTrack.name = "Markers";
            m_MarkerTrack.timelineAsset = this;
        }

        public T CreateTrack<T>(string name) where T : TrackAsset, new() => CreateTrack<T>(null, name);

        /// <summary>
        /// The parent argument is ignored and the track is added at the root, unlike Unity, which
        /// nests the new track under the given parent.
        /// </summary>
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            var track = CreateInstance<T>();
            track.name = name ?? typeof(T).Name;
            track.timelineAsset = this;
            tracks.Add(track);
            return track;
        }

        /// <summary>
        /// As in the generic overload, parent is ignored and the track joins the root list rather
        /// than becoming a child of parent as in Unity.
        /// </summary>
        public TrackAsset CreateTrack(Type type, TrackAsset parent, string name)
        {
            var track = (TrackAsset)CreateInstance(type);
            track.name = name ?? type.Name;
            track.timelineAsset = this;
            tracks.Add(track);
            return track;
        }

        public bool DeleteTrack(TrackAsset track) => tracks.Remove(track);

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;

        public IEnumerable<TrackAsset> GetRootTracks() => tracks;

        public TrackAsset GetOutputTrack(int index) => tracks[index];

        public TrackAsset GetRootTrack(int index) => tracks[index];

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (var t in tracks)
                foreach (var o in t.outputs)
                    yield return o;
            }
        }

        internal IEnumerable<(TrackAsset, SignalEmitter)> AllSignalEmitters()
        {
            if (m_MarkerTrack != null)
                foreach (var m in m_MarkerTrack.GetMarkers())
                    if (m is SignalEmitter e) yield return (m_MarkerTrack, e);
            foreach (var t in tracks)
            {
                if (t.muted) continue;
                foreach (var m in t.GetMarkers())
                    if (m is SignalEmitter e) yield return (t, e);
            }
        }
    }

    /// <summary>Maps signals to UnityEvents (reactions), invoked when a director's timeline passes a bound emitter.</summary>
    public class SignalReceiver : MonoBehaviour
    {
        private readonly List<SignalAsset> signals = new List<SignalAsset>();
        private readonly List<UnityEvent> reactions = new List<UnityEvent>();

        public void AddReaction(SignalAsset asset, UnityEvent reaction)
        {
            if (asset != null && signals.Contains(asset)) throw new ArgumentException("SignalAsset already used.");
            signals.Add(asset);
            reactions.Add(reaction ?? new UnityEvent());
        }

        public int AddEmptyReaction(UnityEvent reaction)
        {
            signals.Add(null);
            reactions.Add(reaction ?? new UnityEvent());
            return reactions.Count - 1;
        }

        public void Remove(SignalAsset asset)
        {
            var i = signals.IndexOf(asset);
            if (i < 0) throw new ArgumentException("The SignalAsset is not registered with this receiver.");
            RemoveAtIndex(i);
        }

        public void RemoveAtIndex(int idx)
        {
            signals.RemoveAt(idx);
            reactions.RemoveAt(idx);
        }

        public IEnumerable<SignalAsset> GetRegisteredSignals() => signals;

        public UnityEvent GetReaction(SignalAsset key)
        {
            var i = signals.IndexOf(key);
            return i >= 0 ? reactions[i] : null;
        }

        public int Count() => reactions.Count;

        public UnityEvent GetReactionAtIndex(int idx)
        {
            if (idx < 0 || idx >= reactions.Count) throw new IndexOutOfRangeException();
            return reactions[idx];
        }

        public SignalAsset GetSignalAssetAtIndex(int idx)
        {
            if (idx < 0 || idx >= signals.Count) throw new IndexOutOfRangeException();
            return signals[idx];
        }

        public void ChangeSignalAtIndex(int idx, SignalAsset newKey) => signals[idx] = newKey;

        public void ChangeReactionAtIndex(int idx, UnityEvent reaction) => reactions[idx] = reaction;

        internal void Receive(SignalAsset asset)
        {
            if (asset == null) return;
            GetReaction(asset)?.Invoke();
        }
    }
}

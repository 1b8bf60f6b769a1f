// Stand-in for UnityEngine audio (AudioClip, AudioSource, AudioListener, UnityEngine.Audio mixers): no sound is
// made; clips know their length (read from Ogg/WAV headers) and sources play through it over the engine's frames.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        ACC = 1,
        AIFF = 2,
        IT = 10,
        MOD = 12,
        MPEG = 13,
        OGGVORBIS = 14,
        S3M = 17,
        WAV = 20,
        XM = 21,
        XMA = 22,
        VAG = 23,
        AUDIOQUEUE = 24,
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2,
    }

    public sealed class AudioClip : Object
    {
        private float[] data;

        /// <summary>A blank clip: one second of silence.</summary>
        internal AudioClip()
            : this("", 44100, 1, 44100)
        {
        }

        private AudioClip(string name, int lengthSamples, int channels, int frequency)
        {
            this.name = name ?? "";
            samples = Math.Max(0, lengthSamples);
            this.channels = Math.Max(1, channels);
            this.frequency = Math.Max(1, frequency);
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public bool preloadAudioData => true;
        public bool loadInBackground => false;
        public bool ambisonic => false;

        /// <summary>
        /// The stream flag is ignored here, while Unity uses it to create a streamed clip. Every
        /// clip made here is a plain in-memory clip, and its sample data starts as silence.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip(name, lengthSamples, channels, frequency);

        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            loadState = AudioDataLoadState.Unloaded;
            return true;
        }

        /// <summary>
        /// Reading past the end of the clip fills the rest of the buffer with zeros, whereas Unity
        /// wraps the read around to the start of the clip.
        /// </summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            var source = data ??= new float[samples * channels];
            for (var i = 0; i < buffer.Length; i++)
            {
                var index = offsetSamples * channels + i;
                buffer[i] = index < source.Length ? source[index] : 0f;
            }
            return true;
        }

        /// <summary>
        /// Samples that fall past the end of the clip are dropped, whereas Unity wraps the write
        /// around to the start of the clip.
        /// </summary>
        public bool SetData(float[] buffer, int offsetSamples)
        {
            var target = data ??= new float[samples * channels];
            for (var i = 0; i < buffer.Length; i++)
            {
                var index = offsetSamples * channels + i;
                if (index < target.Length) target[index] = buffer[i];
            }
            return true;
        }

        /// <summary>Stand-in only: a clip whose length is read from encoded audio bytes (Ogg Vorbis or WAV); null when unreadable.</summary>
        internal static AudioClip FromEncoded(string name, byte[] bytes, AudioType type)
        {
            if (bytes == null || bytes.Length < 12) return null;
            if (TryReadOgg(bytes, out var samples, out var channels, out var rate) || TryReadWav(bytes, out samples, out channels, out rate))
                return new AudioClip(name, samples, channels, rate);
            if (type == AudioType.MPEG || IsMp3(bytes))
            {
                // MPEG without decoding: estimate from 128 kbit/s.
                var seconds = bytes.Length / 16000f;
                return new AudioClip(name, (int)(seconds * 44100), 2, 44100);
            }
            return null;
        }

        private static bool TryReadOgg(byte[] b, out int samples, out int channels, out int rate)
        {
            samples = channels = rate = 0;
            if (b[0] != 'O' || b[1] != 'g' || b[2] != 'g' || b[3] != 'S') return false;
            // First page: 27-byte header, segment table, then the Vorbis identification packet.
            var segments = b[26];
            var packet = 27 + segments;
            if (packet + 16 > b.Length || b[packet] != 1 || b[packet + 1] != 'v') return false;
            channels = b[packet + 11];
            rate = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(packet + 12, 4));
            // The last page's granule position is the total sample count.
            for (var i = b.Length - 27; i >= 0; i--)
            {
                if (b[i] == 'O' && b[i + 1] == 'g' && b[i + 2] == 'g' && b[i + 3] == 'S')
                {
                    var granule = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(i + 6, 8));
                    if (granule < 0) continue;
                    samples = (int)Math.Min(int.MaxValue, granule);
                    break;
                }
            }
            return rate > 0 && channels > 0;
        }

        private static bool TryReadWav(byte[] b, out int samples, out int channels, out int rate)
        {
            samples = channels = rate = 0;
            if (b[0] != 'R' || b[1] != 'I' || b[2] != 'F' || b[3] != 'F' || b[8] != 'W' || b[9] != 'A' || b[10] != 'V' || b[11] != 'E') return false;
            var i = 12;
            var bitsPerSample = 16;
            while (i + 8 <= b.Length)
            {
                var id = System.Text.Encoding.ASCII.GetString(b, i, 4);
                var size = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(i + 4, 4));
                if (id == "fmt " && i + 24 <= b.Length)
                {
                    channels = BinaryPrimitives.ReadInt16LittleEndian(b.AsSpan(i + 10, 2));
                    rate = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(i + 12, 4));
                    bitsPerSample = BinaryPrimitives.ReadInt16LittleEndian(b.AsSpan(i + 22, 2));
                }
                else if (id == "data" && channels > 0)
                {
                    var dataSize = Math.Min(size, b.Length - i - 8);
                    samples = dataSize / Math.Max(1, channels * bitsPerSample / 8);
                    return rate > 0;
                }
                i += 8 + size + (size & 1);
            }
            return false;
        }

        private static bool IsMp3(byte[] b) =>
            (b[0] == 'I' && b[1] == 'D' && b[2] == '3') || (b[0] == 0xFF && (b[1] & 0xE0) == 0xE0);
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioSource : AudioBehaviour
    {
        private static readonly List<AudioSource> Active = new List<AudioSource>();
        private readonly List<float> oneShots = new List<float>();
        private AudioClip m_Clip;
        private float m_Time;
        private bool playing;
        private bool paused;
        private float delay;

        static AudioSource()
        {
            EngineLoop.Update += Tick;
            EngineLoop.Resetting += () => Active.Clear();
        }

        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                if (ReferenceEquals(m_Clip, value)) return;
                m_Clip = value;
                m_Time = 0f;
            }
        }

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool bypassEffects { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => (playing && !paused) || oneShots.Count > 0;

        public float time
        {
            get => m_Time;
            set => m_Time = m_Clip != null ? Mathf.Clamp(value, 0f, m_Clip.length) : 0f;
        }

        public int timeSamples
        {
            get => m_Clip != null ? (int)(m_Time * m_Clip.frequency) : 0;
            set => time = m_Clip != null ? (float)value / m_Clip.frequency : 0f;
        }

        public void Play()
        {
            if (m_Clip == null) return;
            m_Time = 0f;
            delay = 0f;
            playing = true;
            paused = false;
            Track();
        }

        public void Play(ulong delaySamples)
        {
            Play();
            delay = delaySamples / 44100f;
        }

        public void PlayDelayed(float delaySeconds)
        {
            Play();
            delay = Math.Max(0f, delaySeconds);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            m_Time = 0f;
            oneShots.Clear();
        }

        public void Pause()
        {
            if (playing) paused = true;
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                Track();
            }
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShots.Add(clip.length);
            Track();
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length);
        }

        private void Track()
        {
            if (!Active.Contains(this)) Active.Add(this);
        }

        /// <summary>
        /// Neither AudioListener.pause nor AudioListener.volume is read here. In Unity, pausing the
        /// listener pauses every source without ignoreListenerPause, but in this stub those sources
        /// keep advancing.
        /// </summary>
        private static void Tick()
        {
            // Audio runs in real time, not scaled game time.
            var dt = Time.unscaledDeltaTime;
            for (var i = Active.Count - 1; i >= 0; i--)
            {
                var source = Active[i];
                if (source == null || !source.isActiveAndEnabled)
                {
                    if (!ReferenceEquals(source, null)) source.Stop();
                    Active.RemoveAt(i);
                    continue;
                }
                source.Advance(dt);
                if (!source.isPlaying && !source.paused) Active.RemoveAt(i);
            }
        }

        private void Advance(float dt)
        {
            // Time always moves forward by the absolute pitch, so a negative pitch plays forward
            // here, while Unity plays the clip in reverse.
            var step = dt * Math.Abs(pitch);
            for (var i = oneShots.Count - 1; i >= 0; i--)
            {
                oneShots[i] -= step;
                if (oneShots[i] <= 0f) oneShots.RemoveAt(i);
            }
            if (!playing || paused) return;
            if (m_Clip == null)
            {
                playing = false;
                return;
            }
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return;
                step = -delay * Math.Abs(pitch);
                delay = 0f;
            }
            var length = m_Clip.length;
            m_Time += step;
            if (m_Time < length) return;
            if (loop && length > 0f)
            {
                m_Time %= length;
                return;
            }
            m_Time = 0f;
            playing = false;
        }
    }

    public sealed class AudioListener : AudioBehaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        internal AudioMixer()
        {
        }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Sets an exposed parameter (every name counts as exposed in the headless engine).</summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            parameters[name] = value;
            return true;
        }

        /// <summary>
        /// Only names stored by SetFloat are found, and any other name gives false. Unity instead
        /// returns the mixer's current value for each exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name ?? "", out value);

        public bool ClearFloat(string name) => parameters.Remove(name ?? "");
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup()
        {
            // Each group creates its own new, empty mixer, whereas in Unity a group belongs to the
            // mixer asset that defines it.
            audioMixer = new AudioMixer();
        }

        public AudioMixer audioMixer { get; internal set; }
    }
}

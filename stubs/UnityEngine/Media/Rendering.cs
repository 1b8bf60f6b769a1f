// Stand-in for UnityEngine rendering components (Camera, Renderer, SpriteRenderer, MeshRenderer, LineRenderer,
// ParticleSystem): headless, they keep their settings; Camera does the screen/world maths; particle systems
// play over the engine's frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> Cameras = new List<Camera>();

        static Camera()
        {
            EngineLoop.Resetting += () => Cameras.Clear();
        }

        public Camera()
        {
            Cameras.Add(this);
        }

        public static Camera main
        {
            get
            {
                Camera fallback = null;
                for (var i = Cameras.Count - 1; i >= 0; i--)
                {
                    var c = Cameras[i];
                    if (c == null)
                    {
                        Cameras.RemoveAt(i);
                        continue;
                    }
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) fallback = c;
                }
                return fallback;
            }
        }

        /// <summary>
        /// Unity's Camera.current is the camera rendering at that moment and is null outside
        /// rendering callbacks; this stub always returns main.
        /// </summary>
        public static Camera current => main;

        public static Camera[] allCameras
        {
            get
            {
                var result = new List<Camera>();
                foreach (var c in Cameras) if (c != null && c.isActiveAndEnabled) result.Add(c);
                return result.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        /// <summary>
        /// A new camera starts orthographic here, while a Camera added in Unity starts with
        /// perspective projection.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public int targetDisplay { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Math.Max(1, (int)(Screen.width * rect.width));
        public int pixelHeight => targetTexture != null ? targetTexture.height : Math.Max(1, (int)(Screen.height * rect.height));
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);
        public float aspect { get; set; } = -1f;
        private float Aspect => aspect > 0f ? aspect : (float)pixelWidth / pixelHeight;

        public void ResetAspect() => aspect = -1f;

        /// <summary>
        /// Empty in this stub, so nothing is drawn; Unity's Render draws the camera's view into its
        /// target.
        /// </summary>
        public void Render()
        {
        }

        /// <summary>Half the view's height at the given distance along the view direction.</summary>
        private float HalfHeight(float distance) =>
            orthographic ? orthographicSize : Math.Abs(distance) * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var t = transform;
            var h = HalfHeight(position.z);
            var local = new Vector3((position.x * 2f - 1f) * h * Aspect, (position.y * 2f - 1f) * h, position.z);
            return t.position + t.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            var h = HalfHeight(local.z);
            if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (h * Aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3((position.x - pixelRect.x) / pixelWidth, (position.y - pixelRect.y) / pixelHeight, position.z);

        public Vector3 ViewportToScreenPoint(Vector3 position) =>
            new Vector3(position.x * pixelWidth + pixelRect.x, position.y * pixelHeight + pixelRect.y, position.z);

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Ray ScreenPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(origin, transform.rotation * Vector3.forward);
            }
            // For a perspective camera the ray here starts at the camera's position and points
            // through the near-plane point, whereas Unity's ray starts on the near plane itself.
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(transform.position, near - transform.position);
        }
    }

    public struct Ray
    {
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get => m_Direction;
            set => m_Direction = value.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + m_Direction * distance;
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = Array.Empty<Material>();

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity's isVisible is true only while some camera renders the object; here it follows
        /// only enabled and the GameObject's active state.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = value != null ? new[] { value } : Array.Empty<Material>();
        }

        public Material material
        {
            get
            {
                // The engine gives each renderer its own copy on first access.
                if (m_Materials.Length > 0 && m_Materials[0] != null && !instanced)
                {
                    m_Materials[0] = new Material(m_Materials[0]);
                    instanced = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
        }

        private bool instanced;

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
        }

        public Material[] materials
        {
            // Unity's materials getter gives per-renderer copies of every material; this stub
            // returns a copy of the array of shared materials, so edits to them reach every user.
            get => sharedMaterials;
            set => sharedMaterials = value;
        }

        public virtual Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
        public Bounds localBounds => new Bounds(Vector3.zero, bounds.size);
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2,
    }

    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2,
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteMaskInteraction maskInteraction { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var b = sprite.bounds;
                var t = transform;
                var scale = t != null ? t.lossyScale : Vector3.one;
                // Rotation is ignored here, while Unity's bounds is the world-space box around the
                // rotated sprite.
                var center = t != null ? t.position + Vector3.Scale(b.center, scale) : b.center;
                var s = Vector3.Scale(b.size, scale);
                return new Bounds(center, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh
        {
            // Unity's mesh getter gives this filter its own copy of the shared mesh on first
            // access; here mesh and sharedMesh are the same object.
            get => mesh;
            set => mesh = value;
        }
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>Bounds of the mesh on the same GameObject in world space (or the placement alone when none).</summary>
        public override Bounds bounds
        {
            get
            {
                var filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                var mesh = filter != null ? filter.mesh : null;
                if (mesh == null) return base.bounds;
                var t = transform;
                var b = mesh.bounds;
                var center = t.position + t.rotation * Vector3.Scale(b.center, t.lossyScale);
                // The center is rotated but the size is only scaled, so a rotated mesh gets a
                // smaller box than in Unity, which grows the bounds to enclose the rotated mesh.
                var s = Vector3.Scale(b.size, t.lossyScale);
                return new Bounds(center, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public enum LineAlignment
    {
        View = 0,
        TransformZ = 1,
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = Array.Empty<Vector3>();

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public LineAlignment alignment { get; set; }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];

        public void SetPositions(Vector3[] newPositions)
        {
            for (var i = 0; i < newPositions.Length && i < positions.Length; i++) positions[i] = newPositions[i];
        }

        public int GetPositions(Vector3[] result)
        {
            var n = Math.Min(result.Length, positions.Length);
            Array.Copy(positions, result, n);
            return n;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2,
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
        Shape = 2,
    }

    public struct MinMaxCurve
    {
        public MinMaxCurve(float constant)
        {
            this.constant = constant;
        }

        public float constant { get; set; }
        public float constantMax => constant;
        /// <summary>
        /// Only a constant exists here: time is ignored and constantMax equals constant, unlike
        /// Unity's curve and two-constant modes.
        /// </summary>
        public float Evaluate(float time) => constant;
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    /// <summary>Particle system: no particles are drawn; it emits for its duration (or until stopped when looping)
    /// and stays alive for the particles' lifetime after emission ends.</summary>
    public sealed class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> Running = new List<ParticleSystem>();
        private float m_Duration = 5f;
        private bool m_Loop = true;
        private bool m_PlayOnAwake = true;
        private float m_SimulationSpeed = 1f;
        private MinMaxCurve m_StartLifetime = 5f;
        private MinMaxCurve m_StartDelay = 0f;
        private Vector3 m_ShapePosition;
        private Vector3 m_ShapeRotation;
        private Vector3 m_ShapeScale = Vector3.one;
        private float m_ShapeRadius = 1f;
        private bool m_ShapeEnabled = true;
        private bool m_EmissionEnabled = true;
        private MinMaxCurve m_RateOverTime = 10f;
        private bool emitting;
        private bool paused;
        private float emitTime;
        private float aliveUntil;
        private float clock;

        static ParticleSystem()
        {
            EngineLoop.Update += Tick;
            EngineLoop.Resetting += () => Running.Clear();
        }

        public struct MainModule
        {
            private readonly ParticleSystem owner;

            internal MainModule(ParticleSystem owner)
            {
                this.owner = owner;
            }

            public float duration
            {
                get => owner.m_Duration;
                set => owner.m_Duration = value;
            }

            public bool loop
            {
                get => owner.m_Loop;
                set => owner.m_Loop = value;
            }

            public bool playOnAwake
            {
                get => owner.m_PlayOnAwake;
                set => owner.m_PlayOnAwake = value;
            }

            public float simulationSpeed
            {
                get => owner.m_SimulationSpeed;
                set => owner.m_SimulationSpeed = value;
            }

            public MinMaxCurve startLifetime
            {
                get => owner.m_StartLifetime;
                set => owner.m_StartLifetime = value;
            }

            public MinMaxCurve startDelay
            {
                get => owner.m_StartDelay;
                set => owner.m_StartDelay = value;
            }

            /// <summary>
            /// These are fields of the module struct, and main returns a new struct on each access,
            /// so values set here are lost; in Unity they change the particle system itself.
            /// </summary>
            public MinMaxCurve startSize { get; set; }
            public MinMaxCurve startSpeed { get; set; }
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public ParticleSystemScalingMode scalingMode { get; set; }
            public ParticleSystemStopBehavior stopAction { get; set; }
            public int maxParticles { get; set; }
            public bool useUnscaledTime { get; set; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem owner;

            internal ShapeModule(ParticleSystem owner)
            {
                this.owner = owner;
            }

            public bool enabled
            {
                get => owner.m_ShapeEnabled;
                set => owner.m_ShapeEnabled = value;
            }

            public Vector3 position
            {
                get => owner.m_ShapePosition;
                set => owner.m_ShapePosition = value;
            }

            public Vector3 rotation
            {
                get => owner.m_ShapeRotation;
                set => owner.m_ShapeRotation = value;
            }

            public Vector3 scale
            {
                get => owner.m_ShapeScale;
                set => owner.m_ShapeScale = value;
            }

            public float radius
            {
                get => owner.m_ShapeRadius;
                set => owner.m_ShapeRadius = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem owner;

            internal EmissionModule(ParticleSystem owner)
            {
                this.owner = owner;
            }

            public bool enabled
            {
                get => owner.m_EmissionEnabled;
                set => owner.m_EmissionEnabled = value;
            }

            public MinMaxCurve rateOverTime
            {
                get => owner.m_RateOverTime;
                set => owner.m_RateOverTime = value;
            }
        }

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => emitting && !paused;
        public bool isEmitting => emitting && !paused;
        public bool isPaused => paused;
        public bool isStopped => !emitting && !paused && clock >= aliveUntil;
        public float time => emitTime;
        /// <summary>
        /// No particles exist, so the count is an estimate: rate times emitted time capped at the
        /// lifetime, at least one while alive; rate 10 with 0.25 s emitted gives 2. Unity counts
        /// live particles.
        /// </summary>
        public int particleCount => IsAlive(false) && m_EmissionEnabled ? Math.Max(1, (int)(m_RateOverTime.constant * Math.Min(emitTime, m_StartLifetime.constant))) : 0;

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            ForEach(withChildren, ps =>
            {
                if (ps.paused)
                {
                    ps.paused = false;
                    return;
                }
                if (ps.emitting) return;
                ps.emitting = true;
                ps.emitTime = -ps.m_StartDelay.constant;
                ps.aliveUntil = float.PositiveInfinity;
                if (!Running.Contains(ps)) Running.Add(ps);
            });
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            ForEach(withChildren, ps =>
            {
                if (ps.emitting || ps.paused) ps.aliveUntil = stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear ? ps.clock : ps.clock + ps.m_StartLifetime.constant;
                ps.emitting = false;
                ps.paused = false;
                ps.emitTime = 0f;
            });
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren) => ForEach(withChildren, ps =>
        {
            if (ps.emitting || ps.clock < ps.aliveUntil) ps.paused = true;
        });

        public void Clear() => Clear(true);

        public void Clear(bool withChildren) => ForEach(withChildren, ps =>
        {
            if (!ps.emitting) ps.aliveUntil = ps.clock;
        });

        public void Simulate(float t) => Simulate(t, true, true);

        public void Simulate(float t, bool withChildren, bool restart)
        {
            ForEach(withChildren, ps =>
            {
                if (restart)
                {
                    ps.emitTime = 0f;
                    ps.emitting = false;
                }
                ps.paused = true;
                ps.Advance(t, true);
            });
        }

        public void Emit(int count)
        {
            // No particles are made and count is ignored; this only keeps the system alive one
            // start lifetime from now, where Unity emits count particles.
            aliveUntil = Math.Max(float.IsInfinity(aliveUntil) ? clock : aliveUntil, clock + m_StartLifetime.constant);
            if (!Running.Contains(this)) Running.Add(this);
        }

        public bool IsAlive() => IsAlive(true);

        public bool IsAlive(bool withChildren)
        {
            var alive = false;
            ForEach(withChildren, ps => alive |= ps.emitting || ps.paused || ps.clock < ps.aliveUntil);
            return alive;
        }

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren || gameObject == null)
            {
                action(this);
                return;
            }
            foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }

        private void Advance(float dt, bool force = false)
        {
            if (paused && !force) return;
            dt *= m_SimulationSpeed;
            clock += dt;
            if (!emitting) return;
            emitTime += dt;
            if (!m_Loop && emitTime >= m_Duration)
            {
                emitting = false;
                emitTime = 0f;
                aliveUntil = clock + m_StartLifetime.constant;
            }
            else if (m_Loop && emitTime >= m_Duration)
            {
                emitTime %= Math.Max(m_Duration, 0.0001f);
            }
        }

        private static void Tick()
        {
            for (var i = Running.Count - 1; i >= 0; i--)
            {
                var ps = Running[i];
                if (ps == null)
                {
                    Running.RemoveAt(i);
                    continue;
                }
                if (ps.gameObject != null && !ps.gameObject.activeInHierarchy) continue;
                ps.Advance(Time.deltaTime);
                if (!ps.emitting && !ps.paused && ps.clock >= ps.aliveUntil) Running.RemoveAt(i);
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}

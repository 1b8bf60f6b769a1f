// Stand-in for UnityEngine.Screen, SystemInfo, Input (no device: a test feeds it) and Random (seedable), for the headless engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 160f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static float brightness { get; set; } = 1f;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Rect[] cutouts => Array.Empty<Rect>();
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        /// <summary>
        /// preferredRefreshRate is ignored, and currentResolution always reports 60 Hz whatever is
        /// set here.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public enum OperatingSystemFamily
    {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3
    }

    public class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        public static string deviceUniqueIdentifier { get; set; } = "headless-device-0001";
        public static string deviceModel { get; set; } = "Headless";
        public static string deviceName { get; set; } = "headless";
        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
        /// <summary>
        /// This is always Linux, even though operatingSystem is read from the host.
        /// </summary>
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Linux;
        public static int systemMemorySize { get; set; } = 4096;
        public static int graphicsMemorySize { get; set; } = 1024;
        public static string graphicsDeviceName => "Null Device";
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => "headless";
        public static int maxTextureSize { get; set; } = 4096;
        public static bool supportsAudio => true;
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
        public float radius { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    /// <summary>No input device: nothing is pressed and there are no touches (tests drive the game through its own calls).</summary>
    public class Input
    {
        // Stand-in only: no device, so a test feeds input with Press/Release, SetTouches and mousePosition.
        // A press is "down" during the next frame and held until Release; touches last the next frame.
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        private static Touch[] frameTouches = Array.Empty<Touch>();
        private static bool hooked;

        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported => false;
        public static bool mousePresent => false;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount => frameTouches.Length;
        public static Touch[] touches => (Touch[])frameTouches.Clone();
        public static Vector3 mousePosition { get; set; } = Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static Vector3 acceleration => Vector3.zero;
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static string inputString => "";

        /// <summary>Stand-in only: presses a key (KeyCode.Mouse0-2 for mouse buttons) for the next frame.</summary>
        public static void Press(KeyCode key) { Hook(); if (held.Add(key)) down.Add(key); }
        /// <summary>Stand-in only: releases a pressed key.</summary>
        public static void Release(KeyCode key) { Hook(); if (held.Remove(key)) up.Add(key); }
        /// <summary>Stand-in only: the touches of the next frame.</summary>
        public static void SetTouches(params Touch[] next) { Hook(); frameTouches = next ?? Array.Empty<Touch>(); }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.EndOfFrame += () => { down.Clear(); up.Clear(); frameTouches = Array.Empty<Touch>(); };
        }

        public static Touch GetTouch(int index) => index >= 0 && index < frameTouches.Length ? frameTouches[index] : throw new ArgumentException("Index out of bounds.");
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>
        /// Keys are not looked up by name: every string overload of GetKey, GetKeyDown and GetKeyUp
        /// answers false, where Unity maps names such as "space" to keys.
        /// </summary>
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKeyUp(string name) => false;
        /// <summary>
        /// No buttons or axes exist, so any name gives false or 0 without a check; Unity throws an
        /// ArgumentException for a name not set up in its input manager.
        /// </summary>
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        /// <summary>
        /// This does nothing here, so keys pressed through Press stay held; Unity's ResetInputAxes
        /// sets all axes and buttons back to 0 for one frame.
        /// </summary>
        public static void ResetInputAxes() { }

        internal static void ResetState()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            frameTouches = Array.Empty<Touch>();
            mousePosition = Vector3.zero;
        }
    }

    public class Random
    {
        public struct State
        {
            internal int seed;
            internal int draws;
        }

        private static System.Random rng = new System.Random();
        private static int seedValue = Environment.TickCount;
        private static int draws;

        /// <summary>
        /// This seeds System.Random, so a given seed gives a different sequence from Unity's own
        /// generator; only runs of this stub repeat each other.
        /// </summary>
        public static void InitState(int seed)
        {
            seedValue = seed;
            draws = 0;
            rng = new System.Random(seed);
        }

        public static State state
        {
            get => new State { seed = seedValue, draws = draws };
            // The setter reseeds with the saved seed and replays the saved number of draws, so
            // restoring costs one draw for every number taken since InitState. Unity's State
            // instead holds the generator's internal state.
            set
            {
                InitState(value.seed);
                for (var i = 0; i < value.draws; i++) Next();
            }
        }

        private static double Next()
        {
            draws++;
            return rng.NextDouble();
        }

        public static float value => (float)Next();

        /// <summary>Float in [min, max] (inclusive).</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)Next() * (maxInclusive - minInclusive);

        /// <summary>Int in [min, max) (max exclusive); returns min when max &lt;= min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            var r = minInclusive + (int)Math.Floor(Next() * ((long)maxExclusive - minInclusive));
            return Math.Min(r, maxExclusive - 1);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = Next() * Math.PI * 2;
                var radius = Math.Sqrt(Next());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                var z = Next() * 2 - 1;
                var a = Next() * Math.PI * 2;
                var r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(Next(), 1.0 / 3.0);

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            var h = Range(hueMin, hueMax);
            var s = Range(saturationMin, saturationMax);
            var v = Range(valueMin, valueMax);
            var c = HsvToRgb(h, s, v);
            c.a = Range(alphaMin, alphaMax);
            return c;
        }

        private static Color HsvToRgb(float h, float s, float v)
        {
            h = (h % 1f + 1f) % 1f * 6f;
            var i = (int)Math.Floor(h);
            var f = h - i;
            var p = v * (1 - s);
            var q = v * (1 - s * f);
            var t = v * (1 - s * (1 - f));
            switch (i % 6)
            {
                case 0: return new Color(v, t, p, 1f);
                case 1: return new Color(q, v, p, 1f);
                case 2: return new Color(p, v, t, 1f);
                case 3: return new Color(p, q, v, 1f);
                case 4: return new Color(t, p, v, 1f);
                default: return new Color(v, p, q, 1f);
            }
        }
    }
}

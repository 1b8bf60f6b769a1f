// Stand-in for UnityEngine.Application: platform facts, settable paths and reachability, OpenURL recorded, Quit, log events.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum ApplicationInstallMode
    {
        Unknown = 0,
        Store = 1,
        DeveloperBuild = 2,
        Adhoc = 3,
        Enterprise = 4,
        Editor = 5
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        private static readonly string defaultRoot = Path.Combine(Path.GetTempPath(), "CantWaitToLearn");
        private static string persistentPath, cachePath, dataPathValue, streamingPath;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event LowMemoryCallback lowMemory;
        public static event Action<string> deepLinkActivated;

        /// <summary>
        /// Unlike Unity, where platform, isEditor, systemLanguage and internetReachability are
        /// read-only and report the real device, here they are settable and start as a Linux player
        /// outside the editor, with English as the language and reachability over a local network.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get; set; }
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isConsolePlatform => false;
        public static bool isPlaying { get; set; } = true;
        public static bool isFocused { get; private set; } = true;
        /// <summary>
        /// Fixed at true here; Unity reports true only when the player was started in batch mode.
        /// </summary>
        public static bool isBatchMode => true;
        public static bool runInBackground { get; set; } = true;
        public static string version { get; set; } = "1.0.0";
        public static string unityVersion => "2021.3.0f1";
        public static string identifier { get; set; } = "com.melvorio.cantwaittolearn";
        public static string productName { get; set; } = "Can't Wait to Learn";
        public static string companyName { get; set; } = "MelvoRio";
        public static string buildGUID => "";
        public static string absoluteURL { get; set; } = "";
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static ApplicationInstallMode installMode { get; set; } = ApplicationInstallMode.Unknown;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>Stand-in only: every URL passed to OpenURL, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>Stand-in only: set once Quit was called (the host stops its loop).</summary>
        public static bool QuitRequested { get; private set; }
        public static int QuitExitCode { get; private set; }

        /// <summary>
        /// Unity gives a fixed, platform-specific folder here; this stub returns a settable path,
        /// which defaults to a subfolder of the system temp directory, and Folder creates it on
        /// every read.
        /// </summary>
        public static string persistentDataPath
        {
            get => Folder(ref persistentPath, "persistent");
            set => persistentPath = value;
        }

        public static string temporaryCachePath
        {
            get => Folder(ref cachePath, "cache");
            set => cachePath = value;
        }

        public static string dataPath
        {
            get => Folder(ref dataPathValue, "data");
            set => dataPathValue = value;
        }

        public static string streamingAssetsPath
        {
            get => Folder(ref streamingPath, "StreamingAssets");
            set => streamingPath = value;
        }

        public static string consoleLogPath => "";

        private static string Folder(ref string field, string name)
        {
            field ??= Path.Combine(defaultRoot, name);
            try
            {
                Directory.CreateDirectory(field);
            }
            catch (IOException) { }
            return field;
        }

        /// <summary>
        /// Only records the URL in OpenedUrls; Unity hands it to the operating system to open.
        /// </summary>
        public static void OpenURL(string url) => OpenedUrls.Add(url);

        public static void Quit() => Quit(0);

        /// <summary>
        /// A Unity player shuts down once no wantsToQuit handler vetoes; this stub only records the
        /// exit code and the request for the host. It then sends OnApplicationQuit, saves
        /// PlayerPrefs and raises quitting, in that order.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            QuitExitCode = exitCode;
            QuitRequested = true;
            World.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            quitting?.Invoke();
        }

        /// <summary>Stand-in only: the app goes to/comes from the background (OnApplicationPause to every script).</summary>
        public static void SimulatePause(bool paused) => World.Broadcast("OnApplicationPause", paused);

        /// <summary>Stand-in only: the app loses/gains focus (OnApplicationFocus and focusChanged).</summary>
        public static void SimulateFocus(bool focused)
        {
            isFocused = focused;
            World.Broadcast("OnApplicationFocus", focused);
            focusChanged?.Invoke(focused);
        }

        /// <summary>Stand-in only: the OS reports low memory.</summary>
        public static void SimulateLowMemory() => lowMemory?.Invoke();

        /// <summary>Stand-in only: a deep link opens the app.</summary>
        public static void SimulateDeepLink(string url)
        {
            absoluteURL = url;
            deepLinkActivated?.Invoke(url);
        }

        /// <summary>
        /// Always true here; Unity returns false for a scene that is not in the build.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        /// <summary>logMessageReceived on the main thread (posted to the frame loop from other threads); the threaded event at once.</summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            var handlers = logMessageReceived;
            if (handlers == null) return;
            if (EngineLoop.Context == null || Environment.CurrentManagedThreadId == EngineLoop.MainThreadId) handlers(condition, stackTrace, type);
            else EngineLoop.Context.Post(_ => logMessageReceived?.Invoke(condition, stackTrace, type), null);
        }

        /// <summary>Clears run state and the game's subscriptions to the application events (a fresh start).</summary>
        internal static void ResetState()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            quitting = null;
            wantsToQuit = null;
            focusChanged = null;
            lowMemory = null;
            deepLinkActivated = null;
            OpenedUrls.Clear();
            QuitRequested = false;
            QuitExitCode = 0;
            isFocused = true;
        }
    }

    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }
}

// Stand-in for UnityEngine.Debug, ILogger and UnityEngine.Assertions: logs to the console and raises Application.logMessageReceived.
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum LogOption
    {
        None = 0,
        NoStacktrace = 1
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogFormat(LogType logType, string format, params object[] args);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
        }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        public bool IsLogTypeAllowed(LogType logType) =>
            logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);

        public void Log(LogType logType, object message) => Emit(logType, null, message);
        public void Log(LogType logType, object message, Object context) => Emit(logType, context, message);
        public void Log(LogType logType, string tag, object message) => Emit(logType, null, $"{tag}: {message}");
        public void Log(LogType logType, string tag, object message, Object context) => Emit(logType, context, $"{tag}: {message}");
        public void Log(object message) => Emit(LogType.Log, null, message);
        public void Log(string tag, object message) => Emit(LogType.Log, null, $"{tag}: {message}");
        public void Log(string tag, object message, Object context) => Emit(LogType.Log, context, $"{tag}: {message}");
        public void LogWarning(string tag, object message) => Emit(LogType.Warning, null, $"{tag}: {message}");
        public void LogWarning(string tag, object message, Object context) => Emit(LogType.Warning, context, $"{tag}: {message}");
        public void LogError(string tag, object message) => Emit(LogType.Error, null, $"{tag}: {message}");
        public void LogError(string tag, object message, Object context) => Emit(LogType.Error, context, $"{tag}: {message}");
        public void LogException(Exception exception) => LogException(exception, null);

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled) logHandler?.LogException(exception, context);
        }

        public void LogFormat(LogType logType, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType)) logHandler?.LogFormat(logType, null, format, args);
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType)) logHandler?.LogFormat(logType, context, format, args);
        }

        private void Emit(LogType type, Object context, object message)
        {
            if (IsLogTypeAllowed(type)) logHandler?.LogFormat(type, context, "{0}", message);
        }
    }

    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Debug.Write(logType, message, logType == LogType.Log ? "" : new StackTrace(2, false).ToString());
        }

        public void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Debug.Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");
        }
    }

    public class Debug
    {
        private static readonly ConsoleLogHandler consoleHandler = new ConsoleLogHandler();

        public static ILogger unityLogger { get; } = new Logger(consoleHandler);
        /// <summary>
        /// Settable here and true from the start; in Unity isDebugBuild is read-only and reports
        /// the kind of build that is running.
        /// </summary>
        public static bool isDebugBuild { get; set; } = true;
        public static bool developerConsoleVisible { get; set; }

        /// <summary>Stand-in only: counts of what was logged since start (or the last EngineLoop.Reset).</summary>
        public static int ErrorCount => errorCount;
        public static int ExceptionCount => exceptionCount;
        private static int errorCount, exceptionCount;

        internal static void ResetCounts() => errorCount = exceptionCount = 0;

        /// <summary>Stand-in only: echo log lines to the console (tests may turn it off).</summary>
        public static bool WriteToConsole { get; set; } = true;

        internal static void Write(LogType type, string message, string stackTrace)
        {
            if (type == LogType.Error || type == LogType.Assert) Interlocked.Increment(ref errorCount);
            if (type == LogType.Exception) Interlocked.Increment(ref exceptionCount);
            if (WriteToConsole)
            {
                var line = type == LogType.Log ? message : $"[{type}] {message}";
                if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(line);
                else Console.Error.WriteLine(type == LogType.Exception ? line + Environment.NewLine + stackTrace : line);
            }
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Log, context, format, args);
        /// <summary>
        /// The logOptions argument is ignored, so LogOption.NoStacktrace changes nothing here; in
        /// Unity it leaves the stack trace out of the logged message.
        /// </summary>
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => unityLogger.LogFormat(logType, context, format, args);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, context, format, args);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Error, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => unityLogger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception, context);
        public static void LogAssertion(object message) => unityLogger.Log(LogType.Assert, message);
        public static void LogAssertion(object message, Object context) => unityLogger.Log(LogType.Assert, message, context);
        public static void LogAssertionFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Assert, format, args);


        public static void Assert(bool condition) => AssertImpl(condition, "Assertion failed");
        public static void Assert(bool condition, object message) => AssertImpl(condition, message);
        public static void Assert(bool condition, string message) => AssertImpl(condition, message);
        /// <summary>
        /// The context argument is dropped here, so the assertion is logged with no context object;
        /// Unity passes it on to the logger with the message.
        /// </summary>
        public static void Assert(bool condition, object message, Object context) => AssertImpl(condition, message);
        /// <summary>
        /// The context argument is dropped here as well; Unity logs the failed assertion with this
        /// context.
        /// </summary>
        public static void Assert(bool condition, Object context) => AssertImpl(condition, "Assertion failed");
        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition) unityLogger.LogFormat(LogType.Assert, format, args);
        }

        private static void AssertImpl(bool condition, object message)
        {
            if (!condition) unityLogger.Log(LogType.Assert, message);
        }

        /// <summary>
        /// The DrawLine and DrawRay overloads draw nothing here; in Unity they draw lines shown in
        /// the Scene view, and in the Game view when gizmos are on.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        /// <summary>
        /// Break and ClearDeveloperConsole do nothing here; in Unity, Break pauses play mode in the
        /// Editor and ClearDeveloperConsole clears the developer console.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = false;

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage == null ? message : message + "\n" + userMessage);
        }

        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Fail("Value was False", message);
        }

        public static void IsFalse(bool condition, string message = null)
        {
            if (condition) Fail("Value was True", message);
        }

        public static void IsNull<T>(T value, string message = null) where T : class
        {
            if (!(value == null || (value is Object o && o == null))) Fail($"Value was not Null: {value}", message);
        }

        public static void IsNotNull<T>(T value, string message = null) where T : class
        {
            if (value == null || (value is Object o && o == null)) Fail("Value was Null", message);
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!Equals(expected, actual)) Fail($"Values are not equal. Expected: {expected} == {actual}", message);
        }

        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (Equals(expected, actual)) Fail($"Values are equal. Expected: {expected} != {actual}", message);
        }

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance = 1E-05f, string message = null)
        {
            if (Math.Abs(expected - actual) > tolerance) Fail($"Values are not approximately equal. Expected: {expected} == {actual}", message);
        }
    }
}

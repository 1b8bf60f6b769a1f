/*
 * Collects errors for reporting. After Initialize, it listens to unhandled promise exceptions and
 * to Unity log messages, and turns each Error or Exception log into a DebugLogErrorException
 * passed to LogException. Public calls made before Initialize are stored as closures in
 * actionsQueue and replayed when Initialize flushes the queue.
 */
using System.Collections.Generic;
using RSG;
using UnityEngine;
using Zenject;
using Syvovo.Stage;
using Syvovo.Version;
using Debug = UnityEngine.Debug;

namespace MelvoRio.CantWaitToLearn.ErrorHandler
{
	public class ErrorHandlerService : MonoBehaviour, IInitializable, System.IDisposable
	{
		protected bool isReady;
		protected string userId;
		
		protected List<System.Action> actionsQueue = new List<System.Action>();
		
		[Inject] protected AppStage appStage;
		[Inject] protected AppVersion appVersion;

		public void Initialize()
		{
			AddEventListeners();
			// isReady is set before the flush so the replayed calls take their ready path.
			isReady = true;
			FlushActionsQueue();
		}

		public void Dispose()
		{
			RemoveEventListeners();
		}

		protected void AddEventListeners()
		{
			Promise.UnhandledException += OnUnhandledPromiseException;
			Application.logMessageReceived += OnLogErrorReport;
		}

		void RemoveEventListeners()
		{
			Promise.UnhandledException -= OnUnhandledPromiseException;
			Application.logMessageReceived -= OnLogErrorReport;
		}

		protected void OnUnhandledPromiseException(object a, ExceptionEventArgs args)
		{
			// Debug.LogException produces an Exception-type log, so the exception comes back
			// through OnLogErrorReport and is reported from there. A null exception is replaced so
			// that path still runs.
			Debug.LogException(args.Exception ?? new System.Exception("Unhandled null exception triggered by Promise"));
		}

		protected void OnLogErrorReport(string logString, string stackTrace, LogType type)
		{
			if (type == LogType.Error || type == LogType.Exception)
			{
				LogException(new DebugLogErrorException(logString, stackTrace));
			}
		}

		protected void FlushActionsQueue()
		{
			// Each queued action re-calls its method, so it runs for real only once the service is
			// ready; otherwise it queues itself again for a later flush.
			var pending = new List<System.Action>(actionsQueue);
			// Cleared before the replay, so anything queued during the flush goes into the emptied
			// list instead of the copy being iterated.
			actionsQueue.Clear();

			foreach (var action in pending)
				action.Invoke();
		}

		public void Log(string log)
		{
			if (!isReady)
			{
				actionsQueue.Add(() => Log(log));
				return;
			}

			LogToCrashlytics(log);
		}

		public void SetUserId(string userId)
		{
			if (!isReady)
			{
				actionsQueue.Add(() => SetUserId(userId));
				return;
			}
		}
		
		public void SetCustomKey(string name, string value)
		{
			if (!isReady)
			{
				actionsQueue.Add(() => SetCustomKey(name, value));
				return;
			}
		}
		
		public void LogException(System.Exception exception)
		{
			if (!isReady)
			{
				actionsQueue.Add(() => LogException(exception));
				return;
			}

			LogExceptionToCrashlytics(exception);
		}

		void LogToCrashlytics(string log)
		{
		}

		void LogExceptionToCrashlytics(System.Exception exception)
		{
			// Logged as a warning, which is neither Error nor Exception, so the report does not
			// loop back into OnLogErrorReport.
			Debug.LogWarningFormat("[{0}] Reported exception: {1}", GetType().Name, exception.ToString());
		}
	}
}

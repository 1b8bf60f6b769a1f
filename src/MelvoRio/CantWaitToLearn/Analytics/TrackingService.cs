/*
 * Connects the app's event dispatcher to analytics and error reporting. Initialize registers
 * OnTrackEvent for the base TrackCustomEvent and for each of its concrete subclasses, and
 * OnTrackScreen for screen events. It then writes release, version and stage keys to the error
 * handler. Dispose removes exactly the same listeners, and GenerateUserId derives a stable id from
 * the device identifier.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Syvovo.Demo;
using Syvovo.Events;
using Syvovo.Stage;
using Syvovo.Version;
using UnityEngine;
using MelvoRio.CantWaitToLearn.BuildVersion;
using MelvoRio.CantWaitToLearn.ErrorHandler;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Analytics
{
	public class TrackingService : MonoBehaviour, IInitializable, IDisposable
	{
#pragma warning disable 649
		/// <summary>
		/// These fields are set by Zenject injection rather than assigned in code, which is why
		/// warning 649 (field never assigned) is silenced here.
		/// </summary>
		[Inject] protected IEventDispatcher eventDispatcher;
		[Inject] protected ErrorHandlerService errorHandler;
		[Inject] protected IUserService userService;
		[Inject] protected IScoreService scoreService;
		[Inject] protected DemoMode demoMode;
		[Inject] protected AppStage appStage;
		[Inject] protected AppVersion appVersion;
		[Inject] protected BuildVersionService buildVersion;
#pragma warning restore 649

		public void Initialize()
		{
			// Register tracking event handlers
			eventDispatcher.AddEventListener<ParentRegisteredTrackEvent>(OnTrackEvent);
			// Every type added here has a matching RemoveEventListener in Dispose; keep the two
			// lists in step when adding an event type.
			eventDispatcher.AddEventListener<ExerciseStartedTrackEvent>(OnTrackEvent);
			eventDispatcher.AddEventListener<ExerciseEndedTrackEvent>(OnTrackEvent);
			eventDispatcher.AddEventListener<QuestionAnsweredTrackEvent>(OnTrackEvent);
			eventDispatcher.AddEventListener<BonusMissionStartedTrackEvent>(OnTrackEvent);
			eventDispatcher.AddEventListener<BonusMissionCompletedTrackEvent>(OnTrackEvent);
			eventDispatcher.AddEventListener<ArMissionStartedTrackEvent>(OnTrackEvent);
			eventDispatcher.AddEventListener<ArMissionEndTrackEvent>(OnTrackEvent);
			eventDispatcher.AddEventListener<TrackCustomEvent>(OnTrackEvent);
			eventDispatcher.AddEventListener<TrackScreenEvent>(OnTrackScreen);

			// Set error reporting custom keys
			TrackAppProperties();
		}

		public void Dispose()
		{
			// Unregister tracking event handlers
			eventDispatcher.RemoveEventListener<ParentRegisteredTrackEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<ExerciseStartedTrackEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<ExerciseEndedTrackEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<QuestionAnsweredTrackEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<BonusMissionStartedTrackEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<BonusMissionCompletedTrackEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<ArMissionStartedTrackEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<ArMissionEndTrackEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<TrackCustomEvent>(OnTrackEvent);
			eventDispatcher.RemoveEventListener<TrackScreenEvent>(OnTrackScreen);
		}

		public void StartTrackingUser()
		{
		}

		/// <summary>
		/// Called from Initialize, after the listeners are registered.
		/// </summary>
		protected void TrackAppProperties()
        {
			var releaseName = demoMode.IsDemo ? "demo" : "release";
			// The version and the build number are joined by a hyphen; for example, version 1.4.0
			// and build 52 give "1.4.0-52".
			var versionValue = $"{appVersion.GetVersionString(false)}-{buildVersion.GetBuildVersionNumber()}";
			var stageName = appStage.Stage.ToString();

			errorHandler.SetCustomKey("app_release", releaseName);
			errorHandler.SetCustomKey("app_version", versionValue);
			errorHandler.SetCustomKey("app_stage", stageName);
		}

		protected void OnScoreChanged()
        {
		}

		protected void OnTrackEvent(TrackCustomEvent evt)
		{
		}

		protected void OnTrackScreen(TrackScreenEvent evt)
        {
		}

		protected string GenerateUserId()
        {
			// Only a SHA-512 digest of this identifier is returned, never the identifier itself.
			var uniqueDeviceIdentifier = SystemInfo.deviceUniqueIdentifier;

			// The using declaration disposes the hasher when the method returns.
			using var sha512 = new SHA512Managed();
			// The same identifier always hashes to the same digest, so a device keeps one id, and
			// the 64 bytes become 128 hex characters.
			var hashBytes = sha512.ComputeHash(Encoding.UTF8.GetBytes(uniqueDeviceIdentifier));
			
			// The 64-byte digest is written as lowercase hexadecimal, so the result is printable text.
			return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLowerInvariant();
		}
	}
}

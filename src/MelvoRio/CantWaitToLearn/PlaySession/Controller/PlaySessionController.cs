using System;

using Syvovo.Events;

using Zenject;

using Cysharp.Threading.Tasks;

using MelvoRio.CantWaitToLearn.Utils;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Services;

using MelvoRio.CantWaitToLearn.PlaySession.Events;
using MelvoRio.CantWaitToLearn.PlaySession.Model;

using UnityEngine;

using Debug = UnityEngine.Debug;

namespace MelvoRio.CantWaitToLearn.PlaySession.Controller
{
    /// <summary>
    /// Owns the single current play session, ends it after 30 idle minutes, and keeps it in
    /// PlayerPrefs across pauses, focus loss and quits.
    /// </summary>
    public class PlaySessionController : MonoBehaviour, IDisposable
    {
        private static readonly bool VERBOSE_LOGGING = true;

        /// <summary>
        /// 30 * 60 * 1000 = 1,800,000 ms; idle time is compared against this every frame.
        /// </summary>
        private static readonly int SESSION_TIMEOUT_IN_MILLISECONDS = 30 * 60 * 1000; // 30 minutes

        [Inject]
        private IEventDispatcher eventDispatcher;

        [Inject]
        private IUserService userService;

        public PlaySessionModel CurrentPlaySession { get; set; }

        public bool PlaySessionInProgress
        {
            get
            {
                return (CurrentPlaySession != null);
            }
        }

        private void Update()
        {
            // Any touch or key held this frame counts as an interaction and pushes the idle
            // timeout back.
            bool hasPerformedAnyTouchGesture = (Input.touchCount > 0);
            if (hasPerformedAnyTouchGesture || Input.anyKey)
            {
                if (PlaySessionInProgress)
                {
                    BumpLastInteractionTime();
                }
            }

            if (PlaySessionInProgress)
            {
                TimeSpan timeSinceLastInteraction = CurrentPlaySession.TimeSinceLastInteraction;
                double totalMilliseconds = timeSinceLastInteraction.TotalMilliseconds;
                // Ends the session without persisting, so PlaySessionEndedEvent is dispatched
                // straight away.
                if (totalMilliseconds > SESSION_TIMEOUT_IN_MILLISECONDS)
                {
                    EndPlaySession(DateTime.Now, false);
                }
            }
        }

        public async UniTask Initialize()
        {
            AddEventListeners();

            await UniTask.CompletedTask;
        }

        public void Dispose()
        {
            RemoveEventListeners();
        }

        /// <summary>
        /// Replays a session left in PlayerPrefs by a quit, crash or pause, then clears the key
        /// whether or not the replay succeeded.
        /// </summary>
        public async UniTask DispatchPersistedEvents()
        {
            // Check and dispatch the end play session event if play session wasn't closed on previous restart.
            if (PlayerPrefsUtils.HasKey(PlayerPrefStrings.QueuedEndedPlaySession))
            {
                Log($"Found persisted end play session event! Attempting to deserialize and dispatch it.");

                try
                {
                    string playSessionString = PlayerPrefsUtils.GetString(PlayerPrefStrings.QueuedEndedPlaySession, null);
                    PlaySessionModel endPlaySessionEvent = PlaySessionModel.Deserialize(playSessionString);
                    string playerGuid = endPlaySessionEvent?.PlayerGuid.ToString();
                    if (string.IsNullOrEmpty(playerGuid))
                    {
                        LogWarning("Deserialized persisted end play session event, but no player GUID found. Ignoring...");
                    }
                    else
                    {
                        Log($"Deserialized persisted end play session event! Dispatching it next. Player GUID: {playerGuid}");
                        eventDispatcher.DispatchEvent(new PlaySessionEndedEvent { PlaySessionModel = endPlaySessionEvent });
                    }
                }
                catch (Exception e)
                {
                    LogError($"Unable to deserialize persisted end play session event. Ignoring and clearing the persisted event. Reason: {e}");
                }

                // Deleted even after a deserialize failure, so a corrupt entry is not retried on
                // every launch.
                PlayerPrefsUtils.Delete(PlayerPrefStrings.QueuedEndedPlaySession);
            }

            await UniTask.CompletedTask;
        }

        private void OnApplicationPause(bool pause)
        {
            // IMPORTANT!!!
            // If you change anything in this method, please make sure you perform full
            // iOS / Android tests by leaving app into background and returning into foreground.
            // Also, compare with actions happening in OnApplicationFocus(...). The following
            // methods need to be investigated / tested once you change something:
            // - PersistPlaySessionModel
            // - GetPersistedPlaySessionModel
            // - ClearPersistedPlaySessionModel

            LogVerbose($"On application pause, pause: {pause}");
            // Pause and focus loss both persist the suspended session, so either callback alone is
            // enough to survive the app being killed in the background.
            if (pause && PlaySessionInProgress)
            {
                CurrentPlaySession.SuspendSession(DateTime.Now);
                PersistPlaySessionModel(CurrentPlaySession);
            }
        }

        private void OnApplicationFocus(bool focus)
        {
            // IMPORTANT!!!
            // If you change anything in this method, please make sure you perform full
            // iOS / Android tests by leaving app into background and returning into foreground.
            // Also, compare with actions happening in OnApplicationPause(...). The following
            // methods need to be investigated / tested once you change something:
            // - PersistPlaySessionModel
            // - GetPersistedPlaySessionModel
            // - ClearPersistedPlaySessionModel

            LogVerbose($"On application focus, focus: {focus}");

            if (focus == false)
            {
                if (PlaySessionInProgress)
                {
                    CurrentPlaySession.SuspendSession(DateTime.Now);
                    PersistPlaySessionModel(CurrentPlaySession);
                }
            }
            else
            {
                // Without a stored session there is nothing to restore; an in-memory session is
                // left as it is.
                if (!HasPersistedPlaySessionModel())
                {
                    return;
                }

                // This returns null if deserialization fails.
                PlaySessionModel unClosedPlaySession = GetPersistedPlaySessionModel();
                bool wasSuspended = unClosedPlaySession.LastSuspend.HasValue;
                if (wasSuspended)
                {
                    // Adds the time spent in the background to the suspended total so Duration can
                    // leave it out.
                    unClosedPlaySession.TimeThatSessionWasSuspended += unClosedPlaySession.TimeSinceLastSuspend;
                }

                CurrentPlaySession = unClosedPlaySession;
                ClearPersistedPlaySessionModel();
                // A session idle past the timeout while away is closed and a fresh one is started
                // for the same programme, instead of resuming the stale one.
                if (unClosedPlaySession.TimeSinceLastInteraction.TotalMilliseconds > SESSION_TIMEOUT_IN_MILLISECONDS)
                {
                    // Read before EndPlaySession clears CurrentPlaySession.
                    string currentProgrammeId = CurrentPlaySession?.ProgrammeId;

                    EndPlaySession(DateTime.Now, false);
                    StartPlaySession(DateTime.Now, userService.Profile, currentProgrammeId);
                }
                else
                {
                    CurrentPlaySession.ResumeSession();
                }
            }
        }

        /// <summary>
        /// The first call dispatches the ended event with a default At; the second call then finds
        /// no session and only logs a warning.
        /// </summary>
        private void OnApplicationQuit()
        {
            // Force dispatching any active end play session event before quiting the application.
            HandleEndPlaySession(new EndPlaySessionEvent());

            LogVerbose("On application quit");
            EndPlaySession(DateTime.Now, true);
        }

        private void HandleStartPlaySession(StartPlaySessionEvent evt)
        {
            StartPlaySession(evt.At, evt.UserProfileData, evt.ProgrammeId);
        }

        /// <summary>
        /// This is the second and last phase of the play session. This is used to stop the currently started play session.
        /// </summary>
        /// <param name="evt"></param>
        private void HandleEndPlaySession(EndPlaySessionEvent evt)
        {
            EndPlaySession(evt.At, false);
        }

        /// <summary>
        /// Any session already running is ended and dispatched before the new one starts, so at
        /// most one is active.
        /// </summary>
        private void StartPlaySession(DateTime at, UserProfileData userProfileData, string programmeId)
        {
            if (PlaySessionInProgress)
            {
                LogWarning($"Attempted to start a new play session whilst there is already a play session in progress. Ending current play session early.");
                EndPlaySession(DateTime.Now, false);
            }

            if (userProfileData == null || userProfileData.PlayerGuid?.Value == null)
            {
                LogWarning($"Attempted to start a new play session, but PlayerGuid is null. Ignoring request...");
                return;
            }

            Log($"Starting play session for '{programmeId}' programme at '{at}'.");
            CurrentPlaySession = new PlaySessionModel
            {
                PlayerGuid = userProfileData.PlayerGuid.Value
            };
            CurrentPlaySession.StartSession(at, programmeId);

            eventDispatcher.DispatchEvent(new PlaySessionStartedEvent { PlaySessionModel = CurrentPlaySession });
        }

        /// <summary>
        /// This is the second and last phase of the play session. This is used to stop the currently started play session.
        /// </summary>
        /// <param name="persistEvent">When true, the ended play session model is persisted in PlayerPrefs; otherwise the ended event is dispatched.</param>
        private void EndPlaySession(DateTime at, bool persistEvent = true)
        {
            if (!PlaySessionInProgress)
            {
                LogWarning($"Attempted to end the current play session, but there is no active play session. Ignoring request...");
                return;
            }

            CurrentPlaySession.EndSession(at);
            
            Log($"Ending play session at '{at}', total duration was: '{CurrentPlaySession.Duration}'");

            // Kept in a local because CurrentPlaySession is set to null before the model is
            // dispatched or persisted.
            PlaySessionModel endedPlaySessionModel = CurrentPlaySession;
            CurrentPlaySession = null;

            if (persistEvent)
            {
                PersistPlaySessionModel(endedPlaySessionModel);
            }
            else
            {
                eventDispatcher.DispatchEvent(new PlaySessionEndedEvent { PlaySessionModel = endedPlaySessionModel });
            }
        }
        
        /// <summary>
        /// This method is used to persist the end play session event in PlayerPrefs, so that it can be dispatched
        /// even if app is forcefully shut down.
        /// </summary>
        /// <param name="playSession"></param>
        private void PersistPlaySessionModel(PlaySessionModel playSession)
        {
            // A null session leaves any previously stored value untouched.
            if (playSession == null)
            {
                return;
            }

            LogVerbose("Persisting end play session event.");
            LogVerbose("Serialized play session: " + playSession.Serialize());
            // Uses the same key as the queued ended session, so a suspended session and an ended
            // one overwrite each other.
            PlayerPrefsUtils.SetString(PlayerPrefStrings.QueuedEndedPlaySession, playSession.Serialize());
        }

        private bool HasPersistedPlaySessionModel()
        {
            return PlayerPrefsUtils.HasKey(PlayerPrefStrings.QueuedEndedPlaySession);
        }

        /// <summary>
        /// This gets the persisted play session model if one exists, otherwise this returns null,
        /// and if there is an invalid play session persisted that cannot be deserialized from string, this returns null.
        /// </summary>
        /// <returns>Null if no valid play session model is found.</returns>
        private PlaySessionModel GetPersistedPlaySessionModel()
        {
            if (!HasPersistedPlaySessionModel())
            {
                return null;
            }

            try
            {
                string playSessionString = PlayerPrefsUtils.GetString(PlayerPrefStrings.QueuedEndedPlaySession, null);
                return PlaySessionModel.Deserialize(playSessionString);
            }
            catch (Exception e)
            {
                LogError($"GetPersistedPlaySessionModel - Unable to get and deserialize persisted play session model. Reason: {e}");
                return null;
            }
        }

        private void ClearPersistedPlaySessionModel()
        {
            PlayerPrefsUtils.Delete(PlayerPrefStrings.QueuedEndedPlaySession);
        }

        private void AddEventListeners()
        {
            eventDispatcher.AddEventListener<StartPlaySessionEvent>(HandleStartPlaySession);
            eventDispatcher.AddEventListener<EndPlaySessionEvent>(HandleEndPlaySession);
        }

        private void RemoveEventListeners()
        {
            eventDispatcher.RemoveEventListener<StartPlaySessionEvent>(HandleStartPlaySession);
            eventDispatcher.RemoveEventListener<EndPlaySessionEvent>(HandleEndPlaySession);
        }

        private void BumpLastInteractionTime()
        {
            if (!PlaySessionInProgress)
            {
                return;
            }

            CurrentPlaySession.LastInteraction = DateTime.Now;
        }

        private void LogPlayTime()
        {
            if (!PlaySessionInProgress)
            {
                return;
            }

            Log($"Duration: {CurrentPlaySession.Duration} | State: {CurrentPlaySession.State} | Time since last interaction: {CurrentPlaySession.TimeSinceLastInteraction}");
        }

        private void LogVerbose(string message)
        {
            if (!VERBOSE_LOGGING)
            {
                return;
            }

            Debug.Log($"[PlaySessionController] {message}");
        }

        private void Log(string message)
        {
            Debug.Log($"[PlaySessionController] {message}");
        }

        private void LogWarning(string message)
        {
            Debug.LogWarning($"[PlaySessionController] {message}");
        }

        private void LogError(string message)
        {
            Debug.LogError($"[PlaySessionController] {message}");
        }
    }
}

/*
 * Keeps per-user statistics current by listening for dispatcher events between Initialize and
 * Dispose. When a play session ends, its duration is added to the stored total playtime for that
 * session's programme. The progress is then flagged for remote save and saved, and a
 * playtime-changed event carries the old and new totals. When a user's grade changes, the grade
 * number is turned into a grade id and a learner-started-grade event is dispatched.
 */
namespace MelvoRio.CantWaitToLearn.User.Controllers
{
    using System;
    using Cysharp.Threading.Tasks;
    using Events;
    using ExperienceApi.Events;
    using Grades;
    using PlaySession.Events;
    using Programme.Model;
    using Providers;
    using Syvovo.Events;
    using UnityEngine;
    using Zenject;

    /// <summary>
    /// Tracks statistics for the active user.
    /// </summary>
    public class UserStatisticsController : IInitializable, IDisposable
    {
        [Inject]
        private IEventDispatcher eventDispatcher;
        [Inject]
        private IUserDataProvider userDataProvider;
        [Inject]
        private ProgrammeLibrary programmeLibrary;
        [Inject] 
        private ProgressProvider progressProvider;

        public void Initialize()
        {
            this.eventDispatcher.AddEventListener<PlaySessionEndedEvent>(this.HandlePlaySessionEndedEvent);
            this.eventDispatcher.AddEventListener<UserGradeChangedEvent>(this.HandleUserGradeChangedEvent);
        }

        public void Dispose()
        {
            // Must mirror Initialize, removing the same two handlers that were added there.
            this.eventDispatcher.RemoveEventListener<PlaySessionEndedEvent>(this.HandlePlaySessionEndedEvent);
            this.eventDispatcher.RemoveEventListener<UserGradeChangedEvent>(this.HandleUserGradeChangedEvent);
        }

        /// <summary>
        /// Because this handler is async void, the dispatcher does not wait for the load and save
        /// below to finish.
        /// </summary>
        private async void HandlePlaySessionEndedEvent(PlaySessionEndedEvent evt)
        {
            Guid userGuid = evt.PlaySessionModel.PlayerGuid;
            string programmeId = evt.PlaySessionModel.ProgrammeId;
            // Sessions without a programme id are logged and ignored, because playtime is stored
            // per programme.
            if (string.IsNullOrEmpty(programmeId))
            {
                Debug.LogWarning(
                    "[UserStatisticsController] Unable to track play sessions ended as no programme was specified.");
                return;
            }
            Programme programme = this.programmeLibrary.GetProgrammeById(programmeId);

            var userProfile = this.userDataProvider.GetUserProfileByPlayerGuid(userGuid);
            var userProgress = await this.progressProvider.GetUserProgressForProgramme(programme.Id,userGuid);

            // Nothing is recorded if either the profile or this player's progress for the
            // programme is missing.
            if (userProfile == null || userProgress == null)
            {
                return;
            }
            
            // The old total is captured before adding, e.g. 1:00:00 plus a 0:15:00 session reports
            // old 1:00:00 and new 1:15:00 in the event.
            TimeSpan oldPlaytime = userProgress.TotalPlaytime.Value;
            userProgress.TotalPlaytime.Value += evt.PlaySessionModel.Duration;
            userProgress.FlaggedForRemoteSave = true;
            await progressProvider.SetUserProgressForProgramme(programme.Id, userGuid, userProgress, true);
            
            Debug.Log(
                $"[UserStatisticsController] Playtime on the '{programmeId}' programme for username '{userProfile.PlayerName}' changed from {oldPlaytime} to {userProgress.TotalPlaytime.Value}");

            this.eventDispatcher.DispatchEvent(new UserTotalPlaytimeChangedEvent
            {
                PlayerGuid = userGuid,
                OldPlaytime = oldPlaytime,
                NewPlaytime = userProgress.TotalPlaytime.Value
            });
        }

        private void HandleUserGradeChangedEvent(UserGradeChangedEvent evt)
        {
            var gradeId = Grade.IdFromNumber(evt.GradeNumber);
            // Fire-and-forget; the returned task is already complete once the event has been
            // dispatched.
            this.TrackGradeStarted(evt.PlayerGuid,evt.Programme,gradeId).Forget();
        }

        private UniTask TrackGradeStarted(Guid userGuid, Programme programme, string gradeId)
        {
            eventDispatcher.DispatchEvent(new LearnerStartedGradeEvent()
            {
                PlayerGuid = userGuid,
                Programme  = programme,
                GradeId    = gradeId
            });
            
            return UniTask.CompletedTask;
        }
    }
}

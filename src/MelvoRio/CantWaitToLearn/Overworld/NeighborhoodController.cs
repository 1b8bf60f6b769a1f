/*
 * Runs a single neighborhood: it builds its layout from a config, plays the enter, leave and
 * post-exercise transitions, and handles POI taps. Input is gated through the shared
 * IsInputUnlocked flag in OverworldNavigationState. Each transition clears the flag first and sets
 * it again at a later step of its promise chain, while a subscription mirrors the flag onto the
 * camera's movement lock. OpenNeighborhood has to run before any tap or post-exercise call, since
 * both read the stored config.
 */
using RSG;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using UniRx;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Model;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Events;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class NeighborhoodController : MonoBehaviour
    {
        [Inject] protected NeighborhoodView neighborhoodView;
        [Inject] protected NeighborhoodLayoutFactory neighborhoodFactory;
        [Inject] protected OverworldNavigationState navigationState;
        [Inject] protected IEventDispatcher eventDispatcher;
        [Inject] protected IScoreService scoreService;
        [Inject] protected AudioController audioController;
        [Inject] protected ExerciseConfigProvider configProvider;
        [Inject] private IPromiseTimer promiseTimer;

        protected NeighborhoodConfig neighborhoodConfig;

        protected bool IsInputUnlocked 
        {
            get => navigationState.IsInputUnlocked.Value;
            set => navigationState.IsInputUnlocked.Value = value;
        }

        protected void Start()
        {
            // A ReactiveProperty replays its current value on subscribe, so the camera lock
            // matches the flag immediately and then follows every change until this component is
            // destroyed.
            navigationState.IsInputUnlocked.AsObservable()
                .TakeUntilDestroy(this)
                .Subscribe(isUnlocked =>
                {
                    if (isUnlocked)
                        neighborhoodView.NeigborhoodCamera.UnlockUserMovement();
                    else
                        neighborhoodView.NeigborhoodCamera.LockUserMovement();
                });

            // The Where filter drops taps that arrive while input is locked, before the click
            // sound plays.
            neighborhoodView.OnPoiTap
                .Where(_ => IsInputUnlocked)
                .TakeUntilDestroy(this)
                .Subscribe(poiView =>
                {
                    audioController.PlayOneShot(AudioIds.Click);
                    OnLaunchExerciseInPoi(poiView);
                });
        }

        public void OpenNeighborhood(NeighborhoodConfig config, string startPoiId)
        {
            neighborhoodConfig = config;
            
            NeighborhoodLayoutView map = neighborhoodFactory.Create(neighborhoodConfig);
            // If GetPoi returns null, the ?. below passes a null focus transform to the view
            // instead of throwing.
            PoiView firstPoi = map.GetPoi(startPoiId);

            neighborhoodView.OpenNeighborhood(map, firstPoi?.ExerciseSituationTransform);
            audioController.PlayBackgroundMusic(config.ambientAudioId, true);
        }

        public void CloseNeighborhood()
        {
            neighborhoodView.CloseNeighborhood();
        }

        /// <summary>
        /// Locks input, plays the entry animation and then the onboarding step, and unlocks only
        /// after both resolve. A rejection anywhere skips the last Then and leaves input locked.
        /// </summary>
        public IPromise PlayEnterNeighborhood()
        {
            IsInputUnlocked = false;
            return neighborhoodView.PlayEnterNeighborhood()
                .Then(() =>
                {
                    return PlayNeighbourhoodOnboardingCutscene();
                })
                .Then(() =>
                {
                    IsInputUnlocked = true;
                });
        }

        public IPromise PlayLeaveNeighborhood(float delay = 0f)
        {
            IsInputUnlocked = false;
            // Input stays locked through the delay, measured in seconds by the promise timer, as
            // well as through the animation.
            return promiseTimer.WaitFor(delay)
                .Then(() =>
                {
                    return neighborhoodView.PlayLeaveNeighborhood();
                }).Then(() =>
                {
                    IsInputUnlocked = true;
                }); ;
        }

        #region Exercise in POIS
        protected void OnLaunchExerciseInPoi(PoiView poiView)
        {
            // Finds the exercise assigned to the tapped POI and refuses a locked one with a log
            // message.
            string assignedExerciseId = neighborhoodConfig.GetExerciseLocationForPoi(poiView.Id).AssignedExerciseId;
            if (!scoreService.IsExerciseUnlocked(assignedExerciseId))
            {
                Debug.Log("[" + GetType().Name + "] Exercise " + assignedExerciseId + " will not be launched because it is locked.");
                return;
            }
        }

        /// <summary>
        /// An exercise counts as newly completed only if newlyCompletedExercises, which may be
        /// null, contains the id assigned to this POI. In that case the view is prepared and the
        /// clear sound plays at once. After that, the leave animation runs, then the star-score
        /// animation when newly completed, then input is unlocked and the end-of-exercise cutscene
        /// promise is returned.
        /// </summary>
        public IPromise PlayLeaveExerciseFromPoi(string poiId, List<string> newlyCompletedExercises, bool missionWasInterrupted)
        {
            ExerciseLocationConfig exerciseLocation = neighborhoodConfig.GetExerciseLocationForPoi(poiId);
            BaseExerciseConfig config = configProvider.GetExerciseConfig(exerciseLocation.AssignedExerciseId);
            
            bool isNewlyCompleted = newlyCompletedExercises != null && newlyCompletedExercises.Contains(exerciseLocation.AssignedExerciseId);

            if (isNewlyCompleted)
            {
                neighborhoodView.PrepareNewlyCompleted(poiId);
                audioController.PlaySfx(AudioIds.ExerciseClear, false);
            }

            IsInputUnlocked = false;
            return neighborhoodView
                .PlayLeaveExerciseFromPoi(poiId)
                .Then(() =>
                {
                    return isNewlyCompleted 
                        ? PlayNewlyCompleted(exerciseLocation, config.ExerciseType, isNewlyCompleted)
                        : Promise.Resolved();
                })
                .Then(() =>
                {
                    // Input opens before the cutscene starts, so the returned promise can still be
                    // pending while input is unlocked.
                    IsInputUnlocked = true;
                    return PlayEndOfExerciseCutscene(exerciseLocation, config.ExerciseType, isNewlyCompleted, missionWasInterrupted);
                });
        }

        private IPromise PlayEndOfExerciseCutscene(ExerciseLocationConfig exerciseLocation, ExerciseType exerciseType, bool isNewlyCompleted, bool missionWasInterrupted)
        {
            // A cutscene plays only when the location defines a finished cutscene and the exercise
            // is newly completed.
            if (exerciseLocation.FinishedCutscene != null & isNewlyCompleted)
            {
                Promise cutScenePromise = new Promise();
                // Both callbacks resolve the same promise, so the chain continues whichever one
                // the cutscene handler invokes.
                eventDispatcher.DispatchEvent(new CutsceneEvent(exerciseLocation.FinishedCutscene.CutsceneId, () => cutScenePromise.Resolve(), () => cutScenePromise.Resolve()));
                return cutScenePromise;
            }
            return Promise.Resolved();
        }

        private IPromise PlayNeighbourhoodOnboardingCutscene()
        {
            // This resolves at once, so PlayEnterNeighborhood unlocks input right after the entry
            // animation.
            return Promise.Resolved();
        }

        private IPromise PlayNewlyCompleted(ExerciseLocationConfig exerciseLocation, ExerciseType exerciseType, bool isNewlyCompleted)
        {
            // The stored star count is handed to the view's completion animation, whose promise is
            // returned as is.
            int score = scoreService.GetStarsWonInExercise(exerciseLocation.AssignedExerciseId);
            IPromise newlyCompletedPromise = neighborhoodView.PlayNewlyCompleted(exerciseLocation.AssignedPoiId, score);
            return newlyCompletedPromise;
        }
        #endregion
    }
}

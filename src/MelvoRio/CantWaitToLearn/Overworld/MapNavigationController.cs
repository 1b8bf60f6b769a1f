/*
 * Switches the screen between the overworld map and a single neighborhood view. Start loads the
 * config, hides the fade loader at once and initializes the map, then opens the overworld or, when
 * launch arguments name a neighborhood, that neighborhood. Only after that start promise resolves
 * does it watch navigationState.CurrentNeighborhood, turning a non-null value into
 * EnterNeighborhood and a change to null into LeaveNeighborhood. Each transition dispatches a
 * TrackScreenEvent, plays the outgoing animation, swaps the view state and open view, then plays
 * the incoming animation.
 */
using RSG;
using UniRx;
using UnityEngine;
using Syvovo.Events;
using Syvovo.ScreenTransition;
using System.Linq;
using MelvoRio.CantWaitToLearn.Analytics;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Score;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Overworld
{
	public class MapNavigationController : MonoBehaviour
	{
        [Inject] protected OverworldConfigProvider configProvider;
        [Inject] protected NeighborhoodController neighborhoodController;
        [Inject] protected OverworldMapController overworldController;
        [Inject] protected OverworldNavigationState navigationState;
        [Inject(Id = App.LoaderInstances.GlobalLoader)] protected FadeLoaderView fadeLoaderView;
        [Inject] protected IScoreService scoreService;
        [Inject] protected IPromiseTimer promiseTimer;
        [Inject] protected IEventDispatcher eventDispatcher;
        [Inject] protected AudioController audioController;

        [InjectOptional] protected OverworldLaunchArgs launchArgs;

        /// <summary>
        /// Set in Start before Initialize runs; the start and transition methods all read it, so
        /// none of them can run earlier.
        /// </summary>
        protected OverworldConfig config;
	
        protected void Start()
        {
			config = configProvider.GetConfig();
			fadeLoaderView.Hide(true);
			overworldController.Initialize();
			Initialize();
		}
		
        protected void Initialize()
        {
            // launchArgs is optional, so a missing launch argument, or one without a
            // NeighborhoodId, falls back to the overworld.
            IPromise initialize = (launchArgs?.NeighborhoodId != null) ? StartWithNeighborhood() : StartWithOverworld();
            initialize.Then(() =>
            {
                Subscribe();
            }).Done();
        }

        protected void Subscribe()
        {
            // Pairwise yields (previous, current) pairs, so the handler knows which neighborhood
            // to animate away from; a switch straight from one id to another runs only
            // EnterNeighborhood for the new id.
            navigationState.CurrentNeighborhood.Pairwise()
                .Subscribe(id =>
                {
                    if (id.Current != null)
                    {
                        EnterNeighborhood(id.Current).Done();
                    }
                    else
                    {
                        LeaveNeighborhood(id.Previous).Done();
                    }

                })
                .AddTo(this);
        }

		public IPromise StartWithOverworld()
        {
            eventDispatcher.DispatchEvent(new TrackScreenEvent("Overworld"));
            
            // Focus choice: the first new neighborhood; else the last unlocked, uncompleted one;
            // else the last unlocked one; else null. Example: with A and B unlocked, A completed
            // and none new, B is chosen.
            var latestNeighborhood = config.Neighborhoods.FirstOrDefault(n => scoreService.IsNewNeighborhood(n.NeighborhoodId))
                ?? config.Neighborhoods.LastOrDefault(n => scoreService.IsNeighborhoodUnlocked(n.NeighborhoodId) && !scoreService.IsNeighborhoodCompleted(n.NeighborhoodId)) 
                ?? config.Neighborhoods.LastOrDefault(n => scoreService.IsNeighborhoodUnlocked(n.NeighborhoodId));
            overworldController.Show(latestNeighborhood?.NeighborhoodId);
            navigationState.CurrentViewState.Value = OverworldNavigationState.ViewState.Overworld;
            return Promise.Resolved();
        }

        public IPromise StartWithNeighborhood()
        {
            eventDispatcher.DispatchEvent(new TrackScreenEvent("Neighborhood"));
            
            Debug.Log($"[{GetType().Name}] Newly unlocked neighborhoods: {string.Join(", ", launchArgs.NewlyUnlockedNeighborhoods)}");
            Debug.Log($"[{GetType().Name}] Newly unlocked exercises: {string.Join(", ", launchArgs.NewlyUnlockedExercises)}");
            Debug.Log($"[{GetType().Name}] Newly completed exercises: {string.Join(", ", launchArgs.NewlyCompletedExercises)}");
            
            var showingNeighborhoodId = launchArgs.NeighborhoodId;
            var showingPoiId = launchArgs.PoiId;
            var neighborhoodConfig = config.GetNeighborhoodConfig(showingNeighborhoodId);
            
            neighborhoodController.OpenNeighborhood(neighborhoodConfig, showingPoiId);
            navigationState.CurrentNeighborhood.Value = showingNeighborhoodId;
            navigationState.CurrentViewState.Value = OverworldNavigationState.ViewState.Neighborhood;

            // Plays the return from the POI the player left, using the exercises just completed
            // and whether the mission was interrupted.
            var result = neighborhoodController.PlayLeaveExerciseFromPoi(
                showingPoiId, launchArgs.NewlyCompletedExercises, launchArgs.MissionWasInterrupted);

            // When the session unlocked neighborhoods, the player is sent back to the overworld
            // after the return animation; this runs before Subscribe is attached, so
            // LeaveNeighborhood is called here directly rather than through the subscription.
            if (launchArgs.NewlyUnlockedNeighborhoods?.Count > 0)
            {
                result = result.Then(() =>
                {
                    var tempNeighborhoodId = navigationState.CurrentNeighborhood.Value;
                    navigationState.CurrentNeighborhood.Value = null; // Force navState change to take us back to Overworld
                    return LeaveNeighborhood(tempNeighborhoodId);
                });
            }

            return result;
        }

        public IPromise EnterNeighborhood(string neighborhoodId)
        {
            eventDispatcher.DispatchEvent(new TrackScreenEvent("Neighborhood"));
            
            var neighborhoodConfig = config.GetNeighborhoodConfig(neighborhoodId);
            // The start POI is that of the first exercise location, or null when the neighborhood
            // has none.
            var startPoiId = neighborhoodConfig.ExerciseLocations.FirstOrDefault()?.AssignedPoiId;
            audioController.PlayOneShot(AudioIds.TransitionToNeighborhood);

            // The view state changes and the neighborhood opens only after the overworld's enter
            // animation finishes; the returned promise resolves after the neighborhood's own enter
            // animation.
            return overworldController.PlayEnterNeighborhood(neighborhoodId)
                .Then(() =>
                {
                    navigationState.CurrentViewState.Value = OverworldNavigationState.ViewState.Neighborhood;
                    neighborhoodController.OpenNeighborhood(neighborhoodConfig, startPoiId);
                    overworldController.Hide();
                    return neighborhoodController.PlayEnterNeighborhood();
                });
        }
        
        public IPromise LeaveNeighborhood(string previousNeighborhoodId, float delay = 0)
        {
            eventDispatcher.DispatchEvent(new TrackScreenEvent("Overworld"));
            audioController.PlayOneShot(AudioIds.TransitionFromNeighborhood);

            // delay goes to the neighborhood's leave animation; the overworld is then shown with
            // no focused neighborhood before its leave animation plays for previousNeighborhoodId.
            return neighborhoodController.PlayLeaveNeighborhood(delay)
                .Then(() =>
                {
                    navigationState.CurrentViewState.Value = OverworldNavigationState.ViewState.Overworld;
                    neighborhoodController.CloseNeighborhood();
                    overworldController.Show(null);
                    return overworldController.PlayLeaveNeighborhood(previousNeighborhoodId);
                });
        }
    }
}

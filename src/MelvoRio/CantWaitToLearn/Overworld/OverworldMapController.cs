/*
 * Links the overworld map view to the shared navigation state. Selecting an unlocked neighborhood
 * writes its id to CurrentNeighborhood, and a locked one shows a notification instead. The other
 * methods pass show, hide and enter or leave animations straight to the view and return its
 * promises.
 */
using RSG;
using Syvovo.Events;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.HUD;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;


namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class OverworldMapController : MonoBehaviour
    {
        [Inject] protected OverworldMapView overworldView;
        [Inject] protected OverworldNavigationState navigationState;
        [Inject] protected IEventDispatcher eventDispatcher;
        [Inject] protected AudioController audioController;
        [Inject] protected IUserService userService;
        [Inject] protected IScoreService scoreService;
        [Inject] protected HUDController hudController;

        private void Start()
        {
            (overworldView.OnNeigborhoodSelected).Subscribe(
                    id =>
                    {
                        audioController.PlayOneShot(AudioIds.Click);
                        if (scoreService.IsNeighborhoodUnlocked(id))
                        {
                            // Writing the same id again emits nothing, since a ReactiveProperty
                            // notifies only when the value changes.
                            navigationState.CurrentNeighborhood.Value = id;
                        }
                        else
                        {
                            hudController.ShowNotification("notification-title-area-not-available", "notification-message-area-not-available");
                        }
                    })
                .AddTo(this);
        }

        private void CheckForOnboardingCutscene()
        {
        }

        public void Initialize()
        {
            overworldView.Initialize();
            CheckForOnboardingCutscene();
        }

        /// <summary>
        /// A null targetNeighborhood is passed to the view unchanged.
        /// </summary>
        public void Show(string targetNeighborhood = null)
        {
            overworldView.Show(targetNeighborhood);
        }

        public void Hide()
        {
            overworldView.Hide();
        }

        public IPromise PlayEnterNeighborhood(string neighborhoodId)
        {
            return overworldView.PlayEnterNeighborhood(neighborhoodId);
        }

        public IPromise PlayLeaveNeighborhood(string neighborhoodId)
        {
            IPromise completedPromise = overworldView.PlayLeaveNeighborhood(neighborhoodId);
            return completedPromise;
        }
    }
}

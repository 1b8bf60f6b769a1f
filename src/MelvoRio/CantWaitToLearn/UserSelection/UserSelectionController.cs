/*
 * Drives the user-selection scene. On start it wires the back button and the view's account
 * events, loads every stored profile and hands them to the view, then hides the global loader.
 * Choosing an existing account logs in as that user and loads the Programme scene. A new account
 * goes to Onboarding, and back goes to ChooseContext, each behind the global loader's show
 * animation.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Syvovo.ScreenTransition;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.UserSelection
{
    public class UserSelectionController : MonoBehaviour
    {
        [Inject] private IUserDataProvider userDataProvider;
        [Inject] private IUserSelectionView userSelectionView;
        [Inject(Id = LoaderInstances.GlobalLoader)]protected FadeLoaderView globalLoaderView;
        [Inject] protected ZenjectSceneLoader sceneLoader;
        [Inject] private IUserService userService;

        private async UniTaskVoid Start()
        {
            // The back-button subscription is tied to this component with AddTo, so it is disposed
            // when the component is destroyed, unlike the view events, which OnDestroy unhooks.
            Subscribe();
            userSelectionView.OnAccount += OnAccountSelected;
            userSelectionView.OnNewAccount += OnNewAccountSelected;
            // Profile loading starts on the next frame.
            await UniTask.DelayFrame(1);
            
            Dictionary<Guid, UserProfileData> profiles = await userDataProvider.GetAllProfiles();

            userSelectionView.Initialize(profiles); 
            // The loader is hidden only after the view has built its cards, so they are ready when
            // the scene is revealed.
            await globalLoaderView.HideAsync();
        }

        private void Subscribe()
        {
            userSelectionView.BackButton.OnClickAsObservable().Subscribe(y =>
            {
                // The feedback animation and the scene change are both started without awaiting,
                // so the transition does not wait for the feedback.
                userSelectionView.BackButton.GetComponent<ButtonPosNegFeedback>().PositiveFeedback().Forget();
                GoBack().Forget();
            }).AddTo(this);
        }

        private void OnDestroy()
        {
            userSelectionView.OnAccount -= OnAccountSelected;
            userSelectionView.OnNewAccount -= OnNewAccountSelected;   
        }

        private void OnAccountSelected(Guid id)
        {
            OnAccountSelectedAsync(id).Forget();
        }

        /// <summary>
        /// Login finishes before the loader is shown, so the Programme scene loads with the chosen
        /// user already active.
        /// </summary>
        private async UniTask OnAccountSelectedAsync(Guid id)
        {
            await userService.LogInAs(id);
            await globalLoaderView.ShowAsync();
            await sceneLoader.LoadSceneAsync("Programme");
        }

        private void OnNewAccountSelected()
        {
            OnNewAccountSelectedAsync().Forget();
        }

        private async UniTask OnNewAccountSelectedAsync()
        {
            await globalLoaderView.ShowAsync();
            await sceneLoader.LoadSceneAsync("Onboarding");
        }

        public async UniTask GoBack()
        {
            await globalLoaderView.ShowAsync();
            await sceneLoader.LoadSceneAsync("ChooseContext");
        }
    }
}

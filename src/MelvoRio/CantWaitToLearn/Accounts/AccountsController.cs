/*
 * Drives the account-selection screen. It loads all user profiles, hands them to the view, and
 * handles the view's two events. Both handlers first fade in the global loader; the new-account
 * handler then opens onboarding, and the account handler logs that user in and loads the math game
 * world. Profiles are fetched before the handlers are attached, and LateDispose removes the same
 * handlers.
 */
using System;
using System.Linq;
using Syvovo.ScreenTransition;
using UnityEngine;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.ErrorHandler;
using MelvoRio.CantWaitToLearn.PlaySession.Controller;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Accounts
{
    public class AccountsController : IInitializable, IAccountsController, ILateDisposable
    {
        [Inject] private IUserDataProvider userDataProvider;
        [Inject] private IAccountsView accountsView;
		[Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
		[Inject] protected ZenjectSceneLoader sceneLoader;
		[Inject] private IUserService userService;
		[Inject] private AudioController audioController;
		[Inject] private PlaySessionController playSessionController;


		/// <summary>
		/// This is async void, so Zenject does not await it; the loader stays visible until the
		/// profiles have loaded and the persisted events have been dispatched.
		/// </summary>
		public async void Initialize()
        {
            var profiles = await userDataProvider.GetAllProfiles();
            accountsView.OnAccount += OnAccountSelected;
            accountsView.OnNewAccount += OnNewAccountPressed;

			// Setup account page with profiles.
			accountsView.Initialize(profiles);

			// Dispatch any events which have happened from old sessions. (Crashes, etc.)
			await playSessionController.DispatchPersistedEvents();

			// Hide loader.
			globalLoaderView.Hide(false);
        }

        private void OnNewAccountPressed()
        {
			// Play sound.
			audioController?.PlayOneShot(AudioIds.Click);

			// Fade out and load onboarding.
			globalLoaderView.ShowWithDelay().Then(() =>
			{
				// Additive keeps the accounts scene loaded alongside onboarding.
				sceneLoader.LoadSceneAsync("Onboarding", LoadSceneMode.Additive);
			});
        }
        
        private void OnAccountSelected(Guid id)
        {
			// Play sound.
			audioController?.PlayOneShot(AudioIds.Click);

			// Fade out loader and log in user.
			globalLoaderView.ShowWithDelay().Then(() =>
			{
				// Login happens inside the Then callback, after the loader is shown and before the
				// scene load starts.
				userService.LogInAs(id);
				// Single replaces every loaded scene, including this one.
				sceneLoader.LoadSceneAsync("GameworldMath", LoadSceneMode.Single);
			});
		}
        
        public void LateDispose()
        {
            accountsView.OnAccount -= this.OnAccountSelected;
            accountsView.OnNewAccount -= this.OnNewAccountPressed;
        }
    }
}

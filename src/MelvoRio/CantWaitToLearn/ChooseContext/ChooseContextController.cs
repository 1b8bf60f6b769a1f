/*
 * Lets the player pick classroom or on-device play. The school flow would first ask for the
 * caregiver lock, but that gate's check returns false, so the lock is never requested. It then
 * sets classroom mode, stores ClassroomMode 1 in PlayerPrefs, shows the global loader and loads
 * ClassroomLogin. The normal flow sets on-device mode, stores ClassroomMode 0, shows the loader
 * and loads Accounts if setup is complete, otherwise ContextInformation. Start hides the global
 * loader when this screen appears.
 */
using Cysharp.Threading.Tasks;
using Syvovo.ScreenTransition;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Utils;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ChooseContext
{
	public class ChooseContextController : MonoBehaviour
	{
		[Inject] protected IUserService userService;
		
		[Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
		[Inject] protected ZenjectSceneLoader sceneLoader;
		[Inject] protected GameContextController gameContextController;
		
		[Inject] protected IUserDataProvider userDataProvider;
		[Inject] private ClassDataProvider classDataProvider;
		[Inject] private CaregiverLockController caregiverLockController;
		[Inject] private FeatureFlags featureFlags;
		
		private void Start()
		{
			globalLoaderView.HideAsync().Forget();
		}

		private bool ShouldShowCaregiverLockBeforeGoogleLogin()
		{
			return false;
		}

		public async UniTask StartSchoolFlow()
		{
			if (ShouldShowCaregiverLockBeforeGoogleLogin())
			{
				var result = await caregiverLockController.RequestLockAndWaitForResult();
				// Any result other than Correct stops the flow before the mode or scene changes.
				if (result != CaregiverLockController.LockResult.Correct)
				{
					return;
				}
			}
			
			// Also starts the user data provider switch without awaiting it, so the scene load may
			// begin before that switch finishes.
			gameContextController.SetGameContextMode(GameContextMode.Classroom);
			var sceneToPresent = "ClassroomLogin";
			Debug.Log($"[{GetType().Name}] Loading scene {sceneToPresent}...");
			
			PlayerPrefs.SetInt("ClassroomMode", 1);
			// Awaited so the loader is fully shown before the scene is replaced.
			await globalLoaderView.ShowAsync();
			await sceneLoader.LoadSceneAsync(sceneToPresent);
		}
		
		public async UniTask StartNormalFlow()
		{
			gameContextController.SetGameContextMode(GameContextMode.OnDevice);
			PlayerPrefs.SetInt("ClassroomMode", 0);
			await globalLoaderView.ShowAsync();

			// With no stored flag the default false applies, so a fresh install goes to
			// ContextInformation.
			if (PlayerPrefsUtils.GetBool(PlayerPrefBools.HasCompletedSetup, false))
			{
				await sceneLoader.LoadSceneAsync("Accounts");
			}
			else
			{
				await sceneLoader.LoadSceneAsync("ContextInformation");
			}
		}
	}
}

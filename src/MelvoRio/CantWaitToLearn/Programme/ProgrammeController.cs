/*
 * Drives the programme-selection screen. With a single available programme it launches that
 * programme at once; otherwise it hides the global loader, builds one button per programme and
 * routes taps to launch, update or back handling. A launch switches the active programme, may
 * first run a demo exercise, asks the user to confirm the change, sends users not yet onboarded to
 * the Onboarding scene, and otherwise loads the programme's gameworld scene. backAction is the
 * shared state: when set, it replaces the default back navigation and also runs after the
 * gameworld loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;
using Cysharp.Threading.Tasks;
using Syvovo.ScreenTransition;
using MelvoRio.CantWaitToLearn.App;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Programme
{
	public class ProgrammeController : UnityEngine.MonoBehaviour
	{
		[Inject]
		private ProgrammeView view = null;

		[Inject(Id = LoaderInstances.GlobalLoader)]
		protected FadeLoaderView globalLoaderView = null;

		[Inject]
		private Model.ProgrammeLibrary programmeLibrary = null;

		[Inject]
		private User.Services.IUserService userService = null;

		[Inject]
		protected ZenjectSceneLoader sceneLoader = null;

		[Inject]
		private readonly RemoteContent.IRemoteContentService remoteContentService = null;

		[Inject]
		private readonly Controller.RequestProgrammeChangeCommand.Factory requestProgrammeChangeCommandFactory = null;

		[Inject]
		private readonly User.Providers.ProgressProvider progressProvider = null;

		[Inject]
		private DownloadableContent.LaunchDownloadableContentCommand.Factory launchDownloadContentFactory = null;

		[Inject]
		private BuildPipeline.FeatureFlags featureFlags = null;

		[Inject]
		private readonly Grades.IGradeDataProvider gradeDataProvider = null;

		[Inject]
		private readonly Exercise.ExerciseLaunchCommand.Factory exerciseLaunchCommandFactory = null;

		[Inject]
		private readonly Controller.ChangeProgrammeCommand.Factory changeProgrammeCommandFactory = null;

		[Inject]
		private readonly ChooseContext.Controller.GameContextController gameContextController = null;

		/// <summary>
		/// When null, going back loads userService.PreviousSceneName; when set, it is called with
		/// null from the back path and with the loaded gameworld's container after a launch.
		/// </summary>
		private Action<DiContainer> backAction = null;

		private async UniTaskVoid Start()
		{
			if (!programmeLibrary.HasMultipleProgrammesAvailable)
			{
				await LaunchProgramme(programmeLibrary.Programmes.First());
				return;
			}

			await globalLoaderView.HideAsync();

			// Holds one false per programme, matched by index to the programmes passed to
			// CreateButtons.
			var programmeHasUpdate = new List<bool>();
			var programmeCount = programmeLibrary.Programmes.Count;

			for (int i = 0; i < programmeCount; i++)
			{
				remoteContentService.GetProgrammeContentStatus(programmeLibrary.Programmes[i]);
				programmeHasUpdate.Add(false);
			}

			view.CreateButtons(programmeLibrary.Programmes,programmeHasUpdate);

            // Must come after CreateButtons, because Subscribe iterates the buttons that call
            // creates.
            Subscribe();
		}

		/// <summary>
		/// Besides storing the action, this makes the back button visible.
		/// </summary>
		public void AssignBackAction(Action<DiContainer> action)
		{
			backAction = action;
			view.BackButton.gameObject.SetActive(true);
		}

		private void Subscribe()
		{
			foreach (var button in view.ProgrammeButtons)
			{
				// AddTo ties each subscription to this component, so taps stop being handled once
				// it is destroyed.
				button.TappedButton.Subscribe(x => LaunchProgramme(button.Programme).Forget()).AddTo(this);
				button.TappedUpdateButton.Subscribe(_ => UpdateProgramme(button.Programme).Forget()).AddTo(this);
			}

			// Back button

			view.BackButton.OnClickAsObservable().Subscribe(_ => HandleBackButtonPressed().Forget()).AddTo(this);
		}

		private async UniTask HandleBackButtonPressed() 
		{
			// The loader is shown before any scene change so the transition is covered.
			await globalLoaderView.ShowWithDelayAsync(0.1f);

			if (backAction != null) 
			{
				backAction(null);
			} 
			else 
			{
				// If the previous scene was acounts go back to accounts
				if (userService.PreviousSceneName == "Accounts") 
				{
					await userService.LogOut();
				}

				await sceneLoader.LoadSceneAsync(userService.PreviousSceneName);
			}
		}

		private async UniTask UpdateProgramme(Model.Programme programme) 
		{
			// The update may only be cancelled when there is a back action to fall back on.
			var canCancel = backAction != null;
			var result = await launchDownloadContentFactory.Create().ExecuteUpdate(canCancel, new List<Model.Programme>() { programme });
			// If the update did not finish, the back action runs instead of the launch below.
			if (canCancel && result.State != DownloadableContent.DownloadContentResult.ResultState.DownloadFinished) 
			{
				backAction(null);
				return;
			}

			await LaunchProgramme(programme);
		}

		private async UniTask LaunchProgramme(Model.Programme programme) 
		{		
			DiContainer containerGameworld = null;
			remoteContentService.LoadProgrammeContent(programme);
			await changeProgrammeCommandFactory.Create(programme.Id).Execute();

			var progressProvider = await this.progressProvider.GetProgressForProgramme(programme);
			var userProgress = await progressProvider.GetProgressForUser(userService.Profile.PlayerGuid.Value);

			var gradeId = await progressProvider.GetCurrentUserGradeId(userService.Profile.PlayerGuid.Value);
			var needsProgrammeDownload = remoteContentService.GradeNeedsDownload(programme, gradeId);
			var demoGrade = gradeDataProvider.DemoGrade;
			var madeDemo = userProgress.CompletedGrade(demoGrade.GradeId);

			// isClassroom holds the negation of IsInClassroomMode, so quick play applies only
			// outside classroom mode.
			var isClassroom = !gameContextController.IsInClassroomMode;
			// The demo runs only when quick play is enabled, the user's grade content still needs
			// downloading and the demo grade is not yet completed.
			if (featureFlags.EnableQuickPlay && isClassroom && needsProgrammeDownload && madeDemo == false)
			{
				var exercise = gradeDataProvider.DemoExercise;
				var result = await exerciseLaunchCommandFactory.Create(exercise.ExerciseId, null, null, null).ExecuteAndWait(Exercise.Model.ExerciseMode.Demo);
				// An abandoned demo logs the user out and returns to the Accounts scene, skipping
				// the rest of the launch.
				if (result.CompletionStatus == Exercise.Model.ExerciseResult.CompletionState.Incomplete)
				{
					await userService.LogOut();
					await sceneLoader.LoadSceneAsync("Accounts");
					return;
				}

				// After a completed demo, the back action reloads the Programme scene, and it also
				// runs once the gameworld has loaded.
				backAction = async container =>
				{
					await sceneLoader.LoadSceneAsync("Programme");
				};
			}

			var userChoice = await requestProgrammeChangeCommandFactory.Create(programme).Execute(true);
			
			// Cancelling the change is handled exactly like pressing the back button.
			if (userChoice == Controller.RequestProgrammeChangeCommand.ProgrammeChangeResult.Cancelled)
			{
				await HandleBackButtonPressed();
				return;
			} 

            var didOnboarding = await userService.IsCurrentUserOnboardedAt("cutscene-onboarding-001", programme); //did onboarding for the curreent user -> happens only one time for every user.
			if (didOnboarding == false)
			{
				await sceneLoader.LoadSceneAsync("Onboarding");
				return;
			}

			containerGameworld = null;
			// The callback stores the new scene's container so that backAction can receive it.
			await sceneLoader.LoadSceneAsync(programme.Gameworld, LoadSceneMode.Single, container =>
			{
				containerGameworld = container; //this event is also triggered when Zenject.SceneLoader.LoadSceneAsync finished loading the scene. At this point Zenject finds all the injectable objects and injects every field marked [Inject]
			}).AsAsyncOperationObservable();

			// Without a back action, the launch ends with the gameworld scene loaded.
			backAction?.Invoke(containerGameworld);
		}
	}
}

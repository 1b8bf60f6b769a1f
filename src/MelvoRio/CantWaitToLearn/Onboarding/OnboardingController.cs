/*
 * Runs the onboarding scene. Start hides the global loader, tracks the screen, builds the
 * programme buttons and wires every UI handler, then picks the first screen. A user who is not
 * logged in goes through account creation; one who has not yet seen the guide cutscene goes to the
 * video; anyone else goes to programme selection. During account creation, the name, consent,
 * grade, age and gender handlers each write into AccountBuilder and then advance the view through
 * CompleteScreen. CompleteScreen turns on the interaction blocker, and the EnterScreenRx handler
 * turns it off on each new screen. That same handler runs per-screen work: the video, automatic
 * programme selection, creating the account at the hand-off screen, and the guide cutscene that
 * ends in the game world.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using Polyglot;
using TMPro;
using UniRx;
using UniRx.Triggers;
using Zenject;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Syvovo.ScreenTransition;
using Syvovo.Stage;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Video;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.ExperienceApi.Events;
using MelvoRio.CantWaitToLearn.Analytics;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Generic;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Events;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using AccountBuilder = MelvoRio.CantWaitToLearn.User.Controllers.AccountBuilder;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using Object = UnityEngine.Object;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Video.Events;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
	/// <summary>
	/// Scene-level MonoBehaviour whose handlers share the fields below, so every subscription is
	/// tied to this object with AddTo.
	/// </summary>
	public class OnboardingController : MonoBehaviour
	{
		[Inject] private OnboardingView view;
		[Inject] private CaregiverLockController caregiverLockController;
		[Inject] protected ZenjectSceneLoader sceneLoader;
		[Inject] protected IUserService userService;
		[Inject] private AudioController audioController;
		[Inject] private IEventDispatcher eventDispatcher;
		[Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
		[Inject] protected GlobalData globalData;
		[Inject] private ProgrammeLibrary programmeLibrary;
		[Inject] private VideoProvider videoProvider;
		[Inject] private ExerciseInteractionBlockView interactionBlocker;

		[Inject] private IUserDataProvider userDataProvider;
		[Inject] private ProgrammeView programmeView;
		[Inject] private readonly AppStage appStage;
		[Inject] private readonly IRemoteContentService remoteContentService;
		[Inject] private SpritesheetProvider spritesheetProvider;
		[Inject] private readonly RequestProgrammeChangeCommand.Factory requestProgrammeChangeCommandFactory;
		[Inject] private readonly AccountBuilder accountBuilder;
		[Inject] readonly ProgressProvider progressProvider;
		[Inject] readonly FeatureFlags featureFlags;
		[Inject] readonly ExerciseLaunchCommand.Factory exerciseLaunchCommandFactory;
		[Inject] readonly ChangeProgrammeCommand.Factory changeProgrammeCommandFactory;
		[Inject] readonly IGradeDataProvider gradeDataProvider;

		/// <summary>
		/// Number of year digits entered so far, from 0 to MaxDigits. Digit presses raise it and
		/// ClearDigit lowers it.
		/// </summary>
		private int currentDigit;
		private const int MaxDigits = 4;
		private int enteredYear;
		/// <summary>
		/// Holds each entered digit already multiplied by its place value, so the year is their
		/// sum. For example, 2,0,1,5 are stored as 2000,0,10,5, giving 2015.
		/// </summary>
		private int[] enteredYearDigits = new int[MaxDigits];
		/// <summary>
		/// Stays null until a gender button is tapped or the free-text field finishes editing; the
		/// confirm handler rejects null or empty.
		/// </summary>
		private string genderChosen;
		/// <summary>
		/// Captured on entering GenderChoiceView, before any selection tint, and used by
		/// ClearGenderBgButtons to restore both buttons.
		/// </summary>
		private Color defaultButtonColor;


		/// <summary>
		/// Start Method.
		/// Is called immediately after Awake method of OnboardingController instance, as soon as this object becomes enabled.
		/// </summary>
		private void Start()
		{
			// Hide Fades
			globalLoaderView.HideAsync().Forget();

			// TrackScreen
			eventDispatcher.DispatchEvent(new TrackScreenEvent("Onboarding"));

			// Initialize Screens
			var statuses = programmeLibrary.Programmes.Select(p => remoteContentService.GetProgrammeContentStatus(p));
			// The statuses sequence is a lazy Select, so GetProgrammeContentStatus runs each time
			// InitializeScreens enumerates it.
			view.InitializeScreens(statuses);

			// Initialize programme selection screen
			var programmesAndStatuses = new List<bool>();
			// Queries each programme's content status and discards the result, and adds one false
			// flag per programme for CreateButtons.
			for (var i = 0; i < programmeLibrary.Programmes.Count; i++)
			{
				// Cache programme requirement status
				remoteContentService.GetProgrammeContentStatus(programmeLibrary.Programmes[i]);
				programmesAndStatuses.Add(false);
			}

			// Setup programme buttons
			programmeView.gameObject.SetActive(true);
			// The buttons are created while the programme view is active, and the view is hidden
			// again right afterwards.
			programmeView.CreateButtons(programmeLibrary.Programmes, programmesAndStatuses);
			programmeView.gameObject.SetActive(false);

			// Subscribe to Events
			Subscribe();

			// Three-way entry: no login starts account creation; a login without the
			// "cutscene-onboarding-001" mark plays the video; otherwise programme selection is
			// shown.
			if (!userService.Authenticated)
			{
				// Start creating a new account
				StartNewAccountFlow().Forget();
			}
			else if (!userService.IsUserOnboardedAt("cutscene-onboarding-001"))
			{
				view.GotoScreen("VideoPlayer");
			}
			else
			{
				view.GotoScreen("ProgrammeView");
			}
		}
		
		/// <summary>
		/// Starts a fresh AccountBuilder account; the back button is shown only when at least one
		/// stored profile exists to go back to.
		/// </summary>
		private async UniTaskVoid StartNewAccountFlow()
		{
			accountBuilder.StartNewAccount();

			if ((await userDataProvider.GetAllProfiles()).Count > 0)
			{
				view.BackButton.gameObject.SetActive(true);
			}
		}

		private void Subscribe()
		{
			// on back pressed
			view.BackButton.OnClickAsObservable().Subscribe(_ =>
			{
				// The loader is shown after a 0.1 s delay, and the back navigation runs only once
				// it is showing.
				globalLoaderView.ShowWithDelay(0.1f).Then(HandleOnTapBackButton);
			}).AddTo(this);

			// SelectProgramme confirmation
			view.AvatarConfirm.OnClickAsObservable().Subscribe((y) => CompleteScreen("ProgrammeView", 360))
				.AddTo(this);

			// On Screen Changed
			view.EnterScreenRx.Subscribe(async gameObjectName =>
			{
				// Undoes the blocker that CompleteScreen activated, so the newly entered screen
				// accepts input.
				interactionBlocker.Deactivate();
				switch (gameObjectName)
				{
					case "VideoPlayer":
						// If there is no current programme, no onboarding video, or no video file
						// on disk, the video screen is skipped straight to the next one.
						var video = programmeLibrary.CurrentProgramme?.OnboardingVideo;
						if (video != null)
						{
							var videoOnboardingFullPath = videoProvider.GetVideoFullPath(video);
							if (File.Exists(videoOnboardingFullPath))
							{
								view.LaunchVideo(videoOnboardingFullPath);
							}
							else
							{
								view.NextScreen();
							}
						}
						else
						{
							view.NextScreen();
						}
						break;
					case "VirtualTeacherIntroView":
						StartGuideCutscene().Forget();
						break;
					case "ProgrammeView":
						// If the user has progress in only one programme, skip selection
						var programmesWithProgress= await UniTask.WhenAll(programmeLibrary.Programmes.Select(async programme =>
						{
							var progressStorage = await progressProvider.GetProgressForProgramme(programme);
							var hasProgress = await progressStorage.HasProgressForUser(userService.Profile.PlayerGuid.Value);
							return (programme, hasProgress);
						}));
						
						var programmes = programmesWithProgress
							.Where(tuple => tuple.Item2)
							.Select(tuple => tuple.Item1);
						
						// Count() and First() each re-run the Where/Select over the finished tuple
						// array.
						if (programmes.Count() == 1)
						{
							Debug.Log($"[OnboardingController] Skipped programme selection as there is only one programme available.");
							await SelectProgramme(programmes.First());
						}
						break;
					case "GenderChoiceView":
						var panel = view.GenderFemale.transform.parent.GetComponent<HorizontalLayoutGroup>();
						// Reads the female button's colour on entry; it serves as the unselected
						// colour for both gender buttons.
						defaultButtonColor = view.GenderFemale.GetComponent<Image>().color;
						Debug.Log($"DefaultButtonColor:{defaultButtonColor}");
						LayoutRebuilder.ForceRebuildLayoutImmediate(panel.GetComponent<RectTransform>());
						break;
					case "HandOffPrompt":
						view.BackButton.gameObject.SetActive(false);
						// The account is created and logged in first, because the consent report
						// reads Profile.PlayerGuid from the logged-in user.
						var userId = await accountBuilder.CreateAccount();
						await userService.LogInAs(userId);
						ReportExperienceApiStatementForDataCollectionConsent(accountBuilder.GetDataCollectionConsent());
						break;
				}
			}).AddTo(this);

			// Caregiver lock answered correctly
			caregiverLockController.OnCorrectAnswer.First().Subscribe((x) => CompleteScreen()).AddTo(this);

			// Complete Account Data collection to true
			view.CollectDataButton.Button.OnClickAsObservable().Subscribe((x) =>
			{
				audioController.PlayOneShot(AudioIds.Click);
				accountBuilder.SetDataCollectionConsent(true);
				PositiveFeedbackOnButton(view.CollectDataButton.gameObject, 1.07f);
				CompleteScreen();
			}).AddTo(this);

			//Complete Account Data collection to false
			view.DontCollectDataButton.Button.OnClickAsObservable().Subscribe((x) =>
			{
				audioController.PlayOneShot(AudioIds.Click);
				accountBuilder.SetDataCollectionConsent(false);
				PositiveFeedbackOnButton(view.DontCollectDataButton.gameObject, 1.07f);
				// Declining consent jumps directly to the screen named GradePanel, while accepting
				// advances a single screen.
				CompleteScreen("GradePanel");
			}).AddTo(this);

			// setting name and going back in hand off screen
			view.HandOffConfirm.OnClickAsObservable().Subscribe((x) =>
			{
				audioController.PlayOneShot(AudioIds.Click);
				PositiveFeedbackOnButton(view.HandOffConfirm.gameObject);
				CompleteScreen();
			}).AddTo(this);
			
			view.HandOffBack.OnClickAsObservable().Subscribe((x) =>
			{
				HandleHandOffBackButton().Forget();
			}).AddTo(this);
			
			// EnterName Screen events

			view.NameInputField.onValueChanged.AsObservable().Subscribe((x) => {
				// Any edit fades the error message out and strips leading whitespace. Assigning
				// the text can raise this event again, but the second pass leaves the text
				// unchanged.
				DOTweenModuleUI.DOFade(view.NameErrorMessageCanvasGroup, 0, 0.3f);
				view.NameInputField.text = view.NameInputField.text.TrimStart();
			}).AddTo(this);

			view.AddNameButton.Button.OnClickAsObservable().Subscribe(async (x) =>
			{
				// Name availability is queried even for an empty name, but the empty-name error
				// takes precedence over the name-taken error.
				var trimmedPlayerName = view.NameInputField.text?.Trim();
				var isEmptyString = string.IsNullOrEmpty(trimmedPlayerName);
				var accountNameIsAvailable = await userDataProvider.AccountNameIsAvailable(trimmedPlayerName);

				if (isEmptyString)
				{
					ShowPlayerNameError("onboarding-name-error-message-no-text").Forget();
				}
				else if (!accountNameIsAvailable)
				{
					ShowPlayerNameError("onboarding-name-error-message-name-taken").Forget();
				}
				else
				{
					audioController.PlayOneShot(AudioIds.Click);
					accountBuilder.SetUsername(trimmedPlayerName);
					view.SetPlayerName(trimmedPlayerName);
					eventDispatcher.DispatchEvent(new TrackScreenEvent("ConfigureGroup"));
					PositiveFeedbackOnButton(view.NameInputField.gameObject,1.1f);
					CompleteScreen();
				}
			}).AddTo(this);
			
			// Each grade confirmation enrols the user in the selected grades and advances.
			view.AccountCreationGradeSelectionView.OnGradeSelectionConfirmed.Subscribe(x => { HandleSetGrade().Forget(); }).AddTo(this);
			
			// EnterAge Screen Events
			view.OnAgeDigitPressRx.Subscribe(digit =>
			{
				audioController?.PlayOneShot(AudioIds.Click);

				// Once four digits are in, further presses are ignored until backspace frees a
				// slot.
				if (currentDigit < MaxDigits)
				{
					switch (currentDigit)
					{
						case 0:
							enteredYearDigits[currentDigit] = digit * 1000;
							break;
						case 1:
							enteredYearDigits[currentDigit] = digit * 100;
							break;
						case 2:
							enteredYearDigits[currentDigit] = digit * 10;
							break;
						case 3:
							enteredYearDigits[currentDigit] = digit;
							break;
					}

					view.SetAgeSelectionDisplay(currentDigit, digit.ToString());
					currentDigit++;
				}

				if (currentDigit == MaxDigits)
				{
					// The sum is recomputed from all four slots whenever the fourth digit lands,
					// so digits retyped after a backspace are reflected.
					enteredYear = 0; // reset
					for (var i = 0; i < MaxDigits; i++)
					{
						enteredYear += enteredYearDigits[i];
					}

					Debug.Log($"EnteredYear:{enteredYear}");
				}
			}).AddTo(this);

			// Declared before assignment so the handler can dispose its own subscription after a
			// valid age, ignoring later taps.
			IDisposable ageConfirm = null;
			ageConfirm = view.AgeConfirmButton.OnClickAsObservable().Subscribe((x) =>
			{
				// Age is the clock year minus the entered year, so an entered year 8 below the
				// clock year gives 8. It is accepted only with all four digits and a result from 1
				// to 109; a year equal to or after the clock year gives 0 or less and is rejected.
				var ageResult = (DateTime.Now.Year - enteredYear);
				Debug.Log($"Ageresult:{ageResult} - EnteredYear:{enteredYear}");

				if (currentDigit == MaxDigits && ageResult > 0 && ageResult < 110)
				{
					ageConfirm.Dispose();
					accountBuilder.SetAge(ageResult);
					accountBuilder.SetYearOfBirth(enteredYear);
					audioController.PlayOneShot(AudioIds.Click);
					PositiveFeedbackOnButton(view.ageDisplayTextsPanelScr.gameObject,1.4f);
					CompleteScreen();
				}
				else
				{
					view.ageDisplayTextsPanelScr.NegativeFeedback(-1);
				}
			}).AddTo(this);

			view.AgeBackspaceButton.OnClickAsObservable().Subscribe((x) =>
			{
				// ClearDigit does nothing when no digit is entered, but the feedback sound still
				// plays.
				if (currentDigit >= 0)
				{
					ClearDigit();
					audioController?.PlayOneShot(AudioIds.IncorrectFeedback);
				}
			}).AddTo(this);

			view.AgeSkip.OnClickAsObservable().Subscribe((x) =>
			{
				audioController.PlayOneShot(AudioIds.Click);
				audioController?.PlayOneShot(AudioIds.CorrectFeedback);
				// -1 records a skipped age and year of birth; CompleteScreen(1, 0) advances with
				// no delay.
				accountBuilder.SetAge(-1);
				accountBuilder.SetYearOfBirth(-1);
				Debug.Log("Age Skipped");
				CompleteScreen(1, 0);
			}).AddTo(this);

			view.GenderSkip.OnClickAsObservable().Subscribe((x) =>
			{
				audioController.PlayOneShot(AudioIds.Click);
				audioController?.PlayOneShot(AudioIds.CorrectFeedback);
				// "Skipped" is stored as the gender value; it later appears in the
				// onboarding-completed report.
				accountBuilder.SetGender("Skipped");
				Debug.Log("Gender Skipped");
				CompleteScreen(1, 0);
			}).AddTo(this);
			
			// Finishing the free-text field clears both button tints and takes its text as the
			// gender, which may be empty and is then refused at confirm.
			view.GenderOther.onEndEdit.AddListener((a) =>
			{
				ClearGenderBgButtons();
				genderChosen = view.GenderOther.text;
				Debug.Log("Gender:" + genderChosen);
			});

			view.GenderOther.OnPointerClickAsObservable().Subscribe((x) =>
			{
				ClearGenderBgButtons();
			}).AddTo(this);

			// Selecting a button resets both tints first, then colours this button's image and its
			// first child's label with SelectedGradeColour.
			view.GenderMale.OnClickAsObservable().Subscribe((x) =>
			{
				audioController.PlayOneShot(AudioIds.Click);
				genderChosen = "Male";
				Debug.Log("Gender:" + genderChosen);
				ClearGenderBgButtons();
				var genderMaleButton = view.GenderMale.GetComponent<Image>();
				var genderMaleText = view.GenderMale.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
				genderMaleButton.color = view.SelectedGradeColour;
				genderMaleText.color = view.SelectedGradeColour;
			}).AddTo(this);

			view.GenderFemale.OnClickAsObservable().Subscribe((x) =>
			{
				audioController.PlayOneShot(AudioIds.Click);
				genderChosen = "Female";
				Debug.Log("Gender:" + genderChosen);
				ClearGenderBgButtons();
				var genderFemaleButton = view.GenderFemale.GetComponent<Image>();
				var genderFemaleText = view.GenderFemale.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
				genderFemaleButton.color = view.SelectedGradeColour;
				genderFemaleText.color = view.SelectedGradeColour;
			}).AddTo(this);

			// With no choice made, only the negative feedback runs and the screen stays.
			view.GenderConfirm.OnClickAsObservable().Subscribe((x) =>
			{
				if (string.IsNullOrEmpty(genderChosen))
				{
					view.GenderConfirm.GetComponent<ButtonPosNegFeedback>().NegativeFeedback(-1);
				}
				else
				{
					Debug.Log("GenderConfirmed: " + genderChosen);
					accountBuilder.SetGender(genderChosen);
					audioController.PlayOneShot(AudioIds.Click);
					PositiveFeedbackOnButton(view.GenderConfirm.gameObject);
					CompleteScreen();
				}
			}).AddTo(this);

			// Select the programme when its button is tapped
			foreach (var programmeButton in programmeView.ProgrammeButtons)
			{
				// Each subscription captures its own button's programme, because the foreach
				// variable is fresh on each iteration.
				programmeButton.TappedButton.Subscribe(async x => { await SelectProgramme(programmeButton.Programme); })
					.AddTo(this);
			}

			// The natural end of the video and a skip request both go through EndVideo.
			view.VideoPlayerView.VideoEndedObservable.Subscribe((x) => EndVideo()).AddTo(this);

			// Allow skipping the video in development and test builds.
			if (appStage.IsDevelopment || appStage.IsTest)
			{
				// The skip listener exists only in development and test stages; EndVideo and
				// OnDestroy remove it.
				eventDispatcher.AddEventListener<VideoCloseRequestedEvent>(HandleVideoSkipRequest);
			}
		}
		
		/// <summary>
		/// Resolves the grade id the user will start at in this programme. With quick play on and
		/// that grade not local, it starts downloading, plays the demo exercise, and then either
		/// logs out or reloads the scene. Otherwise it requests the change, saves, and advances the
		/// view.
		/// </summary>
		private async UniTask SelectProgramme(Programme.Model.Programme programme)
		{
			// Check if the grade this children will start at exists locally.
			var grade = Grade.IdFromNumber(accountBuilder.GetEnrollmentForProgramme(programme).StartingGrade);
			var gradeNeedsDownload = remoteContentService.GradeNeedsDownload(programme, grade);

			if (featureFlags.EnableQuickPlay && gradeNeedsDownload)
			{
				// Trigger downloads.
				remoteContentService.LoadProgrammeContent(programme);

				// Switches to the programme before the demo so that DemoExercise comes from its
				// grade data.
				await changeProgrammeCommandFactory.Create(programme.Id).Execute();
				var gradeData = gradeDataProvider.DemoExercise;
				var result = await exerciseLaunchCommandFactory.Create(gradeData.ExerciseId, null, null, null).ExecuteAndWait(ExerciseMode.Demo);

				// An unfinished demo logs the user out and returns to the Accounts scene.
				if (result.CompletionStatus == ExerciseResult.CompletionState.Incomplete)
				{
					await userService.LogOut();
					await sceneLoader.LoadSceneAsync("Accounts");
				}
				else
				{
					// Here the availability check is not skipped, so the command can report
					// Cancelled. Success reloads Onboarding, Cancelled logs out, and any other
					// result throws.
					var changeProgrammeResult = await requestProgrammeChangeCommandFactory.Create(programme).Execute(false);

					await userService.UpdateProgressConfig();
					userDataProvider.SaveUserProgress(userService.Profile.PlayerGuid.Value, userService.Progress);
					userDataProvider.SaveUserProfile(userService.Profile.PlayerGuid.Value, userService.Profile);

					switch (changeProgrammeResult)
					{
						case RequestProgrammeChangeCommand.ProgrammeChangeResult.Success:
							await sceneLoader.LoadSceneAsync("Onboarding");
							break;
						case RequestProgrammeChangeCommand.ProgrammeChangeResult.Cancelled:
							await userService.LogOut();
							await sceneLoader.LoadSceneAsync("Accounts");
							break;
						default:
							throw new ArgumentOutOfRangeException(nameof(changeProgrammeResult), changeProgrammeResult, null);
					}
				}

			}
			else
			{
				// The availability check is skipped only when quick play is off; in this branch
				// the change result is not inspected.
				var skipAvailabilityCheck = !featureFlags.EnableQuickPlay;

				var result = await requestProgrammeChangeCommandFactory.Create(programme).Execute(skipAvailabilityCheck);

				await userService.UpdateProgressConfig();
				userDataProvider.SaveUserProgress(userService.Profile.PlayerGuid.Value, userService.Progress);
				userDataProvider.SaveUserProfile(userService.Profile.PlayerGuid.Value, userService.Profile);
				
				await globalLoaderView.HideAsync();
				// Stored so LoadGameWorldScene can load it after the guide cutscene.
				userService.GameworldScene = programme.Gameworld;
				view.NextScreen();
			}
		}

		/// <summary>
		/// Loads whichever scene SelectProgramme stored in GameworldScene; the load is started and
		/// not awaited.
		/// </summary>
		protected virtual void LoadGameWorldScene()
		{
			var sceneName = userService.GameworldScene;
			sceneLoader.LoadSceneAsync(sceneName);
		}

		private void OnDestroy()
		{
			// Also covers leaving the scene before the video ends. EndVideo may already have
			// removed this listener.
			eventDispatcher.RemoveEventListener<VideoCloseRequestedEvent>(HandleVideoSkipRequest);
		}

		/// <summary>
		/// Sets the localized message key, fades the message in over 0.3 s, then plays the input
		/// field's negative feedback.
		/// </summary>
		private async UniTaskVoid ShowPlayerNameError(string errorLocalizationKey)
		{
			view.LocalizedTextErrorMessage.Key = errorLocalizationKey;
			await DOTweenModuleUI.DOFade(view.NameErrorMessageCanvasGroup, 1, 0.3f);
			await view.NameInputField.gameObject.GetComponent<ButtonPosNegFeedback>().NegativeFeedback(-1);
		}

		private async UniTaskVoid StartGuideCutscene()
		{
			// Both spritesheets are awaited before the talk animation starts; the variable itself
			// is not read afterwards.
			var spritesheet = await spritesheetProvider.GetSpritesheetData(CharacterAnim.Idle);
			spritesheet = await spritesheetProvider.GetSpritesheetData(CharacterAnim.Talk);
			IDisposable timerDispose = null;

			view.VirtualTeacher.PlayAnimation(CharacterAnim.Talk);
			// The guide voice line depends on the player's grade.
			var audioClip = CharacterAudioIds.GetGameGuide(userService.Progress.PlayerGrade.Value);
			var audioSource = await view.VirtualTeacher.PlaySound(audioClip);

			// The cutscene ends either on a tap of the intro view or when a timer the length of
			// the audio clip fires, whichever comes first.
			var onSofiaFinished = new Action(SofiaFinished);

			view.VirtualTeacherIntroView.gameObject.GetComponent<Button>().OnClickAsObservable()
				.Subscribe(y => onSofiaFinished()).AddTo(this);

			timerDispose = Observable.Timer(TimeSpan.FromSeconds(audioSource.clip.length)).Subscribe(y =>
				onSofiaFinished()).AddTo(this);
			// SofiaFinished is a local function declared after the return, so it can use
			// audioSource and timerDispose from this method.
			return;

			void SofiaFinished()
			{
				view.VirtualTeacher.PlayAnimation(CharacterAnim.Idle);
				// Disposing the timer stops it from finishing the cutscene again after a tap.
				timerDispose.Dispose();

				ReportExperienceApiStatementForOnboardingCompleted();
				// Setting this mark makes the next Start go straight to ProgrammeView instead of
				// the video.
				userService.SetUserOnboardedId("cutscene-onboarding-001");

				audioSource.Stop();
 
				// The game world scene loads only after the global loader is showing.
				globalLoaderView.Show().Then(() => LoadGameWorldScene());
			}
		}

		private async UniTask HandleSetGrade()
		{
			// Enrols the new account in every programme at its selected grade, converting each
			// grade id to its number.
			foreach (var programmeTuple in view.AccountCreationGradeSelectionView.GetSelectedGradeIdByProgramme())
			{
				var programme = programmeTuple.Key;
				var gradeId = programmeTuple.Value;
				var gradeNumber = Grade.NumberForId(gradeId);

				Debug.Log($"[{GetType().Name}] Enrolling new user in the '{programme.Id}' programme, starting at grade '{gradeId}'.");
				accountBuilder.EnrollInProgramme(programme, gradeNumber);
			}

			audioController.PlayOneShot(AudioIds.Click);
			PositiveFeedbackOnButton(view.AddeGradeButton.gameObject,1.15f);
			CompleteScreen(1, 360);
		}
		
		private void EndVideo()
		{
			// Removing the listener first stops a later skip request from advancing the view a
			// second time.
			eventDispatcher.RemoveEventListener<VideoCloseRequestedEvent>(HandleVideoSkipRequest);

			view.VideoPlayerView.Stop();
			// Shade colour after the video is fully opaque.
			view.ShadeBackground.color = new Color32(0x75, 0xDC, 0xF4, 0xFF);
			view.NextScreen(instant: false);
		}

		private void HandleVideoSkipRequest(VideoCloseRequestedEvent ev)
		{
			EndVideo();
		}

		private void HandleOnTapBackButton()
		{
			// A view-supplied back action takes priority; otherwise the previous scene is
			// reloaded.
			if (view.OnTapBackButton != null)
			{
				view.OnTapBackButton();
			}
			else
			{
				var sceneName = userService.PreviousSceneName;
				sceneLoader.LoadSceneAsync(sceneName);
			}
		}

		private async UniTaskVoid HandleHandOffBackButton()
		{
			// Set initial conditions.
			audioController.PlayOneShot(AudioIds.Click);
			PositiveFeedbackOnButton(view.HandOffBack.gameObject, 1.15f);
			// The blocker goes up before the loader is awaited, so no taps land during logout and
			// the scene change.
			interactionBlocker.Activate();

			await globalLoaderView.ShowWithDelayAsync(0.1f);

			await userService.LogOut();
			await sceneLoader.LoadSceneAsync("Accounts");
		}

		private void PositiveFeedbackOnButton(GameObject button, float popupMultiplier = 1.15f)
		{
			// The feedback animation is fire-and-forget, so callers advance without waiting for
			// it.
			button.GetComponent<ButtonPosNegFeedback>().PositiveFeedback(popupMultiplier: popupMultiplier).Forget();
		}

		/// <summary>
		/// Advances next screens after delay milliseconds, with 360 ms by default. The blocker
		/// stays on until EnterScreenRx deactivates it on the new screen.
		/// </summary>
		private async void CompleteScreen(int next = 1, int delay = 360)
		{
			Debug.Log("Complete Screen");
			interactionBlocker.Activate();
			await UniTask.Delay(delay);
			Debug.Log("Go TO Next");
			view.NextScreen(next);
		}

		/// <summary>
		/// Same as above, but jumps to a screen by its name instead of by a count.
		/// </summary>
		private async void CompleteScreen(string gotoScreenName, int delay = 360)
		{
			interactionBlocker.Activate();
			await UniTask.Delay(delay);
			view.GotoScreenByName(gotoScreenName);
		}

		private void ClearDigit()
		{
			// Blanks the display slot of the last digit and steps back. The stored place value is
			// left in place and is overwritten when a digit is retyped.
			if (currentDigit > 0)
			{
				view.SetAgeSelectionDisplay(currentDigit - 1, "");
				currentDigit--;
			}
		}

		private void ClearGenderBgButtons()
		{
			var genderMaleButton = view.GenderMale.GetComponent<Image>();
			var genderMaleText = view.GenderMale.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
			// Button image and label both go back to the colour captured on entering
			// GenderChoiceView.
			genderMaleButton.color = defaultButtonColor;
			genderMaleText.color = defaultButtonColor;
			var genderFemaleButton = view.GenderFemale.GetComponent<Image>();
			var genderFemaleText = view.GenderFemale.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
			genderFemaleButton.color = defaultButtonColor;
			genderFemaleText.color = defaultButtonColor;
		}

		private void ReportExperienceApiStatementForOnboardingCompleted()
		{
			// Skipped answers are reported as stored, so age and year are -1 and gender is
			// "Skipped".
			eventDispatcher.DispatchEvent(new LearnerCompletedOnboardingEvent {
				Age = userService.Profile.PlayerAge.Value,
				Gender = userService.Profile.PlayerGender.Value,
				YearOfBirth = userService.Profile.PlayerYearOfBirth.Value
			});
		}

		private void ReportExperienceApiStatementForDataCollectionConsent(bool userConsents)
		{
			// Reports the consent choice from account creation, keyed by the newly logged-in
			// player's GUID.
			eventDispatcher.DispatchEvent(
				new UserTrackingConsentChangedEvent {
					PlayerGuid = userService.Profile.PlayerGuid.Value,
					Consents = userConsents,
				}
			);
		}
	}
}

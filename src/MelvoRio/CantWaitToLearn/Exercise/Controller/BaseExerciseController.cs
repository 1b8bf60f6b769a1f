using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using PromiseExtensions;
using Syvovo.Events;
using UniRx;
using UnityEngine;
using Zenject;
using Syvovo.DebugMenu.Events;
using MelvoRio.CantWaitToLearn.Analytics;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.ExperienceApi.Events;
using MelvoRio.CantWaitToLearn.Exercise.Events;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.ProgressionSystem;
using MelvoRio.CantWaitToLearn.Exercise.View;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using Syvovo.ScreenTransition;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Exercise.Controller
{
	/// <summary>
	/// 		 The base class for exercise scenes that are dynamically loaded for different buildings/exercises.
	/// </summary>
	public abstract class BaseExerciseController : MonoBehaviour
	{
		#region INJECTED FIELDS

		[Inject] private readonly ExerciseView exerciseView;
		[InjectOptional] private readonly PracticeModeExerciseConfig practiceModeConfig;

		[Inject] private OrderedExerciseConfig exerciseConfig;

		[Inject] private readonly ZenjectSceneLoader sceneLoader;
		[Inject] private readonly IScoreService scoreService;
		[Inject] private readonly InteractionLaunchCommand.Factory interactionLaunchFactory;
		[Inject] private readonly FeedbackSystemController feedbackSystemController;
		[Inject] private readonly FeedbackCharactersConfig charactersConfig;
		[Inject(Id = LoaderInstances.GlobalLoader)] private readonly FadeLoaderView globalLoaderView;
		[Inject(Id = LoaderInstances.ExerciseLoader)] private readonly FadeLoaderView exerciseLoaderView;
		[Inject] private readonly AudioController audioController;
		[Inject] private readonly IEventDispatcher eventDispatcher;
		[Inject] private readonly ExerciseProgressionSystemController exerciseProgressionSystemController;

		[InjectOptional] private readonly ExerciseLaunchArgs launchArgs;

		[Inject] private readonly IUserService userService;
		[Inject] private readonly MiniGameInstructor instructor;
		[Inject] private readonly VirtualTeacherOnboardingView virtualTeacherOnboardingView;
		[Inject] private readonly ExerciseInteractionBlockView interactionBlocker;
		[Inject] private readonly FeedbackSystemView feedbackView;
		[Inject] private readonly PracticeModeLaunchCommand.Factory practiceLaunchFactory;
		[Inject] private readonly ExerciseLaunchCommand.Factory exerciseLaunchFactory;
		[Inject] private readonly IGradeDataProvider gradeDataProvider;
		[Inject] private readonly InteractionItemProvider interactionItemProvider;
		[Inject] private readonly ExerciseConfigProvider configProvider;

		[InjectOptional] private readonly UniTaskCompletionSource<Model.ExerciseResult> exerciseCompletionSource;
		#endregion


		protected abstract bool WillRewardPlayer { get; }

		private InteractionLaunchCommand interactionLaunchCommand;
		private ScoreUpdateResult scoreUpdateResult;

		/// <summary>
		/// This is the list of interaction launch job definitions that the exercise
		/// is going to launch one-by-one.
		/// </summary>
		private List<BaseInteractionData> interactions;

		/// <summary>
		/// This is the index of the interaction that the exercise is currently at.
		/// </summary>
		private int currentInteraction;

		/// <summary>
		/// This is the total number of interactions that the exercise consists of.
		/// </summary>
		private int totalInteractions;

		/// <summary>
		/// This is the score before the exercise is initiated
		/// </summary>
		private int initialScore;

		/// <summary>
		/// This is whether the exercise is initiated once
		/// </summary>
		private bool isInitiallyCompleted;

		/// <summary>
		/// This is the accumulated lives the player acquires through all the interactions.
		/// This is needed to compute how many stars the player deserves at the end.
		/// </summary>
		private int accumulatedTotalLives;

		/// <summary>
		/// This is the accumulated mistakes the player makes through all the interactions.
		/// This is needed to compute how many stars the player deserves at the end.
		/// </summary>
		private int mistakesMade;

		private int incorrectInteractions;

		/// <summary>
		/// This is whether the exercise is initiated or not.
		/// </summary>
		private bool exerciseCompleted;

		private bool videoLaunched;

		[Inject] private DiContainer diContainer;

		private BaseInteractionData lastInteractionData;
		private string previousId;
		private DateTime exerciseStartedAt;
		private string bubbleType;
		private DateTime interactionStartedAt;

		private bool IsAssessment => launchArgs?.Lesson?.IsAssessment ?? false;

		private bool IsPracticeMode => practiceModeConfig != null;

		protected OrderedExerciseConfig ExerciseConfig => exerciseConfig;

		public async void Start()
		{
			eventDispatcher.DispatchEvent(new TrackScreenEvent("OrderedExercise"));
			
			// Progress must be restored before the progression system and the exercise start,
			// since both read currentInteraction and mistakesMade.
			await InitializeExercise();
			ClassifyBubbleType();
			InitializeFeedbackSystem();
			await InitializeProgressionSystem();
			Subscribe();
			
			StartExercise().Forget();
		}

		private async UniTask InitializeExercise()
		{
			interactions = new List<BaseInteractionData>();
			if (IsPracticeMode)
			{
				// Practice mode swaps in its own config, so every later use of exerciseConfig,
				// including the interaction count, refers to the practice set.
				exerciseConfig = practiceModeConfig;
			}

			totalInteractions = exerciseConfig.Interactions.Length;

			if (!IsPracticeMode)
			{
				ExerciseProgress progress = await userService.GetExerciseProgress(exerciseConfig.Id);

				if (progress != null)
				{
					// exerciseCompleted is used for not restoring bananas if the player clears the bubble again
					exerciseCompleted = progress.IsCompleted && !IsAssessment;
					currentInteraction = progress.currentInteraction;
					mistakesMade = progress.mistakesMade;
					accumulatedTotalLives = progress.accumulatedTotalLives;

				}

				userService.SetLastExerciseId(exerciseConfig.Id);
			}
		}

		private void InitializeFeedbackSystem()
		{
			var characterPrefab = charactersConfig.GetCharacterPrefab(exerciseConfig.CharacterId);
			var teacher = diContainer.InstantiatePrefab(characterPrefab).GetComponent<ExerciseCharacterView>();
			teacher.gameObject.SetActive(true);
			teacher.OnTeacherClicked += HandleTeacherClicked;
			feedbackSystemController.Initialize(teacher);
		}

		private async UniTask InitializeProgressionSystem()
		{
			ExerciseProgress progress = await userService.GetExerciseProgress(exerciseConfig.Id);
			// Progression is shown as already completed for replays and for practice, which never
			// gives rewards.
			await exerciseProgressionSystemController.Initialize(exerciseCompleted || IsPracticeMode, IsAssessment, progress?.Rewards, mistakesMade, WillRewardPlayer);
		}

		private void ClassifyBubbleType()
		{
			// The bubble type is taken only from the first interaction; First throws if the config
			// has no interactions.
			string interactionId = exerciseConfig.Interactions.First()?.InteractionId;
			var interactionConfig = configProvider.GetInteractionConfig<BaseInteractionData>(interactionId);
			bubbleType = BubbleTypeClassifier.GetBubbleTypeFromInteractionType(interactionConfig.InteractionType);
		}

		private void HandleTeacherClicked()
		{
			feedbackSystemController.OnInstructionsStarted();
			instructor.HandleTeacherClicked();
		}

		private void Subscribe()
		{
			if(exerciseView != null)
				exerciseView.BackButton.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(_ => BackButtonClicked());
			
			eventDispatcher.AddEventListener<ExerciseCloseRequestedEvent>(HandleExerciseCloseRequestedEvent);
			eventDispatcher.AddEventListener<CompleteExerciseEvent>(HandleCompleteExerciseEvent);
		}

		private void HandleExerciseCloseRequestedEvent(ExerciseCloseRequestedEvent e)
		{
			audioController.PlayOneShot(AudioIds.Click);
			Close().Forget();
		}

		private void BackButtonClicked()
		{
			audioController.PlayOneShot(AudioIds.Click);
			Close().Forget();
		}

		private async UniTask Close()
		{
			TrackExerciseEnded(ExerciseEndedTrackEvent.ExerciseOutcome.Quit, false, initialScore, 0,
				mistakesMade);

			await EndExercise(ExerciseResult.CompletionState.Incomplete, ExerciseResult.SuccessState.Unknown);
		}

		/// <summary>
		/// A Dev cheat to win an exercise without making any mistakes when pressing 9 button.
		/// </summary>
		/// <param name="e"></param>
		protected async void HandleCompleteExerciseEvent(CompleteExerciseEvent e)
		{
			// Only assessments with up to three mistakes simulate lost lives; it loses
			// e.amountMistakes minus mistakesMade lives, none if already at or above the target.
			if (e.amountMistakes <= 3 && IsAssessment)
			{
				for (int i = 0; i < e.amountMistakes - mistakesMade; i++)
				{
					Debug.Log("Making " + (e.amountMistakes - mistakesMade).ToString() + " mistakes");
					incorrectInteractions++;
					await exerciseProgressionSystemController.LoseLife();
				}
			}
			else
			{
				// user didn't make enough mistakes for assesment, so we just set a complete as a cheat, because 3 lives is required for completion
				userService.SaveMinigameInteractionProgress(exerciseConfig.Id, 0, 3, 0, 0);
			}

			exerciseView.PracticeModeVideo.enabled = false;

			// Jumps to the last question so its completion leads straight to the end-of-exercise
			// branch.
			currentInteraction = totalInteractions - 1;
			// Three mistakes is stored as four; the other amounts are stored unchanged.
			mistakesMade = e.amountMistakes == 3 ? 4 : e.amountMistakes;

			LoadInteraction(exerciseConfig.Interactions[currentInteraction].InteractionId, true);
		}

		/// <summary>
		/// This method starts executing the interactions one-by-one.
		/// </summary>
		/// <returns></returns>
		protected async UniTask StartExercise()
		{
			exerciseStartedAt = DateTime.Now;

			interactions.Clear();
			// Saved progress past the end, such as a finished run, restarts at the first question.
			if (currentInteraction >= exerciseConfig.Interactions.Length)
			{
				currentInteraction = 0;
			}

			Debug.Log($"[{GetType().Name}] - Entering bubble {exerciseConfig.Id}");

			// Practice never counts as previously completed and starts from a score of zero.
			isInitiallyCompleted = !IsPracticeMode && scoreService.IsExerciseCompleted(exerciseConfig.Id);
			initialScore = IsPracticeMode ? 0 : scoreService.GetStarsWonInExercise(exerciseConfig.Id);
			TrackExerciseStarted(exerciseConfig, isInitiallyCompleted);

			LoadInteraction(exerciseConfig.Interactions[currentInteraction].InteractionId);
			await exerciseProgressionSystemController.UpdateProgression(currentInteraction, totalInteractions);
		}

		/// <summary>
		/// This method launches a single interaction and subscribes to its states.
		/// </summary>
		/// <returns></returns>
		protected void LoadInteraction(string interactionId, bool isCheating = false)
		{
			interactionStartedAt = DateTime.Now;
			bool shuffleChoices = false;
			// A reload of the same interaction id is a retry and keeps its choice order; only a
			// new id shuffles.
			if (previousId != interactionId)//make sure to not shuffle a "retry"
			{
				shuffleChoices = true;
				previousId = interactionId;
			}
			//so each launch the practice mode video is hidden
			exerciseView.PracticeModeVideo.gameObject.SetActive(false);

			interactionLaunchCommand = interactionLaunchFactory.Create(interactionId, shuffleChoices, 0, IsAssessment);
			interactionLaunchCommand.Execute().Then(interactionData =>
			{
				lastInteractionData = interactionData;
				// Keep track of the interactions so that when the exercise is exited, 
				// we can send back Result items to all of the interactions for the launch site to process.
				interactions.Add(interactionData);

				feedbackSystemController.SetInteractionData(interactionData);

				// Subscribe callbacks for various interaction states.
				interactionData.StateRX
					.Where(x => isCheating || x == InteractionState.Completed)
					.First()
					.Subscribe(x => { OnInteractionCompleted(interactionData).Forget(); })
					.AddTo(this);

				interactionData.InstructionsCompleted
					.Where(x => x)
					.First()
					.Subscribe(x => { CheckPracticeModeVideoInteraction(); })
					.AddTo(this);

				interactionData.StateRX
					.Where(x => x == InteractionState.GiveFeedbackSuccess ||
								x == InteractionState.GiveFeedbackFail)
					.First()
					.Subscribe(x => { exerciseView.PracticeModeVideo.enabled = false; })
					.AddTo(this);
			}).Then(() =>
			{
				// Both loaders are hidden only after the interaction has launched and its
				// subscriptions are in place.
				globalLoaderView.HideAsync().Forget();

				// Hide loading screen
				exerciseLoaderView.HideAsync().AsTask().AsPromise();
			}).Done();
		}

		/// <summary>
		/// This callback launch the next interaction when the current interaction is completed.
		/// </summary>
		/// <param name="interaction"></param>
		protected async UniTask OnInteractionCompleted(BaseInteractionData interaction)
		{
			TrackQuestionAnswered(interaction);
			exerciseView.PracticeModeVideo.enabled = false;
			// Advance before progression and scoring so currentInteraction counts finished
			// questions; after the last one it equals totalInteractions, e.g. 5 of 5.
			currentInteraction++;
			accumulatedTotalLives += interaction.TotalLives;
			mistakesMade += interaction.MistakesMade;
			if (interaction.MistakesMade > 0 && IsAssessment)
			{
				if (interaction.Competencies != null && interaction.Competencies.Count > 0)
				{
					foreach (var competency in interaction.Competencies)
					{
						userService.AddAssessmentMistake(exerciseConfig.ExerciseId, competency);
					}
				}
				incorrectInteractions++;
				await exerciseProgressionSystemController.LoseLife();
				// The threshold is three total mistakes across the whole assessment, not three
				// failed questions, so one question with three wrong tries also fails it. The
				// counters are reset before the practice offer so saved progress restarts at the
				// first question.
				if (mistakesMade >= 3)
				{
					userService.SetAssessementFailed(exerciseConfig.ExerciseId, mistakesMade);
					currentInteraction = 0;
					accumulatedTotalLives = 0;
					mistakesMade = 0;
					

					await exerciseLoaderView.FadeToAsync(0.75f, 1f);

					feedbackView.gameObject.SetActive(false);
					exerciseView.AssessmentPracticeButton.transform.localScale = Vector3.zero;
					exerciseView.AssessmentPracticeButton.transform.DOScale(1, 0.6f).SetEase(Ease.OutBack)
						.easeOvershootOrAmplitude = 3;
					exerciseView.AssessmentPracticeButton.gameObject.SetActive(true);

					virtualTeacherOnboardingView.ActivateWithButton(exerciseView.AssessmentPracticeButton, CharacterAudioIds.AssessmentFailed, () =>
					{
						StartPracticeMode().Forget();
					}, false);

					// Returning here skips progression, scoring and EndExercise; the exercise only
					// continues when the practice button callback runs StartPracticeMode.
					return;
				}
			}

			if(audioController != null)
				audioController.PlayOneShot(AudioIds.Progress);
			await exerciseProgressionSystemController.UpdateProgression(currentInteraction, totalInteractions);

			// Out of interactions
			if (currentInteraction > totalInteractions - 1)
			{
				bool isCompleted = true;

				// Already completed exercises and practice rounds neither rescore nor show the
				// fruit reward, so earlier rewards are not overwritten.
				if (!exerciseCompleted && !IsPracticeMode)
				{
					// If the exercise has already been initiated, do NOT blindly overwrite banana rewards
					var stars = scoreService.UpdateMinigameProgression(exerciseConfig.Id, launchArgs?.BuildingId, exerciseProgressionSystemController.CurrentRewardArray, currentInteraction, incorrectInteractions, IsAssessment).Stars;

					if (IsAssessment)
					{
						if (stars >= 1)
						{
							// Add the competency if the user passed
							userService.AddCompetency(exerciseConfig.Competencies);
						}

						// TryGetValue leaves mistakes null when the exercise has no entry, hence
						// the null-conditional Clear.
						userService.Progress.AssessmentInteractionMistakes.TryGetValue(exerciseConfig.ExerciseId, out var mistakes);
						mistakes?.Clear();
					}
					
					// Only the first UpdateStars result is kept in scoreUpdateResult; later calls
					// still update stars but their result is dropped.
					if (scoreUpdateResult == null && isCompleted)
					{
						scoreUpdateResult = scoreService.UpdateStars(exerciseConfig.Id, stars);
					}
					else
					{
						scoreService.UpdateStars(exerciseConfig.Id, stars);
					}

					await UniTask.Delay(100);

					if (WillRewardPlayer)
					{
						await exerciseProgressionSystemController.ShowFruitReward();
					}
				}

				// Read after UpdateStars so the ended event reports the score including this run;
				// it stays equal to initialScore when scoring was skipped.
				int finalScore = scoreService.GetStarsWonInExercise(exerciseConfig.ExerciseId);
				TrackExerciseEnded(
					isCompleted ? ExerciseEndedTrackEvent.ExerciseOutcome.Win : ExerciseEndedTrackEvent.ExerciseOutcome.Fail,
					isCompleted && !isInitiallyCompleted, initialScore, finalScore, mistakesMade);

				// Counters are reset before EndExercise saves them, so a finished exercise is
				// stored as starting again at the first question.
				currentInteraction = 0;
				accumulatedTotalLives = 0;
				mistakesMade = 0;

				await exerciseLoaderView.ShowAsync(false, 0f); // Set loading screen on full again (After reward wheel)
				exerciseView.PracticeModeVideo.gameObject.SetActive(false);

				exerciseLoaderView.HideAsync(true).Forget();
				audioController.StopBackgroundMusic(2f, Ease.OutCubic);

				// A finished practice round does not end the exercise; it offers the assessment
				// again instead.
				if (IsPracticeMode)
				{
					await StartAssessment();
				}
				else
				{
					await EndExercise(ExerciseResult.CompletionState.Complete, ExerciseResult.SuccessState.Passed);
				}
			}
			else
			{
				// The loader covers the screen while the finished scene unloads and textures are
				// freed, then the next question loads and hides the loader.
				await exerciseLoaderView.ShowAsync(false, 0f); // Set loading screen on full while next exercise is loaded
				interactionLaunchCommand.UnloadInteractionScene()
					.Then(ImageLoadUtils.ClearUnmanagedTextures)
					.Then(() => LoadInteraction(exerciseConfig.Interactions[currentInteraction].InteractionId));
			}
		}

		protected virtual UniTask BeforeEndExercise(ExerciseResult.CompletionState completionStatus, ExerciseResult.SuccessState successStatus)
		{
			return UniTask.CompletedTask;
		}

		/// <summary>
		/// This method launches the ExerciseResultController scene of the prefab.
		/// The critical information that should be sent back to the launch site of the exercise 
		/// is the list of interactions that the exercise consists of.
		/// The controller scene will collect all the Result items provided by each interaction
		/// </summary>
		/// <returns></returns>
		protected async UniTask EndExercise(ExerciseResult.CompletionState completionStatus, ExerciseResult.SuccessState successStatus, bool saveInteractionProgress = true)
		{
			// BeforeEndExercise is not awaited, so its work can overlap the save and unload below.
			BeforeEndExercise(completionStatus, successStatus);
			if (saveInteractionProgress)
			{
				// Saves where the player stopped so the next launch resumes from this question
				// with the same lives and mistakes.
				userService.SaveMinigameInteractionProgress(exerciseConfig.Id, currentInteraction, accumulatedTotalLives, mistakesMade, incorrectInteractions);
			}

			await globalLoaderView.ShowWithDelayAsync(delay: 0.1f);

			await PromiseExtensions.PromiseTask.ToUniTask(
				interactionLaunchCommand.UnloadInteractionScene().Then(ImageLoadUtils.ClearUnmanagedTextures));

			// The caller's completion source gets its result only after the interaction scene has
			// been unloaded.
			SetCompletionSourceResult(new ExerciseResult()
			{
				CompletionStatus = completionStatus,
				SuccessStatus = successStatus,
			});
		}

		protected void SetCompletionSourceResult(ExerciseResult exerciseResult)
		{
			// TrySetResult keeps only the first result, so later results from nested launches are
			// ignored once one is set.
			exerciseCompletionSource?.TrySetResult(exerciseResult);
		}

		/// <summary>
		/// This method offers the assessment after a player completes the practice mode
		/// </summary>
		/// <returns></returns>
		protected async UniTask StartAssessment()
		{
			await exerciseLoaderView.FadeToAsync(0.75f, 1f);

			interactionLaunchCommand.UnloadInteractionScene().Then(ImageLoadUtils.ClearUnmanagedTextures).Then(()=>
			{
				feedbackView.gameObject.SetActive(false);
				exerciseView.AssessmentButton.transform.localScale = Vector3.zero;
				exerciseView.AssessmentButton.transform.DOScale(1, 0.6f).SetEase(Ease.OutBack)
					.easeOvershootOrAmplitude = 3;
				exerciseView.AssessmentButton.gameObject.SetActive(true);

				virtualTeacherOnboardingView.ActivateWithButton(exerciseView.AssessmentButton,
					CharacterAudioIds.PracticeSucceeded, () =>
					{
						StartAssessmentFromPractice().Forget();
					}, false);
				
			});
		}

		private async UniTask StartAssessmentFromPractice()
		{
			Lesson lesson = gradeDataProvider.LessonByExerciseId(exerciseConfig.Name);

			ExerciseResult result = await exerciseLaunchFactory
				.Create(exerciseConfig.Name, userService.Progress.PlayerCurrentBuilding.Value, null, lesson)
				.ExecuteAndWait();
			// The result of the newly launched assessment is passed on as the result of this
			// practice run.
			SetCompletionSourceResult(result);
		}

		/// <summary>
		/// This method starts the practice mode after a player fails an assessment
		/// </summary>
		/// <returns></returns>
		protected async UniTask StartPracticeMode()
		{
			// Progress is cleared so the following assessment starts fresh from the first
			// question.
			userService.SaveMinigameInteractionProgress(exerciseConfig.Id, 0, 0, 0, 0);

			// Practice needs logged assessment mistakes to build its questions; without any, the
			// flow ends as failed and saves no progress.
			if (userService.Progress.AssessmentInteractionMistakes.Count > 0)
			{
				ExerciseResult result = await practiceLaunchFactory.Create(exerciseConfig.ExerciseId).ExecuteAndWait();

				SetCompletionSourceResult(result);
			}
			else
			{
				// Exception, user failed badly (no mistakes logged)
				// We 'abort' the practice and re-enter the assessment
				await EndExercise(ExerciseResult.CompletionState.Incomplete, ExerciseResult.SuccessState.Failed, false);
			}
		}

		private void CheckPracticeModeVideoInteraction()
		{
			if (!IsPracticeMode)
				return;

			exerciseView.PracticeModeVideo.enabled = true;
			exerciseView.PracticeModeVideo.gameObject.SetActive(
				practiceModeConfig.HaveVideoInteraction(currentInteraction));
			// Listeners are cleared first so a question never starts several videos from one
			// click.
			exerciseView.PracticeModeVideo.onClick.RemoveAllListeners();
			exerciseView.PracticeModeVideo.onClick.AddListener(() =>
			{
				LaunchVideo(practiceModeConfig.GiveVideoInteraction(currentInteraction));
			});
		}

		private async void SetLastInteraction()
		{
			// The wait lets the video scene unload before the previous question's feedback data
			// and video button come back.
			await UniTask.Delay(1500);
			feedbackSystemController.SetInteractionData(lastInteractionData);
			exerciseView.PracticeModeVideo.gameObject.SetActive(true);
		}
		private void LaunchVideo(string interactionId)
		{
			// videoLaunched blocks a second video while one is playing; it is cleared when the
			// video completes.
			if (videoLaunched) return;
			videoLaunched = true;
			exerciseView.PracticeModeVideo.gameObject.SetActive(false);

			var videointeractionLaunchCommand =
				interactionLaunchFactory.Create(interactionId, currentInteraction == 0, 0, IsAssessment);
			videointeractionLaunchCommand.Execute()
				.Then(interactionData =>
				{
					(interactionData as WatchVideoInteractionData).isPracticeVideo = true;
					feedbackSystemController.SetInteractionData(interactionData);

					interactionData.StateRX.Where(x => x == InteractionState.Completed).First()
						.Subscribe(x =>
					{
						videoLaunched = false;
						videointeractionLaunchCommand.UnloadInteractionScene();
						SetLastInteraction();
					});
				}).Done();
		}


		#region ANALYTICS

		protected void TrackExerciseStarted(OrderedExerciseConfig exerciseConfig, bool isAlreadyCompleted)
		{
			var ev = new ExerciseStartedTrackEvent(exerciseConfig.Id, launchArgs?.BuildingId, exerciseConfig.ExerciseType, isAlreadyCompleted);
			eventDispatcher.DispatchEvent(ev);

			eventDispatcher.DispatchEvent(new LearnerStartedBubbleEvent
			{
				BubbleId = exerciseConfig.Id,
				BubbleType = bubbleType,
				PreviouslyCompleted = isAlreadyCompleted,
				Lesson = launchArgs?.Lesson,
			});
		}

		protected void TrackQuestionAnswered(BaseInteractionData interaction)
		{
			var playDuration = DateTime.Now - interactionStartedAt;
			Debug.Log($"[ExerciseController] Play duration of this interaction: {playDuration.TotalSeconds} seconds.");

			var ev = new QuestionAnsweredTrackEvent(
				exerciseConfig.Id,
				launchArgs?.BuildingId,
				interaction.Id,
				exerciseConfig.ExerciseType,
				interaction.TotalLives,
				interaction.TotalLives - interaction.MistakesMade,
				interaction.MistakesMade,
				0,
				0,
				interaction.IsSuccess
			);

			eventDispatcher.DispatchEvent(ev);

			var answeredInteractionEvent = new LearnerAnsweredInteractionEvent
			{
				BubbleId = exerciseConfig.Id,
				BubbleType = bubbleType,
				InteractionId = interaction.Id,
				InteractionType = interaction.InteractionType,
				InteractionCode = interaction.InteractionCode,
				MistakesMade = interaction.MistakesMade,
				IsSuccess = interaction.IsSuccess,
				PreviouslyCompleted = isInitiallyCompleted,
				Lesson = launchArgs?.Lesson,
				PlayDuration = playDuration
			};
			// Analytics ids come from each interaction type; a failure there is logged and the
			// event is still sent without them.
			try
			{
				answeredInteractionEvent.AnalyticsId = interaction.GetAnalyticsId();
				answeredInteractionEvent.AdditionalAnalyticsData = interaction.GetAdditionalAnalyticsData();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}

			eventDispatcher.DispatchEvent(answeredInteractionEvent);
		}

		protected void TrackExerciseEnded(ExerciseEndedTrackEvent.ExerciseOutcome outcome, bool isFirstTimeWin, int initialScore, int newScore, int attemptsAccumulated)
		{
			var playDuration = DateTime.Now - exerciseStartedAt;
			Debug.Log($"[ExerciseController] Play duration of this exercise: {playDuration.TotalSeconds} seconds.");

			var ev = new ExerciseEndedTrackEvent(exerciseConfig.Id, launchArgs?.BuildingId, exerciseConfig.ExerciseType,
				outcome, newScore, isFirstTimeWin, initialScore, attemptsAccumulated);
			eventDispatcher.DispatchEvent(ev);

			// Quitting sends an exited event; win and loss send a completed event with the success
			// flag.
			if (outcome == ExerciseEndedTrackEvent.ExerciseOutcome.Quit)
			{
				eventDispatcher.DispatchEvent(new LearnerExitedBubbleEvent
				{
					BubbleId = exerciseConfig.Id,
					BubbleType = bubbleType,
					PreviouslyCompleted = isInitiallyCompleted,
					Lesson = launchArgs?.Lesson,
					PlayDuration = playDuration
				});
			}
			else
			{
				eventDispatcher.DispatchEvent(new LearnerCompletedBubbleEvent
				{
					BubbleId = exerciseConfig.Id,
					BubbleType = bubbleType,
					IsSuccess = outcome == ExerciseEndedTrackEvent.ExerciseOutcome.Win,
					PreviouslyCompleted = isInitiallyCompleted,
					MistakesMade = attemptsAccumulated,
					Lesson = launchArgs?.Lesson,
					PlayDuration = playDuration
				});

			}
		}

		#endregion

		private void OnDestroy()
		{
			// Images cached by the exercise's interactions are freed when the scene closes.
			ImageLoadUtils.ClearImagesCache();
			ImageLoadUtils.ClearUnmanagedTextures();
			interactionItemProvider.ClearUnmanagedTextures();

			// These cleanups prevent double subscriptions between build & exercise scene 
			// because there we inherit from this controller and during the game launch build can be non-dynamic/loaded initially from build scene.
			eventDispatcher.RemoveEventListener<CompleteExerciseEvent>(HandleCompleteExerciseEvent);
			
			eventDispatcher.RemoveEventListener<ExerciseCloseRequestedEvent>(HandleExerciseCloseRequestedEvent);
		}
	}
}

/*
 * Runs the reading programme's gameworld on top of the GameworldController base. On load, it wires
 * the card-reward pool and callbacks, shows the next-grade and diploma buttons when the grade is
 * already finished, activates scene objects for unlocked major upgrades, and then checks for a
 * diploma to award. Unlocking a major upgrade, or finishing a building, runs a shared flow. That
 * flow fans out any minor-upgrade cards not yet in the matching stack, plays each card's audio in
 * turn, and then adds the cards to the stack. Card stacks are chosen by the major upgrade's
 * position in the building's list, so cardRewardView.Stacks must line up index-for-index with that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.HUD;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Gameworld.Reading
{
	public class GameworldReadingController : GameworldController
	{
		[Inject] private GameworldReadingView view;
		[Inject] private MinorUpgradeOptionsView minorUpgradeOptionsView;
		[Inject] private CardRewardView cardRewardView;
		[Inject] private GameworldData gameworldData;

		[Inject] private IUserDataProvider userDataProvider;
		[Inject] private IUserService userService;
		[Inject] private CardRewardController cardRewardController;
		[Inject] private CardRewardConfigProvider cardRewardConfigProvider;
		[Inject] private IGradeDataProvider gradeDataProvider;
		[Inject] private VirtualTeacherOnboardingView virtualTeacherOnboardingView;
		[Inject] private CharacterAudioIds characterAudioIds;
		[Inject] private HUDController hudController;
		[Inject] private ProgrammeLibrary programmeLibrary;
		[Inject] private ProgressProvider progressProvider;



		protected override async UniTask LoadProgrammeSpecificAssets()
		{
			await UniTask.CompletedTask;
		}

		/// <summary>
		/// The card-reward controller is given its config and initialised before the base load, so
		/// its stacks exist before any reward flow can reach them.
		/// </summary>
		protected override async UniTask OnGameworldLoaded()
		{
			view.AssignCardRewardPool(cardRewardView.CardRewardsPool);
			
			cardRewardController.SetCardRewardConfigProvider(cardRewardConfigProvider);
			cardRewardController.Init();

			var (
				userProfile,
				programmeProgress,
				playerProgress,
				currentGrade,
				gradeId,
				playerCompletedGrade,
				currProgrammeId
			) = await GetUserAndProgrammeData();
			// Only a grade that is both completed and already awarded shows these buttons here; a
			// newly completed grade is handled by AwardDiplomaIfEligible after the base load.
			if (playerCompletedGrade && playerProgress.AwardedDiplomaForGrade(gradeId))
			{
				hudController.InitNextGradeButton().Forget();
				hudController.ShowDiplomaButtonAfterCelebration().Forget();
			}

			Subscribe();

			InitUnlockedMajorUpgrades();

			await base.OnGameworldLoaded();

			await AwardDiplomaIfEligible();
		}

		private void Subscribe()
		{
			// The base class calls these delegates and the Rx stream; the subscription is disposed
			// together with this component through AddTo(this).
			CreateMinorUpgradeGameObjectsFunc = strList => view.CreateMinorUpgradeGameObjects(strList);
			OnMinorRewardsShownRx.Subscribe(rewardGameObjects =>
			{
				PlaySoundAndAnimationFor(rewardGameObjects).Forget();
			}).AddTo(this);
			
			OnRewardTappedFunc = async (tappedRewardGO) =>
			{
				await ChooseReward(tappedRewardGO);
			};
		}

		// this method is from the MAU window onto the Gameworld
		private async UniTask PlayVoiceOverMajorUpgrade(string majorUpgradeId)
		{
			var audioId = characterAudioIds.GetMAUIntro(majorUpgradeId);

			// NOTE: Blocking is added to prevent double-taps of the Unlock Major Upgrade button and
			// also to provide a tiny bit of a break before the virtual teacher pops up and speaks
			await virtualTeacherOnboardingView.BlockAndDelay();
			await virtualTeacherOnboardingView.ActiveWithSound(audioId);
		}

		/// <summary>
		/// Plays each card's sound and animation one after another. All buttons stay
		/// non-interactable for the whole run. For two cards with 1.5 s of audio, this waits at
		/// least 0.2 + 2 × (1.5 + 0.5) = 4.2 s, plus the time Tapped itself takes.
		/// </summary>
		protected async UniTask PlaySoundAndAnimationFor(List<GameObject> rewardGameObjects)
		{
			foreach (var rewardGO in rewardGameObjects)
			{
				rewardGO.GetComponent<Button>().interactable = false;
			}

			await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
			foreach (var rewardGO in rewardGameObjects)
			{
				await rewardGO.GetComponent<CardReward>().Tapped();
				
				rewardGO.GetComponent<RandomButtonFeedback>().PlayRandomAnimation();
				await UniTask.Delay(TimeSpan.FromSeconds(rewardGO.GetComponent<CardReward>().AudioLength + 0.5f));
			}
			
			foreach (var rewardGO in rewardGameObjects)
			{
				rewardGO.GetComponent<Button>().interactable = true;
			}

			
		}

		/// <summary>
		/// Shows minor upgrades for the building's last major upgrade before the base class moves
		/// on. The building must have at least one major upgrade, or the index on the next lines
		/// goes to -1.
		/// </summary>
		public override async UniTask UnlockNextBuildingProcess(int currentBuildingIndex)
		{
			var currentGrade = Grade.IdFromNumber(userService.Progress.PlayerGrade.Value);

			var majorUpgrades = gradeDataProvider.Grades
				.FirstOrDefault(x => x.GradeId.Equals(currentGrade)).Buildings
				.First(x => x.BuildingId.Equals(userService.Progress.PlayerCurrentBuilding.Value)).MajorUpgrades;

			var lastMajorUpgrade = majorUpgrades[majorUpgrades.Count - 1];

			await UniTask.Delay(TimeSpan.FromSeconds(0.5f));
			await ShowNewMinorUpgrades(lastMajorUpgrade.MajorUpgradeId);
			
			await base.UnlockNextBuildingProcess(currentBuildingIndex);
		}

		public async UniTask ShowNewMinorUpgrades(string majorUpgradeId)
		{
			var currentGrade = Grade.IdFromNumber(userService.Progress.PlayerGrade.Value);

			var majorUpgrades = gradeDataProvider.Grades
				.FirstOrDefault(x => x.GradeId.Equals(currentGrade)).Buildings
				.First(x => x.BuildingId.Equals(userService.Progress.PlayerCurrentBuilding.Value)).MajorUpgrades;

			// First throws if majorUpgradeId is not in the current building's list.
			var currentMajorUpgrade= majorUpgrades.First(x => x.MajorUpgradeId.Equals(majorUpgradeId));
			
			var minorUpgrades = currentMajorUpgrade.MinorUpgrades;

			if (minorUpgrades == null || minorUpgrades.Count == 0)
			{
				// no MAUs to animate out in the stack for this major upgrade
				return;
			}
			
			// The position in the list picks the card stack, so Stacks[0] belongs to the first
			// major upgrade.
			var currentMajorUpgradeIndex = majorUpgrades.IndexOf(currentMajorUpgrade);
			var stack = cardRewardView.Stacks[currentMajorUpgradeIndex];

			// Skips cards already in the stack. For minor upgrades A, B and C with A already
			// stacked, only B and C are shown, and they are added as C and then B.
			var rewardIds = new List<string>();
			foreach (var minorUpgrade in minorUpgrades)
			{
				if (!stack.ContainsCard(minorUpgrade.MinorUpgradeId))
				{
					rewardIds.Add(minorUpgrade.MinorUpgradeId);
				}
			}

			if (rewardIds.Count > 0)
			{
				// Not awaited, so the stacks start sliding out while the new cards are created and
				// shown.
				cardRewardView.AnimtateStacksStaggeredOut(0.4f).Forget();
				
				var minorUpgradeGameObjects = view.CreateMinorUpgradeGameObjects(rewardIds);
				minorUpgradeOptionsView.gameObject.SetActive(true);
				await minorUpgradeOptionsView.ShowRewards(minorUpgradeGameObjects);
				await PlaySoundAndAnimationFor(minorUpgradeGameObjects);

				await cardRewardView.AnimtateStacksStaggeredIn(0.3f);

				// add the MAUs to their respective stack
				// Iteration is in reverse direction so as to display the Card according to the improved UX
				for (var index = minorUpgradeGameObjects.Count - 1; index >= 0; index--)
				{
					var minorUpgradeGameObject = minorUpgradeGameObjects[index];
					await cardRewardController.AddCardToStack(stack, minorUpgradeGameObject.GetComponent<CardReward>(), 0.22f);
				}
			}
		}

		private async UniTask ChooseReward(GameObject rewardGO)
		{
			await minorUpgradeOptionsView.TweenDown(rewardGO);

			var minorUpgradePosTarget = minorUpgradeOptionsView.GetComponent<RectTransform>().position;
			await rewardGO.transform.DOMove(minorUpgradePosTarget, 0.3f);
			await UniTask.Delay(TimeSpan.FromSeconds(0.1f));
			
			// Tapped is not awaited here; the fixed delay below, which is the audio length plus
			// 0.5 s, is what holds the sequence before the feedback is reset.
			rewardGO.GetComponent<CardReward>().Tapped();
			rewardGO.GetComponent<RandomButtonFeedback>().PlayRandomAnimation();
			
			await UniTask.Delay(TimeSpan.FromSeconds(rewardGO.GetComponent<CardReward>().AudioLength + 0.5f));
			rewardGO.GetComponent<RandomButtonFeedback>().Reset();
			
			// collapse reward options and add this card to the current stack
			var currentMajorUpgradeIndex = upgradeInfoProvider.GetCurrentMajorUpgradeIndex();
			// The stack index comes from the base class's upgrade info, not from a major-upgrade
			// id, so this follows whichever upgrade is current at tap time.
			var stack = cardRewardView.Stacks[currentMajorUpgradeIndex];
			await cardRewardController.AddCardToStack(stack, rewardGO.GetComponent<CardReward>());
		}
		
		public GameworldStoryView GetCurrentStory()
		{
			return GetCurrentSegmentView().GetComponent<GameworldStoryView>();
		}

		private void InitUnlockedMajorUpgrades()
		{
			// Returns the first story object whose name contains the key as a substring, so a key
			// "Roof" also matches "Roof_01". It returns null when nothing matches.
			GameObject FindUpgradeGameObjectByName(string name)
			{
				foreach (var upgradeGO in GetCurrentStory().majorUpgradeObjects)
				{
					if (upgradeGO.name.IndexOf(name) != -1)
					{
						return upgradeGO;
					}
				}

				// not found, but that's allright
				return null;
			}
			
			var currentBuilding = userService.Progress.PlayerCurrentBuilding.Value;
			var majorUpgrades = userService.Progress.Grades[Grade.IdFromNumber(userService.Progress.PlayerGrade.Value)].Buildings[currentBuilding].MajorUpgrades;
			
			// Only switches unlocked upgrades on; objects for locked upgrades are left as the
			// scene has them.
			foreach (var majorUpgradeKey in majorUpgrades)
			{
				if (majorUpgradeKey.Value.IsLocked) continue;
				var upgradeGO = FindUpgradeGameObjectByName(majorUpgradeKey.Key);
				if (upgradeGO != null) upgradeGO.SetActive(true);
			}
		}

		protected override bool ShouldMajorUpgradeBeUnlocked()
		{
			var building = userService.CurrentBuildingConfig;
			// One unlocked entry is not counted as purchased. With 3 unlocked upgrades and 3
			// completed assessments, the result is 2 < 3, which is true.
			var numMauPurchased = upgradeInfoProvider.GetUnlockedMajorUpgradesForBuilding(building).Count() - 1;
			var numMauAvailabile = building.Assessments.Count(assessment => assessment.IsCompleted);
			return numMauPurchased < numMauAvailabile;
		}
		
		protected override async UniTask UnlockMajorUpgrade()
		{
			Debug.Log($"[{this.GetType().Name}] Unlocking Major upgrade!");

			SetInteractivity(false);
			
			// NOTE: Adding a frame-skip to prevent other interactivity related issues
			await UniTask.DelayFrame(1);
			// Interactivity is cleared again after the frame skip, in case something re-enabled it
			// during that frame.
			SetInteractivity(false);
			
			// setting to center of screen so that unlocking feels more special
			majorUpgradeButton.transform.position = new Vector3(Screen.width / 2, Screen.height / 2,
				majorUpgradeButton.transform.position.z);

			// add a bit of dramatic suspense ;)
			await UniTask.Delay(TimeSpan.FromSeconds(1.2f));

			// The current id drives the card reveal and the gift, while the voice-over below uses
			// the next id.
			var mauData = GetMajorUpgradeData();
			await ShowNewMinorUpgrades(mauData.currentId);
			
			await ActivateUpgradeGift(majorUpgradeButton, mauData, OnOpenedRewardMajorRx, OnMajorUpgradeReceivedRx);

			await PlayVoiceOverMajorUpgrade(mauData.nextId);

			// With the flag set, controls come back at once; otherwise CheckUnlockNextBuilding
			// decides what follows.
			if (featureFlags.UnlockAllGames)
			{
				SetInteractivity(true);
			}
			else
			{
				CheckUnlockNextBuilding();
			}
			
			// Called here as well as on load, so a grade finished by this unlock is awarded
			// without a scene reload.
			await AwardDiplomaIfEligible();


		}
		
		private async UniTask AwardDiplomaIfEligible()
		{
			var (
				userProfile,
				programmeProgress,
				playerProgress,
				currentGrade,
				gradeId,
				playerCompletedGrade,
				currProgrammeId
			) = await GetUserAndProgrammeData();
		
			// Marking the diploma as awarded makes later calls skip the award, so repeat calls on
			// load and after each unlock give it once.
			var playerHasDiploma = playerProgress.AwardedDiplomaForGrade(gradeId);

			// Check if user has just completed now
			if (playerProgress.CompletedGrade(gradeId) && !playerHasDiploma)
			{
				hudController.AwardDiploma();
				playerProgress.MarkDiplomaForGradeAsAwarded(gradeId);
			}
		}

		/// <summary>
		/// Gathers profile, progress and grade data in one pass. Progress for the user is looked up
		/// by the player GUID within the current programme's progress, and playerCompletedGrade
		/// reflects the state at the moment of the call.
		/// </summary>
		private async Task<(
			UserProfileData userProfile,
			IProgrammeProgressProvider programmeProgress,
			UserProgressData playerProgress,
			Grade currentGrade,
			string gradeId,
			bool playerCompletedGrade,
			string currProgrammeId
		)> GetUserAndProgrammeData()
		{
			var userProfile = userService.Profile;
			var programmeProgress = await progressProvider.GetProgressForCurrentProgramme();
			var playerProgress = await programmeProgress.GetProgressForUser(userProfile.PlayerGuid.Value);
			var currentGrade = userService.CurrentGradeConfig;
			var gradeId = currentGrade.GradeId;
			var playerCompletedGrade = playerProgress.CompletedGrade(gradeId);
			var currProgrammeId = programmeLibrary.CurrentProgramme.Id;

			return (
				userProfile,
				programmeProgress,
				playerProgress,
				currentGrade,
				gradeId,
				playerCompletedGrade,
				currProgrammeId
			);
		}
	}
}

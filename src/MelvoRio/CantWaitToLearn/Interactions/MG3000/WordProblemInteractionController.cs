/*
 * Runs the general word-problem minigame: phase 1 is solved by dragging items between slots and
 * phase 2 by typing the result on a keypad. Init fills data from configured equation numbers or
 * from a freshly generated equation, hands data to the view, then sizes the keypad from the digit
 * count of the answer. Subscribe routes drags, the view's phase-one submission and the keypad
 * submit into CheckAnswer, all gated by currentPhase. When phase 2 begins, CheckAnswer awaits the
 * view's transition and replays instructions, which the PlayInstructions override picks per phase,
 * preferring instruction ids set in data.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.DragAndDrop;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
	public class WordProblemInteractionController : BaseInteractionController<WordProblemInteractionData>
	{
		[Inject] private MathHelper mathHelper;
		[Inject] protected WordProblemInteractionView view;
		[Inject] protected KeypadController keypadController;
		[Inject] private EquationOperator equationOperator;

		/// <summary>
		/// 1 for dragging, 2 for the keypad, and 3 after a correct phase-2 answer. PlayInstructions
		/// and the drag and submit filters all branch on it.
		/// </summary>
		private int currentPhase = 1;
		private ButtonPosNegFeedback lastClickedButton;

		protected override async UniTask Init()
		{
			GenerateInteraction();

			await view.Init(data, equationOperator);
			await InitAndPositionKeyboard();
		}

		private void GenerateInteraction()
		{
			EntryEquation entryEquation;
			// Configured numbers take precedence over generation and need at least two entries.
			// Only generated numbers are written back into data.
			if (data.EquationNumbers != null)
			{
				entryEquation = new EntryEquation(data.EquationNumbers[0], equationOperator, data.EquationNumbers[1]);
			}
			else
			{
				var equationSettings = new Exercise.Model.EquationSettings(data.MinValue < 0, false, data.MinValue < 0, data.AllowCarryOverOrBorrowing, data.MinValue, data.MaxValue);
				entryEquation = mathHelper.GenerateEquation(equationOperator, equationSettings);
				data.EquationNumbers = entryEquation.Numbers.ToList();
			}

			// Int Random.Range excludes its upper bound, so any asset index can be picked; the
			// list must not be empty.
			data.ItemAssetName = data.AvailableItemAssets[UnityEngine.Random.Range(0, data.AvailableItemAssets.Count)];
			data.Objective = (int)entryEquation.GetAnswer();

			if (equationOperator == EquationOperator.plus)
			{
				// Mathf.Max keeps the upper bound from falling below Objective. Objective 7 with
				// MaxValue 15 gives 7 to 14 draggables, while Objective 16 with MaxValue 15 gives
				// Range(16, 16), which yields 16.
				data.NumberOfDraggables = UnityEngine.Random.Range(data.Objective, Mathf.Max(data.Objective, data.MaxValue));
			}
			else if (equationOperator == EquationOperator.minus)
			{
				// Subtraction starts from the first number, so 9 - 4 shows 9 items. For other
				// operators, NumberOfDraggables keeps whatever data already held.
				data.NumberOfDraggables = data.EquationNumbers[0];
			}

			// These are set before any instruction plays, so the provider's targetNumber variables
			// speak this equation.
			if (instructionProvider is MathInstructionProvider)
			{
				var mathInstructionProvider = instructionProvider as MathInstructionProvider;
				mathInstructionProvider.SetPlayableAudioVar("targetNumber1", data.EquationNumbers[0]);
				mathInstructionProvider.SetPlayableAudioVar("targetNumber2", data.EquationNumbers[1]);
			}
		}

		/// <summary>
		/// Phase 1 prefers FirstInstructionId and then ignores the passed entries and flags. Phase
		/// 2 ignores all arguments and uses SecondInstructionId or the provider's phase-two
		/// entries; it plays nothing unless the provider is a WordProblemInstructionProvider. Later
		/// phases play nothing.
		/// </summary>
		protected override void PlayInstructions(System.Collections.Generic.List<IPlayableEntry> playableEntries = null, bool allowRepeat = true, bool storeAsPreviousPlayedEntry = true)
		{
			switch (currentPhase)
			{
				case 1:
					if (!string.IsNullOrEmpty(data.FirstInstructionId))
					{
						base.PlayInstructions(instructor.GetInstructionsFromIds(new List<string>() { data.FirstInstructionId }));
					}
					else
					{
						base.PlayInstructions(playableEntries, allowRepeat, storeAsPreviousPlayedEntry);
					}
					break;
				case 2:
					if (instructionProvider is WordProblemInstructionProvider)
					{
						var wordProblemInstructionProvider = instructionProvider as WordProblemInstructionProvider;
						if (!string.IsNullOrEmpty(data.SecondInstructionId))
						{
							base.PlayInstructions(instructor.GetInstructionsFromIds(new List<string>() { data.SecondInstructionId }));
						}
						else
						{
							base.PlayInstructions(wordProblemInstructionProvider.GetPhaseTwoInstructionEntries());
						}
					}
					break;
				default:
					break;
			}
		}

		private async UniTask InitAndPositionKeyboard()
		{
            // One frame passes before the slot positions are read from the view set up in Init.
            await UniTask.DelayFrame(1);

			// An Objective of 12 has two digits, so SetOptions gets a length of 2 along with the
			// answer slot positions.
			var digitsInSolution = MathHelper.GetDigitsInNumber(data.Objective);
			var lengthOfSolution = digitsInSolution.Count;

			keypadController.SetOptions(lengthOfSolution, false, null, view.AnswerSlotGroup.GetPositionOfSlots());
		}

		protected override void Subscribe()
		{
			base.Subscribe();

			// answers dragging
			foreach (var answer in view.Draggables)
			{
				// Only counts in phase 1 and before completion. The item is taken out of the slot
				// it occupies and reparented to TempDragParent, with slot grid layouts off while
				// it moves.
				answer.OnDragEventRX.TakeUntilDestroy(this).Where(evt => currentPhase == 1 && !isCompleted && evt == DragEventType.OnBegin).Subscribe((_) =>
				{
					view.ToggleGridLayoutsInSlots(false);
					view.Slots[answer.AddedToSlotIndex.Value].RemoveAnswerFromSlot(answer);
					answer.transform.SetParent(view.TempDragParent);

					audioController.PlayOneShot(Audio.AudioIds.Click);
				}).AddTo(this);

				// Layouts come back on before placement. The item then drops into the slot under
				// it or returns to SourceSlot.
				answer.OnDragEventRX.TakeUntilDestroy(this).Where(x => currentPhase == 1 && !isCompleted && x == DragEventType.OnEnd).Subscribe(async (x) =>
				{
					answer.ScaleDown();
					view.ToggleGridLayoutsInSlots(true);
					
                    var closestSlot = GetSlotUnderAnswer(answer);
					if (closestSlot == null)
					{
						view.SourceSlot.AddAnswerToSlot(answer, true);
					}
					else
					{
						closestSlot.AddAnswerToSlot(answer, true);
					}
				});
			}


			// complete phase 1
			view.SubmittedPhaseOneAnswerRx.Where(_ => currentPhase == 1).Subscribe(answer =>
			{
				CheckAnswer(answer);
			}).AddTo(this);

			// complete phase 2
			keypadController.OnSubmitButton.Where(_ => currentPhase == 2).Subscribe(_ =>
			{
				// A submit with no entered number is ignored rather than counted.
				if (keypadController.GetEnteredNumber() == null)
					return;

				CheckAnswer(keypadController.GetEnteredNumber().Value);
			}).AddTo(this);

			// This stream is not phase-gated, so the answer view tracks every keypad change.
			keypadController.EnteredNumberRx.Subscribe(view.UpdateAnswerViewWithUserInput).AddTo(this);
		}

		/// <summary>
		/// Reports through the base SubmitAnswer and shows feedback. A wrong phase-2 entry is
		/// cleared once, after 0.6 seconds, by a timer disposed together with this controller.
		/// </summary>
		protected void OnActionSubmitted(bool isCorrect)
		{
			SubmitAnswer(isCorrect);
			view.ShowFeedback(isCorrect);

			if (!isCorrect && currentPhase == 2)
			{
				Observable.Interval(TimeSpan.FromSeconds(0.6f)).Take(1).Subscribe((x) =>
				{
					keypadController.Clear();
				}).AddTo(this);
			}
		}

		/// <summary>
		/// Plus expects the sum in both phases. Other operators expect the second number in phase 1
		/// and the result in phase 2: 9 - 4 expects 4 dragged, then 5 typed.
		/// </summary>
		protected async void CheckAnswer(int answer)
		{
			var isCorrect = false;
			if (equationOperator == EquationOperator.plus)
			{
				isCorrect = answer == data.Objective;
			}
			else
			{
				if (currentPhase == 1)
				{
					isCorrect = answer == data.EquationNumbers[1];
				}
				else
				{
					isCorrect = answer == data.Objective;
				}
			}

			view.ShowFeedback(isCorrect);
			OnActionSubmitted(isCorrect);

			if (isCorrect)
			{
				// Incremented before the phase-2 branch, so the PlayInstructions call below takes
				// its case 2.
				currentPhase++;

				if (currentPhase == 2)
				{
					// Current instructions stop first, and the phase-two instructions start only
					// after the view's transition has finished.
					instructor.StopInstructions();
					await view.ShowPhaseTwo();

					PlayInstructions();
				}
			}
		}

		/// <summary>
		/// Returns the first slot, in view.Slots order, whose rect holds the drop point once it is
		/// converted into that slot's local space. Returns null if no slot holds it.
		/// </summary>
		private MultipleDragAndDropSlot GetSlotUnderAnswer(DragAndDropAnswer answer)
		{
			foreach (var slot in view.Slots)
			{
					Vector2 localPosition = slot.RectTransform.InverseTransformPoint(answer.LastDropPosition);
					if (slot.RectTransform.rect.Contains(localPosition))
					{
						return slot;
					}
			}

			return null;
		}
	}
}

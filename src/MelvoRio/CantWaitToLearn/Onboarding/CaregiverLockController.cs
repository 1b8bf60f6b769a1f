/*
 * Runs a caregiver gate where the user must tap shape buttons in the exact order given by a
 * randomly chosen instruction. Start wires the view's tap and cancel streams, builds six fixed
 * shape maps and picks an instruction. RequestLockAndWaitForResult then shows the view and polls
 * each frame until a correct answer (signalled after the feedback animation) or a cancellation
 * sets the result. Each tap appends to userTaps and lights the next toggle. A full-length wrong
 * sequence resets the state after one second, choosing a fresh instruction and reshuffling, so
 * userTaps, currentToggleIndex and currentInstruction are shared by all these paths.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Audio;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Exercise;
using System.Linq;
using Cysharp.Threading.Tasks;
using System.Threading;
using System;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class CaregiverLockController : MonoBehaviour
    {
        /// <summary>
        /// None means the request is still pending; the wait loop ends once either of the other
        /// values is assigned.
        /// </summary>
        public enum LockResult { None, Correct, Canceled }

        public IReactiveProperty<bool> FinishedEnteredNumbersRx { get; set; } = new ReactiveProperty<bool>(false);
        public IReactiveProperty<bool> CorrectCaregiverAge { get; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// OnCorrectAnswer fires as soon as the sequence matches, while
        /// OnCorrectAnswerAfterFeedback fires only after the positive feedback has finished, and
        /// only the latter resolves a pending lock request.
        /// </summary>
        public Subject<bool> OnCorrectAnswer { get; private set; } = new Subject<bool>();
        public Subject<bool> OnCorrectAnswerAfterFeedback { get; private set; } = new Subject<bool>();
        public Subject<Unit> OnCancellation { get; private set; } = new Subject<Unit>();

        [SerializeField] private List<ShapesMap> shapesMaps = new List<ShapesMap>();
        [SerializeField] private List<Shape> userTaps = new List<Shape>();

        /// <summary>
        /// Replaced on every tap after cancelling the old one, so a tap during a pending one-second
        /// reset delay ends that delay early through its catch path.
        /// </summary>
        private CancellationTokenSource delayCancellation;
        private bool canInteract = true;

        [Inject]
        private CaregiverLockView view;
        [Inject]
        private AudioController audioController;
        [InjectOptional]
        private ExerciseInteractionBlockView interactionBlocker;

        /// <summary>
        /// PopulateInstructionMap must run before InitialiseInstructions, because picking from an
        /// empty shapesMaps would index an empty list and throw.
        /// </summary>
        void Start()
        {
            Subscribe();
            PopulateInstructionMap();
            InitialiseInstructions();
        }

        public async UniTask<LockResult> RequestLockAndWaitForResult(bool canCancel = false)
        {
            LockResult result = LockResult.None;

            // Take(1) ends the subscription after the first value, and AddTo ties a subscription
            // that never fires to this component's lifetime.
            OnCorrectAnswerAfterFeedback.Take(1).Subscribe(_ => result = LockResult.Correct).AddTo(this);

            ShuffleAndDisplayShapes();
            view.gameObject.SetActive(true);

            // Without canCancel no cancellation listener is attached, so only a correct answer can
            // end the wait.
            if (canCancel)
            {
                OnCancellation.Take(1).Subscribe(_ => result = LockResult.Canceled).AddTo(this);
                view.AllowCancellation();
            }

            await UniTask.WaitUntil(() => { return result != LockResult.None; });

            // On cancel, taps and toggles are cleared so the next request starts fresh, and
            // ResetToggles also picks a new instruction; on the correct path HandleShapeTap has
            // already cleared userTaps.
            if (result == LockResult.Canceled)
            {
                userTaps.Clear();
                ResetToggles();
            }

            view.gameObject.SetActive(false);

            return result;
        }

        private void Subscribe()
        {
            view.OnCancellationRx.Subscribe(_ =>
            {
                this.OnCancellation.OnNext(Unit.Default);
            }).AddTo(this);

            view.OnShapeTapRx.Subscribe(tappedShape =>
            {
                HandleShapeTap(tappedShape);
            }).AddTo(this);
        }

        private void PopulateInstructionMap()
        {
            shapesMaps.Add(GenerateShapesMap("caregiver-lock-instruction01", ShapeType.Circle, ShapeSize.Large, 2, ShapeType.Square, ShapeSize.Large, 4));
            shapesMaps.Add(GenerateShapesMap("caregiver-lock-instruction02", ShapeType.Circle, ShapeSize.Small, 4, ShapeType.Triangle, ShapeSize.Small, 5));
            shapesMaps.Add(GenerateShapesMap("caregiver-lock-instruction03", ShapeType.Triangle, ShapeSize.Large, 3, ShapeType.Square, ShapeSize.Small, 2));
            shapesMaps.Add(GenerateShapesMap("caregiver-lock-instruction04", ShapeType.Triangle, ShapeSize.Small, 3, ShapeType.Square, ShapeSize.Large, 1));
            shapesMaps.Add(GenerateShapesMap("caregiver-lock-instruction05", ShapeType.Circle, ShapeSize.Large, 1, ShapeType.Square, ShapeSize.Small, 3));
            shapesMaps.Add(GenerateShapesMap("caregiver-lock-instruction06", ShapeType.Circle, ShapeSize.Small, 2, ShapeType.Triangle, ShapeSize.Large, 2));
        }

        /// <summary>
        /// Puts FirstShapeTimes copies of the first shape before SecondShapeTimes copies of the
        /// second, so instruction01 yields two large circles followed by four large squares. This
        /// order matters because the check compares position by position.
        /// </summary>
        private ShapesMap GenerateShapesMap(string id, ShapeType FirstShape, ShapeSize FirstShapeSize,
                                            int FirstShapeTimes, ShapeType SecondShape, ShapeSize SecondShapeSize, int SecondShapeTimes)
        {
            List<Shape> shapes = new List<Shape>();
            shapes.AddRange(Enumerable.Repeat(new Shape(FirstShape, FirstShapeSize), FirstShapeTimes));
            shapes.AddRange(Enumerable.Repeat(new Shape(SecondShape, SecondShapeSize), SecondShapeTimes));

            var shapeMap = ScriptableObject.CreateInstance<ShapesMap>();
            shapeMap.ShapeMapId = id;
            shapeMap.Shapes = shapes;

            return shapeMap;
        }

        /// <summary>
        /// SequenceEqual compares element by element with Shape's Equals, so the right shapes in a
        /// different order count as wrong.
        /// </summary>
        private bool IsCorrectSequence(List<Shape> userTaps, List<Shape> correctSequence)
        {
            return userTaps.SequenceEqual(correctSequence);
        }

        /// <summary>
        /// True when no tapped shape occurs more often than in the target, with order ignored. For
        /// a target of [C,C,S,S,S,S], the taps [S,C] pass, while [C,C,C] fail because 3 &gt; 2.
        /// </summary>
        private bool IsPartialMatch(List<Shape> userTaps, List<Shape> correctSequence)
        {
            return userTaps.All(userTap => userTaps.Count(x => x.Equals(userTap)) <= correctSequence.Count(x => x.Equals(userTap)));
        }

        /// <summary>
        /// Sorting by a fresh Random.value key for each element produces a random order of the
        /// buttons' shapes.
        /// </summary>
        private void ShuffleAndDisplayShapes()
        {
            var shuffledShapes = view.shapeButtons
                .Select(sb => sb.shape)
                .OrderBy(x => UnityEngine.Random.value)
                .ToList();

            view.UpdateShapesAndInstruction(shuffledShapes);
        }

        /// <summary>
        /// Because this is async void, it returns to the tap stream at its first await, so further
        /// taps can arrive while the feedback or the reset delay is still pending.
        /// </summary>
        private async void HandleShapeTap(Shape tappedShape)
        {
            delayCancellation?.Cancel();
            delayCancellation = new CancellationTokenSource();

            userTaps.Add(tappedShape);
            UpdateToggles();

            var correctSequence = currentInstruction.Shapes;

            if (IsCorrectSequence(userTaps, correctSequence))
            {
                Debug.Log("Correct sequence");

                OnCorrectAnswer.OnNext(true);
                await view.displayTextsPanelScr.PositiveFeedback(true, 1.1f);
                OnCorrectAnswerAfterFeedback.OnNext(true);
                userTaps.Clear();
            }
            else if (userTaps.Count < correctSequence.Count && IsPartialMatch(userTaps, correctSequence))
            {
                // Fewer taps than needed and no shape over-tapped: the taps are kept so the user
                // can continue. Wrong order is only caught once the sequence is full.
                Debug.Log("Partial match");
                // Nothing, for now.
            }
            else
            {
                // Reached when a shape is over-tapped or a full sequence is wrong; only the
                // full-length case resets, so earlier mistakes keep accumulating until the count
                // matches.
                Debug.Log("Wrong sequence");
                if (userTaps.Count == correctSequence.Count)
                {
                    Debug.Log("Reseting instructions");

                    try
                    {
                        // If a new tap cancels this delay, the catch block performs the same reset
                        // at once instead of after one second.
                        await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: delayCancellation.Token);
                        ResetToggles();
                        InitialiseInstructions();
                        ShuffleAndDisplayShapes();
                        userTaps.Clear();
                    }
                    catch (OperationCanceledException)
                    {
                        ResetToggles();
                        InitialiseInstructions();
                        ShuffleAndDisplayShapes();
                        userTaps.Clear();
                    }
                }
            }
        }

        private void UpdateToggles()
        {
            // currentToggleIndex counts taps since the last reset; taps beyond the toggle array
            // length simply aren't shown.
            if (currentToggleIndex < view.shapeToggles.Length)
            {
                view.shapeToggles[currentToggleIndex].isOn = true;
                currentToggleIndex++;
            }
        }

        private void ResetToggles()
        {
            currentToggleIndex = 0;

            foreach (var toggle in view.shapeToggles)
            {
                toggle.isOn = false;
            }

            // Resetting also selects a new random instruction and resizes the visible toggles to
            // its length.
            InitialiseInstructions();
        }

        /// <summary>
        /// This stays null until InitialiseInstructions first runs in Start; HandleShapeTap and
        /// AutoFillCaregiverLock dereference it.
        /// </summary>
        private ShapesMap currentInstruction;
        private int currentToggleIndex = 0;
        private void InitialiseInstructions()
        {
            List<ShapesMap> tempMaps = new List<ShapesMap>();

            foreach (var shape in shapesMaps)
            {
                tempMaps.Add(shape);
            }

            if (currentInstruction != null)
            {
                currentInstruction = null;
            }

            // The integer overload of Random.Range excludes the maximum, giving an index of 0 to 5
            // over the six maps, so the same instruction can be picked again.
            currentInstruction = tempMaps[UnityEngine.Random.Range(0, tempMaps.Count)];

            // Shows one toggle per required tap, for example six for instruction01 and nine for
            // instruction02.
            view.InitializeToggles(currentInstruction.Shapes.Count);

            // The instruction text comes from the localization key equal to ShapeMapId, and
            // ForceMeshUpdate rebuilds the text mesh immediately.
            var localize = view.instructionText.GetComponent<Polyglot.LocalizedTextMeshProUGUI>();
            localize.Key = currentInstruction.ShapeMapId;

            view.instructionText.ForceMeshUpdate();
        }

        /// <summary>
        /// Each pass taps the shape at currentToggleIndex, which HandleShapeTap advances
        /// synchronously before its first await, so starting from zero walks the correct sequence
        /// 150 ms apart.
        /// </summary>
        private async UniTask AutoFillCaregiverLock()
        {
            var correctSequence = currentInstruction.Shapes;

            for (int i = 0; i < correctSequence.Count; i++)
            {
                HandleShapeTap(correctSequence[currentToggleIndex]);
                await UniTask.Delay(150);
            }
        }
    }
}

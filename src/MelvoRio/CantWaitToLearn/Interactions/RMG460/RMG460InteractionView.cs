/*
 * Builds the letter to trace and reports when it is done. Init picks the prefab that matches the
 * data's letter and case, places a copy at this view's origin and starts its first part with the
 * injected colors. It then forwards the letter's IsCompletedRX values as SubmittedAnswerRx events.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UniRx;
using MelvoRio.CantWaitToLearn.Colors;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class RMG460InteractionView : BaseInteractionView
    {
        public ISubject<int> SubmittedAnswerRx { get; } = new Subject<int>();
        
        [Inject]
        private readonly RuntimeColorProvider colorProviderInject;

        
        [SerializeField] private TraceableLettersCollection traceableLettersCollection;
        private TraceableLetter traceableLetter;

        public UniTask Init(RMG460InteractionData data)
        {
            // The letter matches ignoring case, and the case is checked separately through
            // char.IsUpper. Example: TargetLetter 'a' with case "Upper" matches the prefab whose
            // character is 'A'. Find gives null when no prefab matches.
            TraceableLetter letterPrefab = traceableLettersCollection.TraceableLetters.Find(letterData => 
                (letterData.CharacterId.ToString().Equals(data.TargetLetter.ToString(), System.StringComparison.InvariantCultureIgnoreCase) && char.IsUpper(letterData.Character) == data.TargetLetterIsUpperCase));
            traceableLetter = Instantiate(letterPrefab, transform);
            traceableLetter.transform.localPosition = Vector3.zero;
            // The letter's ButtonPosNegFeedback is stored in the inherited lastClickedButton
            // field.
            lastClickedButton = traceableLetter.GetComponentInChildren<ButtonPosNegFeedback>();

            traceableLetter.ShowFirstPart(colorProviderInject);
            Subscribe();
            return UniTask.CompletedTask;
        }

        private void Subscribe()
        {
            // The handler does not check x, so it emits 1 for every value the reactive property
            // pushes to it.
            traceableLetter.IsCompletedRX.Subscribe(x =>
                            {
                                SubmittedAnswerRx.OnNext(1);
                            })
                            .AddTo(this);
        }
    }
}

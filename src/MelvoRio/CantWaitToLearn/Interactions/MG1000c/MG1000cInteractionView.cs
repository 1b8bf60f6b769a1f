/*
 * Creates one number button per answer and reports clicks. Each clone is placed beside the prefab
 * under the prefab's parent, set to its answer, and pushes that answer into SubmittedAnswerRx for
 * the controller.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UniRx;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using TMPro;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000c
{
    public class MG1000cInteractionView : BaseInteractionView
    {
        [SerializeField] private NumberAnswerButton numberAnswerButtonPrefab;

        public ISubject<int> SubmittedAnswerRx = new Subject<int>();

        public async UniTask Init(MG1000cInteractionData data)
        {
            // Init numbers
            for (int i = 0; i < data.Answers.Count; i++)
            {
                int answer = data.Answers[i];
                // Cloning into the prefab's own parent makes the template's layout container hold
                // all buttons. For example, Answers [2, 9] gives two buttons.
                NumberAnswerButton numberAnswerButton = Instantiate(numberAnswerButtonPrefab, numberAnswerButtonPrefab.transform.parent);
                numberAnswerButton.Init(answer);

                // answer is captured per iteration, so each button emits its own value.
                // lastClickedButton is set before OnNext triggers the controller's feedback.
                numberAnswerButton.OnPointerClickAsObservable().Subscribe((eventData) => {
                    lastClickedButton = numberAnswerButton.GetComponent<ButtonPosNegFeedback>();
                    SubmittedAnswerRx.OnNext(answer);
                }).AddTo(this);
            }

            // Set Prefabs Inactive
            numberAnswerButtonPrefab.gameObject.SetActive(false);
        }
    }
}

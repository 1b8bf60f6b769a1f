/*
 * Displays an equation and the typed answer. Awake hides the label and slots until Init fills them
 * from the generated data. UpdateAnswerViewWithUserInput mirrors keypad input into the slots.
 * ShowFeedback plays feedback on the slot group, which has no per-answer buttons.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Utils;
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Interactions.MG11000
{
    public class EquationsInteractionView : BaseInteractionView
    {
        [SerializeField] private TMP_Text equationLabel;
        [SerializeField] private SingleDigitAnswerSlotGroup answerSlotGroup;
        public SingleDigitAnswerSlotGroup AnswerSlotGroup => answerSlotGroup;

        /// <summary>
        /// Hides the label and slots until Init runs, so no empty equation appears before
        /// generation.
        /// </summary>
        private void Awake()
        {
            equationLabel.gameObject.SetActive(false);
            answerSlotGroup.gameObject.SetActive(false);
        }

        public UniTask Init(EquationsInteractionData data, EquationOperator equationOperator)
        {
            equationLabel.gameObject.SetActive(true);
            answerSlotGroup.gameObject.SetActive(true);            
            // The slot count comes from the objective's digit count. The controller sizes the
            // keypad with the same count.
            answerSlotGroup.Init(MathHelper.GetDigitsInNumber(data.Objective).Count);
            // EquationNumbers needs at least two entries. For example, [7, 3] shows "7 <operator>
            // 3 = ", with the operator text coloured by ColorizeAsMathOperator.
            equationLabel.text = 
                $"{data.EquationNumbers[0]} " +
                $"{MathOperatorColorUtils.ColorizeAsMathOperator(MathHelper.GetOperatorInTextForm(equationOperator))} " +
                $"{data.EquationNumbers[1]} = ";
            
            // The base view's lastClickedButton points at the slot group, which has the only
            // feedback component here.
            lastClickedButton = answerSlotGroup.GetComponent<ButtonPosNegFeedback>();
            return UniTask.CompletedTask;
        }

        public void UpdateAnswerViewWithUserInput(string userInput)
        {
            // Null or empty input clears every slot; any other string is passed to Set.
            if (string.IsNullOrEmpty(userInput))
            {
                answerSlotGroup.Clear();
            }
            else
            {
                answerSlotGroup.Set(userInput);
            }
        }

        public void ShowFeedback(bool isCorrect)
        {
            answerSlotGroup.GetComponent<ButtonPosNegFeedback>().ShowFeedback(isCorrect, true, -1f);
        }
    }
}

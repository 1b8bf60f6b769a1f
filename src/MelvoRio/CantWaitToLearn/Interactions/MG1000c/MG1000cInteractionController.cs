/*
 * Runs one round with number buttons. GenerateInteraction writes Answers and Objective into the
 * shared data before view.Init reads them. Values emitted by the view's SubmittedAnswerRx reach
 * CheckAnswer, which compares them with the objective, shows feedback and submits the result.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000c
{
    public class MG1000cInteractionController : BaseInteractionController<MG1000cInteractionData>
    {
        [Inject] protected MG1000cInteractionView view;
        [Inject] protected Helper.MathHelper mathHelper;

        protected override async UniTask Init()
        {
            GenerateInteraction();
            await view.Init(data);
        }

        /// <summary>
        /// Unlike the MG1000b controller, no item assets are chosen here, because the view shows
        /// the numbers themselves.
        /// </summary>
        private void GenerateInteraction()
        {
            List<int> answers = mathHelper.GetListOfRandomNumbers(
                data.AnswerCount, 
                data.MinValue, 
                data.MaxValue, 
                true, 
                false);
            // The objective is picked from the generated list, so the correct number always has a
            // button.
            data.Objective = mathHelper.GetRandomNumberFromList(answers);
            // The audio variable is set only on a MathInstructionProvider; otherwise no target
            // number is voiced.
            if (instructionProvider is MathInstructionProvider numberInstructionProvider)
            {
                numberInstructionProvider.SetPlayableAudioVar("targetNumber", data.Objective);
            }
            data.Answers = answers;
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            view.SubmittedAnswerRx
                .Subscribe((answer) => {
                    CheckAnswer(answer);
                }).AddTo(this);
        }

        /// <summary>
        /// A match with data.Objective is correct. Feedback comes before OnActionSubmitted forwards
        /// the result to SubmitAnswer.
        /// </summary>
        protected void CheckAnswer(int answer)
        {        
            bool isCorrect = answer == data.Objective;
            view.ShowFeedback(isCorrect, true);
            OnActionSubmitted(isCorrect);
        }

        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
        }
    }
}

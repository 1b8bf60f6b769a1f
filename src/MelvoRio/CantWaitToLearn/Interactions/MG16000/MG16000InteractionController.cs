/*
 * Runs a picture-counting addition exercise. It generates a plus equation within the configured
 * range and stores the operands, the result, a random item asset and a set of candidate answers in
 * the shared data. The view then builds itself from that data. Each number the view reports is
 * compared with the result, feedback is shown and the answer is submitted.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG16000
{
    public class MG16000InteractionController : BaseInteractionController<MG16000InteractionData>
    {
        [Inject] protected MG16000InteractionView view;
        [Inject] protected MathHelper mathHelper;
        
        /// <summary>
        /// Generation must run before the view is initialised, because the view reads
        /// EquationNumbers, Answers and ItemAssetName from the same data object.
        /// </summary>
        protected override async UniTask Init()
        {
            GenerateInteraction();
            await view.Init(data);
        }

        private void GenerateInteraction()
        {
            // Negative outcomes and zeros are allowed only when MinValue is below zero, and
            // fractions are never allowed.
            var equationSettings = new EquationSettings(
                allowNegativeOutCome: data.MinValue < 0, 
                allowFractions: false, 
                allowZeros: data.MinValue < 0,
                allowCarryOverOrBorrowing: data.AllowCarryOverOrBorrowing
                , data.MinValue
                , data.MaxValue
            );
            
            EntryEquation tailsEquation = mathHelper.GenerateEquation(EquationOperator.plus, equationSettings, maxRetries: 1000);

            // Random.Range with int arguments excludes the upper bound, so with 4 assets the index
            // is 0 to 3.
            data.ItemAssetName = data.AvailableItemAssets[Random.Range(0, data.AvailableItemAssets.Count)];
            // The result is cast to int. For example, operands 3 and 4 give an objective of 7 and
            // EquationNumbers [3, 4].
            data.Objective = (int)tailsEquation.GetAnswer();
            data.EquationNumbers = tailsEquation.Numbers.ToList();
            
            // The objective sits at a random index; the other answers are distinct distractors
            // drawn from MinValue to MaxValue, both included.
            List<int> answers = mathHelper.GetListOfRandomAnswers(
                count: data.AnswerCount, 
                min: data.MinValue, 
                max: data.MaxValue, 
                objective: data.Objective, 
                allDifferent: true, 
                maxExclusive: false
            );

            data.Answers = answers;
        }
        
        protected override void Subscribe()
        {
            base.Subscribe();
            // AddTo(this) disposes the subscription together with this component.
            view.SubmittedAnswerRx.Subscribe(answer =>
            {
                //Check the answer
                CheckAnswer(answer);
            }).AddTo(this);
        }

        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
        }

        /// <summary>
        /// Only an exact match with the objective counts. Feedback is shown before the answer is
        /// submitted.
        /// </summary>
        protected void CheckAnswer(int answer)
        {
            bool isCorrect = answer == data.Objective;
            view.ShowFeedback(isCorrect, true);
            OnActionSubmitted(isCorrect);
        }
    }
}

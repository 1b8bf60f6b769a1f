/*
 * Runs one round. Init fills the shared data object in GenerateInteraction and only then awaits
 * view.Init, which reads Answers and ItemAssetNames from that data to build the grids. Each tap
 * comes back through the view's SubmittedAnswerRx stream into CheckAnswer. There the tapped value
 * is compared with data.Objective, feedback is shown and the result is submitted.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using System.Linq;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000b
{
    public class MG1000bInteractionController : BaseInteractionController<MG1000bInteractionData>
    {
        [Inject] protected MG1000bInteractionView view;
        [Inject] protected Helper.MathHelper mathHelper;

        protected override async UniTask Init()
        {
            GenerateInteraction();
            await view.Init(data);
        }

        private void GenerateInteraction()
        {
            data.ItemAssetNames = new List<string>();
            for (int i = 0; i < data.AnswerCount; i++)
            {
                // Picks with replacement, so several grids can share an asset. Random.Range's
                // integer upper bound is exclusive, giving indices 0 to Count-1. An empty
                // AvailableItemAssets makes the indexing throw.
                data.ItemAssetNames.Add(data.AvailableItemAssets[UnityEngine.Random.Range(0, data.AvailableItemAssets.Count)]);
            }

            List<int> answers = mathHelper.GetListOfRandomNumbers(
                data.AnswerCount, 
                data.MinValue, 
                data.MaxValue, 
                true, 
                false);
            // The objective is drawn from the generated answers, so the correct value is always
            // among the shown options.
            data.Objective = mathHelper.GetRandomNumberFromList(answers);
            // Only a MathInstructionProvider receives the audio variable. With any other provider,
            // the target number is not voiced.
            if (instructionProvider is MathInstructionProvider numberInstructionProvider)
            {
                numberInstructionProvider.SetPlayableAudioVar("targetNumber", data.Objective);
            }
            data.Answers = answers;
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            this.view.SubmittedAnswerRx
                .Subscribe((answer) =>
                {
                    CheckAnswer(answer);
                }).AddTo(this);
        }

        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
        }

        /// <summary>
        /// A tapped value equal to data.Objective counts as correct. Feedback is shown before
        /// SubmitAnswer records the result.
        /// </summary>
        protected void CheckAnswer(int answer)
        {        
            bool isCorrect = answer == data.Objective;
            view.ShowFeedback(isCorrect, true);
            OnActionSubmitted(isCorrect);
        }
    }
}

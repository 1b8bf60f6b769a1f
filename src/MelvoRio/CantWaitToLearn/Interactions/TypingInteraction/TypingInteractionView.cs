/*
 * View for the typing round: a target sound button, the typed input text, a blinking fake caret,
 * an answer text that starts hidden, and a keyboard. Init clears the input, starts setting up the
 * target without waiting for it, uses the input field's parent as the default feedback button, and
 * starts an endless caret fade. InstructionFinished plays the target audio one second later, and
 * ShowAnswer reveals the given text.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    public class TypingInteractionView : BaseInteractionView
    {
        [SerializeField] private SoundButton targetSoundButton;

        [SerializeField] public TMP_Text inputText;

        [SerializeField] private TMP_Text answerText;

        [SerializeField] public TMP_Text fakeCaret;

        [SerializeField] private KeyboardView keyboard;
        public KeyboardView Keyboard => keyboard;

        public TMP_Text InputText => inputText;
        
        public SoundButton TargetSoundButton => targetSoundButton;

        public async UniTask Init(TypingInteractionData interactionData)
        {
            answerText.gameObject.SetActive(false);

            // InitTarget runs unawaited, so Init can finish while the target's audio is still
            // loading.
            InitTarget(interactionData).Forget();

            inputText.text = "";
            // Feedback goes to the input field's parent until UpdateLastClickedButton replaces it.
            lastClickedButton = inputText.transform.parent.GetComponent<ButtonPosNegFeedback>();

            
            // Fades the caret to alpha 0 over 0.8 s and back; a loop count of -1 repeats this
            // forever.
            fakeCaret.DOFade(0, 0.8f).SetLoops(-1, LoopType.Yoyo).Play().ToUniTask().Forget();
        }

        public void UpdateLastClickedButton(ButtonPosNegFeedback button)
        {
            lastClickedButton = button;
        }

        public void ShowAnswer(string closestAnswer)
        {
            // Overwrites the spelling or sentence text that InitTarget placed here.
            answerText.text = closestAnswer;
            answerText.gameObject.SetActive(true);
        }

        public void InstructionFinished()
        {
            Observable.Timer(TimeSpan.FromSeconds(1))
                .Subscribe(_ =>{
                    targetSoundButton.PlayAudio();
                });
        }

        private async UniTask InitTarget(TypingInteractionData interactionData)
        {
            // The button starts hidden, and only Word and Sentence objectives show it and fill the
            // answer text; other types leave both unchanged.
            targetSoundButton.gameObject.SetActive(false);

            if (interactionData.ObjectiveType == TypingInteractionAnswerType.Word)
            {
                targetSoundButton.gameObject.SetActive(true);

                await targetSoundButton.Init(new WordEntry(interactionData.WordObjective));

                answerText.text = interactionData.WordObjective.Spelling;
            }
            else if (interactionData.ObjectiveType == TypingInteractionAnswerType.Sentence)
            {
                targetSoundButton.gameObject.SetActive(true);

                await targetSoundButton.Init(new SentenceEntry(interactionData.SentenceObjective));

                answerText.text = interactionData.SentenceObjective.Text;
            }
        }
    }
}

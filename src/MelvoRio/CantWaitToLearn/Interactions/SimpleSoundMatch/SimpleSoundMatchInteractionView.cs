/*
 * Sets up one sound-matching round. The target is shown as audio, image or text. One draggable
 * answer is created per practice answer, and only the correct answer may snap into slot 0. Answers
 * may be coloured before they are shuffled, then they scale in one after another. The answer
 * layout is frozen on the next frame so that dragging is not undone by the layout group. Init
 * stores the data that TargetContentType and InstructionFinished read, so it must run before
 * either.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch
{
    public class SimpleSoundMatchInteractionView : BaseInteractionView
    {
        [Inject]
        protected DiContainer diContainer;
        [Inject]
        private WordsPhonicsLettersMediaProvider mediaProvider;

        [SerializeField]
        private SoundButton targetSoundButton;
        public SoundButton TargetSoundButton => targetSoundButton;

        [SerializeField]
        private Image targetImage;
        [SerializeField]
        private GameObject targetBackground;
        [SerializeField]
        private TMP_Text targetWordText;
        [SerializeField]
        private DragAndDropSlot slot;
        public DragAndDropSlot Slot => slot;
        [SerializeField]
        private ButtonPosNegFeedback slotFeedback;

        public List<DragAndDropAnswer> Draggables { get; } = new List<DragAndDropAnswer>();
        [SerializeField]
        private GameObject slotSoundIcon;
        [SerializeField]
        private Transform answersContainer;
        [SerializeField]
        private SimpleSoundMatchAnswer answerPrefab;
        [SerializeField]
        private ColorAssigner colorAssigner;
        
        private SimpleSoundMatchInteractionData data;

        public SimpleSoundMatchContentType TargetContentType => data.TargetContentType;
        
        public async UniTask Init(SimpleSoundMatchInteractionData data)
        {
            this.data = data;
            // Target setup runs unawaited, alongside answer creation. An exception from it, such
            // as an unknown content type, does not propagate out of Init.
            InitTarget(data).Forget();
            
            // The slot takes its own size and position, while snapped answers are sized 5% larger
            // than the feedback rect. For example, 200×200 becomes 210×210.
            var slotSize = slot.GetComponent<RectTransform>();
            slot.Init(new DragAndDropSlotData
            {
                SlotSize = slotSize.sizeDelta,
                SlotPosition = slotSize.localPosition,
                AnswerSizeWhenSnapped = slotFeedback.GetComponent<RectTransform>().sizeDelta * 1.05f
            });
            
            // The sound icon on the slot appears only when the answers themselves are audio.
            slotSoundIcon.gameObject.SetActive(data.AnswersContentType == SimpleSoundMatchContentType.Audio);

            foreach (var child in answersContainer)
            {
                Destroy(((Transform) child).gameObject);
            }

            for (var index = 0; index < data.InteractionMatchPractice.Answers.Count; index++)
            {
                var answer = data.InteractionMatchPractice.Answers[index];
                var answerGameObject = diContainer.InstantiatePrefab(answerPrefab, answersContainer);
                var dragAndDropAnswer = answerGameObject.GetComponent<DragAndDropAnswer>();
                // Answers start at zero scale and stay invisible until the scale-in animation
                // below.
                dragAndDropAnswer.transform.localScale = Vector3.zero;
                var allowedSlots = new List<DragAndDropAnswerData.SlotReference>();
                // Only the correct answer may drop into slot index 0. The others get an empty
                // list, so they cannot snap anywhere.
                if (answer.AnswerId == data.InteractionMatchPractice.CorrectAnswerId)
                {
                    allowedSlots.Add(new DragAndDropAnswerData.SlotReference {Index = 0});
                }

                dragAndDropAnswer.Init(new DragAndDropAnswerData {AllowedSlots = allowedSlots});
                Draggables.Add(dragAndDropAnswer);
                // Answer content loads unawaited, so images or audio may arrive after Init
                // returns.
                answerGameObject.GetComponent<SimpleSoundMatchAnswer>().Init(data, answer).Forget();

                if (colorAssigner != null && data.AnswersContentType != SimpleSoundMatchContentType.Image)
                {
                    // Usually the mask is set when all answers have been added. 
                    // But in this case we want the colors to be randomized before they are set.
                    // If they weren't, then the colors would show (unmasked).
                    // Therefore we add it here.
                    await colorAssigner.AddAnswerGameObject(answerGameObject);
                }
            }
            
            // The answers are added in "correct" order. Shuffle them.
            ShuffleAnswers();

            // Colours are assigned after the shuffle, so they follow the new order rather than the
            // creation order.
            if (colorAssigner != null && data.AnswersContentType != SimpleSoundMatchContentType.Image)
            {
                await colorAssigner.AssignColors();
            }
            
            // Animate answers coming
            var count = 0;
            
            // The animation follows the shuffled sibling order, with each child delayed 0.05 s
            // more than the previous one. The delays are 0.9 s, 0.95 s, 1.0 s and so on, and each
            // answer scales to 1 over 0.5 s with an OutBack overshoot.
            foreach (Transform child in answersContainer)
            {
                var delay = 0.9f + (count * 0.05f);
                child
                    .DOScale(1, .5f)
                    .SetDelay(delay)
                    .SetEase(Ease.OutBack).ToUniTask().Forget();
                count++;
            }

            // The layout group is disabled one frame later, after it has positioned the answers.
            // While enabled, it would snap dragged children back into the row.
            Observable.NextFrame().Subscribe(_ =>
            {
                answersContainer.GetComponent<HorizontalLayoutGroup>().enabled = false;
            });

            // Starts as the slot feedback until an answer reports a click through
            // UpdateLastClickedButton.
            lastClickedButton = slotFeedback;
        }

        public void UpdateLastClickedButton(ButtonPosNegFeedback button)
        {
            lastClickedButton = button;
        }
        
        /// <summary>
        /// Checks every AudioSource in the scene. If any is still playing, the target sound is
        /// skipped entirely rather than queued. Otherwise, an audio target plays 0.5 s later.
        /// </summary>
        public void InstructionFinished()
        {
            // if any audio is playing, return and don't play target sound
            foreach (var audioSource in FindObjectsOfType(typeof(AudioSource)) as AudioSource[])
            {
                if (audioSource.isPlaying)
                {
                    return;
                }
            }

            if (data.TargetContentType == SimpleSoundMatchContentType.Audio)
            {
                Observable.Timer(TimeSpan.FromSeconds(0.5f))
                    .Subscribe(_ =>
                    {
                        targetSoundButton.PlayAudio();
                    });
            }
        }

        /// <summary>
        /// All three target views are hidden first so that exactly one is shown afterwards. The
        /// background is hidden only for audio targets, and any other content type throws.
        /// </summary>
        private async UniTask InitTarget(SimpleSoundMatchInteractionData data)
        {
            var targetData = data.InteractionMatchPractice.Target;
            
            targetSoundButton.gameObject.SetActive(false);
            targetImage.gameObject.SetActive(false);
            targetWordText.gameObject.SetActive(false);

            var contentType = data.TargetContentType;
            switch (contentType)
            {
                case SimpleSoundMatchContentType.Audio:
                    targetSoundButton.gameObject.SetActive(true);
                    targetBackground.SetActive(false);
                    await targetSoundButton.Init(targetData.AnswerPlayableEntry);
                    break;
                case SimpleSoundMatchContentType.Image:
                    targetImage.gameObject.SetActive(true);
                    targetBackground.SetActive(true);
                    targetImage.sprite = await mediaProvider.GetWordImage(targetData.AnswerImage);
                    break;
                case SimpleSoundMatchContentType.Text:
                    targetWordText.gameObject.SetActive(true);
                    targetBackground.SetActive(true);
                    targetWordText.text = targetData.AnswerText;
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Moves each answer, in its original order, to a sibling index picked from 0 to
        /// childCount-1. The index list never shrinks, so an index can repeat and later moves shift
        /// earlier ones. With children A, B, C and picks 2, 0, 2, the order goes B C A, stays B C
        /// A, then ends as B A C.
        /// </summary>
        private void ShuffleAnswers()
        {
            var list = new List<int>();
            var allAnswers = new List<Transform>();
            for (var i = 0; i < answersContainer.childCount; i++)
            {
                list.Add(i);
                allAnswers.Add(answersContainer.GetChild(i));
            }

            foreach (var answer in allAnswers)
            {
                // The integer overload of Range excludes the maximum, so the pick is always a
                // valid index.
                var random = UnityEngine.Random.Range(0, list.Count);
                answer.SetSiblingIndex(list[random]);
            }
        }
    }
}

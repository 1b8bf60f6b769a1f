/*
 * Builds an RMG35 round for one word: the word's picture and audio as the target, one slot per
 * item of its breakdown and one draggable phoneme answer per slot. Slots and answers are
 * instantiated through the DI container, so their injected fields get filled. Once built, the
 * answers are shuffled, optionally coloured and popped in with staggered tweens, and then the
 * layout group is switched off. The controller reads Slots and Draggables and calls
 * UpdateLastClickedButton and InstructionFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using IEnumerableExtensions;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;
using Observable = UniRx.Observable;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG35
{
    public class RMG35InteractionView : BaseInteractionView
    {
        [Inject] private WordsPhonicsLettersMediaProvider mediaProvider;
        [Inject] private InteractionAudioHelper audioHelper;
        [Inject] protected DiContainer diContainer;

        [SerializeField] private Image targetImage;
        [SerializeField] private AudioSource targetAudioSource;
        [Header("Slots")] [SerializeField] private Transform slotsContainer;
        [SerializeField] private DragAndDropSlot slotPrefab;
        [Header("Answers")] [SerializeField] private Transform answersContainer;
        [SerializeField] private RMG35DragAndDropAnswer answerPrefab;
        [SerializeField] private ColorAssigner colorAssigner;

        [HideInInspector] public List<DragAndDropSlot> Slots = new List<DragAndDropSlot>();
        [HideInInspector] public List<DragAndDropAnswer> Draggables = new List<DragAndDropAnswer>();

        public async UniTask Init(WordData correctAnswer)
        {
            var correctAnswerData = new WordEntry(correctAnswer);
            // Previous slots and answers are destroyed first; Unity removes them at the end of the
            // frame rather than immediately.
            foreach (Transform answer in answersContainer)
            {
                Destroy(answer.gameObject);
            }

            foreach (Transform slot in slotsContainer)
            {
                Destroy(slot.gameObject);
            }

            var correctImage = await mediaProvider.GetWordImage(correctAnswer.Illustration);
            targetImage.color = Color.white;
            targetImage.sprite = correctImage;

            targetAudioSource.clip = (await audioHelper.GetAudioClipsForPlayableEntry(correctAnswerData))
                .FirstOrDefault();


            for (int i = 0; i < correctAnswer.Breakdown.Count; i++)
            {
                var breakdown = correctAnswer.Breakdown[i];
                var phoneme = breakdown.Phoneme;
                var phonemeData = new PhonicEntry(phoneme);
                var slotGo = diContainer.InstantiatePrefab(slotPrefab, slotsContainer);
                var slotRectTransform = slotGo.GetComponent<RectTransform>();
                // Forces layout to run now, so the size and local position read next are those the
                // container's layout has already given the new slot.
                Canvas.ForceUpdateCanvases();

                // A snapped answer is drawn 5% larger than its slot; a 100 x 100 slot shows it at
                // 105 x 105.
                slotGo.GetComponent<DragAndDropSlot>().Init(new MelvoRio.CantWaitToLearn.DragAndDrop
                    .DragAndDropSlotData()
                {
                    SlotSize = slotRectTransform.sizeDelta,
                    SlotPosition = slotRectTransform.localPosition,
                    AnswerSizeWhenSnapped = slotRectTransform.sizeDelta * 1.05f
                }, i);

                Slots.Add(slotGo.GetComponent<DragAndDropSlot>());


                //set phoneme text
                var phonemeButton = slotGo.GetComponentInChildren<SoundButton>();
                phonemeButton.Init(phonemeData);

                //set answers
                var answerGo = diContainer.InstantiatePrefab(answerPrefab, answersContainer);
                // Every slot whose phoneme shares this PhonicId is allowed, so repeated phonemes
                // are interchangeable: for a breakdown a, b, a, the answers made at index 0 and
                // index 2 both accept slots 0 and 2.
                var slotReferences = correctAnswer.Breakdown.WithIndex()
                    .Where(pair => pair.Item1.Phoneme.PhonicId == phoneme.PhonicId)
                    .Select(pair => pair.Item2        
                        ).Select(index => new MelvoRio.CantWaitToLearn.DragAndDrop.DragAndDropAnswerData
                        .SlotReference() { Index = index }).ToList();
                var draggableAnswerComponent = answerGo.GetComponent<DragAndDropAnswer>();
                // Answers start at zero scale and are grown in by the tweens at the end of Init.
                draggableAnswerComponent.transform.localScale = Vector3.zero;
                
                
                draggableAnswerComponent.Init(new MelvoRio.CantWaitToLearn.DragAndDrop.DragAndDropAnswerData()
                {
                    AllowedSlots = slotReferences,
                }, null, false);
                Draggables.Add(draggableAnswerComponent);
                answerGo.GetComponent<RMG35DragAndDropAnswer>().Init(phonemeData);

                if (colorAssigner != null)
                {
                    await colorAssigner.AddAnswerGameObject(answerGo);
                }
            }

            // Sibling order is shuffled before colours are assigned and before the tweens run in
            // that order.
            ShuffleAnswers();

            if (colorAssigner != null)
            {
                await colorAssigner.AssignColors();
            }

            int answerIndex = 0;
            foreach (Transform answer in answersContainer)
            {
                // Each answer waits 0.5 s plus 0.05 s per position, so the fourth one (index 3)
                // starts at 0.65 s and reaches full size 0.5 s later.
                float delayIndex = 0.5f + answerIndex * 0.05f;
                            
                answer.DOScale(1, 0.5f)
                    .SetDelay(delayIndex)
                    .SetEase(Ease.OutBack);
                            
                answerIndex++;
            }
            
            Observable.NextFrame().Subscribe(_ =>
            {
                // One frame later, after the layout group has placed the answers, it is disabled
                // so it no longer repositions them while they are dragged or sent back.
                answersContainer.GetComponent<HorizontalLayoutGroup>().enabled = false;
            });

            // The first slot's feedback button becomes the initial lastClickedButton, so Init
            // needs at least one breakdown item.
            lastClickedButton = Slots[0].GetComponent<ButtonPosNegFeedback>();
        }

        public void UpdateLastClickedButton(ButtonPosNegFeedback button)
        {
            lastClickedButton = button;
        }

        public void InstructionFinished()
        {
            // Target word audio plays 0.5 s after the instructions end; unlike the answer buttons,
            // it does not stop other sources first.
            Observable.Timer(TimeSpan.FromSeconds(0.5f)).Subscribe(_ =>
            {
                PlayTargetAudio();
            });
        }

        public float GetTargetAudioTime()
        {
            if (!targetAudioSource) return 0;
            if (!targetAudioSource.clip) return 0;
            return targetAudioSource.clip.length;
        }

        public void PlayTargetAudio()
        {
            if (!targetAudioSource) return;
            if (!targetAudioSource.clip) return;
            if (targetAudioSource.isPlaying) return;
            targetAudioSource.Play();
        }

        private void ShuffleAnswers()
        {
            List<int> siblingIndexes = new List<int>();

            // Collect all sibling indexes
            List<Transform> children = new List<Transform>();
            // Children are copied first because SetSiblingIndex reorders the container, which
            // would change what GetChild returns while the loop runs.
            for (int i = 0; i < answersContainer.childCount; i++)
            {
                siblingIndexes.Add(i);
                children.Add(answersContainer.GetChild(i));
            }

            // Shuffle sibling indexes
            foreach (Transform child in children)
            {
                // Each child, in its original order, moves to a random index from 0 to childCount
                // - 1, so later moves can shift children placed earlier.
                child.SetSiblingIndex(siblingIndexes[UnityEngine.Random.Range(0, siblingIndexes.Count)]);
            }
        }
    }
}

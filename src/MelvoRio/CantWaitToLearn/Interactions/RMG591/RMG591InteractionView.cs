/*
 * Lays out a drag-and-drop round. Each word gets a slot that shows the word with one randomly
 * chosen phoneme missing, and a draggable answer carries that phoneme. Init first hides every
 * pooled slot and answer, then fills the first N of each for N words. It then shuffles the
 * answers' positions and scales them in with staggered delays. An answer is accepted in every slot
 * whose chosen phoneme has the same id, so a phoneme that appears in more than one word can go in
 * any of those slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Utils;
using UnityEngine.UI;
using SRF;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG591
{
    public class RMG591InteractionView : BaseInteractionView
    {
        /// <summary>
        /// Slot i is paired with correctAnswers[i]; slots beyond the word count stay inactive.
        /// </summary>
        [SerializeField]
        protected List<DragAndDropSlot> slots;
        public List<DragAndDropSlot> Slots => slots;

        [SerializeField]
        protected List<DragAndDropAnswer> answers;

        [SerializeField]
        protected Transform answersContainer;

        [SerializeField]
        protected ColorAssigner colorAssigner;

        [Inject]
        protected WordsPhonicsLettersMediaProvider mediaProvider;

        /// <summary>
        /// The slot and answer lists must each hold at least correctAnswers.Count entries, or the
        /// indexing below throws. Before shuffling, answer i belongs to slot i.
        /// </summary>
        public async UniTask Init(List<WordData> correctAnswers)
        {
            // deactivate slots and answers
            foreach (DragAndDropSlot slot in slots)
            {
                slot.gameObject.SetActive(false);
            }
            foreach (DragAndDropAnswer answer in answers)
            {
                answer.gameObject.SetActive(false);
            }

            List<PhonicEntry> chosenPhonemes = new List<PhonicEntry>();

            bool allAnswersHaveImages = true;

            // Every image is checked before any slot is filled, so that either all slots show a
            // picture or none do. A single missing image switches every slot to text only.
            for (int i = 0; i < correctAnswers.Count; i++)
            {
                WordData word = correctAnswers[i];

                Sprite sprite = await mediaProvider.GetWordImage(word.Illustration);
                
                if (sprite == null)
                {
                    allAnswersHaveImages = false;
                    Debug.Log("Warning, missing image for anwer with word id " + word.WordId);
                }
            }
            
            for (int i = 0; i < correctAnswers.Count; i++)
            {
                WordData word = correctAnswers[i];
                WordEntry wordEntry = new WordEntry(word);

                chosenPhonemes.Add(new PhonicEntry(ChoosePhoneme(word)));

                DragAndDropSlot slot = slots[i];

                slot.gameObject.SetActive(true);

                RectTransform slotRect = slot.GetComponent<RectTransform>();

                // The snapped answer size is fixed at 162 by 162, whatever size the slot itself
                // has.
                slot.Init(new DragAndDropSlotData()
                {
                    SlotSize = slotRect.sizeDelta,
                    SlotPosition = slotRect.localPosition,
                    AnswerSizeWhenSnapped = new Vector2(162, 162)
                }, i);
                
                if (allAnswersHaveImages)
                {
                    Sprite wordImage = await mediaProvider.GetWordImage(word.Illustration);
                    await slot.GetComponent<RMG591Slot>().InitWithData(wordEntry, chosenPhonemes[i], wordImage);
                }
                else
                {
                    await slot.GetComponent<RMG591Slot>().InitWithData(wordEntry, chosenPhonemes[i], null);
                }

                if (colorAssigner != null)
                {
                    // The answer for this word is registered here, but colors are only assigned
                    // after the shuffle below.
                    await colorAssigner.AddAnswerGameObject(answers[i].gameObject);
                }
            }

            for (int i = 0; i < correctAnswers.Count; i++)
            {
                DragAndDropAnswer answer = answers[i];
                answer.gameObject.SetActive(true);
                answer.transform.localScale = Vector3.zero; // scaled in after shuffling
                
                // some answers (related to chosen phonemes) should be correct for multiple slots
                List<int> indexesWhereAnswerIsCorrect = new List<int>();

                // For example, if the chosen phoneme ids are a, b, a, then answers 0 and 2 each
                // get [0, 2] and answer 1 gets [1].
                for (int ix = 0; ix < chosenPhonemes.Count; ix++)
                {
                    if (chosenPhonemes[ix].Phonic.Id == chosenPhonemes[i].Phonic.Id)
                    {
                        indexesWhereAnswerIsCorrect.Add(ix);
                    }
                }

                answer.Init(null, indexesWhereAnswerIsCorrect);
                answer.GetComponent<RMG591Answer>().InitWithData(chosenPhonemes[i]);
                // Adding the answer to Draggables is what makes it take part in ShuffleAnswers.
                Draggables.Add(answer);
            }
            
            ShuffleAnswers();
            
            if (colorAssigner != null)
            {
                await colorAssigner.AssignColors();
            }
            
            int index = 0;
            // Each child of answersContainer is counted, and the delay grows by 0.05 s per child:
            // child 0 waits 0.9 s and child 4 waits 1.1 s.
            foreach (Transform item in answersContainer)
            {
                float delay = 0.9f + index * 0.05f;

                item.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(delay);

                index++;
            }
            
            // This defaults to the first slot's feedback button until UpdateLastClickedButton
            // replaces it. If slots[0] has no ButtonPosNegFeedback, GetComponent returns null.
            lastClickedButton = slots[0].GetComponent<ButtonPosNegFeedback>();
        }

        /// <summary>
        /// Picks one breakdown entry at random and returns its phoneme, so the missing sound can
        /// differ each time Init runs.
        /// </summary>
        protected PhonicData ChoosePhoneme(WordData wordData)
        {
            return wordData.Breakdown.Random().Phoneme;
        }

        public List<DragAndDropAnswer> Draggables = new();

        public void UpdateLastClickedButton(ButtonPosNegFeedback lastClickedButton)
        {
            this.lastClickedButton = lastClickedButton;
        }
        
        /// <summary>
        /// Permutes positions rather than the list: each draggable keeps its list index but takes
        /// another draggable's local position. Its sibling index is then set to its list index, and
        /// UpdateOriginalPosition records the new spot.
        /// </summary>
        public void ShuffleAnswers()
        {
            // Store the original localPositions of all draggables
            List<Vector3> localPositions = Draggables.Select(draggable => draggable.transform.localPosition).ToList();
            
            // Shuffle the localPositions list
            localPositions.Shuffle();

            // Assign the shuffled localPositions back to the draggables
            for (int i = 0; i < localPositions.Count; i++)
            {
                Draggables[i].transform.localPosition = localPositions[i];
                Draggables[i].transform.SetSiblingIndex(i);
                Draggables[i].UpdateOriginalPosition();
            }
        }
    }
}

/*
 * Builds and animates a drag-and-drop word round. It shows the target word's spelling and phoneme
 * buttons, and turns each candidate word into a draggable answer; only the correct one may snap
 * into the single slot at index 0. Answers show word images only when every candidate has one;
 * otherwise no answer gets a sprite, and a ColorAssigner, if set, gives them colors. Init must run
 * before InstructionFinished, which replays the phoneme buttons that Init creates.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG31
{
    public class RMG31InteractionInteractionView : BaseInteractionView
    {
        /// <summary>
        /// Prefabs are instantiated through this container so that their injected fields are
        /// filled.
        /// </summary>
        [Inject] protected DiContainer diContainer;

        [Inject]
        private WordsPhonicsLettersMediaProvider mediaProvider;

        public DragAndDropSlot Slot { get { return slot; } }

        [SerializeField]
        private TMPro.TMP_Text targetWordText = null;

        [SerializeField]
        private DragAndDropSlot slot = null;

        [SerializeField]
        private GameObject slotSoundIcon = null;

        [Header("Phonemes")]
        [SerializeField]
        private Transform phonemesContainer = null;

        [SerializeField]
        private PhonemeButton phonemeButtonPrefab = null;

        [Header("Answers")]
        [SerializeField]
        private Transform answersContainer = null;

        [SerializeField]
        private RMG31DragAndDropAnswer answerPrefab = null;

        [SerializeField]
        private ColorAssigner colorAssigner = null;

        /// <summary>
        /// Set by Init and read by InstructionFinished, so Init has to run first.
        /// </summary>
        private List<PhonemeButton> phonemeButtons = null;

        /// <summary>
        /// Init appends each answer's DragAndDropAnswer here in creation order.
        /// </summary>
        [HideInInspector]
        public List<DragAndDropAnswer> Draggables = new List<DragAndDropAnswer>();

        public async UniTask Init(WordData correctAnswer, List<WordData> answers)
        {
            targetWordText.text = correctAnswer.Spelling;
            var slotRectTransform = this.slot.GetComponent<RectTransform>();
            // The slot takes its size and position from its own RectTransform and resizes snapped
            // answers to 160 by 160. It is registered as index 0, the index that the correct
            // answer allows.
            slot.Init(new DragAndDropSlotData
            {
                SlotSize = slotRectTransform.sizeDelta,
                SlotPosition = slotRectTransform.localPosition,
                AnswerSizeWhenSnapped = new Vector2(160f, 160f)
            }, 0);

            // These loops remove answers and phoneme buttons left from an earlier round before new
            // ones are added.
            foreach (Transform child in answersContainer) { Destroy(child.gameObject); }
            foreach (Transform child in phonemesContainer) { Destroy(child.gameObject); }

            // A single missing image sends every answer down the image-free path, so all answers
            // are shown the same way.
            bool allAnswersHaveImages = true;
            foreach (var answer in answers)
            {
                if (await mediaProvider.GetWordImage(answer.Illustration) == null)
                {
                    allAnswersHaveImages = false;
                    Debug.Log("Warning, missing image for anwer with word id " + answer.WordId);
                }
            }

            phonemeButtons = new List<PhonemeButton>();
            // One button is made per phonic in the correct word's breakdown, in order, and
            // InstructionFinished plays them back in that order.
            foreach (var phonic in correctAnswer.Breakdown)
            {
                var phonemeData = phonic.Phoneme;
                var phonemeGameObject = diContainer.InstantiatePrefab(this.phonemeButtonPrefab, phonemesContainer);
                var phonemeComponent = phonemeGameObject.GetComponent<PhonemeButton>();
                var phonemeEntry = new PhonicEntry(phonemeData);
                await phonemeComponent.Init(phonemeEntry);
                phonemeButtons.Add(phonemeComponent);
            }

            foreach (var answer in answers)
            {
                var answerGameObject = diContainer.InstantiatePrefab(answerPrefab, answersContainer);
                var dragAndDropAnswerComponent = answerGameObject.GetComponent<DragAndDropAnswer>();
                // Each answer starts at scale zero; the staggered tween near the end of Init grows
                // it to full size.
                dragAndDropAnswerComponent.transform.localScale = Vector3.zero;
                var allowedSlotsList = new List<DragAndDropAnswerData.SlotReference>();
                // Only the answer whose Id matches the correct word may snap into slot 0; every
                // other answer gets an empty allowed-slot list.
                if (answer.Id == correctAnswer.Id)
                {
                    allowedSlotsList.Add(new DragAndDropAnswerData.SlotReference { Index = 0 });
                }

                dragAndDropAnswerComponent.Init(new DragAndDropAnswerData { AllowedSlots = allowedSlotsList });
                this.Draggables.Add(dragAndDropAnswerComponent);
                var answerComponent = answerGameObject.GetComponent<RMG31DragAndDropAnswer>();

                // Colors are added only when some image is missing, which replaces images with
                // color coding.
                if (this.colorAssigner != null && !allAnswersHaveImages)
                {
                    await this.colorAssigner.AddAnswerGameObject(answerGameObject);
                }

                var wordEntry = new WordEntry(answer);
                // The images were checked in the loop above, so when allAnswersHaveImages is true
                // each answer's image is fetched again here for display.
                if (allAnswersHaveImages)
                {
                    var wordSprite = await mediaProvider.GetWordImage(answer.Illustration);
                    await answerComponent.Init(wordEntry, wordSprite);
                } else
                {
                    await answerComponent.Init(wordEntry, null);
                }

            }

            // The shuffle runs before colors are assigned and before the scale-in loop, and that
            // loop walks the children in their new sibling order.
            ShuffleAnswers();
            if (this.colorAssigner != null) { await colorAssigner.AssignColors(); }

            int siblingIndex = 0;
            foreach (Transform answerObject in this.answersContainer)
            {
                // The first answer starts growing at 2 s, the second at 2.05 s and the fourth at
                // 2.15 s. Each takes 0.5 s with the overshooting OutBack ease.
                float delay = 2f + (siblingIndex * 0.05f);
                answerObject.DOScale(1f, 0.5f).SetEase(Ease.OutBack).SetDelay(delay);
                siblingIndex++;
            }

            // After one frame, so that the layout group has placed the answers, it is disabled and
            // no longer repositions them.
            Observable.NextFrame().Subscribe(_ =>
            {
                this.answersContainer.GetComponent<HorizontalLayoutGroup>().enabled = false;
            });

            // The slot's feedback button serves as lastClickedButton until UpdateLastClickedButton
            // replaces it.
            this.lastClickedButton = slot.GetComponent<ButtonPosNegFeedback>();
        }

        public void UpdateLastClickedButton(ButtonPosNegFeedback button)
        {
            lastClickedButton = button;
        }

        public void InstructionFinished()
        {
            // If any AudioSource in the scene is still playing, the phoneme replay is skipped
            // entirely, not delayed.
            foreach (AudioSource audioSourceComponent in FindObjectsOfType(typeof(AudioSource)))
            {
                if (audioSourceComponent.isPlaying) { return; }
            }
            int i = 0;
            foreach (var phonemeButton in phonemeButtons)
            {
                // The buttons play 0.8 s apart: the first at once, the second at 0.8 s and the
                // third at 1.6 s.
                Observable.Timer(TimeSpan.FromSeconds(0.8f * i)).Subscribe(_ => { phonemeButton.PlayAudio(); });
                i++;
            }
        }

        /// <summary>
        /// Gives each answer a sibling index drawn with UnityEngine.Random.Range from 0 up to, but
        /// not including, the child count. A frame later it records each answer's position as its
        /// original one.
        /// </summary>
        private void ShuffleAnswers()
        {
            List<int> unusedIndexList = new List<int>();
            List<Transform> items = new List<Transform>();
            for (int i = 0; i < answersContainer.childCount; i++)
            {
                unusedIndexList.Add(i);
                items.Add(answersContainer.GetChild(i));
            }
            foreach (var item in items)
            {
                item.SetSiblingIndex(unusedIndexList[UnityEngine.Random.Range(0, unusedIndexList.Count)]);
            }
            // Positions are recorded a frame later, after the reordered children have been laid
            // out, so the stored positions match the shuffled order.
            Observable.NextFrame().Subscribe(_ =>
            {
                foreach (var item in items)
                {
                    item.GetComponent<DragAndDropAnswer>().UpdateOriginalPosition();
                }
            });
        }
    }
}

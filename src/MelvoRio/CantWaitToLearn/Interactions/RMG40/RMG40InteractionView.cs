/*
 * Builds the RMG40 board from a word list. Word i's spelling goes under slot i, and its image goes
 * on answer i, which may only be placed in slot i. The answers' positions are then shuffled, and
 * every child of the answers container pops in with a staggered tween. Draggables holds the
 * answers actually used, in word order, and the controller reads it together with Slots.
 * lastClickedButton picks which feedback button ShowFeedback acts on.
 */
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG40
{
    public class RMG40InteractionView : BaseInteractionView
    {
        [Inject] private WordsPhonicsLettersMediaProvider mediaProvider;

        [SerializeField] private List<DragAndDropSlot> slots;
        [SerializeField] private List<DragAndDropAnswer> answers;
        [SerializeField] private Transform answersContainer;

        public ISubject<bool> SubmittedAnswerRx { get; } = new Subject<bool>();
        public List<DragAndDropSlot> Slots => slots;
        
        public List<DragAndDropAnswer> Draggables { get; } = new List<DragAndDropAnswer>();

        /// <summary>
        /// Indexes slots and answers by word position, so there must be at least as many serialized
        /// slots and answers as words.
        /// </summary>
        public async UniTask Init(IEnumerable<WordData> words)
        {
            for (int i = 0; i < words.Count(); i++)
            {
                WordData word = words.ElementAt(i);
                DragAndDropSlot slot = slots[i];
                // The snapped picture is 10% larger than the slot: a 200×100 slot gives 220×110.
                slot.Init(new DragAndDropSlotData()
                {
                    SlotSize = slot.GetComponent<RectTransform>().sizeDelta,
                    SlotPosition = (Vector2)slot.GetComponent<RectTransform>().localPosition,
                    AnswerSizeWhenSnapped = slot.GetComponent<RectTransform>().sizeDelta * 1.1f,
                }, i);

                slot.transform.parent.GetComponentInChildren<TMPro.TMP_Text>().text = word.Spelling;

                // Images are loaded one word at a time, so each iteration waits for its own image.
                Sprite sprite = await mediaProvider.GetWordImage(word.Illustration);
                DragAndDropAnswer answer = answers[i];
                // Starts at zero scale so the pop-in tween below can grow it into view.
                answer.transform.localScale = Vector3.zero;
                answer.Init(sprite, new List<int> { i });

                Draggables.Add(answer);
            }
            ShuffleAnswers();
            int delay = 0;
            // The child with index k waits 0.9 + 0.05k seconds, then scales to 1 over 0.5 seconds.
            // For example, the third child starts at 1.0 seconds.
            foreach (Transform answerContainer in answersContainer)
            {
                float _tweenScaleDuration = 0.9f + delay * 0.05f;
                answerContainer.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(_tweenScaleDuration).ToUniTask().Forget();
                delay++;
            }

            // Feedback shows on the first slot until a drop chooses another.
            lastClickedButton = slots[0].GetComponent<ButtonPosNegFeedback>();
        }

        public void UpdateLastClickedButton(ButtonPosNegFeedback lastClickedButton)
        {
            this.lastClickedButton = lastClickedButton;
        }

        /// <summary>
        /// Permutes the answers' current local positions among themselves and reorders their
        /// siblings to match the list. UpdateOriginalPosition records the new spot so a rejected
        /// drop returns there.
        /// </summary>
        public void ShuffleAnswers()
        {
            List<Vector3> originalPositions = Draggables.Select(draggable => draggable.transform.localPosition).ToList();
            originalPositions.Shuffle();

            for (int i = 0; i < originalPositions.Count; i++)
            {
                Draggables[i].transform.localPosition = originalPositions[i];
                Draggables[i].transform.SetSiblingIndex(i);
                Draggables[i].UpdateOriginalPosition();
            }
        }
    }
}

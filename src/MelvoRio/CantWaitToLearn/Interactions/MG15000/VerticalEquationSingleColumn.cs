/*
 * Draws one column of a vertical addition or subtraction. It has two digits, a selection
 * indicator, answer slots, a carry-over label and a borrowing display with a button, a
 * strikethrough, a reduced digit and a flying particle. Either Init overload must run first to
 * cache the RectTransform and the column's numbers. During borrowing, the giving column strikes
 * out its top digit and sends the particle toward the receiver. The receiver then puts a 1 in
 * front of its digit and grows back to full height to reveal its answer slots.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.MG15010;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    public class VerticalEquationSingleColumn : MonoBehaviour
    {
        [SerializeField] private Image selectionIndicator;
        [SerializeField] private TMP_Text firstDigit;
        [SerializeField] private TMP_Text secondDigit;
        [SerializeField] private SingleDigitAnswerSlotGroup answerSlotGroup;

        [Header("Carrying over")]
        [SerializeField] private GameObject carryOverView;
        [SerializeField] private TMP_Text carryOverDigit;

        [Header("Borrowing")]
        [SerializeField] private Transform borrowParticle;
        [SerializeField] private GameObject borrowButtonWrapper;
        [SerializeField] private Button borrowButton;
        [SerializeField] private TMP_Text borrowButtonText;
        [SerializeField] private GameObject strikethrough;
        [SerializeField] private TMP_Text digitAfterBorrowing;

        private RectTransform rectTransform;
        private float columnWidth = 140;
        /// <summary>
        /// AnimateBorrowingAsReceiver restores this height; HideAnswerAreaAndShrinkColumn collapses
        /// to noAnswerHeight.
        /// </summary>
        private float fullHeight = 560f;
        private float noAnswerHeight = 350f;
        /// <summary>
        /// The column's raw numbers, top digit first. BorrowAmount reads these rather than the
        /// displayed text, which may have been blanked.
        /// </summary>
        private List<int> columnData;

        public SingleDigitAnswerSlotGroup AnswerSlotGroup => answerSlotGroup;

        public GameObject CarryOverView => carryOverView;

        public Button BorrowButton => borrowButton;

        public UniTask Init(VerticalEquationInteractionData data, int columnIndex, bool isMostLeftColumn, bool isSelected)
        {
            columnData = data.EquationColumns[columnIndex];
            rectTransform = GetComponent<RectTransform>();

            answerSlotGroup.Init(data.NumberOfAnswerDigitsPerColumn[columnIndex]);
            answerSlotGroup.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            answerSlotGroup.gameObject.SetActive(isSelected);

            //init the visual representation.
            firstDigit.text = data.EquationColumns[columnIndex][0].ToString();
            // Both digits are read, so each column list needs at least two entries.
            secondDigit.text = data.EquationColumns[columnIndex][1].ToString();


            //convert 0 to empty in the most left column.
            if (isMostLeftColumn)
            {
                if (firstDigit.text == "0")
                {
                    firstDigit.text = "";
                }
                if (secondDigit.text == "0")
                {
                    secondDigit.text = "";
                }
            }

            // The borrow button copies the top digit after zero-blanking, so a leftmost 0 shows as
            // an empty button.
            borrowButtonText.text = firstDigit.text;
            borrowButtonWrapper.SetActive(false);
            selectionIndicator.enabled = isSelected;
            carryOverView.SetActive(false);
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Same set-up as above, but the digits come from one mini equation's Numbers and the
        /// answer width from a single value instead of per-column lists.
        /// </summary>
        public UniTask Init(VerticalMiniEquationData data, bool isMostLeftColumn, bool isSelected)
        {
            columnData = data.Numbers;
            rectTransform = GetComponent<RectTransform>();

            answerSlotGroup.Init(data.NumberOfAnswerDigitsPerColumn);
            answerSlotGroup.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            answerSlotGroup.gameObject.SetActive(isSelected);

            //init the visual representation.
            firstDigit.text = data.Numbers[0].ToString();
            secondDigit.text = data.Numbers[1].ToString();


            //convert 0 to empty in the most left column.
            if (isMostLeftColumn)
            {
                if (firstDigit.text == "0")
                {
                    firstDigit.text = "";
                }
                if (secondDigit.text == "0")
                {
                    secondDigit.text = "";
                }
            }

            borrowButtonText.text = firstDigit.text;
            borrowButtonWrapper.SetActive(false);
            selectionIndicator.enabled = isSelected;
            carryOverView.SetActive(false);
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// While active, the button replaces the top digit; the digit returns when it is switched
        /// off.
        /// </summary>
        public void ToggleBorrowButton(bool active)
        {
            borrowButtonWrapper.SetActive(active);
            firstDigit.gameObject.SetActive(!active);
        }

        /// <summary>
        /// Marks this column as having lent, then pops the particle in and sends it along a curve.
        /// The curve rises 170 units at the halfway point and lands 35 units left of
        /// destinationPosX, 30 above its start. From x 100 to 300, the two points are at x 182.5
        /// and 265.
        /// </summary>
        public async UniTask AnimateBorrowingAsGiver(float destinationPosX, bool isFinalPosition)
        {
            BorrowAmount();
            borrowParticle.DOKill();
            borrowParticle.gameObject.SetActive(true);
            borrowParticle.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

            float destinationOffset = -35;

            Vector3 destination1 = new Vector2((borrowParticle.position.x + destinationPosX + destinationOffset) / 2, borrowParticle.position.y + 170);
            Vector3 destination2 = new Vector2(destinationPosX + destinationOffset, borrowParticle.position.y + 30);
            var destinations = new Vector3[] { destination1, destination2 };

            // On the final hop the particle travels for 0.8 s, then shrinks out and is switched
            // off without being awaited. Otherwise it halves in size after 0.3 s, and the task
            // ends when the 0.6 s path does.
            if (isFinalPosition)
            {
                await borrowParticle.DOPath(destinations, 0.8f, PathType.CatmullRom, PathMode.Full3D);
                borrowParticle.DOScale(0f, 0.3f).OnComplete(() => borrowParticle.gameObject.SetActive(false));
                return;
            }

            borrowParticle.DOScale(0.5f, 0.3f).SetDelay(0.3f);
            await borrowParticle.DOPath(destinations, 0.6f, PathType.CatmullRom, PathMode.Full3D);
        }

        public async UniTask AnimateBorrowingAsReceiver()
        {
            // The 1 is put in front of whatever the label holds: a column that already lent and
            // shows "4" becomes "14".
            digitAfterBorrowing.text = "1" + digitAfterBorrowing.text;
            digitAfterBorrowing.gameObject.SetActive(true);
            // After a 0.6 s pause the column grows back to full height over 0.6 s, and the answer
            // slots appear only when the growth completes.
            await rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, fullHeight), 0.6f).SetDelay(0.6f).SetEase(Ease.OutBack).OnComplete(() => answerSlotGroup.SetActive(true)).ToUniTask();
        }

        public void BorrowAmount()
        {
            strikethrough.SetActive(true);

            // A top digit of 0 shows as 9 rather than -1; any other digit drops by one, so 5 shows
            // 4.
            digitAfterBorrowing.text = columnData[0] == 0 ? "9" : (columnData[0] - 1).ToString();
            digitAfterBorrowing.gameObject.SetActive(true);
        }

        /// <summary>
        /// Collapses to noAnswerHeight; AnimateBorrowingAsReceiver is what restores fullHeight.
        /// </summary>
        public void HideAnswerAreaAndShrinkColumn()
        {
            answerSlotGroup.SetActive(false);
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, noAnswerHeight);
        }

        /// <summary>
        /// Updates the answer view with user input.
        /// </summary>
        /// <param name="userInput">User input.</param>
        public void UpdateAnswerViewWithUserInput(string userInput)
        {
            if (string.IsNullOrEmpty(userInput))
            {
                answerSlotGroup.Clear();
            }
            else
            {
                answerSlotGroup.Set(userInput);
            }
        }

        /// <summary>
        /// showCarryOver can only switch the carry-over view on; nothing here hides it again.
        /// Deselecting keeps the answer slots visible and only removes their focus.
        /// </summary>
        public void ToggleSelected(bool isSelected, bool showCarryOver = false)
        {
            selectionIndicator.enabled = isSelected;
            if (showCarryOver)
            {
                carryOverView.SetActive(true);
            }
            if (isSelected)
            {
                answerSlotGroup.gameObject.SetActive(true);
            }
            else
            {
                answerSlotGroup.LoseFocus();
            }
        }
    }
}

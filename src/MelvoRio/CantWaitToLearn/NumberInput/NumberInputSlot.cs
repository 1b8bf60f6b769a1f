/*
 * One answer box in the number-input view. It is laid out from its slot data, shows the typed
 * number with a scale pop, and shows a focus arrow while it is the slot being answered. Set
 * compares the new label with the one on screen to decide between shrinking out, popping in, or
 * leaving the text alone. Reset hides the text so the next Set pops it in.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using MelvoRio.CantWaitToLearn.Exercise;
using Zenject;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    using MelvoRio.CantWaitToLearn.Utils;
    public class NumberInputSlot : MonoBehaviour
    {
        [Header("General")]
        [SerializeField] private TMP_Text numberText;
        [SerializeField] private GameObject focusArrow;
        
        [Header("Feedback")]
        [SerializeField] protected Image feedbackIcon;
        [SerializeField] protected Sprite incorrectIcon;
        [SerializeField] protected Sprite correctIcon;

        private RectTransform rectTransform;
        private Image         image;

        public int Index { get; private set; }

        [Inject]
        protected ExerciseConfigProvider exerciseConfigProvider;
        
        public void Init(NumberInputSlotData slotData, int index)
        {
            Index = index;
            
            rectTransform = GetComponent<RectTransform>();
            image = GetComponent<Image>();
            
            if (slotData.SlotImage != null)
            {
                // exerciseConfigProvider is injected, so the slot must be created through the DI
                // container, as the view does, before Init runs.
                ImageLoadUtils.GetLoadImage(exerciseConfigProvider.GetInteractionImageFullPath(slotData.SlotImage), image).start();
            }
            else
            {
                // Without a slot image, the Image component is hidden and only the number remains
                // visible.
                image.enabled = false;
            }
            
            numberText.fontSize = slotData.FontSize;
            rectTransform.sizeDelta = slotData.SlotSize;
            // localPosition places the slot relative to its parent, the container the view spawns
            // slots into.
            rectTransform.localPosition = slotData.SlotPosition;
        }

        public void Set(string label)
        {
            string prevLabel = numberText.text;
            numberText.text = label;
            ApplyEffect(label, prevLabel);
        }

        public void Reset()
        {
            numberText.transform.DOKill();
            // Scale zero also makes the next Set pop in, even if the label is unchanged.
            numberText.transform.localScale = Vector3.zero;
        }

        public void LoseFocus()
        {
            focusArrow.SetActive(false);
        }

        public void GainFocus()
        {
            focusArrow.SetActive(true);
        }

        private void ApplyEffect(string label, string previousLabel)
        {
            if (label == "")
            {
                // An empty label first restores the old text, so the digits stay visible while
                // they shrink for 0.1s. The text is cleared only when the shrink completes.
                numberText.text = previousLabel;
                
                numberText.transform.DOKill();
                numberText.transform.DOScale(Vector3.zero, 0.1f).SetEase(Ease.InBack)
                .OnComplete(() =>
                            {
                                numberText.text = label;
                            }).easeOvershootOrAmplitude = 2f;
                return;
            }
            
            // Pops the number in when the text changes or the number is hidden, so an identical
            // visible value causes no flicker.
            if (label != previousLabel || numberText.transform.localScale == Vector3.zero)
            {
                numberText.transform.DOKill();
                numberText.transform.localScale = Vector3.zero;
                numberText.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = 2f;
            }
        }


        public void PlayFeedbackAnimation(bool isCorrect)
        {
                
        }

        public void PlayBounceAnimation()
        {
        }
    }
}

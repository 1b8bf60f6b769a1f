/*
 * Shows one character of an answer and animates its label on change. Set stores the new text and
 * then animates. Clearing shrinks the label while the old text stays visible, and blanks the text
 * only when the shrink ends. A different non-empty text pops the label in from zero scale, and the
 * same text again does nothing.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.View
{
    public class SingleDigitAnswerSlot : MonoBehaviour
    {
        [SerializeField] private TMP_Text numberText;
        [SerializeField] private GameObject labelGO;
        [SerializeField] private Color focusLostColor;

        public void Set(string label)
        {
            string previousLabel = numberText.text;
            numberText.text = label;
            ApplyEffect(label, previousLabel);
        }

        public string Get()
        {
            return numberText.text;
        }

        public void UpdateColor(Color color)
        {
            numberText.color = color;
        }

        /// <summary>
        /// Stops the label's running tweens and hides it at zero scale.
        /// </summary>
        public void Reset()
        {
            labelGO.transform.DOKill();
            labelGO.transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Tints the slot's own Image with focusLostColor.
        /// </summary>
        public void LoseFocus()
        {
            GetComponent<Image>().color = focusLostColor;
        }

        private void ApplyEffect(string label, string previousLabel)
        {
            if (label == "")
            {
                // The old text is put back so it stays visible during the 0.1 second shrink; the
                // empty text is applied in OnComplete.
                numberText.text = previousLabel;

                // Killing first stops any pop-in or shrink still running on the label, so two
                // scale tweens never run at once.
                labelGO.transform.DOKill();
                labelGO.transform.DOScale(Vector3.zero, 0.1f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    numberText.text = label;
                }).easeOvershootOrAmplitude = 2f;
            }
            else if(label != previousLabel)
            {
                // A new non-empty value restarts from zero scale and overshoots to full size in
                // 0.25 seconds.
                labelGO.transform.DOKill();
                labelGO.transform.localScale = Vector3.zero;
                labelGO.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = 2f;
            }
        }
    }
}

/*
 * Shows progress as "correct/total" text, and hides itself by deactivating its GameObject.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.ProgressionSystem
{
    public class InteractionProgressionSystemView : MonoBehaviour
    {
        [SerializeField] private TMP_Text text;

        private int totalCorrectAnswers;

        public void Init(int totalCorrectAnswers)
        {
            this.totalCorrectAnswers = totalCorrectAnswers;
            // With a total of 5 this shows "0/5", and a later UpdateAnswers(2) shows "2/5". If
            // UpdateAnswers runs before Init, the total part reads 0.
            text.text = $"0/{totalCorrectAnswers}";
        }

        public void UpdateAnswers(int correctAnswers)
        {
            text.text = $"{correctAnswers}/{totalCorrectAnswers}";
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

/*
 * Displays one equation cell of the grid. It sets the label, exposes its button's clicks and, once
 * answered, shows the correct or incorrect overlay.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    public class EquationsGridCellView : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TMP_Text equationLabel;
        [SerializeField] private GameObject correctOverlay;
        [SerializeField] private GameObject incorrectOverlay;

        public IObservable<Unit> OnClickAsObservable()
        {
            return button.OnClickAsObservable();
        }

        public void Init(string label)
        {
            equationLabel.text = label;
        }

        /// <summary>
        /// Disables the button and shows exactly one of the two overlays, so an answered cell
        /// cannot be clicked again.
        /// </summary>
        public void SetState(bool isCorrect)
        {
            button.interactable = false;
            correctOverlay.SetActive(isCorrect);
            incorrectOverlay.SetActive(!isCorrect);
        }
    }
}

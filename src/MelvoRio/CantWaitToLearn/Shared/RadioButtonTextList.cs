/*
 * Keeps a group of RadioButtonText children mutually exclusive. On Start it collects the
 * RadioButtonText of each direct child and copies its own CanUnselectElement onto every one. It
 * then subscribes to their OnSelected, so choosing one silently unselects all the others.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Shared
{
    /// <summary>
    /// Container for RadioButtonText. It's a workaround for when we need UnityEvents for info objects.
    /// For example, when we deal with Regions.
    /// </summary>
    public class RadioButtonTextList : MonoBehaviour
    {
        [SerializeField]
        private bool CanUnselectElement;

        private List<RadioButtonText> radioButtonTexts = new List<RadioButtonText>();
        
        private void Start()
        {
            FindRadioButtonTexts();
            CustomizeRadioButtonTexts();
            Subscribe();
        }
        
        private void FindRadioButtonTexts()
        {
            // Visits only direct children, not grandchildren.
            foreach (Transform transformChild in this.transform)
            {
                if (transformChild != this.transform)
                {
                    radioButtonTexts.Add(transformChild.GetComponent<RadioButtonText>());
                }
            }
        }

        private void CustomizeRadioButtonTexts()
        {
            foreach (var radioButtonText in radioButtonTexts)
            {
                // Overrides whatever value each child had set in the inspector.
                radioButtonText.CanUnselectElement = CanUnselectElement;
            }
        }

        private void Subscribe()
        {
            foreach (var radioButtonText in radioButtonTexts)
            {
                radioButtonText.OnSelected.Subscribe(clickedRadioButtonText =>
                {
                    SelectSingleRadioButtonText(clickedRadioButtonText);

                }).AddTo(this);
            }
        }

        private void SelectSingleRadioButtonText(RadioButtonText radioButtonText)
        {
            foreach (var innerRbT in radioButtonTexts)
            {
                if (innerRbT != radioButtonText)
                {
                    // Passing broadcast false keeps these unselects from raising OnSelected and
                    // re-entering this handler.
                    innerRbT.SetSelected(false, false);
                }
            }
        }
    }
}

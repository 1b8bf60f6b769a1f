/*
 * A radio button that carries the download mode set in the inspector. On top of the base selection
 * handling, it recolours its optional sub-label with the base class's selected or unselected
 * colour.
 */
using Polyglot;
using TMPro;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Shared;

namespace MelvoRio.CantWaitToLearn.DownloadMode
{
    public class DownloadModeRadioButton : RadioButtonText
    {
        [SerializeField] public LocalizedTextMeshProUGUI subText;

        [SerializeField] private DownloadMode downloadMode;
        public DownloadMode DownloadMode => downloadMode;

        public override void SetSelected(bool selected, bool broadcast = true)
        {
            base.SetSelected(selected, broadcast);

            if (subText != null)
            {
                subText.Text.color = selected ? colorSelected : colorUnselected;
            }
        }
    }
}

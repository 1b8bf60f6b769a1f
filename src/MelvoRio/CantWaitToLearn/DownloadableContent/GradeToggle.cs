using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.RemoteContent;

namespace MelvoRio.CantWaitToLearn.DownloadableContent
{
    /// <summary>
    /// A toggle representing a grade on or off, can then be used to download the contents, or for other purposes.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class GradeToggle : MonoBehaviour
    {
        [SerializeField]
        private Toggle toggle;
        [SerializeField]
        private TMP_Text gradeNumberText;
        [SerializeField]
        private Color toggleOffTextColor;
        [SerializeField]
        private Color toggleOnTextColor;
        [SerializeField]
        private GameObject downloadVisual;

        public bool IsOn => this.toggle.isOn;
        public bool IsOff => !this.toggle.isOn;
        public IObservable<bool> OnValueChanged => this.toggle.onValueChanged.AsObservable();
        
        public IChunkStatus ChunkStatus
        {
            get; private set;
        }

        private void Start()
        {
            this.toggle.OnValueChangedAsObservable()
                .Subscribe(this.UpdateTextColor)
                .AddTo(this);

            // Start only fires on value changes, so this applies the colour for whatever state the
            // toggle already had before the subscription existed.
            this.UpdateTextColor(this.toggle.isOn);
        }

        /// <param name="chunkStatus">The state of a chunk. Contains a reference to an actual Chunk instance </param>
        public void Populate(IChunkStatus chunkStatus)
        {
            this.ChunkStatus = chunkStatus;
            // Only the grade number is displayed, so the chunk's grade id goes through
            // Grade.NumberForId to get it.
            var grade = chunkStatus.Chunk.GradeId;
            var gradeNumber = Grade.NumberForId(grade);
            this.gradeNumberText.text = gradeNumber.ToString();
        }

        /// <summary>
        /// Called by the ProgrammeDownloadSelectionUI when there is a change to the ilst of selected grades, used to
        /// indicate which grade need download by show the little download icon.
        /// </summary>
        /// <param name="show">True when we should show the 'this grade need to be downloaded' state, false otherwise.</param>
        public void ShowDownloadIcon(bool show)
        {
            downloadVisual.SetActive(show);
        }

        /// <summary>
        /// Sets isOn first, which raises onValueChanged and refreshes the text colour and any view
        /// listening for changes. The download icon is hidden unless asked for, so every call
        /// overwrites its previous state.
        /// </summary>
        public void ToggleOn(bool on, bool remainInteractable = true, bool showDownloadIcon = false)
        {
            this.toggle.isOn = on;
            this.toggle.interactable = remainInteractable;
            this.ShowDownloadIcon(showDownloadIcon);
        }

        /// <summary>
        /// Picks the on or off text colour to match the toggle state.
        /// </summary>
        private void UpdateTextColor(bool isOn)
        {
            this.gradeNumberText.color = isOn
                ? this.toggleOnTextColor
                : this.toggleOffTextColor;
        }
    }
}

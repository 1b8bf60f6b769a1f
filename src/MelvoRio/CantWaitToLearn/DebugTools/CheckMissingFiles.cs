/*
 * Debug panel that lists the names returned by ExerciseConfigProvider.GetMissingInteractions or
 * GetMissingVideos, with one button for each list. Opening the panel through Toogle calls
 * InitializeData, which attaches the button listeners. Pressing a button passes the chosen list to
 * DataToScroll, which rebuilds the scroll content. Rows are clones of textTemplate placed under
 * the template's parent, and totalTextField shows how many rows there are.
 */
using Syvovo.DebugMenu;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise;

namespace MelvoRio.CantWaitToLearn.DebugTools
{
    public class CheckMissingFiles : AbstractDebugMenuPanel
    {
        [SerializeField]
        protected ScrollRect scroll;
        [SerializeField]
        protected TMP_Text textTemplate;
        [SerializeField]
        protected TMP_Text totalTextField;
        [SerializeField]
        protected Button interactionButton;
        [SerializeField]
        protected Button videoButton;

        [Inject]
        protected DebugMenuManager debugMenuManager;

        [Inject]
        protected ExerciseConfigProvider exerciseConfigProvider;
        // MonoBehaviour's

        protected void Start()
        {
            this.debugMenuManager.AddDebugPanel(this);
        }

        // Initialize
        public override void Initialize() {}

        protected bool isInitialized = false;

        public override void Toogle(bool isActive)
        {
            if (isActive)
            {
                this.InitializeData();
                this.isInitialized = true;
            }

            base.Toogle(isActive);
        }

        // InitializeData
        protected void InitializeData()
        {
            this.interactionButton.onClick.AddListener(() => DataToScroll(exerciseConfigProvider.GetMissingInteractions()));
            this.videoButton.onClick.AddListener(() => DataToScroll(exerciseConfigProvider.GetMissingVideos()));
        }

        private void DataToScroll(List<string> list) 
        {

            // Clears the rows from the previous press. Every sibling of the template is destroyed
            // except the one named exactly "Template Text", so the template must carry that name
            // or it is destroyed too. Unity's Destroy takes effect at the end of the frame.
            foreach (Transform child in this.textTemplate.transform.parent)
            {
                if (child.name != "Template Text")
                {
                    Destroy(child.gameObject);
                }
            }

            var exerciseList = new List<string>(list);
            
            foreach (var item in list)
            {
                var textField = Instantiate(this.textTemplate, this.textTemplate.transform.parent, false);
                textField.text = item;
            }

            // A list of three names shows "Total: 3", and an empty list shows the fixed message
            // below.
            if (exerciseList.Count > 0)
            {
                this.totalTextField.text = $"Total: {exerciseList.Count}";
            }
            else
            {
                this.totalTextField.text = "No missing interactions";
            }
        }
    }
}

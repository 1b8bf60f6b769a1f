/*
 * Debug panel that lists the interaction names from ExerciseConfigProvider.GetUnusedInteractions.
 * Toogle(true) calls InitializeData before the base class handles the toggle, so the list is
 * rebuilt on every opening and not only the first. Rows are clones of textTemplate under its
 * parent, and totalTextField shows how many were listed.
 */
using System.Collections.Generic;
using System.Linq;
using Syvovo.DebugMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise;

namespace MelvoRio.CantWaitToLearn.DebugTools
{
    public class CheckUnusedInteractionsDebugMenu : AbstractDebugMenuPanel
    {
        [SerializeField]
        protected ScrollRect scroll;
        [SerializeField]
        protected TMP_Text textTemplate;
        [SerializeField]
        protected TMP_Text totalTextField;
        
        [Inject]
        protected DebugMenuManager debugMenuManager;
        [Inject]
        protected ExerciseConfigProvider exerciseConfigProvider;

        protected bool isInitialized = false;

        private IEnumerable<string> unusedInteractions;
        
        
        // MonoBehaviour's

        protected void Start()
        {
            this.debugMenuManager.AddDebugPanel(this);
        }

        protected void OnEnable()
        {
        }

        // Initialize
        public override void Initialize()
        {

        }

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
            // Removes the rows from the last opening. The child named exactly "Template Text" is
            // kept because it is the source for new clones.
            foreach (Transform child in this.textTemplate.transform.parent)
            {
                if (child.name != "Template Text")
                {
                    Destroy(child.gameObject);
                }
            }

            // Sorted and then de-duplicated, so ["b", "a", "b"] lists "a" and "b" and the total
            // reads 2. The LINQ query is deferred and runs only once, in the loop below.
            var unusedInteractions = this.exerciseConfigProvider.GetUnusedInteractions()
                .OrderBy(s => s)
                .Distinct();

            var interactions = new List<string>();
            
            foreach (var item in unusedInteractions)
            {
                interactions.Add(item);
                var textField = Instantiate(this.textTemplate, this.textTemplate.transform.parent, false);
                textField.text = item;
            }

            if (interactions.Count > 0)
            {
                this.totalTextField.text = $"Total: {interactions.Count}";   
            }
            else
            {
                this.totalTextField.text = "No unused interactions";
            }
        }
    }
}

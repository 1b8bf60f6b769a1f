/*
 * Debug panel for editing overworld launch arguments and then starting the overworld scene with
 * them. It works through an OpenOverworldWithArgsTool on the same GameObject, which holds the
 * LaunchArgs and performs the scene load. Initialize copies the current arguments into the input
 * fields and subscribes the launch button. Pressing the button writes the trimmed inputs into the
 * launch arguments and calls the tool.
 */
using System.Collections.Generic;
using System.Linq;
using Syvovo.DebugMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using MelvoRio.CantWaitToLearn.Overworld;

namespace MelvoRio.CantWaitToLearn.DebugTools
{
    public class OpenOverworldWithArgsDebugMenu : AbstractDebugMenuPanel
    {
        [SerializeField]
        protected TMP_InputField neighborhoodInput;
        [SerializeField]
        protected TMP_InputField poiInput;
        [SerializeField]
        protected TMP_InputField unlockedNeighborhoodInput;
        [SerializeField]
        protected TMP_InputField unlockedExerciseInput;
        [SerializeField]
        protected TMP_InputField newlyCompletedExerciseInput;
        [SerializeField]
        protected Button launchButton;

        [Inject]
        protected DebugMenuManager debugManager;


        protected OpenOverworldWithArgsTool launchTool;

        // MonoBehaviour's

        protected void Start()
        {
            // Initialize reads launchTool, so Start must have run first or launchTool is still
            // null.
            this.launchTool = GetComponent<OpenOverworldWithArgsTool>();
            this.debugManager.AddDebugPanel(this);
        }

        // Private

        public override void Initialize()
        {
            InitializeInputs();
            launchButton.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(_ => OpenOverworld());
        }


        protected void InitializeInputs()
        {
            var launchArgs = launchTool.LaunchArgs;
            neighborhoodInput.text = launchArgs.NeighborhoodId;
            poiInput.text = launchArgs.PoiId;
            // Only the first entry of each list is shown, and a null list leaves the field's text
            // null.
            unlockedNeighborhoodInput.text = launchArgs.NewlyUnlockedNeighborhoods?.FirstOrDefault();
            unlockedExerciseInput.text = launchArgs.NewlyUnlockedExercises?.FirstOrDefault();
            newlyCompletedExerciseInput.text = launchArgs.NewlyCompletedExercises?.FirstOrDefault();
        }

        protected void OpenOverworld()
        {
            var launchArgs = launchTool.LaunchArgs;
            launchArgs.NeighborhoodId = neighborhoodInput.text.Trim();
            launchArgs.PoiId = poiInput.text.Trim();
            launchArgs.NewlyUnlockedNeighborhoods = GetValueAsList(unlockedNeighborhoodInput.text.Trim());
            launchArgs.NewlyUnlockedExercises = GetValueAsList(unlockedExerciseInput.text.Trim());
            launchArgs.NewlyCompletedExercises = GetValueAsList(newlyCompletedExerciseInput.text.Trim());

            this.debugManager.ExpandDebugMenu(false);

            launchTool.OpenOverworld();
        }

        /// <summary>
        /// Wraps one value in a list. "  E12 " becomes ["E12"] after trimming, and empty text gives
        /// an empty list, not null. Commas are not split, so "a,b" becomes the single entry "a,b".
        /// </summary>
        protected List<string> GetValueAsList(string text)
        {
            List<string> list = new List<string>();
            if(!string.IsNullOrEmpty(text))
            {
                list.Add(text);
            }
            return list;
        }

        
    }
}

/*
 * Debug panel whose buttons fire gameplay events directly: finish the current interaction, unlock
 * every exercise, or finish the current exercise with 0, 1 or 2 mistakes. Start registers the
 * panel with the injected DebugMenuManager and wires the buttons, so injection must be done before
 * Start runs. Every effect goes through the IEventDispatcher, and the panel keeps no state of its
 * own.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Syvovo.DebugMenu;
using Syvovo.DebugMenu.Events;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Exercise;

namespace MelvoRio.CantWaitToLearn.DebugTools
{
    public class CheatingMenu : AbstractDebugMenuPanel
    {
        [SerializeField]
        protected Button completeInteractionButton;
        [SerializeField]
        protected Button unlockAllExercisesButton;
        [SerializeField]
        protected Button completeExerciseButton0;
        [SerializeField]
        protected Button completeExerciseButton1;
        [SerializeField]
        protected Button completeExerciseButton2;

        [Inject]
        protected IEventDispatcher eventDispatcher;
        [Inject]
        protected DebugMenuManager debugMenuManager;
        [Inject]
        private ExerciseConfigProvider exerciseConfig;

        protected void Start()
        {
            this.debugMenuManager.AddDebugPanel(this);
            this.completeInteractionButton.onClick.AddListener(this.OnPressedCompleteInteractionButton);
            this.unlockAllExercisesButton.onClick.AddListener(this.OnPressedUnlockAllExercisesButton);
            // Each lambda passes a fixed mistake count, so button 0 completes the exercise with no
            // mistakes and button 2 completes it with two.
            this.completeExerciseButton0.onClick.AddListener(() => this.onPressedCompleteExerciseButton(0));
            this.completeExerciseButton1.onClick.AddListener(() => this.onPressedCompleteExerciseButton(1));
            this.completeExerciseButton2.onClick.AddListener(() => this.onPressedCompleteExerciseButton(2));
        }

        public override void Initialize() { }

        protected void OnPressedCompleteInteractionButton()
        {
            var eventData = new CompleteInteractionEvent();
            this.eventDispatcher.DispatchEvent(eventData);
        }

        protected void OnPressedUnlockAllExercisesButton()
        {
            // Uses the injected provider field. The loop variable below shadows that field's name,
            // so inside the loop exerciseConfig is a single exercise's config. Null entries are
            // filtered out, and one UnlockExerciseEvent is dispatched for each remaining config.
            var allExerciseConfigs = exerciseConfig.GetAllExercises(e => e != null);

            foreach (var exerciseConfig in allExerciseConfigs)
            {
                var eventData = new UnlockExerciseEvent(exerciseConfig);
                this.eventDispatcher.DispatchEvent(eventData);
            }
        }

        protected void onPressedCompleteExerciseButton(int amountMistakes)
        {
            var eventData = new CompleteExerciseEvent(amountMistakes);
            this.eventDispatcher.DispatchEvent(eventData);
        }
    }
}

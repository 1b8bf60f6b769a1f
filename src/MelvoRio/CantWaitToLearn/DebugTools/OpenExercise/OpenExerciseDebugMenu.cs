#if DEBUG || DEVELOPMENT_BUILD
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Overworld;
using MelvoRio.CantWaitToLearn.Programme.Model;
using Zenject;
using Object = UnityEngine.Object;

namespace MelvoRio.CantWaitToLearn.DebugTools.OpenExercise
{
    // ReSharper disable once InconsistentNaming
    public class OpenExerciseDebugMenu : Syvovo.DebugMenu.AbstractDebugMenuPanel
    {
        [SerializeField]
        protected ScrollRect exercisesScroll;
        
        [SerializeField]
        protected Button exerciseButtonTemplate;

        [SerializeField]
        protected TMP_Text noProgrammeSelectedTextField;

        [SerializeField]
        protected bool excludeFromDebugMenu = false;

        [Inject]
        protected ExerciseLaunchCommand.Factory exerciseLaunchFactory;

        [Inject]
        protected Syvovo.DebugMenu.DebugMenuManager debugManager;
        
        [Inject]
        protected DiContainer diContainer;

        [Inject]
        protected ExerciseConfigProvider exerciseConfigProvider;

        [Inject]
        protected OverworldConfigProvider overworldConfigProvider;

        [Inject]
        protected ProgrammeLibrary programmeLibrary;

        [Inject]
        private readonly ZenjectSceneLoader sceneLoader;

        private List<Button> launchExerciseButtons = new List<Button>();

        Programme.Model.Programme initializedForProgramme = null;

        protected void Start()
        {
            if (!excludeFromDebugMenu)
            {
                debugManager.AddDebugPanel(this);
            }
        }

        public override void Initialize()
        {
        }

        public override void Toogle(bool isActive)
        {
            if (!programmeLibrary.HasCurrentProgramme)
            {
                this.ClearExercises();
                noProgrammeSelectedTextField.gameObject.SetActive(true);
                exerciseButtonTemplate.gameObject.SetActive(false);
                base.Toogle(isActive);
                return;
            }

            if (this.ReinitializeRequired() & isActive)
            {
                Debug.Log($"[{GetType().Name}] Reinitialze required.");
                this.InitializeExercises();
                noProgrammeSelectedTextField.gameObject.SetActive(false);
            }
            base.Toogle(isActive);
        }

        protected void ClearExercises()
        {
            foreach (var exerciseButton in launchExerciseButtons)
            {
                Destroy(exerciseButton.gameObject);
            }
            launchExerciseButtons.Clear();
        }

        protected void InitializeExercises()
        {
            ClearExercises();

            var exercises = exerciseConfigProvider.GetAllExercises(e => e != null);
            exercises.Sort(delegate (BaseExerciseConfig x, BaseExerciseConfig y) { return x.Id.CompareTo(y.Id); });
            foreach (var exercise in exercises)
            {
                var exerciseId = exercise.Id;
                var exerciseButton = Object.Instantiate(exerciseButtonTemplate.gameObject, exerciseButtonTemplate.transform.parent, false);
                exerciseButton.SetActive(true);
                exerciseButton.GetComponentInChildren<TextMeshProUGUI>(true).text = exerciseId;
                var button = exerciseButton.GetComponent<Button>();
                button.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(_ => { LaunchExercise(exerciseId).Forget(); });
                launchExerciseButtons.Add(button);
            }
            exerciseButtonTemplate.gameObject.SetActive(false);
        }

        public async UniTask LaunchExercise(string exerciseId)
        {
            Debug.Log($"[{GetType().Name}] Launch exercise: {exerciseId}");
            debugManager.ExpandDebugMenu(false);
            await exerciseLaunchFactory.Create(exerciseId, null, null, (Lesson)null).ExecuteAndWait(ExerciseMode.Default);

            // We expect the exercises will always return to the Minigames selection, as this is their starting point in production.
            // Go back to the Minigames selection through this scene loader as well to not break debug tools panel.
            sceneLoader.LoadScene("GamesPerBuilding");
        }

        private bool ReinitializeRequired()
        {
            if (!programmeLibrary.HasCurrentProgramme)
            {
                return false;
            }

            if (initializedForProgramme == programmeLibrary?.CurrentProgramme)
            {
                return false;
            }

            return true;
        }

    }
}
#endif

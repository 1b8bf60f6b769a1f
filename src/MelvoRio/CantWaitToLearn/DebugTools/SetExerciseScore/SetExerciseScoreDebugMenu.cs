/*
 * Debug panel with one slider row per exercise for setting that exercise's star score directly.
 * The first Toogle(true) builds the rows from ExerciseConfigProvider, sorted by name, and moving a
 * slider writes stars to IScoreService and progress to IUserService. After that, each time the
 * panel is enabled, UpdateScores loads the stored stars into the sliders without triggering those
 * writes. exerciseScores maps each exercise Id to its row and is the link between building and
 * refreshing.
 */
using System.Collections.Generic;
using Syvovo.DebugMenu;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DebugTools.SetExerciseScore
{
    public class SetExerciseScoreDebugMenu : AbstractDebugMenuPanel
    {
        [SerializeField]
        protected DebugExerciseScoreView exerciseScoreTemplate;

        [Inject]
        protected ExerciseConfigProvider configProvider;

        [Inject]
        protected IScoreService scoreService;

        [Inject]
        protected IUserService userService;

        [Inject]
        protected DebugMenuManager debugMenuManager;

        protected Dictionary<string, DebugExerciseScoreView> exerciseScores = new Dictionary<string, DebugExerciseScoreView>();

        protected bool isInitialized = false;

        // MonoBehaviour's

        protected void Start()
        {
            this.debugMenuManager.AddDebugPanel(this);
        }

        protected void OnEnable()
        {
            if (isInitialized)
            {
                this.UpdateScores();
            }
        }

        // Initialize
        public override void Initialize()
        {

        }

        public override void Toogle(bool isActive)
        {
            // Rows are built once and reused on later openings. isInitialized is set before
            // base.Toogle, so any OnEnable from this point on refreshes the new rows.
            if (!isInitialized && isActive)
            {
                this.InitializeExercises();
                this.isInitialized = true;
            }

            base.Toogle(isActive);
        }

        // Private

        protected void InitializeExercises()
        {
            // Null configs are skipped. The sort compares Name, or Id where Name is null, so an
            // exercise named "Apples" comes before one that has only the Id "b".
            var exercises = configProvider.GetAllExercises(e => e != null);
            
            // Order alphabetically.
            exercises.Sort((x, y) => (x.Name ?? x.Id).CompareTo(y.Name ?? y.Id));
            
            foreach (var exercise in exercises)
            {
                var exerciseId = exercise.Id; // Make copy in forloop context for scorediff handling below.
                var exerciseScoreView = Instantiate(this.exerciseScoreTemplate, this.exerciseScoreTemplate.transform.parent, false);

                exerciseScoreView.Initialize(exerciseId, exercise.Name);
                // Add throws if two configs share the same Id.
                this.exerciseScores.Add(exerciseId, exerciseScoreView);

                exerciseScoreView.OnValueChanged.AsObservable().TakeUntilDestroy(this).Subscribe(score => 
                {
                    // NOTE: not SetStars to save a recalculate
                    this.scoreService.UpdateStars(exerciseId, (int)score, true);
                    // Progress is the star count times 100, so 3 stars records 300. The third
                    // argument is always 0 here.
                    this.userService.SetExerciseProgress(exerciseId, ((int)score) * 100, 0);
                    
                    UnityEngine.Debug.LogWarning("IScoreService should UpdateStart here");
                    
                });

                // Activated explicitly because the template may already be inactive, and the
                // template is hidden after the loop.
                exerciseScoreView.gameObject.SetActive(true);       
            }

            //hide template.
            this.exerciseScoreTemplate.gameObject.SetActive(false);
        }

        protected void UpdateScores()
        {
            foreach (var item in this.exerciseScores)
            {
                var exerciseId = item.Key;
                var scoreView = item.Value;

                // Reads the stored stars and sets the slider silently, so a refresh does not write
                // the same value back to the services.
                var score = this.scoreService.GetStarsWonInExercise(exerciseId);
                scoreView.SetScoreWithoutNotify(score);
            }
        }
    }
}

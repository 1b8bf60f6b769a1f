/*
 * Builds a practice run from the competencies recorded as mistakes for one assessment, then
 * launches the Exercise scene with it. For each competency it gathers exercises, drops those from
 * lessons after the assessment's lesson in the player's current building, sets aside one video
 * interaction and draws random interactions. The config and a completion source are bound for
 * ExerciseInstaller, and ExecuteAndWait awaits that source.
 */
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Grades;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.User.Services;
using UnityEngine.SceneManagement;
using WatchVideoInteraction = MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction;




namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class PracticeModeLaunchCommand
    {
        [Inject]
        protected ZenjectSceneLoader sceneLoader;
        [Inject]
        protected IUserService userService;
        [Inject]
        protected IGradeDataProvider gradeDataProvider;
        [Inject]
        protected ExerciseConfigProvider exerciseConfigProvider;

        protected PracticeModeExerciseConfig config;
        /// <summary>
        /// Compared with the interaction type of each exercise's first interaction to tell video
        /// exercises from the rest.
        /// </summary>
        private const string VideoInteractionType = "WatchVideoInteraction";
        /// <summary>
        /// A new completion source is created on each launch.
        /// </summary>
        private UniTaskCompletionSource<ExerciseResult> exerciseResult;

        public PracticeModeLaunchCommand(string assementId)
        {
            config = new PracticeModeExerciseConfig();
            // For an assessment id a, the exercise id becomes "practice-mode-a". Name keeps the
            // raw id, which is the key into the recorded mistakes and is used to find the
            // assessment's lesson.
            config.ExerciseId = "practice-mode-" + assementId;
            config.Name = assementId;
        }

        /// <summary>
        /// Completes when the exercise scene sets the completion source bound for it, or at once as
        /// a failed run when no practice interactions are found.
        /// </summary>
        public async UniTask<ExerciseResult> ExecuteAndWait()
        {
            LaunchPractiseExercise();

            return await exerciseResult.Task;
        }

        private void LaunchPractiseExercise()
        {
            exerciseResult = new UniTaskCompletionSource<ExerciseResult>();
            var interactions = new List<InteractionReference>();
            var videoInteractions = new List<InteractionReference>();
            userService.Progress.AssessmentInteractionMistakes.TryGetValue(config.Name, out var fromCompetencies);

            var temp = new Dictionary<string, List<OrderedExerciseConfig>>();

            // With no mistakes recorded for this assessment, fromCompetencies stays null and no
            // competencies are used.
            config.numberOfCompetencies = fromCompetencies?.Count ?? 0;

            foreach (var competency in fromCompetencies ?? Enumerable.Empty<string>())
            {
                temp.Add(competency, exerciseConfigProvider.GetExercisesWithCompetency(competency));
            }

            // Grade and building come from the player's current progress. lessonOrder is the index
            // of the first lesson whose configuration contains the assessment id, or -1 if no
            // lesson contains it.
            var currentGrade = gradeDataProvider.Grades.FirstOrDefault(x => x.GradeId.Equals(Grade.IdFromNumber(userService.Progress.PlayerGrade.Value)));
            var currentBuildingData = currentGrade.Buildings.Find(x => x.BuildingId.Equals(userService.Progress.PlayerCurrentBuilding.Value));
            var lessonOrder = currentBuildingData.Lessons.FindIndex(x => x.Configuration.FindIndex(a => a.ExerciseId == config.Name) != -1);

            foreach (var key in temp.Keys)
            {
                // Iterates backwards so that RemoveAt does not shift entries not yet visited.
                // Exercises from a lesson later than lessonOrder are removed, and exercises found
                // in no lesson get -1 and stay. For example, with lessonOrder 2, an exercise in
                // lesson 3 is removed and one in lesson 1 is kept; with lessonOrder -1, every
                // exercise that appears in some lesson is removed.
                for (int i = temp[key].Count - 1; i >= 0; i--)
                {
                    var exContent = currentBuildingData.Lessons.FindIndex(x => x.Configuration.FindIndex(a => a.ExerciseId == temp[key][i].ExerciseId) != -1);
                    if (exContent > lessonOrder)
                    {
                        temp[key].RemoveAt(i);
                    }
                }
            }



            // Per competency, takes the first video exercise found; a null is added when the
            // competency has no video, so VideosInteractions can hold nulls.
            foreach (var key in temp.Keys)
            {
                var videoCountBefore = videoInteractions.Count;
                for (int i = 0; i < temp[key].Count; i++)
                {
                    // Only each exercise's first interaction decides whether the exercise counts
                    // as a video.
                    if (exerciseConfigProvider.GetInteractionConfig<WatchVideoInteraction.WatchVideoInteractionData>(temp[key][i].Interactions[0].InteractionId).InteractionType == VideoInteractionType)
                    {
                        videoInteractions.Add(temp[key][i].Interactions[0]);
                        temp[key].RemoveAt(i);
                        break;
                    }
                }
                if (videoInteractions.Count == videoCountBefore)
                {
                    videoInteractions.Add(null);
                }


                // Every remaining video exercise is then removed, so the random draw below picks
                // only from non-video exercises.
                for (int i = temp[key].Count - 1; i >= 0; i--)
                {
                    if (exerciseConfigProvider.GetInteractionConfig<WatchVideoInteraction.WatchVideoInteractionData>(temp[key][i].Interactions[0].InteractionId).InteractionType == VideoInteractionType)
                    {
                        temp[key].RemoveAt(i);
                    }
                }

                // Draws interactionPerCompetencies times with replacement: first a random
                // exercise, then a random interaction from it, so repeats are possible. When no
                // exercises are left, Random.Range(0, 0) returns 0 and the Count check skips the
                // draw.
                for (int i = 0; i < config.interactionPerCompetencies; i++)
                {
                    var rand = Random.Range(0, temp[key].Count);
                    if (temp[key].Count > rand)
                    {
                        var rand2 = Random.Range(0, temp[key][rand].Interactions.Length);
                        interactions.Add(temp[key][rand].Interactions[rand2]);
                    }
                }
            }
            config.Interactions = interactions.ToArray();
            config.VideosInteractions = videoInteractions.ToArray();
            // With no interactions the exercise scene is not loaded, and the result is completed
            // here as an incomplete, failed run.
            if (config.Interactions != null && config.Interactions.Length > 0)
            {
                // The Exercise scene replaces the current one, and the callback binds the config
                // and completion source for ExerciseInstaller to receive.
                sceneLoader.LoadScene("Exercise", LoadSceneMode.Single, delegate (DiContainer container)
                {

                    container.BindInstance<PracticeModeExerciseConfig>(config).WhenInjectedInto<ExerciseInstaller>();
                    container.BindInstance(exerciseResult).WhenInjectedInto<ExerciseInstaller>();
                });
            }
            else
            {
                Debug.LogError("NO INTERACTIONS FOUND WITH MY COMPETENCIES SAVED!");
                sceneLoader.LoadScene("GamesPerBuilding", LoadSceneMode.Single);
                exerciseResult.TrySetResult(new ExerciseResult { CompletionStatus = ExerciseResult.CompletionState.Incomplete, SuccessStatus = ExerciseResult.SuccessState.Failed });
            }
        }

        public class Factory : PlaceholderFactory<string, PracticeModeLaunchCommand>
        {
            /// <summary>
            /// Forwards to the base factory, which constructs the command with the id and injects
            /// its fields.
            /// </summary>
            public override PracticeModeLaunchCommand Create(string assessmentId)
            {
                return base.Create(assessmentId);
            }
        }

    }
}

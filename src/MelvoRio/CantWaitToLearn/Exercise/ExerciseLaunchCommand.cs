/*
 * Starts one exercise by id. It looks up the exercise config, replaces the open scenes with the
 * Exercise scene, and hands that scene's ExerciseInstaller the config, launch arguments, mode and
 * a result completion source. ExecuteAndWait then awaits that source, so its caller resumes once
 * the exercise scene sets a result or the launch fails.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Grades;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class ExerciseLaunchCommand
    {
        /// <summary>
        /// Zenject factory that passes the four constructor arguments; configProvider and
        /// sceneLoader are filled by injection.
        /// </summary>
        public class Factory : PlaceholderFactory<string, string, string, Lesson, ExerciseLaunchCommand>
        {
            public override ExerciseLaunchCommand Create(string exerciseId, string buildingId, string poiId, Lesson lesson)
            {
                return base.Create(exerciseId, buildingId, poiId, lesson);
            }
        }

        [Inject] protected ExerciseConfigProvider configProvider;

        [Inject] protected ZenjectSceneLoader sceneLoader;

        protected ExerciseLaunchArgs args;

        private UniTaskCompletionSource<ExerciseResult> exerciseResultCompletionSource;

        /// <summary>
        /// Packs the ids and the lesson into one launch args object, which is later bound into the
        /// exercise scene.
        /// </summary>
        public ExerciseLaunchCommand(string exerciseId, string buildingId, string poiId, Lesson lesson)
        {
            args = new ExerciseLaunchArgs(exerciseId, buildingId, poiId, lesson);
        }

        public async UniTask<ExerciseResult> ExecuteAndWait(ExerciseMode exerciseMode = ExerciseMode.Default)
        {
            LaunchExercise(exerciseMode);
            // LaunchExercise creates a new completion source on every call. For an unsupported
            // type the source is already faulted, so this await throws.
            return await exerciseResultCompletionSource.Task;
        }

        private void LaunchExercise(ExerciseMode exerciseMode = ExerciseMode.Default)
        {
            var config = configProvider.GetExerciseConfig(args.ExerciseId);
            if (config.ExerciseType == ExerciseType.OrderedExercise)
            {
                LaunchOrderedExercise(config as OrderedExerciseConfig, exerciseMode);
                return;
            }

            Debug.LogError($"[{GetType().Name}] Could not launch exercise with type {config.ExerciseType}");
            exerciseResultCompletionSource = new UniTaskCompletionSource<ExerciseResult>();
            exerciseResultCompletionSource.TrySetException(new InvalidOperationException($"Could not launch exercise with type {config.ExerciseType}"));
        }

        /// <summary>
        /// The source is created before LoadScene so the binding callback captures this instance.
        /// Each binding is visible only to ExerciseInstaller, not to other types resolved from the
        /// scene's container.
        /// </summary>
        protected void LaunchOrderedExercise(OrderedExerciseConfig config, ExerciseMode exerciseMode)
        {
            exerciseResultCompletionSource = new UniTaskCompletionSource<ExerciseResult>();

            // LoadSceneMode.Single unloads all open scenes and leaves only the Exercise scene.
            sceneLoader.LoadScene("Exercise", LoadSceneMode.Single, container =>
            {
                container.BindInstance(config).WhenInjectedInto<ExerciseInstaller>();
                container.BindInstance(args).WhenInjectedInto<ExerciseInstaller>();
                container.BindInstance(exerciseMode).WhenInjectedInto<ExerciseInstaller>();
                container.BindInstance(exerciseResultCompletionSource).WhenInjectedInto<ExerciseInstaller>();
            });
        }
    }
}

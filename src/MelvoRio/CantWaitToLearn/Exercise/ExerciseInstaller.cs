/*
 * Fills the Exercise scene's container from values the launching scene may pass in. The optional
 * configs, launch args and completion source are rebound so they are only injected into
 * BaseExerciseController. Scene views are found in the hierarchy, and exerciseMode decides which
 * controller class is created on a new GameObject.
 */
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Exercise.Controller;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.View;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Audio;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using Zenject;
using Syvovo.ScreenTransition;
using System;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class ExerciseInstaller : MonoInstaller
    {
        /// <summary>
        /// These stay null when the launching scene does not bind them. PracticeModeLaunchCommand,
        /// for example, binds only the practice config and the completion source.
        /// </summary>
        [InjectOptional]
        private PracticeModeExerciseConfig practiceModeConfig;
        [InjectOptional]
        private OrderedExerciseConfig exerciseConfig;
        [InjectOptional]
        private ExerciseLaunchArgs launchArgs;
        /// <summary>
        /// When nothing binds this field, it keeps the enum's default value. The switch below must
        /// map that value to a case, or installation throws.
        /// </summary>
        [InjectOptional]
        private ExerciseMode exerciseMode;
        [InjectOptional]
        private UniTaskCompletionSource<ExerciseResult> exerciseCompletionSource;
        
        [SerializeField]
        private FeedbackCharactersConfig charactersConfig;
        [SerializeField]
        protected LoaderView exerciseLoaderViewPrefab;

        public override void InstallBindings()
        {
            Container.BindInstance(practiceModeConfig).WhenInjectedInto<BaseExerciseController>();
            Container.BindInstance(exerciseConfig).WhenInjectedInto<BaseExerciseController>();
            Container.BindInstance(charactersConfig).WhenInjectedInto<BaseExerciseController>();
            Container.BindInstance(launchArgs).WhenInjectedInto<BaseExerciseController>();
            Container.BindInstance(exerciseCompletionSource).WhenInjectedInto<BaseExerciseController>();

            // NonLazy bindings are created when the container finishes installing, not on first
            // request.
            Container.Bind<NotificationDialog>().FromComponentInHierarchy().AsSingle().NonLazy();

            Container.Bind<ExerciseView>().FromComponentInHierarchy().AsSingle().NonLazy();
            switch (exerciseMode)
            {
                case ExerciseMode.Default:
                    Container.Bind<ExerciseController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
                    break;
                case ExerciseMode.Demo:
                    Container.Bind<DemoExerciseController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
                    break;
                // Any mode other than Default or Demo stops installation with
                // NotImplementedException.
                default:
                    throw new NotImplementedException();
            }
            // The loader is instantiated from the serialized prefab and can only be resolved with
            // the LoaderInstances.ExerciseLoader id.
            Container.Bind<FadeLoaderView>().WithId(LoaderInstances.ExerciseLoader).FromComponentInNewPrefab(exerciseLoaderViewPrefab).AsSingle();
            Container.Bind<ExerciseSettingsModal>().FromComponentInHierarchy().AsSingle();

            Container.Bind<MiniGameInstructor>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.Bind<MathHelper>().AsSingle().NonLazy();

            Container.Bind<AudioEntryPlayer>().AsSingle().NonLazy();
            Container.Bind<SubtitlesController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<SubtitlesView>().FromComponentInHierarchy().AsSingle();

            Container.Bind<VirtualTeacherOnboardingView>().FromComponentInHierarchy().AsSingle();
        }
    }
}

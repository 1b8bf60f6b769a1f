using System;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;
using PromiseExtensions;
using RSG;
using UnityEngine.SceneManagement;
using Zenject;
using UnityEngine.Scripting;

namespace MelvoRio.CantWaitToLearn.Interactions.BaseInteraction
{
    /// <summary>
    /// Base class that each Interaction should extend.
    /// Implements the common logic surrounding launching its own Scene
    /// </summary>
    public abstract class BaseInteractionLauncher : IInteractionLauncher
    {
        public abstract string InteractionType { get; }

        [Inject] protected ZenjectSceneLoader sceneLoader;
        [Inject] protected ExerciseConfigProvider configProvider;
        [Inject] private InteractionAudioHelper audioHelper;
        
        /// <summary>
        /// Entry point of Interaction Launcher. Loads Interaction Scenes
        /// This must be called after an interaction is loaded by the ExerciseController
        /// </summary>
        /// <param name="interactionId"></param>
        /// <param name="launchArgs"></param>
        /// <returns></returns>
        public abstract IPromise<BaseInteractionData> Launch(string interactionId, InteractionLaunchArgs launchArgs);
        /// <summary>
        /// This should be called as an exit point for an interaction.
        /// </summary>
        /// <returns></returns>
        public abstract IPromise Unload();

        /// <summary>
        /// Convenience method that loads contexts with specific Bindings.
        /// To be used by every Interaction launcher. When defining own Launch methods, this method can be called.
        /// </summary>
        /// <param name="sceneName">Context name</param>
        /// <param name="interactionData">The interaction data instance</param>
        /// <param name="launchArgs">The interaction launch arguments</param>
        /// <param name="extraBindings">If required, more bindings can be passed in here</param>
        /// <returns></returns>
        protected IPromise<BaseInteractionData> LoadInteraction(
            string sceneName,
            BaseInteractionData interactionData,
            InteractionLaunchArgs launchArgs,
            Action<DiContainer> extraBindings = null)
        {
            // The scene loads additively as a child of the current context, so the interaction
            // scene can resolve these bindings.
            return sceneLoader.LoadSceneAsync(sceneName, LoadSceneMode.Additive, container =>
                {
                    container.BindInstance(interactionData).AsSingle();
                    container.BindInstance(launchArgs).AsSingle();
                    // This runs after the data and args are bound, so an override can rely on
                    // them.
                    BindInstructionProvider(container);
                    
                    // Extra bindings are applied last.
                    extraBindings?.Invoke(container);
                }, LoadSceneRelationship.Child)
                .AsPromise()
                .Then(_ => interactionData);
        }

        /// <summary>
        /// Default implementation is binding a BaseInstructionProvider. Override to change this behaviour.
        /// </summary>
        /// <param name="container"></param>
        protected virtual void BindInstructionProvider(DiContainer container)
        {
            // The default binds the concrete BaseInstructionProvider. NonLazy creates it as soon
            // as the scene context installs.
            container.Bind<BaseInstructionProvider>()
                .AsSingle()
                .NonLazy();
        }

        /// <summary>
        /// Convenient method of unloading a Interaction Scene with necessary clean-up
        /// </summary>
        /// <param name="sceneName"></param>
        /// <returns></returns>
        protected IPromise UnloadInteraction(string sceneName)
        {
            // Interaction audio is cleaned up before the scene is unloaded, and this does not wait
            // for the unload to finish.
            audioHelper.SceneUnload();

            return SceneManager.UnloadSceneAsync(sceneName)
                .AsPromise()
                .Then(_ => {});
        }
    }
}

/*
 * Binds, at install time, the progress view found in the scene hierarchy, the interaction's
 * correct-answer count, and a controller on a new GameObject. NonLazy on the view and controller
 * creates them at install instead of on first request.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.ProgressionSystem
{
    public class InteractionProgressionSystemInstaller : MonoInstaller
    {
        [Inject] private BaseInteraction.BaseInteractionData interactionData;

        public override void InstallBindings()
        {
            //InteractionProgressionSystemView
            Container.Bind<InteractionProgressionSystemView>().FromComponentInHierarchy().AsSingle().NonLazy();

            // WhenInjectedInto limits this int binding to the controller, so no other injected int
            // in the container receives the count.
            Container.BindInstance(interactionData.CountCorrectAnswers()).WhenInjectedInto(typeof(InteractionProgressionSystemController));

            Container.Bind<InteractionProgressionSystemController>().FromNewComponentOnNewGameObject().AsSingle()
                .NonLazy();
        }
    }
}

/*
 * Adds the RMG440 view and controller bindings to the Zenject container, after the base
 * installer's bindings for RMG440InteractionData.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.RMG460;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG440
{
    public class RMG440InteractionInstaller : BaseInteractionInstaller<RMG440InteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();
            // The view is found among existing scene objects, inactive ones included, while the
            // controller gets a new GameObject; NonLazy resolves both at install time.
            Container.Bind<RMG440InteractionView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            Container.Bind<RMG440InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}

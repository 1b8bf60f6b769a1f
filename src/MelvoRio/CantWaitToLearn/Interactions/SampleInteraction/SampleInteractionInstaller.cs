/*
 * Binds the sample controller on a new GameObject and the sample view found in the scene
 * hierarchy, including inactive objects, both as singletons created at install time after the base
 * bindings.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.SampleInteraction
{
    public class SampleInteractionInstaller : BaseInteractionInstaller<SampleInteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.Bind<SampleInteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<SampleInteractionView>().FromComponentInHierarchy(includeInactive: true).AsSingle().NonLazy();
        }
    }
}

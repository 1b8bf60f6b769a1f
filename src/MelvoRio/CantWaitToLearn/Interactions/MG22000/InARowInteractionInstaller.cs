/*
 * Binds the base bindings for InARowInteractionData, then one InARowInteractionController created
 * on its own new GameObject and one InARowInteractionView found in the scene hierarchy, both
 * created eagerly.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    public class InARowInteractionInstaller : BaseInteractionInstaller<InARowInteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.Bind<InARowInteractionController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            Container.Bind<InARowInteractionView>()
                .FromComponentInHierarchy()
                .AsSingle()
                .NonLazy();
        }
    }
}

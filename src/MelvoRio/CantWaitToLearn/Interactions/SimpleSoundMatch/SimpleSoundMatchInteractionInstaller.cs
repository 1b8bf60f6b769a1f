/*
 * Adds to the base bindings the scene's view, found even when inactive, and a controller created
 * on a new GameObject. Both are single instances and non-lazy, so they exist as soon as the
 * container is built.
 */
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch
{
    public class SimpleSoundMatchInteractionInstaller: BaseInteractionInstaller<SimpleSoundMatchInteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.Bind<SimpleSoundMatchInteractionView>()
                .FromComponentInHierarchy(includeInactive: true)
                .AsSingle()
                .NonLazy();

            Container.Bind<SimpleSoundMatchInteractionController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();
        }
    }
}

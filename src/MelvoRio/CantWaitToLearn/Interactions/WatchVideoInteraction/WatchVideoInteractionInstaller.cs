/*
 * Adds to the base interaction bindings a single controller, created as a new component on its own
 * GameObject, and a single view found in the scene hierarchy; both are NonLazy, so they are
 * created when the container initializes.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction 
{
    public class WatchVideoInteractionInstaller : BaseInteractionInstaller<WatchVideoInteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.Bind<WatchVideoInteractionController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            Container.Bind<WatchVideoInteractionView>()
                .FromComponentInHierarchy()
                .AsSingle()
                .NonLazy();
        }
    }
}

/*
 * Binds the RMG600 view found in the scene hierarchy and a controller on a new GameObject, both as
 * single instances created when the container is built.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG600
{
    public class RMG600InteractionInstaller : BaseInteractionInstaller<RMG600InteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.Bind<RMG600InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<RMG600InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}

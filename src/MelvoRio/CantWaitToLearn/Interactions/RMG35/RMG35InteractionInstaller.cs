/*
 * Adds RMG35 bindings to the base ones. The view is found in the scene hierarchy with inactive
 * objects included, the controller is built on a new GameObject, and both are created eagerly. One
 * media provider is bound under its interfaces and its own type.
 */
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG35
{
    public class RMG35InteractionInstaller : BaseInteractionInstaller<RMG35InteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.Bind<RMG35InteractionView>()
                .FromComponentInHierarchy(true)
                .AsSingle()
                .NonLazy();

            Container.Bind<RMG35InteractionController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            Container.BindInterfacesAndSelfTo<WordsPhonicsLettersMediaProvider>()
            .AsSingle();

        }
    }
}

/*
 * Binds the RMG31 scene. The view is taken from a component already in the hierarchy, the
 * controller is created on a new GameObject, and NonLazy builds both at install time. The media
 * provider is shared through its interfaces and its own type.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG31
{
    public class RMG31InteractionInstaller : BaseInteractionInstaller<RMG31InteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();
            
            Container.Bind<RMG31InteractionInteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<RMG31InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<WordsPhonicsLettersMediaProvider>().AsSingle();
        }
    }
}

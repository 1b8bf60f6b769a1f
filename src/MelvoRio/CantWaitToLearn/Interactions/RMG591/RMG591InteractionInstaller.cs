/*
 * Registers the RMG591 scene's bindings: the view found in the scene hierarchy and a controller
 * created on a new GameObject, both single and created when the container is built.
 * WordsPhonicsLettersMediaProvider is bound to itself and its interfaces.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG591
{
    public class RMG591InteractionInstaller : BaseInteractionInstaller<RMG591InteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();

            Container.Bind<RMG591InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<RMG591InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<WordsPhonicsLettersMediaProvider>().AsSingle();
        }
    }
}

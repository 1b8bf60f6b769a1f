/*
 * Adds typing bindings to the base ones: the view is taken from the loaded scene hierarchy and the
 * controller is created on a new GameObject, both at install time.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    public class TypingInteractionInstaller : BaseInteractionInstaller<TypingInteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();
            
            Container.Bind<TypingInteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<TypingInteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}

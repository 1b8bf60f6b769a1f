/*
 * Registers the base bindings, then a controller created as a new component on a new GameObject at
 * install time and the view found in the scene hierarchy, each as a single instance.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG16000
{
    public class MG16000InteractionInstaller : BaseInteractionInstaller<MG16000InteractionData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();
            
            Container.Bind<MG16000InteractionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MG16000InteractionView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}

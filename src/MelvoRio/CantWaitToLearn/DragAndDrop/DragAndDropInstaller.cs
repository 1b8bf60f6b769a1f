/*
 * Zenject bindings for the scene, added on top of the base bindings. The controller is created
 * eagerly on its own new GameObject, the view is found in the existing hierarchy, and both are
 * singletons.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public class DragAndDropInstaller : BaseInteractionInstaller<DragAndDropData>
    {
        public override void InstallBindings()
        {
            base.InstallBindings();
            Container.Bind<DragAndDropController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<DragAndDropView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}

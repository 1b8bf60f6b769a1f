/*
 * Binds the classroom selection controller, created eagerly on its own new GameObject, and its
 * view, found in the scene hierarchy even when inactive.
 */
using Zenject;

namespace MelvoRio.CantWaitToLearn.ClassroomLogin
{
    public class ClassroomSelectionInstaller: MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<ClassroomSelectionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<ClassroomSelectionView>().FromComponentInHierarchy(true).AsSingle();
        }
    }
}

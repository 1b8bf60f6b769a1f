/*
 * Binds the attempt view found in the scene, including inactive objects, and a controller on a new
 * GameObject, both as singletons created at install time.
 */
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem
{
    public class AttemptSystemInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<AttemptSystemView>().FromComponentInHierarchy(includeInactive:  true).AsSingle().NonLazy();
            Container.Bind<AttemptSystemController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}

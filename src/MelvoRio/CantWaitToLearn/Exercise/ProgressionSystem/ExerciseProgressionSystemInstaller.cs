/*
 * Zenject installer that binds the progression controller and the progression, showcase, rewards
 * collection and interaction block views, each as a single instance. The views are taken from
 * components already in the scene hierarchy, and NonLazy makes every binding resolve when the
 * container is built instead of on first injection.
 */
using MelvoRio.CantWaitToLearn.Rewards;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Exercise.ProgressionSystem
{
    public class ExerciseProgressionSystemInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ExerciseProgressionSystemController>().AsSingle().NonLazy();
            Container.Bind<ExerciseProgressionSystemView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<RewardShowcaseView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<RewardsCollectionsSystemView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ExerciseInteractionBlockView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}

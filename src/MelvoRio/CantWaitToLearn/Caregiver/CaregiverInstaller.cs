/*
 * Binds the caregiver screens in a Zenject container. Views are taken from components already in
 * the scene hierarchy, controllers are created as new components on new GameObjects, and every
 * binding is a single instance. NonLazy bindings are created when the container starts, while the
 * remaining views are created only when first injected. The optional starting page goes only to
 * CaregiverMenuController, and the placement panel is bound only when its feature flag is on.
 */
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Caregiver;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.TeacherScreen;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public class CaregiverInstaller : MonoInstaller
    {
        /// <summary>
        /// When nothing supplies a page, this optional injection leaves the value null, and null is
        /// what gets bound.
        /// </summary>
        [Inject(Optional = true)] private PanelName? firstPage;
        /// <summary>
        /// This must already be resolvable from a parent container, since it is read inside
        /// InstallBindings.
        /// </summary>
        [Inject] protected FeatureFlags featureFlags;

        public override void InstallBindings()
        {
            Container.Bind<TeacherScreenDataProvider>().AsSingle();

            // Also binds the view under each interface it implements.
            Container.BindInterfacesAndSelfTo<CaregiverMenuView>().FromComponentInHierarchy().AsSingle().NonLazy();

            Container.Bind<CaregiverMenuController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<AccountsPanelView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<SettingsPanelView>().FromComponentInHierarchy().AsSingle().NonLazy();

            // A plain class that the container constructs itself, and also resolvable through its
            // interfaces.
            Container.BindInterfacesAndSelfTo<CaregiverController>().AsSingle().NonLazy();
            Container.Bind<AvatarSelectionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<AvatarSelectionView>().FromComponentInHierarchy().AsSingle().NonLazy();

            Container.Bind<UserDashboardController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<UserDashboardView>().FromComponentInHierarchy().AsSingle().NonLazy();

            Container.Bind<TeacherScreenController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<TeacherScreenView>().FromComponentInHierarchy().AsSingle();

            Container.Bind<StudentOverviewController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<StudentOverviewView>().FromComponentInHierarchy().AsSingle();

            Container.Bind<GradeSelectionPopupView>().FromComponentInHierarchy().AsSingle();
            // Only CaregiverMenuController receives this value.
            Container.BindInstance(firstPage).WhenInjectedInto<CaregiverMenuController>();

            if (featureFlags.EnablePlacementFeature)
            {
                Container.Bind<Placement.View.PlacementPanelView>().FromComponentInHierarchy().AsSingle();
            }
        }
    }
}

/*
 * Sets up the programme selection scene. It creates the programme controller and the caregiver
 * lock controller on new GameObjects, and takes their views from the scene hierarchy. All four are
 * created eagerly.
 */
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Programme.Installer
{
    public class ProgrammeSelectionInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<ProgrammeController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<ProgrammeView>().FromComponentInHierarchy().AsSingle().NonLazy();
            
            Container.Bind<CaregiverLockController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<CaregiverLockView>().FromComponentInHierarchy().AsSingle().NonLazy();

           
            // Binding the factory in this container too lets commands created here find the
            // CaregiverLockController bound above when Execute shows the lock.
            Container.BindFactory<Model.Programme, RequestProgrammeChangeCommand, RequestProgrammeChangeCommand.Factory>()
                .AsSingle();
            
           
        }
    }
}

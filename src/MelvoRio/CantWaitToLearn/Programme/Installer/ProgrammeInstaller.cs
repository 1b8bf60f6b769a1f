/*
 * Registers one shared programme library for the container, plus the factories that build the
 * programme commands. Each Create call gives a fresh command with its services injected, while all
 * commands share the same library.
 */
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Programme.Installer
{
    public class ProgrammeInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<ProgrammeLibrary>().AsSingle();
            Container.BindFactory<Model.Programme, RequestProgrammeChangeCommand, RequestProgrammeChangeCommand.Factory>()
                .AsSingle();
            Container.BindFactory<string, ChangeProgrammeCommand, ChangeProgrammeCommand.Factory>().AsSingle();
            Container.BindFactory<ResetCurrentProgrammeContentCommand, ResetCurrentProgrammeContentCommand.Factory>()
                .AsSingle();
        }
    }
}

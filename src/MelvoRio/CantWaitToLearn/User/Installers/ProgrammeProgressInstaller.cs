/*
 * Registers ProgressProvider as one shared instance under its interfaces and its own type, plus a
 * factory that builds an IProgrammeProgressProvider from a Programme and a GameContextMode through
 * PPPFactory.
 */
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.User.Providers;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Installers
{
    public class ProgrammeProgressInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ProgressProvider>().AsSingle();

            Container.BindFactory<Programme.Model.Programme, GameContextMode, IProgrammeProgressProvider, ProgrammeProgressProviderFactory.Factory>().FromFactory<ProgrammeProgressProviderFactory.PPPFactory>();
        }
    }
}

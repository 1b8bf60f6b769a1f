/*
 * Binds a transient factory, so each Create yields a fresh, injected EndOfYearCelebrationCommand.
 */
using Zenject;

namespace MelvoRio.CantWaitToLearn.Celebration.Context
{
    public class CelebrationInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindFactory<EndOfYearCelebrationCommand, EndOfYearCelebrationCommand.Factory>().AsTransient();
        }
    }
}

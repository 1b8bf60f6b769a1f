/*
 * Registers one PlaySessionController on a new GameObject under its own type and interfaces, built
 * at install time rather than on first use.
 */
using Zenject;

using MelvoRio.CantWaitToLearn.PlaySession.Controller;

namespace MelvoRio.CantWaitToLearn.PlaySession.Context
{
    public class PlaySessionInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<PlaySessionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}
